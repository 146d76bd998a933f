/*
 * Runs an online character select screen with eight player slots, each made of an
 * InternetCharacterInfo (selection lists and fix state) and a CharacterSelectObjectViewer (model,
 * name, team marks, ready text, line quality). _dispIndices maps each local pad number to the slot
 * it drives; slots absent from it belong to remote players, whose join and submit changes are
 * pushed in through setJoinState and setSubmitState. A state machine registered in Awake drives
 * the flow: MAIN reads local pad input, setAllFix moves to All_FIX once every local slot is fixed,
 * a confirm there raises isGoToBattle when teams allow, and GOTOBATTLE auto-fixes everyone. DIALOG
 * parks input while a dialog is open. Every frame outside the listed states, Update refreshes
 * remote players' line quality every two seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// <summary>
// インターネット 対戦キャラクター選択画面制御.
// </summary>
public class InternetCharacterSelectPanel : PanelButtonSelector, ICharacterDataController, ITopknotDataController {
    /// <summary>
    /// Marker for "no pad" in _dispIndices and viewer pad indices, and for "no team" in
    /// _currentTeamIds.
    /// </summary>
    private const int INVALID_DISP_INDEX = -1;  // 表示不可能インデックス.
    private const int INIT_PLAYER_ID = 0;

    // ボイス フェードにかかる時間.
    private const float VOICE_FADE_TIME = 0.25f;

    // 回線品質更新間隔.
    private const float NET_STATE_REFRESH_INTERVAL = 2f;

    // ステート名.
    private struct STATE {
        public const string INIT        = "init";       // 初期化.
        public const string CLOSE       = "close";      // 非表示.
        public const string OPEN        = "open";       // 表示.
        public const string MAIN        = "main";       // メインステート.
        public const string All_FIX     = "allFix";     // 全員確定.
        public const string GOTOBATTLE  = "gotoBattle"; // 戦闘へ進む.
        public const string DIALOG      = "dialog";     // ダイアログ管理ステート.
    }

    // 回線品質表示不可ステート.
    private static readonly int[] UNDISP_NET_QUALITY_STATE = { 0, 1 };

    // 再戦設定(ホスト).
    private const int HOST_BATTLE_SETTING   = 397;
    // 再戦設定(クライアント).
    private const int CLIENT_BATTLE_SETTING = 202;
    #region SerializeField
    [SerializeField]
    private InternetReadyScene _scene;  // シーンクラス.
    [SerializeField]
    private InternetReadyUI _ui;        // ゲーム準備画面UIクラス.
    [SerializeField]
    private InternetCharacterInfo[] _characterSelectPlayerInfos = new InternetCharacterInfo[8];    // キャラクター選択情報.

    [SerializeField]
    private CharacterSelectObjectViewer[] _characterViewers = new CharacterSelectObjectViewer[8]; // キャラクター表示.
    [SerializeField]
    private GameObject[] _hostIcons;        // ホストアイコンリスト.
    [SerializeField]
    private GameObject _roomNumberRoot;     // ルーム番号ルートオブジェクト.
    [SerializeField]
    private Text _roomNumberText;           // ルーム番号Text.
    [SerializeField]
    private GameObject _utilButtonRoot;     // ユーティリティーボタンのルートオブジェクト.
    [SerializeField]
    private LocaleString _utilButtonText;   // ユーティリティーボタンのText.
    [SerializeField]
    private LocaleString _utilityRuleButtonText;    // ユーティリティーボタン(ルール変更)のText.
    [SerializeField]
    private CustomInputModule _inputModule = null;  // 入力解釈モジュール.
    [SerializeField]
    private Image _nextButtonImage = null;  // 次へボタンのイメージ.
    [SerializeField]
    private GameObject _inviteButton = null;    // 招待ボタン.
    #endregion // SerializeField

    /// <summary>
    /// Element k holds the slot driven by local pad k, or -1 when pad k drives none. The caller's
    /// array is stored by reference, so resetCharacterInfo writing -1 into it also changes the
    /// caller's array.
    /// </summary>
    private int[] _dispIndices = null;
    /// <summary>
    /// Sorted character index whose model each slot currently shows; entryInit seeds byte.MaxValue
    /// so the first changeCharacterResource call is not skipped as "unchanged".
    /// </summary>
    private int[] _currentCharacterIds = new int[8];    // 現在のキャラクターID.
    /// <summary>
    /// Topknot each slot currently shows; entryInit seeds INVALID_ID for the same reason as the
    /// character ids.
    /// </summary>
    private CharacterDataManager.TopKnotID[] _currentTopknotIds = new CharacterDataManager.TopKnotID[8];   // 現在のトップノットID.
    /// <summary>
    /// Team per slot as an int cast to TEAM_TYPE. It is written only by dispTeamColor and read by
    /// setSubmitState and canGotoBattle; -1 means no team.
    /// </summary>
    private int[] _currentTeamIds = new int[8]; // 現在のチームID.
    /// <summary>
    /// Sound handle of the last select voice per slot, kept so the next voice for that slot can
    /// stop it first.
    /// </summary>
    private int[] _voiceIds = new int[8];   // ボイスID.
    /// <summary>
    /// Key-repeat timers per local pad. There are two entries, so padUpdate applies direction input
    /// only for pads 0 and 1; higher pads still get submit and cancel.
    /// </summary>
    private float[] _inputTimers = new float[2];       // 入力タイマー.

    /// <summary>
    /// Per-slot join flag; setJoinState returns early when the new value equals this one.
    /// </summary>
    private bool[] _currentIsJoins = new bool[8];       // プレイヤーの参加状態.
    /// <summary>
    /// Per-slot submit flag; setSubmitState skips calls that do not change it.
    /// </summary>
    private bool[] _currentIsSubmits = new bool[8];     // プレイヤーの確定状態.

    /// <summary>
    /// Scratch flags rebuilt by each canGotoBattle call; team ids outside 0 to 6 are ignored.
    /// </summary>
    private bool[] _selectedTeams = new bool[7];   // 選ばれているチーム.

    /// <summary>
    /// Raised by changeToMainState and consumed by execDialog; entryMain and changeToDialogState
    /// clear it.
    /// </summary>
    private bool _requestToMain = false;    // メインへの切り替えリクエスト.
    /// <summary>
    /// Set by a confirm in All_FIX or by entering GOTOBATTLE; cleared on entering MAIN and on
    /// leaving GOTOBATTLE.
    /// </summary>
    private bool _isGoToBattle = false; // 戦闘へ行くかどうか.
    /// <summary>
    /// While true, show keeps team ids, resetCharacterInfo does nothing and setCharacterInfo keeps
    /// the stored room type.
    /// </summary>
    private bool _isSetting = false;    // 設定の影響を受けて再表示させるか.
    /// <summary>
    /// While true, execMain returns before reading any input.
    /// </summary>
    private bool _exitRoom = false; // ルームから抜ける.

    private float _netStateRefreshTimer = 0f;   // 更新用タイマー.

    /// <summary>
    /// Read from the scene parameters in setCharacterInfo; in a public room with team rules, teams
    /// are assigned by slot parity rather than taken from the room setup.
    /// </summary>
    private bool _isPublicRoom = false;

    //
    // プロパティ.
    // 

    //! 操作可能かどうか.
    public bool isSetting {
        get { return _isSetting; }
        set { _isSetting = value; }
    }

    //! 戦闘へ行くかどうか.
    public bool isGoToBattle {
        get { return _isGoToBattle; }
    }

    //! ルームから退室.
    public bool exitRoom {
        get { return _exitRoom; }
        set { _exitRoom = value; }
    }

    // 初期化.
    public override void init() {
        // NULLチェック.
        if(_characterSelectPlayerInfos == null) {
            return;
        }

        // Each info receives this panel in three roles (panel, character data source, topknot data
        // source) plus its slot number.
        for(int i = 0; i < _characterSelectPlayerInfos.Length; i++) {
            InternetCharacterInfo characterInfo = _characterSelectPlayerInfos[i];
            if(characterInfo == null) {
                continue;
            }

            characterInfo.init(this, this, this, i);
        }

        // The invite button starts hidden every time init runs.
        if (_inviteButton != null) {
            _inviteButton.SetActive(false);
        }
    }

    // 選択情報設定.
    public void setCharacterInfo(int[] dispIndices) {
        // NULLチェック.
        if(_characterSelectPlayerInfos == null) {
            return;
        }
        if(dispIndices == null) {
            return;
        }
        GameSceneManager sceneManager = GameSceneManager.getInstance();

        // Stored before the loop so getCharacterInfo and padUpdate use the new pad-to-slot map.
        _dispIndices = dispIndices;

        // Returning from settings keeps the room type read earlier.
        if (!_isSetting) {
            _isPublicRoom = sceneManager.param.netBattleRoomSetting.roomType == MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.OPEN;
        }
        bool isUseTeam = sceneManager.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);
        // Each slot is looked up in dispIndices. Example: with {3, -1}, slot 3 gets pad 0 and
        // reads networkCharacterParams[0], while every other slot gets -1 and becomes
        // uncontrollable.
        for(int i = 0; i < _characterSelectPlayerInfos.Length; i++) {
            int index = INVALID_DISP_INDEX;

            // 初期化.
            InternetCharacterInfo characterInfo = _characterSelectPlayerInfos[i];
            if(characterInfo == null) {
                continue;
            }
            if(_characterViewers == null) {
                continue;
            }
            if(!ArrayExtension.isValidIndex(_characterViewers, i)) {
                continue;
            }

            CharacterSelectObjectViewer characterViewer = _characterViewers[i];
            if(characterViewer == null) {
                continue;
            }

            // The pad index is also given to the viewer, so viewers of remote slots hold -1.
            index = System.Array.IndexOf(dispIndices, i);
            characterViewer.setPadIndex(index);

            if(index >= 0) {
                // 設定中は中身を変更しない.
                if(characterInfo.isSetting) {
                    continue;
                }

                // キャラクターセレクト初期化用の土台作成(仮で敵キャラクター).
                int characterSelectIndex = 0;
                CharacterDataManager.TopKnotID topknotId = CharacterDataManager.TopKnotID.create();
                if(ArrayExtension.isValidIndex(sceneManager.param.networkCharacterParams, index)) {
                    MoveSceneParam.CharacterParam param = sceneManager.param.networkCharacterParams[index];
                    CharacterDataManager.CharacterID charId = param.characterId;
                    topknotId = param.topKnotId;

                    // With no character chosen yet, the built-in character whose id equals the
                    // slot number is used; slot 3 starts on built-in id 3.
                    if(charId == CharacterDataManager.CharacterID.INVALID_ID) {
                        charId.contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN;
                        charId.characterId = (byte)i;
                    }

                        if(_ui != null) {
                        characterSelectIndex = _ui.getCharacterIndex(charId);
                    }
                }

                // A missing topknot falls back to built-in topknot 0.
                if(topknotId == CharacterDataManager.TopKnotID.INVALID_ID) {
                    topknotId.contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN;
                    topknotId.topKnotId = 0;
                }
                // Without team rules the team stays -1 and is cast to TEAM_TYPE below.
                int team = INVALID_DISP_INDEX;
                if (isUseTeam) {
                    if (_isPublicRoom) {
                        // Slots alternate teams by parity: slots 0, 2, 4 and 6 get team 0, and odd
                        // slots get team 1.
                        team = i % 2;   // 自動的にチーム分け.
                    }
                    else {
                        // A private room reads the team from the player parameters by pad index,
                        // not by slot number.
                        team = sceneManager.param.networkMultiPlayParam.playerParams[index].team;
                    }
                }
                characterInfo.open(team, _isPublicRoom, index);

                characterInfo.setControllable(true, index);

                // キャラクターの情報設定.
                characterInfo.characterList.setSelectType(characterSelectIndex);
                characterInfo.topKnotList.setSelectType(topknotId);

                characterViewer.setJoinState(true, isUseTeam, (TeamInfoTypedef.TEAM_TYPE)team);  // プレイヤー参加状態は初期表示.
                characterViewer.dispReadyText(false);
                characterViewer.setActiveSubmitObjects(false, (TeamInfoTypedef.TEAM_TYPE)team);

                // The local slot is recorded as joined and not submitted, matching what the viewer
                // was just set to show.
                if (ArrayExtension.isValidIndex(_currentIsJoins, i)) {
                    _currentIsJoins[i] = true;
                }
                if (ArrayExtension.isValidIndex(_currentIsSubmits, i)) {
                    _currentIsSubmits[i] = false;
                }
            } else {
                // Slots with no local pad lose control and turn their model with
                // rotateCharacter(true).
                characterInfo.setControllable(false, 0);
                characterViewer.rotateCharacter(true);
            }
        }
    }

    // 開く.
    public override void show(PanelButtonSelector prevPanel) {
        EventSystem eventSystem = EventSystem.current;
        GameObject allStateButton = null;

        // If a dialog is open, the selected UI object is captured before base.show so it can be
        // selected again afterwards, keeping focus on the dialog.
        if(_ui != null) {
            if(_ui.isOpenAnyDialog) {
                if (eventSystem != null) {
                    // ダイアログが開いた時の復帰用ボタンを取得.
                    allStateButton = eventSystem.currentSelectedGameObject;
                }
            }
        }

        base.show(prevPanel);

        // Team ids are cleared to -1 only on a fresh open; returning from settings keeps them.
        if(!_isSetting) {
            for (int i = 0; i < _characterViewers.Length; i++) {
                _currentTeamIds[i] = INVALID_DISP_INDEX;
            }
        }

        // The settings flag is consumed by this open; the next open resets team ids unless it is
        // raised again.
        _isSetting = false;
        _exitRoom = false;

        // The next button image is hidden while this panel is shown; close turns it back on.
        if (_nextButtonImage != null) {
            _nextButtonImage.enabled = false;
        }

        if (_ui != null) {
            if (_ui.isOpenAnyDialog) {
                if (eventSystem != null) {
                    // ダイアログ復帰時に再度有効化.
                    eventSystem.SetSelectedGameObject(allStateButton);
                }
            }
        }
        
        // Every slot starts with engage waiting turned off.
        disableEngageWait();
    }

    // 閉じる.
    public override void close() {
        base.close();

        if (_nextButtonImage != null) {
            _nextButtonImage.enabled = true;
        }

        // The reset runs before the CLOSE state is entered; it is skipped entirely while
        // _isSetting is true.
        resetCharacterInfo();

        fsm.setState(STATE.CLOSE);
    }

    //! character info のリセット.
    public void resetCharacterInfo() {
        // 設定中は操作を止めない.
        if(_isSetting) {
            return;
        }

        if(_characterSelectPlayerInfos != null) {
            for(int i = 0; i < _characterSelectPlayerInfos.Length; i++) {
                InternetCharacterInfo characterInfo = _characterSelectPlayerInfos[i];
                if(characterInfo == null) {
                    continue;
                }
                characterInfo.setControllable(false, 0);
            }
        }

        // The stored map is the caller's array, so the caller also sees every pad as unused
        // afterwards.
        if(_dispIndices != null) {
            for(int i = 0; i < _dispIndices.Length; i++) {
                _dispIndices[i] = INVALID_DISP_INDEX;
            }
        }
    }

    //! メインステートへの変更.
    public void changeToMainState() {
        // Acts only from DIALOG and only when no dialog is open. It raises a request instead of
        // switching, and execDialog performs the switch on its next run.
        if(fsm.isState(STATE.DIALOG)) {
            // ダイアログが開いていないなら、メインステートへ.
            if(_ui != null && !_ui.isOpenAnyDialog) {
                _requestToMain = true;
            }
        }
    }

    //! ダイアログステートへの変更.
    public void changeToDialogState() {
        // Any pending return to MAIN is dropped first. The switch happens only from MAIN, so
        // All_FIX and GOTOBATTLE are left as they are.
        _requestToMain = false;
        if(fsm.isState(STATE.MAIN)) {
            fsm.setState(STATE.DIALOG);
        }
    }

    //! 全員確定状態へ設定.
    public void setAllFix(bool isAllFix, bool hideNextIcon) {
        // Calls are ignored while a dialog is up or the panel is closed.
        if(fsm.isState(STATE.DIALOG) || fsm.isState(STATE.CLOSE)) {
            return;
        }

        if(isAllFix) {
            // All_FIX is entered only from MAIN, and only when every local slot's info reports
            // isFix; any unfixed one leaves the state unchanged. Pads marked -1 fail the index
            // check and are skipped.
            if(fsm.isState(STATE.MAIN)) {
                // 全員確定 フラグ設定.
                for(int i = 0; i < _dispIndices.Length; i++) {
                    int info = _dispIndices[i];
                    if(!ArrayExtension.isValidIndex(_characterSelectPlayerInfos, info)) {
                        continue;
                    }
                    if(!_characterSelectPlayerInfos[info].isFix) {
                        return;
                    }
                }
                fsm.setState(STATE.All_FIX);
            }
        } else {
            // Clearing returns to MAIN only from All_FIX.
            if(fsm.isState(STATE.All_FIX)) {
                fsm.setState(STATE.MAIN);
            }
        }
    }

    //! 戦闘へ行く判定.
    public void setGotoBattle(bool isGotoBattle) {
        if(fsm.isState(STATE.CLOSE)) {
            return;
        }

        // Forcing battle is allowed from any state except CLOSE.
        if(isGotoBattle) {
            fsm.setState(
                STATE.GOTOBATTLE);
        } else {
            // Cancelling battle returns only from GOTOBATTLE to All_FIX, then runs the machine
            // once right away.
            if(fsm.isState(STATE.GOTOBATTLE)) {
                fsm.setState(
                    STATE.All_FIX);
                fsm.execute();
            }
        }
    }

    #region InterfaceMethod
    //
    // ICharacterDataController, ITopknotDataController implementations.
    //

    // キャラクター情報の取得.
    public InternetCharacterInfo getCharacterInfo(int index) {
        // index is a local pad number; the result is the info of the slot that pad drives, or null
        // when the pad is unused (-1) or out of range.
        if(_dispIndices == null || !ArrayExtension.isValidIndex(_dispIndices, index)) {
            return null;
        }

        int charIndex = _dispIndices[index];
        if(_characterSelectPlayerInfos == null || !ArrayExtension.isValidIndex(_characterSelectPlayerInfos, charIndex)) {
            return null;
        }

        return _characterSelectPlayerInfos[charIndex];
    }

    // キャラクターデータ長さ取得.
    public int getCharacterDataLength() {
        // Returns 0 when the data manager is not available.
        CharacterDataManager charDataManager = CharacterDataManager.getInstance();
        if (charDataManager == null) {
            return 0;
        }

        return charDataManager.getTotalCharacterCount();
    }

    // トップノットデータ長さ取得.
    public int getTopknotDataLength() {
        CharacterDataManager charDataManager = CharacterDataManager.getInstance();
        if(charDataManager == null) {
            return 0;
        }

        return charDataManager.getTotalTopknotCount();
    }

    // キャラクター情報取得.
    public CharacterInfoDataTable.CharacterInfoData getCharacterData(int id) {
            // id is an index into the sorted character table, the same index space that
            // _currentCharacterIds and changeCharacterResource use.
            CharacterDataManager charDataManager = CharacterDataManager.getInstance();
        if(charDataManager == null) {
            return null;
        }

        return charDataManager.getCharacterInfoFromSorted(id);
    }

    // トップノット情報取得.
    public TopKnotInfoDataTable.TopKnotInfoData getTopKnotData(CharacterDataManager.TopKnotID topKnotId) {
        CharacterDataManager charDataManager = CharacterDataManager.getInstance();
        if(charDataManager == null) {
            return null;
        }

        return charDataManager.getTopKnotInfo( topKnotId );
    }

    // 全トップノット配列インデックスからのトップノット情報取得.
    public TopKnotInfoDataTable.TopKnotInfoData getTopKnotDataByTotalIndex(int totalTopKnotIndex) {
        CharacterDataManager charDataManager = CharacterDataManager.getInstance();
        if(charDataManager == null) {
            return null;
        }

        return charDataManager.getTopKnotInfoByTotalIndex(totalTopKnotIndex);
    }
    #endregion  // InterfaceMethod

    //! プレイヤーの参加状態切り替え.
    public void setJoinState(int playerId, bool isJoin) {
        // Remote updates address slots directly by number.
        if (_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerId))
        {
            return;
        }

        if (!ArrayExtension.isValidIndex(_currentIsJoins, playerId) ||
            !ArrayExtension.isValidIndex(_currentIsSubmits, playerId))
        {
            return;
        }

        // Repeated values are ignored, so the viewer is touched only on a real change.
        if(_currentIsJoins[playerId] == isJoin) {
            return;
        }

        CharacterSelectObjectViewer characterViewer = _characterViewers[playerId];
        // Uninitialized viewers are skipped, and the join flag is then left unchanged.
        if (characterViewer == null || !characterViewer.isInit) {
            return;
        }

        // The viewer always gets team display off and WHITE here; team visuals come separately
        // through the team methods.
        characterViewer.setJoinState(isJoin, false, TeamInfoTypedef.TEAM_TYPE.WHITE);

        // 切り替えるプレイヤーが操作プレイヤーかどうか調べる.
        int index = (_dispIndices == null) ? INVALID_DISP_INDEX : System.Array.IndexOf(_dispIndices, playerId);
        // Remote slots show the ready text while joined.
        if(_dispIndices == null || index < 0) {
            // 非操作プレイヤーの場合.
            characterViewer.dispReadyText(isJoin);
        } else {
            // 操作プレイヤーの場合.
            if (!isJoin) {
                if (_characterSelectPlayerInfos != null && ArrayExtension.isValidIndex(_characterSelectPlayerInfos, playerId)) {
                    _characterSelectPlayerInfos[playerId].setControllable(false, 0);
                    characterViewer.rotateCharacter(true);
                }
            }

            characterViewer.dispReadyText(false);
        }

        // Stored last, so any early return leaves the previous flag in place.
        _currentIsJoins[playerId] = isJoin;
    }

    //! プレイヤーの確定状態切り替え.
    public void setSubmitState(int playerIndex, bool isSubmit) {
        if (_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerIndex))
        {
            return;
        }
        
        if(!ArrayExtension.isValidIndex(_currentIsSubmits, playerIndex)) {
            return;
        }
        if(_currentIsSubmits[playerIndex] == isSubmit) {
            return;
        }

        CharacterSelectObjectViewer characterViewer = _characterViewers[playerIndex];
        if (characterViewer == null || !characterViewer.isInit) {
            return;
        }

        // Submit marks are colored with the slot's recorded team, -1 cast to TEAM_TYPE when none
        // was set.
        characterViewer.setActiveSubmitObjects(isSubmit, (TeamInfoTypedef.TEAM_TYPE)_currentTeamIds[playerIndex]);

        bool isPlayerJoin = false;
        if(ArrayExtension.isValidIndex(_currentIsJoins, playerIndex)) {
            isPlayerJoin = _currentIsJoins[playerIndex];
        }
        // Only remote slots update the ready text and play a voice; local slots change only their
        // submit marks and flag.
        if(_dispIndices == null || System.Array.IndexOf(_dispIndices, playerIndex) < 0) {
            // 非操作プレイヤーの場合は、別途.
            if(isPlayerJoin) {
                // While joined, the ready text is shown until the player submits and hidden after.
                characterViewer.dispReadyText(!isSubmit);
            }

            // ボイス再生.
            if(isSubmit) {
                playCharacterVoice(playerIndex);
            }
        }
        _currentIsSubmits[playerIndex] = isSubmit;
    }

    //! 操作者2人のパッド更新(毎フレーム回したほうがヌルサクかも).
    public void padUpdate() {
        // NULLチェック.
        if(_characterSelectPlayerInfos == null) {
            return;
        }
        if(_dispIndices == null) {
            return;
        }

        // とりあえず操作してるプレイヤー2人でもアップデート回しておけばええやろ.
        for(int i = 0; i < _dispIndices.Length; i++) {
            // nullか範囲外じゃないか.
            if(!ArrayExtension.isValidIndex(_characterSelectPlayerInfos, i)) {
                continue;
            }

            // Pads with no slot are skipped.
            if(_dispIndices[i] == INVALID_DISP_INDEX) {
                continue;
            }
            InternetCharacterInfo info = _characterSelectPlayerInfos[_dispIndices[i]];
            if(info == null) {
                continue;
            }
            // Holding a direction acts at once (the timer was left at 0), then repeats every
            // inputInterval seconds. Example: with 0.2 s at 60 fps the move repeats about every 12
            // frames. Without an input module the timer stays at or below zero and the move
            // repeats every frame.
            MoveDirection moveDirection = UIUtility.getInputDirection(i);
            if(moveDirection != MoveDirection.None) {
                if(ArrayExtension.isValidIndex(_inputTimers, i)) {
                    _inputTimers[i] -= Time.deltaTime;
                    if(_inputTimers[i] <= 0f) {
                        info.updateContents(moveDirection);
                        if (_inputModule != null) {
                            _inputTimers[i] = _inputModule.inputInterval;
                        }
                    }
                }
            } else {
                // Releasing resets the timer so the next press acts immediately.
                if(ArrayExtension.isValidIndex(_inputTimers, i)) {
                    _inputTimers[i] = 0f;
                }
            }

            // Submit takes precedence over cancel within one frame.
            if(UIUtility.isInputSubmit(i)) {
                info.onSubmit();
            } else if(UIUtility.isInputCancel(i)) {
                info.onCancel();
            }
        }
    }

    //! プレイヤ名の設定.
    public void setPlayerName(int playerId, string playerName, string localeKey) {
        if(_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerId)) {
            return;
        }
        CharacterSelectObjectViewer characterViewer = _characterViewers[playerId];
        // Names go only to initialized viewers; otherwise the call is dropped.
        if (characterViewer == null || !characterViewer.isInit) {
            return;
        }

        characterViewer.setPlayerName(playerId, playerName, localeKey);
    }

    //! リーグ名の設定.
    public void setLeagueName(int playerId, string leagueName) {
        if(_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerId)) {
            return;
        }
        CharacterSelectObjectViewer characterViewer = _characterViewers[playerId];
        if (characterViewer == null || !characterViewer.isInit) {
            return;
        }

        characterViewer.setLeagueName(leagueName);
    }

    //! キャラクターリソースの切り替え.
    public void changeCharacterResource(int playerIndex, int characterIndex) {
        if(_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerIndex)) {
            return;
        }

        if(!ArrayExtension.isValidIndex(_currentCharacterIds, playerIndex)) {
            return;
        }

        // The same index is not rebuilt, so repeated scroll events do not recreate the model.
        if(_currentCharacterIds[playerIndex] == characterIndex) {
            return;
        }

        CharacterDataManager charDataManager = CharacterDataManager.getInstance();
        if(charDataManager == null) {
            return;
        }
        
        // The sorted index is turned into a CharacterID before the viewer builds the model; an
        // unknown index leaves the model and the recorded id unchanged.
        CharacterInfoDataTable.CharacterInfoData charInfo = charDataManager.getCharacterInfoFromSorted(characterIndex);
        if(charInfo == null) {
            return;
        }

        CharacterSelectObjectViewer setObj = _characterViewers[playerIndex];
        if(setObj == null) {
            return;
        }

        setObj.createCharacter(CharacterDataManager.getCharacterId(charInfo));

        // The id is recorded only after the model was requested, so a failed lookup lets the next
        // call try again.
        _currentCharacterIds[playerIndex] = characterIndex;
    }

    //! トップノットリソース切り替え.
    public void changeTopKnotResource(int playerIndex, CharacterDataManager.TopKnotID topknotId) {
        if(_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerIndex)) {
            return;
        }
        if(!ArrayExtension.isValidIndex(_currentTopknotIds, playerIndex)) {
            return;
        }
        // An unchanged topknot is not rebuilt.
        if(_currentTopknotIds[playerIndex] == topknotId) {
            return;
        }

        CharacterDataManager charDataManager = CharacterDataManager.getInstance();
        if(charDataManager == null) {
            return;
        }

        TopKnotInfoDataTable.TopKnotInfoData topKnotInfo = charDataManager.getTopKnotInfo(topknotId);
        if(topKnotInfo == null) {
            return;
        }

        CharacterSelectObjectViewer setObj = _characterViewers[playerIndex];
        if(setObj == null) {
            return;
        }

        // The viewer builds the topknot from its pack, prefab and rod flag in the data table.
        setObj.createTopknot(topKnotInfo.topKnotPack, topKnotInfo.topKnotPrefab, topKnotInfo.rodEnable);

        _currentTopknotIds[playerIndex] = topknotId;
    }

    //! チーム系のUIを特定のチーム色に変更.
    public void dispAllTeamUIs(int playerIndex, TeamInfoTypedef.TEAM_TYPE team) {
        // Color, emblem and emblem color are applied in turn; only dispTeamColor records the team
        // that canGotoBattle and setSubmitState read later.
        dispTeamColor(playerIndex, team);
        dispTeamEmblem(playerIndex, team);
        setEmblemColor(playerIndex, team);
    }

    //! チーム色表示.
    public void dispTeamColor(int playerIndex, TeamInfoTypedef.TEAM_TYPE team) {
        if(_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerIndex)) {
            return;
        }

        CharacterSelectObjectViewer characterViewer = _characterViewers[playerIndex];
        if(characterViewer == null) {
            return;
        }
        characterViewer.dispTeamColor(team);

        // This is the only place that writes a team id; canGotoBattle counts it.
        _currentTeamIds[playerIndex] = (int)team;
    }

    //! チーム エンブレム表示.
    public void dispTeamEmblem(int playerIndex, TeamInfoTypedef.TEAM_TYPE team) {
        if(_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerIndex)) {
            return;
        }

        CharacterSelectObjectViewer characterViewer = _characterViewers[playerIndex];
        if(characterViewer == null) {
            return;
        }
        characterViewer.dispTeamEmblem(team);
    }

    //! チーム エンブレム色表示.
    public void setEmblemColor(int playerIndex, TeamInfoTypedef.TEAM_TYPE team) {
        if(_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerIndex)) {
            return;
        }

        CharacterSelectObjectViewer characterViewer = _characterViewers[playerIndex];
        if(characterViewer == null) {
            return;
        }
        characterViewer.setEmblemColor(team);
    }

    //! デフォルトエンブレムカラー設定.
    public void setDefaultEmblemColor(int playerIndex) {
        if(_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerIndex)) {
            return;
        }

        CharacterSelectObjectViewer characterViewer = _characterViewers[playerIndex];
        if(characterViewer == null) {
            return;
        }
        characterViewer.setDefaultEmblemColor();
    }

    //! キャラクターローテーション.
    public void rotateCharacter(int playerId, bool isCharacterSelect) {
        if(_characterViewers == null || !ArrayExtension.isValidIndex(_characterViewers, playerId)) {
            return;
        }
        CharacterSelectObjectViewer characterViewer = _characterViewers[playerId];
        if(characterViewer == null) {
            return;
        }

        characterViewer.rotateCharacter(isCharacterSelect);
    }

    //! ルームホストアイコン設定.
    public void setHostIcon(int hostIndex) {
        // 範囲外確認.
        if(_hostIcons == null || !ArrayExtension.isValidIndex(_hostIcons, hostIndex)) {
            return;
        }

        // 未アクティブ化.
        for(int i = 0; i < _hostIcons.Length; i++) {
            GameObject hostIconObj = _hostIcons[i];
            if(hostIconObj == null) {
                continue;
            }
            hostIconObj.SetActive(false);
        }

        GameObject targetObj = _hostIcons[hostIndex];
        if(targetObj == null) {
            return;
        }
        LocaleString utilButtonText = _utilButtonText;

        targetObj.SetActive(true);
        if (_utilButtonText != null)
        {
            // The host text is chosen when the host slot is the one driven by local pad 0; every
            // other case gets the client text.
            if (_dispIndices != null && hostIndex == _dispIndices[0])

            {
                utilButtonText.setLocaleString(HOST_BATTLE_SETTING);
            }
            else
            {
                utilButtonText.setLocaleString(CLIENT_BATTLE_SETTING);
            }
        }
    }

    //! ルームナンバー設定.
    public void setRoomNumber(string roomNumber) {
        // A null or empty number leaves the previous text on screen.
        if(_roomNumberText == null || string.IsNullOrEmpty(roomNumber)) {
            return;
        }

        _roomNumberText.text = roomNumber;
    }

    //! 最大プレイヤー数に対して、表示しないキャラクターWindowを非表示化.
    public void seActivePanelBytMaxPlayerCount(int maxPlayerCount) {
        if(_characterViewers == null) {
            return;
        }

        int i = 0;
        // 範囲外も回避.
        for(; i < maxPlayerCount && i < _characterViewers.Length; i++) {
            CharacterSelectObjectViewer obj = _characterViewers[i];
            if(obj == null) {
                continue;
            }

            obj.gameObject.SetActive(true);
        }

        for(; i < _characterViewers.Length; i++) {
            CharacterSelectObjectViewer obj = _characterViewers[i];
            if(obj == null) {
                continue;
            }

            obj.gameObject.SetActive(false);
        }
    }

    //! 指定プレイヤー以外の参加状態をリセット設定.
    public void resetJoinStates(int[] dispIndices) {
        if(_characterViewers == null || dispIndices == null) {
            return;
        }

        for(int i = 0; i < _characterViewers.Length; i++) {
            // 参加者内にあったらダメ.
            if(System.Array.IndexOf(dispIndices, i) >= 0) {
                continue;
            }

            CharacterSelectObjectViewer viewer = _characterViewers[i];
            if(viewer == null) {
                continue;
            }

            // 参加, 確定状態をリセット.
            viewer.setJoinState(false, false, TeamInfoTypedef.TEAM_TYPE.WHITE);
            viewer.dispReadyText(false);
            viewer.setActiveSubmitObjects(false, TeamInfoTypedef.TEAM_TYPE.INVALID);

            // デフォルトトップノット設定.
            viewer.setDefaultTopknot();

            // Flags are cleared so later setJoinState and setSubmitState calls count as changes.
            if (ArrayExtension.isValidIndex(_currentIsJoins, i)) {
                _currentIsJoins[i] = false;
            }
            if (ArrayExtension.isValidIndex(_currentIsSubmits, i)) {
                _currentIsSubmits[i] = false;
            }
        }
    }

    //! キャラクターモデルを返す.
    public void returnCharacterModel() {
        if(_characterViewers == null) {
            return;
        }

        // Each viewer returns its own model; null entries are skipped.
        for(int i = 0; i < _characterViewers.Length; i++) {
            CharacterSelectObjectViewer viewer = _characterViewers[i];
            if(viewer == null) {
                continue;
            }
            viewer.returnCharacterModel();
        }
    }

    //! ルームナンバーの表示.
    public void setActiveRoomNumber(bool isActive) {
        if(_roomNumberRoot == null) {
            return;
        }

        _roomNumberRoot.SetActive(isActive);
    }

    //! ユーティリティボタンの表示.
    public void setActiveUtilButton(bool isActive) {
        if(_utilButtonRoot == null) {
            return;
        }

        _utilButtonRoot.SetActive(isActive);
    }

    //! ユーティリティーボタンのキー設定.
    public void setUtilButtonText(string key) {
        // Replaces the text key set by setHostIcon.
        _utilButtonText.setLocaleString(key);
    }

    #region StateMethod
    //
    // ステート管理関数.
    //

    protected override void Awake() {
        // Registers every state with its entry, exec and exit callbacks; INIT's entry advances
        // with fsm.next() once setup ends.
        fsm.init(
            new FsmState(STATE.INIT, entryInit),
            new FsmState(STATE.CLOSE),
            new FsmState(STATE.OPEN, entryOpen, execOpen, exitOpen),
            new FsmState(STATE.MAIN, entryMain, execMain),
            new FsmState(STATE.All_FIX, entryAllFix, execAllFix),
            new FsmState(STATE.GOTOBATTLE, entryGotoBattle, null, exitGotoBattle),
            new FsmState(STATE.DIALOG, null, execDialog)
        );
    }

    protected override void Update() {
        // The base update runs first, and the net-quality refresh follows only when the state is
        // not listed.
        base.Update();

        for(int i = 0; i < UNDISP_NET_QUALITY_STATE.Length; i++) {
            if(fsm.curStateIndex == UNDISP_NET_QUALITY_STATE[i]) {
                return;
            }
        }

        updateDispNetQuality();
    }

    // 初期化.
    void entryInit(FsmSystem fsm) {
        // キャラクターViewerの初期化.
        for(int i = 0; i < _characterViewers.Length; i++) {
            CharacterSelectObjectViewer characterViewer = _characterViewers[i];
            if(characterViewer == null) {
                continue;
            }

            // Viewers start with no pad (-1), and the cached ids get sentinels so the first real
            // selection is always applied.
            characterViewer.init(INVALID_DISP_INDEX);
            _currentCharacterIds[i] = byte.MaxValue;
            _currentTopknotIds[i] = CharacterDataManager.TopKnotID.INVALID_ID;
            _currentTeamIds[i] = INVALID_DISP_INDEX;

            // 回線進度表示状態を非表示化.
            characterViewer.setActiveNetQuality(false);
        }

        // キャラクター情報群初期化.
        if(_characterSelectPlayerInfos != null) {
            for(int i = 0; i < _characterSelectPlayerInfos.Length; i++) {
                InternetCharacterInfo characterInfo = _characterSelectPlayerInfos[i];
                if(characterInfo == null) {
                    continue;
                }

                if(characterInfo.characterList != null) {
                    // Both lists get this panel as data source and the slot number twice.
                    characterInfo.characterList.init(this, i, i);
                }
                if(characterInfo.topKnotList != null) {
                    characterInfo.topKnotList.init(this, i, i);
                }
            }
        }

        // Setup runs once on entry, then the machine moves straight on.
        fsm.next();
    }

    // 開く処理(オーバーライド).
    protected override FsmSystem.ACTION execOpen(FsmSystem fsm) {
        base.execOpen(fsm);

        // If a dialog is already open when opening finishes, the panel parks in DIALOG instead of
        // moving on.
        if(_ui != null) {
            if(_ui.isOpenAnyDialog) {
                fsm.setState(STATE.DIALOG);
            }
        }

        return FsmSystem.ACTION.END;
    }

    // メインステート.
    void entryMain(FsmSystem fsm) {
        // Entering MAIN drops any pending request and any pending battle confirmation.
        _requestToMain = false;
        _isGoToBattle = false;
    }

    // メイン.
    FsmSystem.ACTION execMain(FsmSystem fsm) {
        if (_exitRoom) {
            return FsmSystem.ACTION.END;
        }
        // キャンセルボタンでタイトル戻り.
        InternetCharacterInfo info = getCharacterInfo(0);
        if(_scene != null && info != null && info.isFirstSelectedState && UIUtility.isInputCancel()) {
            _ui.sendInteractionMsg(InternetReadyUI.INTERACTION_MSG.CANCEL_CHARACTER_SELECT);
            UIUtility.playUISE("SE_sys_cmn_01");
            return FsmSystem.ACTION.END;
        }

        // ユーティリティボタン処理.
        if(UIUtility.isInputUtil1() && _ui != null) {
            _ui.sendInteractionMsg(InternetReadyUI.INTERACTION_MSG.UTILITY_01);
        }

        //  パッド更新.
        padUpdate();

        return FsmSystem.ACTION.END;
    }

    // 全員確定処理.
    void entryAllFix(FsmSystem fsm) {
    }

    // 全員確定状態の処理.
    FsmSystem.ACTION execAllFix(FsmSystem fsm) {
        if(_dispIndices == null) {
            return FsmSystem.ACTION.END;
        }
        // 確定状態から戦闘へ向ける.
        for(int i = 0; i < _dispIndices.Length; i++) {
            // Nullも範囲外もダメ.
            int index = _dispIndices[i];
            if(!ArrayExtension.isValidIndex(_characterSelectPlayerInfos, index)) {
                continue;
            }

            InternetCharacterInfo info = _characterSelectPlayerInfos[index];
            if(info == null) {
                continue;
            }

            if(UIUtility.isInputSubmit(i)) {
                // Confirming plays an error sound when canGotoBattle fails; otherwise
                // _isGoToBattle is raised once, and the sound plays only the first time.
                if(!canGotoBattle()) {
                    UIUtility.playUISE("SE_sys_cmn_03");
                } else {
                    if(!_isGoToBattle) {
                        _isGoToBattle = true;
                        UIUtility.playUISE("SE_sys_cmn_00");
                    }
                }
            } else if(UIUtility.isInputCancel(i)) {
                // 確定解除.
                info.onCancel();
                fsm.setState(STATE.MAIN);
                UIUtility.playUISE("SE_sys_cmn_01");
                return FsmSystem.ACTION.END;
            }
        }

        return FsmSystem.ACTION.END;
    }

    // 戦闘へいくには.
    void entryGotoBattle(FsmSystem fsm) {
        // NULLチェック.
        if(_characterSelectPlayerInfos == null) {
            return;
        }

        // 未確定プレイヤーを自動確定させる.
        if(_dispIndices != null) {
            for(int i = 0; i < _dispIndices.Length; i++) {
                int characterInfoIndex = _dispIndices[i];
                if(!ArrayExtension.isValidIndex(_characterSelectPlayerInfos, characterInfoIndex)) {
                    continue;
                }

                InternetCharacterInfo characterInfo = _characterSelectPlayerInfos[characterInfoIndex];
                if(characterInfo == null) {
                    continue;
                }

                if(characterInfo.isFix) {
                    continue;
                }

                characterInfo.setFix();
            }
        }

        // 操作プレイヤー以外を確定状態にする(本当はコールしたほうが良い).
        for(int i = 0; i < _characterSelectPlayerInfos.Length; i++) {
            InternetCharacterInfo characterInfo = _characterSelectPlayerInfos[i];
            if(!ArrayExtension.isValidIndex(_currentIsJoins, i)) {
                continue;
            }

            if(!_currentIsJoins[i] || characterInfo.isFix) {
                continue;
            }

            setSubmitState(i, true);
        }

        // isGoToBattle reads true for the whole time the machine stays in GOTOBATTLE.
        _isGoToBattle = true;
    }

    // 戦闘へいくには.
    void exitGotoBattle(FsmSystem fsm) {
        _isGoToBattle = false;
    }

    // ダイアログステート.
    FsmSystem.ACTION execDialog(FsmSystem fsm) {
        // Returns to MAIN on a request from changeToMainState or as soon as no dialog is open.
        if(_requestToMain || (_ui != null && !_ui.isOpenAnyDialog)) {
            fsm.setState(STATE.MAIN);
        }

        return FsmSystem.ACTION.END;
    }
    #endregion   // StateMethod
    #region private method
    //! キャラクターセレクトボイスの再生.
    private void playCharacterVoice(int playerId) {
        if(_voiceIds == null || !ArrayExtension.isValidIndex(_voiceIds, playerId)) {
            return;
        }

        CharacterDataManager charData = CharacterDataManager.getInstance();
        SoundManager soundMng = SoundManager.getInstance();

        // ボイス停止.
        int soundIdx = _voiceIds[playerId];
        if(soundIdx != SoundManager.INVALID_ID) {
            soundMng.stop(soundIdx, VOICE_FADE_TIME);
            soundIdx = SoundManager.INVALID_ID;
        }

        if(_currentCharacterIds == null || !ArrayExtension.isValidIndex(_currentCharacterIds, playerId)) {
            return;
        }

        // The voice follows the character the slot currently shows, looked up by its key; a random
        // clip is picked from the select voices, and its handle is stored for the next stop.
        CharacterInfoDataTable.CharacterInfoData charInfoData = charData.getCharacterInfoFromSorted(_currentCharacterIds[playerId]);
        if(charInfoData != null) {
            CharacterVoiceDataTable.CharacterVoiceData voiceData = charData.characterVoices.findByCharKey(charInfoData.charKey);
            if(voiceData != null && voiceData.select != null && voiceData.select.Length > 0) {
                _voiceIds[playerId] = soundMng.playRandom(voiceData.select);
            }
        }
    }

    //! 回線品質表示最新化.
    private void updateDispNetQuality() {
        if(_characterViewers == null || _dispIndices == null) {
            return;
        }

        // Counts down with TimeAdapter time; the timer starts at 0, so the first call refreshes at
        // once, and then every two seconds.
        _netStateRefreshTimer -= TimeAdapter.getInstance().deltaTime;
        if(_netStateRefreshTimer > 0f) {
            return;
        }

        NetworkManager network = NetworkManager.getInstance();
        for(int i = 0; i < _characterViewers.Length; i++) {
            // Only joined slots are updated; quality is read from NetworkManager by slot number.
            bool isJoin = _currentIsJoins[i];
            if (!isJoin) {
                continue;
            }
            CharacterSelectObjectViewer viewer = _characterViewers[i];
            if(viewer == null) {
                continue;
            }

            // 操作中のプレイヤーは回線品質を非表示.
            if(System.Array.IndexOf(_dispIndices, i) >= 0) {
                viewer.setActiveNetQuality(false);
            } else {
                viewer.setNetQuality(network.getPlayerQuality(i));
            }
        }

        // 次回更新までの時間を設定.
        _netStateRefreshTimer = NET_STATE_REFRESH_INTERVAL;
    }

    // 戦闘へ行けるなら.
    private bool canGotoBattle() {
        // Without team rules, a battle can start with any team setup.
        bool isUseTeam = GameSceneManager.getInstance().param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);
        if (!isUseTeam) {
            return true;
        }

        // 選択状態初期化.
        for(int i = 0; i < _selectedTeams.Length; i++) {
            _selectedTeams[i] = false;
        }

        // 現在のプレイヤーに関する選択者チーム計算.
        for(int i = 0; i < _currentTeamIds.Length; i++) {
            if(!ArrayExtension.isValidIndex(_currentIsJoins, i)) {
                continue;
            }
            bool isJoin = _currentIsJoins[i];
            if(!isJoin) {
                continue;
            }

            int currentTeamId = _currentTeamIds[i];
            if(!ArrayExtension.isValidIndex(_selectedTeams, currentTeamId)) {
                continue;
            }

            _selectedTeams[currentTeamId] = true;
        }

        // チーム数エラーチェック.
        int selectTeamCount = 0;
        for(int i = 0; i < _selectedTeams.Length; i++) {
            if(_selectedTeams[i]) {
                selectTeamCount++;
            }
        }

        // At least two distinct teams are needed. Example: joined teams {0, 0, 1} give two and
        // pass, while {2, 2} give one and fail.
        if(selectTeamCount <= 1) {
            return false;
        }

        return true;
    }

    // 参加者数制限計算のためのフラグのGetter.
    private bool joinEnableSubPlayer() {
        GameSceneManager sceneManager = GameSceneManager.getInstance();

        // True only when the multiplay parameters allow exactly eight players.
        return sceneManager.param.multiplayParam.maxPlayer == 8;
    }

    //! 対戦待ち受け有効化.
    void enableEngageWait() {
        // Slot 0 has engage waiting turned off and every other slot on. The loop runs over the
        // viewer count and indexes the info array with the same bound; the Unity object test skips
        // missing infos.
        for(int i = 0; i < _characterViewers.Length; i++) {
            InternetCharacterInfo data = _characterSelectPlayerInfos[i];
            if(data) {
                if(i != 0) {
                    data.enableEngageWait();
                } else {
                    data.disableEngageWait();
                }
            }
        }
    }

    //! 対戦待ち受け無効化.
    void disableEngageWait() {
        // Turns engage waiting off for every existing info, over the same bound as
        // enableEngageWait.
        for(int i = 0; i < _characterViewers.Length; i++) {
            InternetCharacterInfo data = _characterSelectPlayerInfos[i];
            if(data) {
                data.disableEngageWait();
            }
        }
    }
    #endregion // private method
}
