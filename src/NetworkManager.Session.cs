/*
 * Runs the Steam-lobby network session through three state machines that Awake builds and Update
 * ticks each frame. The main machine _fsm covers start-up, lobby search, create and join, the
 * in-session transport states, disconnect and error recovery. _fsmSub tracks window focus, and
 * _fsmJoint moves the current room's members into a shared joint lobby and back.
 * _curTransportState points at either _stateSync or _stateClone, and most public calls check it
 * first. The _members table maps station indexes to Steam ids, and it is what the packet-sending
 * methods use to address peers.
 */
using UnityEngine;
using System;
using System.IO;

/// <summary>
/// 自動セッション管理クラス
/// </summary>
public partial class NetworkManager : SingletonBaseWithGameObject<NetworkManager>
{
    /// <summary>
    /// Acts only while in a room and only when the start parameters are INET with CLONE readiness.
    /// It fixes the stations on the current transport state, then puts the joint machine into
    /// JOINT_MATCH, whose entry starts the member migration.
    /// </summary>
    public void fixRoomMemberForJoint()
    {
        if (_curTransportState == null)
        {
            return;
        }
        if (!_curTransportState.isInRoom)
        {
            return;
        }

        // Every joint-related public call repeats this mode guard. Outside INET plus CLONE these
        // calls return without doing anything or reporting anything.
        if ((this._startParam.netType != NET_TYPE.INET) ||
            ((this._startParam.readyType != READY_TYPE.CLONE)))
        {
            return;
        }

        _curTransportState.fixStationsForJoint();

        this._fsmJoint.setState(JOINT_STATE.JOINT_MATCH);
    }

    /// <summary>
    /// Uses the same guards as fixRoomMemberForJoint but only fixes the stations, so no lobby
    /// migration is started.
    /// </summary>
    public void fixAllRoomMembers()
    {
        if (_curTransportState == null)
        {
            return;
        }
        if (!_curTransportState.isInRoom)
        {
            return;
        }

        if ((this._startParam.netType != NET_TYPE.INET) ||
            ((this._startParam.readyType != READY_TYPE.CLONE)))
        {
            return;
        }

        _curTransportState.fixAllStations();
    }

    /// <summary>
    /// Unlike the two calls above, this does not require being in a room. It clears the fixed
    /// stations on both transport states, whichever one is current.
    /// </summary>
    public void clearFixedRoomMember()
    {
        if (_curTransportState == null)
        {
            return;
        }

        if ((this._startParam.netType != NET_TYPE.INET) ||
            ((this._startParam.readyType != READY_TYPE.CLONE)))
        {
            return;
        }

        this._stateSync.clearFixedStations();
        this._stateClone.clearFixedStations();
    }

    /// <summary>
    /// Host only. The joint session argument is built before the joint machine switches, because
    /// the JOINT_MATCH entry passes _tmpJointSessionArg to the host's lobby list request and
    /// entryCreateJointSession reuses it.
    /// </summary>
    public void startGpJointRoom (ref RoomGameInfo roomInfo, RandomMatchSettings randomSettings, JOINT_TYPE jointType)
    {
        if (!this.isHost)
        {
            return;
        }
        if (_curTransportState == null)
        {
            return;
        }
        if (!_curTransportState.isInRoom)
        {
            return;
        }

        if ((this._startParam.netType != NET_TYPE.INET) ||
            ((this._startParam.readyType != READY_TYPE.CLONE)))
        {
            return;
        }

		uint gmid = 132;

        NetworkManager.getJointRoomArg(ref this._tmpJointSessionArg, ref roomInfo, randomSettings, gmid, jointType);

        // The player cap goes to both transport states so that it does not change when cloneToSync
        // or syncToClone swaps the current state.
        this.setPlayerMax (roomInfo.playerMax);
        this._fsmJoint.setState (JOINT_STATE.JOINT_MATCH);
    }

    /// <summary>
    /// Clearing _roomMigrating lets execLeaveJoint go on to disconnect. The END_JOINT entry then
    /// leaves the joint lobby and restores the backed-up member list.
    /// </summary>
    public void endJointRoom()
    {
        if (this._startParam.netType != NET_TYPE.INET)
        {
            return;
        }
        this._roomMigrating = false;
        this._fsmJoint.setState(JOINT_STATE.END_JOINT);
    }

    /// <summary>
    /// Copies data only while the main machine sits in the clone state, and leaves the machine
    /// there; cloneToSync performs the actual switch.
    /// </summary>
    public void cloneDataToSync()
    {
        if (!this._fsm.isState(_stateClone.name))
        {
            return;
        }
        this._stateSync.setCloneData(_stateClone);
    }

    public void syncDataToClone()
    {
        if (!this._fsm.isState(_stateSync.name))
        {
            return;
        }
        this._stateClone.setSyncData(_stateSync);
    }

    /// <summary>
    /// Also requires isReady. _curTransportState is updated before the machine switches, so the
    /// pointer and the active state name stay in step.
    /// </summary>
    public void cloneToSync()
    {
        if (!this._fsm.isState(_stateClone.name) || !this.isReady)
        {
            return;
        }
        this._curTransportState = this._stateSync;
        this._fsm.setState(_stateSync.name);
    }

    public void syncToClone()
    {
        if (!this._fsm.isState(_stateSync.name) || !this.isReady)
        {
            return;
        }
        this._curTransportState = this._stateClone;
        this._fsm.setState(_stateClone.name);
    }

    /// <summary>
    /// The host-data flag is set even when tmpCtrlEnables is null, and so is the room id. The copy
    /// is capped at the destination length: 8 incoming flags into a 6-entry buffer copies 6, while
    /// a 4-entry input overwrites the first 4 and leaves the rest unchanged.
    /// </summary>
    public void fixHostData(bool[] tmpCtrlEnables, uint tmpRoomId)
    {
        _stateSync.setFixHostData(true);
        if(tmpCtrlEnables != null) {
            int len = tmpCtrlEnables.Length;
            if(len > _tmpCtrlEnables.Length) {
                len = _tmpCtrlEnables.Length;
            }
            System.Array.Copy(tmpCtrlEnables, _tmpCtrlEnables, len);
        }
        this._tmpRoomId = tmpRoomId;
    }

    public void setFixHostDataDisable()
    {
        _stateSync.setFixHostData(false);
    }

