/*
 * Drives one player's panel on the online character/topknot select screen through a state machine:
 * WAIT, INIT, then team, character, topknot category, topknot and SUBMIT. A call to init parks the
 * panel in WAIT, and open or setControllable(true) enters INIT, which routes to team or character
 * select by the battle mode. Each state's entry hook mirrors the choice on the parent
 * InternetCharacterSelectPanel at this panel's display index. On SUBMIT it writes the final
 * character parameters and team into the shared GameSceneManager params for the network session.
 */
using UnityEngine;

/// <summary>
/// キャラクター／トップノット選択画面で各キャラクタの情報を管理するクラス
/// </summary>
public class InternetCharacterInfo : AbstractCharacterSelectInfo
{
    /// <summary>
    /// Cleared by enableEngageWait and set again by disableEngageWait, alongside the waiting text.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// キャラクター選択画面の開始を行ったか判別する
    /// </summary>
    public bool isFirstSelectedState
    {
        // True in whichever state a mode starts in after INIT. For a private team battle that is
        // team select, and for a public team battle or a non-team battle it is character select. A
        // team battle sitting in team select also counts here, whatever _isPublic is.
        get { return (isTeamBattle && fsm.isState(STATE_INDEX.TEAM_STATE_INDEX)) ||
                (isTeamBattle && _isPublic && fsm.isState(STATE_INDEX.CHARACTER_STATE_INDEX)) ||
                (!isTeamBattle && fsm.isState(STATE_INDEX.CHARACTER_STATE_INDEX)); }
    }

    /// <summary>
    /// キャラクター選択画面を抜けたことを示す
    /// </summary>
	public bool isExit
	{
        // WAIT is also the state init leaves behind, so this is already true before open is ever
        // called, not only after leaving selection.
        get { return fsm.isState(STATE.WAIT); }
	}

    /// <summary>
    /// 設定中かを判断する
    /// </summary>
    public bool isSetting
    {
        get { return _isSetting; }
    }

    /// <summary>
    /// 自分以外のオブジェクトを表示しない場合のインデックス
    /// </summary>
    private const int INVALID_DISPLAY_INDEX = -1;

    /// <summary>
    /// 表示部分のオブジェクト
    /// </summary>
    [SerializeField]
    private GameObject _controlObjects;

    /// <summary>
    /// 親であるキャラクター選択画面のインスタンス
    /// </summary>
    private InternetCharacterSelectPanel _characterPanel;

    /// <summary>
    /// 設定中かを判断するフラグ
    /// </summary>
    private bool _isSetting = false;

    /// <summary>
    /// 公開か
    /// </summary>
    private bool _isPublic = false;

    /// <summary>
    /// コントローラインデックス
    /// </summary>
    private int _controllerIndex = 0;

    /// <summary>
    /// キャラクター選択確定を待っていることを示すオブジェクト
    /// </summary>
    [SerializeField]
    private GameObject _waitingText;

    /// <summary>
    /// 表示番号
    /// </summary>
    private int _displayIndex = INVALID_DISPLAY_INDEX;

    #region 公開メソッド

    /// <summary>
    /// 初期化を行う
    /// </summary>
    /// <param name="characterPanel">キャラクター選択画面のインスタンス</param>
    /// <param name="characterDataController">キャラクター参照データ</param>
    /// <param name="topknotDataController">トップノット参照データ</param>
    /// <param name="displayIndex">表示番号</param>
    public void init(
        InternetCharacterSelectPanel characterPanel,
        ICharacterDataController characterDataController,
        ITopknotDataController topknotDataController,
        int displayIndex)
    {
        // These two fields must be set before any state entry runs, because every panel call in
        // the entry hooks passes _displayIndex and skips the call when _characterPanel is null.
        _characterPanel = characterPanel;
        _displayIndex = displayIndex;

        if (teamController != null)
        {
            teamController.init(0, false);
        }

        // The state is set last so the panel starts idle. The index stays at -1 until this runs.
        setCharacterControlType(BattleDef.CONTROL_TYPE.PLAYER);

        // 待機状態にする
        fsm.setState(STATE.WAIT);
    }

