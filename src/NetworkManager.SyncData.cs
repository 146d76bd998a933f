/*
 * Handles Steam lobby and P2P callbacks and the per-frame data exchange of a networked match. A
 * lobby entry result fills an AsyncState and registers every lobby member, and a P2P session
 * request marks a lobby member as connected. SyncSendData keeps per-player input, ready info and
 * host settings in fixed slots with bit ids 0 to 8. It pushes only the slots whose bits are set in
 * a mask into the shared Synchronizer. SyncRecieveData pulls the same slots back and answers
 * queries only for ids present in the last receive. SyncState owns the send buffer, an array of
 * receive buffers, the Synchronizer, an InputDelayController that raises input delay while drops
 * persist, and a seven-state machine; init must run before the Synchronizer is used.
 */
using System;
using UnityEngine;
using Steamworks;

public partial class NetworkManager : SingletonBaseWithGameObject<NetworkManager> {
	private partial class SteamworksNetwork {
		/// <summary>
		/// ロビーに参加した.
		/// </summary>
		private void onLobbyEnterResult( LobbyEnter_t pCallback, bool bIOFailure ) {
			// On a rematch the current lobby id is kept as the old one before being replaced; the
			// new id is stored whatever the response, even on failure.
			if( _jointMatch ) {
				_oldLobbyId = _lobbyId;
			}
			_lobbyId	= new CSteamID( pCallback.m_ulSteamIDLobby );

			// The first if/else gives a coarse OK or fail, and the switch below refines it with an
			// error type.
			_lobbyJoinAsyncState.isCompleted = true;
			if( pCallback.m_EChatRoomEnterResponse == ( uint )EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess ) {
				_lobbyJoinAsyncState.result.resultValue = EResult.k_EResultOK;
			} else {
				_lobbyJoinAsyncState.result.resultValue = EResult.k_EResultFail;
			}

			switch( ( EChatRoomEnterResponse )pCallback.m_EChatRoomEnterResponse ) {
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess:
				_lobbyJoinAsyncState.result.resultValue = EResult.k_EResultOK;
				_lobbyJoinAsyncState.result.errorType = ERROR_TYPE.NONE;
				break;
			// 満員.
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed:
			// NotAllowed is reported the same as a full room, as ROOM_MAX, and returns before any
			// member is registered.
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseFull:
				_lobbyJoinAsyncState.result.resultValue = EResult.k_EResultFail;
				_lobbyJoinAsyncState.result.errorType = ERROR_TYPE.ROOM_MAX;
				return;
			// その他エラー.
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist:
			// These failures map to UNKNOWN and return early too, so the member list is left as it
			// was.
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseError:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseBanned:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseLimited:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseClanDisabled:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseCommunityBan:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseMemberBlockedYou:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseYouBlockedMember:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseRatelimitExceeded:
				_lobbyJoinAsyncState.result.resultValue = EResult.k_EResultFail;
				_lobbyJoinAsyncState.result.errorType = ERROR_TYPE.UNKNOWN;
				return;
			}

			
			// 再試合の場合、メンバー情報をクリアしておく.
			if( _jointMatch ) {
				// Reached only after a success; a rematch drops the previous member list before
				// the lobby is re-added, so no stale members remain.
				NetworkManager.getInstance().clearMember();
			}

			
			// メンバー情報を登録.
			for( int i = 0; i < getLobbyMemberCount(); i++ ) {	
				// The member count is re-read on each pass; each member is added with the rematch
				// flag.
				NetworkManager.getInstance().addMember( getLobbyMemberByIndex( i ), _jointMatch );	//ロビー内の全員
			}
		}

		/// <summary>
		/// ロビーからのお誘いイベント
		/// </summary>
		private void onLobbyInvite( LobbyInvite_t pCallback ) {
		}

		/// <summary>
		/// 通信用のSessionRequest.
		/// </summary>
		private void OnP2PSessionRequest( P2PSessionRequest_t pCallback ) {
			// チャットのように誰からでも受信するならば、絶対Acceptでいいです
			// しかし、本気でセキュリティ対策するなら、ロビーの全プレイヤー以外を弾くべき
			SteamNetworking.AcceptP2PSessionWithUser( pCallback.m_steamIDRemote );

			// ロビーに参加しているか.
			int memberIndex = getLobbyMemberIndex( pCallback.m_steamIDRemote );
			// A session from someone outside the lobby (index -1) stays accepted but is not marked
			// as a connected member.
			if( memberIndex == -1 ) {
				return;
			}

			NetworkManager.getInstance().setMemberIsConnection( pCallback.m_steamIDRemote, true );
		}
		private void OnP2PSessionConnectFail( P2PSessionConnectFail_t pCallback ) {
		}


		// 結果.
		public struct Result {
			/// <summary>
			/// default(Result) holds the zero EResult, which is not k_EResultOK, so NONE reports
			/// IsFailure() as true.
			/// </summary>
			public static readonly Result NONE = default(Result);
			private EResult _resultValue;
			private ERROR_TYPE _errorType;

			public EResult resultValue {
				get { return _resultValue; }
				set { _resultValue = value; }
			}

			public ERROR_TYPE errorType {
				get { return _errorType; }
				set { _errorType = value; }
			}

