/*
 * Implements the nested states that GPInetFreeReadyState runs while a free internet GP match is
 * being prepared. They cover searching friends' rooms, setting up and creating a room, joining an
 * invited room, and the waits before a rematch, a random match or a search/create match hand over
 * to the clone phase. Most of these states own an inner FsmSystem that advances one step each time
 * the outer machine calls execute. Entry picks the first inner state, and exit parks the inner
 * machine in INIT. They poll the NetworkManager singleton every tick and pass control back through
 * parent calls such as switchStartCloneByRoomType, startReadyForRandom or startDisconnect.
 * Incoming invitations (parent.isInvited) take priority in most polling handlers and abort the
 * current flow.
 */
using UnityEngine;
using lorranex;
using lorranex.account;
using lorranex.friends;

public partial class GPInetFreeReadyState : IFsmState, GPInternetReadyUI.IInteractionMsgReceiver
{
    private partial class SearchRoomState : AbstractSearchRoomState, GPInternetReadyUI.IInteractionMsgReceiver
    {
        // ===========================================================
        // Methods for Callback
        // =========================================================== 

        private void onDecideRoomNotFound(FsmSystem fsm)
        {
            // The message is acted on only once a search has finished or the network session has
            // started; while neither flag is set, it is dropped.
            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            if (!networkManager.isSearched && !networkManager.isStarted)
            {
                return;
            }

            // 検索中表示を削除する
            if (ui != null)
            {
                // The notification is closed before returning to the wait UI, so it is not left on
                // screen over the top panel.
                ui.closeNoRoomNotification();
            }

            // 待機UIに戻る
            backToWaitUI(_fsm);
        }

        /// <summary>
        /// Each field holds an index that the inner FsmSystem returns from add; it stays zero until
        /// it is assigned.
        /// </summary>
        private struct State
        {
            public int INIT;
            public int WAIT_UI;
            public int SEARCH_ROOM_BY_NAME;
            public int DISCONNECT;
            public int POST_SEARCH;
            public int END;
        }
    }
    
    /// <summary>
    /// Lists rooms hosted by the player's online friends. The search state sends the request and
    /// then polls until results arrive. The results are filtered into _tmpRoomInfos, and the
    /// machine goes to WAIT_UI to show the list, or to POST_SEARCH when nothing usable came back.
    /// UI decisions arrive through onInteractionMsg and are routed to the matching handler.
    /// </summary>
    private class SearchFriendRoomState : AbstractSearchRoomState, GPInternetReadyUI.IInteractionMsgReceiver
    {
        /// <summary>
        /// STATE is a readonly struct, so its fields can only be assigned here in the constructor;
        /// every other use just reads the indices.
        /// </summary>
        private readonly State STATE = new State();
        /// <summary>
        /// Caps both buffers at 300 entries, which limits both the friend IDs sent in one search
        /// and the rooms listed in one result.
        /// </summary>
        private const int FRIEND_ID_BUFFER_SIZE = 300;

        private FsmSystem _fsm = new FsmSystem();
        /// <summary>
        /// Reset to the invalid account id at the start of every search; only the first idx entries
        /// are passed on as meaningful.
        /// </summary>
        private ulong[] _tmpFriendIds = new ulong[FRIEND_ID_BUFFER_SIZE];
        /// <summary>
        /// Positions in this array are what the UI sends back as selectedRoomIdx, so the list shown
        /// and this array must stay in the same order.
        /// </summary>
        private SearchedRoomInfo[] _tmpRoomInfos = new SearchedRoomInfo[FRIEND_ID_BUFFER_SIZE];


        // ===========================================================
        // Constructor & Destructor
        // =========================================================== 

        public SearchFriendRoomState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parent) : base(stateName, readyUI, parent)
        {
            // FSMの初期化
            _fsm.init(6);
            // INIT has no callbacks; exit moves the machine here so nothing runs between
            // activations.
            STATE.INIT = _fsm.add(new FsmState("init"));
            // waitUI has no entry handler; execIdle only watches for an invitation while the
            // result list or notification is on screen.
            STATE.WAIT_UI = _fsm.add(new FsmState("waitUI", null, this.execIdle));
            // Entering this state issues a new request, so setState to it (from entry or a
            // refresh) always starts a fresh search.
            STATE.SEARCH_ROOM_BY_FRIEND_ID = _fsm.add(new FsmState("searchRoomByFriendId", this.entrySearchRoomByFriendId, this.execSearchRoomByFriendId));
            // entryPostSearch and execPostSearch are inherited from AbstractSearchRoomState and
            // use postSearchWaitTime below.
            STATE.POST_SEARCH = _fsm.add(new FsmState("postSearch", this.entryPostSearch, this.execPostSearch));
            // END has no callbacks; the base class reads it through endState.
            STATE.END = _fsm.add(new FsmState("end"));

            // 予めTransitionをセットしておく
            _fsm.execute();
        }


        // ===========================================================
        // implement for AbstractSearchRoomState 
        // ===========================================================

        protected override int searchStartState { get { return STATE.SEARCH_ROOM_BY_FRIEND_ID; } }
        /// <summary>
        /// These overrides give the shared search logic in AbstractSearchRoomState this class's own
        /// state indices and settings.
        /// </summary>
        protected override int endState { get { return STATE.END; } }
        protected override int waitUIState { get { return STATE.WAIT_UI; } }
        /// <summary>
        /// Message id that the base class uses when no friend room is found.
        /// </summary>
        protected override int notFoundMessage { get { return 196; } }
        /// <summary>
        /// Wait applied by the base post-search handling before it gives up on further results.
        /// </summary>
        protected override float postSearchWaitTime { get { return 7.0f; } }


        // ===========================================================
        // override methods for AbstractSearchRoomState 
        // ===========================================================

