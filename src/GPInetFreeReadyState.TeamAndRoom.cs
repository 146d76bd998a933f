/*
 * Runs the team, emblem and character selection steps of a networked room-waiting state and the
 * room operations around them. Each start method reads indices from NetworkManager, hides the
 * panels of the previous step on _ui and shows the next panel. Per-player data received into
 * _recieveDatas is turned into team and slot numbers in _memberInfos, and the recieveDatasTo*UI
 * methods then read both arrays to fill the panels, so the member infos must be set first. The
 * readiness checks compare each player's received stateIndex with the packed value from
 * getTotalStateIndex. Room open, get, set and close requests go through _fsmSub, and each one is
 * ignored while it is still executing.
 */
using UnityEngine;
using System;

/**
 * GP-チーム自由参加待機のステートクラス
 */
public partial class GPInetFreeReadyState : IFsmState, GPInternetReadyUI.IInteractionMsgReceiver
{
    /// チーム選択チーム開始
    private void startTeamSelect()
    {
        setIsSettingRoom(false);

        int myIndex = -1;
        int hostIndex = -1;
        int playerCount = 0;
        int playerMax = 0;

        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        myIndex = netMgr.getMyIndex();
        hostIndex = netMgr.getHostIndex();
        playerCount = netMgr.getPlayerCount();
        playerMax = _roomInfo.playerMax;

        // Slot 0 is this station's own player, and the other station members take the player
        // indices that follow it. For example, myIndex 2 with two members in the station gives {2,
        // 3, -1}.
        int[] stationIndices = new int[] { myIndex, -1, -1 };
        // This loop writes stationIndices[i] for every i below _memberNumInStation, so
        // _memberNumInStation above 3 would throw IndexOutOfRangeException on the three-slot
        // array.
        for (int i = 1; i < _memberNumInStation; i++)
        {
            stationIndices[i] = myIndex + i;
        }

        MoveSceneParam.GPTeamParam.TEAM_TYPE[] teams = new MoveSceneParam.GPTeamParam.TEAM_TYPE[]
        {
            MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID,
            MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID,
            MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID
        };
        // Only the first entry of the scene's network multiplay player params is read below. Its
        // team is used for every member of this station.
        MoveSceneParam.MultiplayParam.PlayerParam[] pp = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.networkMultiPlayParam.playerParams;
        for (int i = 0; i < teams.Length; i++)
        {
            // If pp has no entry 0, the slot is left INVALID. Otherwise slots inside the station
            // get pp[0].team cast to TEAM_TYPE, and slots beyond the station are set to INVALID.
            if (!pp.isValidIndex(0) || !teams.isValidIndex(i))
            {
                continue;
            }
            if (i < _memberNumInStation)
            {
                teams[i] = (MoveSceneParam.GPTeamParam.TEAM_TYPE)pp[0].team;
            }
            else
            {
                teams[i] = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
            }
        }

        // With no UI attached the method only reads values and changes nothing visible.
        if (_ui != null)
        {
            _ui.closeSearchingDialog();
            _ui.closeConnectDialog();
            _ui.hideAllNextArrow();
            _ui.hideStationConnectPanel();
            _ui.hideMapPanel();
            _ui.hideFreeTopPanel();
            _ui.hideTopPanel();
            closeCharacterSelectUtilityMenus();
            _ui.showForciblyAsSetSidewaysPanel();

            // The station players are disconnected before resetTeamPanel and reconnected after it
            // with their teams. This keeps links from an earlier pass from surviving the reset.
            _ui.setHostPlayerToTeamSelect(hostIndex);
            _ui.disconnectStationPlayerFromTeamSelect(stationIndices);

            _ui.resetTeamPanel();
            _ui.connectStationPlayerToTeamSelect(stationIndices, teams);
            _ui.showTeamPanel();
        }
    }

    /// エンブレム選択開始
    private void startEmblemSelect()
    {
        setIsSettingRoom(false);

        int myIndex = -1;
        int hostIndex = -1;
        int playerCount = 0;
        int playerMax = 0;

        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        myIndex = netMgr.getMyIndex();
        hostIndex = netMgr.getHostIndex();
        playerCount = netMgr.getPlayerCount();
        playerMax = _roomInfo.playerMax;

        if (_ui != null)
        {
            _ui.closeConnectDialog();
            _ui.hideAllNextArrow();
            _ui.hideMapPanel();
            _ui.hideTeamPanel();
            _ui.hideTopPanel();

            _ui.closeForciblyAsSetSidewaysDialog();
            _ui.showForciblyAsSetSidewaysPanel();

            _ui.resetEmblemPanel();

            // ホストプレイヤーの情報を表示
            GameSceneManager gameMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

            // 自分がホストならチームリーダーを表示
            // エンブレム設定も行う
            if (_memberInfos.isValidIndex(myIndex))
            {
                // setTeamMemberInfos numbers members within each team from 0, so memberIndex 0 is
                // the first member of its team. Only that player shows the leader mark with this
                // device's emblem id.
                if (_memberInfos[myIndex].memberIndex == 0)
                {
                    _ui.setMyStationHostIsTeamLeader(
                      _memberInfos[myIndex].teamIndex, gameMgr.param.gpNetworkMyEmblemId);
                }
            }

            // 情報配置
            if (_memberInfos.isValidIndex(hostIndex))
            {
                // The host's panel position comes from its team and member numbers. If hostIndex
                // is out of range, no host is placed.
                _ui.setHostPlayerToEmblemSelect(_memberInfos[hostIndex].teamIndex, _memberInfos[hostIndex].memberIndex);
            }

            _ui.showEmblemPanel();
        }
    }