			/// <summary>
			/// Success depends on resultValue alone; errorType is not consulted.
			/// </summary>
			public bool IsSuccess() {
				return (_resultValue == EResult.k_EResultOK );
			}
			public bool IsFailure() {
				return !IsSuccess();
			}

			public void Trace() {
			}
		}


		// 非同期結果.
		public struct AsyncState
		{
			/// <summary>
			/// Set by onLobbyEnterResult in the same call that fills result.
			/// </summary>
			public bool isCompleted;
			public Result result;
		}

		// ping 
		public struct SteamPing {
			public bool  _allow;
			public bool  _waitingForPong;
			public float _lastPingTime;
			public int   _currentRTT;
		}
	}

	// メンバーのデータ.
	private class Member {
		public CSteamID RoomMemberId	= CSteamID.Nil;		// ルームメンバーID.
		public bool IsMe				= false;			// 自分か.
		public bool IsOwner				= false;			// ロビーのオーナーか.
		public bool IsInHostLobby		= false;			// ホスト時にこのメンバーが入っているか.
		public bool IsConnection		= false;			// 通信できていて疎通確認できているか.(これをみてゲーム開始するかのタイミングを図る.)
		public NetworkManager.SteamworksNetwork.SteamPing _steamPing = new NetworkManager.SteamworksNetwork.SteamPing();

		/// <summary>
		/// Returns every field to its initial value so a Member can be reused; _steamPing is a
		/// struct field, so its members are reset in place.
		/// </summary>
		public void clear() {
			RoomMemberId			= CSteamID.Nil;
			IsMe					= false;
			IsOwner					= false;
			IsInHostLobby			= false;
			IsConnection			= false;
			_steamPing._allow		= false;
			_steamPing._currentRTT	= 0;
			_steamPing._lastPingTime= 0.0f;
			_steamPing._waitingForPong = false;
		}
	}




	// 送信データ.
	private class SyncSendData {
		/// <summary>
		/// Pairs a payload with its synchronizer argument; since it is a struct, a slot must be
		/// changed through its array element or field, because a local copy would not write back.
		/// </summary>
		private struct Data<T> where T: struct {
			public T					data;
			public Synchronizer.SetDataArg<T> arg;

			/// <summary>
			/// A slot whose id bit is down is skipped, so its data is neither copied into arg nor
			/// handed on; a mask with bits 0 and 3 up sends only the 1P ready slot and the 1P
			/// battle slot.
			/// </summary>
			public void setData( Bit32 sendIdMask ) {
				int id = arg.GetDataId();
				if( !sendIdMask.isUp( id ) ) {
					return;
				}
				this.arg.SetData( this.data );
				NetworkManager.getInstance().synchronizer.setData<T>( this.arg );
			}
		}

		/// <summary>
		/// Pending delay request, 0 meaning none; send passes it on and then clears it.
		/// </summary>
		private int					_delayChange		= 0;
		private SyncState			_syncState			= null;
		/// <summary>
		/// Three per-player slots each, indexed 0 to 2.
		/// </summary>
		private Data<BattleData>[]	_battleDatas		= { new Data<BattleData>(), new Data<BattleData>(), new Data<BattleData>() };
		private Data<ReadyData>[]	_readyDatas			= { new Data<ReadyData>(), new Data<ReadyData>(), new Data<ReadyData>() };
		private Data<HostData>		_hostData			= new Data<HostData>();
		private Data<MeasureData>	_measureData		= new Data<MeasureData>();
		private Data<RttData>		_rttData			= new Data<RttData>();

		public SyncSendData( SyncState syncState ) {
			this._syncState		= syncState;
			// Ids are the bit positions tested against the send mask: ready 0-2, battle 3-5, host
			// 6, measure 7, rtt 8. SyncRecieveData reads ready at index, battle at MAX_PLAYER plus
			// index, host at 6, measure at 7 and rtt at 8. Its battle ids therefore match 3-5 only
			// when MAX_PLAYER is 3, and the two layouts must change together.
			this._readyDatas[ 0 ].arg.SetDataId( 0 );
			this._readyDatas[ 1 ].arg.SetDataId( 1 );
			this._readyDatas[ 2 ].arg.SetDataId( 2 );
			this._battleDatas[ 0 ].arg.SetDataId( 3 );
			this._battleDatas[ 1 ].arg.SetDataId( 4 );
			this._battleDatas[ 2 ].arg.SetDataId( 5 );
			this._hostData.arg.SetDataId( 6 );
			this._measureData.arg.SetDataId( 7 );
			this._rttData.arg.SetDataId( 8 );
			// Payloads are put in their cleared state before any setter runs.
			this.setAllEmpty();
		}

		/// <summary>
		/// Returns a copy of the struct, so changes to it do not reach the send slot.
		/// </summary>
		public HostData hostData { get { return this._hostData.data; } }

		/// <summary>
		/// An out-of-range index is dropped silently; event bits are stored raw and rebuilt as a
		/// Bit16 on the receiving side.
		/// </summary>
		public void setInputData( int index, BattleInput.InputData data ) {
			if( this._battleDatas.isValidIndex( index ) ) {
				this._battleDatas[ index ].data.hv	= data.hv;
				this._battleDatas[ index ].data.ev	= data.ev.bits;
			}
		}