        /** FSMの起動要求 */
        public override void entry(FsmSystem fsm)
        {
            // The base entry runs first, then the inner machine is pointed at the search state,
            // which takes effect on the next _fsm.execute.
            base.entry(fsm);
            _fsm.setState(STATE.SEARCH_ROOM_BY_FRIEND_ID);
        }

        /** FSM実行 */
        public override FsmSystem.ACTION execute(FsmSystem fsm)
        {
            // Exactly one inner step per outer tick; returning END keeps the outer machine in this
            // state until exit is called.
            _fsm.execute();
            return FsmSystem.ACTION.END;
        }

        /** FSM終了要求 */
        public override void exit(FsmSystem fsm)
        {
            // Parking in INIT, which has no handlers, means a later entry always starts from a
            // known point.
            _fsm.setState(STATE.INIT);
            _fsm.execute(); // 初期化要求
            _fsm.execute(); // 状態遷移を更新
        }

        /// <summary>
        /// Only the four result-related messages are handled; any other message falls through the
        /// switch and is ignored.
        /// </summary>
        public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
        {
            switch (msg)
            {
            case GPInternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_SEARCH_RESULTS:
                onDecideRoomSearchResults(_fsm, param);
                break;
            case GPInternetReadyUI.INTERACTION_MSG.CANCEL_ROOM_SEARCH_RESULTS:
                onCancelRoomSearchResults(_fsm);
                break;
            case GPInternetReadyUI.INTERACTION_MSG.REFRESH_ROOM_SEARCH_RESULTS:
                onRefreshRoomSearchResults(_fsm);
                break;
            case GPInternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND:
                // Passes this class's own inner machine, not the fsm argument that the outer
                // machine uses.
                onDicideRoomNotFound(_fsm);
                break;
            }
        }


        // ===========================================================
        // implement methods for AbstractSearchRoomState 
        // ===========================================================

        protected override bool isSearched()
        {
            // The base class polls this to learn when the search request has completed.
            return SingletonBaseWithGameObject<NetworkManager>.getInstance().isSearched;
        }


        // ===========================================================
        // Methods for StateMachine
        // =========================================================== 

        protected override FsmSystem.ACTION execIdle(FsmSystem fsm)
        {
            // An invitation wins over the room list: both the not-found notification and the
            // result list are closed before returning to the wait UI. When there is no invitation,
            // this state does nothing but wait for UI messages.
            if (parent.isInvited)
            {
                // 部屋の検索結果を削除してトップに戻る
                if (ui != null)
                {
                    ui.closeNoRoomNotification();
                    ui.closeSearchRoomResult();
                }
                backToWaitUI(fsm);
            }

            return FsmSystem.ACTION.END;
        }


        // ===========================================================
        // methods for state
        // =========================================================== 

        private void entrySearchRoomByFriendId(FsmSystem fsm)
        {
            // Clear the buffer
            for (int i = 0; i < _tmpRoomInfos.Length; i++)
            {
                // The whole buffer is overwritten, not just the used part, because
                // isExistRoomInfoInTmp scans every slot and stale rooms from a previous search
                // would otherwise block new entries.
                _tmpRoomInfos[i] = new SearchedRoomInfo();
            }
            for (int i = 0; i < _tmpFriendIds.Length; i++)
            {
                // The same sweep runs over all 300 friend slots, so any slot past the final idx
                // keeps the invalid id.
                _tmpFriendIds[i] = NetworkServiceAccountId.Invalid.id;
            }

            // Set target friends
            AccountManager accountManager = SingletonBaseWithGameObject<AccountManager>.getInstance();
            // Asks for friends who are online or in online play, with no favourite, same-app or
            // played-app restriction and group id 0.
            FriendFilter filter = new FriendFilter
            {
                presenceStatus = PresenceStatusFilter.PresenceStatusFilter_OnlineOrOnlinePlay,
                isFavoriteOnly = false,
                isSameAppPresenceOnly = false,
                isSameAppPlayedOnly = false,
                isArbitraryAppPlayedOnly = false,
                presenceGroupId = 0ul
            };
            // getFriendInfos must run before friendCount and getFriend are read, because they
            // report the list that this call fills.
            accountManager.getFriendInfos(filter);
            int friendCount = accountManager.friendCount;

            // set buffer
            int idx = 0;
            // idx counts only valid friends, so skipped entries do not use a slot. For example,
            // with 5 friends where entries 1 and 3 are invalid, the loop ends with idx = 3. With
            // 350 valid friends it stops at idx = 300.
            for (int i = 0; i < friendCount; ++i)
            {
                if (idx >= _tmpFriendIds.Length) 
                {
                    break;
                }

                if (!accountManager.getFriend(i).info.isValid)
                {
                    continue;
                }
                _tmpFriendIds[idx] = 0ul;
                ++idx;
            }

            // 検索要求
            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            // The count idx tells the search how many leading entries of the 300-slot buffer to
            // use.
            networkManager.searchFriendGp(_tmpFriendIds, idx);

            // 検索中表示を開く
            if (ui != null)
            {
                // The dialog is closed in execSearchRoomByFriendId once at least one room is
                // listed.
                ui.showSearchingDialog();
            }
        }

