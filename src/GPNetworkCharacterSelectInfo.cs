/*
 * Runs one player's slot of the online character select as a state machine that Awake builds from
 * nine states. These are an empty init state, control, character, cassette, topknot category,
 * topknot, submit, a pre-join wait and a dialog state. In the wait state the slot shows a waiting
 * dialog until a join request is flagged, then moves to character selection. Entering submit
 * stores the chosen character in the scene-wide network parameters and reports onFix to the
 * registered listener; leaving submit reports onUnFix. Backing out of character selection leaves
 * the room only for the host pad, and separate methods show the matchmaking dialog while toggling
 * Enabled.
 */
using UnityEngine;

 /// <summary>
/// オンラインプレイのキャラクター選択時情報
/// </summary>
public class GPNetworkCharacterSelectInfo : AbstractGPCharacterSelectInfo
{
	#region 定義
	// ステート
	private struct State
	{
		/// <summary>
		/// These hold the indices returned by fsm.add in Awake, not fixed values, so they are
		/// meaningful only after Awake has run.
		/// </summary>
		public int INIT;                // 初期化
		public int CONTROL_SELECT;      // コントローラ選択
		public int CHARACTER_SELECT;    // キャラクター選択
		public int CASSETTE_SELECT;     // カセット選択
		public int TOPKNOT_CATEGORY_SELECT;     // トップノットカテゴリ選択
		public int TOPKNOT_SELECT;     // トップノット選択
		public int SUBMIT;              // 決定
		public int WAIT;                // オンライン待機
		public int DIALOG;              // ダイアログ
	}
	#endregion //定義

	#region メンバ変数
	/// <summary>
	/// 次のステート
	/// </summary>
	private State STATE;

	/// <summary>
	/// ホストプレイヤー番号
	/// </summary>
	const int HOST_PLAYER_INDEX = 0;

	/// <summary>
	/// 入室待機中ダイアログ
	/// </summary>
	[SerializeField]
	private UnityEngine.GameObject _waitingObj = null;

	/// <summary>
	/// 退室イベント
	/// </summary>
	private IEntryExitCharacterSelectListener _entryExitCharacterSelectListener;
	
	/// <summary>
	/// 対戦相手を探している最中ダイアログ
	/// </summary>
	[SerializeField]
	private UnityEngine.GameObject _engageWaiting;
	#endregion //メンバ変数

    #region プロパティ
    /// <summary>
    /// 有効かどうか
    /// </summary>
    public bool Enabled { get; set; }
    #endregion //プロパティ

	#region メソッド
	/// <summary>
	/// インターフェース
	/// </summary>
	public interface IEntryExitCharacterSelectListener
	{
		/// <summary>
		/// 退室ボタンを押した
		/// </summary>
		void onExitCharacterSelect();
		/// <summary>
		/// 決定ボタンを押した
		/// </summary>
		/// <param name="padIndex"></param>
		void onFix(int padIndex);
		/// <summary>
		/// 決定を取り消した
		/// </summary>
		/// <param name="padIndex"></param>
		void onUnFix(int padIndex);
	}

	/// <summary>
	/// 入室選退室択ハンドラ登録
	/// </summary>
	/// <param name="listener"></param>
	public void registerExitCharacterSelectListener(IEntryExitCharacterSelectListener listener)
	{
		// Only one listener is held; a later registration replaces the earlier one.
		_entryExitCharacterSelectListener = listener;
	}
	/// <summary>
	/// 入室退室選択ハンドラ登録解除
	/// </summary>
	public void unregisterExitCharacterSelectListener()
	{
		_entryExitCharacterSelectListener = null;
	}
	/// <summary>
	/// 対戦相手を探しに行く
	/// </summary>
	public void enableEnageWait()
	{
		_engageWaiting.SetActive(true);
		// Enabled is cleared while the matchmaking dialog is visible and set again by
		// disableEnageWait.
		this.Enabled = false;
	}
	/// <summary>
	/// 対戦相手を探しに行くのを終了していつもの画面に戻る
	/// </summary>
	public void disableEnageWait()
	{
		_engageWaiting.SetActive(false);
		this.Enabled = true;
	}
	#endregion //メソッド