		public void setSceneState( int index, byte sceneStateIndex ) {
			if( !this._readyDatas.isValidIndex( index ) ) {
				return;
			}
			this._readyDatas[ index ].data.sceneState	= sceneStateIndex;
		}

		public void setPlayerInfo( int index, PlayerInfo playerInfo ) {
			if( !this._readyDatas.isValidIndex( index ) ) {
				return;
			}
			// These are narrowing casts. In an unchecked context a statusId above 65535 or an
			// emblemId outside the short range wraps: statusId 70000 arrives as 4464. Content and
			// team types must fit in an sbyte.
			int charaContentType = ( int )playerInfo.characterId.contentType;
			this._readyDatas[ index ].data.charaContentType		= ( sbyte )charaContentType;
			byte characterId = playerInfo.characterId.characterId;
			this._readyDatas[ index ].data.characterId			= characterId;
			int topKnotContentType = ( int )playerInfo.topKnotId.contentType;
			this._readyDatas[ index ].data.topKnotContentType	= ( sbyte )topKnotContentType;
			ushort topKnotId = playerInfo.topKnotId.topKnotId;
			this._readyDatas[ index ].data.topKnotId			= topKnotId;
			uint statusId = playerInfo.statusId;
			this._readyDatas[ index ].data.statusId				= ( ushort )statusId;
			int emblemId = playerInfo.emblemId;
			this._readyDatas[ index ].data.emblemId				= ( short )emblemId;
			int teamType = ( int )playerInfo.getTeamType();
			this._readyDatas[ index ].data.teamType				= ( sbyte )teamType;
			uint ratingValue = playerInfo.ratingValue;
			this._readyDatas[ index ].data.ratingValue				= ratingValue;
			this._readyDatas[ index ].data.isFixed				= playerInfo.isFixed;
			this._readyDatas[ index ].data.gotoNext				= playerInfo.isGotoNext;
		}
		
		/// <summary>
		/// The flag is stored in both the ready and battle slots, so reading ORs them: true if
		/// either copy is set.
		/// </summary>
		public bool getCtrlEnable( int index ) {
			bool enable = false;
			if( this._readyDatas.isValidIndex( index ) ) {
				enable |= this._readyDatas[ index ].data.ctrlEnable;
			}
			if( this._battleDatas.isValidIndex( index ) ) {
				enable |= this._battleDatas[ index ].data.ctrlEnable;
			}
			return enable;
		}
		public void setCtrlEnable( int index, bool enable ) {
			if( this._readyDatas.isValidIndex( index ) ) {
				this._readyDatas[ index ].data.ctrlEnable = enable;
			}
			if( this._battleDatas.isValidIndex( index ) ) {
				this._battleDatas[ index ].data.ctrlEnable = enable;
			}
		}
		
		public void setRandSeed( int seed ) {
			this._hostData.data.randSeed = seed;
		}

		public void setInputDelay( byte inputDelay ) {
			this._hostData.data.inputDelay = inputDelay;
		}
		/// <summary>
		/// Only ctrlTypes is taken from org; the seed and input delay already in the host slot are
		/// kept.
		/// </summary>
		public void setHostTbls( HostData org ) {
			this._hostData.data.ctrlTypes.copyFrom( org.ctrlTypes );
		}

		/// <summary>
		/// The same mask goes into every battle slot, and existsDeadFlg records whether any bit is
		/// up. The receiver reads it only from the 1P battle slot (id 3) and reports nothing when
		/// the flag is false.
		/// </summary>
		public void setPlayerIsDead( Bit8 isDead ) {
			var existsDead = isDead.isUpAnyBit();
			for( int i = 0; i < this._battleDatas.Length; i++ ) {
				this._battleDatas[ i ].data.isDeadPlayers	= isDead;
				this._battleDatas[ i ].data.existsDeadFlg	= existsDead;
			}
		}

		public void setProgressTime( float time ) {
			this._measureData.data.progressTime = time;
		}

		public void setRttMax( ushort rttMax ) {
			this._rttData.data.rttMax = rttMax;
		}
		
		public void setAllEmpty() {
			for( int i = 0; i < this._battleDatas.Length; i++ ) {
				this._battleDatas[ i ].data.clear();
			}
			for( int i = 0; i < this._readyDatas.Length; i++ ) {
				this._readyDatas[ i ].data.clear();
			}
			this._hostData.data.clear();
			this._measureData.data.clear();
			this._rttData.data.clear();
		}
		
		public void changeDelayRequest( int delay ) {
			// A value outside 1 to 12 is ignored and leaves any earlier pending request in place:
			// 13 is dropped, 4 is queued.
			if( delay < 1 || delay > 12 ) {
				return;
			}
			this._delayChange = delay;
		}
		
		/*!
		 *	@brief	データを送信
		 */
		public Synchronizer.Result send( Bit32 sendIdMask ) {
			// Slots are pushed into the synchronizer before the delay change and the state update.
			for( int i = 0; i < this._readyDatas.Length; i++ ) {
				this._readyDatas[ i ].setData( sendIdMask );
			}
			for( int i = 0; i < this._battleDatas.Length; i++ ) {
				this._battleDatas[ i ].setData( sendIdMask );
			}
			this._hostData.setData( sendIdMask );
			this._measureData.setData( sendIdMask );
			this._rttData.setData( sendIdMask );

			//	入力遅延は送信データ設定直前に反映される
			Synchronizer synchronizer = this._syncState.synchronizer;
			// Called on every send, with 0 when nothing is pending; clearing afterwards passes
			// each request on at most once.
			synchronizer.requestToChangeDelay( this._delayChange);
			this._delayChange = 0;
			// The caller gets back the result of the owning SyncState's update.
			return this._syncState.update( true );
		}

