using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GPInetFreeReadyState : IFsmState, GPInternetReadyUI.IInteractionMsgReceiver
{
	private partial class CloneState : GPInetFreeReadyState.AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		/// <summary>
		/// Chooses which selection step the clone lands in once the room is open; later steps skip
		/// the earlier ones by applying defaults.
		/// </summary>
		public enum START_TYPE
		{
			TEAM_SELECT,
			EMBLEM_SELECT,
			CHARACTER_SELECT
		}

		private struct State
		{
			public int INIT;

			public int START_CLONE;

			public int WAIT_CLONE;

			public int DEFERMENT;

			public int WAIT_SUB_PROCESS;

			public int WAIT_SET_ROOM_INFO;

			public int OPEN_ROOM;

			public int RETURN_TO_TEAM_SELECT;

			public int CLONE_IN_TEAM_SELECT;

			public int CLONE_IN_EMBLEM_SELECT;

			public int CLONE_IN_CHARACTER_SELECT;

			public int END;
		}

		public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
		{
			switch (msg)
			{
			case GPInternetReadyUI.INTERACTION_MSG.UTILITY_01:
				if (parent != null)
				{
					// The utility menu stays closed during team and emblem selection; only
					// character selection opens it.
					if (_fsm.isState(STATE.CLONE_IN_TEAM_SELECT) || _fsm.isState(STATE.CLONE_IN_EMBLEM_SELECT))
					{
						break;
					}
					if (_fsm.isState(STATE.CLONE_IN_CHARACTER_SELECT))
					{
						parent.showUtilityMenuDialog();
					}
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_UTILITY_RULE:
				if (parent != null)
				{
					parent.onDecideConfirmationRules();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_FORCIBLY_AS_SET_SIDEWAYS:
				if (parent != null)
				{
					parent.onDecideForciblyAsSetSideways();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_RULE_SETTING:
				if (parent != null)
				{
					parent.onDecideRuleSettings();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.CANCEL_RULE_SETTING:
				if (parent != null)
				{
					parent.onCancelRuleSettings();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_STAGE_SELECT:
				if (parent != null)
				{
					parent.onDecideStageSelect();
				}
				// Deciding a stage always pushes the room info out and waits for it, even if
				// parent is null.
				_fsm.setState(STATE.WAIT_SET_ROOM_INFO);
				_fsm.execute();
				break;
			case GPInternetReadyUI.INTERACTION_MSG.CANCEL_STAGE_SELECT:
				if (parent != null)
				{
					parent.onCancelStageSelect();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_RETURN_TEAM_SELECT_MESSAGE:
				if (ui != null)
				{
					ui.hideRuleSetting();
					ui.hideMapPanel();
					ui.hideEmblemPanel();
					ui.hideCharacterPanel();
					ui.hideForciblyAsSetSidewaysPanel();
					ui.closeExitRoomDialog(false);
				}
				// With no matching start type, the state is left unchanged.
				switchStartCloneByStartType();
				break;
			}
		}

		public void setStartType(START_TYPE type)
		{
			_startType = type;
		}

		private void entryStartClone(FsmSystem fsm)
		{
			// Starts as one member per station; the host keeps this unless parent supplies its own
			// count.
			int memberNum = 1;
			if (parent != null)
			{
				parent.resetRecieveData();
				parent.setSendRandomSeed(UnityEngine.Random.Range(0, RANDOM_SEED_MAX));
				memberNum = parent.getMemberNumInStation();
			}
			if (ui != null)
			{
				ui.closeWaitMemberDialog();
			}
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			_playerCount = instance.getPlayerCount();
			// A non-host derives members per station from the room's limits, e.g. playerMax 8 over
			// stationMax 4 gives 2. A stationMax of zero would throw on the division.
			if (!instance.isHost)
			{
				NetworkManager.RoomGameInfo info = new NetworkManager.RoomGameInfo();
				instance.getRoomInfo(ref info);
				int stationMax = info.stationMax;
				int playerMax = info.playerMax;
				// Zeroed so the first checkPlayerCount after cloning always reports a change and
				// pushes the real count to parent.
				_playerCount = 0;
				memberNum = playerMax / stationMax;
				if (parent != null)
				{
					parent.setMemberNumInStation(memberNum);
				}
			}
			// Cloning starts only after the member count is settled, because it is passed in here.
			instance.startCloneInReady(memberNum);
		}

		private FsmSystem.ACTION execStartClone(FsmSystem fsm)
		{
			fsm.setState(STATE.WAIT_CLONE);
			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execWaitClone(FsmSystem fsm)
		{
			// WAIT_CLONE and DEFERMENT each spend one frame refreshing the player count before
			// sub-process polling begins.
			checkPlayerCount();
			if (parent != null)
			{
				parent.updatePlayerCount(_playerCount);
			}
			fsm.setState(STATE.DEFERMENT);
			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execDeferment(FsmSystem fsm)
		{
			checkPlayerCount();
			if (parent != null)
			{
				parent.updatePlayerCount(_playerCount);
			}
			fsm.setState(STATE.WAIT_SUB_PROCESS);
			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execWaitSubProcess(FsmSystem fsm)
		{
			checkPlayerCount();
			if (parent != null)
			{
				parent.updatePlayerCount(_playerCount);
			}
			// Stays here while parent's sub FSM runs; with no parent it never leaves this state.
			if (parent == null || parent.isExecuteSubFsm())
			{
				return FsmSystem.ACTION.END;
			}
			fsm.setState(STATE.OPEN_ROOM);
			return FsmSystem.ACTION.END;
		}

		private void entryOpenRoom(FsmSystem fsm)
		{
			if (!(parent == null))
			{
				parent.startOpenRoom();
			}
		}

		private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
		{
			if (parent == null || parent.isExecuteSubFsm())
			{
				return FsmSystem.ACTION.END;
			}
			int state;
			switch (_startType)
			{
			case START_TYPE.TEAM_SELECT:
				state = STATE.CLONE_IN_TEAM_SELECT;
				break;
			case START_TYPE.EMBLEM_SELECT:
				// Entering past team selection needs default team data, and past emblem selection
				// also a default emblem, since those screens are skipped.
				parent.setDefaultTeam();
				state = STATE.CLONE_IN_EMBLEM_SELECT;
				break;
			case START_TYPE.CHARACTER_SELECT:
				parent.setDefaultTeam();
				parent.setDefaultEmblem();
				state = STATE.CLONE_IN_CHARACTER_SELECT;
				break;
			default:
				state = STATE.CLONE_IN_TEAM_SELECT;
				break;
			}
			// Sets the clone UIs before the state change so the entry of the next state sees them
			// ready.
			parent.setCloneUIs();
			fsm.setState(state);
			return FsmSystem.ACTION.END;
		}

		private void entryReturnTeamSelect(FsmSystem fsm)
		{
			if (ui != null)
			{
				ui.setBattleSettingPanelDisplay(false);
				ui.showReturnTeamSelectMessage();
			}
		}

		private void entryCloneTeam(FsmSystem fsm)
		{
			if (ui != null)
			{
				ui.closeRandomMatchRoomSearch();
				ui.hideFreeTopPanel();
				ui.showUtileButtonPanel();
			}
			if (parent != null)
			{
				parent.startTeamSelect();
				parent.startOpenRoom();
			}
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			instance.clearAllMaxRtt();
		}

		private FsmSystem.ACTION execCloneTeam(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}
			parent.updatePlayerName();
			parent.recieveDatasToTeamUI();
			bool holostarWait = false;
			bool tuskWait = false;
			bool selenesWait = false;
			parent.getTeamMenbersStatus(out holostarWait, out tuskWait, out selenesWait);
			// Moves on only when all three teams report ready. The team info is copied to the
			// network params before the room is closed.
			if (holostarWait && tuskWait && selenesWait)
			{
				NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				_stationCount = instance.getStationCount();
				parent.setTeamMemberInfos();
				if (ui != null)
				{
					ui.setTeamInfo();
				}
				if (parent != null)
				{
					parent.copyParamToNetParam();
					parent.startCloseRoom();
				}
				fsm.setState(STATE.CLONE_IN_EMBLEM_SELECT);
			}
			// A change in player count drops any partly received data so stale selections are not
			// applied. The count is still sent to parent on every frame.
			if (checkPlayerCount())
			{
				parent.resetRecieveData();
			}
			parent.updatePlayerCount(_playerCount);
			return FsmSystem.ACTION.END;
		}

		private void entryCloneEmblem(FsmSystem fsm)
		{
			if (parent != null)
			{
				parent.startEmblemSelect();
			}
			_tmpTimer = CHANGE_UI_WAIT_TIME;
		}

		private FsmSystem.ACTION execCloneEmblem(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}
			int stationCount = SingletonBaseWithGameObject<NetworkManager>.getInstance().getStationCount();
			// A rise in station count is only recorded. A drop sends the player back to team
			// selection, but only when this clone began there.
			if (_stationCount < stationCount)
			{
				_stationCount = stationCount;
			}
			else if (_stationCount > stationCount && isReturnTeam())
			{
				if (ui != null)
				{
					ui.closeExitRoomDialog(false);
				}
				_fsm.setState(STATE.RETURN_TO_TEAM_SELECT);
				// CONTINUE lets the FSM run the return state's entry in the same frame.
				return FsmSystem.ACTION.CONTINUE;
			}
			parent.updatePlayerName();
			// The short CHANGE_UI_WAIT_TIME delay lets the new panel settle before received data
			// is written to it.
			if (_tmpTimer > 0f)
			{
				_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
				return FsmSystem.ACTION.END;
			}
			parent.recieveDatasToEmblemUI();
			bool holostarWait = false;
			bool selenesWait = false;
			parent.isFixGotoNext(out holostarWait, out selenesWait);
			if (holostarWait && selenesWait)
			{
				if (ui != null)
				{
					ui.setEmblemInfo();
					ui.closeExitRoomDialog(false);
				}
				fsm.setState(STATE.CLONE_IN_CHARACTER_SELECT);
			}
			if (checkPlayerCount())
			{
				parent.resetRecieveData();
			}
			parent.updatePlayerCount(_playerCount);
			return FsmSystem.ACTION.END;
		}

		private void entryCloneCharacter(FsmSystem fsm)
		{
			if (ui != null)
			{
				ui.closeRandomMatchRoomSearch();
				ui.hideFreeTopPanel();
				ui.showUtileButtonPanel();
			}
			if (parent != null)
			{
				parent.resetCharacterSelectPanel();
				parent.startCharacterSelect();
				parent.setIsSettingRoom(false);
			}
			_tmpTimer = CHANGE_UI_WAIT_TIME;
			_netQualityRefreshTimer = 0f;
		}

		private FsmSystem.ACTION execCloneCharacter(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}
			int stationCount = SingletonBaseWithGameObject<NetworkManager>.getInstance().getStationCount();
			if (_stationCount < stationCount)
			{
				_stationCount = stationCount;
			}
			else if (_stationCount > stationCount && isReturnTeam())
			{
				_fsm.setState(STATE.RETURN_TO_TEAM_SELECT);
				return FsmSystem.ACTION.CONTINUE;
			}
			parent.updatePlayerName();
			float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if (_tmpTimer > 0f)
			{
				_tmpTimer -= deltaTime;
				return FsmSystem.ACTION.END;
			}
			// Starts at 0 in entryCloneCharacter, so the first frame after the UI delay refreshes
			// net quality, then every 2 seconds.
			_netQualityRefreshTimer -= deltaTime;
			if (_netQualityRefreshTimer <= 0f)
			{
				parent.setNetQualities();
				_netQualityRefreshTimer = 2f;
			}
			parent.recieveDatasToCharacterUI();
			bool holostarWait = false;
			bool selenesWait = false;
			bool roomFull = false;
			parent.getPlayersStatus(out holostarWait, out selenesWait, out roomFull);
			// Once both sides are ready the battle starts and the FSM ends. The count check below
			// still runs this frame.
			if (holostarWait && selenesWait)
			{
				parent.startGotoBattle();
				fsm.setState(STATE.END);
			}
			if (checkPlayerCount())
			{
				parent.resetRecieveData();
			}
			parent.updatePlayerCount(_playerCount);
			return FsmSystem.ACTION.END;
		}

		private void entryWaitSetRoomInfo(FsmSystem fsm)
		{
			if (parent != null)
			{
				parent.startSetRoomInfo();
			}
			if (ui != null)
			{
				ui.showConnectDialog();
			}
		}

		private FsmSystem.ACTION execWaitSetRoomInfo(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// Losing clone status while the room info is being set starts a new clone instead of
			// going back to selection.
			if (!instance.isClone)
			{
				parent.startReClone();
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}
			if (parent.isExecuteSubFsm())
			{
				return FsmSystem.ACTION.END;
			}
			fsm.setState(STATE.CLONE_IN_CHARACTER_SELECT);
			return FsmSystem.ACTION.END;
		}

		private void exitWaitSetRoomInfo(FsmSystem fsm)
		{
			if (ui != null)
			{
				ui.closeConnectDialog();
			}
		}

		/// <summary>
		/// Returns true only when the count differs from the last seen value, and stores the new
		/// value.
		/// </summary>
		private bool checkPlayerCount()
		{
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			int playerCount = instance.getPlayerCount();
			if (_playerCount == playerCount)
			{
				return false;
			}
			_playerCount = playerCount;
			return true;
		}

		private void switchStartCloneByStartType()
		{
			switch (_startType)
			{
			case START_TYPE.TEAM_SELECT:
				_fsm.setState(STATE.CLONE_IN_TEAM_SELECT);
				break;
			case START_TYPE.EMBLEM_SELECT:
				_fsm.setState(STATE.CLONE_IN_EMBLEM_SELECT);
				break;
			case START_TYPE.CHARACTER_SELECT:
				_fsm.setState(STATE.CLONE_IN_CHARACTER_SELECT);
				break;
			}
		}

		private bool isReturnTeam()
		{
			return _startType == START_TYPE.TEAM_SELECT;
		}
	}

	private partial class CloneTeamState : GPInetFreeReadyState.AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		// START_TYPE stands again in GPInetFreeReadyState.ReCloneAndDisconnectStates.cs; that copy is built.
#if DUPLICATE_DEFINITION
		public enum START_TYPE
		{
			EMBLEM_SELECT,
			CHARACTER_SELECT,
			END_JOINTING
		}
#endif

		public enum RETURN_MENU_MESSAGE_TYPE
		{
			NONE,
			MAIN_MENU
		}

		private enum RETURN_REASON
		{
			HOST,
			TIME_OUT,
			CHANGE_PLAYER_STATION
		}

		private struct State
		{
			public int INIT;

			public int START_CLONE;

			public int WAIT_CLONE;

			public int DEFERMENT;

			public int WAIT_SUB_PROCESS;

			public int WAIT_SET_ROOM_INFO;

			public int OPEN_ROOM;

			public int WAIT_END_JOINT;

			public int END_JOINT;

			public int GET_LOCAL_ROOM_INFO;

			public int CLONE_IN_EMBLEM_SELECT;

			public int CLONE_IN_CHARACTER_SELECT;

			public int JOINTING;

			public int GET_JOINT_ROOM_INFO;

			public int PRE_JOINTED;

			public int WAIT_CLONE_JOINT;

			public int JOINTED;

			public int END;
		}

		private readonly State STATE;

		private FsmSystem _fsm = new FsmSystem();

		private const int RANDOM_SEED_MIN = 0;

		private const int RANDOM_SEED_MAX = 2147483647;

		private const float CHANGE_UI_WAIT_TIME = 0.1f;

		private const float NET_QUALITY_REFRESH_INTERVAL = 2f;

		private const float DISP_JOINT_RESULT_TIME = 5f;

		private const float SELECTED_RULE_WAIT_TIME = 1f;

		private const float TIME_OUT = 60f;

		private int _playerCount;

		private int _stationCount;

		private int _stationMax;

		private float _tmpTimer;

		private float _dispJointTimer;

		private float _showRuleTimer;

		private START_TYPE _startType;

		private int _myDispIndex = -1;

		private float _netQualityRefreshTimer;

		private NetworkManager.JOINT_TYPE _jointType;

		private RETURN_REASON _returnReason = RETURN_REASON.TIME_OUT;

		private uint _tmpRoomId;

		private bool _tmpTrigger = true;

		private static readonly NetworkManager.JOINT_TYPE[] JOINT_SOLO;

		private static readonly NetworkManager.JOINT_TYPE[] JOINT_MAX;

		private static readonly Dictionary<NetworkManager.JOINT_TYPE, NetworkManager.JOINT_TYPE> JOINT_TYPE_CIRCULATION;

		/// <summary>
		/// While the room info is being set it reports character selection, so callers see the
		/// screen being shown and not the wait step.
		/// </summary>
		public override int curStateIndex => (_fsm.curStateIndex != STATE.WAIT_SET_ROOM_INFO) ? _fsm.curStateIndex : STATE.CLONE_IN_CHARACTER_SELECT;

		public CloneTeamState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parentState)
			: base(stateName, readyUI, parentState)
		{
			// Capacity 17 matches the states added below. WAIT_CLONE and CLONE_IN_TEAM_SELECT are
			// never added and stay 0, the same index as INIT.
			_fsm.init(17);
			STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
			STATE.START_CLONE = _fsm.add(new FsmState("startClone", entryStartClone, execStartClone, null));
			STATE.DEFERMENT = _fsm.add(new FsmState("deferment", null, execDeferment, null));
			STATE.WAIT_SUB_PROCESS = _fsm.add(new FsmState("waitSubprocess", null, execWaitSubProcess, null));
			STATE.WAIT_SET_ROOM_INFO = _fsm.add(new FsmState("waitSetRoomInfo", entryWaitSetRoomInfo, execWaitSetRoomInfo, exitWaitSetRoomInfo));
			STATE.OPEN_ROOM = _fsm.add(new FsmState("openRoom", entryOpenRoom, execOpenRoom, null));
			STATE.WAIT_END_JOINT = _fsm.add(new FsmState("waitEndJoint", entryWaitEndJoint, execWaitEndJoint, null));
			STATE.END_JOINT = _fsm.add(new FsmState("endjoint", entryEndJoint, execEndJoint, null));
			STATE.GET_LOCAL_ROOM_INFO = _fsm.add(new FsmState("getLocalRoomInfo", entryGetLocalRoomInfo, execGetLocalRoomInfo, null));
			STATE.CLONE_IN_EMBLEM_SELECT = _fsm.add(new FsmState("cloneInEmblemSelect", entryCloneEmblem, execCloneEmblem, null));
			STATE.CLONE_IN_CHARACTER_SELECT = _fsm.add(new FsmState("cloneInCharacterSelect", entryCloneCharacter, execCloneCharacter, null));
			STATE.JOINTING = _fsm.add(new FsmState("jointing", entryJointing, execJointing, null));
			STATE.GET_JOINT_ROOM_INFO = _fsm.add(new FsmState("getJointRoomInfo", entryGetJointRoomInfo, execGetJointRoomInfo, null));
			STATE.PRE_JOINTED = _fsm.add(new FsmState("preJointed", entryPreJointed, execPreJointed, null));
			STATE.WAIT_CLONE_JOINT = _fsm.add(new FsmState("waitcloneJoint", entryWaitCloneJoint, execWaitCloneJoint, null));
			STATE.JOINTED = _fsm.add(new FsmState("jointed", entryJointed, execJointed, null));
			STATE.END = _fsm.add(new FsmState("end", null, null, null));
			// Runs once so the FSM settles into INIT before any entry call.
			_fsm.execute();
		}

		public override void entry(FsmSystem fsm)
		{
			_myDispIndex = -1;
			_jointType = selectRandomJointType();
			// END_JOINTING skips cloning and goes straight to ending the joint session, running it
			// at once so its entry shows the dialog now.
			if (_startType == START_TYPE.END_JOINTING)
			{
				_fsm.setState(STATE.WAIT_END_JOINT);
				_fsm.execute();
			}
			else
			{
				_fsm.setState(STATE.START_CLONE);
			}
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			checkInvitation();
			_fsm.execute();
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
			// Two executes apply INIT and let any exit handler of the previous state finish before
			// the panel is hidden.
			_fsm.setState(STATE.INIT);
			_fsm.execute();
			_fsm.execute();
			ui.hideUtileButtonPanel();
		}

		public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
		{
			switch (msg)
			{
			case GPInternetReadyUI.INTERACTION_MSG.UTILITY_01:
				if (parent != null)
				{
					if (_fsm.isState(STATE.CLONE_IN_EMBLEM_SELECT))
					{
						break;
					}
					if (_fsm.isState(STATE.CLONE_IN_CHARACTER_SELECT))
					{
						parent.showUtilityMenuDialog();
					}
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_UTILITY_RULE:
				if (parent != null)
				{
					parent.onDecideConfirmationRules();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_FORCIBLY_AS_SET_SIDEWAYS:
				if (parent != null)
				{
					parent.onDecideForciblyAsSetSideways();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_RULE_SETTING:
				if (parent != null)
				{
					parent.onDecideRuleSettings();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.CANCEL_RULE_SETTING:
				if (parent != null)
				{
					parent.onCancelRuleSettings();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_STAGE_SELECT:
				if (parent != null)
				{
					parent.onDecideStageSelect();
				}
				_fsm.setState(STATE.WAIT_SET_ROOM_INFO);
				_fsm.execute();
				break;
			case GPInternetReadyUI.INTERACTION_MSG.CANCEL_STAGE_SELECT:
				if (parent != null)
				{
					parent.onCancelStageSelect();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.CANCEL_RANDOM_MATCHING:
			{
				NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// Only a host or local host ends the joint room. Others disconnect back to the
				// top.
				if (instance.isHost || instance.isLocalHost)
				{
					_returnReason = RETURN_REASON.HOST;
					_fsm.setState(STATE.WAIT_END_JOINT);
					_fsm.execute();
				}
				else
				{
					parent.startDisconnect(DISCONNECT_REASON.FOR_BACK_TO_TOP);
				}
				break;
			}
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:
				// These confirm dialogs set the trigger that execEndJoint waits on before it
				// rebuilds the room.
				_tmpTrigger = true;
				if (ui != null)
				{
					ui.closeNoRoomNotification();
					ui.showConnectDialog();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_RETURN_CHARACTER_SELECT_MESSAGE:
				_tmpTrigger = true;
				if (ui != null)
				{
					ui.closeReturnCharacterSelectMessage();
					ui.showConnectDialog();
				}
				break;
			}
		}

		private void entryStartClone(FsmSystem fsm)
		{
			int memberNum = 1;
			if (parent != null)
			{
				parent.resetRecieveData();
				// Full non-negative int range; Random.Range with int arguments never returns the
				// upper bound.
				parent.setSendRandomSeed(UnityEngine.Random.Range(0, 2147483647));
				memberNum = parent.getMemberNumInStation();
			}
			if (ui != null)
			{
				ui.closeWaitMemberDialog();
			}
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			_playerCount = instance.getPlayerCount();
			if (!instance.isHost)
			{
				int stationMaxFromRoomInfo = parent.getStationMaxFromRoomInfo();
				int playerMaxFromRoomInfo = parent.getPlayerMaxFromRoomInfo();
				_playerCount = 0;
				// Members per station derived from the room info, e.g. 6 players over 3 stations
				// gives 2. A zero station max would throw on the division.
				memberNum = playerMaxFromRoomInfo / stationMaxFromRoomInfo;
				if (parent != null)
				{
					parent.setMemberNumInStation(memberNum);
				}
			}
			instance.startCloneInReady(memberNum);
		}

		private FsmSystem.ACTION execStartClone(FsmSystem fsm)
		{
			checkPlayerCount();
			if (parent != null)
			{
				parent.updatePlayerCount(_playerCount);
			}
			fsm.setState(STATE.DEFERMENT);
			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execDeferment(FsmSystem fsm)
		{
			checkPlayerCount();
			if (parent != null)
			{
				parent.updatePlayerCount(_playerCount);
			}
			fsm.setState(STATE.WAIT_SUB_PROCESS);
			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execWaitSubProcess(FsmSystem fsm)
		{
			checkPlayerCount();
			if (parent != null)
			{
				parent.updatePlayerCount(_playerCount);
			}
			if (parent == null || parent.isExecuteSubFsm())
			{
				return FsmSystem.ACTION.END;
			}
			fsm.setState(STATE.OPEN_ROOM);
			return FsmSystem.ACTION.END;
		}

		private void entryOpenRoom(FsmSystem fsm)
		{
			if (!(parent == null))
			{
				parent.startOpenRoom();
			}
		}

		private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
		{
			if (parent == null || parent.isExecuteSubFsm())
			{
				return FsmSystem.ACTION.END;
			}
			int state;
			switch (_startType)
			{
			case START_TYPE.EMBLEM_SELECT:
				state = STATE.CLONE_IN_EMBLEM_SELECT;
				break;
			case START_TYPE.CHARACTER_SELECT:
				state = STATE.CLONE_IN_CHARACTER_SELECT;
				break;
			default:
				state = STATE.CLONE_IN_CHARACTER_SELECT;
				break;
			}
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// Player indices are fixed by station id order before the UI is built. Old received
			// data is cleared so it does not carry over.
			instance.decidePlayerIndexByStationIdSort(true);
			parent.resetRecieveData();
			parent.setCloneUIs();
			fsm.setState(state);
			return FsmSystem.ACTION.END;
		}

		private void entryWaitSetRoomInfo(FsmSystem fsm)
		{
			if (parent != null)
			{
				parent.startSetRoomInfo();
			}
			if (ui != null)
			{
				ui.showConnectDialog();
			}
		}

		private FsmSystem.ACTION execWaitSetRoomInfo(FsmSystem fsm)
		{
			if (parent == null)
			{
				return FsmSystem.ACTION.END;
			}
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (!instance.isClone)
			{
				parent.startReClone();
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}
			if (parent.isExecuteSubFsm())
			{
				return FsmSystem.ACTION.END;
			}
			fsm.setState(STATE.CLONE_IN_CHARACTER_SELECT);
			return FsmSystem.ACTION.END;
		}

		private void exitWaitSetRoomInfo(FsmSystem fsm)
		{
			if (ui != null)
			{
				ui.closeConnectDialog();
			}
		}

		private void entryRematch(FsmSystem fsm)
		{
			parent.setMemberInfoInJointSession();
			fsm.setState(STATE.CLONE_IN_CHARACTER_SELECT);
		}

		private void entryWaitEndJoint(FsmSystem fsm)
		{
			if (!(ui == null))
			{
				ui.closeSubmitMapSelectMassage();
				ui.closeRandomMatchRoomSearch();
				switch (_returnReason)
				{
				case RETURN_REASON.HOST:
					ui.showConnectDialog();
					_tmpTrigger = true;
					break;
				case RETURN_REASON.TIME_OUT:
					// A timeout or station change waits for the player to confirm, so the trigger
					// starts false. A host return proceeds without waiting.
					ui.showNoRoomNotification(196);
					_tmpTrigger = false;
					break;
				case RETURN_REASON.CHANGE_PLAYER_STATION:
					ui.showReturnCharacterSelectMessage();
					_tmpTrigger = false;
					break;
				}
			}
		}

		private FsmSystem.ACTION execWaitEndJoint(FsmSystem fsm)
		{
			if (parent.isExecuteSubFsm())
			{
				return FsmSystem.ACTION.END;
			}
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			instance.endJointRoom();
			_fsm.setState(STATE.END_JOINT);
			return FsmSystem.ACTION.END;
		}

		private void entryEndJoint(FsmSystem fsm)
		{
		}

		private FsmSystem.ACTION execEndJoint(FsmSystem fsm)
		{
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// Rebuilding waits until migration is over, the network is ready, no sub FSM runs, the
			// player has confirmed and the room info can change.
			if (instance.isRoomMigrating || !instance.isReady || parent.isExecuteSubFsm() || !_tmpTrigger || !parent.canChangeRoomInfo())
			{
				return FsmSystem.ACTION.END;
			}
			instance.clearFixedRoomMember();
			parent.setMemberInfoInJointSession();
			parent.setDefaultTeam();
			fsm.setState(STATE.GET_LOCAL_ROOM_INFO);
			return FsmSystem.ACTION.END;
		}

		private void entryGetLocalRoomInfo(FsmSystem fsm)
		{
			parent.startGetLocalRoomInfo();
		}

		private FsmSystem.ACTION execGetLocalRoomInfo(FsmSystem fsm)
		{
			if (parent.isExecuteSubFsm())
			{
				return FsmSystem.ACTION.END;
			}
			// _tmpRoomId is applied after the local room info fetch finishes. Nothing shown
			// assigns it, so it keeps its default of 0.
			parent.setRoomId(_tmpRoomId);
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			if (ui != null)
			{
				ui.closeConnectDialog();
				ui.setCharacterSelectAllFixState();
			}
			instance.startCloneInReady(parent.getMemberNumInStation());
			// After a joint ends, the room reopens straight into character selection.
			setStartType(START_TYPE.CHARACTER_SELECT);
			_fsm.setState(STATE.OPEN_ROOM);
			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execCloneTeam(FsmSystem fsm)
		{
			fsm.setState(STATE.CLONE_IN_EMBLEM_SELECT);
			return FsmSystem.ACTION.END;
		}

		private void entryCloneEmblem(FsmSystem fsm)
		{
			if (parent != null)
			{
				parent.setInitCharacterInTeam();
				parent.startEmblemSelectInTeam();
			}
			// Same 0.1 s delay as CHANGE_UI_WAIT_TIME before emblem data is applied.
			_tmpTimer = 0.1f;
		}
	}
}