        private FsmSystem.ACTION execSearchRoomByFriendId(FsmSystem fsm)
        {
            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            // END while the search is still pending, so the state simply polls again on the next
            // tick.
            if (!networkManager.isSearched)
            {
                return FsmSystem.ACTION.END;
            }

            // The loop stops at the session count or when the room buffer is full, whichever comes
            // first.
            uint sessionCount = networkManager.getSessionCount();
            int roomInfoCount = 0;
            if (sessionCount > 0)
            {
                for (uint i=0; i<sessionCount && roomInfoCount < _tmpRoomInfos.Length; i++)
                {
                    // A fresh struct on each pass, filled through ref; a failed lookup skips the
                    // session without using a list slot.
                    NetworkManager.RoomGameInfo gameInfo = new NetworkManager.RoomGameInfo();
                    if(!networkManager.getFindRoomInfo(i, ref gameInfo))
                    {
                        continue;
                    }

                    if(!gameInfo.isOpened)
                    {
                        // ルーム公開されていないので除外
                        continue;
                    }

                    if (!isAllowRoomType(gameInfo))
                    {
                        continue;
                    }

                    if (isExistRoomInfoInTmp(gameInfo))
                    {
                        // 別のフレンドから検索された場合に表示されないように重複登録しない
                        continue;
                    }

                    // browsIndex keeps the network session index, which can differ from the list
                    // position. For example, if sessions 0 to 3 are found and session 1 is closed,
                    // list positions 0, 1 and 2 map to browsIndex 0, 2 and 3. onFindRoom needs the
                    // session index, not the list position.
                    _tmpRoomInfos[roomInfoCount] = new SearchedRoomInfo
                    {
                        roomInfo = gameInfo,
                        browsIndex = i
                    };
                    ++roomInfoCount;
                }
            }

            // At least one usable room was found. The list is shown only when a UI exists, but the
            // machine moves to WAIT_UI either way.
            if (roomInfoCount > 0)
            {
                if (ui != null)
                {
                    ui.closeSearchingDialog();

                    // 検索結果を表示する
                    showSearchRoomResultUI(_tmpRoomInfos, roomInfoCount);
                }
                fsm.setState(STATE.WAIT_UI);
            }
            else
            {
                // 回線やAPIの状態で Gp_FindCompleteGp が複数回通知されてしまう場合の対策として
                // 検索できたらUIをせずに、追加検索要求がなければ待機状態へ移行する
                fsm.setState(STATE.POST_SEARCH);
            }

            // CONTINUE rather than the END that the pure waiting handlers return; both branches
            // above have already chosen the next state.
            return FsmSystem.ACTION.CONTINUE;
        }


        // ===========================================================
        // Methods for Callback
        // =========================================================== 

        private bool isAllowRoomType(NetworkManager.RoomGameInfo gameInfo)
        {
            // 関連UIを含め、公開・フレンドまで以外は検索できないので除外する
            NetworkManager.RoomGameInfo.ROOM_TYPE roomType = gameInfo.roomType;
            // Only the public, friends-only and team-friend GP room types can be joined from this
            // search; every other type is filtered out.
            return roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_PUBLIC || roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_ONLY_FRIEND || roomType == NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_FRIEND;
        }

        private bool isExistRoomInfoInTmp(NetworkManager.RoomGameInfo gameInfo)
        {
            // Matches on room name only and over all 300 slots. Two rooms with the same name
            // therefore appear once, and the first one found wins.
            return System.Array.Exists(_tmpRoomInfos, roomInfo => roomInfo.roomInfo.name == gameInfo.name);
        }

        private void onDecideRoomSearchResults(FsmSystem fsm, GPInternetReadyUI.IInteractionMsgParam param)
        {
            // 検索結果を削除する
            if (ui != null)
            {
                ui.closeSearchRoomResult();
            }

            // The as cast yields null for any other parameter type, and the index must be valid
            // for _tmpRoomInfos; either failure leaves the results closed and does nothing else.
            GPInternetReadyUI.SelectedRoomInfoParam roomSelectParam = param as GPInternetReadyUI.SelectedRoomInfoParam;
            if(roomSelectParam == null || !_tmpRoomInfos.isValidIndex(roomSelectParam.selectedRoomIdx))
            {
                return;
            }

            SearchedRoomInfo selectedRoomInfo = _tmpRoomInfos[roomSelectParam.selectedRoomIdx];
            // Joins by the stored session index, as described where the list entry is built.
            onFindRoom(fsm, selectedRoomInfo.browsIndex);
        }

        /// <summary>
        /// Cancelling closes the list and returns to the wait UI with no new search.
        /// </summary>
        private void onCancelRoomSearchResults(FsmSystem fsm)
        {
            if (ui != null)
            {
                ui.closeSearchRoomResult();
            }

            // 待機UIに戻る
            backToWaitUI(fsm);
        }

        private void onRefreshRoomSearchResults(FsmSystem fsm)
        {
            // A refresh is honoured only while the list is shown; during a search or the
            // post-search wait it is ignored, so requests cannot stack up.
            if (!_fsm.isState(STATE.WAIT_UI))
            {
                return;// 何もしない
            }

            // 検索結果を削除する
            if (ui != null)
            {
                ui.closeSearchRoomResult();
            }

            // 検索状態に戻す
            _fsm.setState(STATE.SEARCH_ROOM_BY_FRIEND_ID);
        }

        /// <summary>
        /// The same rule as the not-found handler above: it is acted on only after the search has
        /// finished or the session has started.
        /// </summary>
        private void onDicideRoomNotFound(FsmSystem fsm)
        {
            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            if (!networkManager.isSearched && !networkManager.isStarted)
            {
                return;
            }

            // 検索中表示を削除する
            if (ui != null)
            {
                ui.closeNoRoomNotification();
            }

            // 待機UIに戻る
            backToWaitUI(fsm);
        }