    /// エンブレム選択開始
    private void startEmblemSelectInTeam()
    {
        int myIndex = -1;
        int hostIndex = -1;
        int playerCount = 0;
        int playerMax = 0;

        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        myIndex = netMgr.getMyIndex();
        hostIndex = netMgr.getHostIndex();
        playerCount = netMgr.getPlayerCount();
        playerMax = _roomInfo.playerMax;

        if (_ui != null)
        {
            _ui.hideTeamPanel();
            _ui.closeConnectDialog();
            _ui.hideMapPanel();
            _ui.resetEmblemPanel();
            _ui.closeForciblyAsSetSidewaysDialog();
            _ui.hideAllNextArrow();

            // This variant places the host before the leader check. It shows the team-making
            // emblem panel, and then the sideways panel.
            if (_memberInfos.isValidIndex(hostIndex))
            {
                _ui.setHostPlayerToEmblemSelect(_memberInfos[hostIndex].teamIndex, _memberInfos[hostIndex].memberIndex);
            }

            // ホストプレイヤーの情報を表示
            GameSceneManager gameMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

            // 自分がホストならチームリーダーを表示
            // エンブレム設定も行う
            if (_memberInfos.isValidIndex(myIndex))
            {
                if (_memberInfos[myIndex].memberIndex == 0)
                {
                    _ui.setMyStationHostIsTeamLeader(
                     _memberInfos[myIndex].teamIndex, gameMgr.param.gpNetworkMyEmblemId);
                }
            }

            _ui.showTeamMakingEmblemPanel();

            _ui.showForciblyAsSetSidewaysPanel();
        }
    }

    /// キャラクター選択開始
    private void startCharacterSelect()
    {
        int myIndex = -1;
        int hostIndex = -1;
        int playerCount = 0;
        int playerMax = 0;

        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        myIndex = netMgr.getMyIndex();
        hostIndex = netMgr.getHostIndex();
        playerCount = netMgr.getPlayerCount();
        playerMax = _roomInfo.playerMax;

        if (_ui != null)
        {
            _ui.hideCaption();
            _ui.hideEmblemPanel();
            _ui.closeConnectDialog();
            _ui.hideTopPanel();
            _ui.hideMapPanel();
            _ui.hideAllNextArrow();
            closeTeamEmblemSelectUtilityMenus();

            // While room settings are being edited, the slot wiring is skipped and the character
            // panel is only shown again.
            if (!_isSettingInRoom)
            {
                // If this station's own index has no member info, the state switches to disconnect
                // and the panel is never shown.
                if (!_memberInfos.isValidIndex(myIndex))
                {
                    // 存在しないプレイヤー
                    startDisconnect(DISCONNECT_REASON.FOR_BACK_TO_TOP);
                    return;
                }

                int[] charaSelDispIndices = new int[] { -1, -1, -1 };
                for (int i = 0; i < _memberNumInStation; i++)
                {
                    // Station members are assumed to hold consecutive player indices from myIndex.
                    // Slots whose index has no member info stay -1.
                    int playerMyIndex = myIndex + i;
                    if (_memberInfos.isValidIndex(playerMyIndex))
                    {
                        charaSelDispIndices[i] = _memberInfos[playerMyIndex].getCharacterSelectDispIndex();
                    }
                }
                MoveSceneParam sceneParam = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param;
                // The display indices come from each member's team and member numbers. They must
                // be current before this call, or players land in the wrong panels.
                _ui.connectStationPlayerToCharacterSelect(charaSelDispIndices, sceneParam.networkCharacterParams);

                // ホストプレイヤーの情報配置
                if (_memberInfos.isValidIndex(hostIndex))
                {
                    int hostCharaSelDispIndex = _memberInfos[hostIndex].getCharacterSelectDispIndex();
                    _ui.setHostPlayerToCharacterSelect(hostCharaSelDispIndex);
                }

                // エンブレムアイコンの配置
                _ui.setAllEmblemIconsToCharacterSelect();
            }
            // This is also reached when _isSettingInRoom is true, which reopens the panel without
            // changing its contents.
            _ui.showCharacterPanel();
        }
    }

    /// キャラクター選択開始（チーム戦用）
    private void startCharacterSelectInTeam()
    {
        int myIndex = -1;
        int hostIndex = -1;
        int playerCount = 0;
        int playerMax = 0;

        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        myIndex = netMgr.getMyIndex();
        hostIndex = netMgr.getHostIndex();
        playerCount = netMgr.getPlayerCount();
        playerMax = _roomInfo.playerMax;

        if (_ui != null)
        {
            _ui.hideEmblemPanel();
            _ui.closeConnectDialog();
            _ui.hideAllNextArrow();
            closeTeamEmblemSelectUtilityMenus();

            if (!_isSettingInRoom)
            {
                // キャラ選択では対戦相手しか参照しないため、切断
                _ui.disconnectStationPlayerFromCharacterSelect();

                // 同一局としてキャラ合わせする。
                setInitCharacterInTeam();

                // These checks run after setInitCharacterInTeam, so the same-station slots are
                // already wired when a missing player or team forces a disconnect.
                if (!_memberInfos.isValidIndex(myIndex))
                {
                    // 存在しないプレイヤー
                    startDisconnect(DISCONNECT_REASON.FOR_BACK_TO_TOP);
                    return;
                }

                int teamIndex = _memberInfos[myIndex].teamIndex;
                // A teamIndex of -1 would index gpTeamParams out of range below, so it is rejected
                // here and sent back to the top.
                if (teamIndex == -1)
                {
                    // 存在しないチーム
                    startDisconnect(DISCONNECT_REASON.FOR_BACK_TO_TOP);
                    return;
                }

                // 作成したエンブレムがあれば、自分のチームのIDに設定する
                GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

                // An emblem created on this device replaces the team's stored emblem. If none was
                // created, the stored team emblem is left as it was.
                if (gsm.param.gpNetworkMyEmblemId != EmblemDataManager.EmblemID.INVALID_ID)
                {
                    gsm.param.gpTeamParams[teamIndex].emblemId = gsm.param.gpNetworkMyEmblemId;
                }
                // The team's emblem is shown as entered and fixed, using the emblem id that is now
                // stored for the team.
                _ui.setOtherDisplayEmblemInfo(teamIndex, true, gsm.param.gpTeamParams[teamIndex].emblemId, true);
              

                // エンブレムアイコンの配置
                _ui.setAllEmblemIconsToCharacterSelect();
                // Panel positions are set after the emblem icons are placed, and then the enemies'
                // submit state is set and the go-next flag is cleared for this selection round.
                _ui.characterSelectPanel.setPanelPositions();

                _ui.setEnemiesSubmitState();
                _ui.setGoNext(false);
            }
            _ui.showCharacterPanel();
        }
    }