    /// <summary>
    /// キャラクター選択を開始する
    /// </summary>
    public void open(int teamId, bool isPublic, int controllerIndex)
    {
        // A teamId of -1 means a non-team battle; any other value, 0 included, is treated as a
        // team battle.
        isTeamBattle = teamId != -1;
        _isPublic = isPublic;
        _controllerIndex = controllerIndex;

        // The team is preset here so that entryInit can show it straight away for public team
        // battles, which skip team select.
        if (isTeamBattle)
        {
            setSelectedTeamId(teamId);
        }

        if (teamTypeAnimator != null)
        {
            teamTypeAnimator.gameObject.SetActive(isTeamBattle);
        }

        // Entering INIT runs entryInit at once, which resets input and moves on to team or
        // character select.
        fsm.setState(STATE.INIT);
    }

    /// <summary>
    /// 操作可能かの設定
    /// </summary>
    /// <param name="isControllable">操作可能か</param>
    /// <param name="controllerIndex">コントローラ番号</param>
	public void setControllable(bool isControllable, int controllerIndex = 0)
	{
        // Without control objects the call returns before touching the state machine, so the panel
        // keeps its current state.
        if (_controlObjects == null)
        {
            return;
        }

        _controlObjects.SetActive(isControllable);

		if (isControllable)
		{
			// controlPlayer is the index later used by entrySubmit, while _controllerIndex from
			// open is the one nextFromTeam writes.
			controlPlayer = controllerIndex;
            fsm.setState(STATE.INIT);
		}
		else
		{
            fsm.setState(STATE.WAIT);
		}
    }

    /// <summary>
    /// キャラクター選択を決定状態にする
    /// </summary>
    public void setFix()
    {
        // Skips the remaining selection steps and enters SUBMIT, so entrySubmit stores the current
        // choices.
        goSubmitState();
    }

    /// <summary>
    /// 他のプレイヤーのキャラクター選択待ちであることを示す
    /// </summary>
    public void enableEngageWait()
    {
        if (_waitingText != null)
        {
            _waitingText.SetActive(true);
        }
        // Enabled is toggled only here and in disableEngageWait, paired with the waiting text.
        Enabled = false;
    }

    /// <summary>
    /// 他のプレイヤーのキャラクター選択待ち解除
    /// </summary>
    public void disableEngageWait()
    {
        if (_waitingText != null)
        {
            _waitingText.SetActive(false);
        }
        Enabled = true;
    }

    #endregion

    /// <summary>
    /// States are registered in the order WAIT, INIT, team, character, topknot category, topknot,
    /// submit. The STATE_INDEX constants (team 2 … submit 6) assume this order, so
    /// setActiveListText and isFirstSelectedState break if it changes. WAIT and INIT have no exec
    /// step.
    /// </summary>
    private void Awake()
    {
        // ステートを初期化
        fsm.init(
            new FsmState(STATE.WAIT, entryWait, null),
            new FsmState(STATE.INIT, entryInit, null), 
            new FsmState(STATE.TEAM_SELECT, entryTeam, execTeam, exitTeam),
            new FsmState(STATE.CHARACTER_SELECT, entryCharacter, execCharacter, exitCharacter),
            new FsmState(STATE.TOPKNOT_CATEGORY_SELECT, entryTopKnotCategory, execTopKnotCategory, exitTopKnotCategory),
            new FsmState(STATE.TOPKNOT_SELECT, entryTopKnot, execTopKnot, exitTopKnot),
            new FsmState(STATE.SUBMIT, entrySubmit, execSubmit, exitSubmit)
        );
    }

    #region ステート処理

