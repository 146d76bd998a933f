/*
 * Handles the network callbacks, room-state helpers and sub-states of the internet free-battle
 * ready flow. Send callbacks hand out the local seed, input delay and per-controller enable flags.
 * Receive callbacks store each occupied slot's scene state and player info in _recieveDatas, which
 * isStartCloneAll later checks before everyone moves on. Helpers turn room info and received team
 * data into _memberInfos and UI panels. Quick match, room creation and room-number search run as
 * AbstractState subclasses; SearchRoomState drives its own nested FsmSystem that connects, waits,
 * then either adopts the found room or disconnects and reports that nothing was found.
 */
using UnityEngine;

public partial class GPInetFreeReadyState : IFsmState, GPInternetReadyUI.IInteractionMsgReceiver
{
	private static readonly int[] START_STATE_TABLE = new int[3];

	/// <summary>
	/// Enables only the first _memberNumInStation controllers of this station. With
	/// _memberNumInStation 3, sub-indices 0 to 2 get true and 3 or more get false. It always
	/// returns true, and isEnable carries the answer.
	/// </summary>
	private bool onSendCtrlEnable(int subIndex, ref bool isEnable)
	{
		if (subIndex < _memberNumInStation)
		{
			isEnable = true;
		}
		else
		{
			isEnable = false;
		}
		return true;
	}

	/// <summary>
	/// Hands out the values this side chose, through the ref parameters; the return value is always
	/// true.
	/// </summary>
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
	/// Stores a remote slot's progress so isStartCloneAll can compare it with getTotalStateIndex.
	/// Data is dropped if the receive buffer is missing, the index is out of range for either
	/// array, or NetworkManager marks the slot -1, meaning no player occupies it.
	/// </summary>
	private void onRecieveSceneState(int playerIndex, byte sceneStateIndex)
	{
		if (_recieveDatas == null || !_recieveDatas.isValidIndex(playerIndex))
		{
			return;
		}
		FixedArraySByte8 playerIndices = SingletonBaseWithGameObject<NetworkManager>.getInstance().getPlayerIndices();
		if (!playerIndices.isValidIndex(playerIndex))
		{
			return;
		}
		if (playerIndices[playerIndex] == -1)
		{
			return;
		}
		_recieveDatas[playerIndex].stateIndex = (int)sceneStateIndex;
	}

	/// <summary>
	/// Uses the same three guards as onRecieveSceneState. Only occupied slots get a playerInfo,
	/// which setAfterJointTeamInfo and isStartCloneAll later read for team and emblem.
	/// </summary>
	private void onRecievePlayerInfo(int playerIndex, NetworkManager.PlayerInfo playerInfo)
	{
		if (_recieveDatas == null || !_recieveDatas.isValidIndex(playerIndex))
		{
			return;
		}
		FixedArraySByte8 playerIndices = SingletonBaseWithGameObject<NetworkManager>.getInstance().getPlayerIndices();
		if (!playerIndices.isValidIndex(playerIndex))
		{
			return;
		}
		if (playerIndices[playerIndex] == -1)
		{
			return;
		}
		_recieveDatas[playerIndex].playerInfo = playerInfo;
	}

	/// <summary>
	/// Plain overwrites: each later message replaces the earlier value.
	/// </summary>
	private void onRecieveRandSeed(int seed)
	{
		_recieveRandSeed = seed;
	}

	private void onRecieveInputDelay(byte inputDelay)
	{
		_recieveInputDelay = inputDelay;
	}

	/// <summary>
	/// Shows the exit message before the state change, so the user sees why the flow dropped back
	/// to WAIT_UI.
	/// </summary>
	private void onDisconnectByOS()
	{
		if (_ui != null)
		{
			_ui.showExitRoomMessage();
		}
		_fsm.setState(this.STATE.WAIT_UI);
	}

	private void setOpenedSessionFlag(bool isOpen)
	{
		_isOpenedSession = isOpen;
	}

	/// <summary>
	/// Sets the flag to true only when the room info is not marked opened; an opened room leaves
	/// _isOpenedSession as it was.
	/// </summary>
	private void setOpenedSessionFlagByRoomInfo()
	{
		if (_roomInfo.isOpened)
		{
			return;
		}
		_isOpenedSession = true;
	}

	private void forciblyAsSetSideways()
	{
		// Puts every input assignment into single mode through InputAdapter.
		SingletonBaseWithGameObject<InputAdapter>.getInstance().setAllAssignmentModeSingle();
	}

	/// <summary>
	/// Lays out the ready screen for the joined room. Team layout is used for the two team room
	/// types or when a station holds several members; otherwise the all-players layout is used.
	/// </summary>
	private void setCloneUIs()
	{
		if (_ui == null)
		{
			return;
		}
		_ui.hideFindRoomTopPanel();
		_ui.hideCaption();
		GameSceneManager instance = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		int maxPlayer = instance.param.multiplayParam.maxPlayer;
		_ui.setPlayerNum(maxPlayer);
		if (_roomInfo.roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_NUMBER || _roomInfo.roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_FRIEND || _isMultiMembersInStation)
		{
			_isTeamRoom = true;
			_ui.setTeamMatchingCharacetrPanel();
			bool showRoomNumber = _roomInfo.roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_NUMBER && !_isMultiMembersInStation && maxPlayer != 2;
			if (showRoomNumber)
			{
				_ui.showRoomNumberPanel(_roomInfo.roomId.ToString());
			}
			setMemberInfoInJointSession();
			setDefaultTeam();
		}
		else
		{
			_isTeamRoom = false;
			_ui.setAllMatchingCharacterPanel();
			// In the all-players layout, the number panel appears only for GP_ROOM_NUMBER rooms.
			bool isRoomNumber = _roomInfo.roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_ROOM_NUMBER;
			if (isRoomNumber)
			{
				_ui.showRoomNumberPanel(_roomInfo.roomId.ToString());
			}
		}
		initPlayerCount();
		bool hasCharacterSelectPanel = _ui.characterSelectPanel != null;
		if (hasCharacterSelectPanel)
		{
			_ui.characterSelectPanel.setLayout();
		}
	}