    /// キャラクター選択パネルのリセット
    private void resetCharacterSelectPanel()
    {
        // This mirrors the skip in the start methods, so a reset during room editing leaves the
        // panel as it is.
        if (_isSettingInRoom)
        {
            // ルーム情報設定中はリセットしない
            return;
        }

        if (_ui != null)
        {
            _ui.resetCharacterPanel();
        }
    }

    /// チームにいるメンバーの同一局として、キャラのとりあえずの表示位置だけをセットする
    private void setInitCharacterInTeam()
    {
        int hostIndex = -1;
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        hostIndex = netMgr.getHostIndex();

        // キャラクターの配置
        int[] memberCharaSelDispIndices = new int[] { -1, -1, -1 };
        for (int i = 0; i < _memberNumInStation; i++)
        {
            // Unlike startCharacterSelect, the station slots come from
            // NetworkManager.getPlayerIndex(i) and not from myIndex + i.
            int playerIndex = netMgr.getPlayerIndex(i);
            if (_memberInfos.isValidIndex(playerIndex))
            {
                memberCharaSelDispIndices[i] = _memberInfos[playerIndex].getCharacterSelectDispIndex();
            }
        }
        MoveSceneParam sceneParam = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param;
        _ui.connectStationPlayerToCharacterSelect(memberCharaSelDispIndices, sceneParam.networkCharacterParams);

        // ホストプレイヤーの情報配置
        if (_memberInfos.isValidIndex(hostIndex))
        {
            int hostCharaSelDispIndex = _memberInfos[hostIndex].getCharacterSelectDispIndex();
            _ui.setHostPlayerToCharacterSelect(hostCharaSelDispIndex);
        }
    }

    /// キャラクター選択表示用インデックスを求める
    private int getDispIndex()
    {
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        int myIndex = netMgr.getMyIndex();

        // Returns -1 when this station's own index has no member info. Otherwise it returns that
        // member's character-select display index.
        if (!_memberInfos.isValidIndex(myIndex))
        {
            return -1;
        }
        return _memberInfos[myIndex].getCharacterSelectDispIndex();
    }

    /// キャラクター選択情報の更新（キャラ入れ替え）
    private GPNetworkCharacterSelectPanel.SwitchParameter[] refreshMemberInfos(int characterSelectDispIndex)
    {
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        int myIndex = netMgr.getMyIndex();
        if (!_memberInfos.isValidIndex(myIndex))
        {
            return null;
        }
        // Returns null in three cases: this station's own player is unknown, it is already at the
        // requested display index, or no member holds that index.
        if (_memberInfos[myIndex].getCharacterSelectDispIndex() == characterSelectDispIndex)
        {
            return null;
        }

        for (int i = 0; i < _memberInfos.Length; i++)
        {
            if (_memberInfos[i].getCharacterSelectDispIndex() == characterSelectDispIndex)
            {
                // The two members swap memberIndex values. Their teamIndex stays as it was, so the
                // swap changes positions within the display and not team membership.
                int temp = _memberInfos[i].memberIndex;
                _memberInfos[i].memberIndex = _memberInfos[myIndex].memberIndex;
                _memberInfos[myIndex].memberIndex = temp;

                // 入れ替えるための情報
                _parameters[0].targetPanelIdx = _memberInfos[myIndex].getCharacterSelectDispIndex();
                // These values are read after the swap, so they are whatever
                // getCharacterSelectDispIndex returns for the exchanged member numbers. Slot 2 is
                // cleared to -1 because only two panels move.
                _parameters[0].targetPositionIdx = myIndex;
                _parameters[1].targetPanelIdx = _memberInfos[i].getCharacterSelectDispIndex();
                _parameters[1].targetPositionIdx = i;
                _parameters[2].targetPanelIdx = -1;
                _parameters[2].targetPositionIdx = -1;

                // 入れ替わったメンバーのキャラクターステータスを更新
                RecieveData tmp = _recieveDatas[myIndex];
                // The received data is swapped along with the positions, so each panel keeps the
                // status of the player who now sits there.
                _recieveDatas[myIndex] = _recieveDatas[i];
                _recieveDatas[i] = tmp;

                // The shared _parameters array is returned itself, so a later call overwrites what
                // an earlier caller received.
                return _parameters;
            }
        }
        return null;
    }

    /// 強制終了開始
    private void startDisconnect(DISCONNECT_REASON reason)
    {
        System.Console.WriteLine("startDisconnect: {0}", reason);
        // The reason is stored before the state change, so the disconnect state can read it
        // through getDisconnectReason.
        _disconnectReason = reason;
        _fsm.setState(STATE.DISCONNECT);   ///  安全の為、こっちでは閉じない
    }

    /// ルーム開設
    private void startOpenRoom()
    {
        // すでに開設済み、もしくは実行中の場合は無視
        if (_isOpenedSession || isExecuteSubFsm())
        {
            return;
        }

        // The guard above keeps a second open request from starting while one is running or after
        // the session is open.
        _fsmSub.setState(SUB_STATE.OPEN_ROOM);
        _fsmSub.execute();
    }

    /// ルーム情報取得
    private void startGetRoomInfo()
    {
        // すでに実行中の場合は無視
        if (isExecuteSubFsm())
        {
            return;
        }
        /// 一定時間はAPI無効にするタイマー初期化
        _waitApiTimer = GET_SET_ROOM_INFO_API_LIMIT;

        // The timer is reset before the request starts, so startGetRoomInfoLimited ignores further
        // calls until it has counted back down to zero or below.
        _fsmSub.setState(SUB_STATE.GET_ROOM_INFO);
        _fsmSub.execute();
    }