        /// <summary>
        /// The indices filled in by the constructor; the order of the add calls there decides their
        /// values.
        /// </summary>
        private struct State
        {
            public int INIT;
            public int WAIT_UI;
            public int SEARCH_ROOM_BY_FRIEND_ID;
            public int POST_SEARCH;
            public int END;
        }
    }

    /// <summary>
    /// Lets the player set rules and a stage for a room they will host and invite friends into.
    /// Entry configures the room-type options and opens rule setting. Confirming the stage creates
    /// the network room and starts ReadyForSearchOrCreate. Cancelling steps back one screen at a
    /// time.
    /// </summary>
    private class InviteFriendsState : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
    {
        // ===========================================================
        // constructor
        // ===========================================================

        public InviteFriendsState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parent) :
        base(stateName, readyUI, parent)
        {
            // Do nothing.
        }


        // ===========================================================
        // implement for IFsmState
        // ===========================================================

        /** 起動要求 */
        public override void entry(FsmSystem fsm)
        {
            if (ui != null)
            {
                // By default the room can be public and the room-type setting can be changed. A
                // team room is limited to private, and its setting is editable only when the
                // station has a single member.
                GPInternetReadyUI.ENABLE_ACCESS_LEVEL enableAccessLevel = GPInternetReadyUI.ENABLE_ACCESS_LEVEL.PUBLIC;
                bool isEnableRoomTypeSetting = true;
                if (parent != null && parent.isTeamRoom)
                {
                    enableAccessLevel = GPInternetReadyUI.ENABLE_ACCESS_LEVEL.PRIVATE;
                    isEnableRoomTypeSetting = ! parent.isMultiMembersInStation;
                }
                // Being invited, or already sitting in an invitation room, locks the room-type
                // setting whatever the branch above decided.
                if (parent.isInvited || parent._scene.isInInvitationRoom())
                {
                    isEnableRoomTypeSetting = false;
                }

                ui.setAddRoomTypeSetting(isEnableRoomTypeSetting, enableAccessLevel);

                // Rule setting is opened as soon as the state is entered; the stage-select cancel
                // below reopens it the same way.
                ui.showRuleSetting(false);
            }
        }

        /** 継続確認 */
        public override FsmSystem.ACTION execute(FsmSystem fsm)
        {
            // 招待された場合の特別処理
            if (parent.isInvited)
            {
                // 待機UIに戻る
                parent.backToWaitUI();
            }
            // Apart from the invitation check, execute has nothing to advance; this state reacts
            // only to UI messages.
            return FsmSystem.ACTION.END;
        }

        /** 終了通知 */
        public override void exit(FsmSystem fsm) 
        {
            // Do nothing.
        }


        // ===========================================================
        // Methods for InteractionMsgReceiver
        // =========================================================== 

        public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
        {
            switch (msg)
            {
            // After the rules are confirmed, the station member count becomes 1, or half of
            // maxPlayer for a multi-member station. Integer division applies: maxPlayer 8 gives 4,
            // and 7 gives 3.
            case GPInternetReadyUI.INTERACTION_MSG.DECIDE_RULE_SETTING:
                if (parent != null)
                {
                    parent.onDecideRuleSettings();

                    // 拠点内の人数を設定する
                    int tmpMemberNum = 1;
                    if (parent.isMultiMembersInStation)
                    {
                        tmpMemberNum = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiplayParam.maxPlayer / 2;
                    }
                    parent.setMemberNumInStation(tmpMemberNum);
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.CANCEL_RULE_SETTING:
                // Cancelling rules returns to the top panel that matches the station mode, solo or
                // station connect, and then to the wait UI.
                if (ui != null && parent != null)
                {
                    ui.hideRuleSetting();
                    if (! parent.isMultiMembersInStation)
                    {
                        ui.showFreeSoloPlayTopPanel();
                    }
                    else
                    {
                        ui.showStationConnectPanel();
                    }
                    // 待機UIに戻る
                    parent.backToWaitUI();
                }
                break;
            case GPInternetReadyUI.INTERACTION_MSG.DECIDE_STAGE_SELECT:
                onDecideStageSelect();
                break;
            case GPInternetReadyUI.INTERACTION_MSG.CANCEL_STAGE_SELECT:
                if (ui != null)
                {
                    // Cancelling stage select goes back to rule setting instead of leaving the
                    // state.
                    ui.hideMapPanel();
                    ui.showRuleSetting(false);
                }
                break;
            default :
                break;
            }
        }

        // ===========================================================
        // Methods for Callback
        // =========================================================== 

        private void onDecideStageSelect()
        {
            // Order matters below. The player count is set before the settings are copied into
            // roomInfo. roomInfo is then created through ref, and whatever it holds afterwards is
            // saved back as the room setting.
            if (parent == null)
            {
                return;
            }

            // マップUIを閉じる
            if (ui != null)
            {
                ui.setStageInfo();
            }

            // roomInfo
            NetworkManager.RoomGameInfo roomInfo = new NetworkManager.RoomGameInfo();

            // ルームの最大人数
            parent.initPlayerCount();

            // ルームルール設定をルームインフォに設定する
            parent.getRoomInfoFromSetting(ref roomInfo);

            // マッチング設定を取得する
            NetworkManager.RandomMatchSettings randomMatchSettings = parent.getRandomMatchSettings();

            // 起動～招待で使うルームを作成する
            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            // Passed by ref, so the saved setting and the map shown next come from roomInfo as it
            // stands after creation.
            networkManager.createGpInetRoom(ref roomInfo, randomMatchSettings);

            // ルームセッティングを保存する
            parent.setSettingFromRoomInfo(roomInfo, isJointRoom: false);

            // マップUIの表示更新
            if (ui != null)
            {
                // Refreshes the battle display from the scene parameters and the map of the newly
                // created room, then starts the state that waits for the room to become ready.
                GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
                ui.setBattleSetting(
                    gameSceneManager.param.gpRuleParam,
                    gameSceneManager.param.netBattleRoomSetting,
                    roomInfo.getGpMap());
            }

            // GPの部屋を作成し、開始用のステートを始動する
            parent.startReadyForSearchOrCreate();
        }
    }
    
	/// <summary>
	/// Joins a room the player was invited to. All of the work happens in entry, and execute only
	/// idles until the outer machine leaves. If parent or ui is missing, entry does nothing and
	/// this state stays idle.
	/// </summary>
	private class JoinInvitedRoomState : AbstractState
	{
		// ===========================================================
		// constructor
		// ===========================================================

		/**
		 * コンストラクタ
		 */
		public JoinInvitedRoomState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parentState) :
		base(stateName, readyUI, parentState)
		{
			// Do nothing.
		}

		// ===========================================================
		// implement for IFsmState.
		// ===========================================================

        /** 起動要求 */
        public override void entry(FsmSystem fsm)
        {
            // コールバックチェック
            if (parent == null || ui == null)
            {
                return;
            }

            // The invitation-room flag is set before the join; InviteFriendsState reads it to lock
            // the room-type setting.
            parent._scene.setInvitationRoom(true);

            // 招待された部屋に入室
            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            // After the join request, the random-match ready state takes over and waits for the
            // stations to connect, while the UI shows the random search screen.
            networkManager.joinInvitedRoom();

            // 部屋待機
            parent.startReadyForRandom();

            // 検索中表示を行う
            ui.showRandomMatchRoomSearch();
        }

        /** 継続確認 */
        public override FsmSystem.ACTION execute(FsmSystem fsm)
        {
            return FsmSystem.ACTION.END;
        }

        /** 終了通知 */
        public override void exit(FsmSystem fsm)
        {
            // Do nothing.
        }
	}

	/// <summary>
	/// Waits before a rematch. WAIT_READY waits for the network to be ready and for a host to be
	/// chosen. WAIT_MEMBER waits for every player's state index. Team rooms then refresh the room
	/// info in WAIT_UPDATE, and the clone phase starts. A change in the player count while waiting
	/// sends the machine back to WAIT_READY.
	/// </summary>
	private class ReadyForRematchState : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
    {
        // ===========================================================
        // Structures & Classes
        // =========================================================== 

        private readonly State STATE = new State();


        // ===========================================================
        // member variables
        // =========================================================== 

        private int _playerCount;

        /// <summary>
        /// Inner machine advanced once per outer execute; the outer machine never sees its
        /// intermediate states.
        /// </summary>
        private FsmSystem _fsm = new FsmSystem();


        // ===========================================================
        // Constructor & Destructor
        // =========================================================== 

        public ReadyForRematchState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parent) : base(stateName, readyUI, parent)
        {
            // FSMの初期化
            _fsm.init(5);
            // The states are added in the order of the flow, and execWaitReady advances with next
            // instead of naming WAIT_MEMBER.
            STATE.INIT = _fsm.add(new FsmState("init"));
            STATE.WAIT_READY = _fsm.add(new FsmState("waitReady", this.entryWaitReady, this.execWaitReady));
            STATE.WAIT_MEMBER = _fsm.add(new FsmState("waitMember", this.entryWaitMember, this.execWaitMember));
            STATE.WAIT_UPDATE = _fsm.add(new FsmState("waitUpdate", this.entryWaitUpdate, this.execWaitUpdate));
            STATE.END = _fsm.add(new FsmState("end"));
            // 予めTransitionをセットしておく
            _fsm.execute();
        }


		// ===========================================================
		// implement for IFsmState.
		// ===========================================================

		/** FSMの起動要求 */
		public override void entry(FsmSystem fsm)
		{
            // Every activation starts again from the readiness wait.
            _fsm.setState(STATE.WAIT_READY);
		}

		/** FSM実行 */
		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
            _fsm.execute();

            return FsmSystem.ACTION.END;
		}

		/** FSM終了要求 */
		public override void exit(FsmSystem fsm)
		{
            _fsm.setState(STATE.INIT);
            _fsm.execute(); // 初期化要求
            _fsm.execute(); // 状態遷移を更新
        }

        public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
        {
            switch (msg)
            {
            default :
                // Do nothing
                break;
            }
        }


        // ===========================================================
        // State methods.
        // =========================================================== 

        private void entryWaitReady(FsmSystem fsm)
        {
            // Player count snapshot; execWaitMember compares against it, so any join or leave
            // restarts the wait and takes a new snapshot.
            _playerCount = SingletonBaseWithGameObject<NetworkManager>.getInstance().getPlayerCount();
        }

        private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
        {
            // コールバックチェック
            if (parent == null || ui == null)
            {
                return FsmSystem.ACTION.END;
            }

            // An invitation aborts the rematch by disconnecting back to the top.
            if (parent.isInvited)
            {
                parent.startDisconnect(DISCONNECT_REASON.FOR_BACK_TO_TOP);
                return FsmSystem.ACTION.END;
            }

            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            // Here a started session is treated as an OS-side disconnect and ends this machine.
            if (networkManager.isStarted)
            {
                parent.onDisconnectByOS();
                fsm.setState(STATE.END);
                return FsmSystem.ACTION.END;
            }

            // Either the network is ready or this machine is a clone; in any other case the state
            // keeps polling.
            if (networkManager.isReady == false && networkManager.isClone == false)
            {
                return FsmSystem.ACTION.END;
            }
            // ホストが誰か確定するまでは進めない
            if (networkManager.getHostIndex() == -1)
            {
                return FsmSystem.ACTION.END;
            }

            // 完了
            fsm.next();
            return FsmSystem.ACTION.END;
        }

        private void entryWaitMember(FsmSystem fsm)
        {
            // Only the host (not a clone) starts pushing room settings, sized by the station
            // member count.
            ui.closeConnectDialog();
            ui.showWaitMemberDialog();

            // 子機ではない場合にホストプレイヤーのルームセッティングを送信開始
            if (! SingletonBaseWithGameObject<NetworkManager>.getInstance().isClone)
            {
                SingletonBaseWithGameObject<NetworkManager>.getInstance().startCloneInReady(parent.getMemberNumInStation());
            }

            // Received data is cleared before the state indices are counted, so values from the
            // previous match cannot satisfy the check.
            parent.resetRecieveData();
        }

        private FsmSystem.ACTION execWaitMember(FsmSystem fsm)
        {
            // コールバックチェック
            if (parent == null || ui == null)
            {
                return FsmSystem.ACTION.END;
            }

            // 常時Disable対応 group_id毎にプレイヤー数を更新しなおす
            if (! parent.isMultiMembersInStation)
            {
                NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
                int playerCountNow = networkManager.getPlayerCount();
                // Checked first, so a player joining or leaving sends the flow back to WAIT_READY
                // before the state indices are counted.
                if (_playerCount != playerCountNow)
                {
                    // プレイヤー数の変更があった場合待機状態に戻る
                    fsm.setState(STATE.WAIT_READY);
                    return FsmSystem.ACTION.END;
                }

                // プレイヤーの数だけstateIndexが届いているかどうか
                int maxPlayer = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiplayParam.maxPlayer;
                int sumCount = 0;
                // Counts the slots that have reached the total state index, and the count must
                // equal the current player count exactly. For example, with 3 players and only 2
                // slots caught up, the state waits another tick.
                for (int i = 0; i < maxPlayer; ++i)
                {
                    if (parent._recieveDatas[i].stateIndex >= parent.getTotalStateIndex())
                    {
                        ++sumCount;
                    }
                }
                if (sumCount != playerCountNow)
                {
                    return FsmSystem.ACTION.END;
                }
            }

            // Multi-member stations skip the checks above and come straight here.
            if (parent.isTeamRoom)
            {
                fsm.setState(STATE.WAIT_UPDATE);
            }
            else
            {   // team部屋じゃない
                parent.switchStartCloneByRoomType();
                fsm.setState(STATE.END);
            }

            return FsmSystem.ACTION.END;
        }

        private void entryWaitUpdate(FsmSystem fsm)
        {
            // Starts the parent's room-info sub-process; execWaitUpdate polls until it ends.
            parent.startSetRoomInfo();
        }

        private FsmSystem.ACTION execWaitUpdate(FsmSystem fsm)
        {
            // コールバックチェック
            if (parent.isExecuteSubFsm())
            {
                // The parent's sub-FSM is still running, so nothing is applied yet.
                return FsmSystem.ACTION.END;
            }

            // The opened flag and room id from the finished update are applied before the clone
            // phase begins, which presumably reads them.
            parent.setOpenedSessionFlagByRoomInfo();
            parent.setRoomIdFromTemp();

            parent.switchStartCloneByRoomType();

            fsm.setState(STATE.END);
            return FsmSystem.ACTION.END;
        }

        private struct State
        {
            public int INIT;
            public int WAIT_READY;
            public int WAIT_MEMBER;
            public int WAIT_UPDATE;
            public int END;
        }
    }
    
    /// <summary>
    /// Waits for a random match to settle. WAIT_READY waits for the network, WAIT_MATCHING waits
    /// for a second station, and GET_ROOM_INFO copies the opponent's room settings. WAIT_STABILIZE
    /// then needs the station count to stay the same for a countdown before the clone phase starts;
    /// any change sends the flow back to WAIT_READY.
    /// </summary>
    private class ReadyForRandomState : AbstractState
    {
        // ===========================================================
        // Structures & Classes
        // =========================================================== 

        private readonly State STATE = new State();


        // ===========================================================
        // member variables
        // =========================================================== 

        private int _stationCount;
        /// <summary>
        /// Countdown used by WAIT_STABILIZE, reloaded on every entry to that state.
        /// </summary>
        private float _tmpTimer;

        private FsmSystem _fsm = new FsmSystem();


        // ===========================================================
        // Constructor & Destructor
        // =========================================================== 

        public ReadyForRandomState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parent) : base(stateName, readyUI, parent)
        {
            // FSMの初期化
            _fsm.init(6);
            STATE.INIT = _fsm.add(new FsmState("init"));
            STATE.WAIT_READY = _fsm.add(new FsmState("waitReady", null, this.execWaitReady));
            STATE.WAIT_MATCHING = _fsm.add(new FsmState("waitMatching", this.entryWaitMatching, this.execWaitMatching));
            STATE.GET_ROOM_INFO = _fsm.add(new FsmState("getRoomInfo", null, this.execGetRoomInfo));
            STATE.WAIT_STABILIZE = _fsm.add(new FsmState("waitStabilize", this.entryWaitStabilize, this.execWaitStabilize));
            STATE.END = _fsm.add(new FsmState("end"));
        }


		// ===========================================================
		// implement for IFsmState.
		// ===========================================================

		/** FSMの起動要求 */
		public override void entry(FsmSystem fsm)
		{
            _fsm.setState(STATE.WAIT_READY);
		}

		/** FSM実行 */
		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
            _fsm.execute();

            return FsmSystem.ACTION.END;
		}

		/** FSM終了要求 */
		public override void exit(FsmSystem fsm)
		{
            _fsm.setState(STATE.INIT);
            _fsm.execute(); // 初期化要求
            _fsm.execute(); // 状態遷移を更新
        }


        // ===========================================================
        // State methods.
        // =========================================================== 

        private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
        {
            // コールバックチェック
            if (parent == null || ui == null)
            {
                return FsmSystem.ACTION.END;
            }

            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            // A started session or an invitation before the random wait is accepted sends the
            // player back to the top.
            if (networkManager.isStarted || parent.isInvited)
            {
                // ランダム待機要求が受付開始される前に切断される場合
                if (parent != null)
                {
                    parent.startDisconnect(DISCONNECT_REASON.FOR_BACK_TO_TOP);
                }
                return FsmSystem.ACTION.END;
            }
            if (networkManager.isReady == false)
            {
                return FsmSystem.ACTION.END;
            }

            // 戻るインジケータを有効にする
            ui.setActiveRandomMatchBackIndicator(true);

            // Reached only once the network is ready; the back indicator is switched on just
            // before this.
            fsm.setState(STATE.WAIT_MATCHING);

            return FsmSystem.ACTION.END;
        }

        private void entryWaitMatching(FsmSystem fsm)
        {
            if (parent != null)
            {
                // Cleared on every entry, including restarts after the station count changed, so
                // old data is not reused.
                parent.resetRecieveData();
            }
        }

        private FsmSystem.ACTION execWaitMatching(FsmSystem fsm)
        {
            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();

            if (parent.isInvited)
            {
                parent.startDisconnect(DISCONNECT_REASON.FOR_BACK_TO_TOP);
                return FsmSystem.ACTION.END;
            }

            // Fewer than two stations means no opponent has connected yet.
            if (networkManager.getStationCount() < 2)
            {
                return FsmSystem.ACTION.END;
            }
            fsm.setState(STATE.GET_ROOM_INFO);

            // CONTINUE rather than END once a second station is present; GET_ROOM_INFO is already
            // chosen.
            return FsmSystem.ACTION.CONTINUE;
        }

        private FsmSystem.ACTION execGetRoomInfo(FsmSystem fsm)
        {
            // 相手のルームセッティングを取得する
            if (parent != null)
            {
                // Copies the other side's room settings locally before the stabilizing wait.
                parent.setSettingFromNetworkRoomInfo();
            }

            fsm.setState(STATE.WAIT_STABILIZE);
            return FsmSystem.ACTION.END;
        }

        private void entryWaitStabilize(FsmSystem fsm)
        {
            // Restarts the 3.0 countdown and records the station count that must hold for the
            // whole wait.
            _tmpTimer = 3.0f;

            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            _stationCount = networkManager.getStationCount();
        }

        private FsmSystem.ACTION execWaitStabilize(FsmSystem fsm)
        {
            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            int curStationCount = networkManager.getStationCount();
            // A station joining or leaving during the wait restarts the flow from WAIT_READY,
            // including matching and settings retrieval.
            if(_stationCount != curStationCount)
            {
                fsm.setState(STATE.WAIT_READY);
                return FsmSystem.ACTION.END;
            }

            // Decremented by frame delta time. At 60 frames per second a full 3.0 countdown takes
            // about 180 ticks without a station change.
            _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
            if (_tmpTimer > 0)
            {
                return FsmSystem.ACTION.END;
            }

            if (parent != null)
            {
                parent.switchStartCloneByRoomType();
            }

            fsm.setState(STATE.END);
            return FsmSystem.ACTION.END;
        }

        private struct State
        {
            public int INIT;
            public int WAIT_READY;
            public int WAIT_MATCHING;
            public int GET_ROOM_INFO;
            public int WAIT_STABILIZE;
            public int END;
        }
    }
    
    /// <summary>
    /// Waits for the connection to a room that was searched for or created. The host goes on to
    /// team selection once room info can be changed. A clone starts its clone state straight away,
    /// and a started session or an invitation disconnects back to the top.
    /// </summary>
    private class ReadyForSearchOrCreateState : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
    {
        // ===========================================================
        // Structures & Classes
        // =========================================================== 

        private readonly State STATE = new State();


        // ===========================================================
        // member variables
        // =========================================================== 

        private FsmSystem _fsm = new FsmSystem();


        // ===========================================================
        // Constructor & Destructor
        // =========================================================== 

        public ReadyForSearchOrCreateState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parent) : base(stateName, readyUI, parent)
        {
            // FSMの初期化
            _fsm.init(4);
            STATE.INIT = _fsm.add(new FsmState("init"));
            STATE.WAIT_READY = _fsm.add(new FsmState("waitReady", this.entryWaitReady, this.execWaitReady));
            STATE.START_TEAM_SELECT = _fsm.add(new FsmState("startTeamSelect", this.entryStartTeamSelect, null));
            STATE.END = _fsm.add(new FsmState("end"));

            // 予めTransitionをセットしておく
            _fsm.execute();
        }


		// ===========================================================
		// implement for IFsmState.
		// ===========================================================

		/** FSMの起動要求 */
		public override void entry(FsmSystem fsm)
		{
            _fsm.setState(STATE.WAIT_READY);
		}

		/** FSM実行 */
		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
            _fsm.execute();

            return FsmSystem.ACTION.END;
		}

		/** FSM終了要求 */
		public override void exit(FsmSystem fsm)
		{
            _fsm.setState(STATE.INIT);
            _fsm.execute(); // 初期化要求
            _fsm.execute(); // 状態遷移を更新
        }


        // ===========================================================
        // implement for IInteractionMsgReceiver
        // =========================================================== 

        public void onInteractionMsg(GPInternetReadyUI.INTERACTION_MSG msg, GPInternetReadyUI.IInteractionMsgParam param = null)
        {
            switch (msg)
            {
            default :
                // Do nothing
                break;
            }
        }


        // ===========================================================
        // State methods.
        // ===========================================================

        private void entryWaitReady(FsmSystem fsm)
        {
            // ホストとの接続プロセス開始
            if (ui != null)
            {
                // The connect dialog stays open into the next phase; ReadyForRematchState closes
                // it with closeConnectDialog.
                ui.showConnectDialog();
            }
        }

        private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
        {
            NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            // Either a started session or an invitation counts as a reason to leave, and both take
            // the same disconnect path.
            bool disconnect = networkManager.isStarted;
            disconnect |= parent.isInvited;
            if (disconnect)
            {
                if (parent != null)
                {
                    parent.startDisconnect(DISCONNECT_REASON.FOR_BACK_TO_TOP);
                }
                return FsmSystem.ACTION.END;
            }

            // 接続準備が完了したら次のWaitへ
            if (networkManager.isReady == false)
            {
                return FsmSystem.ACTION.END;
            }

            // ホストである場合はチーム選択に
            if (networkManager.isHost)
            {
                // The host waits here, polling every tick, until the parent allows room info
                // changes.
                if ( parent.canChangeRoomInfo() == false)
                {
                    return FsmSystem.ACTION.END;
                }
                fsm.setState(STATE.START_TEAM_SELECT);
            }
            else
            {   // 子機であれば子機のステートを始動する
                if (parent != null)
                {
                    parent.switchStartCloneByRoomType();
                }
                fsm.setState(STATE.END);
            }

            return FsmSystem.ACTION.END;
        }

        /// <summary>
        /// START_TEAM_SELECT has no exec handler, so all of its work happens here and the state
        /// moves to END at once. Team rooms start team cloning with emblem selection for the host
        /// and character selection otherwise; other rooms use the usual clone switch.
        /// </summary>
        private void entryStartTeamSelect(FsmSystem fsm)
        {
            if (parent != null)
            {
                if (parent.isTeamRoom)
                {
                    if (SingletonBaseWithGameObject<NetworkManager>.getInstance().isHost)
                    {
                        parent.startCloneTeam(CloneTeamState.START_TYPE.EMBLEM_SELECT);
                    }
                    else
                    {
                        parent.startCloneTeam(CloneTeamState.START_TYPE.CHARACTER_SELECT);
                    }
                }
                else
                {
                    parent.switchStartCloneByRoomType();
                }
            }

            fsm.setState(STATE.END);
        }

        private struct State
        {
            public int INIT;
            public int WAIT_READY;
            public int START_TEAM_SELECT;
            public int END;
        }
    }

    private partial class CloneState : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
    {
        // ===========================================================
        // Structures & Classes
        // =========================================================== 

        private readonly State STATE = new State();


        // ===========================================================
        // Constants
        // =========================================================== 

        private const int RANDOM_SEED_MIN = 0;
        /// <summary>
        /// Inclusive lower and int.MaxValue upper bounds for random seeds.
        /// </summary>
        private const int RANDOM_SEED_MAX = int.MaxValue;

        /// <summary>
        /// Short UI wait and network-quality refresh interval, which _tmpTimer and
        /// _netQualityRefreshTimer count against.
        /// </summary>
        private const float CHANGE_UI_WAIT_TIME = 0.1f;
        private const float NET_QUALITY_REFRESH_INTERVAL = 2.0f;


        // ===========================================================
        // member variables
        // =========================================================== 

        private int _playerCount;
        /// <summary>
        /// Snapshots and timers for the inner states; _startType records how this clone run was
        /// started.
        /// </summary>
        private int _stationCount;
        private float _tmpTimer;
        private CloneState.START_TYPE _startType;
        private float _netQualityRefreshTimer = 0.0f;

        private FsmSystem _fsm = new FsmSystem();


        // ===========================================================
        // Constructor & Destructor
        // =========================================================== 

        public CloneState(string stateName, GPInternetReadyUI readyUI, GPInetFreeReadyState parentState) : base(stateName, readyUI, parentState)
        {
            // FSMの初期化
            _fsm.init(12);
            // Twelve states are added, which matches the capacity given to init.
            STATE.INIT = _fsm.add(new FsmState("init"));
            STATE.START_CLONE = _fsm.add(new FsmState("startClone", this.entryStartClone, this.execStartClone));
            STATE.WAIT_CLONE = _fsm.add(new FsmState("waitClone", null, this.execWaitClone));
            STATE.DEFERMENT = _fsm.add(new FsmState("deferment", null, this.execDeferment));

            STATE.WAIT_SUB_PROCESS = _fsm.add(new FsmState("waitSubprocess", null, this.execWaitSubProcess));
            // This is the only state here with an exit handler, so leaving it, including the reset
            // to INIT, runs exitWaitSetRoomInfo.
            STATE.WAIT_SET_ROOM_INFO = _fsm.add(new FsmState("waitSetRoomInfo", this.entryWaitSetRoomInfo, this.execWaitSetRoomInfo, this.exitWaitSetRoomInfo));
            STATE.OPEN_ROOM = _fsm.add(new FsmState("openRoom", this.entryOpenRoom, this.execOpenRoom));

            STATE.RETURN_TO_TEAM_SELECT = _fsm.add(new FsmState("returnToTeamSelect", this.entryReturnTeamSelect, null));
            STATE.CLONE_IN_TEAM_SELECT = _fsm.add(new FsmState("cloneInTeamSelect", this.entryCloneTeam, this.execCloneTeam));
            STATE.CLONE_IN_EMBLEM_SELECT = _fsm.add(new FsmState("cloneInEmblemSelect", this.entryCloneEmblem, this.execCloneEmblem));

            STATE.CLONE_IN_CHARACTER_SELECT = _fsm.add(new FsmState("cloneInCharacterSelect", this.entryCloneCharacter, this.execCloneCharacter));
            STATE.END = _fsm.add(new FsmState("end"));

            // 予めTransitionをセットしておく
            _fsm.execute();
        }


        // ===========================================================
        // implement for AbstractState
        // ===========================================================

        public override int curStateIndex 
        { 
            get
            {
                // While room info is being set, the reported state is character selection. Readers
                // comparing state indices therefore treat both steps as the same phase, and the
                // index stays character select until the update ends.
                return _fsm.curStateIndex == STATE.WAIT_SET_ROOM_INFO ? STATE.CLONE_IN_CHARACTER_SELECT : _fsm.curStateIndex;
            }
        }


		// ===========================================================
		// implement for IFsmState.
		// ===========================================================

		/** FSMの起動要求 */
		public override void entry(FsmSystem fsm)
		{
            // Every activation restarts at START_CLONE.
            _fsm.setState(STATE.START_CLONE);
		}

		/** FSM実行 */
		public override FsmSystem.ACTION execute(FsmSystem fsm)
		{
            // 招待状態の確認
            checkInvitation();

            // checkInvitation runs first, so an invitation is handled before the inner state step
            // of the same tick.
            _fsm.execute();
            
            return FsmSystem.ACTION.END;
		}

		/** FSM終了要求 */
		public override void exit(FsmSystem fsm)
		{
            _fsm.setState(STATE.INIT);
            _fsm.execute(); // 初期化要求
            _fsm.execute(); // 状態遷移を更新
        }
    }
}