	/// <summary>
	/// Pushes each member's current teamIndex to the UI, cast straight to TEAM_TYPE; a slot reset
	/// by init holds -1 there.
	/// </summary>
	private void setDefaultTeam()
	{
		if (_ui == null)
		{
			return;
		}
		for (int i = 0; i < this._memberInfos.Length; i++)
		{
			_ui.setOtherPlayerDisplayTeamInfo(i, true, (MoveSceneParam.GPTeamParam.TEAM_TYPE)this._memberInfos[i].teamIndex, true);
		}
	}

	/// <summary>
	/// Two teams: team i gets built-in emblem i, both on screen and in gpTeamParams, so the scene
	/// parameters match the display.
	/// </summary>
	private void setDefaultEmblem()
	{
		if (_ui == null)
		{
			return;
		}
		GameSceneManager instance = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		for (int i = 0; i < 2; i++)
		{
			EmblemDataManager.EmblemID builtInEmblemId = EmblemDataManager.getBuiltInEmblemId(i);
			_ui.setOtherDisplayEmblemInfo(i, true, builtInEmblemId, true);
			instance.param.gpTeamParams[i].emblemId = builtInEmblemId;
		}
	}

	/// <summary>
	/// The host side shows as BLUE and every other side as RED. All six display slots get that
	/// team, and the emblem chosen in panel slot 0 goes under that team's index.
	/// </summary>
	private void setTeamInfoForJoint()
	{
		NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		bool isHost = instance.getHostIndex() == instance.getLocalHostIndex();
		EmblemDataManager.EmblemID emblemId = _ui.emblemSelectPanel.getEmblemId(0);
		MoveSceneParam.GPTeamParam.TEAM_TYPE teamType = isHost ? MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE : MoveSceneParam.GPTeamParam.TEAM_TYPE.RED;
		for (int i = 0; i < 6; i++)
		{
			_ui.setOtherPlayerDisplayTeamInfo(i, true, teamType, true);
		}
		_ui.setOtherDisplayEmblemInfo((int)teamType, true, emblemId, true);
	}

	private int getStationMaxFromRoomInfo()
	{
		return _roomInfo.stationMax;
	}

	private int getPlayerMaxFromRoomInfo()
	{
		return _roomInfo.playerMax;
	}

	/// <summary>
	/// All stations have arrived once NetworkManager's station count reaches the room's stationMax.
	/// </summary>
	private bool isExistAll()
	{
		NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		int stationCount = instance.getStationCount();
		return stationCount >= _roomInfo.stationMax;
	}