	private void Awake()
    {
        // Nine matches the number of fsm.add calls below; adding a state means raising this count
        // as well.
        fsm.init(9);

		// The init state has no entry, execute or exit callbacks.
		STATE.INIT = fsm.add(new FsmState("init",      null, null,      null));
		STATE.CONTROL_SELECT = fsm.add(new FsmState("control",   new FsmState.Entry(entryControl),   new FsmState.Execute(execControl),   new FsmState.Exit(exitControl)));
		STATE.CHARACTER_SELECT = fsm.add(new FsmState("character", new FsmState.Entry(entryCharacter), new FsmState.Execute(execCharacter), new FsmState.Exit(exitCharacter)));
		STATE.CASSETTE_SELECT = fsm.add(new FsmState("cassette",  new FsmState.Entry(entryCassette),  new FsmState.Execute(execCassette),  new FsmState.Exit(exitCassette)));
		STATE.TOPKNOT_CATEGORY_SELECT = fsm.add (new FsmState ("topKnotCategory", new FsmState.Entry (entryTopKnotCategory), new FsmState.Execute (execTopKnotCategory), new FsmState.Exit (exitTopKnotCategory)));
        STATE.TOPKNOT_SELECT = fsm.add(new FsmState("topKnot", new FsmState.Entry(entryTopKnot), new FsmState.Execute(execTopKnot), new FsmState.Exit(exitTopKnot)));
		STATE.SUBMIT = fsm.add(new FsmState("submit",  new FsmState.Entry(entrySubmit),  new FsmState.Execute(execSubmit),  new FsmState.Exit(exitSubmit)));
		STATE.WAIT = fsm.add(new FsmState ("wait", new FsmState.Entry (entryWait), new FsmState.Execute (execWait), new FsmState.Exit (exitWait)));
		STATE.DIALOG = fsm.add (new FsmState ("dialog", new FsmState.Entry (entryDialog), new FsmState.Execute (execDialog), new FsmState.Exit (exitDialog)));

		// Starts the machine only after every state index has been stored in STATE.
		fsm.execute();
	}

	/// <summary>
	/// ステート：キャラセレ入室選択後決定ボタン押下
	/// </summary>
	/// <param name="fsm"></param>
	protected override void entrySubmit(FsmSystem fsm)
	{
		base.entrySubmit(fsm);

		// 決定したキャラクター情報を設定
		var singleton = GameSceneManager.getInstance();
		// The parameter array is written only when padIndex is a valid slot in it; onFix below is
		// reported either way.
		if(ArrayExtension.isValidIndex(singleton.param.networkCharacterParams, padIndex) == true)
		{
			singleton.param.networkCharacterParams[padIndex] = characterParam;
		}

		// 決定ボタンを押した
		if (_entryExitCharacterSelectListener != null)
		{
			_entryExitCharacterSelectListener.onFix(padIndex);
		}
	}

	/// <summary>
	/// ステート：キャラセレ入室選択後決定ボタン押下
	/// </summary>
	/// <param name="fsm"></param>
	protected override FsmSystem.ACTION execSubmit(FsmSystem fsm)
	{
		// When a pad is assigned but canSubmit fails, the stored previous state is pointed at
		// character selection before the base step runs.
		if (padIndex != -1 && !canSubmit())
		{
			_prevStateIndex = STATE.CHARACTER_SELECT;
		}

		return base.execSubmit(fsm);
	}

	/// <summary>
	/// ステート：キャラセレ入室選択後決定ボタン押下
	/// </summary>
	/// <param name="fsm"></param>
	protected override void exitSubmit(FsmSystem fsm)
	{
		base.exitSubmit(fsm);

		// 決定ボタン取り消し
		if (_entryExitCharacterSelectListener != null)
		{
			// Reports onUnFix each time the submit state is left, undoing the onFix sent from
			// entrySubmit.
			_entryExitCharacterSelectListener.onUnFix(padIndex);
		}
	}