    /// <summary>
    /// Always reads the sync state's result, even while the clone state is current.
    /// </summary>
    public bool allowGameUpdate()
    {
        return _stateSync.syncSucceed;
    }

    /// <summary>
    /// Does nothing when the current transport state forbids disconnecting. Leaving alone applies
    /// only in sync mode. In clone mode the clone state handles its own disconnect, and otherwise
    /// setStateDisconnect chooses between the leave-joint path and the plain disconnect path.
    /// </summary>
    public void disconnect(bool tryLeaveAlone = false)
    {
        if (!this._curTransportState.allowDisconnect)
        {
            return;
        }
        if (tryLeaveAlone && this.isSync)
        {
            _stateSync.startEndAlone();
        }
        else if (this.isClone)
        {
            _stateClone.disconnect();
        }
        else
        {
            this.setStateDisconnect();
        }
    }

    /// <summary>
    /// Returns the stored error without clearing it, so repeated calls report the same value until
    /// error handling resets it to NONE.
    /// </summary>
    public ERROR_TYPE showErrorApplet()
    {
        if(_error != ERROR_TYPE.NONE)
        {
            return _error;
        }
        return _error;
    }

    /// <summary>
    /// The literals here equal STATE_ERROR and STATE_ERROR_HANDLING. After switching, the machine
    /// is run once right away instead of waiting for the next Update.
    /// </summary>
    public void startErrorHandling()
    {
        if (!_fsm.isState("error"))
        {
            return;
        }
        _fsm.setState("errorHandling");
        _fsm.execute();
    }

	public void joinInvitedRoom () {
	}

	public void cancelInvitation () {
	}

	public void notifyInBattle (bool inBattle, int playerIndex = -1)
	{
	}

	public void notifyEndOfBattle ()
	{
	}

    /// <summary>
    /// Names of the main machine states registered in Awake. setState looks states up by these
    /// strings, so renaming one means changing every literal that repeats it, including the ones in
    /// startErrorHandling and the focus handlers.
    /// </summary>
    const string STATE_INIT = "init";
    const string STATE_STEAMWORKS_NETWORK_INIT = "steamworksNetworkInit";
    const string STATE_START_NETWORK = "start";
    const string STATE_STARTED = "started";
    const string STATE_RANDOM_MATCH = "randomMatch";
    const string STATE_DISCONNECT_FOR_RERANMOM_MATCH = "disconnectForRerandomMatch";
    const string STATE_SEARCH_SESSION_CRITERIA = "searchSessionByCriteria";
    const string STATE_SEARCH_SESSION_PRINCIPAL_ID = "searchSessionByPrincipalId";
    const string STATE_FRIEND_REQUEST_LOBBY_DATA = "friendRequestLobbyData";
    const string STATE_SEARCHED = "searched";
    const string STATE_CREATE_SESSION = "createSession";
    const string STATE_JOIN_SESSION = "joinSession";
    const string STATE_IN_SESSION = "inSession";
    const string STATE_LEAVE_JOINT = "leaveJoint";
    const string STATE_IN_FOCUS = "inFocus";
    const string STATE_OUT_FOCUS_COUNT = "outFocusCount";
    const string STATE_OUT_FOCUS_END = "outFocusEnd";
    const string STATE_DISCONNET = "disconnect";
    const string STATE_ERROR = "error";
    const string STATE_ERROR_HANDLING = "errorHandling";
    const string STATE_ERROR_RECOVERING = "errorRecovering";

	/// <summary>
	/// Releases the network resources before the singleton base class runs its own teardown.
	/// </summary>
	protected override void OnDestroy()
    {
        this.destroy ();
        base.OnDestroy();
    }

    #region OS フック

	/// <summary>
	/// The timing decides whether the OS event is ignored. SYNC timing skips it while the transport
	/// is mid-transfer, ROOM timing skips it when disconnecting is not allowed, and any other
	/// timing value falls through. The optional callback always fires before the chosen process
	/// runs.
	/// </summary>
	private void onDisconnectByOS ()
	{
		switch (_osHookInfo.timing) {
		case OSHookInfo.TIMING.SYNC :
			if (this._curTransportState.isTrans) {
				return;
			}
			break;
		case OSHookInfo.TIMING.ROOM :
			if (!this._curTransportState.allowDisconnect) {
				return;
			}
			break;
		}

		if (this._onDisconnectByOS != null) {
			this._onDisconnectByOS ();
		}

		switch (_osHookInfo.process) {
		// Follows the same clone-or-state-machine split as disconnect(), but without the
		// allowDisconnect check on this path.
		case OSHookInfo.PROCESS.DISCONNECT :
			if (this.isClone) {
				_stateClone.disconnect();
			}
			else {
				this.setStateDisconnect();
			}
			break;
		// Always goes through the sync state, whichever transport state is current.
		case OSHookInfo.PROCESS.END_ALONE :
			_stateSync.startEndAlone();
			break;
		}
	}

	private void onFocusOut ()
	{
        // Entering outFocusCount hands control to OutFocusCountState on the next _fsmSub tick in
        // Update.
        _fsmSub.setState ("outFocusCount");
	}

	private void onFocusIn ()
	{
        _fsmSub.setState ("inFocus");
	}

	// セッションのオプション要求セット関連

	private static void getRandMatchArg (ref CreateSessionSetting dst, ref RoomGameInfo roomInfo, RandomMatchSettings rndSettings, uint gameMode)
	{
		// roomInfo is passed by ref, so this zeroes the caller's room id as well as the one that
		// gets serialized.
		roomInfo.roomId = 0;
		// All of the argument builders serialize into the same static _tmpAppData buffer, so each
		// call overwrites the previous contents.
		roomInfo.serializeAppData (ref _tmpAppData);

		dst.setRoomGameInfo (roomInfo);
		dst.setGameMode((GAME_MODE) gameMode);
		dst.setRandomMatchSettings (rndSettings);
	}

	private static void getRoomIdMatchArg (ref CreateSessionSetting dst, ref RoomGameInfo roomInfo, RandomMatchSettings rndSettings, uint gameMode)
	{
		// Same as getRandMatchArg except that the caller's room id is kept.
		roomInfo.serializeAppData (ref _tmpAppData);

		dst.setRoomGameInfo (roomInfo);
        dst.setGameMode((GAME_MODE)gameMode);

        dst.setRandomMatchSettings (rndSettings);
	}