    /// <summary>
    /// 初回状態への遷移処理を行う
    /// </summary>
    /// <param name="fsm">ステートマシーンへのインターフェイス</param>
    private void entryInit(FsmSystem fsm)
    {
        // 入力を初期化
        resetInput();
        // The player item is rebuilt for every selection round, so each call to open starts from
        // fresh input.
        playerItem.init(PlayerController.createPlayerItem(PlayerController.SCENE_TYPE.BATTLE), 128);

        // Routing rule: a public team battle goes straight to character select with its preset
        // team, a private team battle goes to team select, and a non-team battle goes to character
        // select.
        if (isTeamBattle)
        {
            if (_isPublic)
            {
                if (_characterPanel != null)
                {
                    // The selected team id is cast directly to TEAM_TYPE, so team ids and enum
                    // values must line up.
                    TeamInfoTypedef.TEAM_TYPE teamType = (TeamInfoTypedef.TEAM_TYPE)getSelectedTeamId();
                    _characterPanel.dispAllTeamUIs(_displayIndex, teamType);
                }

                fsm.setState(STATE.CHARACTER_SELECT);
            }
            else
            {
                fsm.setState(STATE.TEAM_SELECT);
            }
        }
        else
        {
            fsm.setState(STATE.CHARACTER_SELECT);
        }
    }

    /// <summary>
    /// チーム選択に遷移したとき
    /// </summary>
    /// <param name="fsm">ステートマシーンへのインターフェイス</param>
    protected override void entryTeam(FsmSystem fsm)
    {
        // _isSetting turns true on entering team or character select and false only in entryWait.
        // Topknot and submit states keep whatever value it had.
        _isSetting = true;

        base.entryTeam(fsm);

        if (_characterPanel != null)
        {
            TeamInfoTypedef.TEAM_TYPE teamType = (TeamInfoTypedef.TEAM_TYPE)getSelectedTeamId();
            // Shows the current team's emblem and color and resets the emblem color each time team
            // select is entered, including when coming back from character select.
            _characterPanel.dispTeamEmblem(_displayIndex, teamType);
            _characterPanel.dispTeamColor(_displayIndex, teamType);
            _characterPanel.setDefaultEmblemColor(_displayIndex);
        }
    }

    /// <summary>
    /// キャラクター選択に遷移したとき
    /// </summary>
    /// <param name="fsm">ステートマシーンへのインターフェイス</param>
    protected override void entryCharacter(FsmSystem fsm)
    {
        _isSetting = true;

        base.entryCharacter(fsm);

        if (_characterPanel != null)
        {
            // The rotate flag is true in character and submit states and false in both topknot
            // states.
            _characterPanel.rotateCharacter(_displayIndex, true);
        }
    }

    /// <summary>
    /// トップノットカテゴリ選択に遷移したとき
    /// </summary>
    /// <param name="fsm">ステートマシーンへのインターフェイス</param>
    protected override void entryTopKnotCategory(FsmSystem fsm)
    {
        base.entryTopKnotCategory(fsm);

        if (_characterPanel != null)
        {
            _characterPanel.rotateCharacter(_displayIndex, false);
        }
    }

    /// <summary>
    /// トップノット選択に遷移したとき
    /// </summary>
    /// <param name="fsm">ステートマシーンへのインターフェイス</param>
    protected override void entryTopKnot(FsmSystem fsm)
    {
        base.entryTopKnot(fsm);

        if (_characterPanel != null)
        {
            _characterPanel.rotateCharacter(_displayIndex, false);
        }
    }

    /// <summary>
    /// 選択完了に遷移したとき
    /// </summary>
    /// <param name="fsm">ステートマシーンへのインターフェイス</param>
    protected override void entrySubmit(FsmSystem fsm)
    {
        base.entrySubmit(fsm);

        if (_characterPanel != null)
        {
            _characterPanel.rotateCharacter(_displayIndex, true);
            _characterPanel.setSubmitState(_displayIndex, true);
        }

        // 最終的に確定したパーソナルパラメータを格納する
        GameSceneManager sceneManager = GameSceneManager.getInstance();
        // The index check means a controlPlayer outside networkCharacterParams silently skips
        // storing the character parameters.
        if (sceneManager.param.networkCharacterParams.isValidIndex(controlPlayer))
        {
            sceneManager.param.networkCharacterParams[controlPlayer] = characterParam;
        }

        // サーバ通信用パラメータセットアップ
        if (isTeamBattle)
        {
            // The team is taken from teamController.getDataIndex() here, while nextFromTeam stores
            // getSelectedTeamId() under _controllerIndex instead.
            sceneManager.param.networkMultiPlayParam.playerParams[controlPlayer].team = teamController.getDataIndex();
        }
    }

