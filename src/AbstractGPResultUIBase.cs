/*
 * Drives the grand prix result screen. startResult focuses the first button, turns input off, and
 * sets animator flags for the winner and the way the match was settled. nextState advances the
 * animation. The menu choices forward to the shared multi-battle UI and then put it into its wait
 * state. Signed numbers are formatted by rotating through three converter instances.
 */
using UnityEngine.EventSystems;

/// <summary>
/// 分岐型剣バトルのリザルト演出UI
/// 概ね分岐型剣バトルのリザルト画面の制御
/// </summary>
public partial class AbstractGPResultUIBase : AbstractResultUIBase
{
	/// <summary>
	/// Must equal the length of _i2SCnvs, since getAddSignNumeric wraps its index with this value.
	/// </summary>
	private const int MAX_I2S_ACTIVETION = 3;

	[UnityEngine.SerializeField]
	private AbstractGPMultiBattleUIBase _ui;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject _inResultFirstSelectedButton;

	[UnityEngine.SerializeField]
	private UnityEngine.Animator _resultAnimator;

	[UnityEngine.SerializeField]
	private CustomInputModule _inputModule;

	private IntToStringConverter[] _i2SCnvs = new IntToStringConverter[] { new IntToStringConverter(), new IntToStringConverter(), new IntToStringConverter() };
	private int _currentI2SIndex = 0;

	/// <summary>
	/// リザルトを開始する
	/// </summary>
	/// <param name="winnerTeam">勝利したチーム</param>
	/// <param name="causeOfSettlement">決着の種類</param>
	public void startResult(MoveSceneParam.GPTeamParam.TEAM_TYPE winnerTeam, AbstractGPRule.CAUSE_OF_SETTLEMENT causeOfSettlement)
	{
		EventSystem eventSys = EventSystem.current;
		if (eventSys != null)
		{
			if (_inResultFirstSelectedButton != null)
			{
				eventSys.SetSelectedGameObject(_inResultFirstSelectedButton);
			}
			// Selection is set before input is turned off, so the first button is already focused
			// while input is off.
			UIUtility.setInputActive(eventSys, false);
		}

		if (_inputModule != null)
		{
			// The result menu is handed to player 0 for control.
			_inputModule.setControlPlayer(0);
		}

		if (_resultAnimator != null)
		{
			// For INVALID, RED or BLUE exactly one of Draw, RedWin and BlueWin is true; INVALID
			// counts as a draw, and any other team value leaves all three false.
			_resultAnimator.SetBool(ANIM.DRAW_BOOL, winnerTeam == MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID);
			_resultAnimator.SetBool(ANIM.RED_WIN_BOOL, winnerTeam == MoveSceneParam.GPTeamParam.TEAM_TYPE.RED);
			_resultAnimator.SetBool(ANIM.BLUE_WIN_BOOL, winnerTeam == MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE);
			// The miss count is shown only when the match was settled by DEATH_COUNT.
			_resultAnimator.SetBool(ANIM.DISP_MISS_COUNT_BOOL, causeOfSettlement == AbstractGPRule.CAUSE_OF_SETTLEMENT.DEATH_COUNT);
			_resultAnimator.SetTrigger(ANIM.START_TRIGGER);
		}

		UIUtility.playUISE("SE_sys_telop_07");
	}

	/// <summary>
	/// 次の状態へアニメ－ションを遷移を行う
	/// </summary>
	public void nextState()
	{
		if (_resultAnimator == null)
		{
			return;
		}

		_resultAnimator.SetTrigger(ANIM.NEXT_TRIGGER);
	}

	/// <summary>
	/// リザルトメニューでreplayを行う
	/// </summary>
	public override void rematch()
	{
		if (_ui == null)
		{
			return;
		}

		EventSystem eventSys = EventSystem.current;
		if (eventSys != null)
		{
			// Clearing the selection before the rematch leaves no button focused while waiting.
			eventSys.SetSelectedGameObject(null);
		}

		_ui.rematch();

		// 他のプレイヤーの操作を受け付けないようにする
		_ui.changeWaitState();
	}

	/// <summary>
	/// リザルトメニューでキャラクター選択画面に戻る
	/// </summary>
	public override void backToSetup()
	{
		if (_ui == null)
		{
			return;
		}

		_ui.backToSetup();

		// 他のプレイヤーの操作を受け付けないようにする
		_ui.changeWaitState();
	}

	/// <summary>
	/// リザルトメニューでタイトル画面に戻る
	/// </summary>
	public override void backToTop()
	{
		if (_ui == null)
		{
			return;
		}

		_ui.backToTop();

		// 他のプレイヤーの操作を受け付けないようにする
		_ui.changeWaitState();
	}

	/// <summary>
	/// Returns the number as a signed string from one of the three converters in turn.
	/// </summary>
	protected override string getAddSignNumeric(int num)
	{
		// IntToStringConverterが同時に複数使えないので暫定対応
		_currentI2SIndex++;
		// The index advances before use and wraps to 0..2, so successive calls use converters 1,
		// 2, 0, 1 and so on. Each converter is reused only on every third call, and the index
		// never grows toward overflow.
		_currentI2SIndex = _currentI2SIndex % MAX_I2S_ACTIVETION;
		return _i2SCnvs[_currentI2SIndex].addPlusSignConvert(num);
	}

	//----------------------------------------------------------------------
	/// <summary>
	/// アニメーション用定義
	/// </summary>
	public struct ANIM
	{
		/// <summary>
		/// Parameter names are hashed once when the type initializes, so the animator calls pass
		/// ints instead of strings.
		/// </summary>
		public static readonly int NEXT_TRIGGER = UnityEngine.Animator.StringToHash("Next");
		public static readonly int START_TRIGGER = UnityEngine.Animator.StringToHash("Start");
		public static readonly int RED_WIN_BOOL = UnityEngine.Animator.StringToHash("RedWin");
		public static readonly int BLUE_WIN_BOOL = UnityEngine.Animator.StringToHash("BlueWin");
		public static readonly int DRAW_BOOL = UnityEngine.Animator.StringToHash("Draw");
		public static readonly int DISP_MISS_COUNT_BOOL = UnityEngine.Animator.StringToHash("DispMissCount");
	}
}