	/// <summary>
	/// True once every player is ready to start. The player target is maxPlayer capped at 6, so 8
	/// becomes 6. It fails while fewer players are connected, or while any slot in range is at a
	/// state index below getTotalStateIndex or still has an INVALID team.
	/// </summary>
	private bool isStartCloneAll()
	{
		NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		int maxPlayer = gameSceneManager.param.multiplayParam.maxPlayer;
		bool isOverMax = maxPlayer > 6;
		if (isOverMax)
		{
			maxPlayer = 6;
		}
		int playerCount = instance.getPlayerCount();
		bool isNotEnoughPlayers = maxPlayer > playerCount;
		bool result;
		if (isNotEnoughPlayers)
		{
			result = false;
		}
		else
		{
			for (int i = 0; i < maxPlayer; i++)
			{
				bool isInvalidIndex = !this._recieveDatas.isValidIndex(i);
				if (!isInvalidIndex)
				{
					GPInetFreeReadyState.RecieveData recieveData = this._recieveDatas[i];
					bool isStateBehind = recieveData.stateIndex < getTotalStateIndex();
					if (isStateBehind)
					{
						result = false;
						return result;
					}
					bool isTeamInvalid = recieveData.playerInfo.gpTeamType == MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
					if (isTeamInvalid)
					{
						result = false;
						return result;
					}
				}
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Rebuilds _memberInfos from the received team choices. Slots at or past maxPlayer are reset
	/// with init. Each other slot gets its team and a running position within that team, and the
	/// first member found for each team sets that team's emblem. Any team other than BLUE, INVALID
	/// included, takes the red branch and counter. Example: teams BLUE, RED, BLUE give memberIndex
	/// 0, 0, 1.
	/// </summary>
	private void setAfterJointTeamInfo(int myDispIndex)
	{
		if (_ui == null)
		{
			return;
		}
		GameSceneManager instance = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		int blueCount = 0;
		int redCount = 0;
		for (int i = 0; i < this._recieveDatas.Length; i++)
		{
			bool isOutOfPlayers = i >= instance.param.multiplayParam.maxPlayer;
			if (isOutOfPlayers)
			{
				this._memberInfos[i].init();
			}
			else
			{
				GPInetFreeReadyState.RecieveData recieveData = this._recieveDatas[i];
				int teamType = (int)recieveData.playerInfo.gpTeamType;
				EmblemDataManager.EmblemID builtInEmblemId = EmblemDataManager.getBuiltInEmblemId((int)recieveData.playerInfo.emblemId);
				bool isBlue = recieveData.playerInfo.gpTeamType == MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE;
				if (isBlue)
				{
					bool isFirstBlue = blueCount == 0;
					if (isFirstBlue)
					{
						_ui.setOtherDisplayEmblemInfo(teamType, true, builtInEmblemId, true);
					}
					this._memberInfos[i].teamIndex = teamType;
					this._memberInfos[i].memberIndex = blueCount;
					blueCount++;
				}
				else
				{
					bool isFirstRed = redCount == 0;
					if (isFirstRed)
					{
						_ui.setOtherDisplayEmblemInfo(teamType, true, builtInEmblemId, true);
					}
					this._memberInfos[i].teamIndex = teamType;
					this._memberInfos[i].memberIndex = redCount;
					redCount++;
				}
			}
		}
		int myIndex = SingletonBaseWithGameObject<NetworkManager>.getInstance().getMyIndex();
		MoveSceneParam.GPTeamParam.TEAM_TYPE teamIndex = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		MoveSceneParam.GPTeamParam.TEAM_TYPE enemyTeamIndex = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		// myIndex indexes _memberInfos directly, so the local slot's team decides which side the
		// emblem panel edits.
		teamIndex = (MoveSceneParam.GPTeamParam.TEAM_TYPE)this._memberInfos[myIndex].teamIndex;
		_ui.emblemSelectPanel.setTeamIndex((int)teamIndex);
		_ui.setEmblemInfo();
		MoveSceneParam.GPTeamParam.TEAM_TYPE myTeam = teamIndex;
		if (myTeam != MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE)
		{
			if (myTeam == MoveSceneParam.GPTeamParam.TEAM_TYPE.RED)
			{
				// When the local player is RED, every teamIndex is flipped: 0 becomes 1 and
				// anything else becomes 0. The display slot is read before the flip, so the icon
				// colour changes while the slot keeps its position.
				for (int j = 0; j < this._memberInfos.Length; j++)
				{
					int characterSelectDispIndex = this._memberInfos[j].getCharacterSelectDispIndex();
					this._memberInfos[j].teamIndex = ((this._memberInfos[j].teamIndex != 0) ? 0 : 1);
					_ui.setEmblemIconColorToCharacterSelect(characterSelectDispIndex, this._memberInfos[j].teamIndex);
				}
				enemyTeamIndex = MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE;
			}
		}
		else
		{
			for (int k = 0; k < this._memberInfos.Length; k++)
			{
				int characterSelectDispIndex2 = this._memberInfos[k].getCharacterSelectDispIndex();
				_ui.setEmblemIconColorToCharacterSelect(characterSelectDispIndex2, this._memberInfos[k].teamIndex);
			}
			enemyTeamIndex = MoveSceneParam.GPTeamParam.TEAM_TYPE.RED;
		}
		// Refreshes the member display only after teamIndex values are final, and then tells the
		// UI which side is ours and which is the enemy.
		refreshMemberInfos(myDispIndex);
		_ui.setMyTeam(teamIndex);
		_ui.connectEnemyTeam(enemyTeamIndex);
	}

	/// <summary>
	/// Copies this station's own players, the slots from myIndex up to myIndex +
	/// _memberNumInStation, packed to the front of the network parameters. Example: myIndex 2 with
	/// 2 members copies slots 2 and 3 into net slots 0 and 1. The loop stops early once the net
	/// array is full.
	/// </summary>
	private void copyParamToNetParam()
	{
		GameSceneManager instance = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		int myIndex = SingletonBaseWithGameObject<NetworkManager>.getInstance().getMyIndex();
		int netIndex = 0;
		for (int i = 0; i < instance.param.multiplayParam.playerParams.Length; i++)
		{
			bool isMyStation = i >= myIndex && i < myIndex + this._memberNumInStation;
			if (isMyStation)
			{
				bool isInvalidIndex = !instance.param.networkMultiPlayParam.playerParams.isValidIndex(netIndex);
				if (isInvalidIndex)
				{
					break;
				}
				instance.param.networkMultiPlayParam.playerParams[netIndex] = instance.param.multiplayParam.playerParams[i];
				netIndex++;
			}
		}
	}

	/// <summary>
	/// Shows each of up to six slots' connection quality on the character select panel. A slot in
	/// the local station's range is flagged as not other, so it can be shown differently from
	/// remote players.
	/// </summary>
	private void setNetQualities()
	{
		bool isUnavailable = this._ui == null || this._ui.characterSelectPanel == null;
		if (!isUnavailable)
		{
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			for (int i = 0; i < 6; i++)
			{
				bool isInvalidIndex = !this._memberInfos.isValidIndex(i);
				if (!isInvalidIndex)
				{
					int characterSelectDispIndex = this._memberInfos[i].getCharacterSelectDispIndex();
					int myIndex = instance.getMyIndex();
					bool isOther = true;
					bool isMine = i >= myIndex && i < myIndex + this._memberNumInStation;
					if (isMine)
					{
						isOther = false;
					}
					this._ui.characterSelectPanel.setDispNetQuality(characterSelectDispIndex, isOther, instance.getPlayerQuality(i));
				}
			}
		}
	}

	/// <summary>
	/// Closes every utility overlay that can be open over character select, the battle setting
	/// panel included.
	/// </summary>
	private void closeCharacterSelectUtilityMenus()
	{
		bool isNoUI = this._ui == null;
		if (!isNoUI)
		{
			this._ui.hideRuleUtililePanel();
			this._ui.hideUtileButtonPanel();
			this._ui.closeForciblyAsSetSidewaysDialog();
			this._ui.closeUtilityMenuDialog();
			this._ui.setBattleSettingPanelDisplay(false);
		}
	}

	private void closeTeamEmblemSelectUtilityMenus()
	{
		bool isNoUI = this._ui == null;
		if (!isNoUI)
		{
			this._ui.hideForciblyAsSetSidewaysPanel();
			this._ui.closeForciblyAsSetSidewaysDialog();
		}
	}

	private void setIsSettingRoom(bool isSetting)
	{
		_isSettingInRoom = isSetting;
	}

	private void setRoomIdFromTemp()
	{
		NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		_roomInfo.roomId = instance.getTmpRoomId();
	}

	/// <summary>
	/// Shows the map of the joined room's rule, looked up through MapDataManager, in the map-select
	/// message.
	/// </summary>
	private void setAndshowJointRuleToUI()
	{
		if (_ui == null)
		{
			return;
		}
		_ui.showSubmitMapSelectMassage();
		MapDataManager.GPMapID mapId = _roomInfo.getGpMap();
		MapDataManager instance = SingletonBase<MapDataManager>.getInstance();
		GPMapInfoDataTable.GPMapInfoData gpMapInfo = instance.getGpMapInfo(mapId);
		_ui.setSubmitMapSelectMassageMapInfo(gpMapInfo);
	}

	private uint getRoomId()
	{
		return _roomInfo.roomId;
	}

	private void setRoomId(uint tmpRoomId)
	{
		_roomInfo.roomId = tmpRoomId;
	}

	/// <summary>
	/// Maps a player to a team and a position within that team. getCharacterSelectDispIndex
	/// interleaves the teams: team 0 takes even slots and team 1 odd ones, so memberIndex 1 of team
	/// 1 gives 1*2+1 = 3.
	/// </summary>
	private struct MemberInfo
	{
		public int teamIndex;

		public int memberIndex;

		public void init()
		{
			// -1 in both fields marks the slot as unused; getCharacterSelectDispIndex then yields
			// -3.
			teamIndex = -1;
			memberIndex = -1;
		}

		public int getCharacterSelectDispIndex()
		{
			return memberIndex * 2 + teamIndex;
		}
	}

	/// <summary>
	/// Base for the parent's sub-states. It holds the shared UI and parent references so subclasses
	/// can call back into GPInetFreeReadyState. curStateIndex is 0 unless a subclass overrides it.
	/// </summary>
	private abstract class AbstractState : IFsmState
	{
		private GPInternetReadyUI _ui;

		private GPInetFreeReadyState _parent;

		private string _name = string.Empty;

		public AbstractState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parent)
		{
			_name = stateName;
			_ui = readyUI;
			_parent = parent;
		}

		public string name
		{
			get
			{
				return _name;
			}
		}

		public virtual int curStateIndex
		{
			get
			{
				return 0;
			}
		}

		protected GPInternetReadyUI ui
		{
			get
			{
				return _ui;
			}
		}

		protected GPInetFreeReadyState parent
		{
			get
			{
				return _parent;
			}
		}

		public abstract void entry(FsmSystem fsm);

		public abstract FsmSystem.ACTION execute(FsmSystem fsm);

		public abstract void exit(FsmSystem fsm);

		/// <summary>
		/// When an invitation is pending, it starts a disconnect back to the top and returns true,
		/// so the caller can stop its own work.
		/// </summary>
		protected bool checkInvitation()
		{
			bool isInvited = parent != null && parent.isInvited;
			bool result;
			if (isInvited)
			{
				parent.startDisconnect(GPInetFreeReadyState.DISCONNECT_REASON.FOR_BACK_TO_TOP);
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}
	}

	private class QuickMatchState : GPInetFreeReadyState.AbstractState
	{
		public QuickMatchState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parent) : base(stateName, readyUI, parent)
		{
		}

		/// <summary>
		/// Builds a one-player room of six players and six stations, open, with the default
		/// quick-match map and rule. It applies that room to the parent's settings and then starts
		/// matchmaking. teamMemberCount is playerMax / 2, so 6 gives 3.
		/// </summary>
		public override void entry(FsmSystem fsm)
		{
			bool isUnavailable = this.parent == null || this.ui == null;
			if (!isUnavailable)
			{
				LocaleManager.LANGUAGE language = LocaleManager.toLanguageDef(LocaleManager.getLanguageCode());
				MapDataManager.GPMapID gpMapID = BattleDef.GP_INET_FREE_MULTI_BATTLE_QUICK_MATCH_DEFAULT_MAP;
				GPMapInfoDataTable.GPMapInfoData gpMapInfo = SingletonBase<MapDataManager>.getInstance().getGpMapInfo(gpMapID);
				NetworkManager.RoomGameInfo roomInfo = new NetworkManager.RoomGameInfo
				{
					name = SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname(),
					lang = (byte)language,
					playerCount = 1,
					playerMax = 6,
					stationMax = 6,
					isOpened = true
				};
				roomInfo.setGpMap(gpMapID);
				MoveSceneParam.RuleParam gpInetFreeDefaultRule = BattleDef.GP_INET_FREE_DEFAULT_RULE;
				roomInfo.setRule(gpInetFreeDefaultRule);
				this.parent.setSettingFromRoomInfo(roomInfo, false);
				MoveSceneParam.GPRuleParam gprule = new MoveSceneParam.GPRuleParam
				{
					ruleType = gpMapInfo.ruleType,
					teamMemberCount = roomInfo.playerMax / 2
				};
				MoveSceneParam.NetBattleRoomSetting inetFreeDefaultRoom = BattleDef.INET_FREE_DEFAULT_ROOM;
				this.ui.setBattleSetting(gprule, inetFreeDefaultRoom, gpMapID);
				NetworkManager.RandomMatchSettings randomMatchSettings = this.parent.getRandomMatchSettings();
				NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// roomInfo is passed by ref after the settings are applied; startReadyForRandom
				// and the search UI follow the matchmaking request.
				instance.startGpQuickMatch(ref roomInfo, randomMatchSettings);
				this.parent.startReadyForRandom();
				this.ui.showRandomMatchRoomSearch();
			}
		}

		/// <summary>
		/// Does nothing per frame except leave for the wait UI when an invitation arrives.
		/// </summary>
		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			bool isInvited = this.parent.isInvited;
			if (isInvited)
			{
				this.parent.backToWaitUI();
			}
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
		}
	}

	private class CreateRoomState : GPInetFreeReadyState.AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		public CreateRoomState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parent) : base(stateName, readyUI, parent)
		{
		}