    /// <summary>
    /// 決定完了をやめたとき
    /// </summary>
    protected override void exitSubmit(FsmSystem fsm)
    {
        base.exitSubmit(fsm);

        if (_characterPanel != null)
        {
            // Clears only the submitted mark on the panel. The character rotation set in
            // entrySubmit is left as it was.
            _characterPanel.setSubmitState(_displayIndex, false);
        }
    }

    /// <summary>
    /// 待機状態状態に遷移したとき
    /// </summary>
    private void entryWait(FsmSystem fsm)
    {
        _isSetting = false;
    }

    #endregion

    #region abstract・virtualメソッド

    protected override void nextFromTeam()
    {
        int selectTeamId = getSelectedTeamId();
        GameSceneManager sceneManager = GameSceneManager.getInstance();
        // The chosen team is written to the shared params before leaving team select, and the
        // panel then shows every team UI for it.
        sceneManager.param.networkMultiPlayParam.playerParams[_controllerIndex].team = selectTeamId;

        if (_characterPanel != null)
        {
            TeamInfoTypedef.TEAM_TYPE teamType = (TeamInfoTypedef.TEAM_TYPE)getSelectedTeamId();
            _characterPanel.dispAllTeamUIs(_displayIndex, teamType);
        }

        // キャラクター選択に移行
        fsm.setState(STATE.CHARACTER_SELECT);

        UIUtility.playUISE("SE_sys_cmn_00");
    }

    protected override void changeDispTeam()
    {
        // The team shown moves by moveDirection first, so the emblem and color below reflect the
        // new team.
        teamController.updateContents(moveDirection);

        if (_characterPanel != null)
        {
            // 表示中チームのエンブレムに切り替え
            TeamInfoTypedef.TEAM_TYPE teamType = (TeamInfoTypedef.TEAM_TYPE)getSelectedTeamId();
            _characterPanel.dispTeamEmblem(_displayIndex, teamType);
            _characterPanel.dispTeamColor(_displayIndex, teamType);
        }

        activeArrowAnimator();

        UIUtility.playUISE("SE_sys_cmn_02");
    }

    protected override void backFromCharacter()
    {
        UIUtility.playUISE("SE_sys_cmn_01");

        // Only a private team battle has a team step to go back to. In public or non-team battles
        // this override changes no state and only plays the sound.
        if (!_isPublic && isTeamBattle)
        {
            // 前回選択したチーム構成状態へ
            fsm.setState(STATE.TEAM_SELECT);
        }
    }

    protected override void backFromSubmit()
    {
        // 前回選択した状態へ
        string nextState = string.Empty;
        // A category id of -1 sends the player back to category select; any other id returns to
        // the topknot list inside that category.
        if (topKnotList.getCategoryId() == -1)
        {
            nextState = STATE.TOPKNOT_CATEGORY_SELECT;
        }
        else
        {
            nextState = STATE.TOPKNOT_SELECT;
            fsm.setState(STATE.TOPKNOT_SELECT);
        }
        fsm.setState(nextState);
    }

