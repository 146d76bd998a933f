/*
 * Runs the local-network character select screen: up to eight panels, each pairing a 3D character
 * viewer with a character/topknot picker. A state machine built in Awake steps through init,
 * close, open, main, all-fixed, go-to-battle and dialog states. setCharacterInfo receives the
 * dispIndices array, which maps each local pad slot to the panel it controls. That mapping drives
 * which panels take pad input, show ready text or network quality, and play voices. Outside
 * callers push join, submit, team, name and host updates into the viewers, and the panel keeps
 * per-panel caches so that repeated updates with the same value are skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class LocalNetCharacterSelectPanel : PanelButtonSelector, ICharacterDataController, ITopknotDataController
{
    /// <summary>
    /// Marks a pad slot or panel with no mapping; it equals what System.Array.IndexOf returns when
    /// a panel is not in dispIndices.
    /// </summary>
    private const int INVALID_DISP_INDEX = -1;
    /// <summary>
    /// Player id handed to setControllable whenever control of a panel is taken away.
    /// </summary>
    private const int INIT_PLAYER_ID = 0;

    /// <summary>
    /// Seconds used to fade out a player's previous voice before the next one starts.
    /// </summary>
    private const float VOICE_FADE_TIME = 0.25f;
    /// <summary>
    /// Seconds between refreshes of the network quality shown on remote players' panels.
    /// </summary>
    private const float NET_STATE_REFRESH_INTERVAL = 2.0f;

    // localize 397 Host
    private const int HOST_BATTLE_SETTING = 397;

    // localize 202 Client
    private const int CLIENT_BATTLE_SETTING = 202;

    /// <summary>
    /// Names of the state machine's states, registered in Awake in the order listed here.
    /// </summary>
    private struct STATE
    {
        public const string INIT = "init";
        public const string CLOSE = "close";
        public const string OPEN = "open";
        public const string MAIN = "main";
        public const string All_FIX = "allFix";
        public const string GOTOBATTLE = "gotoBattle";
        public const string DIALOG = "dialog";
    }

    /// <summary>
    /// The values match the positions of INIT and CLOSE in the state list registered in Awake;
    /// Update compares curStateIndex against them and shows no network quality in those states.
    /// </summary>
    private static readonly int[] UNDISP_NET_QUALITY_STATE = new[]
    {
        0,  // init
        1,  // close
    };


    /// <summary>
    /// One viewer per panel; the panel index is the player id used by the join, submit, name and
    /// team methods.
    /// </summary>
    [SerializeField]
    private CharacterSelectObjectViewer[] _characterViewers = new CharacterSelectObjectViewer[8];

    [SerializeField]
    private LocalNetReadyScene _scene;

    [SerializeField]
    private LocalNetReadyUI _ui;

    /// <summary>
    /// Picker info per panel, indexed like _characterViewers; local pad slots reach it through
    /// _dispIndices.
    /// </summary>
    [SerializeField]
    private LocalNetCharacterInfo[] _characterSelectPlayerInfos = new LocalNetCharacterInfo[8];

    /// <summary>
    /// One host marker per panel; setHostIcon shows exactly the one at the host's index.
    /// </summary>
    [SerializeField]
    private GameObject[] _hostIcons;

    [SerializeField]
    private Text _roomNumberText;

    [SerializeField]
    private LocaleString _utilButtonText;

    [SerializeField]
    private CustomInputModule _inputModule;

    /// <summary>
    /// Local pad slot to panel index, or INVALID_DISP_INDEX for an unused slot. Example: {3, 5}
    /// means pad 0 drives panel 3 and pad 1 drives panel 5, and every other panel counts as remote.
    /// resetCharacterInfo overwrites the entries in place, so the array passed to setCharacterInfo
    /// is changed too.
    /// </summary>
    private int[] _dispIndices;

    // 1Pセレクト再描画用．対象Index
    private int[] _currentCharacterIds = new int[8];

    // 1Pセレクト再描画用．対象Index
    private CharacterDataManager.TopKnotID[] _currentTopknotIds = new CharacterDataManager.TopKnotID[8];

    // 1Pセレクト再描画用．対象Index
    private int[] _currentTeamIds = new int[8];

    // チーム決めが終わってる人を調べるやつ
    private bool[] _selectedTeams = new bool[7];

    // ボイス1人1回再生用．再生したボイスのID
    private int[] _voiceIds = new int[8];

    /// <summary>
    /// Key-repeat countdown for each local pad slot; padUpdate only moves the selection for slots
    /// that have an entry here.
    /// </summary>
    private float[] _inputTimers = new float[2];

    /// <summary>
    /// Set by changeToMainState and read by execDialog on a later tick, which then leaves the
    /// dialog state for main.
    /// </summary>
    private bool _requestToMain;

    /// <summary>
    /// Last join and submit state applied to each panel; setJoinState and setSubmitState return
    /// early when asked to set the same value again.
    /// </summary>
    private bool[] _currentIsJoins = new bool[8];
    private bool[] _currentIsSubmits = new bool[8];

    [SerializeField]
    private Image _nextButtonImage;

    [SerializeField]
    private Animator _nextButtonAnimator;

    /// <summary>
    /// Becomes true the first time a submit is accepted in the all-fixed state; entryMain clears it
    /// again.
    /// </summary>
    private bool _isGoToBattle;

    /// <summary>
    /// One-shot flag that keeps team ids through the next show and makes resetCharacterInfo do
    /// nothing; show clears it.
    /// </summary>
    private bool _isSetting;

    /// <summary>
    /// Counts down between network quality refreshes; it starts at zero, so the first eligible
    /// Update refreshes at once.
    /// </summary>
    private float _netStateRefreshTimer;

    /// <summary>
    /// Set this before close to keep the current mapping and control, and before show to keep team
    /// choices.
    /// </summary>
    public bool isSetting
    {
        get
        {
            return _isSetting;
        }
        set
        {
            _isSetting = value;
        }
    }
    public bool isGoToBattle
    {
        get
        {
            return _isGoToBattle;
        }
    }

    // 色々と初期化するやつ
    public void init(EquipmentInfoTypedef.TYPE equipmentItemPointType, uint equipmentItemPoint)
    {
        // Each info is given this panel three times, as owner and as both data controllers,
        // together with its panel index.
        if (_characterSelectPlayerInfos == null) {
            return;
        }

        for (int i = 0; i < _characterSelectPlayerInfos.Length; i++) {
            LocalNetCharacterInfo info = _characterSelectPlayerInfos[i];
            if (info == null) {
                continue;
            }

            info.init(this, this, this, i);
        }
    }

    // キャラ情報の一括初期化
    public void setCharacterInfo(int[] dispIndices)
    {
        // For every panel, finds its pad slot in dispIndices. A local panel is opened with
        // defaults from the network character params, and a remote panel loses control and has its
        // model rotated.
        if (_characterSelectPlayerInfos == null) {
            return;
        }
        GameSceneManager manager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();


        // 必要な数情報を初期化
        _dispIndices = dispIndices;
        // With team battle off the team stays -1, and that value is cast to TEAM_TYPE for the
        // viewer.
        bool useTeamBattle = manager.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);
        for (int i = 0; i < _characterSelectPlayerInfos.Length; i++) {
            int dispIndex = INVALID_DISP_INDEX;

            LocalNetCharacterInfo info = _characterSelectPlayerInfos[i];
            if (info == null) {
                continue;
            }

            if (_characterViewers == null || !_characterViewers.isValidIndex(i)) {
                continue;
            }
            CharacterSelectObjectViewer viewer = _characterViewers[i];
            if (viewer == null) {
                continue;
            }

            // The panel's position in dispIndices becomes its pad index. Example: dispIndices {3,
            // 5} gives panel 5 the pad index 1 and panel 0 the pad index -1.
            dispIndex = System.Array.IndexOf(dispIndices, i);
            viewer.setPadIndex(dispIndex);
            if (dispIndex >= 0) { // 描画インデックスにいる
                // A local panel whose info is still mid-setting keeps its current choices and is
                // not reopened.
                if (info.isSetting) {
                    continue;
                }

                int characterIndex = 0;
                // キャラ既定値をセット
                CharacterDataManager.TopKnotID topKnotId = CharacterDataManager.TopKnotID.create();
                if (manager.param.networkCharacterParams.isValidIndex(dispIndex)) {
                    MoveSceneParam.CharacterParam param = manager.param.networkCharacterParams[dispIndex];
                    CharacterDataManager.CharacterID characterId = param.characterId;
                    topKnotId = param.topKnotId;
                    // With no stored character, the built-in character whose id equals the panel
                    // index is used. Example: panel 3 gets built-in id 3.
                    if (characterId == CharacterDataManager.CharacterID.INVALID_ID) {
                        characterId.contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN;
                        characterId.characterId = (byte)i;
                    }
                    if (_ui != null) {
                        characterIndex = _ui.getCharacterIndex(characterId);
                    }
                }
                // A missing topknot falls back to built-in topknot 0.
                if (topKnotId == CharacterDataManager.TopKnotID.INVALID_ID) {
                    topKnotId.contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN;
                    topKnotId.topKnotId = 0;
                }

                int team = -1;
                if (useTeamBattle) {
                    // Team comes from the multiplayer params at the pad slot index, not the panel
                    // index.
                    team = manager.param.networkMultiPlayParam.playerParams[dispIndex].team;
                }

                info.open(team, dispIndex);
                info.setControllable(true, dispIndex);

                info.characterList.setSelectType(characterIndex);
                info.topKnotList.setSelectType(topKnotId);

                viewer.setJoinState(true, useTeamBattle, (TeamInfoTypedef.TEAM_TYPE)team);
                viewer.dispReadyText(false);
                viewer.setActiveSubmitObjects(false, TeamInfoTypedef.TEAM_TYPE.INVALID);

                // The cached join and submit flags are set directly here, so a later
                // setJoinState(i, true) does nothing for this panel.
                if (_currentIsJoins.isValidIndex(i)) {
                    _currentIsJoins[i] = true;
                }
                if (_currentIsSubmits.isValidIndex(i)) {
                    _currentIsSubmits[i] = false;
                }
            }
            else { // 描画外
                info.setControllable(false, INIT_PLAYER_ID); // 他プレイヤーのキャラ変更は不許可
                viewer.rotateCharacter(true);
            }
        }
    }

    public override void show(PanelButtonSelector prevPanel)
    {
        EventSystem evSys = EventSystem.current;
        GameObject currentSelected = null;
        // While the waiting-members dialog is open, the current UI selection is captured and
        // re-applied after base.show, so whatever base.show selects does not take the dialog's
        // focus.
        if (_ui != null && _ui.waitingMembersDialog != null && _ui.waitingMembersDialog.isOpen && evSys != null) {
            currentSelected = evSys.currentSelectedGameObject;
        }

        if (_nextButtonAnimator != null) {
            _nextButtonAnimator.gameObject.SetActive(true);
        }
        base.show(prevPanel);

        // Team ids go back to -1 unless isSetting was raised, so a fresh show starts with no team
        // chosen.
        if (!_isSetting) {
            for (int i = 0; i < _characterViewers.Length; i++) {
                _currentTeamIds[i] = -1;
            }
        }

        _isSetting = false;

        if (_nextButtonAnimator != null) {
            _nextButtonImage.enabled = false;
        }

        if (_nextButtonImage != null) {
            _nextButtonImage.enabled = false;
        }

        if (_ui != null && _ui.waitingMembersDialog != null && _ui.waitingMembersDialog.isOpen && evSys != null) {
            evSys.SetSelectedGameObject(currentSelected);
        }
    }

    public override void close()
    {
        // Hides the next button, resets character control and the mapping, then moves to CLOSE;
        // from CLOSE, setAllFix and setGotoBattle ignore calls.
        base.close();
        if (_nextButtonAnimator != null) {
            _nextButtonAnimator.gameObject.SetActive(false);
        }
        if (_nextButtonImage != null) {
            _nextButtonImage.enabled = true;
        }

        // キャラ情報をリセット
        resetCharacterInfo();
        fsm.setState(STATE.CLOSE);
    }

    public void resetCharacterInfo()
    {
        // Nothing is reset while isSetting is true, so a close during setting keeps control and
        // dispIndices.
        if (_isSetting) {
            return;
        }

        if (_characterSelectPlayerInfos != null) {
            for (int i = 0; i < _characterSelectPlayerInfos.Length; i++) {
                LocalNetCharacterInfo info = _characterSelectPlayerInfos[i];
                if (info == null) {
                    continue;
                }

                info.setControllable(false, INIT_PLAYER_ID);
            }
        }

        // The mapping array is kept but every slot is set to -1, so padUpdate and the all-fixed
        // checks skip all slots until the next setCharacterInfo.
        if (_dispIndices != null) {
            for (int i = 0; i < _dispIndices.Length; i++) {
                _dispIndices[i] = INVALID_DISP_INDEX;
            }
        }
    }

    // 現在のStateの状態を 参照して対応するStateへ遷移させる
    public void changeToMainState()
    {
        // Only raises a request flag; execDialog makes the switch to MAIN on its next run.
        if (fsm.isState(STATE.DIALOG) && _ui != null && !_ui.isOpenAnyDialog) {
            _requestToMain = true;
        }
    }

    // 現在のStateの状態を 参照して対応するStateへ遷移させる
    public void changeToDialogState()
    {
        if (fsm.isState(STATE.MAIN)) {
            fsm.setState(STATE.DIALOG);
        }
    }

    // 現在のStateの状態を 参照して対応するStateへ遷移させる
    public void setAllFix(bool isAllFix)
    {
        // Calls made in DIALOG or CLOSE are ignored.
        if (fsm.isState(STATE.DIALOG) || fsm.isState(STATE.CLOSE)) {
            return;
        }

        if (isAllFix) {
            // Moves MAIN to ALL_FIX only when every mapped local panel reports isFix. Unmapped
            // slots (-1) are skipped, so with no mapped slot at all the move happens at once.
            if (fsm.isState(STATE.MAIN)) {
                for (int i = 0; i < _dispIndices.Length; i++) {
                    int dispIndex = _dispIndices[i];

                    if (!_characterSelectPlayerInfos.isValidIndex(dispIndex)) {
                        continue;
                    }

                    if (!_characterSelectPlayerInfos[dispIndex].isFix) {
                        return;
                    }
                }

                fsm.setState(STATE.All_FIX);
            }
        }
        else {
            // Unfixing only matters in ALL_FIX, which drops back to MAIN.
            if (fsm.isState(STATE.All_FIX)) {
                fsm.setState(STATE.MAIN);
            }
        }
    }

    // 現在のStateの状態を 参照して対応するStateへ遷移させる
    public void setGotoBattle(bool isGotoBattle)
    {
        // Mirrors setAllFix one step further on: ALL_FIX goes to GOTOBATTLE when true, and
        // GOTOBATTLE goes back to ALL_FIX when false. Calls in DIALOG or CLOSE are ignored.
        if (fsm.isState(STATE.DIALOG) || fsm.isState(STATE.CLOSE)) {
            return;
        }

        if (isGotoBattle) {
            if (fsm.isState(STATE.All_FIX)) { // check if in all fix,then goto battle
                fsm.setState(STATE.GOTOBATTLE);
            }
        }
        else {
            if (fsm.isState(STATE.GOTOBATTLE)) {
                fsm.setState(STATE.All_FIX);
            }
        }
    }

    // 現在選択中のキャラ情報を取得する
    public LocalNetCharacterInfo getCharacterInfo(int index)
    {
        // index is a local pad slot, not a panel index; null comes back for an out-of-range slot
        // or an unmapped (-1) one.
        if(_dispIndices == null || !_dispIndices.isValidIndex(index)){
            return null;
        }

        int dispIndex = _dispIndices[index];
        if (_characterSelectPlayerInfos == null || !_characterSelectPlayerInfos.isValidIndex(dispIndex)) {
            return null;
        }

        return _characterSelectPlayerInfos[dispIndex];
    }

    // ICharacterDataController
    public int getCharacterDataLength()
    {
        CharacterDataManager instance = SingletonBase<CharacterDataManager>.getInstance();
        if (instance == null) {
            return 0;
        }

        return instance.getTotalCharacterCount();
    }

    // ICharacterDataController
    public int getTopknotDataLength()
    {
        CharacterDataManager instance = SingletonBase<CharacterDataManager>.getInstance();
        if (instance == null) {
            return 0;
        }

        return instance.getTotalTopknotCount();
    }

    // ICharacterDataController
    public CharacterInfoDataTable.CharacterInfoData getCharacterData(int id)
    {
        CharacterDataManager instance = SingletonBase<CharacterDataManager>.getInstance();
        if (instance == null) {
            return null;
        }

        // Ids here are positions in the manager's sorted character list, the same index space the
        // character list and changeCharacterResource use.
        return instance.getCharacterInfoFromSorted(id);
    }

    // ITopknotDataController
    public TopKnotInfoDataTable.TopKnotInfoData getTopKnotData(CharacterDataManager.TopKnotID topKnotId)
    {
        CharacterDataManager instance = SingletonBase<CharacterDataManager>.getInstance();
        if (instance == null) {
            return null;
        }

        return instance.getTopKnotInfo(topKnotId);
    }

    // ITopknotDataController
    public TopKnotInfoDataTable.TopKnotInfoData getTopKnotDataByTotalIndex(int totalTopKnotIndex)
    {
        CharacterDataManager instance = SingletonBase<CharacterDataManager>.getInstance();
        if (instance == null) {
            return null;
        }

        return instance.getTopKnotInfoByTotalIndex(totalTopKnotIndex);
    }

    // キャラクター参加
    // キャラModelの表示などの更新
    public void setJoinState(int playerId,bool isJoin)
    {
        if (_characterViewers == null || !_characterViewers.isValidIndex(playerId)) {
            return;
        }
        // A repeat call with the join state already cached is ignored, so the viewer's visuals are
        // not rebuilt.
        if( !_currentIsJoins.isValidIndex(playerId) || !_currentIsSubmits.isValidIndex(playerId) || _currentIsJoins[playerId] == isJoin)
        {
            return;
        }

        CharacterSelectObjectViewer viewer = _characterViewers[playerId];
        if (viewer == null || !viewer.isInit) {
            return;
        }

        // Team visuals always reset to white here; team colour is applied separately through
        // dispTeamColor.
        viewer.setJoinState(isJoin, false, TeamInfoTypedef.TEAM_TYPE.WHITE);
        int dispIndex = _dispIndices == null ? INVALID_DISP_INDEX : System.Array.IndexOf(_dispIndices, playerId);
        // Remote panels show ready text while joined. Local panels never show it, and a local
        // panel that leaves loses control and has its model rotated.
        if (_dispIndices == null || dispIndex < 0) // 描画外
        {
            viewer.dispReadyText(isJoin);
        }
        else {
            if (!isJoin && _characterSelectPlayerInfos != null && _characterSelectPlayerInfos.isValidIndex(playerId)) {
                _characterSelectPlayerInfos[playerId].setControllable(false, INIT_PLAYER_ID);
                viewer.rotateCharacter(true);
            }
            viewer.dispReadyText(false);
        }

        _currentIsJoins[playerId] = isJoin;
    }

    // パネル送信
    // キャラModelの表示などの更新
    public void setSubmitState(int playerIndex, bool isSubmit)
    {
        if (_characterViewers == null || !_characterViewers.isValidIndex(playerIndex)) {
            return;
        }
        // As with joins, a repeated submit state is ignored.
        if (!_currentIsSubmits.isValidIndex(playerIndex) || _currentIsSubmits[playerIndex] == isSubmit) {
            return;
        }

        CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
        if (viewer == null || !viewer.isInit) {
            return;
        }

        // Submit visuals use the team last recorded by dispTeamColor, which is -1 when no team has
        // been chosen since show or init.
        viewer.setActiveSubmitObjects(isSubmit, (TeamInfoTypedef.TEAM_TYPE)_currentTeamIds[playerIndex] );
        bool isJoin = false;
        if(_currentIsJoins.isValidIndex(playerIndex)){
            isJoin = _currentIsJoins[playerIndex];
        }
        // Only remote panels react further: their ready text is hidden once they submit and comes
        // back on unsubmit, but only while they are joined. Each remote submit also plays a
        // character voice.
        if (_dispIndices == null || System.Array.IndexOf(_dispIndices, playerIndex) < 0) {
            // 描画外
            if (isJoin) {
                viewer.dispReadyText(!isSubmit);
            }
            if (isSubmit) {
                playCharacterVoice(playerIndex);
            }
        }
        _currentIsSubmits[playerIndex] = isSubmit;
    }

    // パッド関連のアップデート
    public void padUpdate()
    {
        if (_characterSelectPlayerInfos == null) {
            return;
        }
        if(_dispIndices == null){
            return;
        }
        // Pad i drives the panel at _dispIndices[i]; slots set to INVALID_DISP_INDEX are skipped.
        for (int i = 0; i < _dispIndices.Length; i++) {
            if (!_characterSelectPlayerInfos.isValidIndex(i)) {
                continue;
            }
            if(_dispIndices[i] == INVALID_DISP_INDEX){
                continue;
            }

            LocalNetCharacterInfo info = _characterSelectPlayerInfos[_dispIndices[i]];
            if (info == null) {
                continue;
            }

            // Key repeat: while a direction is held the slot's timer falls by the frame time, and
            // the selection moves once it reaches zero, after which the timer reloads from the
            // input module's interval. Releasing resets the timer to 0, so the next press moves at
            // once. Example: with an interval of 0.2, holding moves on the first frame and then
            // about every 0.2 s.
            MoveDirection move = UIUtility.getInputDirection(i);
            if (move != MoveDirection.None) {
                if (_inputTimers.isValidIndex(i)) {
                    _inputTimers[i] -= Time.deltaTime;
                    if (_inputTimers[i] <= 0.0f) {
                        info.updateContents(move);
                        if (_inputModule != null) {
                            _inputTimers[i] = _inputModule.inputInterval;
                        }
                    }
                }
            }
            else {
                if (_inputTimers.isValidIndex(i)) {
                    _inputTimers[i] = 0.0f;
                }
            }

            // In a frame with both inputs, submit wins and cancel is not checked.
            if (UIUtility.isInputSubmit(i)) {
                info.onSubmit();
            }
            else if (UIUtility.isInputCancel(i)) {
                // Cancel passes -1 instead of a player index.
                info.onCancel(INVALID_DISP_INDEX);
            }
        }
    }

    // プレイヤー名掲示の更新
    public void setPlayerName(int playerId, string playerName, string localeKey)
    {
        if (_characterViewers == null || !_characterViewers.isValidIndex(playerId)) {
            return;
        }

        CharacterSelectObjectViewer viewer = _characterViewers[playerId];
        if (viewer == null || !viewer.isInit) {
            return;
        }

        viewer.setPlayerName(playerId, playerName, localeKey);
    }

    // キャラの表示更新
    public void changeCharacterResource(int playerIndex, int characterIndex)
    {
        if (_characterViewers == null || !_characterViewers.isValidIndex(playerIndex)) {
            return;
        }
        // A request for the character already shown returns early, so the model is not rebuilt. If
        // the lookup fails, the cache is left alone and the next call tries again.
        if (!_currentCharacterIds.isValidIndex(playerIndex) || _currentCharacterIds[playerIndex] == characterIndex) {
            return;
        }

        CharacterDataManager instance = SingletonBase<CharacterDataManager>.getInstance();
        if (instance == null) {
            return;
        }
        CharacterInfoDataTable.CharacterInfoData data = instance.getCharacterInfoFromSorted(characterIndex);
        if (data == null) {
            return;
        }

        CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
        if (viewer == null) {
            return;
        }
        // The sorted index is turned back into a character id before the model is created.
        viewer.createCharacter(CharacterDataManager.getCharacterId(data));

        _currentCharacterIds[playerIndex] = characterIndex;
    }

    // トップノットの表示更新
    public void changeTopKnotResource(int playerIndex, CharacterDataManager.TopKnotID topknotId)
    {
        if (_characterViewers == null || !_characterViewers.isValidIndex(playerIndex)) {
            return;
        }
        // Same caching as changeCharacterResource, keyed by topknot id.
        if (!_currentTopknotIds.isValidIndex(playerIndex) || _currentTopknotIds[playerIndex] == topknotId) {
            return;
        }

        CharacterDataManager instance = SingletonBase<CharacterDataManager>.getInstance();
        if (instance == null) {
            return;
        }
        TopKnotInfoDataTable.TopKnotInfoData data = instance.getTopKnotInfo(topknotId);
        if (data == null) {
            return;
        }

        CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
        if(viewer == null){
            return;
        }
        // The viewer gets the topknot's pack, its prefab and whether the rod is shown.
        viewer.createTopknot(data.topKnotPack, data.topKnotPrefab, data.rodEnable);

        _currentTopknotIds[playerIndex] = topknotId;
    }

    // キャラ回転(キャラ選択，トップノット選択
    public void rotateCharacter(int playerIndex, bool isCharacterSelect)
    {
        if (_characterViewers == null || !_characterViewers.isValidIndex(playerIndex)) {
            return;
        }

        CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
        if (viewer == null) {
            return;
        }

        viewer.rotateCharacter(isCharacterSelect);
    }

    // チームのすべてのUI更新
    public void dispAllTeamUIs(int playerIndex, TeamInfoTypedef.TEAM_TYPE team)
    {
        // Applies colour, emblem and emblem colour in that order. Only dispTeamColor records the
        // team used by submit visuals and by canGotoBattle.
        dispTeamColor(playerIndex, team);
        dispTeamEmblem(playerIndex, team);
        setEmblemColor(playerIndex, team);
    }

    // チーム色の表示更新
    public void dispTeamColor(int playerIndex, TeamInfoTypedef.TEAM_TYPE team)
    {
        if (_characterViewers == null || !_characterViewers.isValidIndex(playerIndex)) {
            return;
        }

        CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
        if(viewer == null){
            return;
        }
        viewer.dispTeamColor(team);
        // The recorded team feeds setSubmitState's visuals and canGotoBattle's distinct-team
        // count.
        _currentTeamIds[playerIndex] = (int)team;
    }

    // チームのエンブレムの表示更新
    public void dispTeamEmblem(int playerIndex, TeamInfoTypedef.TEAM_TYPE team)
    {
        if (_characterViewers == null || !_characterViewers.isValidIndex(playerIndex)) {
            return;
        }

        CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
        if (viewer == null) {
            return;
        }
        viewer.dispTeamEmblem(team);
    }

    // エンブレムの色の更新
    public void setEmblemColor(int playerIndex, TeamInfoTypedef.TEAM_TYPE team)
    {
        if (_characterViewers == null || !_characterViewers.isValidIndex(playerIndex)) {
            return;
        }

        CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
        if (viewer == null) {
            return;
        }
        viewer.setEmblemColor(team);
    }

    // エンブレムのデフォルト色更新
    public void setDefaultEmblemColor(int playerIndex)
    {
        if (_characterViewers == null || !_characterViewers.isValidIndex(playerIndex)) {
            return;
        }

        CharacterSelectObjectViewer viewer = _characterViewers[playerIndex];
        if (viewer == null) {
            return;
        }
        viewer.setDefaultEmblemColor();
    }

    // ホストの合図
    public void setHostIcon(int hostIndex)
    {
        // An out-of-range host index leaves all the current icons as they are; a valid one hides
        // every icon before showing the host's.
        if (_hostIcons == null || !_hostIcons.isValidIndex(hostIndex)) {
            return;
        }

        for (int i = 0; i < _hostIcons.Length; i++) {
            GameObject icon = _hostIcons[i];
            if (icon == null) {
                continue;
            }
            icon.SetActive(false);
        }

        GameObject hostIcon = _hostIcons[hostIndex];
        if (hostIcon == null) {
            return;
        }

        hostIcon.SetActive(true);

        // ホストだったら設定
        // クライアントだったらエントリー
        if (_utilButtonText != null) {
            // The util button reads setting text when the host is the panel driven by local pad 0,
            // and entry text otherwise.
            if (_dispIndices != null && hostIndex == _dispIndices[0]) {
                _utilButtonText.setLocaleString(HOST_BATTLE_SETTING, null);  // localize 397 Host
            }
            else {
                _utilButtonText.setLocaleString(CLIENT_BATTLE_SETTING, null);  // localize 202 Client
            }
        }
    }

    // 部屋番号
    public void setRoomNumber(string roomNumber)
    {
        // A null or empty room number keeps the text already shown.
        if (_roomNumberText == null || string.IsNullOrEmpty(roomNumber)) {
            return;
        }
        _roomNumberText.text = roomNumber;
    }

    // キャラパネルの表示初期化
    public void seActivePanelBytMaxPlayerCount(int maxPlayerCount)
    {
        if (_characterViewers == null) {
            return;
        }

        // The first maxPlayerCount viewers are activated and the rest deactivated. Example: a
        // count of 4 with 8 viewers turns on 0–3 and turns off 4–7, and a count of 0 or less turns
        // all of them off.
        int i = 0;
        for (; i < maxPlayerCount && i < _characterViewers.Length; i++) {
            CharacterSelectObjectViewer viewer = _characterViewers[i];
            if (viewer == null) {
                continue;
            }

            viewer.gameObject.SetActive(true);
        }

        for (; i < _characterViewers.Length; i++) {
            CharacterSelectObjectViewer viewer = _characterViewers[i];
            if (viewer == null) {
                continue;
            }

            viewer.gameObject.SetActive(false);
        }
    }

    // 押さなかったパネル初期化用
    public void resetJoinStates(int[] dispIndices)
    {
        if (_characterViewers == null || dispIndices == null) {
            return;
        }

        // Only panels not listed in dispIndices are reset to not joined, white team, no submit and
        // the default topknot; local panels are left untouched.
        for (int i = 0; i < _characterViewers.Length; i++) {
            if (System.Array.IndexOf(dispIndices, i) >= 0) {
                continue;
            }

            CharacterSelectObjectViewer viewer = _characterViewers[i];
            if (viewer == null) {
                continue;
            }

            viewer.setJoinState(false, false, TeamInfoTypedef.TEAM_TYPE.WHITE);
            viewer.dispReadyText(false);
            viewer.setActiveSubmitObjects(false, TeamInfoTypedef.TEAM_TYPE.INVALID);
            viewer.setDefaultTopknot();

            if (_currentIsJoins.isValidIndex(i)) {
                _currentIsJoins[i] = false;
            }
            if (_currentIsSubmits.isValidIndex(i)) {
                _currentIsSubmits[i] = false;
            }
        }
    }

    // キャラをデフォルトのトップノットに戻す
    public void returnCharacterModel()
    {
        if (_characterViewers == null) {
            return;
        }

        for (int i = 0; i < _characterViewers.Length; i++) {
            CharacterSelectObjectViewer viewer = _characterViewers[i];
            if (viewer == null) {
                continue;
            }
            viewer.returnCharacterModel();
        }
    }

    protected override void Awake()
    {
        // States are registered with entry, exec and exit callbacks as given; OPEN adds an exit,
        // DIALOG has only an exec and CLOSE has no callbacks.
        fsm.init(
            new FsmState(
                STATE.INIT,
                (FsmSystem sys) =>
                {
                    entryInit(sys);
                }
            ),
            new FsmState(
                STATE.CLOSE,
                null
            ),
            new FsmState(
                STATE.OPEN,
                (FsmSystem sys) =>
                {
                    entryOpen(sys);
                },
                (FsmSystem sys) =>
                {
                    return execOpen(sys);
                },
                (FsmSystem sys) =>
                {
                    exitOpen(sys);
                }
            ),
            new FsmState(
                STATE.MAIN,
                (FsmSystem sys) =>
                {
                    entryMain(sys);
                },
                (FsmSystem sys) =>
                {
                    return execMain(sys);
                }
            ),
            new FsmState(
                STATE.All_FIX,
                (FsmSystem sys) =>
                {
                    entryAllFix(sys);
                },
                (FsmSystem sys) =>
                {
                    return execAllFix(sys);
                }
            ),
            new FsmState(
                STATE.GOTOBATTLE,
                (FsmSystem sys) =>
                {
                    entryGotoBattle(sys);
                }
            ),
            new FsmState(
                STATE.DIALOG,
                null,
                (FsmSystem sys) =>
                {
                    return execDialog(sys);
                }
            )
        );
    }

    protected override void Update()
    {
        // After the base update, network quality is refreshed in every state except INIT and
        // CLOSE.
        base.Update();

        for (int i = 0; i < UNDISP_NET_QUALITY_STATE.Length; i++) {
            if (fsm.curStateIndex == UNDISP_NET_QUALITY_STATE[i]) {
                return;
            }
        }
        updateDispNetQuality();
    }

    private void entryInit(FsmSystem fsm)
    {
        // Every viewer starts with no pad, and the caches get values no real selection equals
        // (character 255, invalid topknot, team -1). This makes the first change call always
        // rebuild the model.
        for (int i = 0; i < _characterViewers.Length; i++) {
            CharacterSelectObjectViewer viewer = _characterViewers[i];
            if (viewer == null) {
                continue;
            }

            viewer.init(INVALID_DISP_INDEX);

            _currentCharacterIds[i] = 255;
            _currentTopknotIds[i] = CharacterDataManager.TopKnotID.INVALID_ID;
            _currentTeamIds[i] = -1;
            viewer.setActiveNetQuality(false);
        }

        if (_characterSelectPlayerInfos != null) {
            for (int i = 0; i < _characterSelectPlayerInfos.Length; ++i) {
                LocalNetCharacterInfo characterInfo = _characterSelectPlayerInfos[i];
                if (characterInfo == null) {
                    continue;
                }

                if (characterInfo.characterList != null) {
                    // Both lists get this panel as data controller and the panel index for both
                    // index arguments.
                    characterInfo.characterList.init(this, i, i);
                }

                if (characterInfo.topKnotList != null) {
                    characterInfo.topKnotList.init(this, i, i);
                }
            }
        }

        // Initialisation is done in the entry step alone, so the machine moves on at once.
        fsm.next();
    }

    protected override FsmSystem.ACTION execOpen(FsmSystem fsm)
    {
        base.execOpen(fsm);
        // If a dialog is already open when the panel opens, the machine goes straight to DIALOG.
        if (_ui != null && _ui.isOpenAnyDialog) {
            fsm.setState(STATE.DIALOG);
        }

        return FsmSystem.ACTION.END;
    }

    private void entryMain(FsmSystem fsm)
    {
        // Entering MAIN drops any leftover dialog request, clears the battle flag and hides the
        // next button.
        _requestToMain = false;
        _isGoToBattle = false;

        if (_nextButtonAnimator != null) {
            UIUtility.setActive(_nextButtonAnimator, false);
        }
    }

    private FsmSystem.ACTION execMain(FsmSystem fsm)
    {
        // 1P の全解除でキャンセル
        LocalNetCharacterInfo localNetCharInfo = getCharacterInfo(0);
        // Pad 0's cancel leaves character select only while its panel is in its first selected
        // state. Returning here skips padUpdate, so that panel does not also get onCancel in the
        // same frame.
        if (_scene != null && localNetCharInfo != null && localNetCharInfo.isFirstSelectedState) {
            if (UIUtility.isInputCancel(0)) {
                _scene.onCancelCharacterSelect();
                UIUtility.playUISE("SE_sys_cmn_01");
                return FsmSystem.ACTION.END;
            }
        }

        if (UIUtility.isInputUtil1(0) && _scene != null) {
            _scene.onUtility01();
        }

        // Per-pad picker input runs only in MAIN; other states handle their own input.
        padUpdate();
        return FsmSystem.ACTION.END;
    }

    private void entryAllFix(FsmSystem fsm)
    {
        // Reaching ALL_FIX shows the next button.
        if (_nextButtonAnimator != null) {
            UIUtility.setActive(_nextButtonAnimator, true);
        }

    }

    private FsmSystem.ACTION execAllFix(FsmSystem fsm)
    {
        if (_dispIndices == null) {
            return FsmSystem.ACTION.END;
        }
        // Each mapped pad is checked. Submit either rejects with an error sound when teams are not
        // valid or, the first time, sets the battle flag with a confirm sound. Cancel undoes that
        // pad's panel and returns to MAIN at once.
        for (int i = 0; i < _dispIndices.Length; ++i) {
            int dispIndex = _dispIndices[i];
            if (!_characterSelectPlayerInfos.isValidIndex(dispIndex)) {
                continue;
            }
            LocalNetCharacterInfo localNetCharInfo = _characterSelectPlayerInfos[dispIndex];
            if (localNetCharInfo == null) {
                continue;
            }

            if (UIUtility.isInputSubmit(i)) {
                // A rejected submit moves on to the next pad instead of leaving the loop.
                if (!canGotoBattle()) {
                    UIUtility.playUISE("SE_sys_cmn_03");
                    continue;
                }

                if (!_isGoToBattle) {
                    _isGoToBattle = true;
                    UIUtility.playUISE("SE_sys_cmn_00");
                }
            }
            else if (UIUtility.isInputCancel(i)) {
                localNetCharInfo.onCancel(INVALID_DISP_INDEX);
                fsm.setState(STATE.MAIN);
                UIUtility.playUISE("SE_sys_cmn_01");
                return FsmSystem.ACTION.END;
            }
        }

        return FsmSystem.ACTION.END;
    }

    private void entryGotoBattle(FsmSystem fsm)
    {
        if (_characterSelectPlayerInfos == null) {
            return;
        }

        if (_dispIndices != null) {
            for (int i = 0; i < _dispIndices.Length; ++i) {
                int dispIndex = _dispIndices[i];
                if (!_characterSelectPlayerInfos.isValidIndex(dispIndex)) {
                    continue;
                }
                LocalNetCharacterInfo localNetCharInfo = _characterSelectPlayerInfos[dispIndex];
                if (localNetCharInfo == null) {
                    continue;
                }

            }
        }
    }

    private FsmSystem.ACTION execDialog(FsmSystem fsm)
    {
        // Leaves DIALOG for MAIN when asked to or when no dialog is open any more.
        if (_requestToMain ||
            (_ui != null && !_ui.isOpenAnyDialog)) {
            fsm.setState(STATE.MAIN);
        }

        return FsmSystem.ACTION.END;
    }

    private void playCharacterVoice(int playerId)
    {
        if (_voiceIds == null || !_voiceIds.isValidIndex(playerId)) {
            return;
        }
        CharacterDataManager charData = SingletonBase<CharacterDataManager>.getInstance();
        SoundManager snd = SingletonBaseWithGameObject<SoundManager>.getInstance();

        // The player's previous voice is stopped with a short fade before a new one is picked.
        int voiceId = _voiceIds[playerId];
        if (voiceId != SoundManager.INVALID_ID) {
            snd.stop(voiceId, VOICE_FADE_TIME);
            voiceId = SoundManager.INVALID_ID;
        }

        if (_currentCharacterIds == null || !_currentCharacterIds.isValidIndex(playerId)) {
            return;
        }

        // The voice comes from the character currently shown on that panel, and one clip is picked
        // at random from its select set. If the lookup finds nothing, no new voice plays.
        CharacterInfoDataTable.CharacterInfoData character = charData.getCharacterInfoFromSorted(_currentCharacterIds[playerId]);
        if (character != null) {
            CharacterVoiceDataTable.CharacterVoiceData voice = charData.characterVoices.findByCharKey(character.charKey);
            if (voice != null && voice.select != null && voice.select.Length > 0) {
                _voiceIds[playerId] = snd.playRandom(voice.select, -1.0f);
            }
        }
    }

    private void updateDispNetQuality()
    {
        if (_characterViewers == null || _dispIndices == null) {
            return;
        }

        // Refreshes at most once per interval, using TimeAdapter's frame time.
        _netStateRefreshTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        if (_netStateRefreshTimer > 0.0f) {
            return;
        }

        NetworkManager network = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // Only joined panels are updated. Local panels hide the indicator, and remote panels show
        // the network manager's quality for that player index.
        for (int i = 0; i<_characterViewers.Length; ++i) {
            bool isJoin = _currentIsJoins[i];
            if (!isJoin) {
                continue;
            }
            CharacterSelectObjectViewer viewer = _characterViewers[i];
            if (viewer == null) {
                continue;
            }

            if (System.Array.IndexOf(_dispIndices, i) >= 0) {
                viewer.setActiveNetQuality(false);
                continue;
            }

            viewer.setNetQuality(network.getPlayerQuality(i));
        }

        _netStateRefreshTimer = NET_STATE_REFRESH_INTERVAL;
    }

    // キャラ決定押せるか
    private bool canGotoBattle()
    {
        // Without team battle any submit is allowed. With it, at least two different teams must be
        // present among joined players.
        bool useTeamBattle = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);
        if (!useTeamBattle) {
            return true;
        }

        // 初期化
        for (int i = 0; i < _selectedTeams.Length; i++) {
            _selectedTeams[i] = false;
        }

        // チーム決めが終わってるか調べる
        for (int i = 0; i < _currentTeamIds.Length; i++) {
            if (!_currentIsJoins.isValidIndex(i)) {
                continue;
            }
            bool isJoin = _currentIsJoins[i];
            if (!isJoin) {
                continue;
            }

            // Team ids outside the array are ignored, -1 included. Example: joined players on
            // teams 0, 0 and 1 count 2 teams and pass, while all on team 2 count 1 and fail.
            int team = _currentTeamIds[i];
            if (!_selectedTeams.isValidIndex(team)) {
                continue;
            }
            _selectedTeams[team] = true;
        }

        int count = 0;
        for (int i = 0; i < _selectedTeams.Length; i++) {
            if (_selectedTeams[i]) {
                ++count;
            }
        }

        if (count <= 1) {
            return false;
        }

        return true;
    }
}