		/// <summary>
		/// Copies the payload out; an index outside the three slots returns false and leaves
		/// dstData untouched.
		/// </summary>
		public bool tryGetReadyData( ref ReadyData dstData, int index ) {
			if( !this._readyDatas.isValidIndex( index ) ) {
				return false;
			}
			dstData = this._readyDatas[ index ].data;
			return true;
		}
		public void setReadyData( int index, ReadyData data ) {
			if( !this._readyDatas.isValidIndex( index) ) {
				return;
			}
			this._readyDatas[ index ].data = data;
		}

		public void setHostData( HostData data ) {
			this._hostData.data = data;
		}
	}





	/// <summary>
	/// 受信データ.
	/// </summary>
	private class SyncRecieveData {
		private SyncState			_syncState		= null;		// 同期ステート.
		private BattleData[]		_battleDatas	= { new BattleData(), new BattleData(), new BattleData() };
		private ReadyData[]			_readyDatas		= { new ReadyData(), new ReadyData(), new ReadyData() };
		private HostData			_hostData		= new HostData();
		private MeasureData			_measureData	= new MeasureData();
		private RttData				_rttData		= new RttData();
		/// <summary>
		/// Copy of the mask from the last recieve call. Every getter checks its id against it, so a
		/// slot missing from that call reads as absent even though its older payload is still
		/// stored.
		/// </summary>
		private Bit32				_idMask			= new Bit32();


		public SyncRecieveData( SyncState syncState )
		{
			this._syncState = syncState;
			this.allClear();
		}

		/// <summary>
		/// ホストデータ.
		/// </summary>
		public HostData hostData {
			get { return this._hostData; }
		}


		/// <summary>
		/// クリア処理.
		/// </summary>
		public void allClear( bool ignoreHostData = false ) {
			for( int i = 0; i < this._battleDatas.Length; i++ ) {
				this._battleDatas[ i ].clear();
			}
			for( int i = 0; i < this._readyDatas.Length; i++ ) {
				this._readyDatas[ i ].clear();
			}
			// With ignoreHostData the host payload (seed, input delay, ctrlTypes) survives, while
			// the other payloads and the id mask are cleared.
			if( !ignoreHostData ) {
				this._hostData.clear();
			}
			this._measureData.clear();
			this._rttData.clear();
			this._idMask.clear();
		}

		/// <summary>
		/// 受信する.
		/// </summary>
		public void recieve( Bit32 recieveIdMask, int stationId ) {
			// The mask is stored before any fetch so the getters match exactly this receive; fetch
			// results are not checked.
			this._idMask = recieveIdMask;
			this.getData<RttData>( recieveIdMask, stationId, SyncSettings.SYNC_DATA_ORDER.RTT, RttData.size, ref this._rttData );

			this.getData<MeasureData>( recieveIdMask, stationId, SyncSettings.SYNC_DATA_ORDER.MEASURE, MeasureData.size, ref this._measureData );
			this.getData<HostData>( recieveIdMask, stationId, SyncSettings.SYNC_DATA_ORDER.HOST, HostData.size, ref this._hostData );

			// Passes a ref into the array element, so the synchronizer writes into the stored
			// struct rather than into a copy.
			this.getData<BattleData>( recieveIdMask, stationId, SyncSettings.SYNC_DATA_ORDER.BATTLE_3P, BattleData.size, ref this._battleDatas[ 2 ] );
			this.getData<BattleData>( recieveIdMask, stationId, SyncSettings.SYNC_DATA_ORDER.BATTLE_2P, BattleData.size, ref this._battleDatas[ 1 ] );
			this.getData<BattleData>( recieveIdMask, stationId, SyncSettings.SYNC_DATA_ORDER.BATTLE_1P, BattleData.size, ref this._battleDatas[ 0 ] );

			this.getData<ReadyData>( recieveIdMask, stationId, SyncSettings.SYNC_DATA_ORDER.READY_3P, ReadyData.size, ref this._readyDatas[ 2 ] );
			this.getData<ReadyData>( recieveIdMask, stationId, SyncSettings.SYNC_DATA_ORDER.READY_2P, ReadyData.size, ref this._readyDatas[ 1 ] );
			this.getData<ReadyData>( recieveIdMask, stationId, SyncSettings.SYNC_DATA_ORDER.READY_1P, ReadyData.size, ref this._readyDatas[ 0 ] );
		}

		public bool tryGetReadyData( ref ReadyData dstData, int index ) {
			if( !this._readyDatas.isValidIndex( index ) ) {
				return false;
			}
			dstData = this._readyDatas[ index ];
			return true;
		}
		public void setReadyData( int index, ReadyData data ) {
			if( !this._readyDatas.isValidIndex( index) ) {
				return;
			}
			this._readyDatas[ index ] = data;
		}

		public void setHostData( HostData data ) {
			this._hostData = data;
		}