    protected override void setActiveListText()
    {
        // 現在のステートインデックス（ 各ステートの表示が有効になるインデックス ）
        int currentStateIndex = fsm.curStateIndex;

        // チーム選択リストUIへの参照が存在したらstateがTEAM_SELECTのとき（INTERNET_STATE.TEAM_SELECTのときのindex＝2）の
        // 時にだけアクティブにしたいのでその条件
        if (teamController != null)
        {
            // Each list is visible only in its own state. The topknot list covers both the
            // category state (4) and the item state (5), and everything is hidden in WAIT and
            // INIT.
            teamController.setVisible(currentStateIndex == STATE_INDEX.TEAM_STATE_INDEX);
        }

        if (characterList != null)
        { // キャラクタリストUIへの参照が存在したらstateがCHARACTER_SELECTのとき（INTERNET_STATE.CHARACTER_SELECTのときのindex＝3）の
            // 時にだけアクティブにしたいのでその条件
            characterList.setVisible(currentStateIndex == STATE_INDEX.CHARACTER_STATE_INDEX);
        }

        if (topKnotList != null)
        {
            // トップノットUIへの参照が存在したらstateがTOPKNOT_SELECTのとき（INTERNET_STATE.TOPKNOT_SELECTのときのindex＝5）の時に
            // だけアクティブにしたいのでその条件+stateがTOPKNOT_CATEGORY_SELECT（INTERNET_STATE.TOPKNOT_CATEGORY_SELECTのときの
            // indexの値は4）のときもアクティブにしたいのでその条件もはさむ
            topKnotList.setVisible(currentStateIndex == STATE_INDEX.TOPKNOT_CATEGORY_STATE_INDEX
                || currentStateIndex == STATE_INDEX.TOPKNOT_STATE_INDEX);
        }

        if (isTeamBattle && teamTypeAnimator != null)
        {
            // The team animator is driven only in team battles; in other modes open has already
            // deactivated its object.
            teamTypeAnimator.SetBool(ANIM.ACTIVE, currentStateIndex == STATE_INDEX.TEAM_STATE_INDEX);
            teamTypeAnimator.SetBool(ANIM.SUBMIT, currentStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX);         // 確定
        }

        // キャラクターUI
        if (characterTypeAnimator != null)
        {
            // In SUBMIT the team, character and topknot animators all set SUBMIT true and ACTIVE
            // false together.
            characterTypeAnimator.SetBool(ANIM.ACTIVE, currentStateIndex == STATE_INDEX.CHARACTER_STATE_INDEX);
            characterTypeAnimator.SetBool(ANIM.SUBMIT, currentStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX);         // 確定
        }

        // トップノットUI
        if (topknotTypeAnimator != null)
        {
            topknotTypeAnimator.SetBool(ANIM.ACTIVE,
                    currentStateIndex == STATE_INDEX.TOPKNOT_CATEGORY_STATE_INDEX
                 || currentStateIndex == STATE_INDEX.TOPKNOT_STATE_INDEX);
            topknotTypeAnimator.SetBool(ANIM.SUBMIT, currentStateIndex == STATE_INDEX.SUBMIT_STATE_INDEX);         // 確定
        }
    }

    #endregion

    /// <summary>
    /// ステートマシーン用文字列定数
    /// </summary>
	private struct STATE
    {
        /// <summary>
        /// These names key the FSM states registered in Awake and passed to setState throughout the
        /// class.
        /// </summary>
        public const string WAIT = "wait";
        public const string INIT = "init";
        public const string TEAM_SELECT = "team";
        public const string CHARACTER_SELECT = "character";
        public const string TOPKNOT_CATEGORY_SELECT = "topKnotCategory";
        public const string TOPKNOT_SELECT = "topKnot";
        public const string SUBMIT = "submit";
    }

    // FSMステート定数
    private struct STATE_INDEX
    {
        /// <summary>
        /// Positions match the registration order in Awake. INIT (1) has no constant because
        /// setActiveListText never tests for it.
        /// </summary>
        public const int WAIT_STATE_INDEX = 0;
        public const int TEAM_STATE_INDEX = 2;
        public const int CHARACTER_STATE_INDEX = 3;
        public const int TOPKNOT_CATEGORY_STATE_INDEX = 4;
        public const int TOPKNOT_STATE_INDEX = 5;
        public const int SUBMIT_STATE_INDEX = 6;
    }
}
