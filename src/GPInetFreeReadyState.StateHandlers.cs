using System;
using System.Reflection;
using GPInternetReadyTypedef;
using JoinCbTypedef;
using NetWorkTypedef;
using SelectItemTypedef;
using UnityEngine;

public partial class GPInetFreeReadyState : IFsmState, GPInternetReadyUI.IInteractionMsgReceiver
{
    /// <summary>
    /// Fills the out values for one player slot from the last data received for it, and leaves them
    /// at the invalid, zero or false defaults set first when the slot has nothing to show.
    /// </summary>
    private void recieveData(int idx, out CharacterDataManager.CharacterID charaId, out CharacterDataManager.TopKnotID acceId
        , out uint statusId, out MoveSceneParam.GPTeamParam.TEAM_TYPE team, out EmblemDataManager.EmblemID emblem
        , out uint gpLeagueScore
        , out bool isJoin, out bool isFix)
    {
        charaId = CharacterDataManager.CharacterID.INVALID_ID;
        acceId = CharacterDataManager.TopKnotID.INVALID_ID;
        statusId = 0;
        team = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
        emblem = EmblemDataManager.EmblemID.INVALID_ID;
        gpLeagueScore = 0;
        isJoin = false;
        isFix = false;

        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        int myIndex = inst.getMyIndex();
        FixedArraySByte8 indices = inst.getPlayerIndices();

        // Slots that belong to this station are left at the defaults. For example, with myIndex 2
        // and _memberNumInStation 2, idx 2 and 3 return the defaults, as do indices outside the
        // player index table and slots that hold -1.
        if( (idx >= myIndex && idx < myIndex + _memberNumInStation) || !indices.isValidIndex(idx) || indices[idx] == -1)
        {
            return;
        }

        int stateIndex = getTotalStateIndex();
        RecieveData recieve = _recieveDatas[idx];
        charaId  = recieve.playerInfo.characterId;
        acceId   = recieve.playerInfo.topKnotId;
        statusId = recieve.playerInfo.statusId;
        team     = recieve.playerInfo.gpTeamType;
        // Received emblems are always treated as built-in content, and the emblem number is
        // narrowed to a byte.
        emblem.contentType = GPBattleEmblemInfoTypedef.CONTENT_TYPE.BUILTIN;
        emblem.emblemId = (byte)recieve.playerInfo.emblemId;

        gpLeagueScore = recieve.playerInfo.ratingValue;

        // A peer counts as joined once it has sent any nonzero state index; onSendSceneState sends
        // 0 while disconnected.
        isJoin   = (recieve.stateIndex != 0);
        // A peer counts as fixed when it set isFixed while at the same total state index as us, or
        // when it has already moved to a later state. For example, with a local index of 3 and a
        // peer at 4, isFix is true whatever isFixed says.
        isFix    = (recieve.playerInfo.isFixed && recieve.stateIndex == stateIndex) || (recieve.stateIndex > stateIndex);
    }

    /// <summary>
    /// Builds the room info to publish from the current scene parameters. The player and station
    /// maxima written here are halved for team and multi-member rooms, and setSettingFromRoomInfo
    /// doubles them back.
    /// </summary>
    private void getRoomInfoFromSetting(ref NetworkManager.RoomGameInfo dst)
    {
        GameSceneManager inst = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        LocaleManager.LANGUAGE lang = LocaleManager.toLanguageDef(
            LocaleManager.getLanguageCode() );

        dst.name = SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname();
        dst.lang = (byte)lang;
        dst.playerCount = _tmpPlayerCount;
        dst.playerMax = inst.param.multiplayParam.maxPlayer;
        // Integer division, so maxPlayer 6 with 2 members per station gives 3 stations.
        dst.stationMax = (ushort)(inst.param.multiplayParam.maxPlayer / _memberNumInStation);
        dst.isOpened = true;

        MoveSceneParam.NetBattleRoomSetting setting = inst.param.netBattleRoomSetting;
        dst.setGpFreeRoomSetting(setting);

        MoveSceneParam.RuleParam rule = inst.param.ruleParam;
        MapDataManager.GPMapID map = inst.param.mapParam.gpMapId;

        dst.setRule(rule);
        dst.setGpMap(map);

        // roomType is read only after setGpFreeRoomSetting has been applied to dst. For a team
        // room with maxPlayer 6 and one member per station, stationMax goes from 6 to 3 and
        // playerMax from 6 to 3.
        if (_isMultiMembersInStation)
        {
            dst.stationMax = 1;
            dst.playerMax /= 2;
        }
        else if (dst.roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_NUMBER
            || dst.roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_FRIEND)
        {
            dst.stationMax /= 2;
            dst.playerMax /= 2;
        }

        //１人プレイ
        if (dst.stationMax == 1)
        {
            dst.stationMax = 2;
            dst.isOpened = false;
        }
    }

