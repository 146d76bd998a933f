/*
 * Runs the emblem selection screen of a networked team lobby, where each team picks one emblem and
 * the other players can only leave. A small state machine built in Awake moves between main,
 * all-fixed and dialog states and polls the shared input controller set every frame. Only the
 * leader steers the selector at _myTeamIndex; everyone else can only cancel, which opens the
 * exit-room dialog. External code pushes state in through init or reset, the setters for names,
 * counts, host and emblems, and setEmblemInfo copies the chosen emblems back into the scene
 * parameters.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GPNetworkEmblemSelectPanel : PanelButtonSelector, GPEmblemSelector.IEmblemController
{
    //--------------------------------------------------------------------------
    [System.Serializable]
    private struct MemberInfo
    {
        public GameObject rootObj;
        public uGUITextCustom name;
        public GameObject waitingObject;
        public GameObject hostIcon;


        public MemberInfo(GameObject rootObj, uGUITextCustom name, GameObject waitingObject, GameObject hostIcon)
        {
            this.rootObj = rootObj;
            this.name = name;
            this.waitingObject = waitingObject;
            this.hostIcon = hostIcon;
        }
    }

    //--------------------------------------------------------------------------
    [System.Serializable]
    private struct MemberInfos
    {
        public MemberInfo[] members;


        public MemberInfos(MemberInfo[] members)
        {
            this.members = members;
        }
    }

    //--------------------------------------------------------------------------
    private struct State
    {
        public int CLOSE;
        public int OPEN;
        public int MAIN;
        public int All_FIX;
        public int DIALOG;
    }

    //--------------------------------------------------------------------------
    State STATE;

    //--------------------------------------------------------------------------
    private const int HOST_PLAYER_INDEX = 0;
    [SerializeField]
    private GPEmblemSelector[] _emblemSelectors = null;
    [SerializeField]
    private MemberInfos[] _memberInfos = null;
    [SerializeField]
    private ReadyUIInputController _uiController = null;
    private ReadyUIInputController.IControllerSet _controllerSet = null;
    private AbstractGPNetworkReadyUI _ui = null;
    /// <summary>
    /// Only the leader may change, submit or cancel the team emblem; other players can only open
    /// the exit dialog.
    /// </summary>
    private bool _isLeader = false;
    private int _myTeamIndex = 0;
    /// <summary>
    /// Upper bound for the controller indices polled each frame, and twice the number of visible
    /// member rows per team.
    /// </summary>
    private int _maxPlayer = 6;

    //--------------------------------------------------------------------------
    public void init(AbstractGPNetworkReadyUI ui)
    {
        // A missing selector array leaves _ui unset, so the dialog checks in the exec methods keep
        // the panel in the dialog state.
        if(_emblemSelectors == null) {
            return;
        }

        _ui = ui;

        for(int i = 0; i < _emblemSelectors.Length;i++) {
            GPEmblemSelector emblem = _emblemSelectors[i];
            if(emblem == null) {
                continue;
            }
            // Each selector receives this panel as its controller and its array position as its
            // team index.
            emblem.init(this, i);
        }

        if (_uiController != null) {
            _uiController.reset();
            _controllerSet = _uiController.getControllerSet();
            _uiController.conect(HOST_PLAYER_INDEX);
        }
    }

    //--------------------------------------------------------------------------
    public override void show(PanelButtonSelector prevPanel)
    {
        base.show(prevPanel);

        // Goes straight to the dialog state if a dialog is already open when the panel is shown,
        // so no input is read under it.
        if(_ui != null && _ui.isOpenAnyDialog) {
            fsm.setState(STATE.DIALOG);
        }
    }

    //--------------------------------------------------------------------------
    public void reset()
    {
        if(_emblemSelectors == null) {
            return;
        }

        // Leadership is cleared here and must be set again through setIsLeader after every reset.
        _isLeader = false;

        if (_uiController != null) {
            _uiController.reset();
            _controllerSet = _uiController.getControllerSet();
            _uiController.conect(HOST_PLAYER_INDEX);
        }

        var param = GameSceneManager.getInstance().param;
        var params_ = param.gpTeamParams;
        for(int i = 0; i < _emblemSelectors.Length; i++) {
            if (_emblemSelectors[i] == null) {
                continue;
            }

            GPEmblemSelector emblemSelector = _emblemSelectors[i];
            // Each selector is reset before the stored emblem is applied; selectors beyond the
            // range of gpTeamParams keep their reset state.
            emblemSelector.reset(i, false);

            if(!params_.isValidIndex(i)) {
                continue;
            }

            var id = params_[i].emblemId;
            emblemSelector.setSelectType(id);
        }
    }

    //--------------------------------------------------------------------------
    public void setEmblemInfo()
    {
        if (_emblemSelectors == null) {
            return;
        }

        GameSceneManager gameManager = GameSceneManager.getInstance();
        MoveSceneParam.GPTeamParam[] params_ = gameManager.param.gpTeamParams;
        // Only teams 0 and 1 are written back, even if more selectors exist.
        for (int i = 0; i < 2; i++) {
            if(!_emblemSelectors.isValidIndex(i)) {
                continue;
            }
            GPEmblemSelector emblemSelector = _emblemSelectors[i];
            if (emblemSelector == null) {
                continue;
            }

            if(!params_.isValidIndex(i)) {
                continue;
            }

            params_[i].emblemId = emblemSelector.getEmblemId();

            // The selector of this player's own team also supplies the separate
            // gpNetworkMyEmblemId value.
            if(i == _myTeamIndex) {
                gameManager.param.gpNetworkMyEmblemId = emblemSelector.getEmblemId();
            }
        }
    }

    //--------------------------------------------------------------------------
    public void onUnselect(int teamIndex)
    {
    }

    //--------------------------------------------------------------------------
    public void onFix(int dispIndex)
    {
    }

    //--------------------------------------------------------------------------
    public void setPlayerName(string playerName, LocaleManager.LANGUAGE language, int teamIndex, int memberIndex)
    {
        // Out-of-range team or member indices are ignored without any effect.
        if (_memberInfos == null || !_memberInfos.isValidIndex(teamIndex)) {
            return;
        }

        var member = _memberInfos[teamIndex];
        if(member.members == null || !member.members.isValidIndex(memberIndex)) {
            return;
        }

        var obj = member.members[memberIndex].waitingObject;
        if (obj != null) {
            // The waiting indicator shows while the slot has no name, so passing null or "" marks
            // the slot as still waiting.
            obj.SetActive(string.IsNullOrEmpty(playerName));
        }
        var playerNameObj = member.members[memberIndex].name;
        if (playerNameObj != null) {
            // The system font for the player's language is set before the text, so the name is
            // drawn in a font that matches its language.
            string languageCode = LocaleManager.toLanguageCode(language);
            var font = LocaleManager.getInstance().getSystemFont(languageCode);
            playerNameObj.setSystemFont(font);
            playerNameObj.text = playerName;
        }
    }

    //--------------------------------------------------------------------------
    public void setIsLeader(bool isLeader)
    {
        _isLeader = isLeader;
    }

    //--------------------------------------------------------------------------
    public void setTeamIndex(int teamIndex)
    {
        _myTeamIndex = teamIndex;
    }

    //--------------------------------------------------------------------------
    public void setPlayerCount(int count)
    {
        // The count is stored before the null check, so input polling still uses it when no member
        // slots are configured.
        _maxPlayer = count;
        if(_memberInfos == null) {
            return;
        }
        // Integer division gives rows per team: a count of 6 shows 3 rows per team, 4 shows 2, and
        // 5 also shows 2.
        int size = _maxPlayer / 2;
        for(int t = 0; t < _memberInfos.Length;t++) {
            var member = _memberInfos[t];
            if(member.members == null) {
                continue;
            }
            for(int i = 0; i < member.members.Length;i++) {
                if(member.members[i].rootObj == null) {
                    continue;
                }
                member.members[i].rootObj.SetActive(i < size);
            }
        }
    }

    //--------------------------------------------------------------------------
    public void setEmblem(int teamIndex, EmblemDataManager.EmblemID emblemId)
    {
        if (_emblemSelectors == null || !_emblemSelectors.isValidIndex(teamIndex)) {
            return;
        }

        GPEmblemSelector selector = _emblemSelectors[teamIndex];
        if (selector == null) {
            return;
        }

        selector.setSelectType(emblemId);
    }

    //--------------------------------------------------------------------------
    public EmblemDataManager.EmblemID getEmblemId(int teamIndex)
    {
        if (_emblemSelectors == null || !_emblemSelectors.isValidIndex(teamIndex)) {
            return EmblemDataManager.EmblemID.INVALID_ID;
        }

        GPEmblemSelector selector = _emblemSelectors[teamIndex];
        if (selector == null) {
            return EmblemDataManager.EmblemID.INVALID_ID;
        }

        return selector.getEmblemId();
    }

    //--------------------------------------------------------------------------
    public void setFix(int teamIndex, bool isFix)
    {
        if (_emblemSelectors == null || !_emblemSelectors.isValidIndex(teamIndex)) {
            return;
        }

        GPEmblemSelector selector = _emblemSelectors[teamIndex];
        if (selector == null) {
            return;
        }

        if (isFix) {
            selector.setFixState();
        } else {
            selector.setWaitState();
        }
    }

    //--------------------------------------------------------------------------
    public void setSelectState(int teamIndex)
    {
        if (_emblemSelectors == null || !_emblemSelectors.isValidIndex(teamIndex)) {
            return;
        }

        GPEmblemSelector selector = _emblemSelectors[teamIndex];
        if (selector == null) {
            return;
        }

        selector.setSelectState();

    }

    //--------------------------------------------------------------------------
    public bool getFix(int teamIndex)
    {
        if (_emblemSelectors == null || !_emblemSelectors.isValidIndex(teamIndex)) {
            return false;
        }

        GPEmblemSelector selector = _emblemSelectors[teamIndex];
        if (selector == null) {
            return false;
        }

        return selector.isFix;

    }

    //--------------------------------------------------------------------------
    public void setHostIcon(int teamIndex, int memberIndex)
    {
        // Only teamIndex is range-checked; an out-of-range memberIndex matches no slot and hides
        // every host icon.
        if (_memberInfos == null || !_memberInfos.isValidIndex(teamIndex)) {
            return;
        }

        for(int t = 0; t < _memberInfos.Length; t++) {
            MemberInfos infoSet = _memberInfos[t];
            if(infoSet.members == null) {
                continue;
            }

            for(int i = 0; i < infoSet.members.Length; i++) {
                MemberInfo info = infoSet.members[i];
                if(info.hostIcon == null) {
                    continue;
                }

                // Exactly one icon can end up active: for teamIndex 1 and memberIndex 0, only team
                // 1's first slot shows it and every other slot is hidden.
                info.hostIcon.SetActive(teamIndex == t && memberIndex == i);
            }
        }
    }

    //--------------------------------------------------------------------------
    override protected void Awake()
    {
        // Five states are registered below, matching the count given here.
        fsm.init(5);
        STATE.CLOSE = fsm.add(new FsmState("close"));
        STATE.OPEN = fsm.add(new FsmState("open", new FsmState.Entry(this.entryOpen), new FsmState.Execute(this.execOpen), new FsmState.Exit(this.exitOpen)));
        STATE.MAIN = fsm.add(new FsmState("main", new FsmState.Entry(this.entryMain), new FsmState.Execute(this.execMain)));
        STATE.All_FIX = fsm.add(new FsmState("allFix", new FsmState.Entry(this.entryAllFix), new FsmState.Execute(this.execAllFix), new FsmState.Exit(this.exitAllFix)));
        // The dialog state has no entry or exit handler; it only waits for every dialog to close.
        STATE.DIALOG = fsm.add(new FsmState("dialog", null, new FsmState.Execute(this.execDialog)));
        fsm.execute();
    }

    //--------------------------------------------------------------------------
    void entryMain(FsmSystem fsm)
    {
        if(_ui != null) {
            _ui.hideAllNextArrow();
        }
    }

    //--------------------------------------------------------------------------
    FsmSystem.ACTION execMain(FsmSystem fsm)
    {
        // Without a controller set or selectors, the state does nothing each frame and stays as it
        // is.
        if(_controllerSet == null || _emblemSelectors == null) {
            return FsmSystem.ACTION.END;
        }

        // The dialog check comes first so input never reaches the selectors while any dialog is
        // open.
        if(_ui == null || _ui.isOpenAnyDialog) {
            fsm.setState(STATE.DIALOG);
            return FsmSystem.ACTION.END;
        }

        // When every team has fixed its emblem, control passes to the all-fixed state before input
        // is read.
        if(isAllTeamsFix()) {
            fsm.setState(STATE.All_FIX);
            return FsmSystem.ACTION.END;
        }

        // Every controller index up to _maxPlayer is read, and as leader they all drive the same
        // selector, the one for this player's team.
        for(int i = 0; i < _maxPlayer; i++) {

            // A non-leader can only cancel, and that always opens the exit-room dialog.
            if(!_isLeader) {
                if (_controllerSet.isInputCancel(i)) {
                    _ui.showExitRoomDialog();
                    fsm.setState(STATE.DIALOG);
                }
            } else {

                if(!_emblemSelectors.isValidIndex(_myTeamIndex)) {
                    continue;
                }
                GPEmblemSelector selector = _emblemSelectors[_myTeamIndex];
                if(selector == null) {
                    continue;
                }

                MoveDirection direction = _controllerSet.moveDirection(i);
                if (direction == MoveDirection.Right || direction == MoveDirection.Left) {
                    // Left and right change the emblem only while it is not fixed, and the move
                    // sound plays only then.
                    if(!selector.isFix) {
                        UIUtility.playUISE("SE_sys_cmn_02");
                        selector.updateContents(direction);
                    }
                }

                //決定キー
                if (_controllerSet.isInputSubmit(i) && !selector.isFix) {
                    // Submit is only taken while the emblem is unfixed, so a fixed selector falls
                    // through to the cancel check.
                    onSubmit(selector);
                }
                //戻る
                else if (_controllerSet.isInputCancel(i)) {
                    onCancel(selector);
                }

            }
        }

        return FsmSystem.ACTION.END;
    }

    //--------------------------------------------------------------------------
    void entryAllFix(FsmSystem fsm)
    {
        if (_ui != null) {
            _ui.showAnimatedNextArrow();
        }
    }

    //--------------------------------------------------------------------------
    FsmSystem.ACTION execAllFix(FsmSystem fsm)
    {
        if(_emblemSelectors == null || _controllerSet == null) {
            return FsmSystem.ACTION.END;
        }

        if(_ui == null || _ui.isOpenAnyDialog) {
            fsm.setState(STATE.DIALOG);
            return FsmSystem.ACTION.END;
        }

        // If any team unfixes, control returns to the main state for selection.
        if(!isAllTeamsFix()) {
            fsm.setState(STATE.MAIN);
            return FsmSystem.ACTION.END;
        }

        // A submit from any controller takes priority and ends the frame, so a cancel in the same
        // frame is not read.
        if(isGoNextSetting()) {
            return FsmSystem.ACTION.END;
        }

        bool isChange = false;
        for (int i = 0; i < _maxPlayer; i++) {
            if (!_isLeader) {
                if (_controllerSet.isInputCancel(i)) {
                    _ui.showExitRoomDialog();
                    fsm.setState(STATE.DIALOG);
                }
            } else {
                if (!_emblemSelectors.isValidIndex(_myTeamIndex)) {
                    continue;
                }
                GPEmblemSelector selector = _emblemSelectors[_myTeamIndex];
                if (selector == null) {
                    continue;
                }
                //戻る
                if (_controllerSet.isInputCancel(i)) {
                    onCancel(selector);
                    // Leaving through isChange after the loop lets every controller's cancel be
                    // handled in the same frame before the state changes.
                    isChange = true;
                }
            }
        }

        if(isChange) {
            fsm.setState(STATE.MAIN);
        }

        return FsmSystem.ACTION.END;
    }

    //--------------------------------------------------------------------------
    protected void exitAllFix(FsmSystem fsm)
    {
        if(_ui != null) {
            // The go-next flag set in isGoNextSetting is cleared whenever the all-fixed state is
            // left.
            _ui.setGoNext(false);
            _ui.hideAllNextArrow();
        }
    }

    //--------------------------------------------------------------------------
    FsmSystem.ACTION execDialog(FsmSystem fsm)
    {
        // With no UI the panel stays in this state; otherwise it returns to the main state, which
        // moves on to all-fixed again if every team is still fixed.
        if(_ui != null && !_ui.isOpenAnyDialog) {
            fsm.setState(STATE.MAIN);
        }

        return FsmSystem.ACTION.END;
    }

    //--------------------------------------------------------------------------
    bool isGoNextSetting()
    {
        // Reports true at the first submitting controller index, even without a UI to notify; with
        // a UI it also sets go-next and plays the submit sound.
        if(_controllerSet == null) {
            return false;
        }

        for(int i = 0; i < _maxPlayer; i++) {
            if(_controllerSet.isInputSubmit(i)) {
                if(_ui != null) {
                    _ui.setGoNext(true);
                    _ui.playSubmitSE();
                }
                return true;
            }
        }
        return false;
    }

    //--------------------------------------------------------------------------
    bool isAllTeamsFix()
    {
        // Null entries are skipped, so an empty array or one holding only nulls counts as all
        // fixed, while a null array does not.
        if (_emblemSelectors == null) {
            return false;
        }
        for (int i = 0; i < _emblemSelectors.Length; i++) {
            var emblemSelector = _emblemSelectors[i];
            if(emblemSelector == null) {
                continue;
            }
            if (!emblemSelector.isFix) {
                return false;
            }
        }
        return true;
    }

    //--------------------------------------------------------------------------
    void onSubmit(GPEmblemSelector emblem)
    {
        // The submit sound plays even when no selector is given.
        if(emblem != null) {
            emblem.onSubmit();
        }
        UIUtility.playUISE("SE_sys_cmn_00");
    }

    //--------------------------------------------------------------------------
    void onCancel(GPEmblemSelector emblem)
    {
        UIUtility.playUISE("SE_sys_cmn_01");
        if(emblem != null) {
            // A selector that reports false for cancel has nothing to step back from, so cancel
            // becomes a request to leave the room.
            if (!emblem.onCancel()) {
                _ui.showExitRoomDialog();
                fsm.setState(STATE.DIALOG);
            }
        }
    }
}