		/// <summary>
		/// dstData starts as default, so a false return leaves the caller with empty input. Battle
		/// ids sit after the ready ids: with MAX_PLAYER 3, index 1 checks bit 4.
		/// </summary>
		public bool getInputData( out BattleInput.InputData dstData, int index ) {
			dstData = new BattleInput.InputData();
			int id = BattleDefine.MAX_PLAYER + index;
			if( !this._idMask.isUp( id ) ) {
				return false;
			}
			if( !this._battleDatas.isValidIndex( index ) ) {
				return false;
			}
			var data = this._battleDatas[ index ];
			dstData.hv = data.hv;
			// Rebuilds the Bit16 from the raw bits stored by the sender's setInputData.
			dstData.ev = new Bit16( data.ev );
			return true;
		}

		public bool getSceneStateIndex( out byte dstData, int index ) {
			dstData = 0;
			int id = index;
			if( !this._idMask.isUp( id ) ) {
				return false;
			}
			if( !this._readyDatas.isValidIndex( index ) ) {
				return false;
			}
			dstData = this._readyDatas[ index ].sceneState;
			return true;
		}
		public bool getPlayerInfo( out PlayerInfo info, int index ) {
			// Starts from PlayerInfo.create(), so a false return still yields a default info.
			info = PlayerInfo.create();
			int id = index;
			if( !this._idMask.isUp( id ) ) {
				return false;
			}
			if( !this._readyDatas.isValidIndex( index ) ) {
				return false;
			}
			var data = this._readyDatas[ index ];
			// Reverses the sender's casts, back to the content-type enums and the team type.
			var characterContentType = ( CharacterInfoTypedef.CONTENT_TYPE )data.charaContentType;
			var characterId = data.characterId;
			info.characterId = new CharacterDataManager.CharacterID{
				contentType = characterContentType,
				characterId = characterId,
			};
			var topKnotContentType = ( TopKnotInfoTypedef.CONTENT_TYPE )data.topKnotContentType;
			var topKnotId = data.topKnotId;
			info.topKnotId = new CharacterDataManager.TopKnotID{
				contentType = topKnotContentType,
				topKnotId = topKnotId,
			};
			info.statusId = data.statusId;
			info.emblemId = data.emblemId;
			info.setTeamType( data.teamType );
			info.ratingValue = data.ratingValue;
			info.isFixed = data.isFixed;
			info.isGotoNext = data.gotoNext;
			return true;
		}
		/// <summary>
		/// Returns whether either slot arrived, not the flag itself; enable is the OR of the ready
		/// and battle flags that did arrive.
		/// </summary>
		public bool getCtrlEnable( out bool enable, int index ) {
			bool existsData = false;
			enable = false;
			int id = index;
			if( this._idMask.isUp( id ) && this._readyDatas.isValidIndex( index ) ) {
				enable |= this._readyDatas[ index ].ctrlEnable;
				existsData = true;
			}
			id = BattleDefine.MAX_PLAYER + index;
			if( this._idMask.isUp( id ) && this._battleDatas.isValidIndex( index ) ) {
				enable |= this._battleDatas[ index ].ctrlEnable;
				existsData = true;
			}
			return existsData;
		}

		public bool getRandSeed( out int dstData ) {
			dstData = 0;
			// Id 6 is the host slot; the seed and input delay share it, so they are present or
			// absent together.
			int id = 6;
			if( !this._idMask.isUp( id ) ) {
				return false;
			}
			dstData = this._hostData.randSeed;
			return true;
		}

		public bool getInputDelay( out byte dstData ) {
			dstData = 0;
			int id = 6;
			if( !this._idMask.isUp( id ) ) {
				return false;
			}
			dstData = this._hostData.inputDelay;
			return true;												
		}
		public void setHostTbls( HostData org ) {
			this._hostData.ctrlTypes.copyFrom( org.ctrlTypes );
		}

		public bool getPlayerIsDead( out Bit8 isDead ) {
			isDead = new Bit8();
			// Id 3 is the 1P battle slot, the only one read here; the sender writes the same mask
			// into every battle slot.
			int id = 3;
			if( !this._idMask.isUp( id ) ) {
				return false;
			}
			if( !this._battleDatas.isValidIndex( 0 ) ) {
				return false;
			}
			var data = this._battleDatas[ 0 ];
			if( !data.existsDeadFlg ) {
				return false;
			}
			isDead = data.isDeadPlayers;
			return true;
		}

		public bool getMeasureData( out MeasureData data ) {
			data = new MeasureData();
			int id = 7;
			if( !this._idMask.isUp( id ) ) {
				return false;
			}
			data = this._measureData;
			return true;
		}

		public bool getRttData( out RttData data ) {
			data = new RttData();
			int id = 8;
			if( !this._idMask.isUp( id ) ) {
				return false;
			}
			data = this._rttData;
			return true;
		}

		/// <summary>
		/// When the id bit is down, NO_DATA is returned without touching dst, so dst keeps its
		/// previous payload.
		/// </summary>
		private Synchronizer.Result getData<T>( Bit32 recieveIdMask, int stationId, SyncSettings.SYNC_DATA_ORDER order, int dataSize, ref T dst ) where T: struct {
			if( !recieveIdMask.isUp( ( int )order ) ) {
				return Synchronizer.Result.NO_DATA;
			}
			Synchronizer sync = this._syncState.synchronizer;
			return sync.getData<T>( ref dst, stationId, ( int )order );
		}
	}