    /// 制限を掛けるタイマーの判定をしてからルーム情報取得を開始
    /// Host画面再表示時にNetworkManagerのStatusの更新できていない場合に呼ぶ
    private void startGetRoomInfoLimited()
    {
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        // Only a guest clone passes this check. Host and non-clone callers return without a
        // request.
        if (!netMgr.isClone || netMgr.isHost)
        {
            // ゲスト以外が呼ぶことがあれば無視
            return;
        }

        // すでに実行中の場合は無視
        if (isExecuteSubFsm())
        {
            return;
        }

        /// APIタイマーが０でなければ無視
        if (!(_waitApiTimer <= 0.0f))
        {
            return;
        }

        // All three checks must pass here: guest clone, idle sub state machine, and _waitApiTimer
        // at or below 0. startGetRoomInfo then sets the timer again.
        startGetRoomInfo();
    }

    /// ローカルルーム情報取得
    private void startGetLocalRoomInfo()
    {
        // すでに実行中の場合は無視
        if (isExecuteSubFsm())
        {
            return;
        }

        /// 一定時間はAPI無効にするタイマー初期化
        _waitApiTimer = GET_SET_ROOM_INFO_API_LIMIT;

        // This shares the same API wait timer as the other room info requests, so any one of them
        // delays a limited get.
        _fsmSub.setState(SUB_STATE.GET_LOCAL_ROOM_INFO);
        _fsmSub.execute();
    }

    /// 共有セッションルーム情報取得
    private void startGetJointRoomInfo()
    {
        // すでに実行中の場合は無視
        if (isExecuteSubFsm())
        {
            return;
        }

        /// 一定時間はAPI無効にするタイマー初期化
        _waitApiTimer = GET_SET_ROOM_INFO_API_LIMIT;

        // The same idle check applies, so a joint-session read cannot overlap an open, close, get
        // or set already running on _fsmSub.
        _fsmSub.setState(SUB_STATE.GET_JOINT_ROOM_INFO);
        _fsmSub.execute();
    }


    /// ルーム情報設定
    private void startSetRoomInfo()
    {
        // すでに実行中の場合は無視
        if (isExecuteSubFsm())
        {
            return;
        }

        /// 一定時間はAPI無効にするタイマー初期化
        _waitApiTimer = GET_SET_ROOM_INFO_API_LIMIT;

        // The same API wait timer is set for a write request as for a read.
        _fsmSub.setState(SUB_STATE.SET_ROOM_INFO);
        _fsmSub.execute();
    }

    /// ルーム閉鎖
    private void startCloseRoom()
    {
        // 未開設や実行中の場合は無視
        if (!_isOpenedSession || isExecuteSubFsm())
        {
            return;
        }

        // The close request is sent only after a session was opened. The open flag itself is not
        // changed in this method.
        _fsmSub.setState(SUB_STATE.CLOSE_ROOM);
        _fsmSub.execute();
    }

    /// 共有セッションルームを閉鎖
    private void startCloseJointRoom()
    {
        // すでに実行中の場合は無視 
        if (isExecuteSubFsm())
        {
            return;
        }
        // Unlike startCloseRoom, this close does not check whether a session is open.
        _fsmSub.setState(SUB_STATE.CLOSE_JOINT_ROOM);
        _fsmSub.execute();
    }

    /// バトル移行開始
    private void startGotoBattle()
    {
        // ルーム情報取得が動いている可能性もあるので、待つ
        _fsm.setState(STATE.WAIT_SUB_STATE_FOR_CLOSE_ROOM);
    }

    /// バトル移行開始（直行）
    private void startGotoBattleDirect()
    {
        // ルームの値をバトル用情報に渡す
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // 実際に参加している人数分を渡す
        // 参加しているインデックス
        FixedArraySByte8 members = netMgr.getPlayerIndices();
        // The copy stops at whichever array is shorter. Entries of _tmpPlayers beyond the number
        // of members keep their earlier values.
        for (int i = 0; i < members.Length; i++)
        {
            if (!_tmpPlayers.isValidIndex(i))
            {
                continue;
            }
            _tmpPlayers[i] = members[i];
        }

        // Host data is fixed with the current controller-enable setting and room id before all
        // room members are fixed.
        netMgr.fixHostData(_ctrlEnable, _roomInfo.roomId);
        netMgr.fixAllRoomMembers();
        // The battle state is entered only after the player indices and host data are fixed,
        // without waiting for _fsmSub.
        _fsm.setState(STATE.GOTO_BATTLE);
    }

    //>>> Public 関数

    /// トップへ戻る
    public void backToTop()
    {
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        // NetworkManager's search status is changed before the state switch, so the next state
        // starts from it.
        netMgr.searchedToStarted();

        _fsm.setState(STATE.TO_TOP);
    }

    /// チーム組み替え画面へ戻る
    public void backToWaitUI()
    {
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        // This uses the same NetworkManager call as backToTop and differs only in the target
        // state.
        netMgr.searchedToStarted();

        _fsm.setState(STATE.RETURN_TO_WAIT_UI);
    }
    /// ランダムシードの設定
    private void setSendRandomSeed(int seed)
    {
        _sendRandSeed = seed;
    }

    /// 受信データのクリア
    private void resetRecieveData()
    {
        // Every slot gets a freshly created PlayerInfo and a stateIndex of 0. An old stateIndex
        // left in place could satisfy the readiness checks without any new data.
        for (int i = 0; i < _recieveDatas.Length; i++)
        {
            _recieveDatas[i].playerInfo = NetworkManager.PlayerInfo.create();
            _recieveDatas[i].stateIndex = 0;
        }
        // The received random seed is cleared as well. The seed to send is kept, because it is set
        // only through setSendRandomSeed.
        _recieveRandSeed = 0;
    }