		/// <summary>
		/// Team rooms are offered only as private, and the room-number option is turned off when a
		/// station holds several members; other rooms default to public with room numbers.
		/// </summary>
		public override void entry(FsmSystem fsm)
		{
			bool hasUI = this.ui != null;
			if (hasUI)
			{
				GPInternetReadyUI.ENABLE_ACCESS_LEVEL accessLevel = GPInternetReadyUI.ENABLE_ACCESS_LEVEL.PUBLIC;
				bool isRoomNumberEnabled = true;
				bool isTeamRoom = this.parent != null && this.parent.isTeamRoom;
				if (isTeamRoom)
				{
					accessLevel = GPInternetReadyUI.ENABLE_ACCESS_LEVEL.PRIVATE;
					isRoomNumberEnabled = !this.parent.isMultiMembersInStation;
				}
				this.ui.setAddRoomTypeSetting(isRoomNumberEnabled, accessLevel);
				this.ui.showRuleSetting(false);
			}
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			bool isInvited = this.parent.isInvited;
			if (isInvited)
			{
				this.parent.backToWaitUI();
			}
			return FsmSystem.ACTION.END;
		}

		public override void exit(FsmSystem fsm)
		{
		}

		public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
		{
			switch (msg)
			{
			// After rule settings are confirmed, the station's member count is 1, or half of
			// maxPlayer for multi-member stations (6 gives 3).
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_RULE_SETTING:
				bool hasParent = this.parent != null;
				if (hasParent)
				{
					this.parent.onDecideRuleSettings();
					int memberNum = 1;
					bool isMultiMembersInStation = this.parent.isMultiMembersInStation;
					if (isMultiMembersInStation)
					{
						GameSceneManager instance = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
						memberNum = instance.param.multiplayParam.maxPlayer / 2;
					}
					this.parent.setMemberNumInStation(memberNum);
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.CANCEL_RULE_SETTING:
				bool canCancel = this.ui != null && this.parent != null;
				if (canCancel)
				{
					this.ui.hideRuleSetting();
					// Returns to the panel the user came from: station connect for multi-member
					// stations, otherwise the solo top panel.
					bool isMultiMembersOnCancel = this.parent.isMultiMembersInStation;
					if (isMultiMembersOnCancel)
					{
						this.ui.showStationConnectPanel();
					}
					else
					{
						this.ui.showFreeSoloPlayTopPanel();
					}
					this.parent.backToWaitUI();
				}
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_STAGE_SELECT:
				this.onDecideStageSelect();
				break;
			case GPInternetReadyUI.INTERACTION_MSG.CANCEL_STAGE_SELECT:
				bool hasUI = this.ui != null;
				if (hasUI)
				{
					this.ui.hideMapPanel();
					this.ui.showRuleSetting(false);
				}
				break;
			}
		}

		/// <summary>
		/// Creates the room from the chosen settings. initPlayerCount runs before
		/// getRoomInfoFromSetting so the room info starts from a reset count. createGpInetRoom
		/// takes the room info by ref, and the settings and battle display are then set from that
		/// same struct before the ready phase starts.
		/// </summary>
		private void onDecideStageSelect()
		{
			bool isNoParent = this.parent == null;
			if (!isNoParent)
			{
				bool hasUI = this.ui != null;
				if (hasUI)
				{
					this.ui.setStageInfo();
				}
				NetworkManager.RoomGameInfo roomGameInfo = new NetworkManager.RoomGameInfo();
				this.parent.initPlayerCount();
				this.parent.getRoomInfoFromSetting(ref roomGameInfo);
				NetworkManager.RandomMatchSettings randomMatchSettings = this.parent.getRandomMatchSettings();
				NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				instance.createGpInetRoom(ref roomGameInfo, randomMatchSettings);
				this.parent.setSettingFromRoomInfo(roomGameInfo, false);
				bool hasUIForSetting = this.ui != null;
				if (hasUIForSetting)
				{
					GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
					this.ui.setBattleSetting(gameSceneManager.param.gpRuleParam, gameSceneManager.param.netBattleRoomSetting, roomGameInfo.getGpMap());
				}
				this.parent.startReadyForSearchOrCreate();
			}
		}
	}