    /// <summary>
    /// Applies received room info to the scene parameters and stores it in _roomInfo.
    /// teamMemberCount is first half of playerMax. For a non-joint team or multi-member room,
    /// maxPlayer is doubled and teamMemberCount becomes playerMax: a published playerMax of 3 gives
    /// maxPlayer 6 and teamMemberCount 3. A joint room keeps the local netBattleRoomSetting and
    /// skips the doubling. _isTeamRoom is only ever set to true here, never cleared.
    /// </summary>
    private void setSettingFromRoomInfo(NetworkManager.RoomGameInfo roomInfo,bool isJointRoom = false)
    {
        _roomInfo = roomInfo;

        MoveSceneParam.RuleParam rule = _roomInfo.getRule();
        MoveSceneParam.NetBattleRoomSetting roomSetting = _roomInfo.getNetRoomSetting();
        MapDataManager.GPMapID map = _roomInfo.getGpMap();

        GameSceneManager inst = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        inst.param.ruleParam = rule;

        if (!isJointRoom)
        {
            inst.param.netBattleRoomSetting = roomSetting;
        }

        GPMapInfoDataTable.GPMapInfoData mapData
            = SingletonBase<MapDataManager>.getInstance().getGpMapInfo(map);

        inst.param.mapParam.set(mapData);

        inst.param.multiplayParam.maxPlayer = _roomInfo.playerMax;

        inst.param.gpRuleParam.ruleType = mapData.ruleType;
        inst.param.gpRuleParam.teamMemberCount = _roomInfo.playerMax / 2;


        if (!isJointRoom)
        {
            if (roomInfo.roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_NUMBER
                || roomInfo.roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_FRIEND
                || _isMultiMembersInStation)
            {
                inst.param.multiplayParam.maxPlayer *= 2;
                inst.param.gpRuleParam.teamMemberCount = _roomInfo.playerMax;
                _isTeamRoom = true;
            }
        }

        if (_ui != null)
        {
            _ui.setBattleSetting(inst.param.gpRuleParam, inst.param.netBattleRoomSetting, map);
        }
    }

    /// <summary>
    /// Builds the room info for a joint session. Map, rule and language come from _roomInfo, and
    /// the room id is reset to 0.
    /// </summary>
    private void setJointRoomSetting(ref NetworkManager.RoomGameInfo dst, NetworkManager.JOINT_TYPE jointType)
    {
        GameSceneManager inst = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        
        dst.name = SingletonBaseWithGameObject<AccountManager>.getInstance().getNickname();

        dst.setGpMap(_roomInfo.getGpMap());
        dst.setRule(_roomInfo.getRule());
        dst.lang = _roomInfo.lang;
        dst.playerMax = inst.param.multiplayParam.maxPlayer;

        int stationMax = 0;

        // The station count depends on the joint type. With teamMemberCount 3, SOLO_VS_MAX and
        // MAX_VS_SOLO give 4 stations. A joint type not listed leaves stationMax at 0.
        switch (jointType)
        {
            case NetworkManager.JOINT_TYPE.MAX_VS_MAX:
                stationMax = inst.param.multiplayParam.maxPlayer;
                break;
            case NetworkManager.JOINT_TYPE.SOLO_VS_MAX:
            case NetworkManager.JOINT_TYPE.MAX_VS_SOLO:
                stationMax = inst.param.gpRuleParam.teamMemberCount + 1;
                break;
            case NetworkManager.JOINT_TYPE.SOLO_VS_SOLO:
                stationMax = 2;
                break;
        }

        dst.stationMax  = (ushort)stationMax;
        dst.roomId      = 0;
        dst.isOpened    = true;
    }

    /// <summary>
    /// Falls back to the GOOD matching type when there is no scene. The rating is a random integer
    /// from 0 up to but not including MATCH_RATING_RANDOM_MAX, since UnityEngine's integer
    /// Random.Range excludes its upper bound.
    /// </summary>
    private NetworkManager.RandomMatchSettings getRandomMatchSettings()
    {
        NetworkManager.RandomMatchSettings.TYPE type = NetworkManager.RandomMatchSettings.TYPE.GOOD;
        if (_scene != null)
        {
            type = _scene.getRandomMatchingType();
        }

        string locale = LocaleManager.getLocationName();
        string localeCode = SingletonBase<LocaleManager>.getInstance().exchangeLocationNameToCountryCode(locale);

        return new NetworkManager.RandomMatchSettings {
            type        = type,
            countryCode = localeCode,
            ratingValue = (uint)UnityEngine.Random.Range(0, MATCH_RATING_RANDOM_MAX),
        };
    }

