using System;
using UnityEngine;

public partial class GPInetFreeReadyState : IFsmState, GPInternetReadyUI.IInteractionMsgReceiver
{
    #region STATE
    //プロパティ取得用ステート
    private State STATE;
    private SubState SUB_STATE;
    private const int MATCH_RATING_RANDOM_MIN = 0;
    private const int MATCH_RATING_RANDOM_MAX = 30000;
    private const int CREATE_ROOM_STATION_MIN = 2;
    private const float WAIT_STABILIZE_TIME = 3.0f;
    private const float GET_SET_ROOM_INFO_API_LIMIT = 10f;
    public const float WAIT_GOTO_BATTLE_SYNC_MIN = 3.0f;
    #endregion    

    #region PRIVATE_MEMBER_VARIABLES
    //
    //	private member variables
    //
    private String _stateName = string.Empty;
    private FsmSystem _fsm = new FsmSystem();
    private FsmSystem _fsmSub = new FsmSystem();
    private GPInternetReadyUI _ui = null;
    private CloneState _cloneState = null;
    private CloneTeamState _cloneTeamState = null;
	private GPInternetReadyScene _scene = null;
    private START_TYPE _startType;
    private NetworkManager.RoomGameInfo _roomInfo = new NetworkManager.RoomGameInfo();
    private int _tmpPlayerCount = 0;
    private int _tmpNicknameCount = 0;
    private float _waitApiTimer = 0;
    private bool _isOpenedSession = true;
    private bool _isSettingInRoom;
    private RecieveData[] _recieveDatas = new RecieveData[6];
    private DISCONNECT_REASON _disconnectReason;
    private int _recieveRandSeed;
    private int _sendRandSeed;
    private byte _sendInputDelay;
    private byte _recieveInputDelay;
    private float _tmpTimer = 0;
    private sbyte[] _tmpPlayers = new sbyte[6];
    private int _tmpStationCount;
    private GPInternetReadyUI.IInteractionMsgReceiver[] _receivers = null;
    private AbstractState[] _innerStates = null;
    private bool[] _ctrlEnable = new bool[] { true, true, true };
    private NetworkManager.ScreenName[] _nicknames = new NetworkManager.ScreenName[6];
    private int _memberNumInStation = 1;
    private bool _isMultiMembersInStation = false;
    private MemberInfo[] _memberInfos = new MemberInfo[6];
    private MoveSceneParam.GPRuleParam _oldGPRule = new MoveSceneParam.GPRuleParam();
    private MoveSceneParam.RuleParam _oldRule = new MoveSceneParam.RuleParam();
    private MoveSceneParam.MapParam _oldMap = new MoveSceneParam.MapParam();
    private GPNetworkCharacterSelectPanel.SwitchParameter[] _parameters = new GPNetworkCharacterSelectPanel.SwitchParameter[3];
    private int _lastIgnoreState = 0;
    private bool _isTeamRoom = false;
    #endregion
    #region PRIVATE_ENUM
    // DISCONNECT_REASON stands again in GPInetFreeReadyState.ReCloneAndDisconnectStates.cs; that copy is built.
#if DUPLICATE_DEFINITION
    public enum DISCONNECT_REASON
    {
        FOR_ROOM_MAX,
        FOR_EXIT_ROOM,
        FOR_EXIT_APP,
        FOR_BACK_TO_TOP,
        FOR_INTERNET_CONNECT_FITED,
        FOR_ERROR,
        FOR_MIGRATION,
        FOR_INPUT_DEVICE_ERROR,
    };
#endif
    // START_TYPE stands again in GPInetFreeReadyState.ReCloneAndDisconnectStates.cs; that copy is built.
#if DUPLICATE_DEFINITION
    public enum START_TYPE
    {
        START,
        REMATCH,
        TEAM_REMATCH,
    };
#endif
    #endregion