	/// <summary>
	/// Shared search flow. After a search, execPostSearch counts postSearchWaitTime down with frame
	/// time. It then waits until isSearched is true, shows notFoundMessage and moves to
	/// waitUIState. Subclasses supply the state ids and the message.
	/// </summary>
	private abstract class AbstractSearchRoomState : GPInetFreeReadyState.AbstractState
	{
		protected const float SEARCH_POST_WAIT_TIME = 7f;

		private float _waitTimer;

		protected abstract int searchStartState
		{
			get;
		}

		protected abstract int endState
		{
			get;
		}

		protected abstract int waitUIState
		{
			get;
		}

		protected abstract int notFoundMessage
		{
			get;
		}

		protected abstract float postSearchWaitTime
		{
			get;
		}

		public AbstractSearchRoomState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parentState) : base(stateName, readyUI, parentState)
		{
		}

		public override void entry(FsmSystem fsm)
		{
			this._waitTimer = 0f;
		}

		/// <summary>
		/// Default idle tick: an invitation abandons the search through backToWaitUI.
		/// </summary>
		protected virtual FsmSystem.ACTION execIdle(FsmSystem fsm)
		{
			bool isInvited = this.parent.isInvited;
			if (isInvited)
			{
				this.backToWaitUI(fsm);
			}
			return FsmSystem.ACTION.END;
		}