    /// チーム戦メンバーのステータス取得
    ///
    private void getTeamMenbersStatus(out bool isAllFix, out bool isGotoNext, out bool canGotoNext)
    {
        isAllFix = false;
        isGotoNext = false;
        canGotoNext = false;

        // isAllFix and isGotoNext come from the shared state check. Only canGotoNext is worked out
        // in this method.
        isFixGotoNext(out isAllFix, out isGotoNext);

        // Only the first playerMax slots are counted, and each one whose received team is BLUE
        // adds one.
        int isValidMamberCnt = 0;
        int playerMax = _roomInfo.playerMax;
        for (int i = 0; i < playerMax; i++)
        {
            if (!_recieveDatas.isValidIndex(i))
            {
                continue;
            }
            RecieveData data = _recieveDatas[i];
            if (data.playerInfo.gpTeamType == MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE)
            {
                // 1チーム目に登録されている
                isValidMamberCnt ++;
            }
        }

        // Both teams must have equal size. With playerMax 4, two BLUE players allow going on. With
        // playerMax 5, the integer half is 2, so two BLUE players are enough.
        if (isValidMamberCnt == playerMax / 2)
        {
            // 1チーム目が全体の半数になっていること
            canGotoNext = true;
        }
    }

    /// プレイヤー自由参加のステータス取得
    ///
    private void getPlayersStatus(out bool isAllFix, out bool isGotoNext, out bool canGotoNext)
    {
        canGotoNext = false;

        // canGotoNext starts false and is set true only if no pair in the same team clashes.
        isFixGotoNext(out isAllFix, out isGotoNext);

        int playerMax = _roomInfo.playerMax;

        // 同じチーム番号なら、以下の2つともが違うこと
        // ・同じキャラクター設定
        // ・同じエモーションテキスト（発言者が同じなら、別IDとして扱う。ゲスト入室以前に発言していても、リセットしない）
        for (int i = 0; i < playerMax - 1; i++)
        {
            // Every pair i < j among the first playerMax slots is compared once. Pairs from
            // different teams are skipped.
            if (!_recieveDatas.isValidIndex(i))
            {
                continue;
            }
            RecieveData base1 = _recieveDatas[i];

            for (int j = i + 1; j < playerMax; j++)
            {
                if (!_recieveDatas.isValidIndex(j))
                {
                    continue;
                }

                RecieveData base2 = _recieveDatas[j];

                if (base1.playerInfo.gpTeamType != base2.playerInfo.gpTeamType)
                {
                    // 違うチームの発言同士なら何もしない
                    continue;
                }

                // 同じチームなら
                if (base1.playerInfo.characterId == base2.playerInfo.characterId ||
                    (base1.playerInfo.statusId != 1u &&
                    base1.playerInfo.statusId == base2.playerInfo.statusId)
                )
                {
                    // 同じキャラを指定しているか、既読の発言者が同じなら、ならない
                    canGotoNext = false;
                    // The early return leaves isAllFix and isGotoNext as isFixGotoNext set them. A
                    // statusId of 1 never counts as a clash.
                    return;
                }
            }
        }

        // This is also reached when playerMax is 0 or 1, because no pair is compared.
        canGotoNext = true;
    }

    /// ステータス取得
    /// 
    private void getMemberStatus(out bool isAllFix, out bool isGotoNext, out bool canGotoNext)
    {
        isAllFix = false;
        isGotoNext = false;
        canGotoNext = false;

        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        GameSceneManager gameMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        // Nothing is checked until the connected player count equals half of maxPlayer. Until then
        // all three outputs stay false.
        if (gameMgr.param.multiplayParam.maxPlayer / 2 != netMgr.getPlayerCount())
        {
            // プレイヤー数がチーム人数を満たしていないのなら、あとにすすめない
            return;
        }

        // プレイヤーの全員のステートを確認
        byte targetIndex = getTotalStateIndex();

        FixedArraySByte8 players = netMgr.getPlayerIndices();
        int myPlayerIndex = netMgr.getMyIndex();
        // The station's own range runs from myIndex to the index of its last member. The range
        // check below treats only players outside it as able to move the room on early.
        int lastPlayerIndex = netMgr.getPlayerIndex(_memberNumInStation-1);
        int participants = 0;

        // This loop follows isFixGotoNext except for the test that sets isAllFix at the end.
        for (int i = 0; i < players.Length; i++)
        {
            sbyte jdx = players[i];
            
            if (!_recieveDatas.isValidIndex(jdx))
            {
                // データがないものは除く
                continue;
            }
            participants++;

            RecieveData data = _recieveDatas[jdx];
            NetworkManager.PlayerInfo playerInfo = data.playerInfo;

            // A player from another station that is already past this device's packed state means
            // that step was passed. Both flags are then reported true.
            if (jdx < myPlayerIndex || jdx > lastPlayerIndex)
            {
                if (data.stateIndex > targetIndex)
                {
                    // 「自分と同じチームから少なくとも、突破された場合」、中断
                    isAllFix = true;
                    isGotoNext = true;
                    return;
                }
            }

            // One player behind the current step, or not yet fixed, resets the count and stops the
            // loop, so isAllFix becomes false.
            if (data.stateIndex < targetIndex || !playerInfo.isFixed)
            {    
                // 順番としておかしい、もしくは遷移前状態でもない
                participants = 0;
                break;
            }

            if (playerInfo.isGotoNext)
            {
                isGotoNext = true;
            }
        }

        // 参加している人が終端まで確認されているのなら
        isAllFix = (participants >= 1);

        // 同じチームならキャラクターも完全拘束
        int teamMax = _roomInfo.playerMax / 2;

        // 同じチーム番号なら、以下の2つともが違うこと
        // ・同じキャラクター設定
        // ・同じエモーションテキスト（発言者が同じなら、別IDとして扱う。ゲスト入室以前に発言していても、リセットしない）
        for (int i = 0; i < teamMax - 1; i++)
        {
            // Only the first teamMax slots are compared for duplicate characters. With playerMax
            // 6, slots 0 to 2 are checked.
            if (!_recieveDatas.isValidIndex(i))
            {
                continue;
            }
            RecieveData base1 = _recieveDatas[i];

            for (int j = i + 1; j < teamMax; j++)
            {
                if (!_recieveDatas.isValidIndex(j))
                {
                    continue;
                }

                RecieveData base2 = _recieveDatas[j];

                if (base1.playerInfo.gpTeamType != base2.playerInfo.gpTeamType)
                {
                    // 違うチームの発言同士なら何もしない
                    continue;
                }

                // 同じチームなら
                if (base1.playerInfo.characterId == base2.playerInfo.characterId ||
                    (base1.playerInfo.statusId != 1u &&
                    base1.playerInfo.statusId == base2.playerInfo.statusId)
                )
                {
                    // 同じキャラを指定しているか、既読の発言者が同じなら、ならない
                    canGotoNext = false;
                    return;
                }
            }
        }
        // canGotoNext is true here even when isAllFix is false, because the two are decided
        // separately.
        canGotoNext = true;
    }