    private struct State
    {
        public int INIT;
        public int TO_TOP;
        public int TOP;
        public int RETURN_TO_WAIT_UI;
        public int WAIT_UI;
        public int RESTORE_SETTINGS_FOR_REMATCH;
        public int RESTORE_SETTINGS_FOR_TEAM_REMATCH;
        public int QUICK_MATCH;
        /// <summary>
        /// Order of these fields matters: the constructor assigns each one from the next entry of
        /// the states array, so a field and its state must sit at the same position in both lists.
        /// </summary>
        public int CREATE_ROOM;
        public int SEARCH_ROOM;
        public int SEARCH_FRIEND_ROOM;
        public int INVITE_FRIENDS;
        public int JOIN_INVITED_ROOM;
        public int READY_FOR_REMATCH;
        public int READY_FOR_RANDOM;
        public int READY_FOR_SEARCH_OR_CREATE;
        public int CLONE_ALL;
        public int CLONE_TEAM;
        public int RE_CLONE;
        public int DISCONNECT;
        public int WAIT_SUB_STATE_FOR_CLOSE_ROOM;
        public int CLOSE_ROOM_FOR_BATTLE;
        public int WAIT_SUB_STATE_FOR_BATTLE;
        public int WAIT_GET_ROOM_INFO_FOR_BATTLE;
        public int WAIT_STATE_FOR_BATTLE;
        public int GOTO_BATTLE;
        public int END_CLONE_GOTO_BATTLE;
        public int END;
    };

    private struct SubState
    {
        public int INIT;
        public int GET_ROOM_INFO;
        public int GET_LOCAL_ROOM_INFO;
        public int GET_JOINT_ROOM_INFO;
        public int SET_ROOM_INFO;
        public int OPEN_ROOM;
        public int CLOSE_ROOM;
        public int CLOSE_JOINT_ROOM;
    };

    private const int INVALID_MEMBER_INDEX = -1;
    private const int TEAM_LEADER_INDEX = 0;
    private const int INVALID_CHARA_SELECT_DISP_INDEX = -1;
    private const int DEFAULT_STATUS_ID = 1;
    private const int SOLO_BATTLE_PLAYERS_NUM = 2;
    public const int SOLO_BATTLE_STATIONS_NUM = 2;
    private const int ONE_PLAYER_STATION_NUM = 1;
    private const int PRIVATE_ROOM_MAX_PLAYER_NUM = 1;

    #region PUBLIC_PROPERTIES
    //
	//	public properties
	//
    public string name
		{ 
			get{ return _stateName; } 
		}
    #endregion

    #region PRIVATE_PROPERTIES
    //
	//	private properties
	//
    protected bool isMultiMembersInStation
		{ 
			get{ return _isMultiMembersInStation; } 
		}
    protected bool isTeamRoom
        {
            get { return _isTeamRoom; }
        }
    private bool isInvited
        {
            get { return _scene.isInvited; }
        }
    #endregion

    #region PUBLIC_METHODS
    //
	//	public methods
	//
    