	/// <summary>
	/// 同期終了まで時間経過で入力値のディレイ処理.
	/// </summary>
	private class InputDelayController {
		/// <summary>
		/// The number of drops in a row needed before a step up, and the minimum seconds between
		/// two step requests.
		/// </summary>
		private const int DROP_CONTINUOUS_LIMIT = 3;
		private const float DELAY_CHANGE_INTERVAL = 6.0f;
		private int _curDelay = 0;
		private int _maxDelay = 0;
		private float _changeTime = 0;
		private bool _changeDelayEnable = false;

		public InputDelayController() {}
		/// <summary>
		/// The time is stamped here, so the first increase waits a full interval after sync starts.
		/// </summary>
		public void init( bool enable, int maxDelay ) {
			this._changeDelayEnable		= enable;
			this._curDelay				= 0;
			this._maxDelay				= maxDelay;
			this._changeTime			= Time.realtimeSinceStartup;
		}
		/// <summary>
		/// Raises the delay one step at a time while drops persist. With max 4, a currentDelay of 2
		/// differs from the stored 0, so it is adopted and the drop count cleared. Later, with 3
		/// drops in a row and 6 s since the last change, 3 is requested. Once the stored delay
		/// reaches the max, or while disabled, nothing happens.
		/// </summary>
		public void update( Measure measure, SyncSendData sendData, int currentDelay ) {
			if( !this._changeDelayEnable || this._curDelay >= this._maxDelay ) {
				return;
			}

			if( this._curDelay != currentDelay ) {
				this._changeTime = Time.realtimeSinceStartup;
				this._curDelay = currentDelay;
				measure.clearCropContinuous();
				return;
			}

			if( measure.dropContinuous < DROP_CONTINUOUS_LIMIT ) {
				return;
			}

			float current = Time.realtimeSinceStartup;
			if( ( current - this._changeTime ) >= DELAY_CHANGE_INTERVAL ) {
				int delay = this._curDelay + 1;
				sendData.changeDelayRequest( delay );
				this._changeTime = current;
			}
			// Drops are cleared even when the interval has not passed, so a fresh run of drops is
			// needed after each check.
			measure.clearCropContinuous();
		}
		public void reset() {
			this._curDelay				= 0;
			this._maxDelay				= 0;
			this._changeTime			= 0.0f;
			this._changeDelayEnable		= false;
		}
	}



	/// <summary>
	/// 同期開始パラメータ.
	/// </summary>
	private class SyncStartArg {
		public int usingDataIdBitmap	= 0;	//	送受信に使用するデータID(ビットマスク)
		public int delay				= 0;	//	送受信するデータに付与する遅延量(フレーム数)
		//	送受信する報告数
		//	60で固定されていますが変更する場合は調整が必要です
		//	60（送受信するフレーム数）/ sendPeriod が最低通信回数となります
		//	この値を小さくすると通信回数が増えて同期精度が向上しやすくなります
		public int sendPeriod			= 0;	//	データ送受信間隔(何フレームに一度送受信を行うか)
	}



	/// <summary>
	/// 状態:ネットワーク入ってる.
	/// </summary>
	private partial class SyncState : AbstractTransportState, ITransportState {
		/// <summary>
		/// Holds the indexes of the seven FSM states; being readonly, its members can only be
		/// assigned in the constructor.
		/// </summary>
		private readonly State STATE;

		private const uint	DROP_CONTINUOUS_LIMIT	= 15u;
		private int			_syncFrameNo			= 0;
		private bool		_syncStepFailed			= false;
		private Synchronizer.Result _tmpResult		= Synchronizer.Result.OK;
		private int			_playerCount			= 0;	//	プレイヤー数
		private bool		_isFixHostData			= false;
		private SyncSendData _sendData				= null;
		/// <summary>
		/// Entries are created once in the constructor and reused; reset clears each of them.
		/// </summary>
		private SyncRecieveData[] _recieveDatas		= new SyncRecieveData[ BattleDefine.MAX_PLAYER * 2 ];	// プレイヤーも監督も.
		private Synchronizer	_synchronizer		= null;
		private SyncStartArg _syncArg				= new SyncStartArg();
		private Measure		_measure				= new Measure();
		private InputDelayController _delayCtrl		= new InputDelayController();
		private int			_stationIdBitmap		= 0;
		private int			_syncStationIdBitmap	= 0;
		private int			_fixedHostStationIndex	= -1;						// ホスト固定のステーションインデックス.

		// バッファ.
		private byte[]		_tmpBuffer				= new byte[ 512  * 3 ];		// HostData の型をバッファに使用できるように、8 の倍数で.


