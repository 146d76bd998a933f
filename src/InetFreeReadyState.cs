/*
 * Runs the free-battle lobby of the internet ready scene as two cooperating state machines. The
 * main FSM (_fsm) moves from the top menu through room search or creation, waiting for members,
 * synchronization and battle start. The sub FSM (_fsmSub) runs one room request at a time: get or
 * set room info, or open or close the session. Nested AbstractState subclasses are main-FSM states
 * with their own inner FSMs, and they call back into this class's private helpers. Network send
 * and receive callbacks are registered in entry and cleared in exit; received peer data collects
 * in _recieveDatas, which getPlayersStatus compares with the local state index. execute must be
 * called every frame.
 */
using UnityEngine;
using System;
using System.Collections;

public class InetFreeReadyState : IFsmState
				    ,InternetReadyUI.IInteractionMsgReceiver
{
  // 定数
  private struct STATE {
    /// <summary>
    /// Main-FSM state names. The constructor's states array, not this struct, fixes each state's
    /// curStateIndex. That index is sent to peers and compared against theirs, and _receivers is
    /// indexed by it, so reordering the array changes sync behaviour.
    /// </summary>
    public const string INIT = "init";
    public const string TO_TOP = "toTop";
    public const string TOP = "top";

    public const string WAIT_UI = "waitUI";
    public const string RESTORE_SETTINGS_FOR_REMATCH = "restoreSettingsForRematch";

    // サブステート
    public const string QUICK_MATCH	 	= "quickMatch";
    public const string CREATE_ROOM		= "createRoom";
    public const string SEARCH_ROOM		= "searchRoom";
    public const string SEARCH_FRIEND_ROOM      = "searchFriendRoom";
    public const string INVITE_FRIENDS		= "inviteFriends";
    public const string JOIN_INVITED_ROOM	= "joinInvitedRoom";

    public const string READY_FOR_REMATCH		= "readyForRematch";
    public const string READY_FOR_RANDOM		= "readyForRandom";
    public const string READY_FOR_SEARCH_OR_CREATE	= "readyForSearchOrCreate";
    public const string WAIT_MEMBERS			= "waitMembers";
    public const string SYNC			= "sync";
    public const string RE_SYNC			= "reSync";
    public const string CHANGE_SETTINGS		= "changeSettings";
    public const string DISCONNECT		= "disconnect";

    /// <summary>
    /// These seven states form the battle-start chain. Several of them advance with fsm.next(), so
    /// their relative order in the constructor's array must stay as it is.
    /// </summary>
    public const string WAIT_SUB_STATE_FOR_CLOSE_ROOM = "waitSubStateForCloseRoom";
    public const string CLOSE_ROOM_FOR_BATTLE	= "closeRoomForBattle";
    public const string WAIT_SUB_STATE_FOR_BATTLE	= "waitSubStateForBattle";
    public const string WAIT_GET_ROOM_INFO_FOR_BATTLE	= "waitGetRoomInfoForBattle";
    public const string WAIT_STATE_FOR_BATTLE	= "waitStateForBattle";
    public const string GOTO_BATTLE		= "gotoBattle";
    public const string END_SYNC_GOTO_BATTLE	= "endSyncGotoBattle";
    
    public const string PRE_OPEN_ROOM_FOR_WAIT_MEMBERS	= "preOpenRoomForWaitMembers";
    public const string OPEN_ROOM_FOR_WAIT_MEMBERS	= "openRoomForWaitMembers";

    public const string END		= "end";
  }

  // サブステート
  private struct SUB_STATE {
    /// <summary>
    /// Sub-FSM state names. INIT means idle: isExecuteSubFsm reports busy for any other state, and
    /// each request handler returns the sub FSM to INIT when its network call finishes.
    /// </summary>
    public const string INIT = "init";
    public const string GET_ROOM_INFO = "getRoomInfo";
    public const string SET_ROOM_INFO = "setRoomInfo";
    public const string OPEN_ROOM = "openRoom";
    public const string CLOSE_ROOM = "closeRoom";
  }

  // メンバ定数
  private static readonly Hashtable START_STATES = new Hashtable {
    { (int)START_TYPE.TOP,		STATE.TOP },
    { (int)START_TYPE.REMATCH,		STATE.RESTORE_SETTINGS_FOR_REMATCH },
  };

  /// <summary>
  /// Bounds for the random rating sent with match settings. UnityEngine.Random.Range with int
  /// arguments excludes the maximum, so values run from 0 to 29999.
  /// </summary>
  private const int		MATCH_RATING_RANDOM_MIN	= 0;
  private const int		MATCH_RATING_RANDOM_MAX	= 30000;

  /// <summary>
  /// Minimum station count for a room to count as populated. With fewer stations the lobby keeps
  /// waiting or reopens the room.
  /// </summary>
  private const int CREATE_ROOM_STATION_MIN	= 2;
  /// <summary>
  /// Seconds the station count must stay unchanged before sync starts. It also serves as the floor
  /// for the go-to-battle countdown.
  /// </summary>
  private const float WAIT_STABILIZE_TIME	= 3.0f;
  private const int WAIT_GOTO_BATTLE		= 30;

  // フィールド
  private InternetReadyUI	_ui				= null;
  private InternetReadyScene	_scene				= null;
  /// <summary>
  /// Set through setStartType before entry. entry reads it once to pick the first state.
  /// </summary>
  private InetFreeReadyState.START_TYPE		_startType	= 0;
  /// <summary>
  /// Written by startDisconnect just before it switches to DISCONNECT. DisconnectState reads it in
  /// its entry and exec handlers to choose a branch.
  /// </summary>
  private InetFreeReadyState.DISCONNECT_REASON	_disconnectReason	= 0;

  private string		_stateName			= string.Empty;
  private FsmSystem	_fsm				= new FsmSystem();
  private FsmSystem	_fsmSub				= new FsmSystem();
  /// <summary>
  /// Built parallel to the main states array. An entry is null when that state does not implement
  /// IInteractionMsgReceiver.
  /// </summary>
  private InternetReadyUI.IInteractionMsgReceiver[] _receivers;

  /// <summary>
  /// The current room's settings. getRoomInfoFromSetting fills it from scene parameters, and
  /// setSettingFromRoomInfo replaces it and pushes it back into them.
  /// </summary>
  private NetworkManager.RoomGameInfo	_roomInfo	= new NetworkManager.RoomGameInfo();

  /// <summary>
  /// Screen names per player index (8 slots), refreshed from the network in
  /// startOrUpdateCharacterSelect and used when building battle player params.
  /// </summary>
  private NetworkManager.ScreenName[]		_nicknames	= new NetworkManager.ScreenName[8];
  /// <summary>
  /// Latest data received per player index. It is a struct array, so the receive callbacks and
  /// resetRecieveData write the elements in place.
  /// </summary>
  private RecieveData[]		_recieveDatas	= new RecieveData[8];
  /// <summary>
  /// _sendRandSeed and _sendInputDelay are what this peer sends. The _recieve* pair is what
  /// arrived, and execGotoBattle applies only the received values.
  /// </summary>
  private int			_sendRandSeed		= 0;
  private int			_recieveRandSeed	= 0;
  private byte			_sendInputDelay		= 0;
  private byte			_recieveInputDelay	= 0;
  /// <summary>
  /// Control-enable flag per local controller (two sub-indices). Index 0 is always reported enabled
  /// by onSendCtrlEnable.
  /// </summary>
  private bool[]		_ctrlEnable		= new bool[2]{true,false};

  private float			_tmpTimer		= 0.0f;
  private int			_tmpCounter		= 0;
  private int[]			_tmpIndexes		= new int[2];
  /// <summary>
  /// Snapshot of the network's player indices taken when the room closes for battle.
  /// execWaitStateForBattle checks these players instead of the live list.
  /// </summary>
  private sbyte[]		_tmpPlayers		= new sbyte[8];
  /// <summary>
  /// Station count captured in entryCloseRoomForBattle. checkErrorWhenGotoBattle aborts the battle
  /// start if the live count differs from it.
  /// </summary>
  private int			_tmpStationCount	= 0;
  /// <summary>
  /// Player count most recently pushed with setRoomInfo. getRoomInfoFromSetting copies it into the
  /// room info, and updatePlayerCount uses it to skip pushes that would change nothing.
  /// </summary>
  private int			_tmpPlayerCount		= 0;

  /// <summary>
  /// Throttle for room-info API calls. It is set to GET_SET_ROOM_INFO_API_LIMIT when a get or set
  /// starts, counted down in execute, and clamped at zero. startGetRoomInfoLimited and
  /// updatePlayerCount refuse to start while it is above zero.
  /// </summary>
  private float			_waitApiTimer		= 0.0f;
  /// <summary>
  /// True while the host edits rules inside the room. startOrUpdateCharacterSelect returns early
  /// while it is set, so the character-select UI is not rebuilt under the settings dialogs.
  /// </summary>
  private bool			_isSettingInRoom	= false;

  private InternetReadyScene.CharacterSelectTimer _timeLimit = new InternetReadyScene.CharacterSelectTimer();

  private const float		GET_SET_ROOM_INFO_API_LIMIT =	10.0f;

  /// <summary>
  /// Whether the room session is treated as open. startOpenRoom runs only when it is false and
  /// startCloseRoom only when it is true, and the open and close sub states update it on success.
  /// </summary>
  private bool 			_isOpendSession 	   = true;
  /// <summary>
  /// Set when the player picks create room and cleared on returning to TOP. It is consumed when
  /// moving to the battle scene to raise the trophy flag.
  /// </summary>
  private bool			_roomCreateFlag 	   = false;

  // プロパティ
  public string				name	{ get { return _stateName; } }


  // メソッド
  public InetFreeReadyState(string stateName, InternetReadyScene scene, InternetReadyUI ui)
  {
    // The constructor only builds both state tables; no network or UI work happens until entry.
    _stateName	= stateName;
    _scene	= scene;
    _ui		= ui;

    // The index of each entry here becomes that state's curStateIndex, so array order is part of
    // the sync protocol between peers.
    IFsmState[] states = {
      new FsmState(STATE.INIT),
      new FsmState(STATE.TO_TOP,		entryToTop,		execToTop),
      new FsmState(STATE.TOP,		entryTop,		execTop),
      new FsmState(STATE.WAIT_UI),
      new FsmState(STATE.RESTORE_SETTINGS_FOR_REMATCH,	entryRestoreSettingForRematch,	execRestoreSettingsForRematch),

      new QuickMatchState(	STATE.QUICK_MATCH,	_ui, this),
      new CreateRoomState(	STATE.CREATE_ROOM,	_ui, this),
      new SearchRoomState(	STATE.SEARCH_ROOM,	_ui, this),
      new SearchFriendRoomState(STATE.SEARCH_FRIEND_ROOM,	_ui, this),
      new InviteFriendsState(	STATE.INVITE_FRIENDS,	_ui, this),
      new JoinInvitedRoomState(	STATE.JOIN_INVITED_ROOM,	_ui, this),

      new ReadyForRematchState(	STATE.READY_FOR_REMATCH,	_ui, this),
      new ReadyForRandomState(	STATE.READY_FOR_RANDOM,	_ui, this),
      new ReadyForSearchOrCreateState(	STATE.READY_FOR_SEARCH_OR_CREATE,	_ui, this),

      new WaitMembersState(	STATE.WAIT_MEMBERS,	_ui, this),
      new SyncState(		STATE.SYNC,		_ui, this),
      new ReSyncState(		STATE.RE_SYNC,		_ui, this),
      new DisconnectState(	STATE.DISCONNECT,	_ui, this),

      new FsmState(STATE.WAIT_SUB_STATE_FOR_CLOSE_ROOM, null, execWaitSubStateForCloseRoom ),
      new FsmState(STATE.CLOSE_ROOM_FOR_BATTLE,	entryCloseRoomForBattle,	execCloseRoomForBattle),
      new FsmState(STATE.WAIT_SUB_STATE_FOR_BATTLE,	null,				execWaitSubStateForBattle),
      new FsmState(STATE.WAIT_GET_ROOM_INFO_FOR_BATTLE,	entryGetRoomInfoForBattle,	execWaitSubStateForBattle),	// SubStateを兼用する
      new FsmState(STATE.WAIT_STATE_FOR_BATTLE,		null,				execWaitStateForBattle),
      new FsmState(STATE.GOTO_BATTLE, 			entryGotoBattle,		execGotoBattle,		exitGotoBattle),
      new FsmState(STATE.END_SYNC_GOTO_BATTLE,		entryEndSyncGotoBattle,		execEndSyncGotoBattle),

      new FsmState(STATE.PRE_OPEN_ROOM_FOR_WAIT_MEMBERS,	entryPreOpenRoomForWaitMembers,	execPreOpenRoomForWaitMembers),
      new FsmState(STATE.OPEN_ROOM_FOR_WAIT_MEMBERS,	entryOpenRoomForWaitMembers,	execOpenRoomForWaitMembers),

      new FsmState(STATE.END),
    };
    // Initialises the main FSM only. The start state is chosen later, in entry.
    _fsm.init(states);

    // Copies the states into a receiver array with matching indices, so onInteractionMsg can
    // forward a UI message to the active state by curStateIndex.
    _receivers = new InternetReadyUI.IInteractionMsgReceiver[states.Length];
    for(int i=0; i<states.Length; i++) {
      _receivers[i] = states[i] as InternetReadyUI.IInteractionMsgReceiver;
    }

    // Sub FSM for room requests. It sits in INIT while idle, and the start* helpers move it out of
    // INIT.
    IFsmState[] statesSub = {
      new FsmState(SUB_STATE.INIT),
      new FsmState(SUB_STATE.GET_ROOM_INFO, entryGetRoomInfo, execGetRoomInfo),
      new FsmState(SUB_STATE.SET_ROOM_INFO,	entrySetRoomInfo,	execSetRoomInfo),
      new FsmState(SUB_STATE.OPEN_ROOM, entryOpenRoom, execOpenRoom),
      new FsmState(SUB_STATE.CLOSE_ROOM, entryCloseRoom, execCloseRoom),
    };
    _fsmSub.init(statesSub);
  }

  /// <summary>
  /// Reads the scene's invitation flag. Most lobby states poll it and abandon their current flow
  /// when it turns true.
  /// </summary>
  private bool isInvited	   { get { return _scene.isInvited; } }

  /// <summary>
  /// Wires this object into the network layer and UI, then picks the first main state from the
  /// network status.
  /// </summary>
  public void entry(FsmSystem fsm)
  {
    NetworkManager networkManager = NetworkManager.getInstance();
    // Outgoing data is pulled through these callbacks: state index, player info, control enable,
    // random seed and input delay.
    networkManager.setSendCBs(new NetworkManager.SendCBs() {
			 	  sceneState	= onSendSceneState,
				  playerInfo	= onSendPlayerInfo,
				  ctrlEnable	= onSendCtrlEnable,
				  randSeed	= onSendRandSeed,
				  inputDelay	= onSendInputDelay,
    });
    // Incoming data is stored into _recieveDatas and the received seed and delay fields; exit and
    // execEndSyncGotoBattle clear these registrations.
    networkManager.setRecieveCBs(new NetworkManager.RecieveCBs() {
				  sceneState	= onRecieveSceneState,
				  playerInfo	= onRecievePlayerInfo,
				  randSeed	= onRecieveRandSeed,
				  inputDelay	= onRecieveInputDelay,
    });
    // An OS-level disconnect is routed to onDisconnectByOS, which shows the exit message and parks
    // the main FSM in WAIT_UI.
    networkManager.setOnDisconnectByOS(onDisconnectByOS);
    networkManager.setOSHookInfo(
      new NetworkManager.OSHookInfo() {
      timing = NetworkManager.OSHookInfo.TIMING.ROOM,
      process = NetworkManager.OSHookInfo.PROCESS.DISCONNECT,
    });

    // Takes over UI message delivery and closes any connect dialog left from a previous
    // free-battle wait.
    if( _ui != null ) {
      // UIのメッセージ受け取りをこのインスタンスに変更
      _ui.registerInteractionMsgReceiver( this );
      // フリーバトル待機中のままならダイアログをクローズ
      _ui.closeConnectDialog();
    }

    // A network error goes straight to END. When the network is still only initialised, an error
    // dialog is shown whose close callback returns to the main menu.
    if(networkManager.isError) {
      _fsm.setState(STATE.END);
    } else if(networkManager.isInit) {
      if( _ui != null && _scene != null ) {
        _ui.showErrorDialog( _scene.backToMainMenu );
      }
      _fsm.setState(STATE.END);
    } else {
      // Example: REMATCH while the network is not started maps to RESTORE_SETTINGS_FOR_REMATCH.
      // REMATCH while it is started, or any type missing from the table, falls back to TOP.
      int type = (int)_startType;
      string startState = STATE.TOP;
      if(!networkManager.isStarted && START_STATES.ContainsKey(type)) {
	startState = (string)START_STATES[type];
      }
      _fsm.setState(startState);
    }
  }
  
  /// <summary>
  /// Ticks the main FSM first, so a request it starts is already visible to the sub FSM tick in the
  /// same frame. Then it ticks the sub FSM and counts down the API throttle. It always returns END.
  /// </summary>
  public FsmSystem.ACTION execute(FsmSystem fsm)
  {
    _fsm.execute();
    _fsmSub.execute();
    _waitApiTimer -= Time.deltaTime;
    if( 0.0f > _waitApiTimer ) { _waitApiTimer = 0.0f; }
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// Switching to INIT and executing twice lets the pending transition run, including the active
  /// state's exit handler, before the UI and network callbacks are detached.
  /// </summary>
  public void exit(FsmSystem fsm)
  {
    _fsm.setState(STATE.INIT);
    _fsm.execute();
    _fsm.execute(); // clean

    if( null != _ui ) {
      // UIのメッセージ受け取りを解除
      _ui.unregisterInteractionReceiver();
    }

    NetworkManager networkManager = NetworkManager.getInstance();
    if(networkManager != null) {
      networkManager.setOnDisconnectByOS(null);
      networkManager.setRecieveCBs(null);
      networkManager.setSendCBs(null);
    }
  }
  
  // InternetReadyUI.IInteractionMsgReceiver 実装
  public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
  {
    var networkManager = NetworkManager.getInstance();
    switch( msg ) {
    case InternetReadyUI.INTERACTION_MSG.CANCEL_FREE_TOP:       if( _scene != null && _fsm.isState( STATE.TOP )) { _scene.toTop(); } break;
      case InternetReadyUI.INTERACTION_MSG.SELECT_QUICK_MATCH:	      if( _fsm.isState( STATE.TOP ))	{ _fsm.setState( STATE.QUICK_MATCH ); } break;
      // Remembers that this player created the room. The flag is reported only if the flow reaches
      // the battle scene.
      case InternetReadyUI.INTERACTION_MSG.SELECT_CREATE_ROOM:	      if( _fsm.isState( STATE.TOP ))	{ _fsm.setState( STATE.CREATE_ROOM ); _roomCreateFlag = true; } break;
      case InternetReadyUI.INTERACTION_MSG.SELECT_SEARCH_ROOM:	      if( _fsm.isState( STATE.TOP ))	{ _fsm.setState( STATE.SEARCH_ROOM ); } break;
      case InternetReadyUI.INTERACTION_MSG.SELECT_FRIEND_ROOM:	      if( _fsm.isState( STATE.TOP ))	{ _fsm.setState( STATE.SEARCH_FRIEND_ROOM ); } break;
      case InternetReadyUI.INTERACTION_MSG.SELECT_INVITE_FRIENDS:     if( _fsm.isState( STATE.TOP ))	{ _fsm.setState( STATE.INVITE_FRIENDS ); } break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_CHARACTER_SELECT:
	// Once the character-select timer is in its final phase, cancel is ignored and no exit dialog
	// appears.
	if( _timeLimit != null &&  _timeLimit.isTimeUpBefore ) {
	  break;
	}

	if( _ui != null ) {
	  _ui.showExitRoomDialog();
	}
	break;
    case InternetReadyUI.INTERACTION_MSG.DECIDE_EXIT_ROOM:
      if( _ui != null ) {
	_ui.closeExitRoomDialog( true );
      }
      // Confirming the exit dialog disconnects with FOR_BACK_TO_TOP, which returns to TOP after
      // the network falls back to the started state.
      startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP );
      break;
    case InternetReadyUI.INTERACTION_MSG.CANCEL_EXIT_ROOM:
      if( _ui != null ) {
	_ui.closeExitRoomDialog( false );
      }
      break;
    // Closes the message that onDisconnectByOS showed and leaves WAIT_UI for the top menu.
    case InternetReadyUI.INTERACTION_MSG.DECIDE_EXIT_ROOM_MESSAGE:
      if( _ui != null ) {
	_ui.closeExitRoomMessage();
      }
      backToTop();
      break;
    case InternetReadyUI.INTERACTION_MSG.CANCEL_RANDOM_MATCHING:
      // Cancelling random matching is ignored until the network is ready, so a search still in
      // progress cannot be interrupted here.
      if( ! networkManager.isReady ) { return; }
      startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP );
      break;
    default:
      // 通常処理はsubStateで処理する
      int curStateIndex = _fsm.curStateIndex;
      if(ArrayExtension.isValidIndex(_receivers, curStateIndex)) {
	var receiver = _receivers[curStateIndex];
	if(receiver != null) {
	  receiver.onInteractionMsg( msg, param );
	}
      }
      break;
    }
  }

  /// <summary>
  /// Has effect only if called before entry, which is the only place _startType is read.
  /// </summary>
  public void setStartType(START_TYPE type) { _startType = type; }

  private void startReadyForRandom()  { _fsm.setState(STATE.READY_FOR_RANDOM); }
  private void startReadyForSearchOrCreate()  { _fsm.setState(STATE.READY_FOR_SEARCH_OR_CREATE); }
  private void startWaitMembers() { _fsm.setState(STATE.WAIT_MEMBERS); }
  private void startSync()	  { _fsm.setState(STATE.SYNC); }
  private void startReSync()	  { _fsm.setState(STATE.RE_SYNC); }
  /// <summary>
  /// The reason must be stored before the state change, because DisconnectState's entry handler
  /// reads it.
  /// </summary>
  private void startDisconnect( DISCONNECT_REASON reason ) {
    _disconnectReason = reason;
    _fsm.setState( STATE.DISCONNECT );
  }
  /// <summary>
  /// Does not close the room directly. It first waits in WAIT_SUB_STATE_FOR_CLOSE_ROOM until the
  /// sub FSM is idle, since startCloseRoom does nothing while a request is running.
  /// </summary>
  private void startGotoBattle() {
    // subfsmが起動してることがあるので、待つ
    _fsm.setState( STATE.WAIT_SUB_STATE_FOR_CLOSE_ROOM );
  }
  /// <summary>
  /// Tells the network layer to leave the searched state for started, then shows the top menu
  /// through TO_TOP. TO_TOP waits for isStarted.
  /// </summary>
  private void backToTop() {
    var networkManager = NetworkManager.getInstance();
    networkManager.searchedToStarted();
    _fsm.setState(STATE.TO_TOP);
  }

  /// <summary>
  /// Picked by SyncState on each sync start and sent through onSendRandSeed.
  /// </summary>
  private void setSendRandomSeed(int seed)	{ _sendRandSeed = seed; }

  /// <summary>
  /// After a reset every peer reads as state index 0 and unfixed. getPlayersStatus then reports not
  /// ready until fresh data arrives from each peer.
  /// </summary>
  private void resetRecieveData()
  {
    for(int i=0; i<_recieveDatas.Length; i++) {
      _recieveDatas[i].playerInfo = NetworkManager.PlayerInfo.create();
      _recieveDatas[i].stateIndex = 0;
    }
    _recieveRandSeed = 0;
  }

  /// <summary>
  /// Derives three flags from the data received from the current player indices. isAllFix needs at
  /// least two counted players who are all fixed and have reached the local state index.
  /// isGotoBattle is raised by any checked player with isGotoNext. canGotoBattle needs two distinct
  /// teams when team battle is on, and is always true otherwise.
  /// </summary>
  private void getPlayersStatus(out bool isAllFix, out bool isGotoBattle, out bool canGotoBattle)
  {
    isAllFix = false;
    isGotoBattle = false;
    canGotoBattle = false;
    NetworkManager networkManager = NetworkManager.getInstance();

    var indices = networkManager.getPlayerIndices();
    Bit32 teamFlags = new Bit32();
    MoveSceneParam.RuleParam rule = _roomInfo.getRule();
    // First pass: raise one bit per team type in use among valid player indices, so
    // teamFlags.count is the number of distinct teams.
    bool useTeam = rule.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);
    for(int i=0; i<indices.Length; i++) {
      sbyte playerIndex = indices[i];
      if(!ArrayExtension.isValidIndex(_recieveDatas, (int)playerIndex)) { continue; }
      var data = _recieveDatas[playerIndex];
      if(useTeam && data.playerInfo.stdTeamType != TeamInfoTypedef.TEAM_TYPE.INVALID) {
	teamFlags.up((int)data.playerInfo.stdTeamType);
      }
    }
    // Second pass: any player behind the local state index or not fixed resets the count to zero
    // and stops the loop. Example: players {0,1,2}, all fixed and current, gives 3; if player 1 is
    // unfixed the result is 0.
    int allFixCount = 0;
    for(int i=0; i<indices.Length; i++) {
      sbyte playerIndex = indices[i];
      if(!ArrayExtension.isValidIndex(_recieveDatas, (int)playerIndex)) { continue; }
      allFixCount++;
      var data = _recieveDatas[playerIndex];
      NetworkManager.PlayerInfo info = data.playerInfo;
      if(data.stateIndex < _fsm.curStateIndex || !info.isFixed ) {
	allFixCount = 0;
	break;
      }

      if(info.isGotoNext) {
	isGotoBattle = true;
      }
    }

    // Example with team battle: three players all on one team raise a single bit, so canGotoBattle
    // stays false even when everyone is fixed.
    if(useTeam) {
      canGotoBattle = teamFlags.count > 1;
    } else {
      canGotoBattle = true;
    }

    // A single counted player yields 1, so a lone player never counts as all fixed.
    isAllFix = allFixCount > 1;
  }

  private DISCONNECT_REASON getDisconnectReason() { return _disconnectReason; }
  
  /// <summary>
  /// Rebuilds the character-select screen from the network's current indices and counts. It returns
  /// early while the host is editing settings. Nicknames are refreshed even when there is no UI.
  /// </summary>
  private void startOrUpdateCharacterSelect()
  {
    if(_isSettingInRoom) { return; }

    int myIndex = -1;
    int otherIndex = -1;
    int hostIndex = -1;
    int nowMember = 0;
    int maxMember = 0;
    uint roomId = 0;

    var networkManager = NetworkManager.getInstance();
    myIndex = networkManager.getMyIndex();
    otherIndex = networkManager.getSubIndex();
    hostIndex = networkManager.getHostIndex();
    nowMember = networkManager.getPlayerCount();
    maxMember = _roomInfo.playerMax;
    roomId = _roomInfo.roomId;

    for(int i=0; i<_nicknames.Length; i++) {
      _nicknames[i] = networkManager.getPlayerScreenName(i);
    }

    if( _ui == null ) {
      return;
    }

    // All eight slots are refreshed, including empty ones, so names left by players who have gone
    // are overwritten.
    for(int i=0; i<8; i++) {
      setPlayerNameFromNickname(i);
      setPlayerLeagueName(i);
    }

    _tmpIndexes[0] = myIndex;
    _tmpIndexes[1] = otherIndex;
    _ui.setFreeCharacterSelect();
    _ui.showCharacterSelect(_tmpIndexes, maxMember, nowMember);
    _ui.setHostPlayer(hostIndex);
    _ui.setRoomNumber( roomId.ToString() );
    // Room id 0 hides the room-number display.
    if( null != _ui.characterSelectPanel ) {
      _ui.characterSelectPanel.setActiveRoomNumber(roomId != 0);
    }
  }

  private void updateScreenNameToUI()
  {
  }

  /// <summary>
  /// Pushes each remote slot's received character, team and fixed flag to the UI. Local slots keep
  /// the locally held name and league instead of received data. An empty slot, one with an invalid
  /// character id, gets a blank name and league. The room's battle settings are re-shown last.
  /// </summary>
  private void recieveDatasToUI()
  {
    var networkManager = NetworkManager.getInstance();

    for(int i=0; i<_recieveDatas.Length; i++) {
      if(i == networkManager.getMyIndex()
      || i == networkManager.getSubIndex()) {
	// 自分の情報はこっちで持ってるからそっちを表示する
	setPlayerNameFromNickname(i);
	setPlayerLeagueName(i);
	continue;
      }
      NetworkManager.PlayerInfo info = _recieveDatas[i].playerInfo;

      CharacterDataManager.CharacterID	charId		= info.characterId;
      CharacterDataManager.TopKnotID	topKnotId	= info.topKnotId;
      TeamInfoTypedef.TEAM_TYPE	teamType	= info.stdTeamType;

      bool isIn		= charId != CharacterDataManager.CharacterID.INVALID_ID;
      bool isFix		= info.isFixed;
      _ui.setOtherPlayerInfo(i, isIn, charId, topKnotId, teamType, isFix);

      if(isIn) {
	setPlayerNameFromNickname(i);
	setPlayerLeagueName(i);
      } else {
	_ui.setPlayerName( i, string.Empty, LocaleManager.LANGUAGE.EN_US );
	_ui.setLeagueName( i, string.Empty );
      }
    }
    _ui.setBattleSetting(_roomInfo.getRule(), _roomInfo.getNetRoomSetting(), _roomInfo.getMultiMap() );
  }

  /// <summary>
  /// Fills dst from the scene's current rule, map and room setting, plus the local nickname and
  /// language. It assigns neither roomId nor roomType, so a caller that passes ref _roomInfo keeps
  /// both.
  /// </summary>
  private void getRoomInfoFromSetting(ref NetworkManager.RoomGameInfo dst)
  {
    GameSceneManager sceneManager = GameSceneManager.getInstance();
    MapDataManager.MultiMapID multiMapId = sceneManager.param.mapParam.multiMapId;
    MultiMapInfoDataTable.MultiMapInfoData multiMapInfo = MapDataManager.getInstance().getMultiMapInfo(multiMapId);
    LocaleManager.LANGUAGE lang = LocaleManager.toLanguageDef(LocaleManager.getLanguageCode());

    dst.name		= AccountManager.getInstance().getNickname();
    dst.lang		= (byte)lang;
    // Takes the count last recorded by updatePlayerCount, not a live network value.
    dst.playerCount	= _tmpPlayerCount;
    dst.playerMax	= (int)multiMapInfo.maxPlayer;
    dst.stationMax	= 4;
    dst.isOpened	= true;

    var netRoomSetting = sceneManager.param.netBattleRoomSetting;
    dst.setStdFreeRoomSetting(netRoomSetting);
    var rule = sceneManager.param.ruleParam;
    dst.setRule(rule);
    dst.setMultiMap(multiMapId);
  }

  /// <summary>
  /// The inverse of getRoomInfoFromSetting. It adopts roomInfo as _roomInfo and writes its rule,
  /// room setting and map into the scene parameters. maxPlayer comes from the map table, not from
  /// roomInfo.playerMax.
  /// </summary>
  private void setSettingFromRoomInfo(NetworkManager.RoomGameInfo roomInfo)
  {
    _roomInfo = roomInfo;
    MoveSceneParam.RuleParam rule = _roomInfo.getRule();
    var netRoomSetting = _roomInfo.getNetRoomSetting();
    MapDataManager.MultiMapID multiMapId = _roomInfo.getMultiMap();

    GameSceneManager sceneManager = GameSceneManager.getInstance();
    sceneManager.param.ruleParam = rule;
    sceneManager.param.netBattleRoomSetting = netRoomSetting;
    MultiMapInfoDataTable.MultiMapInfoData multiMapInfo = MapDataManager.getInstance().getMultiMapInfo(multiMapId);
    sceneManager.param.mapParam.set(multiMapInfo);
    sceneManager.param.multiplayParam.maxPlayer = multiMapInfo.maxPlayer;

    if( _ui != null ) {
      _ui.setBattleSetting(rule, netRoomSetting, multiMapId );
    }
  }

  private void setPlayerNameFromNickname(int playerIndex)
  {
    // Indices outside the eight nickname slots are ignored.
    if(!ArrayExtension.isValidIndex(_nicknames, playerIndex)) { return; }
    var nickname = _nicknames[playerIndex];
    if(_ui != null) {
      _ui.setPlayerName( playerIndex, nickname.name, nickname.lang );
    }
  }

  /// <summary>
  /// Shows the connect dialog only while the network has not yet returned to the started state.
  /// execToTop closes it.
  /// </summary>
  private void entryToTop(FsmSystem fsm)
  {
    NetworkManager networkManager = NetworkManager.getInstance();
    if(!networkManager.isStarted) {
      if( null != _ui ) {
	_ui.showConnectDialog();
      }
    }

  }

  /// <summary>
  /// Stays here until the network is started and closeConnectDialog returns true. Only then does it
  /// enter TOP.
  /// </summary>
  private FsmSystem.ACTION execToTop(FsmSystem fsm)
  {
    NetworkManager networkManager = NetworkManager.getInstance();
    if(!networkManager.isStarted) {
      return FsmSystem.ACTION.END;
    }
    if(_ui != null && ! _ui.closeConnectDialog()) {
      return FsmSystem.ACTION.END;
    }

    fsm.setState(STATE.TOP);
    return FsmSystem.ACTION.CONTINUE;
  }

  /// <summary>
  /// Re-shows the top menu. The session flag is reset to open and the create-room flag is cleared,
  /// so a later close request is issued and only a new create selection can raise the flag again.
  /// </summary>
  private void entryTop(FsmSystem fsm)
  {
    // restore
    if( _ui != null ) {
      _ui.showFreeButtle();
    }
    _isOpendSession = true;//ルームを開いていることにする。
    _roomCreateFlag = false;
  }

  /// <summary>
  /// A platform invitation takes the player back to the main menu. A pending invitation moves to
  /// JOIN_INVITED_ROOM instead.
  /// </summary>
  private FsmSystem.ACTION execTop(FsmSystem fsm)
  {
    var networkManager = NetworkManager.getInstance();
    if( networkManager.isGPInvitation ) {
      _scene.backToMainMenu();
      return	FsmSystem.ACTION.END;
    }
    if( networkManager.hasPendingInvitation ) {
      fsm.setState( STATE.JOIN_INVITED_ROOM );
    }
    return	FsmSystem.ACTION.END;
  }

  /// <summary>
  /// Picks a league value per slot. The local player shows the saved league score. The second local
  /// controller and everyone in a single-station session get blank. A remote slot shows the
  /// received rating only when a character id has arrived.
  /// </summary>
  private void setPlayerLeagueName( int playerIndex )
  {
    if(_ui == null) { return; }

    int myIndex = -1;
    int otherIndex = -1;
    int stationCount = 1;

    var networkManager = NetworkManager.getInstance();
    myIndex = networkManager.getMyIndex();
    otherIndex = networkManager.getSubIndex();
    stationCount = networkManager.getStationCount();


    if( playerIndex == myIndex ) {
      _ui.setLeagueName( playerIndex, SaveDataManager.getInstance().systemData.leagueScore );
    } else if( playerIndex == otherIndex ) {
      _ui.setLeagueName( playerIndex, string.Empty );
    } else if( stationCount == 1 ) {
      _ui.setLeagueName( playerIndex, string.Empty );
    } else if( ArrayExtension.isValidIndex(_recieveDatas, playerIndex)
	       && _recieveDatas[playerIndex].playerInfo.characterId != CharacterDataManager.CharacterID.INVALID_ID ){
      _ui.setLeagueName( playerIndex, _recieveDatas[playerIndex].playerInfo.ratingValue );
    }
  }

  /// <summary>
  /// Rebuilds the room info from the settings of the battle just finished. It restores the room id
  /// and control enables the network kept for the rematch, and marks the session closed so later
  /// steps reopen it.
  /// </summary>
  private void entryRestoreSettingForRematch(FsmSystem fsm)
  {
    getRoomInfoFromSetting(ref _roomInfo);

    var networkManager = NetworkManager.getInstance();
    _roomInfo.roomId = networkManager.getTmpRoomId();
    for(int i=0; i<_ctrlEnable.Length; i++) {
      _ctrlEnable[i] = networkManager.isTmpCtrlEnable(i);
    }
    _isOpendSession = false; // 直前のルームが自動的に閉じるため再オープンする必要がある。
  }

  /// <summary>
  /// Passes straight to READY_FOR_REMATCH on its first tick, after entry has restored the settings.
  /// </summary>
  private FsmSystem.ACTION execRestoreSettingsForRematch(FsmSystem fsm)
  {
    fsm.setState(STATE.READY_FOR_REMATCH);
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// next() steps to the following entry of the constructor's array, CLOSE_ROOM_FOR_BATTLE, once no
  /// sub request is running.
  /// </summary>
  private FsmSystem.ACTION execWaitSubStateForCloseRoom(FsmSystem fsm) 
  {
    if(isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
    fsm.next();
    return FsmSystem.ACTION.CONTINUE;
  }

  /// <summary>
  /// Freezes the battle line-up. It snapshots station count and player indices for
  /// checkErrorWhenGotoBattle and execWaitStateForBattle, fixes host data with the control flags
  /// and room id, then requests the session close.
  /// </summary>
  private void entryCloseRoomForBattle(FsmSystem fsm) 
  {
    if( _ui != null ) {
      _isSettingInRoom = false;
      startOrUpdateCharacterSelect();
      _ui.setGotoBattle(true);
    }
    var networkManager = NetworkManager.getInstance();

    _tmpStationCount = networkManager.getStationCount();
    var indices = networkManager.getPlayerIndices();
    for(int i=0; i<indices.Length; i++) {
      _tmpPlayers[i] = indices[i];
    }

    networkManager.fixHostData(_ctrlEnable, _roomInfo.roomId);

    startCloseRoom();
  }

  /// <summary>
  /// Waits until the close request finishes before checking sync.
  /// </summary>
  private FsmSystem.ACTION execCloseRoomForBattle(FsmSystem fsm) 
  {
    if(isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
    fsm.setState(STATE.WAIT_SUB_STATE_FOR_BATTLE);
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// Shared by WAIT_SUB_STATE_FOR_BATTLE and WAIT_GET_ROOM_INFO_FOR_BATTLE. next() takes the first
  /// to the room-info fetch and the second to WAIT_STATE_FOR_BATTLE, each time after the sub FSM is
  /// idle.
  /// </summary>
  private FsmSystem.ACTION execWaitSubStateForBattle(FsmSystem fsm) 
  {
    if(checkErrorWhenGotoBattle(fsm)) { return FsmSystem.ACTION.END; }
    if(isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
    fsm.next();
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// For a guest, the fetched info replaces the local settings through execGetRoomInfo, so everyone
  /// starts with the host's rule and map.
  /// </summary>
  private void entryGetRoomInfoForBattle(FsmSystem fsm) 
  {
    startGetRoomInfo();
  }

  /// <summary>
  /// Waits until every snapshotted player has reported at least this state index. Unlike
  /// getPlayersStatus, one such player is enough and the fixed flag is not checked. If a peer is
  /// still behind, the count resets and it waits another frame.
  /// </summary>
  private FsmSystem.ACTION execWaitStateForBattle(FsmSystem fsm) 
  {
    if(checkErrorWhenGotoBattle(fsm)) { return FsmSystem.ACTION.END; }

    //バトル進行していいメンバが一人もいないなら、終了
    int allFixCount = 0;
    for(int i=0; i<_tmpPlayers.Length; i++) {
      sbyte playerIndex = _tmpPlayers[i];
      if(!ArrayExtension.isValidIndex(_recieveDatas, (int)playerIndex)) { continue; }
      allFixCount++;
      var data = _recieveDatas[playerIndex];
      if(data.stateIndex < _fsm.curStateIndex ) {
	allFixCount = 0;
	break;
      }
    }
    if(allFixCount < 1) {
      return FsmSystem.ACTION.END;
    }

    var networkManager = NetworkManager.getInstance();
    if( !networkManager.allowGameUpdate() ) {
      return FsmSystem.ACTION.END;
    }
    fsm.setState(STATE.GOTO_BATTLE);
    return FsmSystem.ACTION.CONTINUE;
  }

  /// <summary>
  /// Starts the final countdown at freeCharaSelectTimeLimitWhenAllFix minus 2, but never below
  /// WAIT_STABILIZE_TIME. A limit of 10 gives 8 seconds; a limit of 4 gives 3. The countdown is not
  /// shown on screen.
  /// </summary>
  private void entryGotoBattle(FsmSystem fsm)
  {
    setTimeLimitDirect(Mathf.Max( DefineManager.getInstance().inetBattleDef.freeCharaSelectTimeLimitWhenAllFix - 2.0f, WAIT_STABILIZE_TIME ), false);

    if(_ui != null) {
      // Slots without a valid character are marked empty on screen, because they get control type
      // NONE in the battle.
      for(int i=0; i<_recieveDatas.Length && i < 8; i++) {
	NetworkManager.PlayerInfo info = _recieveDatas[i].playerInfo;
	BattleDef.CONTROL_TYPE controlType =
	  info.characterId == CharacterDataManager.CharacterID.INVALID_ID ? BattleDef.CONTROL_TYPE.NONE : BattleDef.CONTROL_TYPE.PLAYER;
	if(controlType == BattleDef.CONTROL_TYPE.NONE) {
	  _ui.setPlayerNameNone( i );
	}
      }
      _ui.setActiveGotoBattleText(true);
    }

    // input update用
    { // 大きい方に合わせる
      // Takes the largest recent RTT over all eight players and converts it to the input delay
      // this peer sends. Slower links therefore raise the delay everyone may receive.
      int maxRtt = 0;
      var networkManager = NetworkManager.getInstance();
      for(int i=0; i<8; i++) {
	int rtt = networkManager.getPlayerMaxRtt(i);
	if( rtt <= maxRtt ) { continue; }
	maxRtt = rtt;
      }
      _sendInputDelay = NetworkManager.convStdInetRttToInputDelay(maxRtt);
    }
  }

  /// <summary>
  /// Waits for sync, game updates and the final countdown. It then rebuilds the scene's character
  /// and multiplayer parameters for all eight slots from the received data.
  /// </summary>
  private FsmSystem.ACTION execGotoBattle(FsmSystem fsm)
  {
    if(checkErrorWhenGotoBattle(fsm)) { return FsmSystem.ACTION.END; }

    var networkManager = NetworkManager.getInstance();
    if( !networkManager.allowGameUpdate() ) {
      return FsmSystem.ACTION.END;
    }

    _timeLimit.update();
    if( ! isTimeUp() ) {
      return FsmSystem.ACTION.END;
    }

    // データ更新
    GameSceneManager sceneManager = GameSceneManager.getInstance();
    CharacterDataManager charaDataManager = CharacterDataManager.getInstance();
    {
      sceneManager.param.resetCharacterParams();
      sceneManager.param.multiplayParam.reset();
      sceneManager.param.resetItems();

      // Only slots with a valid character count as players. The others stay in the arrays as
      // control type NONE, and no NPCs are added.
      int playerCount = 0;
      for(int i=0; i<_recieveDatas.Length && i < 8; i++) {
	NetworkManager.PlayerInfo info = _recieveDatas[i].playerInfo;
	CharacterInfoDataTable.CharacterInfoData charaInfo = charaDataManager.getCharacterInfo(info.characterId);
	int	charaStatus = 0;
	if( null != charaInfo ) { charaStatus = charaInfo.normalStatusId; }

	var controlType = info.characterId == CharacterDataManager.CharacterID.INVALID_ID ? BattleDef.CONTROL_TYPE.NONE : BattleDef.CONTROL_TYPE.PLAYER;
	sceneManager.param.characterParams[i] = new MoveSceneParam.CharacterParam() {
	  controlType = controlType,
	  characterId	= info.characterId,
	  topKnotId	= info.topKnotId,
	  statusId	= charaStatus,
	};
	sceneManager.param.multiplayParam.playerParams[i] = new MoveSceneParam.MultiplayParam.PlayerParam() {
	  playerName	= _nicknames[i].name,
	  playerNameLang= _nicknames[i].lang,
	  winCount	= 0,
	  team		= (int)info.stdTeamType,
	};
	if(controlType != BattleDef.CONTROL_TYPE.PLAYER) { continue; }
	playerCount++;
      }
      sceneManager.param.playerCount = playerCount;
      sceneManager.param.npcCount = 0;

      // Re-applies the agreed room settings. It seeds the RNG and sets the input delay from
      // received values, not from the values this peer sent.
      setSettingFromRoomInfo(_roomInfo);
      RandomManager.getInstance().init(_recieveRandSeed);
      sceneManager.param.netBattleParam.inputDelay = _recieveInputDelay;
    }

    fsm.setState(STATE.END_SYNC_GOTO_BATTLE);
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// A second wait before leaving the scene: freeCharaSelectTimeLimitWhenAllFix minus 3, with a
  /// floor of 2 seconds. A limit of 10 gives 7.
  /// </summary>
  private void entryEndSyncGotoBattle(FsmSystem fsm)
  {
    _tmpTimer = Mathf.Max( DefineManager.getInstance().inetBattleDef.freeCharaSelectTimeLimitWhenAllFix - 3.0f, 2.0f );
  }

  /// <summary>
  /// When the wait ends it detaches the callbacks and ends sync before loading the battle scene.
  /// The trophy flag is raised only for the player who created the room, and only once.
  /// </summary>
  private FsmSystem.ACTION execEndSyncGotoBattle(FsmSystem fsm)
  {
    _tmpTimer -= TimeAdapter.getInstance().deltaTime;
    if( _tmpTimer > 0.0f ) { return FsmSystem.ACTION.END; }

    var networkManager = NetworkManager.getInstance();
    networkManager.setSendCBs(null);
    networkManager.setRecieveCBs(null);
    networkManager.endSync();

    {
      // 終了処理
      if( null != _scene ) {
	_scene.moveScene("InetFreeBattle");
	
	if( _roomCreateFlag ){
	  _roomCreateFlag = false;
	  //ここで部屋を作ったフラグを立てる
	  TrophyManager.getInstance().SetCreateRoomFlag();
	}
      }
      fsm.setState(STATE.END);
    }
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// Hides the go-to-battle text however GOTO_BATTLE is left, including the error path back to
  /// reopening the room.
  /// </summary>
  private void exitGotoBattle(FsmSystem fsm)
  {
    if(_ui != null) {
      _ui.setActiveGotoBattleText(false);
    }
  }

  /// <summary>
  /// Returns false while sync holds and the station count matches the snapshot. Otherwise it
  /// redirects to reopen the room for members and returns true so the caller stops this frame.
  /// </summary>
  private bool checkErrorWhenGotoBattle(FsmSystem fsm)
  {
    var networkManager = NetworkManager.getInstance();
    if(networkManager.isSync && _tmpStationCount == networkManager.getStationCount()) { return false; }

    fsm.setState(STATE.PRE_OPEN_ROOM_FOR_WAIT_MEMBERS);
    return true;
  }

  /// <summary>
  /// The counter makes execPreOpenRoomForWaitMembers pass one frame in which the sub FSM is idle
  /// and the network is ready before it opens the room.
  /// </summary>
  private void entryPreOpenRoomForWaitMembers(FsmSystem fsm)
  {
    // ゲームの準備中はメンバーが入れないように部屋を閉じているので、開き直す
    _tmpCounter = 1;
  }

  /// <summary>
  /// With _tmpCounter at 1, the first qualifying frame brings it to 0 and moves on.
  /// </summary>
  private FsmSystem.ACTION execPreOpenRoomForWaitMembers(FsmSystem fsm)
  {
    if(isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
    var networkManager = NetworkManager.getInstance();
    if(!networkManager.isReady) { return FsmSystem.ACTION.END; }
    _tmpCounter--;
    if(_tmpCounter > 0) { return FsmSystem.ACTION.END; }
    fsm.setState(STATE.OPEN_ROOM_FOR_WAIT_MEMBERS);
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// Only sends an open request if the session is marked closed and the sub FSM is idle.
  /// </summary>
  private void entryOpenRoomForWaitMembers(FsmSystem fsm)
  {
    startOpenRoom();
  }

  /// <summary>
  /// Once the open finishes, clears the go-to-battle UI flag and restarts synchronization through
  /// RE_SYNC.
  /// </summary>
  private FsmSystem.ACTION execOpenRoomForWaitMembers(FsmSystem fsm)
  {
    if(isExecuteSubFsm()) { return FsmSystem.ACTION.END; }

    if( _ui != null ) { _ui.setGotoBattle(false); }

    startReSync();
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// Sub state: asks the network for room info and polls until the request ends. There is no
  /// timeout here; execute's _waitApiTimer throttles only how often requests start.
  /// </summary>
  private void entryGetRoomInfo(FsmSystem fsm)
  {
    var networkManager = NetworkManager.getInstance();
    networkManager.requestRoomInfo();
  }

  private FsmSystem.ACTION execGetRoomInfo(FsmSystem fsm)
  {
    var networkManager = NetworkManager.getInstance();
    if(!networkManager.isEndRequestRoomInfo()) { return FsmSystem.ACTION.END; }

    // The host keeps its own settings. Only guests adopt the fetched room info.
    if(!networkManager.isHost) {
      setSettingFromNetworkRoomInfo();
    }
    // Sets the sub FSM's own state; the "init" string is the same as SUB_STATE.INIT, so this marks
    // the sub FSM idle.
    fsm.setState(STATE.INIT);
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// Sub state: publishes the current scene settings and player count as room info. Passing ref
  /// _roomInfo keeps the existing room id and type.
  /// </summary>
  private void entrySetRoomInfo(FsmSystem fsm)
  {
    getRoomInfoFromSetting(ref _roomInfo);
    var networkManager = NetworkManager.getInstance();
    networkManager.updateRoomInfo(_roomInfo);
  }

  private FsmSystem.ACTION execSetRoomInfo(FsmSystem fsm)
  {
    var networkManager = NetworkManager.getInstance();
    if(!networkManager.isEndUpdateRoomInfo()) { return FsmSystem.ACTION.END; }
    fsm.setState(STATE.INIT);
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// Sub state: opens the session and polls until it succeeds. On success the flag lets a later
  /// close go through and host data is unfixed again.
  /// </summary>
  private void entryOpenRoom(FsmSystem fsm)
  {
    var networkManager = NetworkManager.getInstance();
    networkManager.startOpenSession();
  }

  private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
  {
    var networkManager = NetworkManager.getInstance();
    if(!networkManager.isOpenSessionSucceed()) { return FsmSystem.ACTION.END; }
    networkManager.setFixHostDataDisable();
    _isOpendSession = true;
    fsm.setState(STATE.INIT);
    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// Sub state: closes the session so nobody can join while the battle starts. On success, later
  /// open requests are allowed again.
  /// </summary>
  private void entryCloseRoom(FsmSystem fsm)
  {
    var networkManager = NetworkManager.getInstance();
    networkManager.startCloseSession();
  }

  private FsmSystem.ACTION execCloseRoom(FsmSystem fsm)
  {
    var networkManager = NetworkManager.getInstance();
    if(!networkManager.isCloseSessionSucceed()) { return FsmSystem.ACTION.END; }
    _isOpendSession = false;
    fsm.setState(STATE.INIT);
    return FsmSystem.ACTION.END;
  }

  // Network関連のコールバック
  // Send
  private bool onSendSceneState( int playerIndex, ref byte sceneStateIndex)
  {
    sceneStateIndex = (byte)_fsm.curStateIndex;
    return true;
  }

  /// <summary>
  /// Returns false, so nothing is supplied, until the character panel and both selection lists
  /// exist.
  /// </summary>
  private bool onSendPlayerInfo( int subIndex, ref NetworkManager.PlayerInfo playerInfo )
  {
    if(null == _ui || null == _ui.characterSelectPanel) { return false; }
    InternetCharacterInfo info = _ui.characterSelectPanel.getCharacterInfo(subIndex);
    if(null == info ||  null == info.characterList || null == info.topKnotList ) { return false; }
    var charData = info.characterList.getSelectedCharaInfo();
    var topKnotData = info.topKnotList.getSelectedTopKnotInfo();
    int teamId = info.getSelectedTeamId();

    if(charData == null || topKnotData == null) { return false; }
    uint lessScore = 0;
    var systemData = SaveDataManager.getInstance().systemData;
    if(systemData != null) { lessScore = systemData.leagueScore; }
    // Sub-index 1 is the second local controller and sends the largest possible rating instead of
    // the saved league score.
    if( 1 == subIndex ) {
      lessScore = uint.MaxValue;
    }
    playerInfo.characterId.contentType=charData.contentType;
    playerInfo.characterId.characterId=charData.charId;
    playerInfo.topKnotId.contentType=topKnotData.contentType;
    playerInfo.topKnotId.topKnotId=topKnotData.topKnotId;
    playerInfo.stdTeamType	= (TeamInfoTypedef.TEAM_TYPE)teamId;
    playerInfo.ratingValue	= lessScore;
    // Reports not fixed while the panel is in settings mode or a room-info update is running.
    // Peers therefore cannot see all fixed during those windows.
    playerInfo.isFixed		= info.isFix && !_ui.characterSelectPanel.isSetting && !_fsmSub.isState(SUB_STATE.SET_ROOM_INFO);
    playerInfo.isGotoNext	= _ui.characterSelectPanel.isGoToBattle;

    return true;
  }

  /// <summary>
  /// Decides each frame whether a local sub-index may control. A connected, enabled controller
  /// loses control when the room is full and the network reports it not enabled. A connected,
  /// disabled one gains control on any UI input while the panel exists. A disconnected controller
  /// loses control.
  /// </summary>
  private bool onSendCtrlEnable( int subIndex, ref bool isEnable )
  {
    if(subIndex == 0) { isEnable = true; return true; }
    if(!ArrayExtension.isValidIndex(_ctrlEnable, subIndex)) { return false; }
    var networkManager = NetworkManager.getInstance();

    bool backup = _ctrlEnable[subIndex];
    InputAdapter input = InputAdapter.getInstance();
    if (input.isConnected(subIndex)) {
      //ボタンを押したプレイヤーのコントロールを有効にする。
      if (backup)  {
	if (networkManager.getPlayerCount() >= _roomInfo.playerMax && !networkManager.isMyCtrlEnable(subIndex)) {
	  _ctrlEnable[subIndex] = false;
	} 
      } else {
	if (input.getEvent (subIndex,InputAdapter.EVENT.UI_ANY) && _ui != null) {
	  InternetCharacterSelectPanel S = _ui.characterSelectPanel;
	  if (S != null) {
	    _ctrlEnable[subIndex] = true;
	  }
	}
      }
    } else {
      //切断時に制御を解除する。
      if (backup) {
	_ctrlEnable[subIndex] = false;
      }
    }

    isEnable = _ctrlEnable[subIndex];
    return true;
  }

  private bool onSendRandSeed( ref int seed )
  {
    seed = _sendRandSeed;
    return true;
  }

  private bool onSendInputDelay( ref byte inputDelay )
  {
    inputDelay = _sendInputDelay;
    return true;
  }

  // Recieve
  private void onRecieveSceneState( int playerIndex,  byte sceneStateIndex )
  {
    if(_recieveDatas == null || !ArrayExtension.isValidIndex(_recieveDatas, playerIndex)) { return; }
    _recieveDatas[playerIndex].stateIndex = sceneStateIndex;
  }

  private void onRecievePlayerInfo( int playerIndex, NetworkManager.PlayerInfo playerInfo )
  {
    if(_recieveDatas == null || !ArrayExtension.isValidIndex(_recieveDatas, playerIndex)) { return; }
    _recieveDatas[playerIndex].playerInfo = playerInfo;
  }

  private void onRecieveRandSeed( int seed )
  {
    _recieveRandSeed = seed;
  }

  private void onRecieveInputDelay( byte inputDelay )
  {
    _recieveInputDelay = inputDelay;
  }

  /// <summary>
  /// Shows the exit message and parks the main FSM in WAIT_UI until the player confirms. The sub
  /// FSM is forced to INIT and ticked once, so any running room request is closed.
  /// </summary>
  private void onDisconnectByOS()
  {
    if(_ui != null) {
      _ui.showExitRoomMessage();
    }
    _fsm.setState(STATE.WAIT_UI);
    _fsmSub.setState(SUB_STATE.INIT);
    _fsmSub.execute(); // Close
  }

  /// <summary>
  /// Host: toggles the battle-setting panel, or opens rule setting after copying the room's rule,
  /// player max and map into the scene parameters. Guest: toggles the panel and asks for fresh room
  /// info, subject to the throttle. Nothing happens while any dialog is open.
  /// </summary>
  private void onUtility01()
  {
    if(_ui == null || _ui.isOpenAnyDialog) { return; }
    var networkManager = NetworkManager.getInstance();
    if(networkManager.isHost) {
      if( _ui.isShowBattleSettingPanel() ) {
	_ui.setBattleSettingPanelDisplay(false);
      } else {
	_isSettingInRoom = true;
	if( _ui.characterSelectPanel != null ) { _ui.characterSelectPanel.isSetting = true; }
	UIUtility.playUISE( "SE_sys_cmn_00" );
	// UI
	GameSceneManager sceneManager = GameSceneManager.getInstance();
	sceneManager.param.ruleParam = _roomInfo.getRule();
	sceneManager.param.multiplayParam.maxPlayer = _roomInfo.playerMax;
	sceneManager.param.mapParam.multiMapId = _roomInfo.getMultiMap();
	_ui.showRuleSetting(_isSettingInRoom);
      }
    } else {
      _ui.switchBattleSettingPanelDisplay();
      startGetRoomInfoLimited();
    }
  }

  /// <summary>
  /// Opens the utility menu with explicit pad navigation. The rule button points down to the
  /// gamertag button only when other users' statuses exist; otherwise the gamertag button is masked
  /// and left out of navigation.
  /// </summary>
  public void onUtility01XBoxOne()
  {
    if(_ui == null || _ui.isOpenAnyDialog) { return; }
    var networkManager = NetworkManager.getInstance();
    if( !networkManager.isHost ) {
      _ui.setBattleSettingPanelDisplay(false);
    }

    // The buttons are found by absolute scene path, so renaming or moving these objects quietly
    // skips the navigation setup.
    var ruleButtonObjRoot = GameObject.Find("/InternetReady/UIRoot/Dialogs/UtilityMenuDialogCanvas/Panel/Panel/UtilityRuleButton");
    if (ruleButtonObjRoot != null) {
      var ruleButton = ruleButtonObjRoot.GetComponent<UnityEngine.UI.Button>();
      if (ruleButton != null) {
	var confirmButtonObjRoot = GameObject.Find("/InternetReady/UIRoot/Dialogs/UtilityMenuDialogCanvas/Panel/Panel/ConfirmGamertagButton");
	if (confirmButtonObjRoot != null) {
	  var buttonEx = new UnityEngine.UI.Navigation();
	  buttonEx.mode = UnityEngine.UI.Navigation.Mode.Explicit;

	  GameObject unselectMaskObj = GameObject.Find("/InternetReady/UIRoot/Dialogs/UtilityMenuDialogCanvas/Panel/Panel/ConfirmGamertagButton/UnselectedMask");
	  if (ConfirmGamertagDiralog.GetOtherUserStatus(0).Length == 0) {
	    if (unselectMaskObj != null)
	      unselectMaskObj.SetActive(true);
	  } else {
	    buttonEx.selectOnDown = confirmButtonObjRoot.GetComponent<UnityEngine.UI.Button>();
	    if (unselectMaskObj != null)
	      unselectMaskObj.SetActive(false);
	  }

	  ruleButton.navigation = buttonEx;
	}
      }
    }


    _ui.showUtilityMenuDialog();
    _ui.characterSelectPanel.changeToDialogState();
  }

  public void onSelectConfirmGamertag()
  {
    if(_ui == null || _ui.isOpenAnyDialog) { return; }
    _ui.showConfirmGamertagDialog();
  }

  /// <summary>
  /// Decided rules lead on to stage selection. Cancelling stage selection returns to rule setting
  /// with the same in-room flag.
  /// </summary>
  private void onDecideRuleSettings()
  {
    if(_ui == null) { return; }
    _ui.showStageSelect();
  }

  /// <summary>
  /// Leaving rule setting clears the in-room flag first, otherwise startOrUpdateCharacterSelect
  /// would return early.
  /// </summary>
  private void onCancelRuleSettings()
  {
    _isSettingInRoom = false;
    startOrUpdateCharacterSelect();
  }

  /// <summary>
  /// Commits the selected stage to the UI's stage info. The calling state then starts the room-info
  /// update that publishes it.
  /// </summary>
  private void onDecideStageSelect()
  {
    if(_ui != null) {
      _ui.setStageInfos();
    }
  }

  private void onCancelStageSelect()
  {
    if(_ui == null) { return; }
    _ui.showRuleSetting(_isSettingInRoom);
  }

  /// <summary>
  /// Called by lobby states when their settings dialogs close, allowing the character-select screen
  /// to be rebuilt again.
  /// </summary>
  public void onEndSettingInRoom()
  {
    _isSettingInRoom = false;
  }

  private bool isExecuteSubFsm() { return !_fsmSub.isState(SUB_STATE.INIT); }
  
  /// <summary>
  /// The start helpers ignore requests while another sub request runs. Get and set also arm the API
  /// throttle, and each helper ticks the sub FSM at once so the request's entry runs this frame.
  /// </summary>
  private void startGetRoomInfo()
  {
    if(isExecuteSubFsm()) { return; }
    _waitApiTimer = GET_SET_ROOM_INFO_API_LIMIT;
    _fsmSub.setState( SUB_STATE.GET_ROOM_INFO );
    _fsmSub.execute();
  }

  private void startSetRoomInfo()
  {
    if(isExecuteSubFsm()) { return; }

    _waitApiTimer = GET_SET_ROOM_INFO_API_LIMIT;
    _fsmSub.setState( SUB_STATE.SET_ROOM_INFO );
    _fsmSub.execute();
  }

  /// <summary>
  /// Does nothing if the session is already open, so callers can issue it unconditionally and then
  /// wait on isExecuteSubFsm.
  /// </summary>
  private void startOpenRoom()
  {
    if( _isOpendSession || isExecuteSubFsm()) {
      return;
    }

    _fsmSub.setState(SUB_STATE.OPEN_ROOM);
    _fsmSub.execute();
  }

  private void startCloseRoom()
  {
    if( !_isOpendSession || isExecuteSubFsm()) {
      return;
    }

    _fsmSub.setState(SUB_STATE.CLOSE_ROOM);
    _fsmSub.execute();
  }

  /// <summary>
  /// Only a synced guest may fetch, and not while a request runs or within
  /// GET_SET_ROOM_INFO_API_LIMIT seconds of the last one.
  /// </summary>
  private void startGetRoomInfoLimited()
  {
    NetworkManager networkManager = NetworkManager.getInstance();
    if( !networkManager.isSync || networkManager.isHost || isExecuteSubFsm() || 0 < _waitApiTimer ) {
      return;
    }
    startGetRoomInfo();
  }

  /// <summary>
  /// Publishes a new player count only when it changed and the throttle allows. Example: count 2
  /// becomes 3 while the timer reads 4 seconds; nothing is stored, so the call repeats each frame
  /// until the timer reaches zero and then pushes 3.
  /// </summary>
  private void updatePlayerCount(int playerCount)
  {
    if( _tmpPlayerCount == playerCount || isExecuteSubFsm() || 0 < _waitApiTimer ) { return; }
    _tmpPlayerCount = playerCount;
    startSetRoomInfo();
  }

  private void setSettingFromNetworkRoomInfo()
  {
    // Reads the room info the network holds for the joined room and adopts it as the local
    // settings.
    NetworkManager networkManager = NetworkManager.getInstance();
    NetworkManager.RoomGameInfo info = new NetworkManager.RoomGameInfo();
    networkManager.getRoomInfo(ref info);
    setSettingFromRoomInfo(info);
  }

  /// <summary>
  /// Public rooms run the visible countdown and the search-extend prompt; other room types skip
  /// them.
  /// </summary>
  private bool isRoomTypePublic()
  {
    return _roomInfo.roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.STD_PUBLIC;
  }

  // タイムリミット処理
  private void initTimeLimit( bool isDispTimer )
  {
    InetBattleDefData def = DefineManager.getInstance().inetBattleDef;
    var networkManager = NetworkManager.getInstance();
    int stationCount = networkManager.getStationCount();

    _timeLimit.init( def.freeCharaSelectTimeLimit, 4, stationCount, def.freeCharaSelectTimeLimitMin );

    if( _ui != null ) {
      _ui.setActiveCountDownTimer( isDispTimer );
      _ui.setCountDownTimer( (float)_timeLimit.remainingSecond );
    }
  }
  /// <summary>
  /// Used for the fixed go-to-battle countdown, which bypasses the station-based calculation.
  /// </summary>
  private void setTimeLimitDirect( float timeLimit, bool isDispTimer ) {
    _timeLimit.setTimeDirect( timeLimit );

    if( _ui != null ) {
      _ui.setActiveCountDownTimer( isDispTimer );
      _ui.setCountDownTimer( (float)_timeLimit.remainingSecond );
    }
  }
  private void resetTimeLimit() {
    initTimeLimit( false );
  }
  private void updateTimeLimit()
  {
    _timeLimit.update() ;
    if( _ui != null ) {
      _ui.setCountDownTimer( (float)_timeLimit.remainingSecond ) ;
    }
  }
  private bool isTimeUp() {
    return _timeLimit.isTimeUp;
  }

  /// <summary>
  /// Match settings for quick match and room creation. The match type comes from the scene and is
  /// GOOD when there is no scene. The country code comes from the device location, and the rating
  /// is random within the bounds above.
  /// </summary>
  private NetworkManager.RandomMatchSettings getRandomMatchSettings()
  {
    NetworkManager.RandomMatchSettings.TYPE	type = NetworkManager.RandomMatchSettings.TYPE.GOOD;
    if( null != _scene ) {
      type = _scene.getRandomMatchingType();
    }
    string	locationName = LocaleManager.getLocationName();
    string	countryCode = LocaleManager.getInstance().exchangeLocationNameToCountryCode( locationName );
    
    return new NetworkManager.RandomMatchSettings {
      type	= type,
      countryCode = countryCode,
      ratingValue = (uint)UnityEngine.Random.Range( MATCH_RATING_RANDOM_MIN, MATCH_RATING_RANDOM_MAX ),
    };
  }

  /// <summary>
  /// Same as getRandomMatchSettings but always uses the room-number search type.
  /// </summary>
  private NetworkManager.RandomMatchSettings getRoomNumberSearchSettings()
  {
    string locationName = LocaleManager.getLocationName();
    string countryCode  = LocaleManager.getInstance().exchangeLocationNameToCountryCode(locationName);

    return new NetworkManager.RandomMatchSettings {
      type        = NetworkManager.RandomMatchSettings.TYPE.ROOM_NUMBER,
      countryCode = countryCode,
      ratingValue = (uint)UnityEngine.Random.Range( MATCH_RATING_RANDOM_MIN, MATCH_RATING_RANDOM_MAX ),
    };
  }

  /// <summary>
  /// Each value maps to a branch of DisconnectState through DISCONNECT_STATE_TBL.
  /// </summary>
  public enum DISCONNECT_REASON {
    FOR_BACK_TO_TOP,
    BY_ROOM_FULL,
    BY_CONNECT_FAILED,
  }

  // ネットワーク送受信用
  private struct RecieveData
  {
    public NetworkManager.PlayerInfo	playerInfo;
    public int				stateIndex;
  }

  /// <summary>
  /// browsIndex is the network's index for a found session and is passed back to getFindRoomInfo
  /// and joinSession.
  /// </summary>
  private struct SearchedRoomInfo
  {
    public NetworkManager.RoomGameInfo	roomInfo;
    public uint				browsIndex;
  }

  public enum START_TYPE {
    TOP,
    REMATCH,
  }

  /// <summary>
  /// Base for the nested main-FSM states. It holds the UI and the owning InetFreeReadyState, whose
  /// private members the nested classes can reach.
  /// </summary>
  private abstract class AbstractState : IFsmState
  {
    private InternetReadyUI	_ui = null;
    private InetFreeReadyState	_parent = null;
    private string		_name = string.Empty;
    public abstract void entry(FsmSystem fsm);
    public abstract FsmSystem.ACTION execute(FsmSystem fsm);
    public abstract void exit(FsmSystem fsm);

    public AbstractState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
    {
      _name = stateName;
      _ui = internetReadyUI;
      _parent = parentState;
    }
    public string				name	{ get { return _name; } }
    protected InternetReadyUI			ui	{ get { return _ui; } }
    protected InetFreeReadyState		parent	{ get { return _parent; } }
  }

  /// <summary>
  /// Does all its work in entry: it builds a default room from the quick-match default map and
  /// rule, starts quick matching, and hands over to READY_FOR_RANDOM in the same call.
  /// </summary>
  private class QuickMatchState : AbstractState
  {
    public QuickMatchState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
    }
    public override void entry(FsmSystem fsm)
    {
      if(parent == null || ui == null) { return; }

      MapDataManager.MultiMapID multiMapId = BattleDef.INET_FREE_MULTI_BATTLE_QUICK_MATCH_DEFAULT_MAP;
      MultiMapInfoDataTable.MultiMapInfoData mmInfo	= MapDataManager.getInstance().getMultiMapInfo(multiMapId);
      LocaleManager.LANGUAGE	lang		= LocaleManager.toLanguageDef(LocaleManager.getLanguageCode());

      var roomInfo = new NetworkManager.RoomGameInfo(){
	name		= AccountManager.getInstance().getNickname(),
	lang		= (byte)lang,
	playerCount	= 1,
	playerMax	= (int)mmInfo.maxPlayer,
	stationMax	= 4,
	isOpened	= true,
      };
      roomInfo.setMultiMap(multiMapId);

      MoveSceneParam.RuleParam rule = BattleDef.STD_INET_FREE_DEFAULT_RULE;
      roomInfo.setRule(rule);

      parent.setSettingFromRoomInfo(roomInfo);

      var netRoomSetting = BattleDef.INET_FREE_DEFAULT_ROOM;
      ui.setBattleSetting(rule, netRoomSetting, multiMapId);

      var matchSettings = parent.getRandomMatchSettings();

      var networkManager = NetworkManager.getInstance();
      networkManager.startStdQuickMatch(ref roomInfo, matchSettings);
      parent.startReadyForRandom();
      ui.showRandomMatchRoomSearch();
    }
    public override FsmSystem.ACTION execute(FsmSystem fsm) { return FsmSystem.ACTION.END; }
    public override void exit(FsmSystem fsm) { }
  }

  /// <summary>
  /// Shows rule setting for a new room and marks the room as not an invitation room. An incoming
  /// invitation returns to the top.
  /// </summary>
  private class CreateRoomState : AbstractState,InternetReadyUI.IInteractionMsgReceiver
  {
    public CreateRoomState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
    }
    public override void entry(FsmSystem fsm)
    {
      parent._scene.setInvitationRoom( false );
      if( ui != null ) { ui.showRuleSetting(false); }
    }
    public override FsmSystem.ACTION execute(FsmSystem fsm)
    {
    if(parent.isInvited) {
    parent.backToTop();
    }
    return FsmSystem.ACTION.END;
    }
    public override void exit(FsmSystem fsm) { }

    public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
    {
      switch( msg ) {
      case InternetReadyUI.INTERACTION_MSG.DECIDE_RULE_SETTING:
	if( null != ui ) { ui.showStageSelect(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_RULE_SETTING:
	if(parent != null) {
	  parent.backToTop();
	}
	break;
      case InternetReadyUI.INTERACTION_MSG.DECIDE_STAGE_SELECT:
	onDecideStageSelect();
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_STAGE_SELECT:
	if(null != ui) { ui.showRuleSetting(false); }
	break;
      }
    }

    /// <summary>
    /// Builds the room from the chosen scene settings, asks the network to create it, adopts the
    /// result, and hands over to READY_FOR_SEARCH_OR_CREATE to wait for the room to become ready.
    /// </summary>
    private void onDecideStageSelect()
    {
      if(ui == null || parent == null) { return; }
      ui.setStageInfos();

      NetworkManager.RoomGameInfo dst = new NetworkManager.RoomGameInfo();
      parent.getRoomInfoFromSetting(ref dst);

      var matchSettings = parent.getRandomMatchSettings();

      var networkManager = NetworkManager.getInstance();
      networkManager.createStdInetRoom(ref dst, matchSettings );
      parent.setSettingFromRoomInfo(dst);
      ui.setBattleSetting( dst.getRule(), dst.getNetRoomSetting(), dst.getMultiMap() );
      parent.startReadyForSearchOrCreate();
    }
  }

  /// <summary>
  /// Shared retry logic for room searches. After a wait, it either reports not found or starts
  /// another search. SEARCH_RETRY_COUNT of 0 means the first expiry with isSearched() true shows
  /// the notice.
  /// </summary>
  private abstract class AbstractSearchRoomState : AbstractState
  {
    private const int SEARCH_RETRY_COUNT = 0;
    protected const float RESEARCH_WAIT_TIME = 6.0f;
    private int _researchCount = SEARCH_RETRY_COUNT;
    private float _researchTimer = 0.0f;

    protected abstract string searchStartState { get; }
    protected abstract string endState { get; }
    protected abstract int notFoundMessage { get; }
    protected abstract float researchWaitTime { get; }

    protected abstract bool isSearched();

    public AbstractSearchRoomState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
    }

    public override void entry(FsmSystem fsm)
    {
      _researchCount = SEARCH_RETRY_COUNT;
      _researchTimer = 0.0f;
    }

    protected virtual FsmSystem.ACTION execIdle(FsmSystem fsm)
    {
      if( parent.isInvited ) {
        backToTop( fsm );
      }
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Subclasses choose the wait: the room-number search waits out what remains of its search
    /// timer, the friend search a fixed RESEARCH_WAIT_TIME.
    /// </summary>
    protected void entryWaitForResearch(FsmSystem fsm)
    {
      _researchTimer = researchWaitTime;
    }

    protected FsmSystem.ACTION execWaitForResearch(FsmSystem fsm)
    {
      _researchTimer -= Time.deltaTime;
      if(_researchTimer > 0.0f) { return FsmSystem.ACTION.END; }

      // The counter is decremented on every retry, so it stays at or below zero after the first.
      // Until isSearched() holds, the search keeps restarting.
      if(_researchCount <= 0 && isSearched()) {
	if(ui != null) {
	  ui.closeSearchingDialog();
	  ui.showNoRoomNotification( notFoundMessage );
	}
	// Uses the literal name of the WAIT_UI state both subclasses define, so renaming their
	// constant breaks this transition.
	fsm.setState("waitUI");
	return FsmSystem.ACTION.CONTINUE;
      }

      _researchCount--;
      fsm.setState( searchStartState );
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Shows only the first validCount entries of infos in the result list. The last two arguments
    /// are the same constants for every entry.
    /// </summary>
    protected void showSearchRoomResultUI(SearchedRoomInfo[] infos, int validCount)
    {
      if( ui == null ) { return; }
      ui.setSearchRoomCount( validCount );
      for( int i  = 0 ; i < validCount; i++ ) {
	var roomInfo = infos[i].roomInfo;
	ui.setSearchRoomInfo( i , roomInfo.name, (LocaleManager.LANGUAGE)roomInfo.lang, roomInfo.playerMax, roomInfo.playerCount, 
			      0, -1 );
      }
      ui.showSearchRoomResult();
    }

    /// <summary>
    /// Adopts the found room's settings before joining it, then leaves the search FSM at END while
    /// the parent moves to READY_FOR_SEARCH_OR_CREATE.
    /// </summary>
    protected void onFindRoom(FsmSystem fsm, uint browsIndex)
    {
      if(parent == null || fsm == null) { return; }
      NetworkManager.RoomGameInfo dst = new NetworkManager.RoomGameInfo();
      var networkManager = NetworkManager.getInstance();
      networkManager.getFindRoomInfo(browsIndex, ref dst);
      parent.setSettingFromRoomInfo(dst);
      networkManager.joinSession(browsIndex, dst.playerMax);
      parent.startReadyForSearchOrCreate();
      fsm.setState(endState);
    }

    protected void backToTop(FsmSystem fsm)
    {
      if( parent != null ) {
	parent.backToTop();
      }
      if( fsm != null ) {
	fsm.setState(endState);
      }
    }
  }

  /// <summary>
  /// Searches for a room by its number, entered on a software keyboard. The search runs as a match
  /// by room id: two or more stations mean the room was joined; otherwise it disconnects and waits
  /// before reporting not found.
  /// </summary>
  private class SearchRoomState : AbstractSearchRoomState,InternetReadyUI.IInteractionMsgReceiver
  {
    private struct STATE {
      public const string INIT = "init";
      public const string WAIT_UI = "waitUI";
      public const string SEARCH_ROOM_BY_NAME = "searchRoomByName";
      public const string WAIT_FOR_RESEARCH = "waitForResearch";
      public const string DISCONNECT_FOR_RESEARCH = "disconnectForResearch";
      public const string END = "end";
    }
    private const int ROOM_INFO_BUFFER_SIZE = 10;

    /// <summary>
    /// Maximum digits accepted by the room-number keyboard.
    /// </summary>
    private const uint ROOM_NUMBER_MAX_DIGIT = 6;

    private const int WAIT_CHANGE_NET_STATE = 1;
    private float _searchTimer = 0.0f;
    private float _waitTimer = 0.0f;
    private int _waitCounter = 0;

    private FsmSystem _fsm = new FsmSystem();
    private SearchedRoomInfo[] _tmpRoomInfos = new SearchedRoomInfo[ROOM_INFO_BUFFER_SIZE];

    public SearchRoomState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
      _fsm.init(new IFsmState[] {
	  new FsmState(STATE.INIT),
	    new FsmState(STATE.WAIT_UI, null, execIdle),
	    new FsmState(STATE.SEARCH_ROOM_BY_NAME, entrySearchRoomByName, execSearchRoomByName),
	    new FsmState(STATE.WAIT_FOR_RESEARCH, entryWaitForResearch, execWaitForResearch),
	    new FsmState(STATE.DISCONNECT_FOR_RESEARCH, entryDisconnectForResearch, execDisconnectForResearch),
	    new FsmState(STATE.END),
	    });
    }

    protected override string searchStartState	 { get { return STATE.SEARCH_ROOM_BY_NAME; } }
    protected override string endState		 { get { return STATE.END; } }
    protected override int notFoundMessage	 { get { return 197; } }
    /// <summary>
    /// Example: the search armed 6 seconds and 3.5 passed in searching, so the retry wait is 2.5
    /// seconds; a negative remainder becomes 0.
    /// </summary>
    protected override float researchWaitTime	 { get { return Mathf.Max(_searchTimer, 0.0f); } }

    public override void entry(FsmSystem fsm)
    {
      base.entry(fsm);
      if( ui != null ) { ui.showSoftwareKeyboardDialog(ROOM_NUMBER_MAX_DIGIT); }

      _fsm.setState(STATE.WAIT_UI);
    }

    public override FsmSystem.ACTION execute(FsmSystem fsm)
    {
      _fsm.execute();
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Forces the inner FSM to INIT and flushes it, so the inner state's exit runs when this main
    /// state is left.
    /// </summary>
    public override void exit(FsmSystem fsm)
    {
      _fsm.setState( STATE.INIT );
      _fsm.execute();
      _fsm.execute(); // 破棄
    }

    // InternetReadyUI.IInteractionMsgReceiver 実装
    public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
    {
      switch( msg ) {
      case InternetReadyUI.INTERACTION_MSG.DECIDE_INPUT_ROOM_NUMBER:
	if( _fsm.isState( STATE.WAIT_UI ) ) {
	  if( ui != null ) { 
	    ui.closeSoftwareKeyboardDialog();
	    string roomNum = ui.getSearchRoomNumber();
	    // An empty room number shows a notification and keeps waiting for input instead of
	    // searching.
	    if( string.IsNullOrEmpty( roomNum ) ) { // ルーム番号が入力されていなかった場合
	      ui.showNoRoomNotification( 196 );
	      _fsm.setState( STATE.WAIT_UI );
	      return;
	    }
	  }
	  _fsm.setState( STATE.SEARCH_ROOM_BY_NAME );
	}
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_INPUT_ROOM_NUMBER:
	if( _fsm.isState( STATE.WAIT_UI ) ) {
	  if( ui != null ) {
	    ui.closeSoftwareKeyboardDialog();
	  }
	  backToTop( _fsm );
	}
	break;
      case InternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_SEARCH_RESULTS:
	if( ui != null ) {
	  ui.closeSearchRoomResult();
	}
	InternetReadyUI.SelectedRoomInfoParam selectedRoomParam = param as InternetReadyUI.SelectedRoomInfoParam;
	if( selectedRoomParam != null 
	    && ArrayExtension.isValidIndex(_tmpRoomInfos, selectedRoomParam.selectedRoomIdx) ) {
	  var roomInfo = _tmpRoomInfos[ selectedRoomParam.selectedRoomIdx ];
	  onFindRoom( _fsm, roomInfo.browsIndex );
	}
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_ROOM_SEARCH_RESULTS:
	if( ui != null ) {
	  ui.closeSearchRoomResult();
	}
	backToTop( _fsm );
	break;
      case InternetReadyUI.INTERACTION_MSG.REFRESH_ROOM_SEARCH_RESULTS:
	if( _fsm.isState( STATE.WAIT_UI ) ) {
	  if( ui != null ) {
	    ui.closeSearchRoomResult();
	  }
	  _fsm.setState( STATE.SEARCH_ROOM_BY_NAME );
	}
	break;
      case InternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:
	var networkManager = NetworkManager.getInstance();
	if( networkManager.isSearched || networkManager.isStarted ) { // NOTE: 検索失敗→通信失敗の順に報告される場合もあるため
	  if( ui != null ) {
	    ui.closeNoRoomNotification();
	  }
	  backToTop( _fsm );
	}
	break;
      }
    }


    /// <summary>
    /// Closes every dialog this search may have open before returning to the top on invitation.
    /// </summary>
    protected override FsmSystem.ACTION execIdle(FsmSystem fsm)
    {
      if( parent.isInvited ) {
	// 必要なのか分からないので念のためクローズ
	if( ui != null ) {
	  ui.closeSoftwareKeyboardDialog();
	  ui.closeNoRoomNotification();
	  ui.closeSearchRoomResult();
	}
	backToTop( fsm );
      }
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// A room number that fails to parse becomes 0. The request reuses the current scene settings
    /// with only the room id replaced. The timers give at most 6 seconds of search budget and a
    /// 3-second settle wait after the first frame.
    /// </summary>
    private void entrySearchRoomByName(FsmSystem fsm)
    {
      uint roomNumber = 0;
      if( ui != null ) {
	string roomNumberText = ui.getSearchRoomNumber();
	uint tmpRoomNum;
	if( uint.TryParse(roomNumberText, out tmpRoomNum) ) {
	  roomNumber = tmpRoomNum;
	}
	ui.showSearchingDialog();
      }
    NetworkManager.RoomGameInfo roomInfo = new NetworkManager.RoomGameInfo();
    NetworkManager.RandomMatchSettings matchSettings = new NetworkManager.RandomMatchSettings();
      if( parent != null ) {
	parent.getRoomInfoFromSetting(ref roomInfo);
	matchSettings = parent.getRoomNumberSearchSettings();
      }

      roomInfo.roomId = roomNumber;

      var networkManager = NetworkManager.getInstance();
      networkManager.startStdRandomMatchByRoomId(ref roomInfo, matchSettings);

      _searchTimer = RESEARCH_WAIT_TIME;
      _waitTimer = 3.0f;
      _waitCounter = 1;
    }

    /// <summary>
    /// Skips the first frame: the counter goes from 1 to 0 and returns; the next frame takes it to
    /// -1 and continues. It then waits for the network to be ready or back at started, and for the
    /// settle timer.
    /// </summary>
    private FsmSystem.ACTION execSearchRoomByName(FsmSystem fsm)
    {
      _searchTimer -= Time.deltaTime;

      _waitCounter--;
      if( _waitCounter >= 0 ) { return FsmSystem.ACTION.END; }

      _waitCounter = 0;
      var networkManager = NetworkManager.getInstance();

      if( !networkManager.isReady && !networkManager.isStarted ) {
	return FsmSystem.ACTION.END;
      }

      // 通信状態が変わるのに時間がかかるので間を開ける
      _waitTimer -= Time.deltaTime;
      if( _waitTimer > 0.0f ) { return FsmSystem.ACTION.END; }

      int stationCount = networkManager.getStationCount();

      // Two or more stations means the room was joined: its network room info is adopted and the
      // parent moves on. Otherwise it disconnects and goes to the retry wait.
      if(stationCount >= CREATE_ROOM_STATION_MIN) {
	if(ui != null) {
	  ui.closeSearchingDialog();
	}
	if(parent != null) {
	  parent.setSettingFromNetworkRoomInfo();
	  parent.startReadyForSearchOrCreate();
	}
	fsm.setState(STATE.END);
      } 
      else 
      {
	fsm.setState( STATE.DISCONNECT_FOR_RESEARCH );
      }
      return FsmSystem.ACTION.CONTINUE;
    }

    private void entryDisconnectForResearch(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      networkManager.disconnect(false);
    }

    /// <summary>
    /// Waits for the disconnect to bring the network back to started before the retry wait begins.
    /// </summary>
    private FsmSystem.ACTION execDisconnectForResearch(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      if( ! networkManager.isStarted ) { return FsmSystem.ACTION.END; }
      fsm.setState( STATE.WAIT_FOR_RESEARCH );
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// After the disconnect the network is back at started, so the retry wait reports not found at
    /// once.
    /// </summary>
    protected override bool isSearched()
    {
      return NetworkManager.getInstance().isStarted;
    }
  }

  /// <summary>
  /// Searches sessions hosted by online friends and lists the open public or friends-only rooms for
  /// the player to choose from. With none found it waits and then reports not found.
  /// </summary>
  private class SearchFriendRoomState : AbstractSearchRoomState,InternetReadyUI.IInteractionMsgReceiver
  {
    private struct STATE {
      public const string INIT = "init";
      public const string WAIT_UI = "waitUI";
      public const string SEARCH_ROOM_BY_FRIEND_ID = "searchRoomByFriendId";
      public const string WAIT_FOR_RESEARCH = "waitForResearch";
      public const string END = "end";
    }
    /// <summary>
    /// Caps both the friend ids passed to the search and the rooms listed at 300.
    /// </summary>
    private const int FRIEND_ID_BUFFER_SIZE = 300;
    private FsmSystem _fsm = new FsmSystem();
    private ulong[] _tmpFriendIds = new ulong[FRIEND_ID_BUFFER_SIZE];
    private SearchedRoomInfo[] _tmpRoomInfos = new SearchedRoomInfo[FRIEND_ID_BUFFER_SIZE];

    public SearchFriendRoomState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
      _fsm.init(new IFsmState[] {
	  new FsmState(STATE.INIT),
	    new FsmState(STATE.WAIT_UI, null, execIdle),
	    new FsmState(STATE.SEARCH_ROOM_BY_FRIEND_ID, entrySearchRoomByFriendId, execSearchRoomByFriendId),
	    new FsmState(STATE.WAIT_FOR_RESEARCH, entryWaitForResearch, execWaitForResearch),
	    new FsmState(STATE.END),
	    });
    }

    protected override string searchStartState	{ get { return STATE.SEARCH_ROOM_BY_FRIEND_ID; } }
    protected override string endState		{ get { return STATE.END; } }
    protected override int notFoundMessage	{ get { return 196; } }
    protected override float researchWaitTime	{ get { return RESEARCH_WAIT_TIME; } }

    public override void entry(FsmSystem fsm)
    {
      base.entry(fsm);
      _fsm.setState(STATE.SEARCH_ROOM_BY_FRIEND_ID);
    }

    public override FsmSystem.ACTION execute(FsmSystem fsm)
    {
      _fsm.execute();
      return FsmSystem.ACTION.END;
    }

    public override void exit(FsmSystem fsm)
    {
      _fsm.setState( STATE.INIT );
      _fsm.execute();
      _fsm.execute(); // 破棄
    }

    // InternetReadyUI.IInteractionMsgReceiver 実装
    public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
    {
      switch( msg ) {
      case InternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_SEARCH_RESULTS:
	if( ui != null ) {
	  ui.closeSearchRoomResult();
	}
	InternetReadyUI.SelectedRoomInfoParam selectedRoomParam = param as InternetReadyUI.SelectedRoomInfoParam;
	if( selectedRoomParam != null 
	    && ArrayExtension.isValidIndex(_tmpRoomInfos, selectedRoomParam.selectedRoomIdx) ) {
	  var roomInfo = _tmpRoomInfos[ selectedRoomParam.selectedRoomIdx ];
	  onFindRoom( _fsm, roomInfo.browsIndex );
	}
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_ROOM_SEARCH_RESULTS:
	if( ui != null ) {
	  ui.closeSearchRoomResult();
	}
	backToTop( _fsm );
	break;
      case InternetReadyUI.INTERACTION_MSG.REFRESH_ROOM_SEARCH_RESULTS:
	if( _fsm.isState( STATE.WAIT_UI ) ) {
	  if( ui != null ) {
	    ui.closeSearchRoomResult();
	  }
	  _fsm.setState( STATE.SEARCH_ROOM_BY_FRIEND_ID );
	}
	break;
      case InternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:
	var networkManager = NetworkManager.getInstance();
	if( networkManager.isSearched || networkManager.isStarted ) { // NOTE: 検索失敗→通信失敗の順に報告される場合もあるため
	  if( ui != null ) {
	    ui.closeNoRoomNotification();
	  }
	  backToTop( _fsm );
	}
	break;
      }
    }


    protected override FsmSystem.ACTION execIdle(FsmSystem fsm)
    {
      if( parent.isInvited ) {
	if( ui != null ) {
	  ui.closeNoRoomNotification();
	  ui.closeSearchRoomResult();
	}
	backToTop( fsm );
      }
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Asks for online friends with no other filtering, counts the valid ones up to the buffer
    /// size, and starts a friend session search with that count.
    /// </summary>
    private void entrySearchRoomByFriendId(FsmSystem fsm)
    {
      AccountManager accountManager = AccountManager.getInstance();
      hxnn.friends.FriendFilter filter = new hxnn.friends.FriendFilter() {
        presenceStatus = hxnn.friends.PresenceStatusFilter.PresenceStatusFilter_OnlineOrOnlinePlay,
        isFavoriteOnly = false,
        isSameAppPresenceOnly = false,
        isSameAppPlayedOnly = false,
        isArbitraryAppPlayedOnly = false,
        presenceGroupId = 0,
      };
      accountManager.getFriendInfos( filter );

      // 有効なフレンドを記録していく
      int friendCount = accountManager.friendCount;
      int validCount = 0;
      for(int i = 0; i < friendCount && validCount < _tmpFriendIds.Length; i++) {
	if(!accountManager.getFriend(i).info.isValid) { continue; }
	_tmpFriendIds[validCount] = 0;
	validCount++;
      }

      var networkManager = NetworkManager.getInstance();
      networkManager.searchFriendStd(_tmpFriendIds, validCount);
      if( ui != null ) { ui.showSearchingDialog(); }
    }

    /// <summary>
    /// Once the search finishes, it keeps up to 300 open rooms of type public or friends-only.
    /// Rooms whose name matches one already kept are skipped. Results go to the result list; an
    /// empty result leads to the retry wait.
    /// </summary>
    private FsmSystem.ACTION execSearchRoomByFriendId(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      if( ! networkManager.isSearched ) { return FsmSystem.ACTION.END; }
      uint sessionCount = networkManager.getSessionCount();
      NetworkManager.RoomGameInfo gameInfo;
      gameInfo = new NetworkManager.RoomGameInfo();
      int validCount = 0;
      if(sessionCount > 0) {
	for(uint i=0; i<sessionCount && validCount < _tmpRoomInfos.Length; i++) {
	  if( ! networkManager.getFindRoomInfo(i, ref gameInfo) ) {
	    continue;
	  }
	  if(!gameInfo.isOpened) { continue; }
	  if(gameInfo.roomType != NetworkManager.RoomGameInfo.ROOM_TYPE.STD_PUBLIC
	  && gameInfo.roomType != NetworkManager.RoomGameInfo.ROOM_TYPE.STD_ONLY_FRIEND) {
	    continue; 
	  }
	  // 重複は除く
	  int dupIndex = System.Array.FindIndex( _tmpRoomInfos, (tmpRoomInfo) => { return tmpRoomInfo.roomInfo.name == gameInfo.name; } );
	  if(dupIndex >= 0 && dupIndex < validCount) { continue; }
	  _tmpRoomInfos[validCount].roomInfo = gameInfo;
	  _tmpRoomInfos[validCount].browsIndex = i;
	  validCount++;
	}
       }
       if(validCount > 0) {
	if(ui != null) { 
	  ui.closeSearchingDialog();
	  showSearchRoomResultUI(_tmpRoomInfos, validCount);
	} 
	fsm.setState(STATE.WAIT_UI);
      }
      else
      {
       fsm.setState( STATE.WAIT_FOR_RESEARCH );
      }
      return FsmSystem.ACTION.CONTINUE;
    }

    protected override bool isSearched()
    {
      return NetworkManager.getInstance().isSearched;
    }
  }

  /// <summary>
  /// Same flow as CreateRoomState, except the scene marks the room as an invitation room before
  /// rule setting is shown.
  /// </summary>
  private class InviteFriendsState : AbstractState,InternetReadyUI.IInteractionMsgReceiver
  {
    public InviteFriendsState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
    }
    public override void entry(FsmSystem fsm) { 
      parent._scene.setInvitationRoom( true );
      if( ui != null ) { ui.showRuleSetting(false); }
    }
    public override FsmSystem.ACTION execute(FsmSystem fsm) 
    {
      if(parent.isInvited) {
	parent.backToTop();
      }
      return FsmSystem.ACTION.END;
    }
    public override void exit(FsmSystem fsm) { }
    public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
    {
      switch( msg ) {
      case InternetReadyUI.INTERACTION_MSG.DECIDE_RULE_SETTING:
	if( null != ui ) { ui.showStageSelect(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_RULE_SETTING:
	if(parent != null) {
	  parent.backToTop();
	}
	break;
      case InternetReadyUI.INTERACTION_MSG.DECIDE_STAGE_SELECT:
	onDecideStageSelect();
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_STAGE_SELECT:
	if(null != ui) { ui.showRuleSetting(false); }
	break;
      }
    }
    private void onDecideStageSelect()
    {
      if(ui == null || parent == null) { return; }
      ui.setStageInfos();

      NetworkManager.RoomGameInfo dst = new NetworkManager.RoomGameInfo();
      parent.getRoomInfoFromSetting(ref dst);

      var matchSettings = parent.getRandomMatchSettings();

      var networkManager = NetworkManager.getInstance();
      networkManager.createStdInetRoom(ref dst, matchSettings );
      parent.setSettingFromRoomInfo(dst);

      ui.setBattleSetting( dst.getRule(), dst.getNetRoomSetting(), dst.getMultiMap() );
      parent.startReadyForSearchOrCreate();
    }
  }

  /// <summary>
  /// Does all its work in entry: it joins the pending invited room and hands over to
  /// READY_FOR_RANDOM, which waits for the join like a quick match.
  /// </summary>
  private class JoinInvitedRoomState : AbstractState
  {
    public JoinInvitedRoomState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
    }
    public override void entry(FsmSystem fsm) { 
      if(parent == null || ui == null) { return; }
      var networkManager = NetworkManager.getInstance();
      networkManager.joinInvitedRoom();
      parent.startReadyForRandom();
      ui.showRandomMatchRoomSearch();
    }
    public override FsmSystem.ACTION execute(FsmSystem fsm) { return FsmSystem.ACTION.END; }
    public override void exit(FsmSystem fsm) { }
  }

  /// <summary>
  /// Waits for a matched or joined room to become ready with at least two stations. It adopts the
  /// room's info, then requires the station count to hold for WAIT_STABILIZE_TIME before starting
  /// sync.
  /// </summary>
  private class ReadyForRandomState : AbstractState
  {
    private struct STATE {
      public const string INIT = "init";
      public const string WAIT_READY = "waitReady";
      public const string WAIT_MATCHING = "waitMatching";

      public const string GET_ROOM_INFO = "getRoomInfo";

      public const string WAIT_STABILIZE = "waitStabilize";

      public const string END = "end";
    }

    private int _stationCount = 0;
    private float _tmpTimer = 0.0f;
    private FsmSystem _fsm = new FsmSystem();

    public ReadyForRandomState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
      _fsm.init(new IFsmState[] {
	  new FsmState(STATE.INIT),
	    new FsmState(STATE.WAIT_READY,	null,		execWaitReady),
	    new FsmState(STATE.WAIT_MATCHING,	entryWaitMatching, execWaitMatching),
	    new FsmState(STATE.GET_ROOM_INFO,	null,		execGetRoomInfo),
	    new FsmState(STATE.WAIT_STABILIZE,	entryWaitStabilize,	execWaitStabilize),
	    new FsmState(STATE.END),
	    });
    }
    public override void entry(FsmSystem fsm)
    {
      _fsm.setState( STATE.WAIT_READY );
    }
    public override FsmSystem.ACTION execute(FsmSystem fsm)
    {
      _fsm.execute();
      return FsmSystem.ACTION.END;
    }
    public override void exit(FsmSystem fsm)
    {
      _fsm.setState( STATE.INIT );
      _fsm.execute();
      _fsm.execute();
    }

    /// <summary>
    /// A network that falls back to started means matching failed, and an invitation abandons the
    /// wait; both disconnect back to the top. When ready, the cancel indicator appears and matching
    /// begins.
    /// </summary>
    private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
    {
      if(parent == null || ui == null) { return FsmSystem.ACTION.END; }
      var networkManager = NetworkManager.getInstance();
      if(networkManager.isStarted || parent.isInvited) {
	if(parent != null) { parent.startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP ); }
	return FsmSystem.ACTION.END;
      }
      if(!networkManager.isReady) { return FsmSystem.ACTION.END; }
      ui.setActiveRandomMatchBackIndicator( true );
      fsm.setState(STATE.WAIT_MATCHING);
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Clears stale peer data so the later sync sees only values sent after this match.
    /// </summary>
    private void entryWaitMatching(FsmSystem fsm)
    {
      if(parent != null) { parent.resetRecieveData(); }
    }

    private FsmSystem.ACTION execWaitMatching(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      if( parent.isInvited ) { 
        parent.startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP ); 
	return FsmSystem.ACTION.END;
      }
      if(networkManager.getStationCount() < CREATE_ROOM_STATION_MIN) { return FsmSystem.ACTION.END; }
      fsm.setState(STATE.GET_ROOM_INFO);
      return FsmSystem.ACTION.CONTINUE;
    }

    private FsmSystem.ACTION execGetRoomInfo(FsmSystem fsm)
    {
      if(parent != null) { parent.setSettingFromNetworkRoomInfo(); }
      fsm.setState(STATE.WAIT_STABILIZE);
      return FsmSystem.ACTION.END;
    }

    private void entryWaitStabilize(FsmSystem fsm)
    {
      _tmpTimer = WAIT_STABILIZE_TIME;
      var networkManager = NetworkManager.getInstance();
      _stationCount = networkManager.getStationCount();
    }

    /// <summary>
    /// Any change in station count restarts the whole wait from WAIT_READY. Three quiet seconds
    /// with an unchanged count start sync.
    /// </summary>
    private FsmSystem.ACTION execWaitStabilize(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      int nowStationCount = networkManager.getStationCount();
      if(_stationCount != nowStationCount) {
	// 初期状態に戻して探す
	fsm.setState(STATE.WAIT_READY);
	return FsmSystem.ACTION.END;
      }
      _tmpTimer -= TimeAdapter.getInstance().deltaTime;
      if(_tmpTimer > 0) { return FsmSystem.ACTION.END; }
      if(parent != null) {
	parent.startSync();
      }
      fsm.setState(STATE.END);
      return FsmSystem.ACTION.END;
    }
  }

  /// <summary>
  /// Re-enters the previous room for a rematch. A network fallen back to started is handled like an
  /// OS disconnect. A host left alone reopens the session and waits for members. Otherwise sync
  /// starts at once.
  /// </summary>
  private class ReadyForRematchState : AbstractState,InternetReadyUI.IInteractionMsgReceiver
  {
    private struct STATE {
      public const string INIT = "init";
      public const string WAIT_READY = "waitReady";
      public const string WAIT_SUB_PROCESS = "waitSubProcess";
      public const string OPEN_ROOM = "openRoom";

      public const string START_CHARA_SELECT = "startCharaSelect";

      public const string END = "end";
    }
    private FsmSystem _fsm = new FsmSystem();
    public ReadyForRematchState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
      _fsm.init(new IFsmState[] {
	  new FsmState(STATE.INIT),
            new FsmState(STATE.WAIT_READY,	null,		execWaitReady),
            new FsmState(STATE.WAIT_SUB_PROCESS,	null,		execWaitSubProcess),
	    new FsmState(STATE.OPEN_ROOM, entryOpenRoom, execOpenRoom),

	    new FsmState(STATE.START_CHARA_SELECT, entryStartCharaSelect),

	    new FsmState(STATE.END),
	    });
    }
    public override void entry(FsmSystem fsm) { _fsm.setState(STATE.WAIT_READY); }
    public override FsmSystem.ACTION execute(FsmSystem fsm) {
      _fsm.execute();
      return FsmSystem.ACTION.END;
    }
    public override void exit(FsmSystem fsm)
    {
      _fsm.setState(STATE.INIT);
      _fsm.execute();
      _fsm.execute(); // clean
    }
    public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
    {
    }
    private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
    {
      if(parent == null || ui == null) { return FsmSystem.ACTION.END; }
      if( parent.isInvited ) {
	parent.startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP ); 
	return FsmSystem.ACTION.END;
      }
      var networkManager = NetworkManager.getInstance();
      if(networkManager.isStarted)
      {
	parent.onDisconnectByOS();
	fsm.setState(STATE.END);
	return FsmSystem.ACTION.END;
      }
      // ルーム待機中
      if(!networkManager.isReady) { return FsmSystem.ACTION.END; }
      // ルームに入っている状態
      if(networkManager.isHost && networkManager.getStationCount() < 2) {
	// 部屋はあるがメンバーがいないので、開き直す。
	fsm.setState(STATE.WAIT_SUB_PROCESS);
	return FsmSystem.ACTION.END;
      }	  
      if( null != ui ) { ui.closeConnectDialog(); }
      ui.showWaitMemberDialog();
      parent.startSync();
      fsm.setState(STATE.END);
      return FsmSystem.ACTION.END;
    }
    /// <summary>
    /// The reopen is requested only after any running sub request ends, since startOpenRoom ignores
    /// calls while one runs.
    /// </summary>
    private FsmSystem.ACTION execWaitSubProcess(FsmSystem fsm)
    {
      if(parent == null || parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
      fsm.setState(STATE.OPEN_ROOM);
      return FsmSystem.ACTION.END;
    }
    private void entryOpenRoom(FsmSystem fsm)
    {
      if(parent == null) { return; }
      parent.startOpenRoom();
    }
    private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
    {
      if(parent == null || parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
      fsm.setState(STATE.START_CHARA_SELECT);
      return FsmSystem.ACTION.END;
    }
    private void entryStartCharaSelect(FsmSystem fsm)
    {
      if( null != ui ) { ui.closeConnectDialog(); }
      if(parent != null) { 
	parent.startOrUpdateCharacterSelect();
	parent.startWaitMembers();
      }
      fsm.setState(STATE.END);
    }
  }

  /// <summary>
  /// Waits for a created or joined room to be ready. The host opens character select and waits for
  /// members. A guest waits for members without building character select here.
  /// </summary>
  private class ReadyForSearchOrCreateState : AbstractState,InternetReadyUI.IInteractionMsgReceiver
  {
    private struct STATE {
      public const string INIT = "init";
      public const string WAIT_READY = "waitReady";

      public const string START_CHARA_SELECT = "startCharaSelect";

      public const string END = "end";
    }
    private FsmSystem _fsm = new FsmSystem();

    public ReadyForSearchOrCreateState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
      _fsm.init(new IFsmState[] {
	  new FsmState(STATE.INIT),
	    new FsmState(STATE.WAIT_READY,	entryWaitReady,	execWaitReady),

	    new FsmState(STATE.START_CHARA_SELECT, entryStartCharaSelect),

	    new FsmState(STATE.END),
	    });
    }
    public override void entry(FsmSystem fsm) { _fsm.setState(STATE.WAIT_READY); }
    public override FsmSystem.ACTION execute(FsmSystem fsm)
    {
      _fsm.execute();
      return FsmSystem.ACTION.END;
    }
    public override void exit(FsmSystem fsm)
    {
      _fsm.setState(STATE.INIT);
      _fsm.execute();
      _fsm.execute(); // 破棄
    }
    public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
    {
    }
    private void entryWaitReady(FsmSystem fsm)
    {
      if( ui != null ) {
	ui.showConnectDialog();
      }
    }
    /// <summary>
    /// A network fallen back to started, or an invitation, abandons the room with FOR_BACK_TO_TOP.
    /// </summary>
    private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
    {
    var networkManager = NetworkManager.getInstance();
    bool isInvalid = networkManager.isStarted;
    isInvalid      |= parent.isInvited;
	if( isInvalid ) {
	  if(parent != null) { parent.startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP ); }
	  return FsmSystem.ACTION.END;
	}

      if(!networkManager.isReady) { return FsmSystem.ACTION.END; }
      if(networkManager.isHost) {
	fsm.setState(STATE.START_CHARA_SELECT);
	return FsmSystem.ACTION.END;
      } else {
	if(parent != null) { parent.startWaitMembers(); }
	fsm.setState(STATE.END);
	return FsmSystem.ACTION.END;
      }
    }
    private void entryStartCharaSelect(FsmSystem fsm)
    {
      if( ui != null ) { ui.closeConnectDialog(); }
      if(parent != null) {
	parent.startOrUpdateCharacterSelect();
	parent.startWaitMembers();
      }
      fsm.setState(STATE.END);
    }
  }

  /// <summary>
  /// Waits in the room until at least two stations are present and stay unchanged, then starts
  /// sync. While waiting the host keeps the published player count current, public rooms run a
  /// countdown that ends in a search-extend prompt, and the host can change settings.
  /// </summary>
  private class WaitMembersState : AbstractState,InternetReadyUI.IInteractionMsgReceiver
  {
    private struct STATE {
      public const string INIT = "init";
      public const string WAIT_MEMBERS = "waitMembers";
      public const string WAIT_STABILIZE = "waitStabilize";
      public const string WAIT_SET_ROOM_INFO = "waitSetRoomInfo";

      public const string WAIT_SEARCH_EXTEND_UI = "waitUI";

      public const string END = "end";
    }

    private int _playerCount = 0;
    private int _stationCount = 0;
    private float _tmpTimer = 0.0f;
    private bool _hostBegining = false;
    private FsmSystem _fsm = new FsmSystem();

    public WaitMembersState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
      _fsm.init(new IFsmState[] {
	  new FsmState(STATE.INIT),
	    new FsmState(STATE.WAIT_MEMBERS,	entryWaitMembers,	execWaitMembers),
	    new FsmState(STATE.WAIT_STABILIZE,	entryWaitStabilize,	execWaitStabilize),
	    new FsmState(STATE.WAIT_SET_ROOM_INFO,	entryWaitSetRoomInfo,	execWaitSetRoomInfo, exitWaitSetRoomInfo),
	    new FsmState(STATE.WAIT_SEARCH_EXTEND_UI, entryWaitSearchExtendUI, execWaitSearchExtendUI, exitWaitSearchExtendUI),
	    new FsmState(STATE.END),
	    });
    }
    /// <summary>
    /// Records whether this peer was host on entry. A guest that later becomes host is treated as a
    /// failed connection by the exec handlers.
    /// </summary>
    public override void entry(FsmSystem fsm)
    {
      _fsm.setState(STATE.WAIT_MEMBERS);
      if(parent != null) { parent.initTimeLimit( parent.isRoomTypePublic() ); }
      var networkManager = NetworkManager.getInstance();
      _hostBegining = networkManager.isHost;
    }
    public override FsmSystem.ACTION execute(FsmSystem fsm)
    {
      checkInvitation();
      _fsm.execute();
      return FsmSystem.ACTION.END;
    }
    public override void exit(FsmSystem fsm)
    {
      _fsm.setState(STATE.INIT);
      _fsm.execute();
      _fsm.execute();
    }
    public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
    {
      // Utility and rule-setting buttons both open the host settings or the guest panel through
      // onUtility01.
      switch( msg ) {
      case InternetReadyUI.INTERACTION_MSG.UTILITY_01:
	if( null != parent ) { parent.onUtility01(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.SELECT_RULE_SETTING:
	if( null != parent ) { parent.onUtility01(); }
	break;

      case InternetReadyUI.INTERACTION_MSG.SELECT_CONFIRM_GAMERTAG:
	if( null != parent ) { parent.onSelectConfirmGamertag(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.DECIDE_RULE_SETTING:
	if( null != parent ) { parent.onDecideRuleSettings(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_RULE_SETTING:
	if( null != parent ) { parent.onCancelRuleSettings(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.DECIDE_STAGE_SELECT:
	if( null != parent ) { parent.onDecideStageSelect(); }
	if( ui != null ) { ui.showConnectDialog(); }

	// After a new stage is chosen, the inner FSM publishes the room info and returns to member
	// waiting. Its exit closes the dialog and refreshes character select.
	_fsm.setState( STATE.WAIT_SET_ROOM_INFO );
	_fsm.execute();
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_STAGE_SELECT:
	if( null != parent ) { parent.onCancelStageSelect(); }
	break;
      // Extending the search restarts the countdown with the timer shown. Cancelling disconnects
      // to the top and closes the utility, gamertag and room-type dialogs.
      case InternetReadyUI.INTERACTION_MSG.DECIDE_SEARCH_EXTEND:
	if( _fsm.isState( STATE.WAIT_SEARCH_EXTEND_UI ) ) {
	  if(parent != null) { parent.initTimeLimit( true ); }
	  _fsm.setState( STATE.WAIT_MEMBERS );
	  _fsm.execute();
	}
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_SEARCH_EXTEND:
	if( _fsm.isState( STATE.WAIT_SEARCH_EXTEND_UI ) ) {
	  if(parent != null) { parent.startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP ); parent.onEndSettingInRoom(); }
	  if( ui != null ) { ui.closeUtilityMenuDialog(); ui.closeConfirmGamertagDialog(); ui.closeRoomTypeNotificationDialog(); }
	  _fsm.setState( STATE.END );
	  _fsm.execute();
	}
	break;
      }
    }

    /// <summary>
    /// Clears peer data and records the current player count as the baseline for change detection.
    /// </summary>
    private void entryWaitMembers(FsmSystem fsm)
    {
      if(parent != null) { parent.resetRecieveData(); }
      var networkManager = NetworkManager.getInstance();
      _playerCount = networkManager.getPlayerCount();
    }

    /// <summary>
    /// Each frame, while no sub request is running: the host rebuilds character select when the
    /// player count changes and publishes the count through updatePlayerCount. Public rooms tick
    /// the countdown. Two or more stations move on to the stabilize wait.
    /// </summary>
    private FsmSystem.ACTION execWaitMembers(FsmSystem fsm)
    {
      if(parent != null && parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
      var networkManager = NetworkManager.getInstance();
      int playerCount = networkManager.getPlayerCount();
      // ui is checked but not parent. This disconnects a guest that became host since entry.
      if(!_hostBegining && networkManager.isHost && ui != null) {
	parent.startDisconnect( DISCONNECT_REASON.BY_CONNECT_FAILED );
      }
      if( networkManager.isHost ) {
	if(_playerCount != playerCount) {
	  if(parent != null) { parent.startOrUpdateCharacterSelect(); }
	  _playerCount = playerCount;
	}
	if(parent != null) { parent.updatePlayerCount(_playerCount); }
      }
      if( parent != null && parent.isRoomTypePublic() ) {
	parent.updateTimeLimit();
	if( parent.isTimeUp() ) {
	  _fsm.setState( STATE.WAIT_SEARCH_EXTEND_UI );
	  return FsmSystem.ACTION.CONTINUE;
	}
      }
      parent.updateScreenNameToUI();
      if(networkManager.getStationCount() < CREATE_ROOM_STATION_MIN) { return FsmSystem.ACTION.END; }

      fsm.setState(STATE.WAIT_STABILIZE);
      return FsmSystem.ACTION.CONTINUE;
    }

    private void entryWaitStabilize(FsmSystem fsm)
    {
      _tmpTimer = WAIT_STABILIZE_TIME;
      var networkManager = NetworkManager.getInstance();
      _stationCount = networkManager.getStationCount();
    }

    /// <summary>
    /// Repeats the host checks. Dropping below two stations returns to WAIT_MEMBERS, and any other
    /// change in station count restarts the timer. Example: a third station joins after 2 seconds,
    /// so the full 3 seconds start again.
    /// </summary>
    private FsmSystem.ACTION execWaitStabilize(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      int playerCount = networkManager.getPlayerCount();
      if(!_hostBegining && networkManager.isHost && ui != null) {
	parent.startDisconnect( DISCONNECT_REASON.BY_CONNECT_FAILED );
      }
      if( networkManager.isHost ) {
	if(_playerCount != playerCount) {
	  if(parent != null) { parent.startOrUpdateCharacterSelect(); }
	  _playerCount = playerCount;
	}
	if(parent != null) { parent.updatePlayerCount(_playerCount); }
      }

      // ゲストが抜ける場合がある
      if(networkManager.getStationCount() < CREATE_ROOM_STATION_MIN) {
	// 初期状態に戻して探す
	fsm.setState(STATE.WAIT_MEMBERS);
	return FsmSystem.ACTION.END;
      }

      // ゲストが入るとかメンバーが抜けるかした場合
      int nowStationCount = networkManager.getStationCount();
      if(_stationCount != nowStationCount) {
	// 最初から安定待ち
	_stationCount = nowStationCount;
	_tmpTimer = WAIT_STABILIZE_TIME;
	return FsmSystem.ACTION.END;
      }

      _tmpTimer -= TimeAdapter.getInstance().deltaTime;
      if(_tmpTimer > 0) { return FsmSystem.ACTION.END; }

      if(parent != null) {
	parent.startSync();
      }
      fsm.setState(STATE.END);
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Publishes the new settings. Public rooms keep counting while it runs and may jump to the
    /// extend prompt before the update finishes.
    /// </summary>
    private void entryWaitSetRoomInfo(FsmSystem fsm)
    {
      if(parent != null) { parent.startSetRoomInfo(); }
      if( ui != null ) { ui.showConnectDialog(); }
    }
    private FsmSystem.ACTION execWaitSetRoomInfo(FsmSystem fsm)
    {
      if( parent != null && parent.isRoomTypePublic() ) {
	parent.updateTimeLimit();
	if( parent.isTimeUp() ) {
	  _fsm.setState( STATE.WAIT_SEARCH_EXTEND_UI );
	  return FsmSystem.ACTION.CONTINUE;
	}
      }
      if(parent != null && parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }

      var networkManager = NetworkManager.getInstance();
      if(!_hostBegining && networkManager.isHost && ui != null) {
	parent.startDisconnect( DISCONNECT_REASON.BY_CONNECT_FAILED );
      }
      fsm.setState(STATE.WAIT_MEMBERS);
      return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Runs whether the update finished or the countdown cut it short: it clears the in-room
    /// settings flag and rebuilds character select.
    /// </summary>
    private void exitWaitSetRoomInfo(FsmSystem fsm)
    {
      if( ui != null ) { ui.closeConnectDialog(); }
      if(parent != null) {
	parent.onEndSettingInRoom(); // isSetting
	parent.startOrUpdateCharacterSelect();
      }
    }

    /// <summary>
    /// Shows the extend prompt and switches the character panel to dialog input.
    /// </summary>
    private void entryWaitSearchExtendUI(FsmSystem fsm)
    {
      if( null == ui ) {
	return;
      }
      ui.showSearchExtendDialog();
      if( null == ui.characterSelectPanel ) {
        return;
      }
      ui.characterSelectPanel.changeToDialogState();
    }

    /// <summary>
    /// Keeps tracking members while the prompt is open. If two or more stations are present, the
    /// prompt is dropped and member waiting resumes with a fresh, visible countdown.
    /// </summary>
    private FsmSystem.ACTION execWaitSearchExtendUI(FsmSystem fsm)
    {
      if( parent != null && parent.isExecuteSubFsm() ) {
        return FsmSystem.ACTION.END;
      }

      var networkManager = NetworkManager.getInstance();

      int playerCount = networkManager.getPlayerCount();
      if( networkManager.isHost ) {
	if( _playerCount != playerCount ) {
	  if( null != parent ) {
	    parent.startOrUpdateCharacterSelect();
	  }
	  _playerCount = playerCount;
	}
	if( null != parent ) {
	  parent.updatePlayerCount( _playerCount );
	}
      }


      if(!_hostBegining && networkManager.isHost && null != ui) {
	ui.showSearchExtendDialog();
	parent.startDisconnect( DISCONNECT_REASON.BY_CONNECT_FAILED );
      }
      if(networkManager.getStationCount() < CREATE_ROOM_STATION_MIN) { return FsmSystem.ACTION.END; }

      fsm.setState(STATE.WAIT_MEMBERS);
      if(parent != null) { parent.initTimeLimit( true ); }
      return FsmSystem.ACTION.CONTINUE;
    }


    /// <summary>
    /// Leaving the prompt by any path hides it and returns the character panel to its main input
    /// state.
    /// </summary>
    private void exitWaitSearchExtendUI(FsmSystem fsm)
    {
      if(parent != null) {
	parent.onEndSettingInRoom(); // isSetting
	parent.startOrUpdateCharacterSelect();
      }
      if( null == ui ) {
	return;
      }
      ui.closeSearchExtendDialog();
      if( null == ui.characterSelectPanel ) {
        return;
      }
      ui.characterSelectPanel.changeToMainState();
    }

    /// <summary>
    /// Called before each inner tick, so an invitation disconnects even while settings or the
    /// prompt are open.
    /// </summary>
    private bool checkInvitation() {
      if( null != parent && parent.isInvited ) {
	parent.startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP );
	return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Synchronizes the room and runs character selection until battle. It starts network sync with a
  /// new random seed, waits a set number of sync frames, reopens the session if needed, then checks
  /// peer readiness every frame. Any loss of sync or change in station count goes to RE_SYNC.
  /// </summary>
  private class SyncState : AbstractState,InternetReadyUI.IInteractionMsgReceiver
  {
    private struct STATE {
      public const string INIT = "init";
      public const string START_SYNC = "startSync";
      public const string WAIT_SYNC = "waitSync";

      public const string DEFERMENT = "deferment";
      public const string WAIT_SUB_PROCESS = "waitSubProcess";
      public const string OPEN_ROOM = "openRoom";

      public const string SYNC = "sync";

      public const string WAIT_SET_ROOM_INFO = "waitSetRoomInfo";
      public const string END = "end";
    }

    private const int RANDOM_SEED_MIN = 0;
    private const int RANDOM_SEED_MAX = int.MaxValue;
    /// <summary>
    /// Thresholds on the network's sync frame count: after 32 frames local indices must be
    /// assigned, and after 64 the room is reopened and selection begins.
    /// </summary>
    private const int SYNC_START_FRAME = 32;
    private const int PRE_SYNC_WAIT_FRAME = 64;
    private int _playerCount = 0;
    private int _stationCount = 0;
    private FsmSystem _fsm = new FsmSystem();
    public SyncState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
      _fsm.init(new IFsmState[] {
	  new FsmState(STATE.INIT),
	    new FsmState(STATE.START_SYNC,	entryStartSync,	execStartSync),
	    new FsmState(STATE.WAIT_SYNC,	null,		execWaitSync),
	    new FsmState(STATE.DEFERMENT,	null,		execDeferment),
	    new FsmState(STATE.WAIT_SUB_PROCESS,	null,		execWaitSubProcess),
	    new FsmState(STATE.OPEN_ROOM, entryOpenRoom, execOpenRoom),
	    new FsmState(STATE.SYNC,		entrySync,	execSync),
	    new FsmState(STATE.WAIT_SET_ROOM_INFO,	entryWaitSetRoomInfo,	execWaitSetRoomInfo, exitWaitSetRoomInfo),
	    new FsmState(STATE.END),
	    });
    }
    /// <summary>
    /// Public rooms show the character-select countdown from sync start; other rooms run it hidden.
    /// </summary>
    public override void entry(FsmSystem fsm)
    {
      _fsm.setState( STATE.START_SYNC );
      if(parent != null) { parent.initTimeLimit( parent.isRoomTypePublic() ); }
    }
    public override FsmSystem.ACTION execute(FsmSystem fsm)
    {
      if( parent.isInvited ) {
        parent.startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP );
	return FsmSystem.ACTION.END;
      }
      _fsm.execute();
      return FsmSystem.ACTION.END;
    }
    /// <summary>
    /// Re-initialises the time limit with the display hidden, so the next state starts from a full,
    /// hidden limit.
    /// </summary>
    public override void exit(FsmSystem fsm)
    {
      _fsm.setState( STATE.INIT );
      _fsm.execute();
      _fsm.execute();
      if(parent != null) { parent.resetTimeLimit(); }
    }
    public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
    {
      switch( msg ) {
      case InternetReadyUI.INTERACTION_MSG.UTILITY_01:
	if( null != parent ) { parent.onUtility01(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.SELECT_RULE_SETTING:
	if( null != parent ) { parent.onUtility01(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.SELECT_CONFIRM_GAMERTAG:
	if( null != parent ) { parent.onSelectConfirmGamertag(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.DECIDE_RULE_SETTING:
	if( null != parent ) { parent.onDecideRuleSettings(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_RULE_SETTING:
	if( null != parent ) { parent.onCancelRuleSettings(); }
	break;
      case InternetReadyUI.INTERACTION_MSG.DECIDE_STAGE_SELECT:
	if( null != parent ) { parent.onDecideStageSelect(); }
	if( ui != null ) { ui.showConnectDialog(); }
	_fsm.setState( STATE.WAIT_SET_ROOM_INFO );
	_fsm.execute();
	break;
      case InternetReadyUI.INTERACTION_MSG.CANCEL_STAGE_SELECT:
	if( null != parent ) { parent.onCancelStageSelect(); }

	break;
      }
    }

    /// <summary>
    /// Clears peer data and picks this peer's seed in [0, int.MaxValue). It records player and
    /// station counts as baselines, then asks the network to start sync.
    /// </summary>
    private void entryStartSync(FsmSystem fsm)
    {
      if(parent != null) { 
	parent.resetRecieveData();
	parent.setSendRandomSeed(UnityEngine.Random.Range(RANDOM_SEED_MIN, RANDOM_SEED_MAX));
      }
      var networkManager = NetworkManager.getInstance();
      _playerCount = networkManager.getPlayerCount();
      _stationCount = networkManager.getStationCount();

      networkManager.startSyncInReady(2);
    }

    private FsmSystem.ACTION execStartSync(FsmSystem fsm)
    {
      fsm.setState(STATE.WAIT_SYNC);
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// A network back at ready or a changed station count means sync was lost, and it restarts
    /// through RE_SYNC. After frame 32, a peer with neither a main nor a sub index assigned has no
    /// slot and disconnects as room full.
    /// </summary>
    private FsmSystem.ACTION execWaitSync(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      if(networkManager.isReady) {
	parent.startReSync();
	fsm.setState(STATE.END);
	return FsmSystem.ACTION.END;
      }
      if(checkStationCount()) {
	if(parent != null) { parent.startReSync(); }
	fsm.setState(STATE.END);
	return FsmSystem.ACTION.END;
      }
      if(checkPlayerCount() && parent != null ) {
	parent.startOrUpdateCharacterSelect();
      }
      if(networkManager.isHost) { 
	parent.updatePlayerCount(_playerCount); 
      }

      if(networkManager.getFrameCount() <= SYNC_START_FRAME) { return FsmSystem.ACTION.END; }
      if(networkManager.getMyIndex() == -1 && networkManager.getSubIndex() == -1) {
	if(parent != null) { parent.startDisconnect( DISCONNECT_REASON.BY_ROOM_FULL ); }
	return FsmSystem.ACTION.END;
      }
      fsm.setState(STATE.DEFERMENT);
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// The same loss checks continue until frame 64, then the room is reopened once the sub FSM is
    /// idle.
    /// </summary>
    private FsmSystem.ACTION execDeferment(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      if(networkManager.isReady) {
	parent.startReSync();
	fsm.setState(STATE.END);
	return FsmSystem.ACTION.END;
      }
      if(checkStationCount()) {
	if(parent != null) { parent.startReSync(); }
	fsm.setState(STATE.END);
	return FsmSystem.ACTION.END;
      }
      if(checkPlayerCount() && parent != null) {
	parent.startOrUpdateCharacterSelect();
      }
      if(networkManager.isHost) { parent.updatePlayerCount(_playerCount); }

      if(networkManager.getFrameCount() <= PRE_SYNC_WAIT_FRAME) { return FsmSystem.ACTION.END; } 
      fsm.setState(STATE.WAIT_SUB_PROCESS);
      return FsmSystem.ACTION.END;
    }
    private FsmSystem.ACTION execWaitSubProcess(FsmSystem fsm)
    {
      if(parent == null || parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
      fsm.setState(STATE.OPEN_ROOM);
      return FsmSystem.ACTION.END;
    }
    private void entryOpenRoom(FsmSystem fsm)
    {
      if(parent == null) { return; }
      parent.startOpenRoom();
    }
    private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
    {
      if(parent == null || parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
      fsm.setState(STATE.SYNC);
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Sync is established: character select is built, connection and search dialogs are closed,
    /// guests see the room-type notice, and the network's RTT maxima are cleared so entryGotoBattle
    /// measures only this session.
    /// </summary>
    private void entrySync(FsmSystem fsm)
    {
      if(parent != null) { parent.startOrUpdateCharacterSelect(); }
      var networkManager = NetworkManager.getInstance();
      if( ui != null ) {
	ui.closeConnectDialog();
	ui.closeRandomMatchRoomSearch();
	ui.closeWaitMemberDialog();
        ui.closeExitRoomDialog( false );
        if( ! networkManager.isHost ) {
	  ui.showRoomTypeNotificationDialog();
        }
      }
      networkManager.clearAllMaxRtt();
    }

    /// <summary>
    /// The per-frame selection loop. Losing sync or falling below two stations restarts through
    /// RE_SYNC. Player-count changes rebuild the UI, and the host keeps the published count
    /// current. Nothing is decided on frames when allowGameUpdate is false.
    /// </summary>
    private FsmSystem.ACTION execSync(FsmSystem fsm)
    {
      if( parent == null ) { return FsmSystem.ACTION.END; }
      var networkManager = NetworkManager.getInstance();
    
      if(!networkManager.isSync || networkManager.getStationCount() < CREATE_ROOM_STATION_MIN) {
	parent.startReSync();
	fsm.setState(STATE.END);
	return FsmSystem.ACTION.END;
      }
      if(checkPlayerCount()) {
	parent.startOrUpdateCharacterSelect();
      }
      if(networkManager.isHost) { 
	parent.updatePlayerCount(_playerCount); 
      }
      if( parent.isRoomTypePublic() ) {
	parent.updateTimeLimit();
      }
      if( !networkManager.allowGameUpdate() ) {
	parent.updateScreenNameToUI();
	return FsmSystem.ACTION.END;
      }

      parent.recieveDatasToUI();

      bool isAllFix = false;
      bool isGotoBattle = false;
      bool canGotoBattle = false;
      parent.getPlayersStatus(out isAllFix, out isGotoBattle, out canGotoBattle);

      if(ui != null) {
	ui.setAllFix(isAllFix, parent.isRoomTypePublic());
      }

      // When the timer runs out but team battle has fewer than two teams, the timer restarts,
      // shown. Otherwise time-up, or all fixed with someone pressing go, starts the battle.
      if(parent.isTimeUp()) {
	if( ! canGotoBattle ) {
	  parent.initTimeLimit( true );
	} else {
	  parent.startGotoBattle();
	  fsm.setState(STATE.END);
	}
      } else if(isAllFix && isGotoBattle) {
	parent.startGotoBattle();
	fsm.setState(STATE.END);
      } else {
	// Without a decision the received data is cleared, so the next frame's check uses only data
	// sent since this one.
	parent.resetRecieveData();
      }
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Publishes the host's new settings while keeping sync alive. It returns to SYNC when the
    /// request ends, and drops to RE_SYNC if sync is lost.
    /// </summary>
    private void entryWaitSetRoomInfo(FsmSystem fsm)
    {
      if(parent != null) { parent.startSetRoomInfo(); }
      if( ui != null ) { ui.showConnectDialog();
}

    }
    private FsmSystem.ACTION execWaitSetRoomInfo(FsmSystem fsm)
    {
      if(parent == null) { return FsmSystem.ACTION.END; }
      var networkManager = NetworkManager.getInstance();
      if(!networkManager.isSync) {
	parent.startReSync();
	fsm.setState(STATE.END);
	return FsmSystem.ACTION.END;
      }
      if( parent.isRoomTypePublic() ) {
	parent.updateTimeLimit();
      }
      if( !networkManager.allowGameUpdate() ) {
	parent.updateScreenNameToUI();
	return FsmSystem.ACTION.END;
      }

      parent.recieveDatasToUI();

      if(parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
      fsm.setState(STATE.SYNC);
      return FsmSystem.ACTION.END;
    }

    private void exitWaitSetRoomInfo(FsmSystem fsm)
    {
      if( ui != null ) { ui.closeConnectDialog(); }
      if(parent != null) {
	parent.onEndSettingInRoom(); // isSetting
	parent.startOrUpdateCharacterSelect();
      }
    }


    /// <summary>
    /// True when the station count differs from the one recorded at sync start; the baseline is not
    /// updated.
    /// </summary>
    private bool checkStationCount() {
      var networkManager = NetworkManager.getInstance();
      int nowStationCount = networkManager.getStationCount();
      bool isErr = (nowStationCount != _stationCount);
      return isErr;
    }

    /// <summary>
    /// Returns true on change and moves the baseline to the new count, so each change is reported
    /// once.
    /// </summary>
    private bool checkPlayerCount() {
      var networkManager = NetworkManager.getInstance();
      int nowPlayerCount = networkManager.getPlayerCount();
      bool isErr = (_playerCount != nowPlayerCount);
      _playerCount = nowPlayerCount;
      return isErr;
    }
  }

  /// <summary>
  /// Brings the room back to a ready state after sync was lost. It waits for any sub request, ends
  /// sync, and waits for ready. The host republishes the room info, and an alone peer reopens the
  /// session. The END entry then chooses between member waiting and a new sync.
  /// </summary>
  private class ReSyncState : AbstractState,InternetReadyUI.IInteractionMsgReceiver
  {
    private struct STATE {
      public const string INIT = "init";
      public const string WAIT_INFO_UPDATE = "waitInfoUpdate";
      public const string WAIT_READY = "waitReady";
      public const string WAIT_SUB_PROCESS = "waitSubProcess";
      public const string OPEN_ROOM = "openRoom";
      public const string END = "end";
    }
    private FsmSystem _fsm = new FsmSystem();
    private int _count = 0;
    public ReSyncState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
      _fsm.init(new IFsmState[] {
	  new FsmState(STATE.INIT),
	    new FsmState(STATE.WAIT_INFO_UPDATE,	null,		execWaitInfoUpdate),
	    new FsmState(STATE.WAIT_READY,	entryWaitReady,	execWaitReady),
	    new FsmState(STATE.WAIT_SUB_PROCESS,	null,		execWaitSubProcess),
	    new FsmState(STATE.OPEN_ROOM, entryOpenRoom, execOpenRoom),
	    new FsmState(STATE.END,		entryEnd),
	    });
    } 
    public override void entry(FsmSystem fsm) { _fsm.setState(STATE.WAIT_INFO_UPDATE); }
    public override FsmSystem.ACTION execute(FsmSystem fsm) {
    
      if( parent.isInvited ) {
	parent.startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP );
	return FsmSystem.ACTION.END;
      }
      _fsm.execute();
      return FsmSystem.ACTION.END;
    }
    public override void exit(FsmSystem fsm)
    {
      _fsm.setState(STATE.INIT);
      _fsm.execute();
      _fsm.execute();
    }
    public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
    {
    }
    private FsmSystem.ACTION execWaitInfoUpdate(FsmSystem fsm)
    {
      if(parent != null && parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
      fsm.setState(STATE.WAIT_READY);
      return FsmSystem.ACTION.END;
    }
    private void entryWaitReady(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      networkManager.endSync();
    }
    private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      // Logs the wait status once every 60 frames.
      if( 0 == ((++_count)%60) ) {
	Console.WriteLine( "ResyncState.execWaitReady host={0} stationCount={1} ready={2}", networkManager.isHost, networkManager.getStationCount(), networkManager.isReady );
      }
      
  
      if(!networkManager.isReady) { return FsmSystem.ACTION.END; }
      if(networkManager.isHost && null != parent ) {
	Console.WriteLine( "ResyncState startSetRoomInfo" );
	parent.startSetRoomInfo();
      }
      // With fewer than two stations the session is reopened before finishing, so new members can
      // join.
      if(networkManager.getStationCount() < CREATE_ROOM_STATION_MIN) {
	fsm.setState(STATE.WAIT_SUB_PROCESS);
      } else {
	fsm.setState(STATE.END);
      }
      return FsmSystem.ACTION.END;
    }
    private FsmSystem.ACTION execWaitSubProcess(FsmSystem fsm)
    {
      if(parent == null || parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
      fsm.setState(STATE.OPEN_ROOM);
      return FsmSystem.ACTION.END;
    }
    private void entryOpenRoom(FsmSystem fsm)
    {
      if(parent == null) { return; }
      parent.startOpenRoom();
    }
    private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
    {
      if(parent == null || parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
      fsm.setState(STATE.END);
      return FsmSystem.ACTION.END;
    }
    /// <summary>
    /// Rebuilds character select. With fewer than two stations it closes the waiting dialogs and
    /// returns to member waiting; otherwise it starts sync again.
    /// </summary>
    private void entryEnd(FsmSystem fsm)
    {
      if(parent == null || ui == null) { return; }
      parent.startOrUpdateCharacterSelect();
      var networkManager = NetworkManager.getInstance();
      if(networkManager.getStationCount() < CREATE_ROOM_STATION_MIN) {
	ui.closeWaitMemberDialog();
	ui.closeRandomMatchRoomSearch();
	ui.closeConnectDialog();
	parent.startWaitMembers();
      } else {
	parent.startSync();
      }
    }
  }

  /// <summary>
  /// Leaves the room after a cancel, a full room or a failed connection. It waits for any sub
  /// request, disconnects, waits for the network to return to started, then goes to the top or
  /// shows a notice first.
  /// </summary>
  private class DisconnectState : AbstractState,InternetReadyUI.IInteractionMsgReceiver
  {
    private struct STATE {
      public const string INIT = "init";
      public const string WAIT_UI = "waitUI";
      public const string WAIT_INFO_UPDATE = "waitInfoUpdate";

      public const string FOR_BACK_TO_TOP = "forBackToTop";
      public const string BY_ROOM_FULL = "byRoomFull";
      public const string BY_CONNECT_FAILED = "byConnectFailed";

      public const string END = "end";
    }
    private FsmSystem _fsm = new FsmSystem();
    /// <summary>
    /// Reason-to-branch table. execWaitInfoUpdate falls back to FOR_BACK_TO_TOP for any reason
    /// missing here.
    /// </summary>
    private static readonly Hashtable DISCONNECT_STATE_TBL = new Hashtable
    {
      { (int)DISCONNECT_REASON.FOR_BACK_TO_TOP,	STATE.FOR_BACK_TO_TOP },
      { (int)DISCONNECT_REASON.BY_ROOM_FULL,	STATE.BY_ROOM_FULL },
      { (int)DISCONNECT_REASON.BY_CONNECT_FAILED,	STATE.BY_CONNECT_FAILED },
    };

    public DisconnectState(string stateName, InternetReadyUI internetReadyUI, InetFreeReadyState parentState)
      :base(stateName, internetReadyUI, parentState) {
      _fsm.init(new IFsmState[] {
	  new FsmState(STATE.INIT),
	    new FsmState(STATE.WAIT_UI,		null,		execWaitUI),
	    new FsmState(STATE.WAIT_INFO_UPDATE, entryWaitInfoUpdate,		execWaitInfoUpdate),
	    new FsmState(STATE.FOR_BACK_TO_TOP,	entryDisconnect,	execForBackToTop),
	    new FsmState(STATE.BY_ROOM_FULL,	entryDisconnect,	execByRoomFull),
	    new FsmState(STATE.BY_CONNECT_FAILED,	entryDisconnect,	execByConnectFailed),
	    new FsmState(STATE.END),
	    });
    }
    public override void entry(FsmSystem fsm) { _fsm.setState(STATE.WAIT_INFO_UPDATE); }
    public override FsmSystem.ACTION execute(FsmSystem fsm)
    {
      _fsm.execute();
      return FsmSystem.ACTION.END;
    }
    public override void exit(FsmSystem fsm)
    {
      _fsm.setState(STATE.INIT);
      _fsm.execute();
      _fsm.execute();
    }
    public void onInteractionMsg( InternetReadyUI.INTERACTION_MSG msg ,  InternetReadyUI.IInteractionMsgParam param = null )
    {
      switch(msg) {
      case InternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:
	if( ui != null ) { ui.closeNoRoomNotification(); }
	if( parent != null ) { parent.backToTop(); }
	_fsm.setState(STATE.END);
	break;
      }
    }
    /// <summary>
    /// Close callback for the missed-connection notice: returns to the top and ends this state's
    /// inner FSM.
    /// </summary>
    public void onClose()
    {
      if( parent != null ) { parent.backToTop(); }
      _fsm.setState(STATE.END);
    }
    /// <summary>
    /// While a notice is shown, an invitation starts a new back-to-top disconnect.
    /// </summary>
    private FsmSystem.ACTION execWaitUI(FsmSystem fsm) {
      if( parent.isInvited ) {
	parent.startDisconnect( DISCONNECT_REASON.FOR_BACK_TO_TOP );
      }
      return FsmSystem.ACTION.END;
    }
    /// <summary>
    /// Only the back-to-top path shows the connect dialog during the disconnect; execForBackToTop
    /// closes it.
    /// </summary>
    private void entryWaitInfoUpdate(FsmSystem fsm)
    {
      if(ui != null && parent != null) {
	var reason = parent.getDisconnectReason();
	if(reason == DISCONNECT_REASON.FOR_BACK_TO_TOP) {
	  ui.showConnectDialog();
	}
      }
    }
    private FsmSystem.ACTION execWaitInfoUpdate(FsmSystem fsm)
    {
      if(parent != null && parent.isExecuteSubFsm()) { return FsmSystem.ACTION.END; }
      // 戻る処理に分岐する
      int reasonInt = 0;
      if( parent != null ) {
	reasonInt = (int)parent.getDisconnectReason();
      }
      if( DISCONNECT_STATE_TBL.ContainsKey( reasonInt ) ) {
        fsm.setState(  (string)DISCONNECT_STATE_TBL[ reasonInt ] );
      } else {
	fsm.setState(STATE.FOR_BACK_TO_TOP);
      }
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// All three disconnect branches share this entry.
    /// </summary>
    private void entryDisconnect(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      networkManager.disconnect(false);
    }

    private FsmSystem.ACTION execForBackToTop(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      if( !networkManager.isStarted ) { return FsmSystem.ACTION.END; }
      if(ui != null) { ui.closeConnectDialog(); }
      if(parent != null) { parent.backToTop(); }
      fsm.setState(STATE.END);
      return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// A full room, reached from SyncState when no index was assigned, shows a notice and waits.
    /// Confirming it returns to the top through DECIDE_ROOM_NOT_FOUND.
    /// </summary>
    private FsmSystem.ACTION execByRoomFull(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      if( !networkManager.isStarted ) { return FsmSystem.ACTION.END; }
      if( ui != null ) {
	ui.closeSearchingDialog();
	ui.showNoRoomNotification( 196 );
      }
      fsm.setState(STATE.WAIT_UI);
      return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// A failed connection closes the search, connect and extend dialogs, then shows a notice whose
    /// close runs onClose.
    /// </summary>
    private FsmSystem.ACTION execByConnectFailed(FsmSystem fsm)
    {
      var networkManager = NetworkManager.getInstance();
      if( !networkManager.isStarted ) { return FsmSystem.ACTION.END; }
      if( ui != null ) {
	ui.closeSearchingDialog();
	ui.closeConnectDialog();
        ui.closeSearchExtendDialog();
        ui.showMissConnectionNotification( onClose );
      }
      fsm.setState(STATE.WAIT_UI);
      return FsmSystem.ACTION.CONTINUE;
    }
  }
}