	/// <summary>
	/// Unity's integer Random.Range excludes its upper bound, so a generated id falls in 1 to
	/// INET_ROOM_ID_MAX minus 1 and is never 0. A roomId of 0 with setRoomId true gets a fresh id
	/// written back to the caller; an existing id such as 42 is kept.
	/// </summary>
	private static void getInetCreateRoomArg (ref CreateSessionSetting dst, ref RoomGameInfo roomInfo, RandomMatchSettings rndSettings, uint gameMode, bool setRoomId)
	{
		uint roomId = roomInfo.roomId;

		if (setRoomId && roomId == 0) {
            roomId = (uint) UnityEngine.Random.Range (1, NetworkManager.INET_ROOM_ID_MAX);
			roomInfo.roomId = roomId;
		}

        roomInfo.serializeAppData (ref _tmpAppData);

        // This is the only builder that clears dst before filling it; the others overwrite fields
        // on top of whatever dst already holds.
        dst.clear ();

        dst.setRoomGameInfo (roomInfo);
		dst.setGameMode((GAME_MODE) gameMode);
		dst.setRandomMatchSettings (rndSettings);
	}

	private static void getJointRoomArg (ref CreateSessionSetting dst, ref RoomGameInfo roomInfo, RandomMatchSettings rndSettings, uint gameMode, JOINT_TYPE jointType)
	{
		// Fills dst from the room info, mode and match settings the same way getRoomIdMatchArg
		// does.
		roomInfo.serializeAppData (ref _tmpAppData);

		dst.setRoomGameInfo (roomInfo);
		dst.setGameMode((GAME_MODE) gameMode);
		dst.setRandomMatchSettings (rndSettings);
	}

	private GAME_MODE getStdFreeGameMode ()
	{
		return GAME_MODE.STD_FREE;
	}

	private GAME_MODE getStdLeagueGameMode ()
	{
		return GAME_MODE.STD_LEAGUE;
	}

	private GAME_MODE getGpFreeGameMode ()
	{
		return GAME_MODE.GP_FREE;
	}

	private GAME_MODE getGpLeagueGameMode ()
	{
		return GAME_MODE.GP_LEAGUE;
	}

    #endregion

	#region エラー処理

    private bool checkChangeState()
    {
        return true;
    }

    /// <summary>
    /// Returns true on failure after moving the main machine to the error state. Unlike the other
    /// overloads, it leaves _error unchanged.
    /// </summary>
    private bool checkError(PiaPlugin.Result result, string msg)
    {
        if (result.IsSuccess())
        {
            return false;
        }
        _fsm.setState(STATE_ERROR);
        return true;
    }

    /// <summary>
    /// On failure it stores the Steam result in _errResult and copies its error type into _error
    /// before entering the error state, so entryErrorHandling can act on it. Entry methods ignore
    /// the return value; exec methods stop the current tick when it is true.
    /// </summary>
    private bool checkErrorSteam(SteamworksNetwork.Result result, string msg)
    {
        if (result.IsSuccess())
        {
            return false;
        }
        {
            this._errResult.setError (result);
            this._error = result.errorType;
        }
        _fsm.setState(STATE_ERROR);
        return true;
    }

    /// <summary>
    /// NONE counts as success; any other value is recorded and switches the main machine to error.
    /// </summary>
    private bool checkError(ERROR_TYPE errType, string msg)
    {
        if (errType == ERROR_TYPE.NONE)
        {
            return false;
        }
        _error = errType;
        _fsm.setState(STATE_ERROR);
        return true;
    }

    /// <summary>
    /// Both transport states get the same cap so that swapping between them does not change it.
    /// </summary>
    private void setPlayerMax(int max)
    {
        this._stateClone.setPlayerMax (max);
		this._stateSync.setPlayerMax (max);
    }

    /// <summary>
    /// While a migration is running or has finished joining, disconnect goes through leaveJoint,
    /// which holds until _roomMigrating is cleared. Otherwise it goes straight to the disconnect
    /// state.
    /// </summary>
    private void setStateDisconnect()
    {
        if (this.isRoomMigrating || this.isRoomJointed)
        {
            _fsm.setState(NetworkManager.STATE_LEAVE_JOINT);
        }
        else
        {
            _fsm.setState(NetworkManager.STATE_DISCONNET);
        }
    }

    #endregion

    #region Awake / Destroy / Update