		/// <summary>
		/// 初期化.
		/// </summary>
		public  SyncState() {
			this._sendData = new SyncSendData( this );
			for( int i = 0; i < this._recieveDatas.Length; i++ ) {
				this._recieveDatas[ i ] = new SyncRecieveData( this );
			}
			// Must cover the seven states added below.
			const int MAX_STATE = 7;
			this.baseFsm.init( MAX_STATE );
			// Each state gets a name and up to three handlers; init and end have none.
			this.STATE.INIT			= this.baseFsm.add( new FsmState( "init",			null,				null,					null					) );
			this.STATE.READY		= this.baseFsm.add( new FsmState( "ready",			null,				execReady,				null					) );
			this.STATE.SYNC			= this.baseFsm.add( new FsmState( "sync",			entrySync,			execSync,				null					) );
			this.STATE.PRE_END_ALONE= this.baseFsm.add( new FsmState( "preEndAlone",	null,				execPreSyncEndAlone,	exitPreSyncEndAlone		) );
			this.STATE.END_ALONE	= this.baseFsm.add( new FsmState( "endAlone",		null,				execSyncEndAlone,		exitSyncEndAlone		) );
			this.STATE.SYNC_END		= this.baseFsm.add( new FsmState( "syncEnd",		entrySyncEnd,		execSyncEnd,			null					) );
			this.STATE.END			= this.baseFsm.add( new FsmState( "end",			null,				null,					null					) );
			this.baseFsm.execute();
		}

		// 名前.
		public override string name {
			get { return "sync"; }
		}

		/// <summary>
		/// 同期前.
		/// </summary>
		public bool isReady {
			get { return this.baseFsm.isState( this.STATE.READY ); }
		}

		/// <summary>
		/// 同期状態か.
		/// </summary>
		public bool isTrans {
			get { return this.baseFsm.isState( this.STATE.SYNC ); }
		}

		/// <summary>
		/// 部屋に入っているか.
		/// </summary>
		public bool isInRoom {
			get { return this.isReady || this.isTrans; }
		}

		/// <summary>
		/// StateをEndに戻せるかどうか
		/// </summary>
		public bool allowDisconnect {
			get {

				// False only in preEndAlone or endAlone; true in the other five states.
				bool retVal = this.baseFsm.isState( this.STATE.INIT ) ||
							  this.baseFsm.isState( this.STATE.READY ) ||
							  this.baseFsm.isState( this.STATE.SYNC ) ||
							  this.baseFsm.isState( this.STATE.SYNC_END ) ||
							  this.baseFsm.isState( this.STATE.END)
					;
				return retVal;
			}
		}

		/// <summary>
		/// プレイヤー数.
		/// </summary>
		public int playerCount {
			get { return this._playerCount; }
		}

		/// <summary>
		/// 同期状態か.
		/// </summary>
		public bool isSync {
			// Reads the synchronizer created in init, so init must have run first.
			get { return this._synchronizer.state == Synchronizer.State.Synchronized; }
		}

		/// <summary>
		/// フレーム番号.
		/// </summary>
		public uint syncFrameNo {
			get { return ( uint )this._syncFrameNo; }
		}

		/// <summary>
		/// 同期の成功状態.
		/// </summary>
		public bool syncSucceed {
			get {
				// Outside the sync state this always reports success; only step failures during
				// sync count.
				if( !this.baseFsm.isState( this.STATE.SYNC ) ) {
					return true;
				}
				return !this._syncStepFailed;
			}
		}

		/// <summary>
		/// 開始状態.
		/// </summary>
		protected override int startStateIndex {
			get { return this.STATE.READY; }
		}

		/// <summary>
		/// 終了状態.
		/// </summary>
		protected override int endStateIndex {
			get { return this.STATE.END; }
		}

		/// <summary>
		/// シンクロナイザー.
		/// </summary>
		public Synchronizer synchronizer { get { return this._synchronizer; } }
		
		


		/// <summary>
		/// 受信データを全取得(1人ずつ).
		/// </summary>
		private static void recieveEveryPlayer( RecieveCBs cb, int playerIndex, int subIndex, SyncRecieveData data ) {
			// Callbacks receive playerIndex while data is read by subIndex, so the two can differ.
			// Each callback fires only when it is set and its data arrived in the last receive.
			if( cb == null || data == null ) {
				return;
			}
			BattleInput.InputData inputData;
			if( cb.inputData != null && data.getInputData( out inputData, subIndex ) ) {
				cb.inputData.Invoke( playerIndex, inputData );
			}
			byte sceneStateIndex;
			if( cb.sceneState != null && data.getSceneStateIndex( out sceneStateIndex, subIndex ) ) {
				cb.sceneState( playerIndex, sceneStateIndex );
			}
			PlayerInfo info;
			if( cb.playerInfo != null && data.getPlayerInfo( out info, subIndex ) ) {
				cb.playerInfo( playerIndex, info );
			}
			bool enable;
			if( cb.ctrlEnable != null && data.getCtrlEnable( out enable, subIndex ) ) {
				cb.ctrlEnable( playerIndex, enable );
			}
		}

		/// <summary>
		/// データを全取得(ステーション単位).
		/// </summary>
		private static void recieveEveryStation( RecieveCBs cb, SyncRecieveData data, bool isHostData ) {
			// Only host data yields station-wide values; data is read only when isHostData is
			// true.
			if( cb == null ) {
				return;
			}

			if( isHostData ) {
				int seed;
				if( cb.randSeed != null && data.getRandSeed( out seed ) ) {
					cb.randSeed( seed );
				}
				byte inputDelay;
				if( cb.inputDelay != null && data.getInputDelay( out inputDelay ) ) {
					cb.inputDelay( inputDelay );
				}
			}
		}