    /// <summary>
    /// Same as getRandomMatchSettings except that the type is always ROOM_NUMBER.
    /// </summary>
    private NetworkManager.RandomMatchSettings getRoomNumberSearchSettings()
    {
        string locale = LocaleManager.getLocationName();
        string localeCode = SingletonBase<LocaleManager>.getInstance().exchangeLocationNameToCountryCode(locale);

        return new NetworkManager.RandomMatchSettings
        {
            type = NetworkManager.RandomMatchSettings.TYPE.ROOM_NUMBER,
            countryCode = localeCode,
            ratingValue = (uint)UnityEngine.Random.Range(0, MATCH_RATING_RANDOM_MAX),
        };
    }

    private bool canChangeRoomInfo()
    {
        // Room info may change only after _waitApiTimer has run down to zero or below.
        return _waitApiTimer <= 0.0f;
    }

    private void initPlayerCount()
    {
        _tmpPlayerCount = 0;
        _tmpNicknameCount = 0;

        updatePlayerName();
    }

    /// <summary>
    /// The nickname cache is refreshed whenever the count differs, even if the rest is blocked. The
    /// new count is committed only when it changed, no sub-state is running, the API wait is over
    /// and the host index is 0 to 5. Because _tmpPlayerCount stays unchanged when blocked, a later
    /// call with the same count tries again. Returns true only when the count was committed.
    /// </summary>
    private bool updatePlayerCount(int playerCount)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if( (_tmpNicknameCount != playerCount))
        {
            _tmpNicknameCount = playerCount;
            updatePlayerName();
        }

        if (_tmpPlayerCount == playerCount || isExecuteSubFsm() || !canChangeRoomInfo()
            || inst.getHostIndex() < 0 || inst.getHostIndex() >= 6 )
        {
            return false;
        }

        _tmpPlayerCount = playerCount;

        // Only a host outside a joint room publishes the new room info.
        if (inst.isHost && !inst.isRoomJointed)
        {
            startSetRoomInfo();
        }

        updateHostPlayer();

