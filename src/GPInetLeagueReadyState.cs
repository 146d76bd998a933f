/*
 * Runs the online league lobby as a set of nested state machines. It starts a random match search,
 * waits for the station count to settle, clones the session, runs team character select with a
 * countdown, and then moves to the battle scene. The outer class owns the top-level FsmSystem, a
 * SubProcess machine for room open, close and info requests, and the network send and receive
 * callbacks that fill a six-slot table of other players' data. Each top-level state is a nested
 * class with its own inner machine that calls back into the outer class's private helpers. The
 * outer and inner state indices are packed into one byte that every station sends, so stations can
 * tell whether the others have reached the same step.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Serves as one state of a scene-level machine (name, init, entry, execute, exit). It also
/// receives UI interaction messages and forwards each one to whichever top-level state is current.
/// </summary>
public class GPInetLeagueReadyState : IFsmState, GPInternetReadyUI.IInteractionMsgReceiver
{
	// ReSharper disable InconsistentNaming

	private readonly State STATE;

	/// <summary>
	/// Seconds the station count must stay unchanged in ReadyForRandom before cloning starts.
	/// </summary>
	private const float WAIT_STABILIZE_TIME = 3.0f;
	/// <summary>
	/// Teammates may share a status id equal to this value. Any other status id shared by two
	/// players on the same team stops getPlayersStatus from allowing a move on.
	/// </summary>
	private const int DEFAULT_STATUS_ID = 1;

	/// <summary>
	/// Minimum station count for a match to go ahead. It is also the number of teams, because
	/// getTeamIndex and getMemberIndex divide player indices by it.
	/// </summary>
	private const int CREATE_ROOM_STATION_MIN = 2;
	/// <summary>
	/// Slot count for the room: two teams of TEAM_MEMBER_MAX each. Timed character select and the
	/// battle step both need the station count to reach this value.
	/// </summary>
	private const int PLAYER_MAX = 6;
	/// <summary>
	/// Players per station. onSendCtrlEnable enables control only for sub-indices below it, and
	/// setSettingFromRecieveDataAndRoomInfo stores it as the per-station member count.
	/// </summary>
	private const int PLAYER_COUNT_IN_STATION = 1;
	private const int TEAM_MEMBER_MAX = 3;

	/// <summary>
	/// Delay per member index before a player's random character pick; see
	/// entryPreRandomSelectCharacter.
	/// </summary>
	private const float RANDOM_SELECT_CHARACTER_TIME = 3.0f;
	/// <summary>
	/// Interval at which the placeholder character changes while a random pick is pending.
	/// </summary>
	private const float UPDATE_RANDOM_DISP_CHARACTER_TIME = 0.1f;
	private const float RANDOM_SELECT_CHARACTER_POST_WAIT_TIME = 3.0f;

	/// <summary>
	/// Built-in character ids from MIN up to, but not including, MAX are candidates for random
	/// picks, and _tmpSelectedCharacters holds one flag per id.
	/// </summary>
	private const int RANDOM_CHARA_ID_MIN = 0;
	private const int RANDOM_CHARA_ID_MAX = 8;
	private const int RANDOM_CHARA_ID_RANGE = 8;

	private const int DEFAULT_CASSETTE_INDEX = 0;

	/// <summary>
	/// Seconds without any received network data before the lobby disconnects and goes back to the
	/// top.
	/// </summary>
	private const float TIMEOUT_DISCONNECT_TIME = 5.0f;

	// ReSharper restore InconsistentNaming

	private string _stateName = string.Empty;

	/// <summary>
	/// Many methods check the scene and UI for null before using them, and then skip their UI or
	/// scene work.
	/// </summary>
	private GPInternetReadyScene _scene = null;
	private GPInternetReadyUI _ui = null;

	/// <summary>
	/// Top-level machine. Its current index selects the active entry of _states and _msgRecievers,
	/// so those arrays must stay in the same order as the add calls.
	/// </summary>
	private FsmSystem _fsm = new FsmSystem();
	/// <summary>
	/// Runs at most one room operation (open, close or room info) at a time, and is stepped ahead
	/// of the top-level machine on each execute.
	/// </summary>
	private SubProcess _subProcess = null;

	/// <summary>
	/// Room settings last applied by setSettingFromRoomInfo. Its playerMax bounds several player
	/// loops.
	/// </summary>
	private NetworkManager.RoomGameInfo _roomInfo;
	/// <summary>
	/// One entry per player index, written by the receive callbacks and cleared by
	/// resetRecieveData. A stateIndex of 0 means recieveData does not treat that player as joined.
	/// </summary>
	private RecieveData[] _recieveDatas = new RecieveData[PLAYER_MAX_INNER];
	/// <summary>
	/// Screen names per player index. updatePlayerInfo refreshes them from the network, and they
	/// are copied into the battle parameters before the scene change.
	/// </summary>
	private NetworkManager.ScreenName[] _nicknames = new NetworkManager.ScreenName[PLAYER_MAX_INNER];

	private GPBattleEmblemInfoDataTable _emblemDatas;

	/// <summary>
	/// Parallel to the top-level state order. Entries stay null for plain FsmState states, which
	/// then report sub-state 0 and receive no UI messages.
	/// </summary>
	private AbstractState[] _states;
	private GPInternetReadyUI.IInteractionMsgReceiver[] _msgRecievers;

	private DisconnectState _disconnectState;

	/// <summary>
	/// Scratch flags, one per random-pick character id. setRandomCharacter uses them to mark ids
	/// that teammates have already fixed.
	/// </summary>
	private bool[] _tmpSelectedCharacters = new bool[RANDOM_CHARA_ID_MAX];

	/// <summary>
	/// Seed and input delay received from the network. setSettingFromRecieveDataAndRoomInfo copies
	/// them into the battle setup, and resetRecieveData clears them.
	/// </summary>
	private int _recieveRandSeed = 0;
	private uint _recieveInputDelay = 0;

	/// <summary>
	/// Values handed to the network when it asks through the send callbacks. CloneState sets the
	/// seed and GotoBattleState sets the delay.
	/// </summary>
	private int _sendRandSeed = 0;
	private byte _sendInputDelay = 0;

	/// <summary>
	/// Passed unchanged to the network when host data is fixed before the room is closed.
	/// </summary>
	private bool[] _ctrlEnable = new bool[] { true, false, false };

	/// <summary>
	/// Countdown for the inactivity disconnect. It ticks only while enabled, and every receive
	/// callback refills it.
	/// </summary>
	private bool _timeoutDisconnectEnable = false;
	private float _timeoutDisconnectTimer = 0.0f;

	/// <summary>
	/// C# constants may be declared after their point of use, so the array fields above can take
	/// their size from these aliases.
	/// </summary>
	private const int PLAYER_MAX_INNER = PLAYER_MAX;
	private const int CREATE_ROOM_STATION_MIN_INNER = CREATE_ROOM_STATION_MIN;

	/// <summary>
	/// Builds every top-level state, registers them in array order and records each returned index
	/// in STATE. The state and receiver arrays are filled by array position, which lines up with
	/// the machine's indices only because the states are added in that same order. Adding a state
	/// therefore means keeping the array, the add calls and the State struct aligned.
	/// </summary>
	public GPInetLeagueReadyState(string stateName, GPInternetReadyScene scene, GPInternetReadyUI ui)
	{
		_stateName = stateName;
		_scene = scene;
		_ui = ui;

		_subProcess = new SubProcess(this);
		_disconnectState = new DisconnectState("disconnect", this, _ui);

		IFsmState[] stateArray = new IFsmState[]
		{
			new FsmState("init"),
			new FsmState("toTop", entryToTop, execToTop),
			new WaitUiState("waitUiState", this, _ui),
			_disconnectState,
			new RandomMatchState("randomMatch", this, _ui),
			new ReadyForRandom("readyForRandom", this, _ui),
			new CloneState("clone", this, _ui),
			new GotoBattleState("gotoBattle", this, _ui),
			new FsmState("end"),
		};

		_fsm.init(stateArray.Length);

		int stateIndex = 0;
		STATE.INIT = _fsm.add(stateArray[stateIndex++]);
		STATE.TO_TOP = _fsm.add(stateArray[stateIndex++]);
		STATE.WAIT_UI = _fsm.add(stateArray[stateIndex++]);
		STATE.DISCONNECT = _fsm.add(stateArray[stateIndex++]);
		STATE.RANDOM_MATCH = _fsm.add(stateArray[stateIndex++]);
		STATE.READY_FOR_RANDOM = _fsm.add(stateArray[stateIndex++]);
		STATE.CLONE = _fsm.add(stateArray[stateIndex++]);
		STATE.GOTO_BATTLE = _fsm.add(stateArray[stateIndex++]);
		STATE.END = _fsm.add(stateArray[stateIndex++]);

		_fsm.execute();

		_states = new AbstractState[stateArray.Length];
		_msgRecievers = new GPInternetReadyUI.IInteractionMsgReceiver[stateArray.Length];

		for (int index = 0; index < _states.Length; ++index)
		{
			// The as casts leave null for states that are not AbstractState or not message
			// receivers. getInnerStateIndex treats such an entry as sub-state 0, and
			// onInteractionMsgToReciever treats it as having no receiver.
			_states[index] = stateArray[index] as AbstractState;
			_msgRecievers[index] = stateArray[index] as GPInternetReadyUI.IInteractionMsgReceiver;
		}
	}

	public string name
	{
		get
		{
			return _stateName;
		}
	}

	/// <summary>
	/// Loads the built-in emblem table. While the table is null, setRandomEmblem does nothing and
	/// setSettingFromRecieveDataAndRoomInfo skips emblems.
	/// </summary>
	public void init()
	{
		_emblemDatas = SingletonBase<EmblemDataManager>.getInstance().getEmblemInfos(GPBattleEmblemInfoTypedef.CONTENT_TYPE.BUILTIN);
	}

	/// <summary>
	/// Hooks up the network callbacks and the OS disconnect handler and registers for UI messages,
	/// then picks the first state. A network error leads to END. When the network reports isInit,
	/// an error dialog that returns to the main menu is shown, followed by END. Otherwise the
	/// machine starts at RANDOM_MATCH. The timeout stays off until character select begins.
	/// </summary>
	public void entry(FsmSystem fsm)
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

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

		// Asks the network layer to disconnect when the OS interrupts while in a room.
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
			_ui.setIsShowRulePanelFlag(false);
			_ui.hideAllNextArrow();
		}

		if (networkManager.isError)
		{
			_fsm.setState(STATE.END);
		}
		else if (networkManager.isInit)
		{
			if (_ui != null && _scene != null)
			{
				_ui.showErrorDialog(_scene.backToMainMenu);
			}
			_fsm.setState(STATE.END);
		}
		else
		{
			_fsm.setState(STATE.RANDOM_MATCH);
		}

		setTimeoutEnable(false);
	}

	/// <summary>
	/// The sub-process is stepped before the active state, so a state polling isExecuteSubProcess
	/// sees an operation that finished this frame. The timeout check runs last and can switch to
	/// DISCONNECT after the state's own step.
	/// </summary>
	public FsmSystem.ACTION execute(FsmSystem fsm)
	{
		_subProcess.execute();
		_fsm.execute();

		updateTimeoutTime();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// The timeout is turned off first so it cannot start a disconnect while the lobby is being
	/// left. The inner machine is then set to INIT and stepped twice to wind down the active nested
	/// state. The network callbacks are cleared last so nothing writes into this object afterwards.
	/// </summary>
	public void exit(FsmSystem fsm)
	{
		setTimeoutEnable(false);

		_fsm.setState(STATE.INIT);
		_fsm.execute();
		_fsm.execute();

		if (_ui != null)
		{
			_ui.closeRandomMatchRoomSearch();
		}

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

	public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
	{
		onInteractionMsgToReciever(msg, param);
	}

	/// <summary>
	/// Shows the connect dialog only when the network has not started. execToTop keeps polling and
	/// closes the dialog once the network has started.
	/// </summary>
	private void entryToTop(FsmSystem fsm)
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!networkManager.isStarted)
		{
			if (_ui != null)
			{
				_ui.showConnectDialog();
			}
		}
	}

	/// <summary>
	/// Polls every frame until the network reports started. It then hides the rule and character
	/// panels, asks the scene to go to its top and ends this machine.
	/// </summary>
	private FsmSystem.ACTION execToTop(FsmSystem fsm)
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (!networkManager.isStarted)
		{
			return FsmSystem.ACTION.END;
		}

		if (_ui != null)
		{
			_ui.closeConnectDialog();
			_ui.hideLeagueRulePanel();
			_ui.hideCharacterPanel();
			_ui.showCaption();
		}

		if (_scene != null)
		{
			_scene.toTop();
		}

		fsm.setState(STATE.END);

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Clears all six slots plus the received seed and delay. It is called when matching begins,
	/// when cloning starts, when character select opens and whenever the player count changes, so
	/// data from an earlier roster never carries over.
	/// </summary>
	private void resetRecieveData()
	{
		for (int i = 0; i < _recieveDatas.Length; ++i)
		{
			_recieveDatas[i].playerInfo = NetworkManager.PlayerInfo.create();
			_recieveDatas[i].stateIndex = 0;
		}
		_recieveRandSeed = 0;
		_recieveInputDelay = 0;
	}

	/// <summary>
	/// Sends 0 while disconnecting, which other stations read as not joined because recieveData
	/// sets isJoin only for non-zero values. Otherwise it sends the packed outer and inner state
	/// index.
	/// </summary>
	private bool onSendSceneState(int playerIndex, ref byte sceneStateIndex)
	{
		if (_fsm.isState(STATE.DISCONNECT))
		{
			sceneStateIndex = 0;
		}
		else
		{
			sceneStateIndex = getTotalStateIndex();
		}

		return true;
	}

	/// <summary>
	/// Fills the outgoing player info for a local sub-index from the select panels. It returns
	/// false when any panel is missing or the sub-index maps to no player, so a half-filled record
	/// is never reported as valid. Character and accessory stay invalid unless the panel has a
	/// selection. The team comes from the team panel, the emblem from that team's slot, and the
	/// rating from the saved league score.
	/// </summary>
	private bool onSendPlayerInfo(int subIndex, ref NetworkManager.PlayerInfo playerInfo)
	{
		if (_ui == null || _ui.characterSelectPanel == null || _ui.emblemSelectPanel == null || _ui.teamSelectPanel == null)
		{
			return false;
		}

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int playerIndex = networkManager.getPlayerIndex(subIndex);
		if (playerIndex == -1)
		{
			return false;
		}

		CharacterInfoTypedef.CONTENT_TYPE charaContentType = CharacterInfoTypedef.CONTENT_TYPE.INVALID;
		byte charaId = 255;
		TopKnotInfoTypedef.CONTENT_TYPE accContentType = TopKnotInfoTypedef.CONTENT_TYPE.INVALID;
		ushort accId = 65535;
		int statusId = 0;
		uint gpLeagueScore = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.gpLeagueScore;

		AbstractGPCharacterSelectInfo charaInfo = _ui.characterSelectPanel.getCharacterInfo(playerIndex);
		if (charaInfo != null
			&& charaInfo.characterList != null && charaInfo.topKnotList != null && charaInfo.cassetteList != null)
		{
			CharacterInfoDataTable.CharacterInfoData charaData = charaInfo.characterList.getSelectedCharaInfo();
			TopKnotInfoDataTable.TopKnotInfoData accData = charaInfo.topKnotList.getSelectedTopKnotInfo();
			statusId = (int)charaInfo.characterParam.statusId;

			if (charaData != null)
			{
				charaContentType = charaData.contentType;
				charaId = charaData.charId;
			}

			if (accData != null)
			{
				accContentType = accData.contentType;
				accId = accData.topKnotId;
			}
		}

		int teamIndex = _ui.teamSelectPanel.getTeamIndex(playerIndex);
		EmblemDataManager.EmblemID emblemId = _ui.emblemSelectPanel.getEmblemId(teamIndex);

		playerInfo.characterId.contentType = charaContentType;
		playerInfo.characterId.characterId = charaId;
		playerInfo.topKnotId.contentType = accContentType;
		playerInfo.topKnotId.topKnotId = accId;
		playerInfo.statusId = (uint)statusId;
		playerInfo.setTeamType(teamIndex);
		playerInfo.emblemId = emblemId.emblemId;
		playerInfo.ratingValue = gpLeagueScore;

		bool isFixed = false;
		bool isGootoNext = false;
		// Passing the player index as both the first and third argument asks for the local
		// player's own fixed and go-next flags.
		_ui.getFixState(playerIndex, teamIndex, playerIndex, false, out isFixed, out isGootoNext);

		playerInfo.isFixed = isFixed;
		playerInfo.isGotoNext = isGootoNext;

		return true;
	}

	/// <summary>
	/// Only sub-index 0 is enabled, matching one player per station.
	/// </summary>
	private bool onSendCtrlEnable(int subIndex, ref bool isEnable)
	{
		isEnable = (subIndex < PLAYER_COUNT_IN_STATION);
		return true;
	}

	private bool onSendRandSeed(ref int seed)
	{
		seed = _sendRandSeed;
		return true;
	}

	private bool onSendInputDelay(ref byte inputDelay)
	{
		inputDelay = _sendInputDelay;
		return true;
	}

	/// <summary>
	/// Ignores indices outside the six-slot table. Each accepted packet from any station refills
	/// the inactivity timer.
	/// </summary>
	private void onRecieveSceneState(int playerIndex, byte sceneStateIndex)
	{
		if (_recieveDatas == null || !_recieveDatas.isValidIndex(playerIndex))
		{
			return;
		}

		_recieveDatas[playerIndex].stateIndex = sceneStateIndex;
		resetTimeoutTimer();
	}

	private void onRecievePlayerInfo(int playerIndex, NetworkManager.PlayerInfo playerInfo)
	{
		if (_recieveDatas == null || !_recieveDatas.isValidIndex(playerIndex))
		{
			return;
		}

		_recieveDatas[playerIndex].playerInfo = playerInfo;
		resetTimeoutTimer();
	}

	/// <summary>
	/// The seed and the delay are single values for the whole room, so the last one received wins.
	/// </summary>
	private void onRecieveRandSeed(int seed)
	{
		_recieveRandSeed = seed;
		resetTimeoutTimer();
	}

	private void onRecieveInputDelay(byte inputDelay)
	{
		_recieveInputDelay = inputDelay;
		resetTimeoutTimer();
	}

	/// <summary>
	/// On an OS-side disconnect the exit message is shown and the machine waits in WAIT_UI. That
	/// state goes to the top when the player confirms the message.
	/// </summary>
	private void onDisconnectByOS()
	{
		if (_ui != null)
		{
			_ui.showExitRoomMessage();
		}
		_fsm.setState(STATE.WAIT_UI);
	}

	private void setSendRandSeed(int seed)
	{
		_sendRandSeed = seed;
	}

	private void setSendInputDelay(byte inputDelay)
	{
		_sendInputDelay = inputDelay;
	}

	/// <summary>
	/// Pushes the receive table into the select screen in two passes. In the first pass, the local
	/// slot gets its own name and league from the saved score. Every other slot gets character,
	/// accessory, status and fixed state from recieveData, plus a name only when the slot is marked
	/// joined; otherwise its name is cleared. In the second pass, the first member of each team
	/// (player indices 0 and 1) supplies that team's emblem display.
	/// </summary>
	private void recieveDataToCharacterUI()
	{
		if (_ui == null)
		{
			return;
		}

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int myIndex = networkManager.getMyIndex();

		for (int index = 0; index < _recieveDatas.Length; ++index)
		{
			bool isStation = false;
			uint gpLeagueScore = 0;

			if (index == myIndex)
			{
				isStation = true;
				gpLeagueScore = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.gpLeagueScore;
			}
			else
			{
				CharacterDataManager.CharacterID characterId = CharacterDataManager.CharacterID.INVALID_ID;
				CharacterDataManager.TopKnotID topKnotId = CharacterDataManager.TopKnotID.INVALID_ID;
				uint statusId = 0;
				MoveSceneParam.GPTeamParam.TEAM_TYPE team = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
				int emblemId = -1;
				bool isFixed = false;
				recieveData(index, out characterId, out topKnotId, out statusId, out team, out emblemId, out gpLeagueScore, out isStation, out isFixed);

				_ui.setOtherPlayerDisplayInfo(index, isStation, characterId, topKnotId, statusId, isFixed);
			}

			if (isStation)
			{
				setPlayerNameFromNicknameToCharacter(index, index, gpLeagueScore);
			}
			else
			{
				_ui.setPlayerNameToCharacterSelect(index, string.Empty, LocaleManager.LANGUAGE.EN_US);
			}
		}

		for (int i = 0; i < _recieveDatas.Length; ++i)
		{
			// getMemberIndex is the index divided by 2, so only indices 0 and 1 pass this check,
			// and each team's emblem comes from its first member.
			int memberIndex = getMemberIndex(i);
			if (memberIndex != 0)
			{
				continue;
			}

			int teamIndex = (int)_recieveDatas[i].playerInfo.gpTeamType;
			EmblemDataManager.EmblemID emblemId = EmblemDataManager.getBuiltInEmblemId(_recieveDatas[i].playerInfo.emblemId);
			_ui.setOtherDisplayEmblemInfo(teamIndex, true, emblemId, true);
			_ui.setCharacterSelectEmblemInfo((MoveSceneParam.GPTeamParam.TEAM_TYPE)teamIndex, emblemId);
		}
	}

	/// <summary>
	/// Copies one slot into the out values. For the local index, for indices outside the network's
	/// player index table and for slots the network marks -1, every value stays at its invalid
	/// default, so the caller shows an empty slot.
	/// </summary>
	private void recieveData(
		int idx,
		out CharacterDataManager.CharacterID charaId, out CharacterDataManager.TopKnotID acceId, out uint statusId, 
		out MoveSceneParam.GPTeamParam.TEAM_TYPE team, out int emblem, out uint gpLeagueScore, out bool isJoin, out bool isFix)
	{
		charaId = CharacterDataManager.CharacterID.INVALID_ID;
		acceId = CharacterDataManager.TopKnotID.INVALID_ID;
		statusId = 0;
		team = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		emblem = -1;
		gpLeagueScore = 0;
		isJoin = false;
		isFix = false;

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		int myIndex = networkManager.getMyIndex();
		FixedArraySByte8 playerIndices = networkManager.getPlayerIndices();

		if (idx == myIndex || !playerIndices.isValidIndex(idx) ||
			playerIndices[idx] == -1)
		{
			return;
		}

		RecieveData data = _recieveDatas[idx];

		charaId = data.playerInfo.characterId;
		acceId = data.playerInfo.topKnotId;
		statusId = data.playerInfo.statusId;
		team = data.playerInfo.gpTeamType;
		emblem = data.playerInfo.emblemId;
		gpLeagueScore = data.playerInfo.ratingValue;

		isJoin = data.stateIndex != 0;
		isFix = data.playerInfo.isFixed;
	}

	/// <summary>
	/// Takes isAllFix and isGotoNext from isFixGotoNext, then compares every pair of players within
	/// playerMax that share a received team. An equal character, or an equal status id other than
	/// DEFAULT_STATUS_ID, makes canGotoNext false. Example: two teammates with status 4 block
	/// moving on, while two with status 1 do not.
	/// </summary>
	private void getPlayersStatus(out bool isAllFix, out bool isGotoNext, out bool canGotoNext)
	{
		canGotoNext = false;

		isFixGotoNext(out isAllFix, out isGotoNext);

		int playerMax = _roomInfo.playerMax;
		for (int playerIndex = 0; playerIndex < playerMax - 1; ++playerIndex)
		{
			if (!_recieveDatas.isValidIndex(playerIndex))
				continue;

			RecieveData srcRecieveData = _recieveDatas[playerIndex];

			for (int targetIndex = playerIndex + 1; targetIndex < playerMax; ++targetIndex)
			{
				if (!_recieveDatas.isValidIndex(targetIndex))
					continue;

				RecieveData targetRecieveData = _recieveDatas[targetIndex];

				// 別チームとは比較しない
				if (srcRecieveData.playerInfo.gpTeamType != targetRecieveData.playerInfo.gpTeamType)
					continue;

				if ((srcRecieveData.playerInfo.characterId == targetRecieveData.playerInfo.characterId) ||
					(srcRecieveData.playerInfo.statusId != DEFAULT_STATUS_ID &&
						srcRecieveData.playerInfo.statusId == targetRecieveData.playerInfo.statusId))
				{
					canGotoNext = false;
					return;
				}
			}
		}

		// 次に進める
		canGotoNext = true;
	}

	/// <summary>
	/// Walks the player slots in index order and compares each one with the local packed state. If
	/// another station is already ahead, everything counts as fixed and go-next at once, so this
	/// station follows it. A slot that is behind or not fixed resets the count and stops the walk,
	/// and isAllFix needs more than one fixed slot. Example: four slots at the same step, all
	/// fixed, give a count of 4 and isAllFix true; if slot 2 is unfixed, the count drops to 0.
	/// </summary>
	private void isFixGotoNext(out bool isAllFix, out bool isGotoNext)
	{
		byte totalStateIndex = getTotalStateIndex();

		isAllFix = false;
		isGotoNext = false;

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		FixedArraySByte8 playerIndices = networkManager.getPlayerIndices();
		int myIndex = networkManager.getMyIndex();
		int playerMax = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiplayParam.maxPlayer;

		// Rebuilds the index table as an identity mapping up to maxPlayer and -1 beyond it.
		// Entries of -1 fail the isValidIndex check below and are skipped.
		for (int i = 0; i < playerIndices.Length; ++i)
		{
			playerIndices[i] = (sbyte)((i < playerMax) ? i : -1);
		}

		int readyCount = 0;
		for (int i = 0; i < playerIndices.Length; ++i)
		{
			sbyte playerIndex = playerIndices[i];
			if (!_recieveDatas.isValidIndex(playerIndex))
			{
				continue;
			}

			readyCount++;
			RecieveData recieveData = _recieveDatas[playerIndex];
			NetworkManager.PlayerInfo recievePlayerInfo = recieveData.playerInfo;
			int recieveTotalStateIndex = recieveData.stateIndex;

			if (playerIndex != myIndex && recieveTotalStateIndex > totalStateIndex)
			{
				isAllFix = true;
				isGotoNext = true;
				return;
			}

			if (recieveTotalStateIndex < totalStateIndex || !recievePlayerInfo.isFixed)
			{
				readyCount = 0;
				break;
			}

			if (recievePlayerInfo.isGotoNext)
			{
				isGotoNext = true;
			}
		}

		isAllFix = (readyCount > 1);
	}

	/// <summary>
	/// Shows the stored screen name for a player in a display slot, together with the league tier
	/// looked up from the given score.
	/// </summary>
	private void setPlayerNameFromNicknameToCharacter(int playerIndex, int displayIndex, uint gpLeagueScore)
	{
		if (!_nicknames.isValidIndex(playerIndex))
		{
			return;
		}

		NetworkManager.ScreenName nickname = _nicknames[playerIndex];

		if (_ui != null)
		{
			_ui.setPlayerNameToCharacterSelect(displayIndex, nickname.name, nickname.lang);
			_ui.setPlayerLeagueNameToCharacterSelect(displayIndex, SingletonBase<LeagueManager>.getInstance().findGpLeagueByScore(gpLeagueScore));
		}
	}

	/// <summary>
	/// Thin wrappers that let the nested states switch the top-level machine.
	/// </summary>
	private void toTop()
	{
		_fsm.setState(STATE.TO_TOP);
	}

	private void startReadyForRandom()
	{
		_fsm.setState(STATE.READY_FOR_RANDOM);
	}

	private void startClone()
	{
		_fsm.setState(STATE.CLONE);
	}

	private void startGotoBattle()
	{
		_fsm.setState(STATE.GOTO_BATTLE);
	}

	/// <summary>
	/// Stores the reason before switching, because DisconnectState reads it when choosing its final
	/// step.
	/// </summary>
	private void startDisconnect(DisconnectState.DISCONNECT_REASON discoonectReason)
	{
		_disconnectState.setDisconnectReason(discoonectReason);
		_fsm.setState(STATE.DISCONNECT);
	}

	/// <summary>
	/// Returns false while a sub-process operation is running, and for room info also while its
	/// cooldown is still running.
	/// </summary>
	private bool isExecutableSubProcess(SubProcess.PROCESS_TYPE type)
	{
		if (_subProcess == null)
		{
			return false;
		}

		return _subProcess.isExecutable(type);
	}

	private bool isExecuteSubProcess()
	{
		if (_subProcess == null)
		{
			return false;
		}

		return _subProcess.isExecute();
	}

	private void startOpenRoom()
	{
		if (_subProcess == null)
		{
			return;
		}

		_subProcess.startOpenRoom();
	}

	private void startCloseRoom()
	{
		if (_subProcess == null)
		{
			return;
		}

		_subProcess.startCloseRoom();
	}

	private void startGetRoomInfo()
	{
		if (_subProcess == null)
		{
			return;
		}

		_subProcess.startGetRoomInfo();
	}

	/// <summary>
	/// Fixes host data from the control flags and the current room id. GotoBattleState calls this
	/// just before the room is closed.
	/// </summary>
	private void fixHostData()
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		networkManager.fixHostData(_ctrlEnable, _roomInfo.roomId);
	}

	private void setFixHostDataDisable()
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		networkManager.setFixHostDataDisable();
	}

	/// <summary>
	/// Opens character select for the local player only. It binds the local index to the panel with
	/// the scene's network character params, marks the host and loads all emblem icons before the
	/// panel is shown.
	/// </summary>
	private void startCharacterSelect()
	{
		int myIndex = -1;
		int hostIndex = -1;
		int playerCount = 0;
		int playerMax = _roomInfo.playerMax;

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		myIndex = networkManager.getMyIndex();
		hostIndex = networkManager.getHostIndex();
		playerCount = networkManager.getPlayerCount();

		_ui.hideCaption();
		_ui.hideEmblemPanel();

		int[] indices = {
			myIndex,
		};

		MoveSceneParam param = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param;
		_ui.connectStationPlayerToCharacterSelect(indices, param.networkCharacterParams);

		_ui.setHostPlayerToCharacterSelect(hostIndex);
		_ui.setAllEmblemIconsToCharacterSelect();

		_ui.hideRuleUtililePanel();
		_ui.closeForciblyAsSetSidewaysDialog();

		_ui.showCharacterPanel();
	}

	/// <summary>
	/// Refreshes the connection quality icons for all six slots. CloneState calls it at most once
	/// per NET_QUALITY_REFRESH_INTERVAL.
	/// </summary>
	private void setNetQualityIcons()
	{
		if (_ui == null || _ui.characterSelectPanel == null)
		{
			return;
		}

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int myIndex = networkManager.getMyIndex();
		const int DISP_PLAYER_MAX = PLAYER_MAX;

		for (int playerIndex = 0; playerIndex < DISP_PLAYER_MAX; ++playerIndex)
		{
			bool isStation = (playerIndex != myIndex);
			_ui.characterSelectPanel.setDispNetQuality(playerIndex, isStation, networkManager.getPlayerQuality(playerIndex));
		}
	}

	private void setCloneUIs()
	{
		if (_ui == null)
		{
			return;
		}

		_ui.hideFindRoomTopPanel();
		_ui.hideCaption();
		_ui.setPlayerNum(_roomInfo.playerMax);
		_ui.setAllMatchingCharacterPanel();
	}

	/// <summary>
	/// Assigns teams by index parity: slots 0, 2 and 4 get team 0, and slots 1, 3 and 5 get team 1.
	/// </summary>
	private void setDefaultTeam()
	{
		if (_ui == null)
		{
			return;
		}

		for (int playerIndex = 0; playerIndex < PLAYER_MAX; ++playerIndex)
		{
			int teamIndex = getTeamIndex(playerIndex);
			_ui.setOtherPlayerDisplayTeamInfo(playerIndex, true, (MoveSceneParam.GPTeamParam.TEAM_TYPE)teamIndex, true);
		}
	}

	/// <summary>
	/// Picks an emblem for each team from the built-in table using the shared RandomManager, then
	/// shows it and stores it in the team params. Received data later overwrites both the display
	/// and the params.
	/// </summary>
	private void setRandomEmblem()
	{
		if (_ui == null || _emblemDatas == null)
		{
			return;
		}

		int emblemCount = _emblemDatas.gpBattleEmblemInfoDataCount;

		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		RandomManager randomManager = SingletonBase<RandomManager>.getInstance();

		for (int teamIndex = 0; teamIndex < CREATE_ROOM_STATION_MIN; ++teamIndex)
		{
			int emblemIndex = randomManager.range(0, emblemCount);
			EmblemDataManager.EmblemID emblemId = EmblemDataManager.getBuiltInEmblemId(emblemIndex);

			_ui.setOtherDisplayEmblemInfo(teamIndex, true, emblemId, true);
			gameSceneManager.param.gpTeamParams[teamIndex].emblemId = emblemId;
		}
	}

	/// <summary>
	/// Picks a random built-in character for the local player that no fixed teammate already holds.
	/// Teammates are the other slots with the same index parity, and only fixed picks with a
	/// built-in id in range count. Example: teammates fixed on ids 2 and 5 leave six candidates,
	/// and a draw of 3 walks ids 0, 1, 3 and 4 and picks id 4. The pick is then applied to the
	/// panel and submitted.
	/// </summary>
	private void setRandomCharacter()
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int playerIndex = networkManager.getMyIndex();
		int teamIndex = getTeamIndex(playerIndex);

		for (int i = 0; i < _tmpSelectedCharacters.Length; ++i)
		{
			_tmpSelectedCharacters[i] = false;
		}

		int candidateCharacterNum = RANDOM_CHARA_ID_MAX;
		for (int i = 0; i < _recieveDatas.Length; ++i)
		{
			if (i == playerIndex)
			{
				continue;
			}

			int searchTeamIndex = getTeamIndex(i);
			if (teamIndex != searchTeamIndex)
			{
				continue;
			}

			RecieveData recieveData = _recieveDatas[i];
			if (!recieveData.playerInfo.isFixed)
			{
				continue;
			}

			CharacterDataManager.CharacterID characterId = recieveData.playerInfo.characterId;
			if (characterId.contentType != CharacterInfoTypedef.CONTENT_TYPE.BUILTIN ||
				characterId.characterId < RANDOM_CHARA_ID_MIN || characterId.characterId >= RANDOM_CHARA_ID_MAX)
			{
				continue;
			}

			int charaIndex = characterId.characterId;
			if (!_tmpSelectedCharacters.isValidIndex(charaIndex))
			{
				continue;
			}

			_tmpSelectedCharacters[charaIndex] = true;
			--candidateCharacterNum;
		}

		// Unity's integer Random.Range excludes the upper bound, so the draw is a position among
		// the remaining candidates.
		int selectCanndidateIndex = Random.Range(0, candidateCharacterNum);
		CharacterDataManager.CharacterID selectCharactorId = CharacterDataManager.CharacterID.INVALID_ID;

		// Walks the ids in order, counting only unflagged ones, until the counted position equals
		// the draw.
		for (int checkCharaId = 0, candidateCount = 0; checkCharaId < RANDOM_CHARA_ID_MAX && candidateCount < candidateCharacterNum; ++checkCharaId)
		{
			if (_tmpSelectedCharacters[checkCharaId])
			{
				continue;
			}

			int candidateIndex = candidateCount;
			++candidateCount;

			if (candidateIndex != selectCanndidateIndex)
				continue;

			selectCharactorId = new CharacterDataManager.CharacterID()
			{
				contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN,
				characterId = (byte)checkCharaId,
			};
			break;
		}

		if (_ui == null)
		{
			return;
		}

		CharacterInfoDataTable.CharacterInfoData characterData = SingletonBase<CharacterDataManager>.getInstance().getCharacterInfo(selectCharactorId);
		if (characterData == null)
		{
			return;
		}

		AbstractGPCharacterSelectInfo charaDisplayInfo = _ui.characterSelectPanel.getCharacterInfo(playerIndex);
		if (charaDisplayInfo == null)
		{
			return;
		}

		charaDisplayInfo.setCharacter(characterData.sortOrderOfDisp);
		charaDisplayInfo.characterSelectPanel.changeStatusInfo(playerIndex, characterData.uniqueStatusId);
		charaDisplayInfo.setCassette(DEFAULT_CASSETTE_INDEX);
		charaDisplayInfo.setStatus(characterData.uniqueStatusId);
		charaDisplayInfo.goSubmitState();
	}

	/// <summary>
	/// Puts the local panel back into a joining state so that a random character can be shown and
	/// submitted on it.
	/// </summary>
	private void startRandomSelectCharacter()
	{
		if (_ui == null)
		{
			return;
		}

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int playerIndex = networkManager.getMyIndex();

		AbstractGPCharacterSelectInfo charaDisplayInfo = _ui.characterSelectPanel.getCharacterInfo(playerIndex);
		charaDisplayInfo.resetState();
		charaDisplayInfo.requestJoin();
		charaDisplayInfo.update();
	}

	/// <summary>
	/// Shows a random built-in character on the local panel without submitting it. It is called on
	/// a timer while the player's random pick is pending, so the slot visibly cycles.
	/// </summary>
	private void dispRandomSelectingCharacter()
	{
		if (_ui == null)
		{
			return;
		}

		int charaId = UnityEngine.Random.Range(RANDOM_CHARA_ID_MIN, RANDOM_CHARA_ID_MAX);
		CharacterDataManager.CharacterID characterId = new CharacterDataManager.CharacterID()
		{
			contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN,
			characterId = (byte)charaId,
		};
		CharacterInfoDataTable.CharacterInfoData characterData = SingletonBase<CharacterDataManager>.getInstance().getCharacterInfo(characterId);
		if (characterData == null)
		{
			return;
		}

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int playerIndex = networkManager.getMyIndex();

		AbstractGPCharacterSelectInfo charaDisplayInfo = _ui.characterSelectPanel.getCharacterInfo(playerIndex);
		if (charaDisplayInfo == null)
		{
			return;
		}

		charaDisplayInfo.setCharacter(characterData.sortOrderOfDisp);
		charaDisplayInfo.characterSelectPanel.changeStatusInfo(playerIndex, characterData.uniqueStatusId);
		charaDisplayInfo.setCassette(DEFAULT_CASSETTE_INDEX);
		charaDisplayInfo.setStatus(characterData.uniqueStatusId);
	}

	/// <summary>
	/// Copies every slot's screen name from the network and marks the host again on the select
	/// screen.
	/// </summary>
	private void updatePlayerInfo()
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		for (int i = 0; i < _nicknames.Length; ++i)
		{
			_nicknames[i] = networkManager.getPlayerScreenName(i);
		}

		int hostIndex = networkManager.getHostIndex();
		if (_ui != null)
		{
			_ui.setHostPlayerToCharacterSelect(hostIndex);
		}
	}

	private bool isFixMine()
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int playerIndex = networkManager.getMyIndex();
		int teamIndex = _ui.teamSelectPanel.getTeamIndex(playerIndex);
		bool isFixed = false;
		bool isGotoNext = false;
		_ui.getFixState(playerIndex, teamIndex, playerIndex, false, out isFixed, out isGotoNext);

		return isFixed;
	}

	/// <summary>
	/// Returns true when every slot's received packed state is at or beyond the local one. A slot
	/// still at 0 keeps the result false while the local state is non-zero. Example: a local state
	/// of 0x63 and one slot at 0x62 give false.
	/// </summary>
	private bool checkOtherStationState()
	{
		byte totalStateIndex = getTotalStateIndex();
		for (int i = 0; i < _recieveDatas.Length && i < PLAYER_MAX; ++i)
		{
			RecieveData recieveData = _recieveDatas[i];
			int otherTotalStateIndex = recieveData.stateIndex;

			if (otherTotalStateIndex >= totalStateIndex)
			{
				continue;
			}

			return false;
		}

		return true;
	}

	private GPMapInfoDataTable.GPMapInfoData getRandomMapInfo()
	{
		return SingletonBase<MapDataManager>.getInstance().getRandomGpMapInfo();
	}

	/// <summary>
	/// Builds the match search settings. The matching type comes from the scene, or GOOD when there
	/// is none, and the country code comes from the device location. The rating is shifted by a
	/// random offset drawn from the current league's matching range and clamped at 0. Example: a
	/// score of 50 with an offset of -80 gives -30, which is sent as 0.
	/// </summary>
	private NetworkManager.RandomMatchSettings getRandomMatchSettings()
	{
		NetworkManager.RandomMatchSettings.TYPE matchingType = NetworkManager.RandomMatchSettings.TYPE.GOOD;
		if (_scene != null)
		{
			matchingType = _scene.getRandomMatchingType();
		}

		SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;
		uint ratingValue = systemData.gpLeagueScore;

		GPLeagueDataTable.GPLeagueData currentLeagueData = SingletonBase<LeagueManager>.getInstance().findGpLeagueByScore(ratingValue);
		if (currentLeagueData != null)
		{
			int matchingRatingValue = (int)ratingValue + Random.Range(currentLeagueData.matchingScoreMin, currentLeagueData.matchingScoreMax);
			if (matchingRatingValue < 0)
			{
				matchingRatingValue = 0;
			}

			ratingValue = (uint)matchingRatingValue;
		}

		string locationName = LocaleManager.getLocationName();
		string countryCode = SingletonBase<LocaleManager>.getInstance().exchangeLocationNameToCountryCode(locationName);

		NetworkManager.RandomMatchSettings settings = new NetworkManager.RandomMatchSettings() 
		{
			type = matchingType,
			countryCode = countryCode,
			ratingValue = ratingValue,
		};

		return settings;
	}

	private void setSettingFromNetworkRoomInfo()
	{
		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// 配列の足りない部分が0埋めされるのでここで作成
		NetworkManager.RoomGameInfo roomInfo;
		roomInfo = new NetworkManager.RoomGameInfo();

		networkManager.getRoomInfo(ref roomInfo);

		setSettingFromRoomInfo(roomInfo);
	}

	/// <summary>
	/// Stores the room info and pushes its rule, its map and a fixed six-player, three-per-team
	/// setup into the scene parameters and the UI. It is used both for the room built locally
	/// before matching and for room info read back from the network.
	/// </summary>
	private void setSettingFromRoomInfo(NetworkManager.RoomGameInfo roomInfo)
	{
		_roomInfo = roomInfo;

		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		MoveSceneParam.RuleParam ruleParam = _roomInfo.getRule();
		gameSceneManager.param.ruleParam = ruleParam;

		MapDataManager.GPMapID gpMapId = _roomInfo.getGpMap();

		GPMapInfoDataTable.GPMapInfoData gpMapInfoData = SingletonBase<MapDataManager>.getInstance().getGpMapInfo(gpMapId);

		MoveSceneParam.GPRuleParam gpRuleParam = new MoveSceneParam.GPRuleParam()
		{
			ruleType = gpMapInfoData.ruleType,
			teamMemberCount = TEAM_MEMBER_MAX,
		};

		gameSceneManager.param.mapParam.set(gpMapInfoData);
		gameSceneManager.param.multiplayParam.maxPlayer = PLAYER_MAX;

		MoveSceneParam.NetBattleRoomSetting netRoomSetting = _roomInfo.getNetRoomSetting();

		if (_ui != null)
		{
			_ui.setBattleSetting(gpRuleParam, netRoomSetting, gpMapId);
		}
	}

	/// <summary>
	/// Builds the battle parameters from the receive table just before the scene change. Every slot
	/// gets its name, team and league score, but only some become players. Team emblems come from
	/// each team's first member. The shared RandomManager is seeded with the received seed, so
	/// every station starts the battle from the same sequence, and the received input delay is
	/// stored.
	/// </summary>
	private void setSettingFromRecieveDataAndRoomInfo()
	{
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		gameSceneManager.param.resetCharacterParams();
		gameSceneManager.param.multiplayParam.reset();
		gameSceneManager.param.multiBattleScoreParam.reset();
		gameSceneManager.param.resetItems();

		int playerCount = 0;
		for (int index = 0; index < _recieveDatas.Length; ++index)
		{
			NetworkManager.PlayerInfo info = _recieveDatas[index].playerInfo;
			// A slot is a player only when it lies below the room's playerMax and carries a valid
			// character. Example: with playerMax 6, a slot 3 holding an invalid character id gets
			// NONE and is not counted.
			BattleDef.CONTROL_TYPE controlType = (index < _roomInfo.playerMax
					&& info.characterId != CharacterDataManager.CharacterID.INVALID_ID) ?
					BattleDef.CONTROL_TYPE.PLAYER : BattleDef.CONTROL_TYPE.NONE;
			gameSceneManager.param.characterParams[index] = new MoveSceneParam.CharacterParam()
			{
				controlType = controlType,
				characterId = info.characterId,
				topKnotId = info.topKnotId,
				statusId = (int)info.statusId,
			};
			gameSceneManager.param.multiplayParam.playerParams[index] = new MoveSceneParam.MultiplayParam.PlayerParam()
			{
				playerName = _nicknames[index].name,
				playerNameLang = _nicknames[index].lang,
				winCount = 0,
				team = (int)info.gpTeamType,
			};

			gameSceneManager.param.multiBattleScoreParam.playerLeagueScores[index] = info.ratingValue;

			if (controlType != BattleDef.CONTROL_TYPE.PLAYER)
			{
				continue;
			}

			++playerCount;
		}

		gameSceneManager.param.playerCount = playerCount;
		gameSceneManager.param.npcCount = 0;

		if (_emblemDatas != null)
		{
			for (int i = 0; i < _recieveDatas.Length; ++i)
			{
				int memberIndex = getMemberIndex(i);
				if (memberIndex != 0)
				{
					continue;
				}

				int teamIndex = (int)_recieveDatas[i].playerInfo.gpTeamType;

				if (!gameSceneManager.param.gpTeamParams.isValidIndex(teamIndex))
				{
					continue;
				}

				int emblemIndex = _recieveDatas[i].playerInfo.emblemId;
				gameSceneManager.param.gpTeamParams[teamIndex].emblemId = EmblemDataManager.getBuiltInEmblemId(emblemIndex);
			}
		}

		// Applies the room info again after the resets above, so the rule and map parameters are
		// set once more.
		setSettingFromRoomInfo(_roomInfo);

		RandomManager randomManager = SingletonBase<RandomManager>.getInstance();
		randomManager.init(_recieveRandSeed);

		gameSceneManager.param.netBattleParam.myPlayerIndex = networkManager.getMyIndex();
		gameSceneManager.param.netBattleParam.inputDelay = _recieveInputDelay;

		gameSceneManager.param.gpNetMemberMaxInAllStation = PLAYER_COUNT_IN_STATION;	// クローン時までで1人
		gameSceneManager.param.gpNetMemberInStation = PLAYER_COUNT_IN_STATION;			// ここもクローン時までで1人
	}

	public void readyForCloneToSync()
	{
		if (_scene != null)
		{
			_scene.readyForCloneToSync();
		}
	}

	/// <summary>
	/// Position within a team: player 5 is member 2 (5 / 2), and player 1 is member 0.
	/// </summary>
	private int getMemberIndex(int playerIndex)
	{
		return playerIndex / CREATE_ROOM_STATION_MIN;
	}

	/// <summary>
	/// Team from index parity: player 5 is on team 1 and player 4 is on team 0.
	/// </summary>
	private int getTeamIndex(int playerIndex)
	{
		return playerIndex % CREATE_ROOM_STATION_MIN;
	}

	/// <summary>
	/// Packs the top-level index into the high four bits and the active state's inner index into
	/// the low four. Example: outer 6 with inner 3 gives 0x63. Inner indices must stay below 16 or
	/// they spill into the outer bits; the largest inner machine has 12 states.
	/// </summary>
	private byte getTotalStateIndex()
	{
		byte stateIndex = (byte)_fsm.curStateIndex;
		byte subStateIndex = getInnerStateIndex(stateIndex);

		return (byte)((stateIndex << 4) | subStateIndex);
	}

	private byte getInnerStateIndex(int stateIndex)
	{
		if (_states == null || !_states.isValidIndex(stateIndex))
		{
			return 0;
		}

		AbstractState state = _states[stateIndex];
		if (state == null)
		{
			return 0;
		}

		return (byte)state.subStateIndex;
	}

	/// <summary>
	/// Routes a UI message only to the current top-level state, and only when that state implements
	/// the receiver interface. Messages that arrive in any other state are dropped.
	/// </summary>
	private void onInteractionMsgToReciever(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
	{
		int stateIndex = _fsm.curStateIndex;
		if (!_msgRecievers.isValidIndex(stateIndex))
		{
			return;
		}

		GPInternetReadyUI.IInteractionMsgReceiver msgReciever = _msgRecievers[stateIndex];
		if (msgReciever == null)
		{
			return;
		}

		msgReciever.onInteractionMsg(msg, param);
	}

	private void moveScene(string sceneName)
	{
		if (_scene == null)
		{
			return;
		}

		_scene.moveScene(sceneName);
	}

	/// <summary>
	/// Only flips the flag and leaves the timer as it is; resetTimeoutTimer must be called to
	/// refill it.
	/// </summary>
	private void setTimeoutEnable(bool enable)
	{
		_timeoutDisconnectEnable = enable;
	}

	private void resetTimeoutTimer()
	{
		_timeoutDisconnectTimer = TIMEOUT_DISCONNECT_TIME;
	}

	/// <summary>
	/// Counts the timeout down by the frame delta while it is enabled. Example: at 60 frames per
	/// second with no packets, 5 seconds run out after about 300 frames. It then starts a
	/// back-to-top disconnect and disables itself, so it fires once.
	/// </summary>
	private void updateTimeoutTime()
	{
		if (!_timeoutDisconnectEnable)
		{
			return;
		}

		_timeoutDisconnectTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (0.0f < _timeoutDisconnectTimer)
		{
			return;
		}

		startDisconnect(DisconnectState.DISCONNECT_REASON.FOR_BACK_TO_TOP);
		setTimeoutEnable(false);
	}

	private struct RecieveData
	{
		public NetworkManager.PlayerInfo playerInfo;
		public int stateIndex;
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812")]
	private struct State
	{
		// ReSharper disable InconsistentNaming
		public int INIT;
		public int TO_TOP;
		public int WAIT_UI;
		public int DISCONNECT;
		public int RANDOM_MATCH;
		public int READY_FOR_RANDOM;
		public int CLONE;
		public int GOTO_BATTLE;
		public int END;
		// ReSharper restore InconsistentNaming
	}

	/// <summary>
	/// Serializes room operations on its own machine, where INIT means idle and any other state
	/// means busy. Each start method is ignored while busy. The entry step sends the network
	/// request, and the exec step polls for completion before returning to INIT. Room info requests
	/// are also throttled by a cooldown that starts when one completes.
	/// </summary>
	private class SubProcess
	{

		public enum PROCESS_TYPE
		{
			OPEN_ROOM = 0,
			CLOSE_ROOM,
			GET_ROOM_INFO,
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812")]
		private struct State
		{
			// ReSharper disable InconsistentNaming
			public int INIT;
			public int OPEN_ROOM;
			public int CLOSE_ROOM;
			public int GET_ROOM_INFO;
			// ReSharper restore InconsistentNaming
		}

		private FsmSystem _fsm = new FsmSystem();
		private readonly State STATE;

		private GPInetLeagueReadyState _parent;

		private bool _isOpenedSession = false;

		/// <summary>
		/// Cooldown in seconds after a room info request completes before another one may start.
		/// </summary>
		private const float GET_SET_ROOM_INFO_API_LIMIT = 10.0f;
		private float _waitApiTimer = 0.0f;

		public SubProcess(GPInetLeagueReadyState parent)
		{
			_parent = parent;

			_fsm.init(4);

			// ReSharper disable InconsistentNaming
			STATE.INIT = _fsm.add(new FsmState("init"));
			STATE.OPEN_ROOM = _fsm.add(new FsmState("openRoom", entryOpenRoom, execOpenRoom));
			STATE.CLOSE_ROOM = _fsm.add(new FsmState("closeRoom", entryCloseRoom, execCloseRoom));
			STATE.GET_ROOM_INFO = _fsm.add(new FsmState("getRoomInfo", entryGetRoomInfo, execGetRoomInfo));
			// ReSharper restore InconsistentNaming

			_fsm.execute();
		}

		/// <summary>
		/// The cooldown counts down with Unity's frame delta before the machine steps, so it can
		/// expire on the same call that checks a request.
		/// </summary>
		public void execute()
		{
			if (0.0f < _waitApiTimer)
			{
				_waitApiTimer -= Time.deltaTime;
			}

			_fsm.execute();
		}

		public bool isExecutable(PROCESS_TYPE type)
		{
			if (isExecute())
			{
				return false;
			}

			switch (type)
			{
				case PROCESS_TYPE.GET_ROOM_INFO:
					return _waitApiTimer <= 0.0f;
			}

			return true;
		}

		public bool isExecute()
		{
			return (!_fsm.isState(STATE.INIT));
		}

		/// <summary>
		/// Ignored while busy or when the session is already open; startCloseRoom mirrors this and
		/// needs an open session. After the state switch the machine is stepped at once.
		/// </summary>
		public void startOpenRoom()
		{
			if (!isExecutable(PROCESS_TYPE.OPEN_ROOM))
			{
				return;
			}

			if (_isOpenedSession)
			{
				return;
			}

			_fsm.setState(STATE.OPEN_ROOM);
			_fsm.execute();
		}

		public void startCloseRoom()
		{
			if (!isExecutable(PROCESS_TYPE.CLOSE_ROOM))
			{
				return;
			}

			if (!_isOpenedSession)
			{
				return;
			}

			_fsm.setState(STATE.CLOSE_ROOM);
			_fsm.execute();
		}

		public void startGetRoomInfo()
		{
			if (!isExecutable(PROCESS_TYPE.GET_ROOM_INFO))
			{
				return;
			}

			_fsm.setState(STATE.GET_ROOM_INFO);
			_fsm.execute();
		}

		private void entryOpenRoom(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			networkManager.startOpenSession();
		}

		/// <summary>
		/// Polls until the open succeeds. It then unlocks host data, marks the session open and
		/// switches back to INIT, returning CONTINUE rather than the END used while polling.
		/// </summary>
		private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!networkManager.isOpenSessionSucceed())
			{
				return FsmSystem.ACTION.END;
			}

			networkManager.setFixHostDataDisable();

			_isOpenedSession = true;

			fsm.setState(STATE.INIT);

			return FsmSystem.ACTION.CONTINUE;
		}

		private void entryCloseRoom(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			networkManager.startCloseSession();
		}

		private FsmSystem.ACTION execCloseRoom(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!networkManager.isCloseSessionSucceed())
			{
				return FsmSystem.ACTION.END;
			}

			_isOpenedSession = false;

			fsm.setState(STATE.INIT);

			return FsmSystem.ACTION.CONTINUE;
		}

		private void entryGetRoomInfo(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			networkManager.requestRoomInfo();
		}

		/// <summary>
		/// Once the request ends, a guest station copies the room settings from the network while
		/// the host keeps its own. The cooldown starts in both cases.
		/// </summary>
		private FsmSystem.ACTION execGetRoomInfo(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!networkManager.isEndRequestRoomInfo())
			{
				return FsmSystem.ACTION.END;
			}

			if (!networkManager.isHost && _parent != null)
			{
				_parent.setSettingFromNetworkRoomInfo();
			}

			_waitApiTimer = GET_SET_ROOM_INFO_API_LIMIT;

			fsm.setState(STATE.INIT);

			return FsmSystem.ACTION.CONTINUE;
		}
	}

	/// <summary>
	/// Base for top-level states that need a name, the parent and the UI. subStateIndex is 0 unless
	/// overridden and feeds the low bits of the packed state index.
	/// </summary>
	private abstract class AbstractState : IFsmState
	{
		private string _name = string.Empty;

		private GPInetLeagueReadyState _parent = null;
		private GPInternetReadyUI _ui = null;

		protected AbstractState(string name, GPInetLeagueReadyState parent, GPInternetReadyUI ui)
		{
			_name = name;
			_parent = parent;

			_ui = ui;
		}

		public string name
		{
			get
			{
				return _name;
			}
		}

		public virtual int subStateIndex
		{
			get
			{
				return 0;
			}
		}

		protected GPInetLeagueReadyState parent
		{
			get
			{
				return _parent;
			}
		}

		protected GPInternetReadyUI ui
		{
			get
			{
				return _ui;
			}
		}

		public abstract void entry(FsmSystem fsm);
		public abstract FsmSystem.ACTION execute(FsmSystem fsm);
		public abstract void exit(FsmSystem fsm);
	}

	/// <summary>
	/// Idle state used after an OS disconnect. It only waits for the player to confirm the exit
	/// message and then goes to the top.
	/// </summary>
	private class WaitUiState : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		public WaitUiState(string name, GPInetLeagueReadyState parent, GPInternetReadyUI ui)
			: base(name, parent, ui)
		{
		}

		public override void entry(FsmSystem fsm)
		{
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
		}

		public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
		{
			switch(msg)
			{
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_EXIT_ROOM_MESSAGE:
				onDecideExitRoomMessage();
				break;
			}
		}

		private void onDecideExitRoomMessage()
		{
			if (ui != null)
			{
				ui.closeExitRoomMessage();
			}

			if (parent != null)
			{
				parent.toTop();
			}
		}
	}

	/// <summary>
	/// Disconnects in steps. It shows the connect dialog and waits for any running room operation
	/// to finish, then picks the final branch from the reason, and both branches disconnect on
	/// entry. The back-to-top branch waits for the network to report started and goes to the top.
	/// The dissolution branch shows a message and waits in WAIT_UI for the player to confirm.
	/// </summary>
	private class DisconnectState : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		public enum DISCONNECT_REASON
		{
			FOR_BACK_TO_TOP = 0,
			ROOM_DISSOLUTION,
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812")]
		private struct State
		{
			// ReSharper disable InconsistentNaming
			public int INIT;
			public int WAIT_UI;
			public int WAIT_SUB_PROCESS;
			public int PRE_DISCONNECT;
			public int BACK_TO_TOP;
			public int ROOM_DISSOLUTION;
			public int END;
			// ReSharper restore InconsistentNaming
		}

		private FsmSystem _fsm = new FsmSystem();
		private readonly State STATE;

		private readonly int START_STATE_INDEX;

		/// <summary>
		/// Maps each reason to its final state. PRE_DISCONNECT falls back to BACK_TO_TOP for any
		/// reason without an entry.
		/// </summary>
		private readonly Dictionary<DISCONNECT_REASON, int> DISCONNECT_STATE_TBL;

		private DISCONNECT_REASON _disconnectReason;

		public DisconnectState(string name, GPInetLeagueReadyState parent, GPInternetReadyUI ui)
			: base(name, parent, ui)
		{
			_fsm.init(7);

			// ReSharper disable InconsistentNaming
			STATE.INIT = _fsm.add(new FsmState("init"));
			STATE.WAIT_UI = _fsm.add(new FsmState("waitUi"));
			STATE.WAIT_SUB_PROCESS = _fsm.add(new FsmState("waitSubProcess", entryWaitSubProcess, execWaitSubProcess));
			STATE.PRE_DISCONNECT = _fsm.add(new FsmState("preDisconnect", null, execPreDisconnect));
			STATE.BACK_TO_TOP = _fsm.add(new FsmState("backToTop", entryDisconnect, execBackToTop));
			STATE.ROOM_DISSOLUTION = _fsm.add(new FsmState("roomDissolution", entryDisconnect, execRoomDissolution));
			STATE.END = _fsm.add(new FsmState("end"));
			// ReSharper restore InconsistentNaming

			_fsm.execute();

			START_STATE_INDEX = STATE.WAIT_SUB_PROCESS;

			DISCONNECT_STATE_TBL = new Dictionary<DISCONNECT_REASON, int>()
			{
				{DISCONNECT_REASON.FOR_BACK_TO_TOP, STATE.BACK_TO_TOP},
				{DISCONNECT_REASON.ROOM_DISSOLUTION, STATE.ROOM_DISSOLUTION},
			};
		}

		public override int subStateIndex
		{
			get
			{
				return _fsm.curStateIndex;
			}
		}

		public override void entry(FsmSystem fsm)
		{
			_fsm.setState(START_STATE_INDEX);
		}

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

		public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
		{
			switch (msg)
			{
				case GPInternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_DISSOLUTION_MESSAGE:
					onDecideRoomDissolutionMessage(_fsm);
					break;
			}
		}

		public void setDisconnectReason(DISCONNECT_REASON disconnectReason)
		{
			_disconnectReason = disconnectReason;
		}

		/// <summary>
		/// Acts only while waiting for the dissolution confirmation, so the same message at any
		/// other step is ignored.
		/// </summary>
		private void onDecideRoomDissolutionMessage(FsmSystem fsm)
		{
			if (!fsm.isState(STATE.WAIT_UI) || parent == null || ui == null)
			{
				return;
			}

			ui.closeRoomDissolutionMessage();
			parent.toTop();
			fsm.setState(STATE.END);
		}

		private void entryWaitSubProcess(FsmSystem fsm)
		{
			if (ui == null)
			{
				return;
			}

			ui.showConnectDialog();
		}

		/// <summary>
		/// Holds until the sub-process is idle, so the disconnect does not cut into an open or
		/// close that is in progress.
		/// </summary>
		private FsmSystem.ACTION execWaitSubProcess(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			if (parent.isExecuteSubProcess())
			{
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.PRE_DISCONNECT);

			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execPreDisconnect(FsmSystem fsm)
		{
			int nextStateIndex = STATE.BACK_TO_TOP;
			int disconnectEndStateIndex = -1;
			if (DISCONNECT_STATE_TBL.TryGetValue(_disconnectReason, out disconnectEndStateIndex))
			{
				nextStateIndex = disconnectEndStateIndex;
			}

			fsm.setState(nextStateIndex);

			return FsmSystem.ACTION.CONTINUE;
		}

		private void entryDisconnect(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			networkManager.disconnect(false);
		}

		private FsmSystem.ACTION execBackToTop(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!networkManager.isStarted)
			{
				return FsmSystem.ACTION.END;
			}

			if (parent != null)
			{
				parent.toTop();
			}

			fsm.setState(STATE.END);

			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execRoomDissolution(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!networkManager.isStarted)
			{
				return FsmSystem.ACTION.END;
			}

			if (ui != null)
			{
				ui.showRoomDissolutionMessage();
			}

			fsm.setState(STATE.WAIT_UI);

			return FsmSystem.ACTION.END;
		}
	}

	/// <summary>
	/// Builds an open six-slot room named after the local account, with the default league rule and
	/// a random map. It applies the room locally, starts the league match search and hands over to
	/// ReadyForRandom straight away.
	/// </summary>
	private class RandomMatchState : AbstractState
	{
		public RandomMatchState(string name, GPInetLeagueReadyState parent, GPInternetReadyUI ui)
			: base(name, parent, ui)
		{
		}

		public override void entry(FsmSystem fsm)
		{
			if (parent == null || ui == null)
			{
				return;
			}

			LocaleManager.LANGUAGE lang = LocaleManager.toLanguageDef(LocaleManager.getLanguageCode());

			NetworkManager.RoomGameInfo roomInfo;
			
			roomInfo = new NetworkManager.RoomGameInfo()
			{
				name = SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname(),
				lang = (byte)lang,
				playerCount = 0,
				playerMax = PLAYER_MAX,
				stationMax = PLAYER_MAX,
				isOpened = true,
			};

			roomInfo.setRule(BattleDef.GP_INET_LEAGUE_DEFAULT_RULE);

			GPMapInfoDataTable.GPMapInfoData gpMapInfoData = parent.getRandomMapInfo();
			roomInfo.setGpMap(MapDataManager.getGpMapId(gpMapInfoData));

			parent.setSettingFromRoomInfo(roomInfo);

			NetworkManager.RandomMatchSettings randomMatchSettings = parent.getRandomMatchSettings();

			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			networkManager.startGpLeagueMatch(ref roomInfo, randomMatchSettings);

			parent.startReadyForRandom();
			ui.showRandomMatchRoomSearch();
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
		}
	}

	/// <summary>
	/// Waits for the network to be ready, then for at least two stations, and reads back the room
	/// info. The station count must then stay unchanged for WAIT_STABILIZE_TIME before the clone
	/// starts, and any change during that wait restarts from WAIT_READY.
	/// </summary>
	private class ReadyForRandom : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812")]
		private struct State
		{
			// ReSharper disable InconsistentNaming
			public int INIT;
			public int WAIT_READY;
			public int WAIT_MATCHING;
			public int GET_ROOM_INFO;
			public int WAIT_STABILIZE;
			public int END;
			// ReSharper restore InconsistentNaming
		}

		private FsmSystem _fsm = new FsmSystem();
		private readonly State STATE;

		private readonly int START_STATE_INDEX;

		private int _stationCount = 0;
		private float _tmpTimer = 0.0f;

		public ReadyForRandom(string name, GPInetLeagueReadyState parent, GPInternetReadyUI ui)
			: base(name, parent, ui)
		{
			_fsm.init(6);

			// ReSharper disable InconsistentNaming
			STATE.INIT = _fsm.add(new FsmState("init"));
			STATE.WAIT_READY = _fsm.add(new FsmState("waitReady", null, execWaitReady));
			STATE.WAIT_MATCHING = _fsm.add(new FsmState("waitMatching", entryWaitMatching, execWaitMatching));
			STATE.GET_ROOM_INFO = _fsm.add(new FsmState("getRoomInfo", null, execGetRoomInfo));
			STATE.WAIT_STABILIZE = _fsm.add(new FsmState("waitStabilize", entryWaitStabilize, execWaitStabilize));
			STATE.END = _fsm.add(new FsmState("end"));
			// ReSharper restore InconsistentNaming

			_fsm.execute();

			START_STATE_INDEX = STATE.WAIT_READY;
		}

		public override int subStateIndex
		{
			get
			{
				return _fsm.curStateIndex;
			}
		}

		public override void entry(FsmSystem fsm)
		{
			_fsm.setState(START_STATE_INDEX);
		}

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

		public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
		{
			switch(msg)
			{
				case GPInternetReadyUI.INTERACTION_MSG.CANCEL_RANDOM_MATCHING:
					onCancelRandomMatching();
					break;
			}
		}

		/// <summary>
		/// A cancel is honored only once the network is ready; before that the message is dropped.
		/// </summary>
		private void onCancelRandomMatching()
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!networkManager.isReady)
			{
				return;
			}

			if (ui != null)
			{
				ui.closeRandomMatchRoomSearch();
			}

			if (parent != null)
			{
				parent.startDisconnect(DisconnectState.DISCONNECT_REASON.FOR_BACK_TO_TOP);
			}
		}

		private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
		{
			if (parent == null || ui == null)
			{
				return FsmSystem.ACTION.END;
			}

			// 部屋作成まで待つ
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!networkManager.isReady)
			{
				return FsmSystem.ACTION.END;
			}

			ui.setActiveRandomMatchBackIndicator(true);

			fsm.setState(STATE.WAIT_MATCHING);

			return FsmSystem.ACTION.END;
		}

		private void entryWaitMatching(FsmSystem fsm)
		{
			if (parent == null)
			{
				return;
			}

			parent.resetRecieveData();
		}

		private FsmSystem.ACTION execWaitMatching(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			int stationCount = networkManager.getStationCount();

			if (stationCount < CREATE_ROOM_STATION_MIN)
			{
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.GET_ROOM_INFO);

			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execGetRoomInfo(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.setSettingFromNetworkRoomInfo();
			fsm.setState(STATE.WAIT_STABILIZE);

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Records the station count at the start of the stable wait so each frame can compare
		/// against it. Example: three stations at entry and a fourth joining after 1.5 seconds send
		/// the machine back to WAIT_READY, so the three-second wait starts again.
		/// </summary>
		private void entryWaitStabilize(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			_stationCount = networkManager.getStationCount();

			_tmpTimer = WAIT_STABILIZE_TIME;
		}

		private FsmSystem.ACTION execWaitStabilize(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			int stationCount = networkManager.getStationCount();
			if (_stationCount != stationCount)
			{
				fsm.setState(STATE.WAIT_READY);
				return FsmSystem.ACTION.END;
			}

			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if (0.0f < _tmpTimer)
			{
				return FsmSystem.ACTION.END;
			}

			parent.startClone();
			fsm.setState(STATE.END);

			return FsmSystem.ACTION.END;
		}
	}

	/// <summary>
	/// Clones the session and runs team character select. After cloning with a fresh seed, it
	/// spends a couple of steps refreshing names, opens the room through the sub-process, sets
	/// default teams and random emblems, and shows the select panel. With fewer than two stations
	/// the room dissolves. With six stations whose states have caught up, it switches to a timed
	/// select that starts the battle once everyone is fixed or time runs out. A second small
	/// machine shows the chosen map and then the rule panel.
	/// </summary>
	private class CloneState : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812")]
		private struct State
		{
			// ReSharper disable InconsistentNaming
			public int INIT;
			public int WAIT_READY;
			public int START_CLONE;
			public int WAIT_CLONE;
			public int DEFERMENT;
			public int WAIT_SUB_PROCESS;
			public int OPEN_ROOM;
			public int PRE_CHARACTER_SELECT;
			public int WAIT_CHARACTER_SELECT;
			public int CHARACTER_SELECT;
			public int CHARACTER_SELECT_WITH_TIME_LIMIT;
			public int END;
			// ReSharper restore InconsistentNaming
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812")]
		private struct ShowMapState
		{
			// ReSharper disable InconsistentNaming
			public int INIT;
			public int OPEN;
			public int SHOW;
			public int END;
			// ReSharper restore InconsistentNaming
		}

		private FsmSystem _fsm = new FsmSystem();
		private FsmSystem _showMapFsm = new FsmSystem();
		private readonly State STATE;
		private readonly ShowMapState SHOW_MAP_STATE;

		private readonly int START_STATE_INDEX;

		private const int RANDOM_SEED_MIN = 0;
		/// <summary>
		/// The seed draw uses Unity's integer Random.Range, so the seed is at least 0 and below
		/// int.MaxValue.
		/// </summary>
		private const int RANDOM_SEED_MAX = int.MaxValue;

		private const float NET_QUALITY_REFRESH_INTERVAL = 2.0f;

		private float _netQualityRefreshTimer = 0.0f;

		private const float DISP_RETURN_CHARACTER_SELECT_MESSAGE_TIME = 3.0f;

		private float _tmpTimer = 0.0f;
		private float _prevCloneClock = 0.0f;

		private int _playerCount = 0;

		private float _showSelectedMapTimer = 0.0f;

		public CloneState(string name, GPInetLeagueReadyState parent, GPInternetReadyUI ui)
			: base(name, parent, ui)
		{
			_fsm.init(12);

			// ReSharper disable InconsistentNaming
			STATE.INIT = _fsm.add(new FsmState("init"));
			STATE.WAIT_READY = _fsm.add(new FsmState("waitReady", null, execWaitReady));
			STATE.START_CLONE = _fsm.add(new FsmState("startClone", entryStartClone, execStartClone));
			STATE.WAIT_CLONE = _fsm.add(new FsmState("waitClone", null, execWaitClone));
			STATE.DEFERMENT = _fsm.add(new FsmState("deferment", null, execDeferment));
			STATE.WAIT_SUB_PROCESS = _fsm.add(new FsmState("waitSubProcess", null, execWaitSubProcess));
			STATE.OPEN_ROOM = _fsm.add(new FsmState("openRoom", entryOpenRoom, execOpenRoom));
			STATE.PRE_CHARACTER_SELECT = _fsm.add(new FsmState("preCharacterSelect", null, execPreCharacterSelect));
			STATE.WAIT_CHARACTER_SELECT = _fsm.add(new FsmState("waitCharacterSelect", entryWaitCharacterSelect, execWaitCharacterSelect));
			STATE.CHARACTER_SELECT = _fsm.add(new FsmState("characterSelect", null, execCharacterSelect));
			STATE.CHARACTER_SELECT_WITH_TIME_LIMIT = _fsm.add(new FsmState("characterSelectWithTimeLimit", entryCharacterSelectWithTimeLimit, execCharacterSelectWithTimeLimit, exitCharacterSelectWithTimeLimit));
			STATE.END = _fsm.add(new FsmState("end"));
			// ReSharper restore InconsistentNaming

			_fsm.execute();

			_showMapFsm.init(4);

			// ReSharper disable InconsistentNaming
			SHOW_MAP_STATE.INIT = _showMapFsm.add(new FsmState("init"));
			SHOW_MAP_STATE.OPEN = _showMapFsm.add(new FsmState("open", entryShowMapOpen, execShowMapOpen));
			SHOW_MAP_STATE.SHOW = _showMapFsm.add(new FsmState("show", entryShowMap, execShowMap));
			SHOW_MAP_STATE.END = _showMapFsm.add(new FsmState("end"));
			// ReSharper restore InconsistentNaming

			_showMapFsm.execute();

			START_STATE_INDEX = STATE.WAIT_READY;
		}

		public override int subStateIndex
		{
			get
			{
				return _fsm.curStateIndex;
			}
		}

		public override void entry(FsmSystem fsm)
		{
			_fsm.setState(START_STATE_INDEX);
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			_fsm.execute();

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Closes the map message before resetting both inner machines, so leaving in the middle of
		/// the display leaves no dialog open.
		/// </summary>
		public override void exit(FsmSystem fsm)
		{
			if (ui != null)
			{
				ui.hideSubmitMapSelectMassageMapInfo();
				ui.closeSubmitMapSelectMassage();
			}

			_fsm.setState(STATE.INIT);
			_fsm.execute();
			_fsm.execute();

			_showMapFsm.setState(SHOW_MAP_STATE.INIT);
			_showMapFsm.execute();
			_showMapFsm.execute();
		}

		public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
		{
			switch(msg)
			{
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_EXIT_ROOM:
				onDecideExitRoom();
				break;

			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_RETURN_CHARACTER_SELECT_MESSAGE:
				onDecideReturnCharacterSelectMessage();
				break;
			}
		}

		private void onDecideExitRoom()
		{
			if (ui != null)
			{
				ui.closeExitRoomDialog(true);
			}

			if (parent != null)
			{
				parent.startDisconnect(DisconnectState.DISCONNECT_REASON.FOR_BACK_TO_TOP);
			}
		}

		private void onDecideReturnCharacterSelectMessage()
		{
			if (ui != null)
			{
				ui.closeReturnCharacterSelectMessage();
			}
		}

		private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!networkManager.isReady)
			{
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.START_CLONE);

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Clears old received data and picks this station's seed before the clone starts, so the
		/// send callback already has it.
		/// </summary>
		private void entryStartClone(FsmSystem fsm)
		{
			if (parent == null || ui == null)
			{
				return;
			}

			parent.resetRecieveData();
			parent.setSendRandSeed(Random.Range(RANDOM_SEED_MIN, RANDOM_SEED_MAX));

			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			networkManager.startCloneInReady(PLAYER_COUNT_IN_STATION);

			ui.closeWaitMemberDialog();
		}

		private FsmSystem.ACTION execStartClone(FsmSystem fsm)
		{
			fsm.setState(STATE.WAIT_CLONE);

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// WAIT_CLONE and DEFERMENT each take one step and refresh screen names before the machine
		/// waits for the sub-process to be free to open the room.
		/// </summary>
		private FsmSystem.ACTION execWaitClone(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.updatePlayerInfo();
			fsm.setState(STATE.DEFERMENT);

			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execDeferment(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.updatePlayerInfo();
			fsm.setState(STATE.WAIT_SUB_PROCESS);

			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execWaitSubProcess(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.updatePlayerInfo();

			if (!parent.isExecutableSubProcess(SubProcess.PROCESS_TYPE.OPEN_ROOM))
			{
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.OPEN_ROOM);

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Host data is unlocked before the room is opened; GotoBattleState fixes it again before
		/// closing.
		/// </summary>
		private void entryOpenRoom(FsmSystem fsm)
		{
			if (parent == null)
			{
				return;
			}

			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			networkManager.setFixHostDataDisable();

			parent.startOpenRoom();
		}

		private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			if (parent.isExecuteSubProcess())
			{
				return FsmSystem.ACTION.END;
			}

			parent.setDefaultTeam();
			parent.setRandomEmblem();
			parent.setCloneUIs();
			fsm.setState(STATE.PRE_CHARACTER_SELECT);

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Clears the matching UI, starts the inactivity timeout with a full timer and opens
		/// character select. It clears received data so only players present during select are
		/// shown, and zeroes the player count so the first updatePlayerInfo call refreshes the
		/// names.
		/// </summary>
		private FsmSystem.ACTION execPreCharacterSelect(FsmSystem fsm)
		{
			if (parent == null || ui == null)
			{
				return FsmSystem.ACTION.END;
			}

			ui.closeConnectDialog();
			ui.hideTopPanel();
			ui.hideMapPanel();
			ui.characterSelectPanel.reset();
			ui.hideForciblyAsSetSidewaysPanel();
			ui.closeRandomMatchRoomSearch();
			ui.setActiveLeagueInfo(false);

			parent.setTimeoutEnable(true);
			parent.resetTimeoutTimer();

			parent.startCharacterSelect();
			parent.resetRecieveData();
			_playerCount = 0;
			_netQualityRefreshTimer = 0.0f;
			fsm.setState(STATE.WAIT_CHARACTER_SELECT);

			return FsmSystem.ACTION.CONTINUE;
		}

		private void entryWaitCharacterSelect(FsmSystem fsm)
		{
			_tmpTimer = DISP_RETURN_CHARACTER_SELECT_MESSAGE_TIME;
		}

		/// <summary>
		/// Holds while the return-to-select message is open and closes it once
		/// DISP_RETURN_CHARACTER_SELECT_MESSAGE_TIME has passed. It then queues the display of the
		/// room's map and moves to CHARACTER_SELECT.
		/// </summary>
		private FsmSystem.ACTION execWaitCharacterSelect(FsmSystem fsm)
		{
			if (parent == null || ui == null)
			{
				return FsmSystem.ACTION.END;
			}

			updateNetQualityIcon();
			updatePlayerInfo();
			
			parent.recieveDataToCharacterUI();

			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if (_tmpTimer < 0.0f)
			{
				ui.closeReturnCharacterSelectMessage();
			}

			if (ui.isOpenReturnCharacterSelectMessage)
			{
				return FsmSystem.ACTION.END;
			}

			NetworkManager.RoomGameInfo roomInfo = parent._roomInfo;
			MapDataManager.GPMapID gpMapId = roomInfo.getGpMap();
			GPMapInfoDataTable.GPMapInfoData gpMapInfoData = SingletonBase<MapDataManager>.getInstance().getGpMapInfo(gpMapId);

			if (gpMapInfoData != null)
			{
				ui.setLeagueRuleInfo(gpMapInfoData);
				ui.setSubmitMapSelectMassageMapInfo(gpMapInfoData);
				_showMapFsm.setState(SHOW_MAP_STATE.OPEN);
			}

			fsm.setState(STATE.CHARACTER_SELECT);

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Checks the station count every step. Fewer than two dissolves the room, and six or more
		/// with every slot caught up switches to the timed phase. Otherwise it refreshes the map
		/// display, the icons, the names and the player panels.
		/// </summary>
		private FsmSystem.ACTION execCharacterSelect(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

			int stationCount = networkManager.getStationCount();
			if (stationCount < CREATE_ROOM_STATION_MIN)
			{
				parent.startDisconnect(DisconnectState.DISCONNECT_REASON.ROOM_DISSOLUTION);
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}
			else if (stationCount >= PLAYER_MAX && parent.checkOtherStationState())
			{
				fsm.setState(STATE.CHARACTER_SELECT_WITH_TIME_LIMIT);
				return FsmSystem.ACTION.CONTINUE;
			}

			updateShowSelectedMapInfo();
			updateNetQualityIcon();
			updatePlayerInfo();
			parent.recieveDataToCharacterUI();

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Loads the time limit from the define data and records the clone clock, so the countdown
		/// follows the clone clock rather than local frame time.
		/// </summary>
		private void entryCharacterSelectWithTimeLimit(FsmSystem fsm)
		{
			if (ui != null)
			{
				ui.setActiveCountDownTimer(true);
			}

			GPInetReadyDefData gpInetReadyDef = SingletonBase<DefineManager>.getInstance().gpInetReadyDef;
			_tmpTimer = gpInetReadyDef.gpLeagueReadyCharacterSelectTimeLimit;
			_prevCloneClock = getCloneClock();
		}

		private FsmSystem.ACTION execCharacterSelectWithTimeLimit(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

			int stationCount = networkManager.getStationCount();
			if (stationCount < PLAYER_MAX)
			{
				fsm.setState(STATE.CHARACTER_SELECT);
				return FsmSystem.ACTION.CONTINUE;
			}

			updateShowSelectedMapInfo();
			updateNetQualityIcon();
			updatePlayerInfo();
			parent.recieveDataToCharacterUI();

			// Subtracts the difference between successive clone clock readings. Example: readings
			// of 12.500 and then 12.533 seconds remove 0.033 seconds from the timer.
			float time = getCloneClock();
			float deltaTime = time - _prevCloneClock;
			_prevCloneClock = time;

			_tmpTimer -= deltaTime;

			GPInetReadyDefData gpInetReadyDef = SingletonBase<DefineManager>.getInstance().gpInetReadyDef;

			// Once the remaining time drops below the configured check threshold, a slot that
			// falls behind sends the machine back to untimed select. Otherwise the remaining
			// seconds are shown truncated, so 4.7 shows as 4.
			if (_tmpTimer < gpInetReadyDef.gpLeagueReadyCharacterSelectCheckStationCountStartRemainingTime && !parent.checkOtherStationState())
			{
				fsm.setState(STATE.CHARACTER_SELECT);
				return FsmSystem.ACTION.END;
			}
			else
			{
				if (ui != null)
				{
					int remainingTimeInteger = (int)_tmpTimer;
					ui.setCountDownTimerDirec(remainingTimeInteger);
				}
			}

			bool isAllFix = false;
			bool isGootoNext = false;
			bool canGotoNext = false;

			// Only isAllFix and isGootoNext affect the decision below.
			parent.getPlayersStatus(out isAllFix, out isGootoNext, out canGotoNext);

			// 前のシーンには戻れないけど全スタートだからバトル行ってもらう
			if ((isAllFix && isGootoNext) ||
				_tmpTimer < 0.0f)// 一応こっちもやる
			{
				parent.startGotoBattle();

				fsm.setState(STATE.END);
				return FsmSystem.ACTION.CONTINUE;
			}

			return FsmSystem.ACTION.END;
		}

		private void exitCharacterSelectWithTimeLimit(FsmSystem fsm)
		{
			if (ui != null)
			{
				ui.setActiveCountDownTimer(false);
			}
		}

		private void updateNetQualityIcon()
		{
			if (parent == null)
			{
				return;
			}

			float delte = SingletonBase<TimeAdapter>.getInstance().deltaTime;
			_netQualityRefreshTimer -= delte;

			if (_netQualityRefreshTimer > 0.0f)
			{
				return;
			}

			parent.setNetQualityIcons();
			_netQualityRefreshTimer = NET_QUALITY_REFRESH_INTERVAL;
		}

		/// <summary>
		/// Refreshes the names and clears received data only when the player count changes. It does
		/// nothing while the host index lies outside 0 to PLAYER_MAX.
		/// </summary>
		private void updatePlayerInfo()
		{
			if (parent == null)
			{
				return;
			}

			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			int hostIndex = networkManager.getHostIndex();
			if (hostIndex < 0 || hostIndex > PLAYER_MAX)
			{
				return;
			}

			int playerCount = networkManager.getPlayerCount();
			if (_playerCount == playerCount)
			{
				return;
			}

			parent.resetRecieveData();
			parent.updatePlayerInfo();
			_playerCount = playerCount;
		}

		private void updateShowSelectedMapInfo()
		{
			_showMapFsm.execute();
		}

		private void entryShowMapOpen(FsmSystem fsm)
		{
			if (ui == null)
			{
				return;
			}

			ui.showSubmitMapSelectMassage();

			GPInetReadyDefData gpInetReadyDef = SingletonBase<DefineManager>.getInstance().gpInetReadyDef;
			_showSelectedMapTimer = gpInetReadyDef.gpLeagueReadyDispSelectedMapWaitTime;
		}

		/// <summary>
		/// OPEN waits the configured delay after showing the message, then advances to SHOW.
		/// </summary>
		private FsmSystem.ACTION execShowMapOpen(FsmSystem fsm)
		{
			_showSelectedMapTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if (_showSelectedMapTimer > 0.0f)
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();

			return FsmSystem.ACTION.CONTINUE;
		}

		private void entryShowMap(FsmSystem fsm)
		{
			if (ui == null)
			{
				return;
			}

			ui.showSubmitMapSelectMassageMapInfo();

			GPInetReadyDefData gpInetReadyDef = SingletonBase<DefineManager>.getInstance().gpInetReadyDef;
			_showSelectedMapTimer = gpInetReadyDef.gpLeagueReadyDispSelectedMapTime;
		}

		/// <summary>
		/// Ends the map display when its time runs out or the player closes the message, then shows
		/// the rule panel.
		/// </summary>
		private FsmSystem.ACTION execShowMap(FsmSystem fsm)
		{
			if (ui == null)
			{
				return FsmSystem.ACTION.END;
			}

			_showSelectedMapTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if (_showSelectedMapTimer > 0.0f && ui.isOpenSubmitMapSelectMessage)
			{
				return FsmSystem.ACTION.END;
			}

			ui.closeSubmitMapSelectMassage();
			ui.showLeagueRulePanel();

			fsm.next();

			return FsmSystem.ACTION.END;
		}

		private float getCloneClock()
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			uint cloneClock = networkManager.getCloneClock();

			return MathUtility.millisecToSec(cloneClock);
		}
	}

	/// <summary>
	/// Finalizes the match. It fixes host data and closes the room, waits for room info, and gives
	/// the local player a random character if theirs is not fixed. It then waits until every
	/// station has caught up, derives the input delay from the worst round-trip time, writes the
	/// battle parameters and moves to the battle scene. checkError runs in most steps and drops
	/// back to CloneState if the clone ends or a station leaves.
	/// </summary>
	private class GotoBattleState : AbstractState
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812")]
		private struct State
		{
			// ReSharper disable InconsistentNaming
			public int INIT;
			public int WAIT_SUB_PROCESS_FOR_CLOSE_ROOM;
			public int CLOSE_ROOM;
			public int GET_ROOM_INFO;
			public int PRE_RANDOM_SELECT_CHARACTER;
			public int RANDOM_SELECT_CHARACTER;
			public int POST_RANDOM_SELECT_CHARACTER;
			public int WAIT_STATE;
			public int GOTO_BATTLE;
			public int END_CLONE;
			public int END;
			// ReSharper restore InconsistentNaming
		}

		private FsmSystem _fsm = new FsmSystem();
		private readonly State STATE;

		private readonly int START_STATE_INDEX;

		private const float WAIT_GOTO_BATTLE_SYNC_MIN = 3.0f;

		private float _tmpTimer = 0.0f;

		private float _randomDispCharacterTimer = 0.0f;

		public GotoBattleState(string name, GPInetLeagueReadyState parent, GPInternetReadyUI ui)
			: base(name, parent, ui)
		{
			_fsm.init(11);

			// ReSharper disable InconsistentNaming
			STATE.INIT = _fsm.add(new FsmState("init"));
			STATE.WAIT_SUB_PROCESS_FOR_CLOSE_ROOM = _fsm.add(new FsmState("waitSubProcessForCloseRoom", null, execWaitSubProcessForCloseRoom));
			STATE.CLOSE_ROOM = _fsm.add(new FsmState("closeRoom", entryCloseRoom, execCloseRoom));
			STATE.GET_ROOM_INFO = _fsm.add(new FsmState("getRoomInfo", entryGetRoomInfo, execGetRoomInfo));
			STATE.PRE_RANDOM_SELECT_CHARACTER = _fsm.add(new FsmState("preRandomSelectCharacter", entryPreRandomSelectCharacter, execPreRandomSelectCharacter));
			STATE.RANDOM_SELECT_CHARACTER = _fsm.add(new FsmState("randomSelectCharacter", null, execRandomSelectCharacter));
			STATE.POST_RANDOM_SELECT_CHARACTER = _fsm.add(new FsmState("postRandomSelectCharacter", entryPostRandomSelectCharacter, execPostRandomSelectCharacter));
			STATE.WAIT_STATE = _fsm.add(new FsmState("waitState", null, execWaitState));
			STATE.GOTO_BATTLE = _fsm.add(new FsmState("gotoBattle", entryGotoBattle, execGotoBattle));
			STATE.END_CLONE = _fsm.add(new FsmState("endClone", null, execEndClone));
			STATE.END = _fsm.add(new FsmState("end"));
			// ReSharper restore InconsistentNaming

			_fsm.execute();

			START_STATE_INDEX = STATE.WAIT_SUB_PROCESS_FOR_CLOSE_ROOM;
		}

		public override int subStateIndex
		{
			get
			{
				return _fsm.curStateIndex;
			}
		}

		public override void entry(FsmSystem fsm)
		{
			if (ui != null)
			{
				ui.hideAllNextArrow();
				ui.setActiveGotoBattleText(true);
				ui.goToBattle();
			}

			_fsm.setState(START_STATE_INDEX);
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			_fsm.execute();

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Turns off the inactivity timeout when leaving. If cloning restarts, CloneState's
		/// PRE_CHARACTER_SELECT enables it again.
		/// </summary>
		public override void exit(FsmSystem fsm)
		{
			_fsm.setState(STATE.INIT);
			_fsm.execute();
			_fsm.execute();

			if (parent != null)
			{
				parent.setTimeoutEnable(false);
			}

			if (ui != null)
			{
				ui.setActiveGotoBattleText(false);
			}
		}

		private FsmSystem.ACTION execWaitSubProcessForCloseRoom(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.recieveDataToCharacterUI();

			if (!parent.isExecutableSubProcess(SubProcess.PROCESS_TYPE.CLOSE_ROOM))
			{
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.CLOSE_ROOM);

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Host data is fixed before the close request is issued.
		/// </summary>
		private void entryCloseRoom(FsmSystem fsm)
		{
			if (parent == null)
			{
				return;
			}

			parent.fixHostData();
			parent.startCloseRoom();
		}

		/// <summary>
		/// Advances once a room info request is allowed, which needs the close to have finished and
		/// the cooldown to have run out.
		/// </summary>
		private FsmSystem.ACTION execCloseRoom(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.recieveDataToCharacterUI();

			if (!parent.isExecutableSubProcess(SubProcess.PROCESS_TYPE.GET_ROOM_INFO))
			{
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.GET_ROOM_INFO);

			return FsmSystem.ACTION.END;
		}

		private void entryGetRoomInfo(FsmSystem fsm)
		{
			if (parent == null)
			{
				return;
			}

			parent.startGetRoomInfo();
		}

		private FsmSystem.ACTION execGetRoomInfo(FsmSystem fsm)
		{
			if (checkError())
			{
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}

			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.recieveDataToCharacterUI();

			if (parent.isExecuteSubProcess())
			{
				return FsmSystem.ACTION.END;
			}

			bool isFixMine = parent.isFixMine();
			if (!isFixMine)
			{
				// 自分ペア決まってないけど他人が先に決まっている場合があるので
				fsm.setState(STATE.PRE_RANDOM_SELECT_CHARACTER);
			}
			else
			{
				fsm.setState(STATE.WAIT_STATE);
			}

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Staggers random picks by team position: member 0 picks at once, member 1 after 3 seconds
		/// and member 2 after 6. Example: player 4 is member 2 and waits 6 seconds. By then
		/// teammates 0 and 2 may have fixed picks, which setRandomCharacter avoids.
		/// </summary>
		private void entryPreRandomSelectCharacter(FsmSystem fsm)
		{
			if (parent == null)
			{
				return;
			}

			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			int playerIndex = networkManager.getMyIndex();
			int memberIndex = parent.getMemberIndex(playerIndex);

			_tmpTimer = RANDOM_SELECT_CHARACTER_TIME * memberIndex;
			_randomDispCharacterTimer = UPDATE_RANDOM_DISP_CHARACTER_TIME;

			parent.startRandomSelectCharacter();
		}

		/// <summary>
		/// While waiting, changes the random preview every UPDATE_RANDOM_DISP_CHARACTER_TIME and
		/// keeps the player panels up to date.
		/// </summary>
		private FsmSystem.ACTION execPreRandomSelectCharacter(FsmSystem fsm)
		{
			if (checkError())
			{
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}

			updateRandomSelectingharacter();

			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.recieveDataToCharacterUI();

			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

			if (0.0f < _tmpTimer)
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();

			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execRandomSelectCharacter(FsmSystem fsm)
		{
			if (checkError())
			{
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}

			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.setRandomCharacter();

			fsm.next();

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Waits RANDOM_SELECT_CHARACTER_POST_WAIT_TIME after the pick is submitted, keeping the
		/// panels updated, before moving on.
		/// </summary>
		private void entryPostRandomSelectCharacter(FsmSystem fsm)
		{
			_tmpTimer = RANDOM_SELECT_CHARACTER_POST_WAIT_TIME;
		}

		private FsmSystem.ACTION execPostRandomSelectCharacter(FsmSystem fsm)
		{
			if (checkError())
			{
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}

			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.recieveDataToCharacterUI();

			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

			if (0.0f < _tmpTimer)
			{
				return FsmSystem.ACTION.END;
			}

			fsm.next();

			return FsmSystem.ACTION.END;
		}
		/// <summary>
		/// Waits until every slot has reached at least this station's packed state.
		/// </summary>
		private FsmSystem.ACTION execWaitState(FsmSystem fsm)
		{
			if (checkError())
			{
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}

			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.recieveDataToCharacterUI();

			if (!parent.checkOtherStationState())
			{
				return FsmSystem.ACTION.END;
			}

			fsm.setState(STATE.GOTO_BATTLE);

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Takes the largest round-trip time reported across the six slots and converts it to an
		/// input delay for the send callback. Example: reports of 40, 120 and 80 give 120.
		/// WAIT_GOTO_BATTLE_SYNC_MIN then keeps the state running for at least that long.
		/// </summary>
		private void entryGotoBattle(FsmSystem fsm)
		{
			if (parent == null || ui == null)
			{
				return;
			}

			int maxRtt = 0;
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

			for (int i = 0; i < PLAYER_MAX; ++i)
			{
				int rtt = networkManager.getPlayerMaxRtt(i);
				if (rtt <= maxRtt)
				{
					continue;
				}
				maxRtt = rtt;
			}

			byte inputDelay = NetworkManager.convGpInetRttToInputDelays(maxRtt);
			parent.setSendInputDelay(inputDelay);

			_tmpTimer = WAIT_GOTO_BATTLE_SYNC_MIN;
		}

		/// <summary>
		/// After the minimum wait, builds the battle parameters from the received data and sets the
		/// loading tips for the chosen map.
		/// </summary>
		private FsmSystem.ACTION execGotoBattle(FsmSystem fsm)
		{
			if (checkError())
			{
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}

			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}

			parent.recieveDataToCharacterUI();

			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

			if (0.0f < _tmpTimer)
			{
				return FsmSystem.ACTION.END;
			}

			parent.setSettingFromRecieveDataAndRoomInfo();

			MapDataManager mapDataManager = SingletonBase<MapDataManager>.getInstance();
			GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

			GPMapInfoDataTable.GPMapInfoData gpMapInfoData = mapDataManager.getGpMapInfo(gameSceneManager.param.mapParam.gpMapId);

			string tipsKey = mapDataManager.findGpTipsKeyByGpMapInfo(gpMapInfoData);
			gameSceneManager.setTipsText(tipsKey);

			fsm.setState(STATE.END_CLONE);

			return FsmSystem.ACTION.END;
		}

		private void exitGotoBattle(FsmSystem fsm)
		{
			if (ui == null)
			{
				return;
			}

			ui.setActiveGotoBattleText(false);
		}

		/// <summary>
		/// Detaches the send and receive callbacks before the scene change so no late packet writes
		/// into the table. It then prepares the clone sync and loads the battle scene.
		/// </summary>
		private FsmSystem.ACTION execEndClone(FsmSystem fsm)
		{
			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			networkManager.setSendCBs(null);
			networkManager.setRecieveCBs(null);

			if (parent != null)
			{
				parent.readyForCloneToSync();
				parent.moveScene("GPInetLeagueMultiBattle");
			}

			fsm.setState(STATE.END);

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Returns true after sending everyone back to character select when the clone has ended or
		/// the station count is not exactly six, and callers then end this inner machine. It
		/// returns false without checking when the parent or UI is missing.
		/// </summary>
		private bool checkError()
		{
			if (parent == null || ui == null)
			{
				return false;
			}

			NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (networkManager.isClone && networkManager.getStationCount() == PLAYER_MAX)
			{
				return false;
			}

			networkManager.endClone();
			ui.showReturnCharacterSelectMessage();
			ui.setCharacterSelectAllFixState();
			parent.startClone();

			return true;
		}

		/// <summary>
		/// Counts down the preview timer and shows a new random character each time it runs out.
		/// </summary>
		private void updateRandomSelectingharacter()
		{
			_randomDispCharacterTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

			if (0.0f < _randomDispCharacterTimer)
			{
				return;
			}

			_randomDispCharacterTimer = UPDATE_RANDOM_DISP_CHARACTER_TIME;

			if (parent != null)
			{
				parent.dispRandomSelectingCharacter();
			}
		}
	}
}