    private void Awake()
    {
		// Both transport states are initialised before they are registered as main machine states.
		// The sync state is the default current state until execInSession or a swap changes it.
		this._stateClone.init(this);
		this._stateSync.init(this);

		this._curTransportState = this._stateSync;

        IFsmState[] states;
        // The two transport states are themselves machine states, so setState with their names
        // enters them directly. The search states share execSearchSession because both wait on the
        // same lobby list async state.
        states = new IFsmState[] {
		            new FsmState(STATE_INIT, null, null, null),
                    new FsmState(STATE_STEAMWORKS_NETWORK_INIT, new FsmState.Entry(this.entrySteamworksNetworkInit), new FsmState.Execute(this.execSteamworksNetworkInit), null),
                    new FsmState(STATE_START_NETWORK, new FsmState.Entry(this.entryStart), new FsmState.Execute(this.execStart), null),
		            new FsmState(STATE_STARTED, null, null, null),
		            new FsmState(STATE_RANDOM_MATCH, new FsmState.Entry(this.entryRandomMatch), new FsmState.Execute(this.execRandomMatch), null),
		            new FsmState(STATE_DISCONNECT_FOR_RERANMOM_MATCH , new FsmState.Entry(this.entryDisconnectForRerandomMatch), new FsmState.Execute(this.execDisconnectForRerandomMatch), null),
		            new FsmState(STATE_SEARCH_SESSION_CRITERIA, new FsmState.Entry(this.entrySearchSessionByCriteria), new FsmState.Execute(this.execSearchSession), null),
                    new FsmState(STATE_SEARCH_SESSION_PRINCIPAL_ID, new FsmState.Entry(this.entrySearchSessionByPrincipalId), new FsmState.Execute(this.execSearchSession), null),
		            new FsmState(STATE_FRIEND_REQUEST_LOBBY_DATA, new FsmState.Entry(this.entryFriendRequestLobbyData), new FsmState.Execute(this.execFriendRequestLobbyData), null),
		            new FsmState(STATE_SEARCHED, null, null, null),
		            new FsmState(STATE_CREATE_SESSION, new FsmState.Entry(this.entryCreateSession), new FsmState.Execute(this.execCreateSession), null),
                    new FsmState(STATE_JOIN_SESSION, new FsmState.Entry(this.entryJoinSession), new FsmState.Execute(this.execJoinSession), null),
		            new FsmState(STATE_IN_SESSION, null, new FsmState.Execute(this.execInSession), null),
				    _stateClone,
				    _stateSync,
		            new FsmState(STATE_LEAVE_JOINT, null, new FsmState.Execute(this.execLeaveJoint), null),
                    new FsmState(STATE_DISCONNET , new FsmState.Entry(this.entryDisconnect), new FsmState.Execute(this.execDisconnect), null),
		            new FsmState(STATE_ERROR, null, null, null),
                    new FsmState(STATE_ERROR_HANDLING , new FsmState.Entry(this.entryErrorHandling), new FsmState.Execute(this.execErrorHandling), null),
                    new FsmState(STATE_ERROR_RECOVERING , new FsmState.Entry(this.entryErrorRecovering), new FsmState.Execute(this.execErrorRecovering), null),
                };
        this._fsm.init(states);

        states = new IFsmState[] {
                            new FsmState(STATE_IN_FOCUS, null, null, null),
                            new OutFocusCountState(STATE_OUT_FOCUS_COUNT, this),
                            new FsmState(STATE_OUT_FOCUS_END, null, null, null),
			};
        this._fsmSub.init(states);

        // The capacity of 9 matches the nine states added below.
        this._fsmJoint.init(9);

		// add returns each state's id, and these ids are assigned into the JOINT_STATE fields here
		// at runtime. Any setState call that uses a JOINT_STATE value therefore depends on Awake
		// having run first.
		JOINT_STATE.INIT              = _fsmJoint.add (new FsmState ("init", null, null, null));
		JOINT_STATE.JOINT_MATCH       = _fsmJoint.add (new FsmState ("jointMatch", new FsmState.Entry(this.entryJointMatch), new FsmState.Execute(this.execJointMatch), null));
		JOINT_STATE.CREATE_JOINT_SESSION = _fsmJoint.add (new FsmState ("createJointSession", new FsmState.Entry(this.entryCreateJointSession), new FsmState.Execute(this.execCreateJointSession), null));
		JOINT_STATE.CLIENT_JOINT_WAIT = _fsmJoint.add (new FsmState ("clientJointWait", new FsmState.Entry(this.entryClientJointWait), new FsmState.Execute(this.execClientJointWait), null));
		JOINT_STATE.JOINT_SESSION        = _fsmJoint.add (new FsmState ("jointSession", new FsmState.Entry(this.entryJointSession), new FsmState.Execute(this.execJointSession), null));
		JOINT_STATE.LOBBY_JOINT_WAIT = _fsmJoint.add (new FsmState ("LobbyJointWait", new FsmState.Entry(this.entryLobbyJointWait), new FsmState.Execute(this.execLobbyJointWait), null));
		JOINT_STATE.JOINT_GUEST_COUNT_WAIT = _fsmJoint.add (new FsmState ("jointGuestCountWait", new FsmState.Entry(this.entryJointGuestCountWait), new FsmState.Execute(this.execJointGuestCountWait), null));
		JOINT_STATE.ALL_JOINT_WAIT = _fsmJoint.add (new FsmState ("allJointWait", new FsmState.Entry(this.entryAllJointWait), new FsmState.Execute(this.execAllJointWait), null));
		JOINT_STATE.END_JOINT = _fsmJoint.add (new FsmState ("endJoint", new FsmState.Entry(this.entryEndJoint), new FsmState.Execute(this.execEndJoint), null));
		_fsmJoint.execute ();
    }

    /// <summary>
    /// Runs the focus machine, then the Steam network pump, then the sync state update, then the
    /// main machine, then the joint machine. The pump runs before the machines whose exec methods
    /// poll its async states.
    /// </summary>
    private void Update()
    {
        // When _enable is false, everything stops, including the Steam pump and both transport
        // states.
        if (!_enable)
            return;

        this._fsmSub.execute();

        _steamworksNetwork.steamworksNetworkUpdate();

		this._stateSync.update (false);
        
        this._fsm.execute();

		this._fsmJoint.execute ();
    }

    /// <summary>
    /// Shared by OnDestroy and entryErrorRecovering. Both transport states are reset and lose their
    /// send and receive callbacks, the OS-disconnect callback is dropped, and the Steam network
    /// layer is finalized.
    /// </summary>
    private void destroy()
    {
        this._stateSync.reset ();
        this._stateClone.reset ();

		this._stateSync.setRecieveCBs(null);
		this._stateSync.setSendCBs(null);
		this._stateClone.setRecieveCBs(null);
        this._stateClone.setSendCBs(null);

		this._onDisconnectByOS = null;

        this._steamworksNetwork.finalize ();

    }

    #endregion

    #region メインステートマシン

    private void entrySteamworksNetworkInit(FsmSystem fsm)
    {
        _steamworksNetwork.init();
    }

    /// <summary>
    /// Steam initialisation is started in the entry, and this moves on to the start state on the
    /// first tick with no completion check.
    /// </summary>
    FsmSystem.ACTION execSteamworksNetworkInit(FsmSystem fsm)
    {
        fsm.setState(NetworkManager.STATE_START_NETWORK);

        return FsmSystem.ACTION.END;
    }

    private void entryStart(FsmSystem fsm)
    {
        this._roomMigrating = false;
    }