	/// <summary>
	/// ステート：キャラセレ入室前待機中
	/// </summary>
	/// <param name="fsm"></param>
	private void entryWait(FsmSystem fsm)
    {
		// Called here so the lists and animators reflect whatever fsm.curStateIndex reports while
		// this entry runs.
		setActiveListText();

		if(arrowAnimator != null) {
			arrowAnimator.setActiveObjects(false);
		}

		setActiveTopknotIndicators(false);

		if(characterSelectPanel != null) {
			// Marks this display slot as not joined while waiting; execWait sets it back to joined
			// once the join request arrives.
			characterSelectPanel.setCharacterJoinState(displayIndex, false);
		}

		if (_waitingObj != null)
		{
			_waitingObj.SetActive(true);
		}

		if (scrollBar != null) {
			scrollBar.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// ステート：キャラセレ入室前待機中 実行
	/// </summary>
	/// <param name="fsm">Fsm.</param>
	private FsmSystem.ACTION execWait(FsmSystem fsm)
    {
        // No state change is requested on this path, so the slot stays in wait and the check
        // repeats on each execution until _isRequestJoin becomes true.
        if (_isRequestJoin == false)
        {
            return FsmSystem.ACTION.END;
        }
		
		if(characterSelectPanel != null) {
			characterSelectPanel.setCharacterJoinState(displayIndex, true);
		}

		// Moving to character selection runs exitWait, which restores the arrows, resets input and
		// hides the waiting dialog.
		fsm.setState(STATE.CHARACTER_SELECT);
		return FsmSystem.ACTION.END;
    }	
	/// <summary>
	/// ステート：キャラセレ入室前待機中終了
	/// </summary>
	/// <param name="fsm">Fsm.</param>
	private void exitWait(FsmSystem fsm)
    {
		if(arrowAnimator != null) {
			arrowAnimator.setActiveObjects(true);
		}

		// 入力をリセット
		this.resetInput();

		if (_waitingObj != null)
		{
			_waitingObj.SetActive(false);
		}
	}

    #region オーバーライド
    /// <summary>
    /// ステート：キャラ選択
    /// </summary>
    protected override void backFromCharacter()
    {
		// Input is reset for every pad before the host check, so a non-host pad's back press is
		// consumed without leaving the room.
		this.resetInput();

		// ホストプレイヤー以外は、戻る事が必要です
		if (padIndex != HOST_PLAYER_INDEX) { return; }

		// 部屋から出る
		if (_entryExitCharacterSelectListener != null)
		{
			_entryExitCharacterSelectListener.onExitCharacterSelect();
		}

		// The sound plays only on the host path, after the listener has been told to leave the
		// room.
		UIUtility.playUISE("SE_sys_cmn_01");
	}

	/// <summary>
	/// ステート：キャラセレ入室選択後決 リスト表示
	/// </summary>
	protected override void setActiveListText()
    {
        // Every list and animator flag below is derived from this single index. For example, in
        // CASSETTE_SELECT only the cassette list is visible, the character animator's ACTIVE is
        // true, the topknot animator's ACTIVE is false, and every SUBMIT flag is false.
        int curState = fsm.curStateIndex;

        if(characterList != null) {
            characterList.setVisible(curState == STATE.CHARACTER_SELECT);
        }

        if(cassetteList != null) {
            cassetteList.setVisible(curState == STATE.CASSETTE_SELECT);
        }

        if(topKnotList != null) {
            // Stays visible across both topknot states, so moving between category and item
            // selection does not hide it.
            topKnotList.setVisible(curState == STATE.TOPKNOT_CATEGORY_SELECT || curState == STATE.TOPKNOT_SELECT);
        }

        if (controlTypeAnimator != null)
        {
			controlTypeAnimator.SetBool(ANIM.SUBMIT, curState == STATE.SUBMIT);
        }

        if (characterTypeAnimator != null)
        {
            // Active through both character and cassette selection, even though the character list
            // itself shows only during character selection.
            bool active = curState == STATE.CHARACTER_SELECT || curState == STATE.CASSETTE_SELECT;
			characterTypeAnimator.SetBool(ANIM.ACTIVE, active);
			characterTypeAnimator.SetBool(ANIM.SUBMIT, curState == STATE.SUBMIT);
        }

        if (topknotTypeAnimator != null)
        {
            bool active = curState == STATE.TOPKNOT_CATEGORY_SELECT || curState == STATE.TOPKNOT_SELECT;
			topknotTypeAnimator.SetBool(ANIM.ACTIVE, active);
			topknotTypeAnimator.SetBool(ANIM.SUBMIT, curState == STATE.SUBMIT);
        }
    }
    #endregion //オーバーライド
}