    public GPInetFreeReadyState(string stateName, GPInternetReadyScene scene, GPInternetReadyUI ui)
    {
        _stateName = stateName;
        _scene = scene;
        _ui = ui;
        _cloneState = new CloneState("cloneAll", _ui, this);
        _cloneTeamState = new CloneTeamState("cloneTeam", _ui, this);
        IFsmState[] states = new IFsmState[] {
            new FsmState("init",                            null,                       null,                           null),//Initialize
            new FsmState("toTop",                           entryToTop,                 execToTop,                      null),
            new FsmState("top",                             entryTop,                   execTop,                        null),
            new FsmState("returnToWaitUI",                  entryReturnToWaitUI,        execReturnToWaitUI,             null),
            new FsmState("waitUI",                          null,                       null,                           null),
            new FsmState("restoreSettingForRematch",        entryRestoreSettingForRematch,        null,                           null),
            new FsmState("restoreSettingForTeamRematch",    entryRestoreSettingForTeamRematch,        null,                           null),

            new QuickMatchState("quickMatch",               _ui, this),
            new CreateRoomState("createRoom",               _ui, this),
            new SearchRoomState("searchRoom",               _ui, this),
            new SearchFriendRoomState("searchFriendRoom", _ui, this),
            new InviteFriendsState("inviteFriends",           _ui, this),
            new JoinInvitedRoomState("joinInvitedRoom",           _ui, this),
            new ReadyForRematchState("readyForRematch",     _ui, this),
            new ReadyForRandomState("readyForRandom",       _ui, this),
            new ReadyForSearchOrCreateState("readyForSearchorCreate", _ui, this),
            _cloneState,
            _cloneTeamState,
            new ReCloneState("reClone",                     _ui, this),

            new DisconnectState("disconnect",               _ui, this),

            new FsmState("waitSubStateForcloseRoom",        null,                       execWaitSubStateForCloseRoom,   null),
            new FsmState("closeRoomForBattle",              entryCloseRoomForBattle,    execCloseRoomForBattle,         null),
            new FsmState("waitSubStateForBattle",           null,                       execWaitSubStateForBattle,      null),
            new FsmState("waitGetRoomInfoForBattle",        entryGetRoomInfoForBattle,  execWaitSubStateForBattle,      null),
            new FsmState("waitStateForBattle",              null,                       execWaitStateForBattle,         null),
            new FsmState("gotoBattle",                      entryGotoBattle,            execGotoBattle,                 exitGotoBattle),
            new FsmState("endCloneGotoBattle",              null,         execEndCloneGotoBattle,               null),
            
            new FsmState("end",                             null,                       null,                           null)
        };
        // The machine is sized to exactly the number of states, and every add below consumes the
        // next array entry in order, so inserting a state means editing both the array and this
        // list at the same position.
        _fsm.init(states.Length);
        int i = 0;
        STATE.INIT = _fsm.add(states[i++]);
        STATE.TO_TOP = _fsm.add(states[i++]);
        STATE.TOP = _fsm.add(states[i++]);
        STATE.RETURN_TO_WAIT_UI = _fsm.add(states[i++]);
        STATE.WAIT_UI = _fsm.add(states[i++]);
        STATE.RESTORE_SETTINGS_FOR_REMATCH = _fsm.add(states[i++]);
        STATE.RESTORE_SETTINGS_FOR_TEAM_REMATCH = _fsm.add(states[i++]);
        STATE.QUICK_MATCH = _fsm.add(states[i++]);
        STATE.CREATE_ROOM = _fsm.add(states[i++]);
        STATE.SEARCH_ROOM = _fsm.add(states[i++]);
        STATE.SEARCH_FRIEND_ROOM = _fsm.add(states[i++]);
        STATE.INVITE_FRIENDS = _fsm.add(states[i++]);
        STATE.JOIN_INVITED_ROOM = _fsm.add(states[i++]);
        STATE.READY_FOR_REMATCH = _fsm.add(states[i++]);
        STATE.READY_FOR_RANDOM = _fsm.add(states[i++]);
        STATE.READY_FOR_SEARCH_OR_CREATE = _fsm.add(states[i++]);
        STATE.CLONE_ALL = _fsm.add(states[i++]);
        STATE.CLONE_TEAM = _fsm.add(states[i++]);
        STATE.RE_CLONE = _fsm.add(states[i++]);

        STATE.DISCONNECT = _fsm.add(states[i++]);

        STATE.WAIT_SUB_STATE_FOR_CLOSE_ROOM = _fsm.add(states[i++]);
        STATE.CLOSE_ROOM_FOR_BATTLE = _fsm.add(states[i++]);
        STATE.WAIT_SUB_STATE_FOR_BATTLE = _fsm.add(states[i++]);
        STATE.WAIT_GET_ROOM_INFO_FOR_BATTLE = _fsm.add(states[i++]);
        STATE.WAIT_STATE_FOR_BATTLE = _fsm.add(states[i++]);
        STATE.GOTO_BATTLE = _fsm.add(states[i++]);
        STATE.END_CLONE_GOTO_BATTLE = _fsm.add(states[i++]);

        STATE.END = _fsm.add(states[i++]);

        // Sized for the eight sub-states added below; adding a sub-state needs this count raised
        // as well.
        _fsmSub.init(8);
        SUB_STATE.INIT = _fsmSub.add(new FsmState("init", null, null, null));
        SUB_STATE.GET_ROOM_INFO = _fsmSub.add(new FsmState("getRoomInfo", entryGetRoomInfo, execGetRoomInfo, null));
        SUB_STATE.GET_LOCAL_ROOM_INFO = _fsmSub.add(new FsmState("getLocalRoomInfo", entryGetLocalRoomInfo, execGetLocalRoomInfo, null));
        SUB_STATE.GET_JOINT_ROOM_INFO = _fsmSub.add(new FsmState("getJointRoomInfo", entryGetJointRoomInfo, execGetJointRoomInfo, null));
        SUB_STATE.SET_ROOM_INFO = _fsmSub.add(new FsmState("setRoomInfo", entrySetRoomInfo, execSetRoomInfo, null));
        SUB_STATE.OPEN_ROOM = _fsmSub.add(new FsmState("openRoom", entryOpenRoom, execOpenRoom, null));
        SUB_STATE.CLOSE_ROOM = _fsmSub.add(new FsmState("closeRoom", entryCloseRoom, execCloseRoom, null));
        SUB_STATE.CLOSE_JOINT_ROOM = _fsmSub.add(new FsmState("closeJointRoom", entryCloseJointRoom, execCloseJointRoom, null));

        // Both tables are indexed by the main state index. Entries stay null for plain FsmState
        // objects, so only the inner state classes receive UI messages or act as AbstractState.
        _receivers = new GPInternetReadyUI.IInteractionMsgReceiver[states.Length];
        _innerStates = new GPInetFreeReadyState.AbstractState[states.Length];
        for (int j = 0; j < states.Length; j++)
        {
            _receivers[j] = states[j] as GPInternetReadyUI.IInteractionMsgReceiver;
            _innerStates[j] = states[j] as GPInetFreeReadyState.AbstractState;
        }
        // Maps each START_TYPE value to its first state; entry uses it only when the network
        // session has not started yet, otherwise it goes to TOP.
        START_STATE_TABLE[(int)START_TYPE.TOP] = STATE.TOP;
        START_STATE_TABLE[(int)START_TYPE.REMATCH] = STATE.RESTORE_SETTINGS_FOR_REMATCH;
        START_STATE_TABLE[(int)START_TYPE.TEAM_REMATCH] = STATE.RESTORE_SETTINGS_FOR_TEAM_REMATCH;
        // Marks the last state index up to which handling is skipped; it relies on
        // SEARCH_FRIEND_ROOM being added after the states before it.
        _lastIgnoreState = STATE.SEARCH_FRIEND_ROOM;
    }
    //
    // Fsmから呼ばれるメソッド
    //
    public void entry(FsmSystem fsm)
    {
        NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        // Send and receive callbacks are registered on every entry and cleared again in exit, so
        // the shared NetworkManager never calls back into this state after it is left.
        networkManager.setSendCBs(new NetworkManager.SendCBs()
        {
            sceneState = onSendSceneState,
            playerInfo = onSendPlayerInfo,
            ctrlEnable = onSendCtrlEnable,
            randSeed = onSendRandSeed,
            inputDelay = onSendInputDelay,
        });
        networkManager.setRecieveCBs(new NetworkManager.RecieveCBs()
        {
            sceneState = onRecieveSceneState,
            playerInfo = onRecievePlayerInfo,
            randSeed = onRecieveRandSeed,
            inputDelay = onRecieveInputDelay,
        });
        networkManager.setOnDisconnectByOS(onDisconnectByOS);
        // Tells the network layer that an OS interruption while in a room should end in a
        // disconnect.
        networkManager.setOSHookInfo(new NetworkManager.OSHookInfo()
        {
            timing = NetworkManager.OSHookInfo.TIMING.ROOM,
            process = NetworkManager.OSHookInfo.PROCESS.DISCONNECT,
        });
        if (_scene != null)
        {
            _scene.registerInteractionMsgReceiver(this);
        }
        if (_ui != null)
        {
			_ui.setIsShowRulePanelFlag(true);
            _ui.closeConnectDialog();
            _ui.setActiveLeagueInfo(false);
            _ui.setActiveSimpleLeagueInfo(false);
        }
        // A pending network error or a manager still in its initial state both end this state at
        // once; only the second case shows an error dialog that leads back to the main menu.
        if (networkManager.isError)
        {
            _fsm.setState(STATE.END);
        }
        else if (networkManager.isInit)
        {
			if(_ui != null && _scene != null)
			{
				_ui.showErrorDialog(_scene.backToMainMenu);
			}
			
            _fsm.setState(STATE.END);
        }
        else
        {
            int startStateIndex = (int)_startType;
            int stateIndex = STATE.TOP;
            // A rematch start type is honoured only while the session is not started; an
            // out-of-range value falls back to TOP.
            if( networkManager.isStarted == false &&
                START_STATE_TABLE.isValidIndex(startStateIndex))
			{
                stateIndex = START_STATE_TABLE[startStateIndex];
			}
            _fsm.setState(stateIndex);
        }
    }