    /// 進む前準備ならんだらの完了チェック
    private void isFixGotoNext(out bool isAllFix, out bool isGotoNext)
    {
        // Every player's received stateIndex is compared with this device's own packed FSM and
        // inner state.
        byte targetIndex = getTotalStateIndex();

        isAllFix = false;
        isGotoNext = false;

        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();

        // プレイヤーの全員のステートを確認
        FixedArraySByte8 players = netMgr.getPlayerIndices();
        int myPlayerIndex = netMgr.getMyIndex();
        // This is the player index of this station's last member. Indices from myIndex up to it
        // count as this station's own.
        int lastPlayerIndex = netMgr.getPlayerIndex(_memberNumInStation-1);
        int participants = 0; // 他プレイヤーから参加している人の人数
        for (int i = 0; i < players.Length; i++)
        {
            sbyte jdx = players[i];

            // Entries of the player index list that isValidIndex rejects, such as unused slots,
            // are skipped and not counted.
            if (!_recieveDatas.isValidIndex(jdx))
            {
                continue;
            }

            participants++;

            RecieveData data = _recieveDatas[jdx];
            NetworkManager.PlayerInfo playerInfo = data.playerInfo;

            // Only players outside this station can end the check early. A station's own players
            // never report a step as passed.
            if (jdx < myPlayerIndex || jdx > lastPlayerIndex)
            {
                if (data.stateIndex > targetIndex)
                {
                    // 「自分と同じチームから少なくとも、突破された場合」、中断
                    isAllFix = true;
                    isGotoNext = true;
                    return;
                }
            }

            // Any player behind or not fixed clears the count, so one lagging player keeps
            // isAllFix false for everyone.
            if (data.stateIndex < targetIndex || !playerInfo.isFixed)
            {
                // 順番としておかしい、もしくは遷移前状態でもない
                participants = 0;
                break;
            }

            if (playerInfo.isGotoNext)
            {
                isGotoNext = true;
            }
        }

        // At least two fixed participants are needed. A single player counted here leaves isAllFix
        // false, unlike the >= 1 test in getMemberStatus.
        isAllFix = (participants > 1);
    }

    /// チーム情報設定
    ///
    private void setTeamMemberInfos()
    {
        // Members are numbered in received order within each team. Teams [0, 1, 0, 1] give
        // memberIndex [0, 0, 1, 1].
        int playerMax = _roomInfo.playerMax;
        int[] teamMemberNum = {0 , 0};
        // 人数分のメンバー情報を更新
        // データはプレイヤー番号順
        for (int j = 0; j < _recieveDatas.Length; j++)
        {
            // 取得しているデータのみ更新する。
            int teamIndex = _recieveDatas[j].playerInfo.getTeamType();
            // Only team values 0 and 1 are accepted, and only for slots below playerMax. Any other
            // slot is reset with init().
            if (teamMemberNum.isValidIndex(teamIndex) && j < playerMax)
            {
                _memberInfos[j].teamIndex = teamIndex;
                // The count is taken before it is incremented, so each team's first member gets 0.
                _memberInfos[j].memberIndex = teamMemberNum[teamIndex];
                teamMemberNum[teamIndex]++;
            }
            else
            {
                _memberInfos[j].init();
            }
        }
    }

    /// チーム情報設定
    ///
    private void setMemberInfoFromCharaSeleStart()
    {
        for (int i = 0; i < _memberInfos.Length; i++)
        {
            if (i < _roomInfo.playerMax)
            {
                // Teams alternate by index, and memberIndex is the index halved. For example,
                // index 3 gives team 1, member 1.
                int teamIndex = i % 2;
                _memberInfos[i].teamIndex = teamIndex;
                _memberInfos[i].memberIndex = i / 2;

                if (_ui != null)
                {
                    // The team number is cast straight to TEAM_TYPE, and the slot is shown as
                    // entered but not fixed.
                    _ui.setOtherPlayerDisplayTeamInfo(i, true, (MoveSceneParam.GPTeamParam.TEAM_TYPE)teamIndex, false);
                }
            }
            else
            {
                _memberInfos[i].init();
            }
        }
    }
    /// チーム情報設定(Jointセッション用)
    ///　全員隣り合わせ
    private void setMemberInfoInJointSession()
    {
        for (int i = 0; i < _memberInfos.Length; i++)
        {
            if (i < _roomInfo.playerMax)
            {
                // Every player in a joint session goes in team 0 and keeps its own index as member
                // number, so everyone sits side by side.
                _memberInfos[i].teamIndex = 0;
                _memberInfos[i].memberIndex = i;
          
            }
            else
            {
                // Slots past playerMax are reset, so later display code does not read stale team
                // numbers from them.
                _memberInfos[i].init();
            }
        }
    }

    /// 全状態のインデックス
    ///
    private byte getTotalStateIndex()
    {
        int fsmStateIndex = _fsm.curStateIndex;
        // States up to _lastIgnoreState are clamped to 0 before packing. FSM state 7 with
        // _lastIgnoreState 3 gives 4.
        byte totalIndex = (byte)Mathf.Max((fsmStateIndex - _lastIgnoreState), 0);
        byte innerIndex = getInnerStateIndex(fsmStateIndex);

        // FSMの4ビット分、インナーの4ビット分
        totalIndex <<= 4;
        // The FSM part takes the high four bits and the inner state the low four: 4 and inner 2
        // give 0x42, or 66. The packing holds only while both parts stay below 16.
        totalIndex |= innerIndex;

        return totalIndex;
    }