        return true;
    }

    private void updatePlayerName()
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // Caches a screen name for every slot, so later lookups by player index read this copy,
        // not the network.
        for (int i = 0; i < _nicknames.Length; ++i )
        {
            _nicknames[i] = inst.getPlayerScreenName(i);
        }
    }

    /// <summary>
    /// The team panel is told the host index even when it is -1. The emblem and character panels
    /// are updated only when that index is valid in _memberInfos.
    /// </summary>
    private void updateHostPlayer()
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        int hostindex = inst.getHostIndex();

        if (_ui != null)
        {
            _ui.setHostPlayerToTeamSelect(hostindex);

            if (_memberInfos.isValidIndex(hostindex))
            {
                MemberInfo info = _memberInfos[hostindex];
                _ui.setHostPlayerToEmblemSelect(info.teamIndex, info.memberIndex);
                _ui.setHostPlayerToCharacterSelect(info.getCharacterSelectDispIndex());
            }
        }
    }

    /// <summary>
    /// Each name setter ignores player indices outside _nicknames and does nothing when there is no
    /// UI.
    /// </summary>
    private void setPlayerNameFromNicknameToTeam(int playerIndex)
    {
        if (!_nicknames.isValidIndex(playerIndex))
        {
            return;
        }

        NetworkManager.ScreenName nickname = _nicknames[playerIndex];

        if (_ui != null)
        {
            _ui.setPlayerNameToTeamSelect(playerIndex, nickname.name, nickname.lang);
        }
    }

    private void setPlayerNameFromNicknameToEmblem(int playerIndex, int teamIndex, int memberIndex)
    {
        if (!_nicknames.isValidIndex(playerIndex))
        {
            return;
        }

        NetworkManager.ScreenName nickname = _nicknames[playerIndex];

        if (_ui != null)
        {
            _ui.setPlayerNameToEmblemSelect(nickname.name, nickname.lang, teamIndex, memberIndex);
        }
    }

    private void setPlayerNameFromNicknameToCharacter(int playerIndex, int displayIndex,uint gpLeagueScore)
    {
        if (!_nicknames.isValidIndex(playerIndex))
        {
            return;
        }

        NetworkManager.ScreenName nickname = _nicknames[playerIndex];

        if (_ui != null)
        {
            _ui.setPlayerNameToCharacterSelect(displayIndex, nickname.name, nickname.lang);
            // The league label comes from the score passed in, which receivers get from
            // recieveData as the peer's ratingValue.
            _ui.setPlayerLeagueNameToCharacterSelect(displayIndex
                , SingletonBase<LeagueManager>.getInstance().findGpLeagueByScore(gpLeagueScore));
        }
    }


    private void setTmpStation()
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();
         // Stores the station count that checkErrorWhenGotoBattle compares against.
         _tmpStationCount = inst.getStationCount();
    }


    private void entryToTop(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // The connect dialog stays up while the network has not started. execToTop keeps returning
        // END until it has, then closes the dialog.
        if (!inst.isStarted && _ui != null)
        {
            _ui.showConnectDialog();
        }
    }

    private FsmSystem.ACTION execToTop(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (!inst.isStarted)
        {
            return FsmSystem.ACTION.END;
        }

        if (_ui != null)
        {
            _ui.closeConnectDialog();
        }

        fsm.setState(STATE.TOP);

        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Resets the UI to the free-room top panel and clears the per-room state: one member per
    /// station, no team room, and the room-setting flag off.
    /// </summary>
    private void entryTop(FsmSystem fsm)
    {
        if (_ui != null)
        {
            _ui.hideTeamPanel();
            _ui.hideEmblemPanel();
            _ui.disconnectStationPlayerFromCharacterSelect();
            _ui.hideCharacterPanel();
            _ui.hideRoomNumberPanel();
            _ui.hideTopPanel();

            _ui.closeConnectDialog();
            _ui.closeSearchingDialog();
            _ui.closeExitRoomDialog(false);
            _ui.closeRandomMatchRoomSearch();
            _ui.closeReturnTeamSelectMessage();
            _ui.closeReturnCharacterSelectMessage();
            _ui.closeExitRoomMessage();

            closeCharacterSelectUtilityMenus();
            closeTeamEmblemSelectUtilityMenus();

            _ui.hideFindRoomTopPanel();
            
            _ui.closeSubmitMapSelectMassage();

            // キャプションの再表示
            _ui.showCaption();

            // ステートアロー（次へ）を通常表示に戻す
            _ui.showNormalNextArrow();

            _ui.showFreeTopPanel();

            _ui.setGoNext(false);
        }

        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        inst.clearFixedRoomMember();

        // 入室順にソートしてみる.
        inst.decidePlayerIndexByStationIdSort(false);

        _isMultiMembersInStation = false;
        _memberNumInStation = 1;
        _isTeamRoom = false;

        _isOpenedSession = true;
        setIsSettingRoom(false);
    }

    private FsmSystem.ACTION execTop(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // A pending invitation that is not a GP invitation leaves for the main menu. A GP
        // invitation moves to JOIN_INVITED_ROOM. Otherwise the state stays at TOP.
        if (inst.hasPendingInvitation && !inst.isGPInvitation)
        {
            _scene.backToMainMenu();

            return FsmSystem.ACTION.END;
        }

        if (inst.hasPendingInvitation)
        {
            fsm.setState(STATE.JOIN_INVITED_ROOM);
        }

        return FsmSystem.ACTION.END;
    }

    private void entryReturnToWaitUI(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // Same connect-dialog wait as entryToTop, but it ends in WAIT_UI.
        if (!inst.isStarted && _ui != null)
        {
            _ui.showConnectDialog();
        }
    }
    private FsmSystem.ACTION execReturnToWaitUI(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (!inst.isStarted)
        {
            return FsmSystem.ACTION.END;
        }

        if (_ui != null)
        {
            _ui.closeConnectDialog();
        }

        fsm.setState(STATE.WAIT_UI);

        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Rebuilds the room from the parameters left by the last battle; execGotoBattle stores
    /// gpNetMemberInStation. Any value other than 1 marks a multi-member room.
    /// </summary>
    private void entryRestoreSettingForRematch(FsmSystem fsm)
    {
        _memberNumInStation = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.gpNetMemberInStation;
        _isMultiMembersInStation = 1 != _memberNumInStation;

        getRoomInfoFromSetting(ref _roomInfo);
        setRoomIdFromTemp();

        _isTeamRoom = false;

        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        for (int i = 0; i < _ctrlEnable.Length; ++i)
        {
            // Control-enable flags are restored from the network's temporary copy, one per slot.
            _ctrlEnable[i] = inst.isTmpCtrlEnable(i);
        }

        _isOpenedSession = false;

        fsm.setState(STATE.READY_FOR_REMATCH);
    }

    /// <summary>
    /// For a team rematch, multi-member mode depends on whether the room setting is OPEN instead,
    /// and _roomInfo is not rebuilt.
    /// </summary>
    private void entryRestoreSettingForTeamRematch(FsmSystem fsm)
    {
        GameSceneManager inst = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        _memberNumInStation = inst.param.gpNetMemberInStation;
        _isMultiMembersInStation = (inst.param.netBattleRoomSetting.roomType == MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.OPEN);

        NetworkManager networkInst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        networkInst.clearFixedRoomMember();

        for (int i = 0; i < _ctrlEnable.Length; ++i)
        {
            _ctrlEnable[i] = networkInst.isTmpCtrlEnable(i);
        }

        _isOpenedSession = false;
        _isTeamRoom = true;

        fsm.setState(STATE.READY_FOR_REMATCH);
    }

    private FsmSystem.ACTION execWaitSubStateForCloseRoom(FsmSystem fsm)
    {
        if (isExecuteSubFsm())
        {
            return FsmSystem.ACTION.END;
        }

        // Moves on only once the sub state machine has returned to INIT.
        fsm.next();

        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Switches the UI to character select and battle mode, then snapshots the station count and
    /// the player indices present at start. isSameStateAllMembers and checkErrorWhenGotoBattle
    /// check against this snapshot.
    /// </summary>
    private void entryCloseRoomForBattle(FsmSystem fsm)
    {
        if (_ui != null)
        {
            setIsSettingRoom(false);
            startCharacterSelect();
            _ui.closeForciblyAsSetSidewaysDialog();
            _ui.closeUtilityMenuDialog();
            _ui.setBattleSettingPanelDisplay(false);
            _ui.closeSubmitMapSelectMassage();
            _ui.goToBattle();
        }

        NetworkManager networkInst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        _tmpStationCount = networkInst.getStationCount();

        //開始時にルームに入っていたプレイヤー.
        FixedArraySByte8 indices = networkInst.getPlayerIndices();

        for (int i = 0; i < indices.Length; ++i )
        {
            // Indices beyond the length of _tmpPlayers are dropped.
            if (!_tmpPlayers.isValidIndex(i)) continue;

            _tmpPlayers[i] = indices[i];
        }

        //ルームを停止する
        networkInst.fixHostData(_ctrlEnable, _roomInfo.roomId);
        startCloseRoom();

        return;
    }

    private FsmSystem.ACTION execCloseRoomForBattle(FsmSystem fsm)
    {
        if (isExecuteSubFsm())
            return FsmSystem.ACTION.END;

        // Waits for the close started above to finish before moving on.
        fsm.setState(STATE.WAIT_SUB_STATE_FOR_BATTLE);


        return FsmSystem.ACTION.END;
    }

    private FsmSystem.ACTION execWaitStateForBattle(FsmSystem fsm)
    {
        if (checkErrorWhenGotoBattle(fsm))
        {
            return FsmSystem.ACTION.END;
        }

        // Stays here until every snapshotted player has caught up; checkErrorWhenGotoBattle runs
        // first each frame.
        if (!isSameStateAllMembers(_tmpPlayers))
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState(STATE.GOTO_BATTLE);

        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// Compares each listed player's state index with the local one. Entries that are -1 or out of
    /// range are skipped, and players ahead count as ready. With a local index of 5 and one player
    /// at 4, this returns false.
    /// </summary>
    private bool isSameStateAllMembers(sbyte[] players)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        int myIndex = inst.getMyIndex();

        int state = _recieveDatas[myIndex].stateIndex;

        for ( int i = 0; i < players.Length; ++i)
        {
            sbyte index = players[i];

            if (!_recieveDatas.isValidIndex(index))
            {
                continue;
            }

            RecieveData recieve = _recieveDatas[index];

            if (recieve.stateIndex < state)
            {
                return false;
            }
        }

        return true;
    }

    private void entryGetRoomInfoForBattle(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // In a joint room no room info request is made here.
        if (!inst.isRoomJointed)
        {
            startGetRoomInfo();
        }
    }

    private void entryGotoBattle(FsmSystem fsm)
    {
        if (_ui != null)
        {
            _ui.hideAllNextArrow();
            _ui.setActiveGotoBattleText(true);
        }

        // Three-second countdown that execGotoBattle spends before filling the battle parameters.
        _tmpTimer = 3.0f;

        //入力遅延計算
        int maxRtt = 0;

        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // Takes the largest RTT over six slots. Starting from 0 means negative or zero values
        // never win.
        for (int i = 0; i < 6; i++)
        {
            int rtt = inst.getPlayerMaxRtt(i);
            if (rtt <= maxRtt) continue;

            maxRtt = rtt;
        }

        // This delay is the one computed locally; execGotoBattle uses _recieveInputDelay instead.
        _sendInputDelay = NetworkManager.convGpInetRttToInputDelays(maxRtt);
    }

    private FsmSystem.ACTION execGotoBattle(FsmSystem fsm)
    {
        _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

        // The error check runs every frame before the timer test, so a change in stations during
        // the countdown returns to the lobby or team flow.
        if (checkErrorWhenGotoBattle(fsm) || _tmpTimer > 0.0f)
        {
            return FsmSystem.ACTION.END;
        }

        GameSceneManager inst = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
        NetworkManager networkInst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        inst.param.resetCharacterParams();
        inst.param.multiplayParam.reset();
        inst.param.resetItems();

        int playerCount = 0;

        // Parameters are filled for at most 8 slots; slots at or above maxPlayer are
        // left uncontrolled and not counted in playerCount.
        for (int i = 0; i < _recieveDatas.Length && i < 8 ; ++i)
        {
            NetworkManager.PlayerInfo param = _recieveDatas[i].playerInfo;
            int paramStatus = (int)param.statusId;
            BattleDef.CONTROL_TYPE controlType = i >= inst.param.multiplayParam.maxPlayer ? BattleDef.CONTROL_TYPE.NONE : BattleDef.CONTROL_TYPE.PLAYER;

            inst.param.characterParams[i] = new MoveSceneParam.CharacterParam {
                controlType     = controlType,
                characterId     = param.characterId,
                topKnotId       = param.topKnotId,
                statusId        = paramStatus,
            };

            inst.param.multiplayParam.playerParams[i] = new MoveSceneParam.MultiplayParam.PlayerParam {
                playerName      = _nicknames[i].name,
                playerNameLang  = _nicknames[i].lang,
                winCount        = 0,
                team            = (int)param.gpTeamType
            };

            if (controlType != BattleDef.CONTROL_TYPE.PLAYER) continue;

            ++playerCount;
        }

        inst.param.playerCount = playerCount;
        inst.param.npcCount = 0;

        // Room info is applied again after the reset. In a joint room the local
        // netBattleRoomSetting is kept and the team doubling is skipped.
        setSettingFromRoomInfo(_roomInfo,networkInst.isRoomJointed);

        // ランダムシード値をセット
        SingletonBase<RandomManager>.getInstance().init(_recieveRandSeed);

        inst.param.netBattleParam.myPlayerIndex = networkInst.getMyIndex();
        // The input delay written here is the received value, not _sendInputDelay.
        inst.param.netBattleParam.inputDelay = _recieveInputDelay;

        int memberNumInStation = _memberNumInStation;

        // When players and stations differ, the maximum members per station becomes half the
        // player count. 4 players on 2 stations gives 2, while 2 players on 2 stations keeps
        // _memberNumInStation.
        if (playerCount != networkInst.getStationCount())
        {
            memberNumInStation = playerCount / 2;
        }

        inst.param.gpNetMemberMaxInAllStation = memberNumInStation;
        inst.param.gpNetMemberInStation = _memberNumInStation;

        // Keeps a copy of the map parameters for the network battle, and picks the loading tips
        // from the GP map.
        inst.param.networkMapParam = inst.param.mapParam;
        MapDataManager mapMgr = SingletonBase<MapDataManager>.getInstance();
        GPMapInfoDataTable.GPMapInfoData gpMapInfo = mapMgr.getGpMapInfo(inst.param.mapParam.gpMapId);
        string tipsKey = mapMgr.findGpTipsKeyByGpMapInfo(gpMapInfo);
        inst.setTipsText(tipsKey);

        fsm.setState(STATE.END_CLONE_GOTO_BATTLE);

        return FsmSystem.ACTION.END;
    }

    private void exitGotoBattle(FsmSystem fsm)
    {
        if (_ui != null)
        {
            _ui.setActiveGotoBattleText(false);
        }
    }

    private FsmSystem.ACTION execEndCloneGotoBattle(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        // The send and receive callbacks are set to null before the scene switch.
        inst.setSendCBs(null);
        inst.setRecieveCBs(null);

        if (_scene != null)
        {
            _scene.readyForCloneToSync();
            _scene.moveScene("GPInetFreeMultiBattle");
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Returns false only when in a joint room or clone session whose station count still matches
    /// the snapshot. Otherwise a non-team room goes back to WAIT_UI through
    /// switchReturnStateByRoomType. A team room restarts the clone-team flow at END_JOINTING and
    /// runs it at once, and the method returns true.
    /// </summary>
    private bool checkErrorWhenGotoBattle(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (inst.isRoomJointed || inst.isClone)
        {
            if(_tmpStationCount == inst.getStationCount())
            {
                return false;
            }
        }

        if (!_isTeamRoom)
        {
            switchReturnStateByRoomType();

            fsm.setState(STATE.WAIT_UI);
        }
        else
        {
            _cloneTeamState.setStartType(CloneTeamState.START_TYPE.END_JOINTING);
            fsm.setState(STATE.CLONE_TEAM);
            fsm.execute();
        }

        return true;
    }

    private void entryGetRoomInfo(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        inst.requestRoomInfo();
    }
    private FsmSystem.ACTION execGetRoomInfo(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (!inst.isEndRequestRoomInfo())
        {
            return FsmSystem.ACTION.END;
        }

        // Only a non-host applies the received room info; the host keeps its own.
        if (!inst.isHost)
        {
            setSettingFromNetworkRoomInfo();
        }

        fsm.setState(SUB_STATE.INIT);
        
        return FsmSystem.ACTION.END;
    }

    private void entryGetLocalRoomInfo(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        inst.requestRoomInfo();
    }

    private FsmSystem.ACTION execGetLocalRoomInfo(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (!inst.isEndRequestRoomInfo())
        {
            return FsmSystem.ACTION.END;
        }

        // Unlike execGetRoomInfo, this always applies the received info. A one-player or
        // multi-member room is then marked not opened, while _isOpenedSession is set.
        setSettingFromNetworkRoomInfo();
        _roomInfo.isOpened = true;

        if (_roomInfo.playerMax == 1 || _isMultiMembersInStation)
        {
            _roomInfo.isOpened = false;
            _isOpenedSession = true;
        }

        fsm.setState(SUB_STATE.INIT);

        return FsmSystem.ACTION.END;
    }

    private void entryGetJointRoomInfo(FsmSystem fsm)
    {
        // _roomInfo is rebuilt from local settings first, so fields the joint info does not
        // overwrite come from here.
        getRoomInfoFromSetting(ref _roomInfo);

        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        inst.requestJointRoomInfo();
    }

    private FsmSystem.ACTION execGetJointRoomInfo(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (!inst.isEndRequestJointRoomInfo())
        {
            return FsmSystem.ACTION.END;
        }

        // The room id is saved before getJointRoomInfo overwrites _roomInfo and then put back, so
        // the local room id survives.
        uint roomId = _roomInfo.roomId;
        inst.getJointRoomInfo(ref _roomInfo);
        _roomInfo.roomId = roomId;

        // Applied as a joint room: the local netBattleRoomSetting stays and no team doubling
        // happens.
        setSettingFromRoomInfo(_roomInfo,true);

        fsm.setState(SUB_STATE.INIT);

        return FsmSystem.ACTION.END;
    }

    private void entrySetRoomInfo(FsmSystem fsm)
    {
        // Publishes the room info rebuilt from the current settings.
        getRoomInfoFromSetting(ref _roomInfo);
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        inst.updateRoomInfo(_roomInfo);
    }

    private FsmSystem.ACTION execSetRoomInfo(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (!inst.isEndUpdateRoomInfo())
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState(SUB_STATE.INIT);

        return FsmSystem.ACTION.END;
    }

    private void entryOpenRoom(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        inst.startOpenSession();
    }

    private FsmSystem.ACTION execOpenRoom(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (!inst.isOpenSessionSucceed())
        {
            return FsmSystem.ACTION.END;
        }

        // On success, fixed host data is disabled and the session is marked open.
        inst.setFixHostDataDisable();

        _isOpenedSession = true;

        fsm.setState(STATE.INIT);

        return FsmSystem.ACTION.END;
    }

    private void entryCloseRoom(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        inst.startCloseSession();
    }

    private FsmSystem.ACTION execCloseRoom(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (!inst.isCloseSessionSucceed())
        {
            return FsmSystem.ACTION.END;
        }

        // Clears the opened flag only once the close has succeeded.
        _isOpenedSession = false;

        fsm.setState(STATE.INIT);

        return FsmSystem.ACTION.END;
    }

    private void entryCloseJointRoom(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        inst.startCloseJointSession();
    }

    private FsmSystem.ACTION execCloseJointRoom(FsmSystem fsm)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (!inst.isCloseJointSessionSucceed())
        {
            return FsmSystem.ACTION.END;
        }

        fsm.setState(STATE.INIT);

        return FsmSystem.ACTION.END;
    }

    private FsmSystem.ACTION execWaitSubStateForBattle(FsmSystem fsm)
    {
        // The error check comes first, so a change in station count wins over waiting for the
        // sub-state.
        if (checkErrorWhenGotoBattle(fsm))
        {
            return FsmSystem.ACTION.END;
        }

        if (isExecuteSubFsm())
        {
            return FsmSystem.ACTION.END;
        }

        fsm.next();

        return FsmSystem.ACTION.END;
    }

    private bool isExecuteSubFsm()
    {
        // The sub state machine counts as idle only while it is at SUB_STATE.INIT.
        return (!_fsmSub.isState(SUB_STATE.INIT));
    }

    private bool onSendSceneState(int playerIndex, ref byte sceneStateIndex)
    {
        // Sends 0 while disconnected, which receivers read as not joined, and otherwise the total
        // state index.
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
    /// Packs the local player behind one station sub index. It returns false, sending nothing, when
    /// any panel is missing or the sub index maps to -1 or outside _memberInfos.
    /// </summary>
    private bool onSendPlayerInfo(int subIndex, ref NetworkManager.PlayerInfo playerInfo)
    {
        NetworkManager inst = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        if (_ui == null || _ui.characterSelectPanel == null || _ui.emblemSelectPanel == null || _ui.teamSelectPanel == null)
        {
            return false;
        }
        
        int index = inst.getPlayerIndex(subIndex);
        if (index == -1 || !_memberInfos.isValidIndex(index))
        {
            return false;
        }

        int displayIndex = _memberInfos[index].getCharacterSelectDispIndex();

        CharacterDataManager.CharacterID characterId = CharacterDataManager.CharacterID.INVALID_ID;
        CharacterDataManager.TopKnotID   topknotId = CharacterDataManager.TopKnotID.INVALID_ID;
        int statusId = 0;

        getCharacterInfo(displayIndex,out characterId, out topknotId,out statusId);

        int teamIndex = _ui.teamSelectPanel.getTeamIndex(index);
        EmblemDataManager.EmblemID emblemId = _ui.emblemSelectPanel.getEmblemId(teamIndex);

        // Only sub index 0 sends the saved league score; other local members send 0xFFFFFFFF.
        uint gpLeagueScore = (subIndex == 0 ? SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.gpLeagueScore : 0xFFFFFFFF);

        playerInfo.characterId = characterId;
        playerInfo.topKnotId = topknotId;
        playerInfo.statusId = (uint)statusId;
        playerInfo.setTeamType(teamIndex);
        playerInfo.emblemId = emblemId.emblemId;
        playerInfo.ratingValue = gpLeagueScore;

        bool isFixed = false;
        bool isGotoNext = false;
        // The fix and go-next flags come from the UI for this player's team, display slot and the
        // room-setting flag.
        _ui.getFixState(index, teamIndex, displayIndex, _isSettingInRoom, out isFixed, out isGotoNext);

        playerInfo.isFixed = isFixed;
        playerInfo.isGotoNext = isGotoNext;

        return true;
    }

    /// <summary>
    /// Reads the selection shown at one display index. The results stay invalid and 0 unless the
    /// panel is open and idle, the slot is a station character and every list is present. statusId
    /// is taken even when no character is selected, and each id is copied only when its selection
    /// is not null.
    /// </summary>
    private void getCharacterInfo(int displayIndex, 
        out CharacterDataManager.CharacterID characterId,
        out CharacterDataManager.TopKnotID topknotId,
        out int statusId)
    {
        characterId = CharacterDataManager.CharacterID.INVALID_ID;
        topknotId = CharacterDataManager.TopKnotID.INVALID_ID;
        statusId = 0;

        if( !_ui.characterSelectPanel.isOpenIdle()
            || !_ui.characterSelectPanel.isStationCharacter(displayIndex))
        {
            return;
        }

        AbstractGPCharacterSelectInfo info = _ui.characterSelectPanel.getCharacterInfo(displayIndex);

        if (info == null || info.characterList == null || info.topKnotList == null || info.cassetteList == null)
        {
            return;
        }

        CharacterInfoDataTable.CharacterInfoData character = info.characterList.getSelectedCharaInfo();
        TopKnotInfoDataTable.TopKnotInfoData topKnot = info.topKnotList.getSelectedTopKnotInfo();
        statusId = info.characterParam.statusId;

        if (character != null)
        {
            characterId.contentType = character.contentType;
            characterId.characterId = character.charId;
        }

        if (topKnot != null)
        {
            topknotId.contentType = topKnot.contentType;
            topknotId.topKnotId = topKnot.topKnotId;
        }
    }
}