		protected void entryPostSearch(FsmSystem fsm)
		{
			this._waitTimer = this.postSearchWaitTime;
		}

		protected FsmSystem.ACTION execPostSearch(FsmSystem fsm)
		{
			this._waitTimer -= Time.deltaTime;
			bool isWaiting = this._waitTimer > 0f;
			FsmSystem.ACTION result;
			if (isWaiting)
			{
				result = FsmSystem.ACTION.END;
			}
			else
			{
				bool isNotSearched = !this.isSearched();
				if (isNotSearched)
				{
					result = FsmSystem.ACTION.END;
				}
				else
				{
					bool hasUI = this.ui != null;
					if (hasUI)
					{
						this.ui.closeSearchingDialog();
						this.ui.showNoRoomNotification(this.notFoundMessage);
					}
					fsm.setState(this.waitUIState);
					result = FsmSystem.ACTION.CONTINUE;
				}
			}
			return result;
		}

		protected abstract bool isSearched();

		/// <summary>
		/// validCount must not exceed infos.Length, because only the first validCount entries are
		/// read and shown.
		/// </summary>
		protected void showSearchRoomResultUI(GPInetFreeReadyState.SearchedRoomInfo[] infos, int validCount)
		{
			bool isNoUI = this.ui == null;
			if (!isNoUI)
			{
				this.ui.setSearchRoomCount(validCount);
				for (int i = 0; i < validCount; i++)
				{
					NetworkManager.RoomGameInfo roomInfo = infos[i].roomInfo;
					this.ui.setSearchRoomInfo(i, roomInfo.name, (LocaleManager.LANGUAGE)roomInfo.lang, roomInfo.playerMax, roomInfo.playerCount, 0, -1);
				}
				this.ui.showSearchRoomResult();
			}
		}

		/// <summary>
		/// Joins the room at the browse index. Its info is read first, so the parent settings and
		/// the playerMax passed to joinSession come from that room. The state then ends.
		/// </summary>
		protected void onFindRoom(FsmSystem fsm, uint browsIndex)
		{
			bool isUnavailable = this.parent == null || fsm == null;
			if (!isUnavailable)
			{
				NetworkManager.RoomGameInfo roomGameInfo = new NetworkManager.RoomGameInfo();
				NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				instance.getFindRoomInfo(browsIndex, ref roomGameInfo);
				this.parent.setSettingFromRoomInfo(roomGameInfo, false);
				instance.joinSession(browsIndex, roomGameInfo.playerMax);
				this.parent.startReadyForSearchOrCreate();
				fsm.setState(this.endState);
			}
		}