    /// <summary>
    /// After STARTED the machine stays idle, since that state has no handlers, until a caller sets
    /// a search, match or create state.
    /// </summary>
    FsmSystem.ACTION execStart(FsmSystem fsm)
    {
        if (!this.checkChangeState())
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState(NetworkManager.STATE_STARTED);

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// An index of -1 goes into the join that follows if lobbies are found. The lobby list request
    /// uses _tmpCreateSessionArg, so that argument must be filled before this state is entered.
    /// </summary>
    private void entryRandomMatch(FsmSystem fsm)
    {
        this._tmpJointSessionIndex = -1;
        this._tmpResultSteam = _steamworksNetwork.requestLobbyList(_tmpCreateSessionArg, false);
        this.checkErrorSteam(this._tmpResultSteam, "Network manager start random match is failed.");
    }

    /// <summary>
    /// Polls each tick until the lobby list request completes. One or more results leads to
    /// joining, and zero results leads to creating a new lobby with the same argument.
    /// </summary>
    FsmSystem.ACTION execRandomMatch(FsmSystem fsm)
    {
        if (!this.checkChangeState())
        {
            return FsmSystem.ACTION.END;
        }

        if(!_steamworksNetwork.getRequestLobbyListAsyncState().isCompleted) {
            return FsmSystem.ACTION.END;
        }

        if (_steamworksNetwork.getLobbyListCount() > 0)
        {
            fsm.setState(NetworkManager.STATE_JOIN_SESSION);
        }
        else
        {
            fsm.setState(NetworkManager.STATE_CREATE_SESSION);
        }

        return FsmSystem.ACTION.END;
    }

    private void entryDisconnectForRerandomMatch(FsmSystem fsm)
    {
    }

    /// <summary>
    /// Goes straight back to random matching on the next tick, and the entry of that state issues a
    /// new lobby list request.
    /// </summary>
    FsmSystem.ACTION execDisconnectForRerandomMatch(FsmSystem fsm)
    {
        fsm.setState(NetworkManager.STATE_RANDOM_MATCH);
        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Both search entries issue the same friend search request and then share execSearchSession.
    /// </summary>
    private void entrySearchSessionByCriteria(FsmSystem fsm)
    {
        this._tmpResultSteam = _steamworksNetwork.requestFriendSearch();
        this.checkErrorSteam(this._tmpResultSteam, "Network manager start search session by criteria is failed.");
    }

    private void entrySearchSessionByPrincipalId(FsmSystem fsm)
    {
        this._tmpResultSteam = _steamworksNetwork.requestFriendSearch();
        this.checkErrorSteam(this._tmpResultSteam, "Network manager start search session by criteria is failed.");
    }

    /// <summary>
    /// Waits on the lobby list async state, the same one random matching polls, and then asks for
    /// the data of the lobbies found.
    /// </summary>
    FsmSystem.ACTION execSearchSession(FsmSystem fsm)
    {
        if (!_steamworksNetwork.getRequestLobbyListAsyncState().isCompleted)
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState(NetworkManager.STATE_FRIEND_REQUEST_LOBBY_DATA);

        return FsmSystem.ACTION.END;
    }

    private void entryFriendRequestLobbyData(FsmSystem fsm)
    {
        this._tmpResultSteam = _steamworksNetwork.friendRequestLobbyData();
        this.checkErrorSteam(this._tmpResultSteam, "Network manager start request lobby data failed.");
    }

    /// <summary>
    /// Once the lobby data arrives, the friend lobby list is built and the machine rests in
    /// SEARCHED, which has no handlers.
    /// </summary>
    FsmSystem.ACTION execFriendRequestLobbyData(FsmSystem fsm)
    {
        if (!_steamworksNetwork.getLobbyDataRequestAsyncState().isCompleted)
        {
            return FsmSystem.ACTION.END;
        }
        _steamworksNetwork.createFriendLobbyDataList();

        fsm.setState(NetworkManager.STATE_SEARCHED);

        return FsmSystem.ACTION.END;
    }

    private void entryCreateSession(FsmSystem fsm)
    {
        this._tmpResultSteam = _steamworksNetwork.createLobbyAsync(_tmpCreateSessionArg, false);
        this.checkErrorSteam(this._tmpResultSteam, "Network manager start create session failed.");
    }

    /// <summary>
    /// A failed create leaves the machine in the error state set by checkErrorSteam. Success moves
    /// to inSession and returns CONTINUE, as the other successful hand-offs into and out of
    /// inSession do, while the waiting paths return END.
    /// </summary>
    FsmSystem.ACTION execCreateSession(FsmSystem fsm)
    {
        if (!_steamworksNetwork.getCreateSessionAsyncState().isCompleted)
        {
            return FsmSystem.ACTION.END;
        }

        this._tmpResultSteam = _steamworksNetwork.getCreateSessionAsyncState().result;
        if (this.checkErrorSteam(this._tmpResultSteam, "Network manager create session failed."))
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState(NetworkManager.STATE_IN_SESSION);

        return FsmSystem.ACTION.CONTINUE;
    }

    private void entryJoinSession(FsmSystem fsm)
    {
        // Uses the index set by entryRandomMatch, -1, together with a Nil lobby id and the
        // non-joint flag.
        this._tmpResultSteam = _steamworksNetwork.joinLobbyAsync(this._tmpJointSessionIndex, Steamworks.CSteamID.Nil , false);
        this.checkErrorSteam(this._tmpResultSteam, "Network manager start join session failed.");
    }

    /// <summary>
    /// Mirrors execCreateSession. It polls the join async state, routes a failure to error, and
    /// continues into inSession on success.
    /// </summary>
    FsmSystem.ACTION execJoinSession(FsmSystem fsm)
    {
        SteamworksNetwork.AsyncState lobbyJoinAsyncState = _steamworksNetwork.getLobbyJoinAsyncState();
        if (!lobbyJoinAsyncState.isCompleted)
        {
            return FsmSystem.ACTION.END;
        }

        this._tmpResultSteam = lobbyJoinAsyncState.result;
        if (this.checkErrorSteam(this._tmpResultSteam, "Network manager join session failed."))
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState(NetworkManager.STATE_IN_SESSION);

        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// READY_TYPE chooses the transport state, and any unlisted type falls back to sync. The
    /// machine then enters the state named after the chosen object, so the state name and
    /// _curTransportState agree.
    /// </summary>
    FsmSystem.ACTION execInSession(FsmSystem fsm)
    {
        switch (this._startParam.readyType) {
            case READY_TYPE.SYNC :
                this._curTransportState = this._stateSync;
                break;
            case READY_TYPE.CLONE :
				this._curTransportState = this._stateClone;
                break;
            default:
                this._curTransportState = this._stateSync;
                break;
        }
        Debug.Log("_curTransportState.name -> " + this._curTransportState.name);
        fsm.setState(this._curTransportState.name);
        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Holds here every tick while a migration is in progress. Once endJointRoom or
    /// execAllJointWait clears the flag, it proceeds to the normal disconnect.
    /// </summary>
    FsmSystem.ACTION execLeaveJoint(FsmSystem fsm)
    {
        if (this.isRoomMigrating)
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState(NetworkManager.STATE_DISCONNET);

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// The timer is reset here so that each disconnect waits a full second again.
    /// </summary>
    private void entryDisconnect(FsmSystem fsm)
    {
        this._disconnectWaitTime = 0;
        _tmpResultSteam = _steamworksNetwork.disconnectLobby();
        this.checkErrorSteam(_tmpResultSteam, "Network manager start disconnect failed.");
    }

    FsmSystem.ACTION execDisconnect(FsmSystem fsm)
    {
        if (!this.checkChangeState())
        {
            return FsmSystem.ACTION.END;
        }

        // Adds frame time until one second has passed. At 0.016 s per frame, 62 frames give 0.992
        // and keep waiting, and the 63rd reaches 1.008 and restarts the network start state.
        this._disconnectWaitTime += Time.deltaTime;
        if (this._disconnectWaitTime < 1f)
        {
            return FsmSystem.ACTION.END;
        }
        this._disconnectWaitTime = 0;

        fsm.setState(NetworkManager.STATE_START_NETWORK);

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Acts on the error recorded by checkErrorSteam or checkError. NEX_ERROR is cleared and end()
    /// is called. LOST_SYNC and ROOM_MAX are cleared and routed to a disconnect. Any other type is
    /// left in _error.
    /// </summary>
    void entryErrorHandling(FsmSystem fsm)
    {

        switch (this._error)
        {
            case ERROR_TYPE.NEX_ERROR:
                _error = ERROR_TYPE.NONE;

                this.end();
                break;

            case ERROR_TYPE.LOST_SYNC:
            case ERROR_TYPE.ROOM_MAX:

                _error = ERROR_TYPE.NONE;
                this.setStateDisconnect ();

                return;
        }
    }

    /// <summary>
    /// When it runs, it sends the machine back to Steam initialisation, and from there to the start
    /// state.
    /// </summary>
    FsmSystem.ACTION execErrorHandling(FsmSystem fsm)
    {
        fsm.setState(NetworkManager.STATE_STEAMWORKS_NETWORK_INIT);

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Tears down the transport states and the Steam layer through destroy, and the exec then parks
    /// the machine in init, which has no handlers.
    /// </summary>
    private void entryErrorRecovering(FsmSystem fsm)
    {
        this.destroy();
    }

    FsmSystem.ACTION execErrorRecovering(FsmSystem fsm)
    {
        fsm.setState(NetworkManager.STATE_INIT);

        return FsmSystem.ACTION.END;
    }

    #endregion メインステートマシン

	#region ジョイント ステートマシン

	/// <summary>
	/// Marks the migration as started and ends the clone state. If the local player is not in a
	/// room, it drops back to INIT.
	/// </summary>
	private void entryJointMatch(FsmSystem fsm)
	{
		this._roomMigrating = true;
		this._roomJointed = false;

		endClone ();

		if (!this.isInRoom) {
			fsm.setState (JOINT_STATE.INIT);
			return;
		}

		// 再接続メンバー確定開始

		backupLobbyMember ();

		// The expected member count starts at the size of the current lobby; the host adds the
		// joint lobby's size once a lobby is found.
		this._jointMemberCount = _steamworksNetwork.getLobbyMemberCount ();
		this._jointLobbyId = Steamworks.CSteamID.Nil;
		this._jointGuestMemberCountSend = false;

		startReceiveJointGuestMemberCount ();

		this._tmpJointSessionIndex = -1;

		clearMember ();

		// The host searches for a joint lobby with the joint argument, while guests wait for the
		// host to send them a lobby id.
		if (this.isHost) {
			this._tmpResultSteam = _steamworksNetwork.requestLobbyList (this._tmpJointSessionArg, true);
			this.checkErrorSteam(this._tmpResultSteam, "Network manager start joint match is failed.");
		} else {
			startReceiveJointLobbyIdWait ();

			fsm.setState (JOINT_STATE.CLIENT_JOINT_WAIT);
		}
	}

	/// <summary>
	/// Host only. If no joint lobby is found, the host creates one; otherwise it joins the found
	/// lobby.
	/// </summary>
	FsmSystem.ACTION execJointMatch(FsmSystem fsm)
	{
		if (!_steamworksNetwork.getRequestLobbyListAsyncState().isCompleted)
		{
			return FsmSystem.ACTION.END;
		}

		if (_steamworksNetwork.getLobbyListCount() == 0)
		{
			// ジョイント検索失敗
			fsm.setState (JOINT_STATE.CREATE_JOINT_SESSION);
		} else {
			this._jointLobbyId = _steamworksNetwork.getJointLobbyId ();

			// The message is one byte followed by the 8-byte lobby id, 9 bytes in all.
			MemoryStream mem = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(mem);

			writer.Write((byte) 3);
			writer.Write ((ulong) this._jointLobbyId);
			byte[] msg = mem.ToArray();

			// The id goes to every backed-up member except Nil slots and the local player.
			for (int i = 0; i < 6; i++) {
				Steamworks.CSteamID id = this.getBackupLobbyMember (i);
				if (id != Steamworks.CSteamID.Nil && id != SingletonBaseWithGameObject<SteamManager>.getInstance ().getSteamID ()) {
					sendPacket (id, msg, msg.Length);
				}
			}

			// For example, 3 members in the current lobby and 2 in the found lobby give an
			// expected count of 5. The flag set here sends the host to LOBBY_JOINT_WAIT after it
			// joins.
			this._jointMemberCount += _steamworksNetwork.getJointLobbyMemberCount ();
			this._jointGuestMemberCountSend = true;

			fsm.setState (JOINT_STATE.JOINT_SESSION);
		}

		return FsmSystem.ACTION.END;
	}

	private void entryCreateJointSession(FsmSystem fsm)
	{
		this._tmpResultSteam = _steamworksNetwork.createLobbyAsync(_tmpJointSessionArg, true);
		this.checkErrorSteam(this._tmpResultSteam, "Network manager start create session failed.");
	}

	/// <summary>
	/// On failure the main machine is already in error, and the joint machine returns to INIT. On
	/// success the host marks itself as in the host lobby and sends the new lobby id to the
	/// backed-up members in the same 9-byte layout.
	/// </summary>
	FsmSystem.ACTION execCreateJointSession(FsmSystem fsm)
	{
		if (!_steamworksNetwork.getCreateSessionAsyncState().isCompleted)
		{
			return FsmSystem.ACTION.END;
		}

		this._tmpResultSteam = _steamworksNetwork.getCreateSessionAsyncState().result;
		if (this.checkErrorSteam(this._tmpResultSteam, "Network manager create session failed."))
		{
			fsm.setState (JOINT_STATE.INIT);
			return FsmSystem.ACTION.END;
		}

		// 自分自身情報設定
		this.setMemberIsInHostLobby (SingletonBaseWithGameObject<SteamManager>.getInstance ().getSteamID (), true);

		// lobby join 情報送信 -> ルームゲストメンバー
		MemoryStream mem = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(mem);

		writer.Write((byte) 3);
		writer.Write((ulong) _steamworksNetwork.getLobbyId());
		byte[] msg = mem.ToArray();

		for (int i = 0; i < 6; i++) {
			Steamworks.CSteamID id = this.getBackupLobbyMember (i);
			if (id != Steamworks.CSteamID.Nil && id != SingletonBaseWithGameObject<SteamManager>.getInstance ().getSteamID ()) {
				sendPacket (id, msg, msg.Length);
			}
		}

		// A host that created the lobby waits for the guest count instead of checking connections
		// itself.
		fsm.setState (JOINT_STATE.JOINT_GUEST_COUNT_WAIT);

		return FsmSystem.ACTION.END;
	}

	private void entryClientJointWait(FsmSystem fsm)
	{
	}

	/// <summary>
	/// Guests poll each tick until a lobby id has been received, then join that lobby.
	/// </summary>
	FsmSystem.ACTION execClientJointWait(FsmSystem fsm)
	{
		// lobby join 情報待ち
		if (isReceiveJointLobbyIdWait ()) {
			this._jointLobbyId = getReceiveJointLobbyId ();
			fsm.setState (JOINT_STATE.JOINT_SESSION);
		}
		return FsmSystem.ACTION.END;
	}

	private void entryJointSession(FsmSystem fsm)
	{
		// Passes the lobby id received or found, with the joint flag set, instead of the Nil id
		// that an ordinary join uses.
		this._tmpResultSteam = _steamworksNetwork.joinLobbyAsync(this._tmpJointSessionIndex, this._jointLobbyId , true);
		this.checkErrorSteam(this._tmpResultSteam, "Network manager start join session failed.");
	}

	/// <summary>
	/// On a join failure only the main machine changes, to error, and this state returns without
	/// picking a next joint state.
	/// </summary>
	FsmSystem.ACTION execJointSession(FsmSystem fsm)
	{
		SteamworksNetwork.AsyncState lobbyJoinAsyncState = _steamworksNetwork.getLobbyJoinAsyncState();
		if (!lobbyJoinAsyncState.isCompleted)
		{
			return FsmSystem.ACTION.END;
		}
		this._tmpResultSteam = lobbyJoinAsyncState.result;
		if (this.checkErrorSteam(this._tmpResultSteam, "Network manager join session failed."))
		{
			return FsmSystem.ACTION.END;
		}

		// 自分自身情報設定
		this.setMemberIsInHostLobby (SingletonBaseWithGameObject<SteamManager>.getInstance ().getSteamID (), true);

		// A host that joined a found lobby confirms the connections itself. Guests, whose flag was
		// reset in entryJointMatch, wait for the member count to arrive.
		if (this._jointGuestMemberCountSend) {
			fsm.setState (JOINT_STATE.LOBBY_JOINT_WAIT);
		} else {
			fsm.setState (JOINT_STATE.JOINT_GUEST_COUNT_WAIT);
		}

		return FsmSystem.ACTION.END;
	}

	private void entryLobbyJointWait(FsmSystem fsm)
	{
	}

	/// <summary>
	/// Polls until the connected count exactly equals the expected count. It then sends a 5-byte
	/// message, one byte and the uint count, to every other member of the current lobby.
	/// </summary>
	FsmSystem.ACTION execLobbyJointWait(FsmSystem fsm)
	{
		// ロビー参加者接続確定
		if (this._jointMemberCount == this.getMemberIsConnectCount ()) {
			// 再接続情報送信 -> ロビー参加者
			MemoryStream mem = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(mem);

			writer.Write((byte) 4);
			writer.Write((uint) this._jointMemberCount);
			byte[] msg = mem.ToArray();

			for (int i = 0; i < _steamworksNetwork.getLobbyMemberCount(); i++) {
				Steamworks.CSteamID id = _steamworksNetwork.getLobbyMemberByIndex (i);
				if (id != Steamworks.CSteamID.Nil && id != SingletonBaseWithGameObject<SteamManager>.getInstance ().getSteamID ()) {
					sendPacket (id, msg, msg.Length);
				}
			}

			fsm.setState (JOINT_STATE.ALL_JOINT_WAIT);
		}
		return FsmSystem.ACTION.END;
	}

	private void entryJointGuestCountWait(FsmSystem fsm)
	{
	}

	/// <summary>
	/// The received count replaces the local estimate before the wait for every member to connect.
	/// </summary>
	FsmSystem.ACTION execJointGuestCountWait(FsmSystem fsm)
	{
		// ルームゲスト参加者人数情報待ち
		if (isReceiveJointGuestMemberCount ()) {
			this._jointMemberCount = getReceiveJointGuestMemberCount ();

			fsm.setState (JOINT_STATE.ALL_JOINT_WAIT);
		}
		return FsmSystem.ACTION.END;
	}

	private void entryAllJointWait(FsmSystem fsm)
	{
	}

	/// <summary>
	/// When every expected member is connected, all six backup slots are marked as in the host
	/// lobby. Clearing _roomMigrating and setting _roomJointed then sends later disconnects through
	/// leaveJoint.
	/// </summary>
	FsmSystem.ACTION execAllJointWait(FsmSystem fsm)
	{
		// 再接続確定待ち
		if (this._jointMemberCount == this.getMemberIsConnectCount ()) {
			// ルームメンバー情報確定
			for (int i = 0; i < 6; i++) {
				Steamworks.CSteamID id = this.getBackupLobbyMember (i);
				this.setMemberIsInHostLobby (id , true);
			}

			this._roomMigrating = false;
			this._roomJointed = true;

			// 再接続終了
			fsm.setState (JOINT_STATE.INIT);
		}
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Leaves the joint lobby and brings back the member list saved by backupLobbyMember.
	/// </summary>
	private void entryEndJoint(FsmSystem fsm)
	{
		_steamworksNetwork.jointLobbyLeave ();

		this.restoreLobbyMember ();
	}

	/// <summary>
	/// Waits until the connected member count matches the lobby's member count before returning to
	/// INIT.
	/// </summary>
	FsmSystem.ACTION execEndJoint(FsmSystem fsm)
	{
		if (_steamworksNetwork.getLobbyMemberCount () == this.getMemberIsConnectCount ()) {
			fsm.setState (JOINT_STATE.INIT);
		}

		return FsmSystem.ACTION.END;
	}

 	#endregion ジョイント ステートマシン

    #region セッションクラス

    private void clearMember()
    {
        // Covers six slots; the null check only skips slots that are already empty.
        for (int i = 0; i < 6; i++)
        {
            if (_members[i] == null)
                continue;

            _members[i] = null;
        }
    }

    /// <summary>
    /// Adding an id that is already present returns true and changes nothing. Otherwise the member
    /// takes the first null slot: with slots A, empty, B, a new member goes to index 1. A full
    /// table returns false.
    /// </summary>
    private bool addMember(Steamworks.CSteamID id , bool jointMatch = false)
    {
        foreach(Member member in _members)
        {
            if (member == null)
                continue;
            if (member.RoomMemberId != id)
                continue;

            return true;
        }

        int index;
        for (index = 0; index < _members.Length; index++)
        {
            if (_members[index] == null)
                break;
        }
        if (index == _members.Length)
        {
            return false;
        }

		Member info = new Member();
		info.RoomMemberId = id;
		info.IsMe = _steamworksNetwork.isMe (id);
		info.IsOwner = _steamworksNetwork.isOwner (id);

        info.IsConnection = false;
        info.IsInHostLobby = false;
        
        info._steamPing._allow = false;
        info._steamPing._currentRTT = 0;
        info._steamPing._lastPingTime = 0;
        info._steamPing._waitingForPong = false;

        _members [index] = info;

        // The local player counts as connected from the start, so getMemberIsConnectCount includes
        // them without any handshake.
        if (info.IsMe) {
            info.IsConnection = true;
        }

        return true;
    }

    /// <summary>
    /// Only the first matching slot is cleared. If that member owned the lobby, every remaining
    /// member's IsOwner is refreshed from the Steam layer. The method returns true even when the id
    /// was not found.
    /// </summary>
    private bool removeMember(Steamworks.CSteamID id)
    {
		bool isOwner = false;
		for (int i = 0; i < _members.Length; i++)
        {
			if (_members [i] != null && _members [i].RoomMemberId == id) {
				isOwner = _members [i].IsOwner;
                _members[i].RoomMemberId = Steamworks.CSteamID.Nil;
				_members[i] = null;

				break;
			}
		}

		if (isOwner) {
			for (int i = 0; i < _members.Length; i++) {
				if (_members [i] != null && _members [i].RoomMemberId != Steamworks.CSteamID.Nil) {
					_members [i].IsOwner = _steamworksNetwork.isOwner (_members [i].RoomMemberId);
				}
			}
		}

        return true;
    }

    /// <summary>
    /// Updates only the first member with this id; an unknown id is ignored.
    /// </summary>
    private void setMemberIsInHostLobby(Steamworks.CSteamID id , bool flag)
    {
        foreach (Member info in _members)
        {
            if (info == null)
                continue;

            if (info.RoomMemberId == id)
            {
                info.IsInHostLobby = flag;
                break;
            }
        }
    }

    private void setMemberIsConnection (Steamworks.CSteamID id, bool flag)
    {
        foreach (Member info in _members)
        {
            if (info == null)
                continue;

            if (info.RoomMemberId == id)
            {
                info.IsConnection = flag;
                break;
            }
        }
    }
    #endregion

    #region 送受信関数
    /// <summary>
    /// True when the slot holds a member. An index outside the array throws
    /// IndexOutOfRangeException.
    /// </summary>
    public bool isSendable (int stationIndex)
	{
		Member[] members = getMember ();
		Member info = members [stationIndex];
		if (info != null) {
			return true;
		}
		return false;
	}

    /// <summary>
    /// An empty slot sends nothing and gives no signal to the caller.
    /// </summary>
    public void sendPacketToStation(int stationIndex, byte[] packet, int length)
    {
		Member[] members = getMember ();
		Member info = members [stationIndex];
		if (info != null) {
            sendPacket(info.RoomMemberId, packet, length);
        }
    }
    /// <summary>
    /// Sends to every occupied slot, including the local member's slot when it is filled.
    /// </summary>
    public void sendPacketToAll(byte[] packet, int length)
    {
		Member[] members = getMember ();

		for (int s = 0; s < members.Length; s++) {
			if (members [s] != null) {
				sendPacket (members [s].RoomMemberId, packet, length);
			}
		}
    }
    #endregion

    private NetworkManager.Member[] getMember()
    {
        return this._members;
    }

	/// <summary>
	/// Returns null when no member carries this id.
	/// </summary>
	private Member getMemberSteamId (Steamworks.CSteamID id)
	{
		Member member = null;
		foreach (Member info in _members) {
			if (info == null) {
				continue;
			}
			if (info.RoomMemberId == id) {
				member = info;
				break;
			}
		}
		return member;
	}

    /// <summary>
    /// Counts slots that are occupied and whose id is not Nil.
    /// </summary>
    private int getMemberCount()
    {
        int cnt = 0;
        for(int i = 0; i < this._members.Length; i++) {
            if(this._members[i] != null && 
                this._members[i].RoomMemberId != Steamworks.CSteamID.Nil){
                cnt++;
            }
        }
        return cnt;
    }
}
