/*
 * Animates a number in a text component from a start value to an end value over a set time, using
 * a two-state machine run from Update. startRoll stores the range, duration, sound label and
 * callback, then enters the roll state. Its entry plays the sound and resets the clock, each frame
 * writes the interpolated and rounded value, and its exit stops the sound and fires the callback.
 * setCount and a non-positive duration write the value at once and leave the roll state.
 */
using UnityEngine;

public class RollCounter : MonoBehaviour {
	///////////////////////////////////////////////////////////////////////////
	// 定数
	///////////////////////////////////////////////////////////////////////////
	//	状態
	struct STATE {
		/// <summary>
		/// State names double as the keys the state machine uses; WAIT has no handlers, so nothing
		/// happens per frame while waiting.
		/// </summary>
		public const string WAIT = "wait";
		public const string ROLL = "roll";
	}

	///////////////////////////////////////////////////////////////////////////
	// デリゲート
	///////////////////////////////////////////////////////////////////////////
	//	ロール終了時に呼び出されるデリゲート
	public delegate void OnEndRoll();

	///////////////////////////////////////////////////////////////////////////
	// プロパティ
	///////////////////////////////////////////////////////////////////////////
	public int currentValue { get { return _currentValue; } }

	///////////////////////////////////////////////////////////////////////////
	// メンバ変数
	///////////////////////////////////////////////////////////////////////////
	//	数値表示用のテキストコンポーネント
	[SerializeField]
	private uGUITextCustom _textComponent = null;

	//	ロール終了時のコールバック
	private RollCounter.OnEndRoll _onEndRoll = null;

	//	ロール対象の数字
	private float _duration = 0.0f;
	/// <summary>
	/// Kept as uint and interpolated as float, while currentValue is exposed as an int through
	/// casts.
	/// </summary>
	private uint _startNum = 0;
	private uint _endNum = 0;

	//	現在の数値
	private int _currentValue = 0;

	//	経過時間
	private float _elapsedTime = 0.0f;

	//	再生中SE
	private string _seLabel = string.Empty;
	/// <summary>
	/// Holds the ID returned by SoundManager.play in entryRoll, and goes back to INVALID_ID once
	/// exitRoll stops that sound.
	/// </summary>
	private int _seId = SoundManager.INVALID_ID;

	///////////////////////////////////////////////////////////////////////////
	// メソッド
	///////////////////////////////////////////////////////////////////////////
	//	数値のロールを開始する
	public void startRoll(uint startNum, uint endNum, float duration,
													string seLabel = "", RollCounter.OnEndRoll onEndRoll = null) {
		//	数値表示コンポーネントが紐付いていない場合は、処理を完了する
		if (_textComponent == null) {
			return;
		}

		// A zero or negative duration gives no animation: the end value is shown at once, and an
		// active roll is left so execRoll cannot overwrite it next frame. The new sound label and
		// callback are not stored in this case.
		if (duration <= 0.0f) {
			_textComponent.text = endNum.ToString();
			_currentValue = (int)endNum;
			if (_fsm.isState(STATE.ROLL) == true) {
				_fsm.setState(STATE.WAIT);
			}
			return;
		}

		_startNum = startNum;
		_endNum = endNum;
		_duration = duration;
		_seLabel = seLabel;
		_onEndRoll = onEndRoll;
		// entryRoll is the Entry handler of ROLL, so the sound and the clock are started there
		// rather than here.
		_fsm.setState(STATE.ROLL);
	}

	//	再生時間に関係なく数値を設定し、ロールを中止する
	public void setCount(uint count) {
		//	数値表示コンポーネントが紐付いていない場合は、処理を完了する
		if (_textComponent == null) {
			return;
		}
		_textComponent.text = count.ToString();
		_currentValue = (int)count;

		// Leaving ROLL keeps execRoll from replacing the fixed value on the next frame.
		if (_fsm.isState(STATE.ROLL) == true) {
			_fsm.setState(STATE.WAIT);
		}
	}

	///////////////////////////////////////////////////////////////////////////
	// ステート
	///////////////////////////////////////////////////////////////////////////
	private FsmSystem _fsm = new FsmSystem();

	///////////////////////////////////////////////////////////////////////////
	// イベント
	///////////////////////////////////////////////////////////////////////////
	// Use this for initialization
	private void Awake() {
		//	ステートの生成
		_fsm.init(
			new FsmState(STATE.WAIT,									//	ステート名
				null,																	//	Entry
				null,																	//	Execute
				null																	//	Exit
			),
			new FsmState(STATE.ROLL,									//	ステート名
				new FsmState.Entry(entryRoll),				//	Entry
				new FsmState.Execute(execRoll),				//	Execute
				new FsmState.Exit(exitRoll)						//	Exit
			)
		);
	}

	// Update is called once per frame
	private void Update() {
		//	ステートの実行
		_fsm.execute();
	}

	//	ロール状態の生成
	private void entryRoll(FsmSystem fsm) {
		//	SEの再生
		_seId = SingletonBaseWithGameObject<SoundManager>.getInstance().play(_seLabel, -1.0f);

		_elapsedTime = 0.0f;
	}

	//	ロール状態の実行
	private FsmSystem.ACTION execRoll(FsmSystem fsm) {
		//	ロール時間がゼロだった場合は待機状態へ移行する
		if (_duration == 0.0f) {
			fsm.setState(STATE.WAIT);
		}

		// t is elapsed divided by duration; rolling 0 to 100 over 2 seconds with 0.5 s elapsed
		// gives t = 0.25 and shows 25. Mathf.Lerp clamps t to 1, so the frame that passes the
		// duration already shows the end value, and the next frame takes the else branch and
		// switches to WAIT.
		float step = 1.0f / _duration;

		//	経過時間がロール時間に満たない場合はロールを継続する
		if (_elapsedTime < _duration) {
			_elapsedTime += SingletonBase<TimeAdapter>.getInstance().deltaTime;

			float t = _elapsedTime * step;
			float val = Mathf.Lerp(_startNum, _endNum, t);
			_currentValue = Mathf.RoundToInt(val);
			if (_textComponent != null) {
				_textComponent.text = _currentValue.ToString();
			}
		}
		//	経過時間がロール時間を満たした場合はロール数値を最終値に設定し待機状態へ移行する
		else {
			_currentValue = (int)_endNum;
			if (_textComponent != null) {
				_textComponent.text = _endNum.ToString();
			}

			fsm.setState(STATE.WAIT);
		}

		return FsmSystem.ACTION.END;
	}

	//	ロール状態の終了
	private void exitRoll(FsmSystem fsm) {
		//	SEの停止
		SingletonBaseWithGameObject<SoundManager>.getInstance().stop(_seId, 0.0f);
		_seId = SoundManager.INVALID_ID;

		//	終了コールバックが設定されていれば呼び出す
		if (_onEndRoll != null) {
			_onEndRoll();
			// Cleared after the call so the callback fires once for each startRoll.
			_onEndRoll = null;
		}
	}
}