		/// <summary>
		/// 送信.
		/// </summary>
		private static Synchronizer.Result send( Bit32 bitMask, SendCBs cb, SyncSendData data ) {
			// Without callbacks nothing is collected or sent, and OK is returned.
			if( cb == null ) {
				return Synchronizer.Result.OK;
			}
			//
			// データを収集.
			//=====================
			if( cb.inputData != null ) {
				// Each callback fills a fresh default value, so one that writes nothing sends
				// defaults for that player.
				for( int i = 0; i < BattleDefine.MAX_PLAYER; i++ ) {
					BattleInput.InputData inputData = new BattleInput.InputData();
					cb.inputData( i, ref inputData );
					data.setInputData( i, inputData );
				}
			}
			if( cb.ctrlEnable != null ) {
				for( int i = 0; i < BattleDefine.MAX_PLAYER; i++ ) {
					bool enable = false;
					cb.ctrlEnable( i, ref enable );
					data.setCtrlEnable( i, enable );
				}
			}
			if( cb.playerInfo != null ) {
				for( int i = 0; i < BattleDefine.MAX_PLAYER; i++ ) {
					PlayerInfo info = PlayerInfo.create();
					cb.playerInfo( i, ref info );
					data.setPlayerInfo( i, info );
				}
			}
			if( cb.sceneState != null ) {
				for( int i = 0; i < BattleDefine.MAX_PLAYER; i++ ) {
					byte state = 0;
					cb.sceneState( i, ref state );
					data.setSceneState( i, state );
				}
			}
			if( cb.randSeed != null ) {
				int seed = 0;
				cb.randSeed( ref seed );
				data.setRandSeed( seed );
			}
			if( cb.inputDelay != null ) {
				byte delay = 0;
				cb.inputDelay( ref delay );
				data.setInputDelay( delay );
			}
			if( cb.playerIsDead != null ) {
				Bit8 bits = new Bit8();
				// Eight indexes fill a Bit8, and an index whose callback returns false leaves its
				// bit down. If death is reported for 1 and 4, bits 1 and 4 go up and existsDeadFlg
				// becomes true.
				for( int i = 0; i < 8; i++ ) {
					bool isDead = false;
					if( !cb.playerIsDead( i, ref isDead ) ) {
						continue;
					}
					if( isDead ) {
						bits.up( i );
					}
				}
				data.setPlayerIsDead( bits );
			}
			// Slots with no callback keep whatever was set earlier and are still sent if their bit
			// is in bitMask.
			return data.send( bitMask );
		}



		/// <summary>
		/// 初期化.
		/// </summary>
		public override void init( NetworkManager manager ) {
			// The synchronizer is created here, not in the constructor, so isSync and the send and
			// receive paths need init to have run.
			base.init( manager );

			//	初期化..
			this._synchronizer = new Synchronizer(	SyncSettings.SYNC_DATA_UNIT_SIZE_TBL,
													12,
													900,
													1 );	//	自分以外分

			//	通信時は効果的に見えないので
			//	ローカルバトル用にリプレイ再生を検証する場合など
			//	遅延を使用しつつ送信量を抑える場合にのみ有効とする
			this._synchronizer.compression = false;
		}

		/// <summary>
		/// リセット.
		/// </summary>
		public override void reset() {

			base.reset();
			// Clears every receive buffer, the send buffer, the measurements and the delay
			// controller. Then the state machine is forced back to init, whatever its current
			// state.
			for( int i = 0; i < this._recieveDatas.Length; i++ ) {
				this._recieveDatas[ i ].allClear();
			}

			this._sendData.setAllEmpty();
			this._measure.clearRttMax();
			this._delayCtrl.reset();
			this._isFixHostData				= false;
			this._syncStepFailed			= false;
			this._playerCount				= 0;
			this._fixedHostStationIndex		= -1;
			// The synchronizer of the room left stops too: running on, it would send its last packets to the next room.
			this._synchronizer?.reset();

			this.baseFsm.setState( this.STATE.INIT );
			this.baseFsm.execute();
			this.baseFsm.execute();
		}





		/// <summary>
		/// 同期開始.
		/// </summary>
		public void startSync( int useDataBit, int delay, int maxDelay, int sendPeriod, bool changeDelay ) {
			// Ignored unless in ready; the delay controller is primed before the switch, so its
			// timing starts at this call.
			if( !this.baseFsm.isState( this.STATE.READY ) ) {
				return;
			}
			this._syncArg.usingDataIdBitmap	= useDataBit;
			this._syncArg.delay				= delay;
			this._syncArg.sendPeriod		= sendPeriod;
			this._delayCtrl.init( changeDelay, maxDelay );
			this.baseFsm.setState( this.STATE.SYNC );
		}

		/// <summary>
		/// 同期終了.
		/// </summary>
		public void endSync() {
			// Switches to syncEnd from any state, unlike startSync.
			this.baseFsm.setState( this.STATE.SYNC_END );
		}


		/// <summary>
		/// 先攻側に通知して同期終了まで待機のEndAlone要求.
		/// </summary>
		public void startEndAlone() {
			// Logs to the console, then switches to preEndAlone, a state in which allowDisconnect
			// is false.
			System.Console.WriteLine( "startEndAlone" );
			this.baseFsm.setState( this.STATE.PRE_END_ALONE );
		}
	}
}