		/// <summary>
		/// Returns the parent to its wait UI and ends this state's machine; either part is skipped
		/// if its reference is null.
		/// </summary>
		protected void backToWaitUI(FsmSystem fsm)
		{
			bool hasParent = this.parent != null;
			if (hasParent)
			{
				this.parent.backToWaitUI();
			}
			bool hasFsm = fsm != null;
			if (hasFsm)
			{
				fsm.setState(this.endState);
			}
		}
	}

	private partial class SearchRoomState : GPInetFreeReadyState.AbstractSearchRoomState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		private readonly GPInetFreeReadyState.SearchRoomState.State STATE;

		private const int ROOM_INFO_BUFFER_SIZE = 10;

		private const uint ROOM_NUMBER_MAX_DIGIT = 6u;

		private const int WAIT_CHANGE_NET_STATE = 1;

		/// <summary>
		/// Nested machine for the search steps, driven from execute. Its state ids live in STATE
		/// and are filled by the constructor.
		/// </summary>
		private FsmSystem _fsm = new FsmSystem();

		private float _searchTimer;

		private float _waitTimer;

		private int _waitCounter;

		/// <summary>
		/// Holds up to ROOM_INFO_BUFFER_SIZE search results; a selection from the result list
		/// indexes into it.
		/// </summary>
		private GPInetFreeReadyState.SearchedRoomInfo[] _tmpRoomInfos = new GPInetFreeReadyState.SearchedRoomInfo[10];

		protected override int searchStartState
		{
			get
			{
				return this.STATE.SEARCH_ROOM_BY_NAME;
			}
		}

		protected override int endState
		{
			get
			{
				return this.STATE.END;
			}
		}

		protected override int waitUIState
		{
			get
			{
				return this.STATE.WAIT_UI;
			}
		}

		protected override int notFoundMessage
		{
			get
			{
				return 197;
			}
		}

		protected override float postSearchWaitTime
		{
			get
			{
				return 7f;
			}
		}

		public SearchRoomState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parent) : base(stateName, readyUI, parent)
		{
			// Capacity 6 matches the six states added below. The machine runs once here so it is
			// set up before entry first moves it.
			this._fsm.init(6);
			this.STATE.INIT = this._fsm.add(new FsmState("init", null, null, null));
			this.STATE.WAIT_UI = this._fsm.add(new FsmState("waitUI", null, new FsmState.Execute(this.execIdle), null));
			this.STATE.SEARCH_ROOM_BY_NAME = this._fsm.add(new FsmState("searchRoomByName", new FsmState.Entry(this.entrySearchRoomByName), new FsmState.Execute(this.execSearchRoomByName), null));
			this.STATE.DISCONNECT = this._fsm.add(new FsmState("disconnect", new FsmState.Entry(this.entryDisconnect), new FsmState.Execute(this.execDisconnect), null));
			this.STATE.POST_SEARCH = this._fsm.add(new FsmState("postSearch", new FsmState.Entry(this.entryPostSearch), new FsmState.Execute(this.execPostSearch), null));
			this.STATE.END = this._fsm.add(new FsmState("end", null, null, null));
			this._fsm.execute();
		}

		public override void entry(FsmSystem fsm)
		{
			base.entry(fsm);
			bool hasUI = this.ui != null;
			if (hasUI)
			{
				// The keyboard is limited to ROOM_NUMBER_MAX_DIGIT digits, and the machine idles
				// in WAIT_UI until the user decides or cancels.
				this.ui.showSoftwareKeyboardDialog(6u);
			}
			this._fsm.setState(this.STATE.WAIT_UI);
		}

		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
			this._fsm.execute();
			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Parks the nested machine in INIT, which has no callbacks, so no search step runs while
		/// this state is inactive.
		/// </summary>
		public override void exit(FsmSystem fsm)
		{
			this._fsm.setState(this.STATE.INIT);
			this._fsm.execute();
			this._fsm.execute();
		}

		/// <summary>
		/// Each message is routed with the nested machine, so handlers check and change the inner
		/// state rather than the parent's.
		/// </summary>
		public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
		{
			switch (msg)
			{
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_INPUT_ROOM_NUMBER:
				this.onDecideInputRoomNumber(this._fsm);
				break;
			case GPInternetReadyUI.INTERACTION_MSG.CANCEL_INPUT_ROOM_NUMBER:
				this.onCancelInputRoomNumber(this._fsm);
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_SEARCH_RESULTS:
				this.onDecideRoomSearchResults(this._fsm, param);
				break;
			case GPInternetReadyUI.INTERACTION_MSG.CANCEL_ROOM_SEARCH_RESULTS:
				this.onCancelRoomSearchResults(this._fsm);
				break;
			case GPInternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:
				this.onDecideRoomNotFound(this._fsm);
				break;
			}
		}

		/// <summary>
		/// On invitation it also closes the keyboard, the not-found notice and the result list
		/// before leaving, since any of them may be open.
		/// </summary>
		protected override FsmSystem.ACTION execIdle(FsmSystem fsm)
		{
			bool isInvited = this.parent.isInvited;
			if (isInvited)
			{
				bool hasUI = this.ui != null;
				if (hasUI)
				{
					this.ui.closeSoftwareKeyboardDialog();
					this.ui.closeNoRoomNotification();
					this.ui.closeSearchRoomResult();
				}
				this.backToWaitUI(fsm);
			}
			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// Input that fails to parse as a uint leaves room id 0; "012345" parses to 12345. The rest
		/// of the room info comes from the current settings, and the match uses the room-number
		/// search settings. Timers are armed for execSearchRoomByName.
		/// </summary>
		private void entrySearchRoomByName(FsmSystem fsm)
		{
			uint gpInetSearchRoomNumber = 0u;
			bool hasUI = this.ui != null;
			if (hasUI)
			{
				string searchRoomNumber = this.ui.getSearchRoomNumber();
				uint parsedNumber;
				bool isParsed = uint.TryParse(searchRoomNumber, out parsedNumber);
				if (isParsed)
				{
					gpInetSearchRoomNumber = parsedNumber;
				}
				this.ui.showSearchingDialog();
			}
			NetworkManager.RoomGameInfo roomGameInfo = new NetworkManager.RoomGameInfo();
			NetworkManager.RandomMatchSettings randomMatchSettings = new NetworkManager.RandomMatchSettings();
			bool hasParent = this.parent != null;
			if (hasParent)
			{
				this.parent.getRoomInfoFromSetting(ref roomGameInfo);
				randomMatchSettings = this.parent.getRoomNumberSearchSettings();
			}
			roomGameInfo.roomId = gpInetSearchRoomNumber;
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			instance.startGpRandomMatchByRoomId(ref roomGameInfo, randomMatchSettings);
			this._searchTimer = 7f;
			this._waitTimer = 3f;
			this._waitCounter = 1;
		}

		/// <summary>
		/// With _waitCounter 1 from entry, the first tick drops it to 0 and returns, so real work
		/// starts on the second tick. The code then waits until the network is ready or started,
		/// and only then runs the 3-second _waitTimer. Two or more stations means the room was
		/// joined: settings are taken from the network room and the ready phase starts. Otherwise
		/// it disconnects.
		/// </summary>
		private FsmSystem.ACTION execSearchRoomByName(FsmSystem fsm)
		{
			this._searchTimer -= Time.deltaTime;
			this._waitCounter--;
			bool isWaitingCounter = (float)this._waitCounter >= 0f;
			FsmSystem.ACTION result;
			if (isWaitingCounter)
			{
				result = FsmSystem.ACTION.END;
			}
			else
			{
				this._waitCounter = 0;
				NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				bool isNotConnected = !instance.isReady && !instance.isStarted;
				if (isNotConnected)
				{
					result = FsmSystem.ACTION.END;
				}
				else
				{
					this._waitTimer -= Time.deltaTime;
					bool isWaiting = this._waitTimer > 0f;
					if (isWaiting)
					{
						result = FsmSystem.ACTION.END;
					}
					else
					{
						int stationCount = instance.getStationCount();
						bool hasOtherStation = stationCount >= 2;
						if (hasOtherStation)
						{
							bool hasUI = this.ui != null;
							if (hasUI)
							{
								this.ui.closeSearchingDialog();
							}
							bool hasParent = this.parent != null;
							if (hasParent)
							{
								this.parent.setSettingFromNetworkRoomInfo();
								this.parent.startReadyForSearchOrCreate();
							}
							fsm.setState(this.STATE.END);
						}
						else
						{
							fsm.setState(this.STATE.DISCONNECT);
						}
						result = FsmSystem.ACTION.CONTINUE;
					}
				}
			}
			return result;
		}

		private void entryDisconnect(FsmSystem fsm)
		{
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			instance.disconnect(false);
		}

		/// <summary>
		/// Stays in DISCONNECT while isStarted is false and moves to POST_SEARCH once it is true.
		/// </summary>
		private FsmSystem.ACTION execDisconnect(FsmSystem fsm)
		{
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			bool isNotStarted = !instance.isStarted;
			FsmSystem.ACTION result;
			if (isNotStarted)
			{
				result = FsmSystem.ACTION.END;
			}
			else
			{
				fsm.setState(this.STATE.POST_SEARCH);
				result = FsmSystem.ACTION.END;
			}
			return result;
		}

		protected override bool isSearched()
		{
			NetworkManager instance = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			return instance.isStarted;
		}

		/// <summary>
		/// Only acts while idling in WAIT_UI, so repeated input during a search is ignored. An
		/// empty number shows notice 196 and keeps waiting instead of searching.
		/// </summary>
		private void onDecideInputRoomNumber(FsmSystem fsm)
		{
			bool isNotWaitUI = !fsm.isState(this.STATE.WAIT_UI);
			if (!isNotWaitUI)
			{
				bool hasUI = this.ui != null;
				if (hasUI)
				{
					this.ui.closeSoftwareKeyboardDialog();
					string searchRoomNumber = this.ui.getSearchRoomNumber();
					bool isEmpty = string.IsNullOrEmpty(searchRoomNumber);
					if (isEmpty)
					{
						this.ui.showNoRoomNotification(196);
						fsm.setState(this.STATE.WAIT_UI);
						return;
					}
				}
				fsm.setState(this.STATE.SEARCH_ROOM_BY_NAME);
			}
		}

		private void onCancelInputRoomNumber(FsmSystem fsm)
		{
			bool isNotWaitUI = !fsm.isState(this.STATE.WAIT_UI);
			if (!isNotWaitUI)
			{
				bool hasUI = this.ui != null;
				if (hasUI)
				{
					this.ui.closeSoftwareKeyboardDialog();
				}
				this.backToWaitUI(fsm);
			}
		}

		/// <summary>
		/// The selected index is checked against the result buffer, so a missing or wrong param
		/// only closes the list. Joining goes through the nested machine.
		/// </summary>
		private void onDecideRoomSearchResults(FsmSystem fsm, GPInternetReadyUI.IInteractionMsgParam param)
		{
			bool hasUI = this.ui != null;
			if (hasUI)
			{
				this.ui.closeSearchRoomResult();
			}
			GPInternetReadyUI.SelectedRoomInfoParam selectedRoomInfoParam = param as GPInternetReadyUI.SelectedRoomInfoParam;
			bool isInvalid = selectedRoomInfoParam == null || !this._tmpRoomInfos.isValidIndex(selectedRoomInfoParam.selectedRoomIdx);
			if (!isInvalid)
			{
				GPInetFreeReadyState.SearchedRoomInfo searchedRoomInfo = this._tmpRoomInfos[selectedRoomInfoParam.selectedRoomIdx];
				this.onFindRoom(this._fsm, searchedRoomInfo.browsIndex);
			}
		}

		private void onCancelRoomSearchResults(FsmSystem fsm)
		{
			bool hasUI = this.ui != null;
			if (hasUI)
			{
				this.ui.closeSearchRoomResult();
			}
			this.backToWaitUI(this._fsm);
		}
	}
}