    /// 内部の状態取得
    private byte getInnerStateIndex(int stateIdx)
    {
        // States with no inner state machine, or with a null entry, count as inner state 0.
        if (!_innerStates.isValidIndex(stateIdx))
        {
            return 0;
        }

        AbstractState state = _innerStates[stateIdx];
        if (state == null)
        {
            return 0;
        }
        return (byte)state.curStateIndex;
    }

    /// 強制終了理由
    private DISCONNECT_REASON getDisconnectReason()
    {
        return _disconnectReason;
    }

    /// NetワークManagerから設定する
    private void setSettingFromNetworkRoomInfo()
    {
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        NetworkManager.RoomGameInfo roomGameInfo = new NetworkManager.RoomGameInfo();
        // The room info is read from NetworkManager into a fresh struct, so fields it does not
        // fill keep their defaults.
        netMgr.getRoomInfo(ref roomGameInfo);

        // アクセス失敗でもルーム情報設定をしてしまう（違う可能性を取り除く）
        roomGameInfo.isOpened = true;

        // すぐに入っているルーム情報設定をしない
        setSettingFromRoomInfo(roomGameInfo, false);
    }

    /// データをチーム選択UIに反映する
    private void recieveDatasToTeamUI()
    {
        if (_ui == null)
        {
            return;
        }
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        int myIndex = netMgr.getMyIndex();

        // Players in this station get only their names, because their team data is local and not
        // received.
        for (int idx = 0; idx < _recieveDatas.Length; idx++)
        {
            // 同一局にいるプレイヤーは名前のみ設定
            if(idx >= myIndex && idx < myIndex + _memberNumInStation)
            {
                setPlayerNameFromNicknameToTeam(idx);

                continue;
            }

            // 同一局にいないプレイヤーの情報
            CharacterDataManager.CharacterID cid = CharacterDataManager.CharacterID.INVALID_ID;
            CharacterDataManager.TopKnotID topknotId = CharacterDataManager.TopKnotID.INVALID_ID;
            uint score = 0;
            MoveSceneParam.GPTeamParam.TEAM_TYPE gpTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
            EmblemDataManager.EmblemID emblemId = EmblemDataManager.EmblemID.INVALID_ID; 
            uint statusId = 0;
            bool onEntered = false;
            bool onFixed = false;
            recieveData(idx, out cid, out topknotId, out score, out gpTeamType, out emblemId, out statusId, out onEntered, out onFixed);

            // The team slot is shown with the received entered and fixed flags, even when the
            // player has not entered.
            _ui.setOtherPlayerDisplayTeamInfo(idx, onEntered, gpTeamType, onFixed);
            if (onEntered)
            {
                setPlayerNameFromNicknameToTeam(idx);
            }
            else
            {
                // An absent player's name is cleared with an empty string, passed with the EN_US
                // language value.
                _ui.setPlayerNameToTeamSelect(idx, string.Empty, LocaleManager.LANGUAGE.EN_US);
            }
        }
    }


    /// データをエンブレム選択UIに反映する
    private void recieveDatasToEmblemUI()
    {
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        int myIndex = netMgr.getMyIndex();

        if (_ui != null)
        {
            for (int i = 0; i < _recieveDatas.Length; i++)
            {
                // 同一局にいるプレイヤー
                if (i >= myIndex && i < myIndex + _memberNumInStation)
                {
                    // プレイヤー分のプレイヤー名、エンブレムを配置
                    setPlayerNameFromNicknameToEmblem(i, _memberInfos[i].teamIndex, _memberInfos[i].memberIndex);
                    continue;
                }

                // 同一局にいないプレイヤー
                CharacterDataManager.CharacterID cid = CharacterDataManager.CharacterID.INVALID_ID;
                CharacterDataManager.TopKnotID topknotId = CharacterDataManager.TopKnotID.INVALID_ID;
                uint score = 0;
                MoveSceneParam.GPTeamParam.TEAM_TYPE gpTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
                EmblemDataManager.EmblemID emblemId = EmblemDataManager.EmblemID.INVALID_ID; 
                uint statusId = 0;
                bool onEntered = false;
                bool onFixed = false;
                recieveData(i, out cid, out topknotId, out score, out gpTeamType, out emblemId,
                    out statusId, out onEntered, out onFixed);

                if (_memberInfos[i].memberIndex == 0)
                {
                    // Only the first member of each team sets that team's emblem. The received
                    // team type is used, cast to int, as the team slot.
                    _ui.setOtherDisplayEmblemInfo((int)gpTeamType, onEntered, emblemId, onFixed);
                }

                if (onEntered)
                {
                    setPlayerNameFromNicknameToEmblem(i, _memberInfos[i].teamIndex, _memberInfos[i].memberIndex);
                }
                else
                {
                    // いないときはスポット表示
                    _ui.setPlayerNameToEmblemSelect(string.Empty, LocaleManager.LANGUAGE.EN_US,  _memberInfos[i].teamIndex, _memberInfos[i].memberIndex);
                }
            }
        }
    }

