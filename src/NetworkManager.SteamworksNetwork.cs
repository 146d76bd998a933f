/*
 * Drives Steam lobby matchmaking and peer-to-peer traffic for NetworkManager: it builds filtered
 * lobby searches, joins, creates and leaves lobbies, and answers membership and ownership
 * questions about the lobby held in _lobbyId. The request methods first check reachability, start
 * a Steamworks call and clear isCompleted on an AsyncState. The Steam callbacks near the end set
 * it back and store the result, so callers poll getRequestLobbyListAsyncState or
 * getLobbyJoinAsyncState. Friend search chains several list searches through
 * onLobbyMatchListResult, then keeps the lobbies whose recorded owner is a direct friend. Update
 * helpers ping members over P2P to measure round-trip time and route incoming packets to
 * NetworkManager.onReceive.
 */
using Steamworks;
using System;
using System.Xml.Serialization;
using UnityEngine;

using System.Text;

using UserData = UserDataManager.UserData;

public partial class NetworkManager : SingletonBaseWithGameObject<NetworkManager>
{
    private partial class SteamworksNetwork
    {
        //!< ロビー検索リクエスト.
        public SteamworksNetwork.Result requestLobbyList(NetworkManager.CreateSessionSetting setting, bool jointMatch = false)
        {
            // checkNetworkConnect overwrites the state's result either way. When offline nothing
            // is sent, isCompleted is left as it was, and the NoConnection result is returned.
            if (checkNetworkConnect(ref _requestLobbyListAsyncState))
            {
                // _setting is kept because onLobbyCreatedResult and requestFriendLobbyList read it
                // later. All the filters below must be added before RequestLobbyList, since Steam
                // applies pending filters to the next list request only.
                _setting = setting;

                // ロビータイプ
                {
                    // バージョン一致フィルター
                    SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBY_VERSION_NUMBER_KEY, LOBBY_VERSION_NUMBER, ELobbyComparison.k_ELobbyComparisonEqual);

                    // 部屋ID一致フィルター
                    SteamMatchmaking.AddRequestLobbyListStringFilter(ROOM_ID_KEY, _setting.getRoomGameInfo.roomId.ToString(), ELobbyComparison.k_ELobbyComparisonEqual);

                    // ゲームモードフィルター
                    SteamMatchmaking.AddRequestLobbyListStringFilter(GAME_MODE_KEY, _setting.getGameMode.ToString(), ELobbyComparison.k_ELobbyComparisonEqual);

                    // A joint search replaces the lobby-type filter with the joint marker plus the
                    // map id. These are the two keys onLobbyCreatedResult writes when _jointMatch
                    // is set, so a joint search finds lobbies created for a joint match on the
                    // same map.
                    if (jointMatch)
                    {
                        // 合流マッチフィルター
                        SteamMatchmaking.AddRequestLobbyListStringFilter(JOINT_LOBBY_KEY, JOINT_LOBBY_VALUE, ELobbyComparison.k_ELobbyComparisonEqual);
                        SteamMatchmaking.AddRequestLobbyListStringFilter(JOINT_MAP_ID_KEY, Convert.ToString(_setting.getRoomGameInfo.getGpMap().mapId), ELobbyComparison.k_ELobbyComparisonEqual);
                    }
                    else
                    {
                        // Game modes not listed here, such as STD_FRIEND and GP_FRIEND, add no
                        // lobby-type filter.
                        switch (setting.getGameMode)
                        {
                            case NetworkManager.GAME_MODE.STD_LEAGUE: SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBY_TYPE_KEY, LOBBY_TYPE_STD_LEAGUE, ELobbyComparison.k_ELobbyComparisonEqual); break;
                            case NetworkManager.GAME_MODE.STD_FREE: SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBY_TYPE_KEY, LOBBY_TYPE_STD_PUBLIC, ELobbyComparison.k_ELobbyComparisonEqual); break;
                            case NetworkManager.GAME_MODE.STD_NUMBER: SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBY_TYPE_KEY, LOBBY_TYPE_STD_ROOM_NUMBER, ELobbyComparison.k_ELobbyComparisonEqual); break;

                            case NetworkManager.GAME_MODE.GP_LEAGUE: SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBY_TYPE_KEY, LOBBY_TYPE_GP_LEAGUE, ELobbyComparison.k_ELobbyComparisonEqual); break;
                            case NetworkManager.GAME_MODE.GP_FREE: SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBY_TYPE_KEY, LOBBY_TYPE_GP_PUBLIC, ELobbyComparison.k_ELobbyComparisonEqual); break;
                            case NetworkManager.GAME_MODE.GP_NUMBER: SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBY_TYPE_KEY, LOBBY_TYPE_GP_NUMBER, ELobbyComparison.k_ELobbyComparisonEqual); break;
                            // GP_JOINT_ROOM looks for GP_PUBLIC lobbies, the same type GP_FREE
                            // uses, but the game-mode filter above still keeps the two apart.
                            case NetworkManager.GAME_MODE.GP_JOINT_ROOM: SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBY_TYPE_KEY, LOBBY_TYPE_GP_PUBLIC, ELobbyComparison.k_ELobbyComparisonEqual); break;
                        }
                    }                    
                }

                // ランダムマッチ検索.
                ELobbyDistanceFilter lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterClose;
                // The match type maps to Steam's distance filter, from Close for BEST to Worldwide
                // for GLOBAL; any other type keeps the Close default set just above.
                switch (_setting.getRandomMatchSettings.type)
                {
                    case NetworkManager.RandomMatchSettings.TYPE.BEST:       lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterClose; break;
                    case NetworkManager.RandomMatchSettings.TYPE.IN_COUNTRY: lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault; break;
                    case NetworkManager.RandomMatchSettings.TYPE.GOOD:       lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterFar; break;
                    case NetworkManager.RandomMatchSettings.TYPE.GLOBAL:     lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide; break;
                }
                SteamMatchmaking.AddRequestLobbyListDistanceFilter(lobbyDistanceFilter);

                // ロビー数
                _lobbyListCount = 0;

                // ロビーリスト検索リクエスト.
				var handle = SteamMatchmaking.RequestLobbyList();
                // The count was reset to zero so getLobbyListCount reports nothing until
                // onLobbyMatchListResult stores the new count. Binding the handle routes the
                // LobbyMatchList_t answer to this call result, and the cleared isCompleted is what
                // callers wait on.
                _onLobbyMatchListCallResult.Set(handle, null);
                _requestLobbyListAsyncState.isCompleted = false;
            }
            // This is returned right away and carries only the reachability outcome, not the
            // search result, which arrives later through the callback.
            return _requestLobbyListAsyncState.result;
        }


        //!< フレンドのみの場合の検索処理.
        public void initFriendSearch(NetworkManager.CreateSessionSetting setting)
        {
            // Arms friend mode and clears both lobby lists and all counters, so a new friend
            // search starts from zero. requestFriendSearch must be called after this to start the
            // first step.
            _setting = setting;
            _friendSearchMode = true;
            _friendSearchLobbyCount = 0;
            _friendSearchLoopCount = 0;
            _lobbyListCount = 0;
            _friendSearchLobbyIdList.Clear();
            _friendSearchAllLobbyIdList.Clear();

            // The maximum is how many list searches requestFriendSearch issues, one per entry in
            // its type arrays. For any other game mode the previous maximum is left in place.
            switch (setting.getGameMode)
            {
                case NetworkManager.GAME_MODE.STD_FRIEND: _friendSearchLoopMaxCount = 2; break;
                case NetworkManager.GAME_MODE.GP_FRIEND:  _friendSearchLoopMaxCount = 3; break;
            }
        }


        //!< フレンド検索.
        public SteamworksNetwork.Result requestFriendSearch()
        {
            NetworkManager.SteamworksNetwork.Result result = new SteamworksNetwork.Result();
            // Entry i of a lobby-type list pairs with entry i of the matching game-mode list, and
            // _friendSearchLoopCount picks the pair. Each list therefore needs at least
            // _friendSearchLoopMaxCount entries.
            string[] lobbyTypeList = {
                LOBBY_TYPE_STD_PUBLIC,
                LOBBY_TYPE_STD_ONLY_FRIEND
            };

            string[] gpLobbyTypeList = {
                LOBBY_TYPE_GP_PUBLIC,
                LOBBY_TYPE_GP_FRIEND,
                LOBBY_TYPE_GP_FRIEND
            };

            GAME_MODE[] gameModeTypeList =
            {
                GAME_MODE.STD_FREE,
                GAME_MODE.STD_FRIEND
            };

            GAME_MODE[] gpGameModeTypeList =
            {
                GAME_MODE.GP_FREE,
                GAME_MODE.GP_FRIEND,
                GAME_MODE.GP_JOINT_ROOM
            };

            // Example for STD_FRIEND (max 2): call 1 searches STD_PUBLIC lobbies in STD_FREE mode
            // and call 2 searches STD_ONLY_FRIEND lobbies in STD_FRIEND mode. Call 3, made from
            // onLobbyMatchListResult, finds the count reached, leaves friend mode and marks the
            // list request complete.
            if (_friendSearchMode)
            {
                if (_friendSearchLoopMaxCount > _friendSearchLoopCount)
                {
                    // Only the two friend modes issue a search. Any other mode still advances the
                    // counter and returns the default Result.
                    switch (_setting.getGameMode)
                    {
                        case NetworkManager.GAME_MODE.STD_FRIEND: result = requestFriendLobbyList(lobbyTypeList[_friendSearchLoopCount], gameModeTypeList[_friendSearchLoopCount]); break;
                        case NetworkManager.GAME_MODE.GP_FRIEND:  result = requestFriendLobbyList(gpLobbyTypeList[_friendSearchLoopCount], gpGameModeTypeList[_friendSearchLoopCount]); break;
                    }
                    ++_friendSearchLoopCount;
                }
                else
                {
                    _friendSearchMode = false;
                    _requestLobbyListAsyncState.isCompleted = true;
                }
            }
            else
            {

                // Outside friend mode there is nothing to chain, so the request is simply reported
                // complete.
                _requestLobbyListAsyncState.isCompleted = true;
            }

            return result;
        }


        //!< フレンド検索リクエストロビーデータ.
        public SteamworksNetwork.Result friendRequestLobbyData()
        {
            // Walks the lobbies of the last list search one per call and asks Steam for each
            // lobby's metadata. onLobbyDataUpdate signals the end of each fetch through
            // _lobbyDataRequestAsyncState.
            if (!checkNetworkConnect(ref _requestLobbyListAsyncState))
            {
                return _requestLobbyListAsyncState.result;
            }

            // _lobbyListCount holds the match count of the latest search only. In friend mode it
            // covers the lobbies from the final step, not every entry in
            // _friendSearchAllLobbyIdList.
            if (_lobbyListCount > _friendSearchLobbyCount)
            {
                Steamworks.CSteamID id = SteamMatchmaking.GetLobbyByIndex(_friendSearchLobbyCount);
                SteamMatchmaking.RequestLobbyData(id);
                _lobbyDataRequestAsyncState.isCompleted = false;
                ++_friendSearchLobbyCount;
            }
            else
            {
                // Once every index has been requested, the data state is marked complete with no
                // request outstanding.
                _lobbyDataRequestAsyncState.isCompleted = true;
            }

            // This returns the list state's result, which checkNetworkConnect has just set to OK.
            return _requestLobbyListAsyncState.result;
        }


        //!< フレンドの所属しているロビーを検索.
        public void createFriendLobbyDataList()
        {
            // Keeps the lobbies whose owner, as written under LOBBY_OWNER_ID by
            // onLobbyCreatedResult, is an immediate friend of the local user. Results are appended
            // to the list, and initFriendSearch is what clears it.
            for (int i = 0; i < _friendSearchAllLobbyIdList.Count; ++i)
            {
                CSteamID lobbyId = _friendSearchAllLobbyIdList[i];
                // The owner is stored as the decimal string of the 64-bit Steam ID, so
                // Convert.ToUInt64 parses it back into a CSteamID.
                CSteamID ownerId = new CSteamID(Convert.ToUInt64(SteamMatchmaking.GetLobbyData(lobbyId, LOBBY_OWNER_ID)));

                bool isFriend = false;
                
                // フレンド検索.
                for(int j=0;j< SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate); ++j)
                {
                    CSteamID friendId = SteamFriends.GetFriendByIndex(j, EFriendFlags.k_EFriendFlagImmediate);
                    // The friend count is queried again on every inner pass, and the first match
                    // ends the scan.
                    if( friendId == ownerId)
                    {
                        isFriend = true;
                        break;
                    }
                }

                // フレンドがいる場合は配列に登録.
                if (isFriend)
                {
                    _friendSearchLobbyIdList.Add(lobbyId);
                }
            }
        }


        //!< ロビー検索リクエスト（フレンド検索用）.
        public SteamworksNetwork.Result requestFriendLobbyList(string lobbyType, NetworkManager.GAME_MODE gameMode)
        {
            // Uses the same filter setup as requestLobbyList, except that the lobby type and game
            // mode come from the current friend-search step and there is no room-id filter. The
            // result reaches onLobbyMatchListResult, which in friend mode chains the next step.
            if (checkNetworkConnect(ref _requestLobbyListAsyncState))
            {
                // バージョン一致フィルター
                SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBY_VERSION_NUMBER_KEY, LOBBY_VERSION_NUMBER, ELobbyComparison.k_ELobbyComparisonEqual);

                // ゲームモードフィルター
                SteamMatchmaking.AddRequestLobbyListStringFilter(GAME_MODE_KEY, gameMode.ToString(), ELobbyComparison.k_ELobbyComparisonEqual);

                // ロビーフィルター
                SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBY_TYPE_KEY, lobbyType, ELobbyComparison.k_ELobbyComparisonEqual);

                // ランダムマッチ検索.
                ELobbyDistanceFilter lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterClose;
                switch (_setting.getRandomMatchSettings.type)
                {
                    case NetworkManager.RandomMatchSettings.TYPE.BEST:       lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterClose; break;
                    case NetworkManager.RandomMatchSettings.TYPE.IN_COUNTRY: lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault; break;
                    case NetworkManager.RandomMatchSettings.TYPE.GOOD:       lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterFar; break;
                    case NetworkManager.RandomMatchSettings.TYPE.GLOBAL:     lobbyDistanceFilter = ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide; break;
                }
                SteamMatchmaking.AddRequestLobbyListDistanceFilter(lobbyDistanceFilter);

                // ロビーリスト検索リクエスト（フレンド用）.
                var handle = SteamMatchmaking.RequestLobbyList();
                _onLobbyMatchListCallResult.Set(handle, null);
                _requestLobbyListAsyncState.isCompleted = false;
            }
            return _requestLobbyListAsyncState.result;
        }


        //!< ロビー検索リクエスト非同期状態.
        public SteamworksNetwork.AsyncState getRequestLobbyListAsyncState()
        {
            // This is the state polled to see whether a list search, including a whole chained
            // friend search, has finished.
            return _requestLobbyListAsyncState;
        }


        //!< ロビー参加リクエスト.
        public SteamworksNetwork.Result joinLobbyAsync(int lobbyIndex, CSteamID joinLobbyId, bool jointMatch)
        {
            // Once the reachability check passes, _jointMatch is stored because
            // onLobbyCreatedResult and onLobbyChatUpdate read it later.
            if (checkNetworkConnect(ref _lobbyJoinAsyncState))
            {
                _jointMatch = jointMatch;

                // 通常ロビー参加.
                Steamworks.CSteamID id = CSteamID.Nil;
                // An index of -1 means a direct join: the given id, or the first lobby of the last
                // search when that id is Nil. Any other index selects from the friend-filtered
                // list and must be below getFriendLobbyListCount.
                if (lobbyIndex == -1)
                {
                    if( joinLobbyId == CSteamID.Nil )
                    {
                        id = SteamMatchmaking.GetLobbyByIndex(0);
                    }
                    else
                    {
                        id = joinLobbyId;
                    }
                }
                else // フレンド参加.
                {
                    id = _friendSearchLobbyIdList[lobbyIndex];
                }


                // ロビー入場リクエスト.
                if (id != CSteamID.Nil)
                {
                    // ロビー参加メンバーIDリストを初期化する
                    NetworkManager.getInstance().clearMemberIdTable();

                    // If id were still Nil, nothing would be requested and isCompleted would stay
                    // unchanged. Here the member table has already been cleared, so members of a
                    // previous lobby do not carry over, and the join is then bound to
                    // _onLobbyEnterCallResult and marked pending.
                    _joinLobbyHandle = SteamMatchmaking.JoinLobby(id);
                    _onLobbyEnterCallResult.Set(_joinLobbyHandle, null);
                    _lobbyJoinAsyncState.isCompleted = false;
                }
            }
            return _lobbyJoinAsyncState.result;
        }


        //!< ロビー参加状態.
        public SteamworksNetwork.AsyncState getLobbyJoinAsyncState()
        {
            return _lobbyJoinAsyncState;
        }

        //!< ロビー切断.
        public SteamworksNetwork.Result disconnectLobby()
        {
            // With no current lobby, only the create state below is touched.
            if (_lobbyId != CSteamID.Nil)
            {
                // ロビーから出る
                int lobbyMemberCount = this.getLobbyMemberCount();
                // Every member Steam reports, the local user included, is removed from
                // NetworkManager and has its P2P session closed before the lobby itself is left.
                for (int i = 0; i < lobbyMemberCount; ++i)
                {
                    CSteamID id = this.getLobbyMemberByIndex(i);
                    if (id != CSteamID.Nil)
                    {
                        // ロビーリストから消去
                        NetworkManager.getInstance().removeMember(id);

                        // p2pの切断
                        SteamNetworking.CloseP2PSessionWithUser(id);
                    }
                }
                SteamMatchmaking.LeaveLobby(_lobbyId);
                _lobbyId = CSteamID.Nil;
            }

            // 非同期Asyncリクエスト情報を強制的に設定.
            _createLobbyAsyncState.isCompleted = true;
            // The create state is forced to complete with OK whether or not a lobby was left, and
            // that result is what this returns.
            _createLobbyAsyncState.result.resultValue = EResult.k_EResultOK;

            return _createLobbyAsyncState.result;
        }


        //!< ロビー人数取得.
        public int getLobbyMemberCount()
        {
            int memberCount = 0;

            if (_lobbyId != Steamworks.CSteamID.Nil)
            {
                // ロビー参加者リストを取得する.
                memberCount = SteamMatchmaking.GetNumLobbyMembers(_lobbyId);
            }

            return memberCount;
        }


        //!< ロビーID取得.
        public CSteamID getLobbyByIndex(int index)
        {
            Steamworks.CSteamID id = CSteamID.Nil;
            // Indexes the results of the last lobby search, not the members of the current lobby.
            // It returns Nil when no lobby is held, even if a search has results.
            if (_lobbyId != Steamworks.CSteamID.Nil)
            {
                id = SteamMatchmaking.GetLobbyByIndex(index);
            }
            return id;
        }


        //!< 見つけたロビー数での人数取得.
        public int getLobbyListCount()
        {
            return _lobbyListCount;
        }


        //!< 見つけたフレンドロビー数での人数取得.
        public int getFriendLobbyListCount()
        {
            // Counts the lobbies kept by createFriendLobbyDataList, which is the range
            // joinLobbyAsync accepts for a non-negative index.
            return _friendSearchLobbyIdList.Count;
        }


        //!< メンバーID取得.
        public CSteamID getLobbyMemberByIndex(int index)
        {
            CSteamID id = CSteamID.Nil;

            if (_lobbyId != Steamworks.CSteamID.Nil)
            {
                id = SteamMatchmaking.GetLobbyMemberByIndex(_lobbyId, index);
            }

            return id;
        }


        //!< メンバーインデックス取得.
        public int getLobbyMemberIndex(CSteamID id)
        {
            // A result of -1 means no lobby is held or the id is not a current member.
            // updateReadPacket drops packets from any sender that gets -1.
            int memberIndex = -1;
            if (_lobbyId != Steamworks.CSteamID.Nil)
            {
                for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(_lobbyId); ++i)
                {
                    if (id == this.getLobbyMemberByIndex(i))
                    {
                        memberIndex = i;
                        break;
                    }
                }
            }
            return memberIndex;
        }


        //!< ロビーオーナー取得.
        public CSteamID getLobbyOwner()
        {
            Steamworks.CSteamID id = CSteamID.Nil;

            if (_lobbyId != Steamworks.CSteamID.Nil)
            {
                id = SteamMatchmaking.GetLobbyOwner(_lobbyId);
            }

            return id;
        }


        //!< ロビーメンバーIDか？.
        public bool isLobbyMemberId(CSteamID id)
        {
            bool isLobbyMemberId = false;
            if (_lobbyId != Steamworks.CSteamID.Nil)
            {
                for (int i = 0; i < this.getLobbyMemberCount(); ++i)
                {
                    if (id == this.getLobbyMemberByIndex(i))
                    {
                        isLobbyMemberId = true;
                        break;
                    }
                }
            }
            return isLobbyMemberId;
        }


        //!< 自分のIDか？.
        public bool isMe(CSteamID id)
        {
            bool isMe = false;

            // Compares against SteamUser directly, whereas isOwner() gets the local id through
            // SteamManager.
            if (id == SteamUser.GetSteamID())
            {
                isMe = true;
            }

            return isMe;
        }


        //!< ロビーのオーナーか？.
        public bool isOwner()
        {
            bool isOwner = false;
            if (_lobbyId != Steamworks.CSteamID.Nil)
            {
                Steamworks.CSteamID ownerId = SteamMatchmaking.GetLobbyOwner(_lobbyId);
                if (SteamManager.getInstance().getSteamID() == ownerId)
                {
                    isOwner = true;
                }
            }
            return isOwner;
        }


        //!< ロビーオーナーか？.
        public bool isOwner(CSteamID id)
        {
            bool isOwner = false;
            if (_lobbyId != Steamworks.CSteamID.Nil)
            {
                Steamworks.CSteamID ownerId = SteamMatchmaking.GetLobbyOwner(_lobbyId);
                if (id == ownerId)
                {
                    isOwner = true;
                }
            }
            return isOwner;
        }


        //!< 入室中のロビーIDを取得.
        public CSteamID getLobbyId()
        {
            return _lobbyId;
        }


        //!< 合流マッチを抜けてロビーIDを元のIDに戻す.
        public void jointLobbyLeave()
        {
            // Acts only after onLobbyCreatedResult has saved a non-Nil _oldLobbyId while creating
            // a joint lobby; otherwise nothing happens.
            if (_lobbyId != CSteamID.Nil && _oldLobbyId != CSteamID.Nil)
            {
                // 合流ロビーを退出.
                SteamMatchmaking.LeaveLobby(_lobbyId);

                // クライアント側のロビーIDを元に戻す.
                _lobbyId = _oldLobbyId;
                // Clearing _oldLobbyId makes a second call do nothing and makes the old-lobby
                // getters below report 0 and Nil.
                _oldLobbyId = CSteamID.Nil;
            }
        }


        //!< 古いロビーIDの取得.
        public CSteamID getOldLobbyId()
        {
            return _oldLobbyId;
        }


        //!< 古いロビーの参加者数.
        public int getOldLobbyMemberCount()
        {
            int memberCount = 0;

            if (_oldLobbyId != Steamworks.CSteamID.Nil)
            {
                // ロビー参加者リストを取得する.
                memberCount = SteamMatchmaking.GetNumLobbyMembers(_oldLobbyId);
            }

            return memberCount;
        }


        //!< 古いロビーIDからのindex取得.
        public CSteamID getOldLobbyMemberByIndex(int index)
        {
            CSteamID id = CSteamID.Nil;

            if (_oldLobbyId != Steamworks.CSteamID.Nil)
            {
                id = SteamMatchmaking.GetLobbyMemberByIndex(_oldLobbyId, index);
            }

            return id;
        }


        //!< 合流ロビーIDからのmember取得.
        public int getJointLobbyMemberCount()
        {
            int memberCount = 0;

            // The joint lobby is taken to be the first result of the last search. The count check
            // keeps GetLobbyByIndex from being called on an empty result list and gives 0 instead.
            if (this.getLobbyListCount() > 0)
            {
                Steamworks.CSteamID lobbyId = SteamMatchmaking.GetLobbyByIndex(0);
                memberCount = SteamMatchmaking.GetNumLobbyMembers(lobbyId);
            }

            return memberCount;
        }

        //!< 合流マッチのlobbyIdを取得 (joinIDのみ取得、エラー防止).
        public CSteamID getJointLobbyId()
        {
            CSteamID id = CSteamID.Nil;

            // Same rule as above: Nil when the last search matched nothing, otherwise result 0.
            if (this.getLobbyListCount() > 0)
            {
                id = SteamMatchmaking.GetLobbyByIndex(0);
            }

            return id;
        }


        //!< Ping更新.
        private void updatePing()
        {
            // Pings go out about every 3 seconds of accumulated deltaTime. A member still waiting
            // for a pong is skipped until 3 seconds have passed since its last ping.
            if (_nextPing >= 3f)
            {
                // Overshoot past 3 seconds is dropped rather than carried over. The interval uses
                // scaled Time.deltaTime while the RTT below uses unscaled time, so the ping
                // interval follows Time.timeScale.
                _nextPing = 0.0f;

                NetworkManager.Member[] memberList = NetworkManager.getInstance().getMember();
                foreach (NetworkManager.Member member in memberList)
                {
                    // Example: a member pinged at 10.0 s with no pong yet is skipped in a round at
                    // 12.0 s and pinged again in the first round at 13.0 s or later.
                    if (member == null || (member._steamPing._waitingForPong && Time.unscaledTime - member._steamPing._lastPingTime < 3f) || member.IsMe)
                    {
                        continue;
                    }

                    // The send time is stamped before sending so that handlePingReservedPacket can
                    // measure RTT from it.
                    member._steamPing._lastPingTime = Time.unscaledTime;
                    member._steamPing._waitingForPong = true;

                    byte[] b = System.Text.Encoding.ASCII.GetBytes(FUSE_PING);
                    // Pings are sent unreliably. If a ping or its pong is lost, _waitingForPong
                    // stays true until the member is pinged again after 3 seconds.
                    SteamNetworking.SendP2PPacket(member.RoomMemberId, b, (uint)b.Length, EP2PSend.k_EP2PSendUnreliable);
                }
            }
            else
            {
                _nextPing += Time.deltaTime;
            }
        }


        //!< パケットがNetworkManager管理内部透過か？　trueならNetworkManager管理内部透過.
        private bool isPingReservedPacket(byte[] b)
        {
            string text = System.Text.Encoding.ASCII.GetString(b);
            // The whole packet is decoded as ASCII and compared to the two markers, so a packet
            // counts only if its entire payload equals a marker. An application payload with
            // exactly those bytes would also be taken here.
            return text == FUSE_PING || text == FUSE_PONG;
        }

        //!< パケットがNetworkManager管理内部透過の処理.
        private void handlePingReservedPacket(byte[] b, CSteamID id)
        {
            string text = System.Text.Encoding.ASCII.GetString(b);
            
            // 相手から Pingが来たらPongを返す
            if (text == FUSE_PING)
            {
                // A ping is answered at once with an unreliable pong to the sender, with no member
                // lookup.
                byte[] replyBytes = System.Text.Encoding.ASCII.GetBytes(FUSE_PONG);
                SteamNetworking.SendP2PPacket(id, replyBytes, (uint)replyBytes.Length, EP2PSend.k_EP2PSendUnreliable);
            }

            // Pongが来たらRTTを計算
            if (text == FUSE_PONG)
            {
                NetworkManager.Member member = NetworkManager.getInstance().getMemberSteamId(id);
                if (member != null)
                {
                    // 初回のPongは捨てる.
                    if (member._steamPing._allow)
                    {
                        // RTT example: a ping stamped at 10.000 s and a pong read at 10.080 s give
                        // 80 ms, minus 32 gives 48. A pong at 10.020 s gives 20 - 32 = -12, which
                        // is clamped to 0. Pongs carry no id, so the time is always measured from
                        // the latest _lastPingTime.
                        var rttSeconds = Time.unscaledTime - member._steamPing._lastPingTime;
                        var rttMilliSeconds = (int)(rttSeconds * 1000.0f);

                        // Pingから内部処理分の時間を省く
                        rttMilliSeconds -= 32;
                        if (rttMilliSeconds < 0)
                        {
                            // マイナス値にはしない
                            rttMilliSeconds = 0;
                        }
                        member._steamPing._currentRTT = rttMilliSeconds;
                        member._steamPing._waitingForPong = false;
                        member.IsConnection = true;
                    }
                    else
                    {
                        // Setting _allow here means every later pong is measured and sets
                        // IsConnection.
                        member._steamPing._allow = true;
                        member._steamPing._waitingForPong = false;
                    }
                }
            }
        }


        //!< パケット読み込み更新.
        private void updateReadPacket()
        {
            UInt32 dataSize = 0;
            // Drains every queued packet in one call. IsP2PPacketAvailable reports the next
            // packet's size, which is used to size a fresh buffer.
            while (SteamNetworking.IsP2PPacketAvailable(out dataSize))
            {
                var buffer = new byte[dataSize];
                CSteamID id;
                // ReadP2PPacket writes the actual byte count back into dataSize, and that is the
                // length handed to onReceive. A failed read drops the packet.
                if (SteamNetworking.ReadP2PPacket(buffer, dataSize, out dataSize, out id))
                {
                    // Packets from anyone outside the current lobby are still read, then
                    // discarded, so they do not stay queued.
                    if (getLobbyMemberIndex(id) != -1)
                    {
                        if (isPingReservedPacket(buffer))
                        {
                            handlePingReservedPacket(buffer, id);
                        }
                        else
                        {
                            NetworkManager networkManager = NetworkManager.getInstance();
                            networkManager.onReceive(id, buffer, (int)dataSize);
                        }
                    }
                }
            }
        }


        //!< ネットワーク接続確認.
        private bool checkNetworkConnect(ref SteamworksNetwork.AsyncState asyncState)
        {
            bool connectFlag = false;

            // ネットワーク確認.
            NetworkReachability reach = Application.internetReachability;
            // Only Unity's reachability is checked. The result is overwritten on every call, so an
            // earlier NoConnection is cleared once reachability returns, and isCompleted is never
            // touched here.
            if (reach == NetworkReachability.NotReachable)
            {
                asyncState.result.resultValue = EResult.k_EResultNoConnection;
                asyncState.result.errorType = NetworkManager.ERROR_TYPE.LOST_CONNECT;
                connectFlag = false;
            }
            else
            {
                asyncState.result.resultValue = EResult.k_EResultOK;
                asyncState.result.errorType = NetworkManager.ERROR_TYPE.NONE;
                connectFlag = true;
            }

            return connectFlag;
        }


        //!< ロビー作成正常処理.
        private void onLobbyCreatedResult(LobbyCreated_t pCallback, bool bIOFailure)
        {
            // Steam's result code is stored as it arrives.
            _createLobbyAsyncState.isCompleted = true;
            _createLobbyAsyncState.result.resultValue = pCallback.m_eResult;

            if (_jointMatch)
            {
                // In a joint match, the lobby being left behind is remembered before _lobbyId is
                // overwritten, and jointLobbyLeave later restores it.
                _oldLobbyId = _lobbyId;
            }

            _lobbyId = (CSteamID)pCallback.m_ulSteamIDLobby;

            //! ロビーバージョンを記録
            SteamMatchmaking.SetLobbyData(_lobbyId, LOBBY_VERSION_NUMBER_KEY, LOBBY_VERSION_NUMBER);

            //! 部屋情報を記録.
            byte[] appData = new byte[NetworkManager.ROOM_DATA_MAX];
            // Room info is serialized into a fixed ROOM_DATA_MAX buffer and Base64-encoded,
            // because lobby data values are strings.
            _setting.getRoomGameInfo.serializeAppData(ref appData);
            string lobbyData = Convert.ToBase64String(appData);
            SteamMatchmaking.SetLobbyData(_lobbyId, ROOM_GAME_INFO_KEY, lobbyData);

            // 部屋番号を設定.
            SteamMatchmaking.SetLobbyData(_lobbyId, ROOM_ID_KEY, _setting.getRoomGameInfo.roomId.ToString());

            // ゲームの設定.
            SteamMatchmaking.SetLobbyData(_lobbyId, GAME_MODE_KEY, _setting.getGameMode.ToString());

            // オーナーIDを記録する.
            SteamMatchmaking.SetLobbyData(_lobbyId, LOBBY_OWNER_ID, SteamManager.getInstance().getSteamID().ToString());

            // ロビータイプを記録する.
            string lobbyTypeString = string.Empty;
            // These keys mirror the search filters. GP friend and team-friend rooms share
            // LOBBY_TYPE_GP_FRIEND, and GP room-number and team-number rooms share
            // LOBBY_TYPE_GP_NUMBER, so one search finds both kinds. An unlisted room type writes
            // an empty string.
            switch (_setting.getRoomGameInfo.roomType)
            {
                case NetworkManager.RoomGameInfo.ROOM_TYPE.STD_PUBLIC: lobbyTypeString = LOBBY_TYPE_STD_PUBLIC; break;
                case NetworkManager.RoomGameInfo.ROOM_TYPE.STD_ROOM_NUMBER: lobbyTypeString = LOBBY_TYPE_STD_ROOM_NUMBER; break;
                case NetworkManager.RoomGameInfo.ROOM_TYPE.STD_ONLY_FRIEND: lobbyTypeString = LOBBY_TYPE_STD_ONLY_FRIEND; break;
                case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_PUBLIC: lobbyTypeString = LOBBY_TYPE_GP_PUBLIC; break;
                case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_ONLY_FRIEND: lobbyTypeString = LOBBY_TYPE_GP_FRIEND; break;
                case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_FRIEND: lobbyTypeString = LOBBY_TYPE_GP_FRIEND; break;
                case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_ROOM_NUMBER: lobbyTypeString = LOBBY_TYPE_GP_NUMBER; break;
                case NetworkManager.RoomGameInfo.ROOM_TYPE.GP_TEAM_NUMBER: lobbyTypeString = LOBBY_TYPE_GP_NUMBER; break;
                case NetworkManager.RoomGameInfo.ROOM_TYPE.SYSTEM:
                    // SYSTEM rooms are tagged as league lobbies by game mode: STD_LEAGUE gives the
                    // standard league type, and every other mode gives the GP league type.
                    if (_setting.getGameMode == GAME_MODE.STD_LEAGUE)
                    {
                        lobbyTypeString = LOBBY_TYPE_STD_LEAGUE;
                    }else
                    {
                        lobbyTypeString = LOBBY_TYPE_GP_LEAGUE;
                    }
                    break;
            }
            SteamMatchmaking.SetLobbyData(_lobbyId, LOBBY_TYPE_KEY, lobbyTypeString);

            // 合流マッチ対応
            if (_jointMatch)
            {
                SteamMatchmaking.SetLobbyData(_lobbyId, JOINT_LOBBY_KEY, JOINT_LOBBY_VALUE);
                SteamMatchmaking.SetLobbyData(_lobbyId, JOINT_MAP_ID_KEY, Convert.ToString(_setting.getRoomGameInfo.getGpMap().mapId));
            }

            // ロビーデータリクエスト.
            SteamMatchmaking.RequestLobbyData(_lobbyId);

            // 自身をロビーメンバー登録.
            NetworkManager.getInstance().addMember(SteamUser.GetSteamID(), false);
        }


        //!< ロビーデータアップデート処理.
        private void onLobbyDataUpdate(LobbyDataUpdate_t pCallback)
        {
            // 非同期状態を設定.
            _lobbyDataRequestAsyncState.isCompleted = true;
            // m_bSuccess is a byte, and any nonzero value counts as success. Every lobby data
            // update completes the state, including the one triggered by the RequestLobbyData in
            // onLobbyCreatedResult.
            if (Convert.ToBoolean(pCallback.m_bSuccess))
            {
                _lobbyDataRequestAsyncState.result.resultValue = EResult.k_EResultOK;
            }
            else
            {
                _lobbyDataRequestAsyncState.result.resultValue = EResult.k_EResultFail;
            }
        }


        //!< ロビー更新処理.
        private void onLobbyChatUpdate(LobbyChatUpdate_t pCallback)
        {
            // The state change is a bit mask, so entry and leave are tested separately with &
            // rather than with equality.
            EChatMemberStateChange changedState = (EChatMemberStateChange)pCallback.m_rgfChatMemberStateChange;

            // ロビー参加.
            if ((changedState & EChatMemberStateChange.k_EChatMemberStateChangeEntered) == EChatMemberStateChange.k_EChatMemberStateChangeEntered)
            {
                // 最新のロビーメンバー一覧を取得する.
                for (int i = 0; i < this.getLobbyMemberCount(); ++i)
                {
                    // On any entry, the whole current member list is passed to addMember again
                    // with the _jointMatch flag, not just the newcomer.
                    NetworkManager.getInstance().addMember(this.getLobbyMemberByIndex(i), _jointMatch);
                }

                SteamNetworking.CloseP2PSessionWithUser((CSteamID)pCallback.m_ulSteamIDUserChanged);
            }

            // ロビー脱退.
            if ((changedState & EChatMemberStateChange.k_EChatMemberStateChangeLeft) == EChatMemberStateChange.k_EChatMemberStateChangeLeft)
            {
                // Unlike the entry branch, a leave is handled only for the lobby in _lobbyId, so a
                // departure from another lobby removes no member.
                if (_lobbyId.m_SteamID == pCallback.m_ulSteamIDLobby)
                {
                    NetworkManager.getInstance().removeMember((CSteamID)pCallback.m_ulSteamIDUserChanged);
                }
            }
        }


        //!< ロビー一覧取得結果.
        private void onLobbyMatchListResult(LobbyMatchList_t pCallback, bool bIOFailure)
        {
            // The count is stored before completion is flagged, so a poller that sees completion
            // also sees the count. On an IO failure the result is Fail, but the count is still
            // taken from the callback.
            _lobbyListCount = (int)pCallback.m_nLobbiesMatching;

            _requestLobbyListAsyncState.isCompleted = true;
            if (Convert.ToBoolean(bIOFailure))
            {
                _requestLobbyListAsyncState.result.resultValue = EResult.k_EResultFail;
            }
            else
            {
                _requestLobbyListAsyncState.result.resultValue = EResult.k_EResultOK;
            }

            // In friend mode, this search's lobbies are appended to the full list. The state goes
            // back to pending before requestFriendSearch starts the next step, and it is marked
            // complete only when the steps run out.
            if (_friendSearchMode)
            {
                // フレンド用リストを作っておく.
                for (int i = 0; i < _lobbyListCount; ++i)
                {
                    CSteamID id = SteamMatchmaking.GetLobbyByIndex(i);
                    _friendSearchAllLobbyIdList.Add(id);
                }

                _requestLobbyListAsyncState.isCompleted = false;

                requestFriendSearch();

            }
        }


        //!< ロビー入場正常処理.
        private void onLobbyEnter(LobbyEnter_t pCallback)
        {
            // Only the lobby id is recorded on entry. This handler adds no members and does not
            // touch _lobbyJoinAsyncState.
            _lobbyId = (CSteamID)pCallback.m_ulSteamIDLobby;
        }
    };
}