    public FsmSystem.ACTION execute(FsmSystem fsm)
    {
        // The main machine runs before the sub-machine, so a sub-state set during this frame's
        // main step starts running in the same frame.
        _fsm.execute();
        _fsmSub.execute();
        // Counts down the throttle for room info API calls and clamps at zero so it never goes
        // negative.
        _waitApiTimer -= Time.deltaTime;
        if (_waitApiTimer < 0)
            _waitApiTimer = 0;
        return FsmSystem.ACTION.END;
    }

    public void exit(FsmSystem fsm)
    {
        // Moving to INIT and executing twice lets the current state's exit and the INIT entry both
        // run before the callbacks are cleared below.
        _fsm.setState(STATE.INIT);
        _fsm.execute();
        _fsm.execute();
        if (_scene != null)
        {
            _scene.unregisterInteractionMsgReceiver();
        }
        NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        if (networkManager != null)
        {
            networkManager.setOnDisconnectByOS(null);
            networkManager.setRecieveCBs(null);
            networkManager.setSendCBs(null);
        }
    }

    /// <summary>
    /// Messages are accepted only in the states checked by each case; any other message goes to the
    /// inner state that is current, if it handles messages.
    /// </summary>
    public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
    {
        switch (msg)
        {
            case GPInternetReadyUI.INTERACTION_MSG.CANCEL_FREE_GP:
                if(_scene != null && _fsm.isState(STATE.TOP))
                {
                    _scene.toTop();
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.SELECT_QUICK_MATCH:
                if (_fsm.isState(STATE.TOP))
                {
                    _fsm.setState(STATE.QUICK_MATCH);
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.SELECT_CREATE_ROOM:
                if (_ui != null && _fsm.isState(STATE.TOP))
                {
                    _scene.setInvitationRoom(false);
                    _ui.hideFreeTopPanel(); 
                    _ui.showStationConnectPanel();
                    _fsm.setState(STATE.WAIT_UI);
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.SELECT_SEARCH_ROOM:
                if (_ui != null && _fsm.isState(STATE.TOP))
                {
                    _ui.hideFreeTopPanel();
                    _ui.showFindRoomTopPanel();
                    _fsm.setState(STATE.WAIT_UI);
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.SELECT_PASSWORD_ROOM:
                if (_fsm.isState(STATE.WAIT_UI))
                {
                    _fsm.setState(STATE.SEARCH_ROOM);
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.SELECT_FRIEND_ROOM:
                if (_fsm.isState(STATE.WAIT_UI))
                {
                    _fsm.setState(STATE.SEARCH_FRIEND_ROOM);
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.SELECT_INVITE_FRIENDS:
                if (_ui != null && _fsm.isState(STATE.TOP))
                {
                    _scene.setInvitationRoom(true);
                    _ui.hideFreeTopPanel();
                    _ui.showStationConnectPanel();
                    _fsm.setState(STATE.WAIT_UI);
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.CANCEL_FIND_ROOM_TOP:
                if (_fsm.isState(STATE.WAIT_UI))
                {
                    backToTop();
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.CANCEL_RANDOM_MATCHING:
                {
                    // In team clone the cancel goes to the team clone state alone and no
                    // disconnect starts here.
                    int curState = _fsm.curStateIndex;
                    if (curState == STATE.CLONE_TEAM)
                    {
                        _cloneTeamState.onInteractionMsg(msg);
                        return;
                    }
                    NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
                    // Ignored until the network manager is ready, so a cancel cannot start a
                    // disconnect while matching is still being set up.
                    if (!networkManager.isReady)
                        break;

                    _ui.closeRandomMatchRoomSearch();
                    startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP );
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.DECIDE_STATION_CONNECT_SETTING_ONE_CONTROLLER:
                if (_ui != null)
                {
                    _ui.hideStationConnectPanel();
                    _ui.showFreeSoloPlayTopPanel();
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.DECIDE_STATION_CONNECT_SETTING_MULTI_CONTROLLER:
                if (_ui != null)
                {
                    _ui.hideStationConnectPanel();
                }

                // Several controllers on one station always means a team room.
                _isMultiMembersInStation = true;
                _isTeamRoom = true;
                if (_scene.isInInvitationRoom()) {
                    _fsm.setState(STATE.INVITE_FRIENDS);
                } else
                {
                    _fsm.setState(STATE.CREATE_ROOM);
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.CANCEL_STATION_CONNECT_SETTING:
                if (_ui != null)
                {
                    _ui.hideStationConnectPanel();
                }
                backToTop();
                break;
            case GPInternetReadyUI.INTERACTION_MSG.SELECT_ALL_PLAYER_MATCH:
                if (_ui != null)
                {
                    _ui.hideFreeSoloPlayTopPanel();
                }

                _isMultiMembersInStation = false;
                _isTeamRoom = false;
                if (_scene.isInInvitationRoom())
                {
                    _fsm.setState(STATE.INVITE_FRIENDS);
                }
                else
                {
                    _fsm.setState(STATE.CREATE_ROOM);
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.SELECT_TEAM_PLAYER_MATCH:
                if (_ui != null)
                {
                    _ui.hideFreeSoloPlayTopPanel();
                }

                _isMultiMembersInStation = false;
                _isTeamRoom = true;
                if (_scene.isInInvitationRoom()) {
                    _fsm.setState(STATE.INVITE_FRIENDS);
                } else
                {
                    _fsm.setState(STATE.CREATE_ROOM);
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.CANCEL_FREE_SOLO_PLAY:
                if (_ui != null)
                {
                    _ui.hideFreeSoloPlayTopPanel();
                    _ui.showStationConnectPanel();
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.DECIDE_EXIT_ROOM:
                if (_ui != null)
                {
                    _ui.closeExitRoomDialog(true);
                }
                startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP );
                break;
            case GPInternetReadyUI.INTERACTION_MSG.DECIDE_EXIT_ROOM_MESSAGE:
                if (_ui != null)
                {
                    _ui.closeExitRoomMessage();
                }
                backToTop();
                break;
            case GPInternetReadyUI.INTERACTION_MSG.DECIDE_RETURN_TEAM_SELECT_MESSAGE:
                {
                    int curState = _fsm.curStateIndex; 
                    // Outside the all clone state this forces a return to it; inside it the
                    // current state handles the message itself.
                    if (curState != STATE.CLONE_ALL)
                    {
                        if (_ui != null)
                        {
                            _ui.hideEmblemPanel();
                            _ui.hideCharacterPanel();
                            _ui.hideRuleUtililePanel();
                        }
                        _fsm.setState(STATE.CLONE_ALL);
                    }
                    else
                    {
                        if (_receivers.isValidIndex(curState))
						{
							GPInternetReadyUI.IInteractionMsgReceiver receiver = _receivers[curState];
							if (receiver != null)
							{
								receiver.onInteractionMsg(msg, param);
							}
						}
                    }
                }
                break;
            default:
			{
				int curState = _fsm.curStateIndex;
                if (_receivers.isValidIndex(curState))
				{
					GPInternetReadyUI.IInteractionMsgReceiver receiver = _receivers[curState];
					if (receiver != null)
					{
						receiver.onInteractionMsg(msg, param);
					}
				}
			}break;
        }
    }

    private void showForciblyAsSetSideways()
    {
    }

    private void onDecideForciblyAsSetSideways()
    {
    }

    private void onDecideConfirmationRules()
    {
        if (_ui == null) { return;  }

        NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        // Only the host edits the rules; a guest only toggles the settings panel and fetches the
        // room info again.
        if (networkManager.isHost)
        {
            //GameState判定
            if (_ui.isShowBattleSettingPanel())
            {
                _ui.setBattleSettingPanelDisplay(false);
                return;
            }

            closeCharacterSelectUtilityMenus();
            _ui.hideCharacterPanel();
            _ui.hideRuleSetting();
            _ui.hideMapPanel();

            if (_ui.characterSelectPanel != null)
            {
                _ui.characterSelectPanel.isSetting = true;
            }
            setIsSettingRoom(true);

            UIUtility.playUISE("SE_sys_cmn_00");

            GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
            // The current rule, GP rule and map are saved so that onCancelRuleSettings can put
            // them back.
            _oldGPRule = gameSceneManager.param.gpRuleParam;
            _oldRule = gameSceneManager.param.ruleParam;
            _oldMap = gameSceneManager.param.mapParam;
            gameSceneManager.param.ruleParam = _roomInfo.getRule();
            // In a team room every player slot stands for a pair, so the limit is doubled, e.g.
            // playerMax 3 gives maxPlayer 6.
            gameSceneManager.param.multiplayParam.maxPlayer = _roomInfo.playerMax;
            if( _isTeamRoom == true )
            {
                gameSceneManager.param.multiplayParam.maxPlayer *= 2;
            }
            gameSceneManager.param.mapParam.gpMapId = _roomInfo.getGpMap();
            if (_ui != null)
            {
                _ui.showRuleSetting(true);
            }
        }
        else
        {
            _ui.switchBattleSettingPanelDisplay();
            startGetRoomInfoLimited();
        }
    }

    private void showUtilityMenuDialog()
    {
        if (_ui != null)
        {
            _ui.showUtilityMenuDialog();
        }
    }

    private void onDecideRuleSettings()
    {
        if (_ui == null) { return; }

        _ui.setRuleInfo();
        
        // Friend and number rooms are switched to their team variants so the room type matches a
        // team room.
        if (isTeamRoom)
        {
            GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
            switch (gsm.param.netBattleRoomSetting.roomType)
            {
                case MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.FRIEND:
                    gsm.param.netBattleRoomSetting.roomType = MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.TEAM_FRIEND;
                    break;
                case MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.NUMBER:
                    gsm.param.netBattleRoomSetting.roomType = MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.TEAM_NUMBER;
                    break;
                default:
                    // ここが実行されるのは
                    // 「リーグプレイチーム戦で、戦闘人数がSOLO」の場合と
                    // 「自主練」の場合
                    break;
            }
            
            if (_isMultiMembersInStation == true)
            { 
                // 「リーグプレイチーム戦で戦闘人数を2以上に選択」時は、オープンにする。
                // （ルーム作成時にTFもしくはTNにされてしまうため）
                gsm.param.netBattleRoomSetting.roomType = MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.OPEN;
            }
        }

        _ui.hideRuleSetting();

        _ui.showMapPanel();
    }

    private void onCancelRuleSettings()
    {
        if (_ui != null)
        {
            _ui.hideRuleSetting();
            _ui.showUtileButtonPanel();
        }

        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        // Puts back the settings saved in onDecideConfirmationRules, dropping any edits made in
        // the rule panel.
        gameSceneManager.param.gpRuleParam = _oldGPRule;
        gameSceneManager.param.ruleParam = _oldRule;
        gameSceneManager.param.mapParam = _oldMap;

        startCharacterSelect();
        setIsSettingRoom(false);
    }

    private void onDecideStageSelect()
    {
        if (_ui == null) { return; }

        _ui.setStageInfo();

        _ui.hideMapPanel();

        startCharacterSelect();

    }

    private void onCancelStageSelect()
    {
        if (_ui == null) { return; }

        _ui.hideMapPanel();

        // Returns to the rule panel in the mode it had when it was opened, in room or not.
        _ui.showRuleSetting(_isSettingInRoom);
    }
    #endregion

    #region PUBLIC_METHODS_FOR_CLONE_SUBS
    //
    // クローン Subクラスから使うメソッド
    //
    public void setStartType(START_TYPE type)
    {
        _startType = type;
    }
    /// <summary>
    /// Number of members that play from one station.
    /// </summary>
    private void setMemberNumInStation(int memberNum) {
        _memberNumInStation = memberNum;
    }
    private int getMemberNumInStation() {
        return _memberNumInStation;
    }

    /// <summary>
    /// Picks the clone flow from the room type: public rooms with one member per station start at
    /// character select, friend and number rooms start at team select, and team rooms use the team
    /// clone. Other room types do nothing.
    /// </summary>
    private void switchStartCloneByRoomType()
    {
        switch (_roomInfo.roomType)
        {
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_PUBLIC:
                if (_isMultiMembersInStation)
                {
                    startCloneTeam(CloneTeamState.START_TYPE.CHARACTER_SELECT);
                }
                else 
				{
                    if (_ui != null)
                    {
                        _ui.setAddRoomTypeSetting(true, GPInternetReadyUI.ENABLE_ACCESS_LEVEL.PUBLIC);

                        _ui.setPublicRoomTypeView();
                    }
                    setMemberInfoFromCharaSeleStart();
                    startCloneAll(CloneState.START_TYPE.CHARACTER_SELECT);
                }
                break;
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_ONLY_FRIEND:
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_ROOM_NUMBER:
                if (_ui != null)
                {
                    _ui.setAddRoomTypeSetting(true, GPInternetReadyUI.ENABLE_ACCESS_LEVEL.PUBLIC);
                }
                startCloneAll(CloneState.START_TYPE.TEAM_SELECT);
                break;
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_FRIEND:
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_NUMBER:
                if (_ui != null)
                {
                    // Adding a room type is allowed in team rooms only when one member plays per
                    // station.
                    _ui.setAddRoomTypeSetting(!_isMultiMembersInStation, GPInternetReadyUI.ENABLE_ACCESS_LEVEL.PRIVATE);
                }
                startCloneTeam(CloneTeamState.START_TYPE.CHARACTER_SELECT);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Same choice as the start case but without changing the UI; team rooms resume at the jointing
    /// step.
    /// </summary>
    private void switchRematchCloneByRoomType()
    {
        switch (_roomInfo.roomType)
        {
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_PUBLIC:
                setMemberInfoFromCharaSeleStart();
                startCloneAll(CloneState.START_TYPE.CHARACTER_SELECT);
                break;
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_ONLY_FRIEND:
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_ROOM_NUMBER:
                startCloneAll(CloneState.START_TYPE.TEAM_SELECT);
                break;

            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_FRIEND:
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_NUMBER:
                startCloneTeam(CloneTeamState.START_TYPE.JOINTING);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Public rooms go straight back to cloning, unless that clone is already running. Friend and
    /// number rooms ask the player first, and the reply comes back as
    /// DECIDE_RETURN_TEAM_SELECT_MESSAGE.
    /// </summary>
    private void switchReturnStateByRoomType()
    {
        switch (_roomInfo.roomType)
        {
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_PUBLIC:
                //既に目的ステートなら処理しない
                if (_fsm.curStateIndex == STATE.CLONE_ALL)
                {
                    return;
                }
                switchStartCloneByRoomType();
                break;
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_ONLY_FRIEND:
            case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_ROOM_NUMBER:
                if (_ui != null)
                {
                    _ui.showReturnTeamSelectMessage();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The start type must be set before the state change so that the clone state's entry sees it.
    /// </summary>
    private void startCloneAll(CloneState.START_TYPE startType)
    {
        if (_cloneState != null)
        {
            _cloneState.setStartType(startType);
        }
        _fsm.setState(STATE.CLONE_ALL);
    }

    /// <summary>
    /// The start type must be set before the state change so that the team clone state's entry sees
    /// it.
    /// </summary>
    private void startCloneTeam(CloneTeamState.START_TYPE startType)
    {
        if (_cloneTeamState != null)
        {
            _cloneTeamState.setStartType(startType);
        }
        _fsm.setState(STATE.CLONE_TEAM);
    }

    private void startReClone() 
    {
        _fsm.setState(STATE.RE_CLONE);
    }

    private void startReadyForRandom() 
    {
        _fsm.setState(STATE.READY_FOR_RANDOM);
    }

    private void startReadyForSearchOrCreate()
    {
        _fsm.setState(STATE.READY_FOR_SEARCH_OR_CREATE);
    }
    #endregion
}