    /// データをエンブレム選択UIに反映する（チーム戦）
    private void recieveDataToEmblemUIInTeam()
    {
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        int myIndex = netMgr.getMyIndex();

        if (_ui != null)
        {
            for (int i = 0; i < _recieveDatas.Length; i++)
            {
                // 同一局にいるプレイヤー
                if (i >= myIndex && i < myIndex + _memberNumInStation)
                {
                    // プレイヤー分のプレイヤー名、エンブレムを配置
                    setPlayerNameFromNicknameToEmblem(i, _memberInfos[i].teamIndex, _memberInfos[i].memberIndex);
                    continue;
                }

                // 同一局にいないプレイヤー
                CharacterDataManager.CharacterID cid = CharacterDataManager.CharacterID.INVALID_ID;
                CharacterDataManager.TopKnotID topknotId = CharacterDataManager.TopKnotID.INVALID_ID;
                uint score = 0;
                MoveSceneParam.GPTeamParam.TEAM_TYPE gpTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
                EmblemDataManager.EmblemID emblemId = EmblemDataManager.EmblemID.INVALID_ID; 
                uint statusId = 0;
                bool onEntered = false;
                bool onFixed = false;
                recieveData(i, out cid, out topknotId, out score, out gpTeamType, out emblemId, 
                    out statusId, out onEntered, out onFixed);

                // This variant leaves the emblem slots unchanged and only places names or empty
                // spots.
                if (onEntered)
                {
                    setPlayerNameFromNicknameToEmblem(i, _memberInfos[i].teamIndex, _memberInfos[i].memberIndex);
                }
                else
                {
                    // いないときはスポット表示
                    _ui.setPlayerNameToEmblemSelect(string.Empty, LocaleManager.LANGUAGE.EN_US,  _memberInfos[i].teamIndex, _memberInfos[i].memberIndex);
                }
            }
        }
    }

    /// サブ的なプレイヤー情報設定をする
    private void attendSubPlayers()
    {
       
    }

    /// データをキャラ選択UIに反映する
    private void recieveDatasToCharacterUI()
    {
        NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        int myIndex = netMgr.getMyIndex();
        if (_ui != null)
        {
            for (int i = 0; i < _recieveDatas.Length; i++)
            {
                // Indices with no member info are skipped, because the display slot is worked out
                // from the member info.
                if (!_memberInfos.isValidIndex(i))
                {
                    continue;
                }

                // プレイヤーの位置
                int charaSelDispIndex = _memberInfos[i].getCharacterSelectDispIndex();

                uint score = 0;

                // 同一局にいるプレイヤー
                if (i >= myIndex && i < myIndex + _memberNumInStation)
                {
                    // Within this station, only this device's own player shows the saved league
                    // score. Other station members get uint.MaxValue.
                    score = (i == myIndex)? SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.gpLeagueScore
                                                        : uint.MaxValue;
                    setPlayerNameFromNicknameToCharacter(i, charaSelDispIndex, score);

                    continue;
                }

                // 同一局にいないプレイヤー
                CharacterDataManager.CharacterID cid = CharacterDataManager.CharacterID.INVALID_ID;
                CharacterDataManager.TopKnotID topknotId = CharacterDataManager.TopKnotID.INVALID_ID;
                uint recievedScore = 0;
                MoveSceneParam.GPTeamParam.TEAM_TYPE gpTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
                EmblemDataManager.EmblemID emblemId = EmblemDataManager.EmblemID.INVALID_ID;
                bool onEntered = false;
                bool onFixed = false;
                // In this call the received status id is written into recievedScore and the league
                // score into score, which is what is passed as the name score below.
                recieveData(i, out cid, out topknotId, out recievedScore,
                    out gpTeamType, out emblemId, out score, out onEntered, out onFixed);
                // Another station's player is drawn with the received character, top knot, entered
                // and fixed data before the name is set.
                _ui.setOtherPlayerDisplayInfo(charaSelDispIndex, onEntered, cid, topknotId, recievedScore, onFixed);
                
                // If the player has entered, the name is set. If not, a team room marks the slot
                // through its own empty-name call, and any other room clears the name.
                if (onEntered)
                {
                    setPlayerNameFromNicknameToCharacter(i, charaSelDispIndex, score);
                }
                else if (_isTeamRoom)
                {
                    // いないときはスポット表示
                    _ui.setEmptyNameToTeamCharaSelect(charaSelDispIndex, i);
                }
                else
                {
                    // いないときはスポット表示
                    _ui.setPlayerNameToCharacterSelect(charaSelDispIndex, string.Empty, LocaleManager.LANGUAGE.EN_US);
                }
            }
        }
    }

    /// 他プレイヤーとゲストのが被るとき
    /// 同じチームのキャラ選択画面のエンブレム選択情報を合わせる
    private void recieveTeamEmblemUI()
    {
        if (_ui != null)
        {
            // Only the host's entry is used, and its team type and emblem set the character-select
            // emblem.
            int hostIndex = SingletonBaseWithGameObject<NetworkManager>.getInstance().getHostIndex();
            for (int i = 0; i < _recieveDatas.Length; i++)
            {
                // ホストの情報に合わせる（暗黙１Pのチーム）
                if (i == hostIndex)
                {
                    // The received emblem id is first converted with getBuiltInEmblemId before it
                    // is shown.
                    EmblemDataManager.EmblemID emblemId = EmblemDataManager.getBuiltInEmblemId(_recieveDatas[i].playerInfo.emblemId);
                    MoveSceneParam.GPTeamParam.TEAM_TYPE gpTeamType = _recieveDatas[i].playerInfo.gpTeamType;
                    _ui.setCharacterSelectEmblemInfo(gpTeamType, emblemId);
                }
            }
        }
    }

    /// エンブレム情報を表示する
    private void setEmblemInfos()
    {
        if (_ui != null)
        {
            int hostIndex = SingletonBaseWithGameObject<NetworkManager>.getInstance().getHostIndex();
            for (int i = 0; i < _recieveDatas.Length; i++)
            {
                // ホストの情報に合わせる（暗黙１Pのチーム）
                if (i == hostIndex)
                {
                    EmblemDataManager.EmblemID emblemId = EmblemDataManager.getBuiltInEmblemId(_recieveDatas[i].playerInfo.emblemId);
                    // The host's emblem is shown for both BLUE and RED, each marked as entered and
                    // fixed.
                    _ui.setOtherDisplayEmblemInfo((int)MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE, true, emblemId, true);
                    _ui.setOtherDisplayEmblemInfo((int)MoveSceneParam.GPTeamParam.TEAM_TYPE.RED, true, emblemId, true);
                }
            }

            // setEmblemInfo runs after the loop, and also when no index matches the host.
            _ui.setEmblemInfo();
        }
             
    }
}
