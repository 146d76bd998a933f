using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GPインターネットプレイ　準備ステートマシン
/// </summary>
public partial class GPInetFreeReadyState : IFsmState, GPInternetReadyUI.IInteractionMsgReceiver
{
	#region ConcreteStates
	/// <summary>
	/// 部隊参加ステート
	/// </summary>
	private partial class CloneTeamState : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		//===================================================================
		// ENUM
		//===================================================================
		/// <summary>
		/// 連帯に参加する種類
		/// </summary>
		public enum START_TYPE
		{
			EMBLEM_SELECT,			//-- エンブレムをセレクトする画面から開始
			CHARACTER_SELECT,		//-- キャラクターをセレクトする画面から開始
			JOINTING,				//-- ジョイント中の状態から開始
			END_JOINTING,			//-- 参加が終了した状態から開始

		}

		// RETURN_REASON stands again in GPInetFreeReadyState.CloneStates.cs; that copy is built.
#if DUPLICATE_DEFINITION
		/// <summary>
		/// ルームを戻る理由
		/// </summary>
		public enum RETURN_REASON
		{
			HOST,					//-- ホストが変わった
			TIME_OUT,				//-- タイムアウトした
			CHANGE_PLAYER_STATION,  //-- プレイヤーの人数が変わった
			
		}
#endif

		// State stands again in GPInetFreeReadyState.CloneStates.cs; that copy is built.
#if DUPLICATE_DEFINITION
		/// <summary>
		/// 部隊参加での状態遷移の番号
		/// </summary>
		private struct State
		{
			public int INIT;
			public int START_CLONE;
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
#endif

		//===================================================================
		// EXEC
		//===================================================================
		/// <summary>
		/// 部隊の結成中の処理
		/// </summary>
		/// <param name="fsm">状態などを管理しているステートマシン</param>
		/// <returns>そのまま処理を続けるどうか</returns>
		private FsmSystem.ACTION execCloneEmblem( FsmSystem fsm )
		{
			if ( parent == null ) return FsmSystem.ACTION.END;
			//-- 何もせず待ちの連帯的なフェイクを作る
			//-- これをする理由としては、進行のスピードを遅らせるため
			if ( _tmpTimer > 0.0f )
			{
				_tmpTimer -= TimeAdapter.getInstance().deltaTime;
				if ( ui != null ) ui.closeExitRoomDialog(false);
				return FsmSystem.ACTION.END;
			}

			//-- 部隊メンバーのデータを知るのに必要な部分
			parent.updatePlayerName();
			parent.attendSubPlayers();

			//-- 部隊のみを受け取る処理 // ここに通過してしまうので
			//-- UI と合わせないとだめ
			parent.recieveDataToEmblemUIInTeam();

			bool isMyEmblemFix     =false;
			bool isAllEmblemFix    =false;
			if ( ui != null)
			{
				// The two zeros and the settings flag are passed as they stand. Only the all-fixed
				// result moves this state on.
				ui.getFixState( NetworkManager.getInstance().getMyIndex() , 0 , 0 , parent._isSettingInRoom ,out isMyEmblemFix ,out isAllEmblemFix );
			}

			//-- 全員のチーム情報が出揃ったら
			if ( isAllEmblemFix )
			{
				if ( ui != null ) 
				{
					ui.setEmblemInfo();
					ui.closeExitRoomDialog(false);
				}
				fsm.setState( STATE.CLONE_IN_CHARACTER_SELECT );
				return FsmSystem.ACTION.CONTINUE;
			}

			//-- 人数確認
			checkPlayerCount();
			// A true result means the player count changed. Data received under the old count is
			// discarded.
			if ( parent.updatePlayerCount( _playerCount ) )
			{
				parent.resetRecieveData();
			}

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// キャラクター選択をする部隊での準備
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		private void entryCloneCharacter( FsmSystem fsm )
		{
			if ( ui != null )
			{
				ui.closeRandomMatchRoomSearch();
				ui.hideFreeTopPanel();
				ui.showUtileButtonPanel();
			}

			//-- ステートの切り替えでの処理
			if ( parent != null )
			{
				//-- キャラクター変更をしたい
				parent.resetCharacterSelectPanel();
				parent.startCharacterSelectInTeam();

				//-- 自分のステーション番号を取得
				_myDispIndex = parent.getDispIndex();

				parent.setIsSettingRoom(false);
			}

			if ( ui != null ) ui.showUtileButtonPanel();
			_tmpTimer = 0.1f;
			//-- 開始時にすぐ更新されるように予め 0.0f
			_netQualityRefreshTimer = 0.0f;
		}

		/// <summary>
		/// キャラクター選択をする部隊処理が実行
		/// </summary>
		/// <param name="fsm">状態を管理しているステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execCloneCharacter( FsmSystem fsm )
		{
			if ( parent == null || ui == null ) return FsmSystem.ACTION.END;
			// Nothing is processed while the panel animation runs, so data is not applied
			// mid-switch.
			if ( ui.characterSelectPanel.isPanelAnimation ) return FsmSystem.ACTION.END;

			//-- 部隊メンバーのデータを知るのに必要な部分
			parent.updatePlayerName();
			parent.attendSubPlayers();

			//-- データ更新
			GPNetworkCharacterSelectPanel.SwitchParameter[] switchParameters = parent.refreshMemberInfos( _myDispIndex );
			{
				// A non-null result means members switched places. The animation starts and
				// received data is reset, so the rest of this frame is skipped.
				if ( switchParameters != null )
				{
					//-- アニメーションを開始させる
					ui.characterSelectPanel.startSwitchAnimation( switchParameters );

					//-- データの受取処理を実行していいよ
					parent.recieveDatasToCharacterUI();

					//-- 受け取るデータをリセットさせる
					parent.resetRecieveData();
					return FsmSystem.ACTION.END;
				}
			}

			//-- 何もせず待ちの連帯的なフェイクを作る
			//-- これをする理由としては、進行のスピードを遅らせるため
			float deltaTime = TimeAdapter.getInstance().deltaTime;
			// The 0.1 s pause set on entry holds back progress after the switch animation check.
			if ( _tmpTimer > 0.0f )
			{
				_tmpTimer -= deltaTime;
				return FsmSystem.ACTION.END;
			}

			_netQualityRefreshTimer -= deltaTime;
			if ( _netQualityRefreshTimer <= 0.0f )
			{
				parent.setNetQualities();
				_netQualityRefreshTimer = 2.0f;
			}

			//-- 部隊メンバーのキャラクター情報を更新できるなら更新する
			parent.recieveDatasToCharacterUI();

			//-- エンブレムを更新していいなら更新する
			parent.recieveTeamEmblemUI();
			
			//-- まずは部隊とキャラクター情報に全員が揃ったかどうか確認する
			bool isFixMemClone  =false;
			bool isFixTeamClone = false;
			bool isFixTeamEmblem  =false;
			parent.getMemberStatus( out isFixMemClone , out isFixTeamClone ,out isFixTeamEmblem);

			NetworkManager networkManager = NetworkManager.getInstance();

			// && binds tighter than ||. A room migration alone is enough to move on to JOINTING,
			// even if members are not all fixed.
			if ( isFixMemClone && isFixTeamClone || networkManager.isRoomMigrating )
			{
				parent.setEmblemInfos();
				//-- ジョイント前に必要な人数をホストに知らせる
				networkManager.fixRoomMemberForJoint();

				//-- ジョイントへ
				fsm.setState( STATE.JOINTING );
				return FsmSystem.ACTION.CONTINUE;
			}

			//-- 人数確認
			checkPlayerCount();
			if ( parent.updatePlayerCount(_playerCount) )
			{
				parent.resetRecieveData();
			}

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// ジョイントの初期化
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		private void entryJointing( FsmSystem fsm )
		{
			_tmpRoomId = parent.getRoomId();

			NetworkManager networkManager = NetworkManager.getInstance();
			bool isIAmLeaderClone = networkManager.isHost;

			// Only the host creates the joint room, and only while no room migration is in
			// progress. Clients just wait for the joint in execJointing.
			if ( isIAmLeaderClone && !networkManager.isRoomMigrating )
			{
				// The rotation runs before the room settings are built, so the room is created
				// with the next type in the cycle, not the previous one.
				circulateJointType();
				NetworkManager.RoomGameInfo roomSettings = new NetworkManager.RoomGameInfo();

				if ( parent != null )
				{
					//-- 部屋の設定を作成する
					parent.setJointRoomSetting( ref roomSettings ,  _jointType  );
				}

				//-- マッチングの設定もしておく
				NetworkManager.RandomMatchSettings matchSettings = parent.getRandomMatchSettings();

				//-- 部屋を作る
				networkManager.startGpJointRoom( ref roomSettings , matchSettings , _jointType  );
			}

			if ( ui != null )
			{
				ui.hideSubmitMapSelectMassageMapInfo();
				ui.showRandomMatchRoomSearch();
				ui.setActiveRandomMatchBackIndicator(false);
			}

			//-- 現在のステーション数をセットしておく
			_stationCount = networkManager.getStationCount();

			if ( parent != null )
			{
				parent.setOpenedSessionFlag(false);
			}
            // This timeout is only counted down in execJointing while the room is migrating.
            _tmpTimer = TIME_OUT;
        }
		
		/// <summary>
		/// ジョイント処理を実行
		/// ※ジョイントに失敗した場合は _returnReason を代入して WAIT_END_JOINT へ
		/// </summary>
		/// <param name="fsm"></param>
		/// <returns></returns>
		private FsmSystem.ACTION execJointing( FsmSystem fsm )
		{
			NetworkManager networkManager = NetworkManager.getInstance();
			if ( networkManager.isRoomMigrating )
			{
				// This uses Time.deltaTime, while other states use TimeAdapter. The two clocks are
				// kept as they stand.
				_tmpTimer -= Time.deltaTime;
				if ( _tmpTimer <= 0.0f )
				{
					_returnReason = RETURN_REASON.TIME_OUT;
					fsm.setState( STATE.WAIT_END_JOINT );
					return FsmSystem.ACTION.END;
				}
			}
			

			//-- ジョイントが終わるのを待つ
			if ( !networkManager.isRoomJointed || !networkManager.isReady ) return FsmSystem.ACTION.END;

			if ( ui != null )
			{
				if ( networkManager.isHost || networkManager.isLocalHost )
				{
					//-- ホストならマッチング戻るボタン表示
					ui.setActiveRandomMatchBackIndicator(true);
				}
			}

			//-- ジョイント後処理
			if ( !checkStationCount() )
			{
				_returnReason = RETURN_REASON.CHANGE_PLAYER_STATION;
				fsm.setState( STATE.WAIT_END_JOINT );
				return FsmSystem.ACTION.END;
			}

			_fsm.setState( STATE.GET_JOINT_ROOM_INFO );
			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// ジョイント移行の最初
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		private void entryGetJointRoomInfo( FsmSystem fsm )
		{
			// 同期前だけれども、UI で記入する
			if ( ui != null )
			{
				ui.setCharacterSelectAllFixState();
				ui.closeSubmitMapSelectMassage();
			}
            if ( parent != null )
			{
				parent.startGetJointRoomInfo();
			}
		}
		
		/// <summary>
		/// ジョイントが終わった後の最初の情報処理
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execGetJointRoomInfo( FsmSystem fsm )
		{
			if ( parent == null || parent.isExecuteSubFsm() ) return FsmSystem.ACTION.END;

			//-- ステーションの人数を見る
			//-- ジョイント後処理
			if ( !checkStationCount() )
			{
				_returnReason = RETURN_REASON.CHANGE_PLAYER_STATION;
				fsm.setState( STATE.WAIT_END_JOINT );
				return FsmSystem.ACTION.END;
			}

			_stationMax = parent.getStationMaxFromRoomInfo();

			fsm.setState( STATE.PRE_JOINTED );
			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// ゲームに参加する前の準備
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		private void entryPreJointed( FsmSystem fsm )
		{
			parent.setTeamInfoForJoint();
			parent.resetRecieveData();
		}

		/// <summary>
		/// ゲームにジョインする前の状態の処理
		/// </summary>
		/// <param name="fsm">状態などを管理するためのステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execPreJointed( FsmSystem fsm )
		{
			//-- 状態遷移 ※ホスト情報がなくなったなら (NetworkManager の設定されたホストでは判断しない )
			NetworkManager networkManager = NetworkManager.getInstance();
			// A room migration means the host is gone. The shown code does not rely on
			// NetworkManager's current host for this.
			if ( networkManager.isRoomMigrating )
			{
				_returnReason = RETURN_REASON.HOST;
				fsm.setState( STATE.WAIT_END_JOINT );
				return FsmSystem.ACTION.END;
			}

			//-- 状態遷移 ※ステーションの人数がおかしくなったなら
			if ( !checkStationCount() || _stationMax < _stationCount )
			{
				_returnReason = RETURN_REASON.CHANGE_PLAYER_STATION;
				fsm.setState( STATE.WAIT_END_JOINT );
				return FsmSystem.ACTION.END;
			}

			// The state keeps waiting each frame until every member exists. Without that, the
			// joint type would be picked too early.
			if ( !parent.isExistAll() )
			{
				return FsmSystem.ACTION.END;
			}

			//-- 出現タイプを決める
			if ( !networkManager.isHost )
			{
				//-- リーダーでないなら
				_jointType = getJointType();
			}
			else
			{
				_jointType = getJointType(); //-- ジョイントタイプを決める
			}

			// The team size from the GP rule is passed along, so the host can take the whole team
			// in with this clone.
			networkManager.startCloneInJoint( _jointType ,GameSceneManager.getInstance().param.gpRuleParam.teamMemberCount );

			fsm.setState( STATE.WAIT_CLONE_JOINT );
			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// 部隊を参加させる前の最後の準備
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		private void entryWaitCloneJoint( FsmSystem fsm )
		{
			if ( ui != null )
			{
				ui.closeRandomMatchRoomSearch();
				ui.showConnectDialog();
			}

			_tmpTimer = TIME_OUT;
		}

		/// <summary>
		/// 部隊をゲームに参加させる直前処理、ほぼゲームに参加できる
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execWaitCloneJoint( FsmSystem fsm )
		{
			// The station check runs before the timeout check, so a count change is reported as
			// CHANGE_PLAYER_STATION even on the frame the timer runs out.
			_tmpTimer -= Time.deltaTime;
			// From here on the counts must match exactly, not just fit. Any difference between
			// _stationMax and _stationCount returns to WAIT_END_JOINT.
			if ( !checkStationCount() || _stationMax != _stationCount )
			{
				_returnReason = RETURN_REASON.CHANGE_PLAYER_STATION;
				fsm.setState( STATE.WAIT_END_JOINT );
				return FsmSystem.ACTION.END;
			}

			if ( _tmpTimer <= 0.0f )
			{
				_returnReason = RETURN_REASON.TIME_OUT;
				fsm.setState( STATE.WAIT_END_JOINT );
				return FsmSystem.ACTION.END;
			}

			if ( !parent.isStartCloneAll() )
			{
				return FsmSystem.ACTION.END;
			}

			parent.setAfterJointTeamInfo( _myDispIndex );
			fsm.setState( STATE.JOINTED );
			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// ジョイント後の最初の処理
		/// </summary>
		/// <param name="fsm">遷移するためのステートマシン</param>
		private void entryJointed( FsmSystem fsm )
		{
			if ( ui == null || parent == null ) return;

			//-- サーチの終了
			ui.closeConnectDialog();

			ui.hideUtileButtonPanel();

			ui.goToBattle();

			//-- ルール表示
			parent.setAndshowJointRuleToUI();

			// These three timers are staggered. The first pause is 0.1 s, the rule message shows
			// after 1 s, and the room closes after 5 s. All of them are counted from entry.
			_tmpTimer = 0.1f;
			_dispJointTimer = 5.0f;
			_showRuleTimer = 1.0f;

			parent.initPlayerCount();
		}

		/// <summary>
		/// ルールの後の最初の処理
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execJointed( FsmSystem fsm )
		{
			NetworkManager networkManager = NetworkManager.getInstance();
			int count = networkManager.getPlayerCount();
			int maxPlayer = GameSceneManager.getInstance().param.multiplayParam.maxPlayer;

			//-- フリーの最低人数に満たないまたは、部隊人数になるように切り替わらなかったら
			if ( !checkStationCount() || maxPlayer != count || _stationMax != _stationCount )
			{
				_returnReason = RETURN_REASON.CHANGE_PLAYER_STATION;
				fsm.setState( STATE.WAIT_END_JOINT );
				return FsmSystem.ACTION.END;
			}
			float deltaTime = TimeAdapter.getInstance().deltaTime;
			_tmpTimer -= deltaTime;
			_dispJointTimer -= deltaTime;
			_showRuleTimer -= deltaTime;

			//-- 準備出来ていたなら何もしない
			if ( NetworkManager.getInstance().isReady ) return FsmSystem.ACTION.END;

			if ( _tmpTimer > 0.0f )
			{
				//-- ジョイント後 なおかつ Tmp 数値が 0.0f より大きい間は待つ
				return FsmSystem.ACTION.END;
			}


			parent.recieveDatasToCharacterUI();

			if ( _showRuleTimer <= 0.0f )
			{
				ui.showSubmitMapSelectMassageMapInfo();
				// Pushing the timer to float.MaxValue keeps it from reaching zero again, so the
				// message is shown only once.
				_showRuleTimer = float.MaxValue;
			}

			if ( _dispJointTimer > 0.0f )
			{
				return FsmSystem.ACTION.END;
			}

			parent.startCloseJointRoom();

			//-- 切断をポストするので、切断を避けるために人数を戻しておく
			//-- ※この下で、部屋人数の入力リクエストを送ってしまうので
			parent.setTmpStation();

			//-- 部屋を閉じたら、直ちに入場したいことを伝える。
			//-- これで、部隊メンバーも一緒に連れて行ってくれるはず。
			//-- ※自分が入場するのは、マスターサーバーへ部屋を閉じたという
			//-- コールバックが行われてからになる
			parent.startGotoBattleDirect();

			fsm.setState( STATE.END );
			return FsmSystem.ACTION.CONTINUE;
		}

		/// <summary>
		/// ステーションの人数を確認する
		/// </summary>
		/// <returns>チェックに成功したか</returns>
		private bool checkStationCount()
		{
			// Station count is a ratchet: it may stay level or grow, never shrink. A rise is
			// stored as the new floor and passes; a drop fails without touching the floor. For
			// example, after a reading of 3, a reading of 4 passes and becomes the floor, while a
			// later 3 fails.
			NetworkManager networkManager = NetworkManager.getInstance();
			int stationCount = networkManager.getStationCount();
			
			//-- 引き下がるのはだめだよ
			if ( stationCount >= _stationCount )
			{
				_stationCount = stationCount;
				return true;
			}

			return false;
		}

		private void checkPlayerCount()
		{
			NetworkManager networkManager = NetworkManager.getInstance();
			int players = networkManager.getPlayerCount();

			_playerCount = players;
		}

		/// <summary>
		/// 開始する種類を設定
		/// </summary>
		/// <param name="type">開始する種類</param>
		public void setStartType( START_TYPE type )
		{
			_startType = type;
		}
		
		/// <summary>
		/// 開始する種類を見てセットする
		/// </summary>
		private void switchStartCloneByStartType()
		{
			switch ( _startType )
			{
				// END_JOINTING has no case here, so that start type leaves the inner state machine
				// where it is.
				case START_TYPE.EMBLEM_SELECT		: _fsm.setState( STATE.CLONE_IN_EMBLEM_SELECT );	break;
				case START_TYPE.CHARACTER_SELECT	: _fsm.setState( STATE.CLONE_IN_CHARACTER_SELECT );	break;
				case START_TYPE.JOINTING			: _fsm.setState( STATE.JOINTING );					break;
				default: break;
			}
		}

		/// <summary>
		/// ランダムに開始できるジョイントタイプをセット
		/// </summary>
		/// <returns>ジョイントタイプ</returns>
		private NetworkManager.JOINT_TYPE selectRandomJointType()
		{
			// With no parent, MAX_VS_MAX is the fallback so callers always get a usable type.
			if ( parent == null ) return NetworkManager.JOINT_TYPE.MAX_VS_MAX;

			//-- ランダムのマネージャー取得
			RandomManager randomManager = RandomManager.getInstance();
			NetworkManager.JOINT_TYPE jointType = NetworkManager.JOINT_TYPE.MAX_VS_MAX;

			if ( parent.isMultiMembersInStation )
			{
				//-- ソロ対戦タイプ
				jointType = JOINT_SOLO[ randomManager.range( 0 , JOINT_SOLO.Length ) ];
			}
			else
			{
				//-- 多人数頑張るタイプ
				jointType = JOINT_MAX[ randomManager.range( 0 , JOINT_MAX.Length ) ];
			}

			return jointType;
		}

		/// <summary>
		/// ジョイントタイプのローテーション
		/// </summary>
		private void circulateJointType()
		{
			//--現在のテンポラリを取得
			NetworkManager.JOINT_TYPE tmpJointType = _jointType;
			// The table maps the current joint type to the next in the rotation. A type missing
			// from the table falls back to a random pick, so _jointType is always assigned here.
			if ( !JOINT_TYPE_CIRCULATION.TryGetValue( tmpJointType ,out _jointType ) )
			{
				//-- 取得できなかったらランダムにして適当なものを返しておく
				_jointType = selectRandomJointType();
			}
		}

		/// <summary>
		/// ジョイントタイプを決める
		/// </summary>
		/// <returns>ジョイントタイプ</returns>
		private NetworkManager.JOINT_TYPE getJointType()
		{
			if ( parent == null ) return NetworkManager.JOINT_TYPE.MAX_VS_MAX;

			NetworkManager networkManager = NetworkManager.getInstance();
			NetworkManager.JOINT_TYPE jointType = NetworkManager.JOINT_TYPE.MAX_VS_MAX;

			if ( parent.isMultiMembersInStation )
			{
				//-- ソロ対戦タイプ
				jointType = ( networkManager.getStationCount() == 2 ) ? NetworkManager.JOINT_TYPE.SOLO_VS_SOLO : NetworkManager.JOINT_TYPE.SOLO_VS_MAX;
			}
			else
			{
				//-- 多人数頑張るタイプ
				jointType = ( GameSceneManager.getInstance().param.multiplayParam.maxPlayer == networkManager.getStationCount() ) ? NetworkManager.JOINT_TYPE.MAX_VS_MAX : NetworkManager.JOINT_TYPE.MAX_VS_SOLO;
			}

			return jointType;
		}
	}

	/// <summary>
	/// 再クローンステート
	/// </summary>
	private class ReCloneState : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		/// <summary>
		/// 再クローンでの状態遷移の番号
		/// </summary>
		private struct State
		{
			public int INIT;
			public int WAIT_INFO_UPDATE;
			public int WAIT_READY;
			public int WAIT_SUB_PROCESS;
			public int OPEN_ROOM;
			public int END;
		}

		//===================================================================
		// MEMBER
		//===================================================================
		/// <summary>
		/// 状態遷移の番号
		/// </summary>
		private readonly State STATE;

		/// <summary>
		/// ステートを管理するのに使用
		/// </summary>
		private FsmSystem _fsm         = new FsmSystem();

		public ReCloneState( string stateName , GPInternetReadyUI readyUI  ,GPInetFreeReadyState parent ) : base( stateName , readyUI , parent )
		{
			// The capacity of 6 matches the six states added below. Adding a state needs a larger
			// value.
			_fsm.init( 6 );
			
			STATE.INIT					= _fsm.add( new FsmState( "init" ,				null ,null ,	null ) );
			STATE.WAIT_INFO_UPDATE		= _fsm.add( new FsmState( "waitInfoUpdate" ,	null ,execWaitInfoUpdate ,	null ) );
			STATE.WAIT_READY			= _fsm.add( new FsmState( "waitReady" ,			entryWaitReady ,execWaitReady ,	null ) );

			STATE.WAIT_SUB_PROCESS		= _fsm.add( new FsmState( "waitSubProcess" ,	null ,execWaitSubProcess ,	null ) );
			STATE.OPEN_ROOM				= _fsm.add( new FsmState( "openRoom" ,			entryOpenRoom ,execOpenRoom ,	null ) );
			STATE.END					= _fsm.add( new FsmState( "end" ,				entryEnd ,null ,	null ) );

			//-- 構築
			_fsm.execute();
		}

		/// <summary>
		/// ステートに入った時の処理
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		public override void entry( FsmSystem fsm )
		{
			_fsm.setState( STATE.WAIT_INFO_UPDATE );
		}

		/// <summary>
		/// ステートを実行
		/// </summary>
		/// <param name="fsm">参照しているステートマシン(ほぼ自分)</param>
		/// <returns>処理が続けて実行できるかどうか</returns>
		public override FsmSystem.ACTION execute( FsmSystem fsm )
		{
			//-- メンバーリストの要請が来ていないか確認する
            checkInvitation();
            
			_fsm.execute();

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// ステートを抜けた時の処理,特になし
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		public override void exit( FsmSystem fsm )
		{
			// This drives the inner machine back to INIT, which has no handlers, so it stays idle
			// until entry selects a state again.
			_fsm.setState( STATE.INIT );
			_fsm.execute();
			_fsm.execute();
		}

		//===================================================================
		// EVENT MSG
		//===================================================================

		/// <summary>
		/// 相互作用メッセージ
		/// </summary>
		/// <param name="msg">メッセージタイプ</param>
		/// <param name="param">相互作用メッセージにくっつけるパラメタ</param>
		public void onInteractionMsg( GPInternetReadyUI.INTERACTION_MSG msg , GPInternetReadyUI.IInteractionMsgParam param=null )
		{
		}

		//===================================================================
		// EXEC
		//===================================================================

		/// <summary>
		/// 情報更新を待っている処理
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execWaitInfoUpdate( FsmSystem fsm )
		{
			if ( parent != null && parent.isExecuteSubFsm() ) return FsmSystem.ACTION.END;
			fsm.setState( STATE.WAIT_READY );
			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// クローンを終了して準備を待つ
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		private void entryWaitReady( FsmSystem fsm )
		{
			NetworkManager networkManager = NetworkManager.getInstance();

			// The clone ends on entry, and execWaitReady then waits for the network to report
			// ready again.
			networkManager.endClone();
		}

		/// <summary>
		/// 準備状態に移行するのを待つ
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execWaitReady( FsmSystem fsm )
		{
			NetworkManager networkManager = NetworkManager.getInstance();
			if ( !networkManager.isReady ) return FsmSystem.ACTION.END;

			if ( networkManager.isHost  && parent != null )
			{
				// Only the host writes the room info, and it does so before the room is opened or
				// character select restarts.
				parent.startSetRoomInfo();
			}

			// With a single station this client must open the room itself through the sub process.
			// With two or more stations it goes straight to END.
			if ( networkManager.getStationCount() < 2 )
			{
				//-- ステーションが１人なら、部屋を開く処理へ
				fsm.setState( STATE.WAIT_SUB_PROCESS );
			}
			else
			{
				//-- 複数ステーションならそのまま終了へ
				fsm.setState( STATE.END );
			}

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// サブステートが終了するのを待っている処理
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execWaitSubProcess( FsmSystem fsm )
		{
			if ( parent == null || parent.isExecuteSubFsm() ) return FsmSystem.ACTION.END;
			
			fsm.setState( STATE.OPEN_ROOM );
			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// 部屋を開く処理の実行
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		private void entryOpenRoom( FsmSystem fsm )
		{
			if ( parent == null ) return;
			parent.startOpenRoom();
		}

		/// <summary>
		/// 部屋が開き終わるのを待っている処理
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execOpenRoom( FsmSystem fsm )
		{
			if ( parent == null || parent.isExecuteSubFsm() ) return FsmSystem.ACTION.END;
			fsm.setState( STATE.END );

			return FsmSystem.ACTION.END;
		}

		//===================================================================
		// ENTRY
		//===================================================================

		/// <summary>
		/// 終了のエントリー
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		private void entryEnd( FsmSystem fsm )
		{
			if ( parent == null || ui == null ) return;

			// Character select restarts before the clone type is chosen from the room type.
			parent.startCharacterSelect();
			parent.switchStartCloneByRoomType();
		}
	}

	/// <summary>
	/// 切断ステート
	/// </summary>
	private class DisconnectState : AbstractState, GPInternetReadyUI.IInteractionMsgReceiver
	{
		/// <summary>
		/// 切断での状態遷移の番号
		/// </summary>
		private struct State
		{
			public int INIT;
			public int WAIT_UI;
			public int WAIT_INFO_UPDATE;
			public int FOR_BACK_TO_TOP;
			public int BY_ROOM_FULL;
			public int END;
		}

		//===================================================================
		// MEMBER
		//===================================================================
		/// <summary>
		/// 状態遷移の番号
		/// </summary>
		private readonly State STATE;

		/// <summary>
		/// 切断理由から遷移するステートへの対応表
		/// </summary>
		private readonly Dictionary<int,int> DISCONNECT_STATE_TBL;

		/// <summary>
		/// ステートを管理するのに使用
		/// </summary>
		private FsmSystem _fsm = new FsmSystem();

		public DisconnectState( string stateName , GPInternetReadyUI readyUI  ,GPInetFreeReadyState parent ) : base( stateName , readyUI , parent )
		{
			//-- ステートマシンを作成
			_fsm.init( 6 );

			STATE.INIT					= _fsm.add( new FsmState( "init" ,				null ,null ,			null ) );
			// WAIT_UI has no handlers. It only leaves through the DECIDE_ROOM_NOT_FOUND message,
			// which goes back to top and ends.
			STATE.WAIT_UI				= _fsm.add( new FsmState( "waitUI" ,			null ,null ,			null ) );
			STATE.WAIT_INFO_UPDATE		= _fsm.add( new FsmState( "waitInfoUpdate" ,	entryWaitInfoUpdate ,execWaitInfoUpdate ,	null ) );
			STATE.FOR_BACK_TO_TOP		= _fsm.add( new FsmState( "forBackToTop" ,		entryDisconnect ,execForBackToTop ,	null ) );
			STATE.BY_ROOM_FULL			= _fsm.add( new FsmState( "byRoomFull" ,		entryDisconnect ,execByRoomFull ,	null ) );

			STATE.END					= _fsm.add( new FsmState( "end" ,				null ,null ,	null ) );

			//-- 構築
			_fsm.execute();

			// Only reasons listed here have their own state. Any other value falls back to
			// FOR_BACK_TO_TOP in execWaitInfoUpdate.
			DISCONNECT_STATE_TBL = new Dictionary<int,int>()
			{
				{ (int)DISCONNECT_REASON.FOR_BACK_TO_TOP , STATE.FOR_BACK_TO_TOP },
				{ (int)DISCONNECT_REASON.BY_ROOM_FULL , STATE.BY_ROOM_FULL },
			};
		}

		/// <summary>
		/// ステートに入った時の処理
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		public override void entry( FsmSystem fsm )
		{
			_fsm.setState( STATE.WAIT_INFO_UPDATE );
		}

		/// <summary>
		/// ステートを実行
		/// </summary>
		/// <param name="fsm">参照しているステートマシン(ほぼ自分)</param>
		/// <returns>処理が続けて実行できるかどうか</returns>
		public override FsmSystem.ACTION execute( FsmSystem fsm )
		{
			_fsm.execute();

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// ステートを抜けた時の処理,特になし
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		public override void exit( FsmSystem fsm )
		{
			// This brings the inner machine back to INIT, which has no handlers, so a later entry
			// starts cleanly.
			_fsm.setState( STATE.INIT );
			_fsm.execute();
			_fsm.execute();
		}

		//===================================================================
		// EVENT
		//===================================================================

		/// <summary>
		/// 相互作用メッセージ
		/// </summary>
		/// <param name="msg">メッセージタイプ</param>
		/// <param name="param">相互作用メッセージにくっつけるパラメタ</param>
		public void onInteractionMsg( GPInternetReadyUI.INTERACTION_MSG msg , GPInternetReadyUI.IInteractionMsgParam param=null )
		{
			switch ( msg )
			{
				case GPInternetReadyUI.INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND :
					if ( ui != null )
					{
						ui.closeNoRoomNotification();
					}

					if ( parent != null )
					{
						parent.backToTop();
					}
					_fsm.setState( STATE.END );
					break;
			}

		}

		//===================================================================
		// ENTRY
		//===================================================================
		
		/// <summary>
		/// 情報更新するステートのエントリー
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		private void entryWaitInfoUpdate( FsmSystem fsm )
		{
			if ( ui == null || parent == null ) return;
				
			//-- ステートに入る前に切断理由を取得
			DISCONNECT_REASON type = parent.getDisconnectReason();

			//-- 理由によって読み込み画面へ
			switch ( type )
			{
				// Only the back-to-top reason shows the connect dialog. A full room waits silently
				// for the UI.
				case DISCONNECT_REASON.FOR_BACK_TO_TOP : ui.showConnectDialog(); break;
				default : break;
			}
		}
		
		/// <summary>
		/// 情報更新するステートの実行
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execWaitInfoUpdate( FsmSystem fsm )
		{
			// The reason is read only after the parent's sub process has finished, so it reflects
			// the final value.
			if ( parent != null && parent.isExecuteSubFsm() ) return FsmSystem.ACTION.END;

			//-- 切断するために必要な値を取得
			int type = 0;
			if ( parent != null ) type = ( int )parent.getDisconnectReason();

			//-- 取得と同時に次の処理へ
			int state;
			if ( DISCONNECT_STATE_TBL.TryGetValue( type , out state ) )
			{
				fsm.setState( state );
			}
			else
			{
				fsm.setState( STATE.FOR_BACK_TO_TOP );
			}
			return FsmSystem.ACTION.END;
		}

		//===================================================================
		// EXEC
		//===================================================================
		
		/// <summary>
		/// 切断開始
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		private void entryDisconnect( FsmSystem fsm )
		{
			NetworkManager networkManager = NetworkManager.getInstance();
			// Both disconnect paths share this entry. Their exec handlers wait for isStarted
			// before moving on.
			networkManager.disconnect(false);
		}

		/// <summary>
		/// 切断が終わったらトップへ戻る
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execForBackToTop( FsmSystem fsm )
		{
			NetworkManager networkManager = NetworkManager.getInstance();
			if ( !networkManager.isStarted ) return FsmSystem.ACTION.END;

			if ( parent != null )
			{
				parent.backToTop();
			}

			fsm.setState( STATE.END );
			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// 切断が終わったら UI 待ちへ
		/// </summary>
		/// <param name="fsm">ステートマシン</param>
		/// <returns>処理を続けるかどうか</returns>
		private FsmSystem.ACTION execByRoomFull( FsmSystem fsm )
		{
			NetworkManager networkManager = NetworkManager.getInstance();
			if ( !networkManager.isStarted ) return FsmSystem.ACTION.END;

			fsm.setState( STATE.WAIT_UI );
			// CONTINUE lets the switch to WAIT_UI happen without waiting.
			return FsmSystem.ACTION.CONTINUE;
		}
	}
	#endregion // Concretestates

	//===================================================================
	// ENUM
	//===================================================================
	public enum START_TYPE
	{
		TOP ,							//-- トップから開始
		REMATCH ,						//-- フリー対戦へ戻る
		TEAM_REMATCH ,					//-- 部隊対戦へ戻る
		/// <summary>
		/// MAX counts the members above it and is not a start type itself.
		/// </summary>
		MAX ,
	}

	/// <summary>
	/// 切断する理由
	/// </summary>
	public enum DISCONNECT_REASON
	{
		FOR_BACK_TO_TOP ,	//-- くだらない事なのですぐトップへ戻りたい
		/// <summary>
		/// This leads to the WAIT_UI state instead of returning to the top screen.
		/// </summary>
		BY_ROOM_FULL ,		//-- フリー人数満たなかったので、強制終了したい
	}

	/// <summary>
	/// 今回のプレイヤーの情報と現在のステート
	/// </summary>
	private struct RecieveData
	{
		public NetworkManager.PlayerInfo playerInfo;
		public int stateIndex;
	}

	private struct SearchedRoomInfo
	{
		public NetworkManager.RoomGameInfo roomInfo;
		public uint browsIndex;
	}
	//===================================================================
	// ENUM
	//===================================================================
	// State stands again in GPInetFreeReadyState.cs; that copy is built.
#if DUPLICATE_DEFINITION
	/// <summary>
	/// チーム部屋作り
	/// </summary>
	private struct State
	{
		public int INIT;										//-- 初期化ステート

		public int TO_TOP;										//-- ゲーム状態からトップ状態になる遷移ステート

		public int TOP;											//-- 準備トップ
		public int RETURN_TO_WAIT_UI;							//-- マッチング等からきたので何か処理な間など
		public int WAIT_UI;										//-- マッチング等待ちUIの時

		public int RESTORE_SETTINGS_FOR_REMATCH;				//-- 再戦のためにステータスをそのままにして通信だけ閉じる
		public int RESTORE_SETTINGS_FOR_TEAM_REMATCH;			//-- 部隊再戦のためにステータスをそのままにして通信だけ閉じる
		public int QUICK_MATCH;									//-- クイックマッチ(ルールフリーの人数適当で申請)
		public int CREATE_ROOM;									//-- ルームを作る
		public int SEARCH_ROOM;									//-- ルームを探す
		public int SEARCH_FRIEND_ROOM;							//-- フレンドのルームを探す
		public int INVITE_FRIENDS;								//-- フレンドを招待する
		public int JOIN_INVITED_ROOM;							//-- 招待したら参加する

		public int READY_FOR_REMATCH;							//-- 再戦開始
		public int READY_FOR_RANDOM;							//-- クイックマッチ開始
		public int READY_FOR_SEARCH_OR_CREATE;					//-- 部屋を探すかあるいは作る

		public int CLONE_ALL;									//-- すべて参加する時のクローン
		public int CLONE_TEAM;									//-- チーム参加する時のクローン
		public int RE_CLONE;									//-- 最初に呼ばれる通信などが行われる

		public int DISCONNECT;											//-- 切断するときに使う

		public int WAIT_SUB_STATE_FOR_CLOSE_ROOM;								//-- 部屋を閉じたい
		public int CLOSE_ROOM_FOR_BATTLE;										//-- 部屋を閉じる
		public int WAIT_SUB_STATE_FOR_BATTLE;									//-- 次の画面に戻したい
		public int WAIT_GET_ROOM_INFO_FOR_BATTLE;								//-- バトルのために情報処理に待ちたい
		public int WAIT_STATE_FOR_BATTLE;										//-- バトルのために待ちたい
		public int GOTO_BATTLE;													//-- バトルに進む
		public int END_CLONE_GOTO_BATTLE;										//-- クローンを切ってバトルに行く
		public int END;															//-- 終了
	}
#endif

	// SubState stands again in GPInetFreeReadyState.cs; that copy is built.
#if DUPLICATE_DEFINITION
	/// <summary>
	/// サブ処理での状態遷移の番号
	/// </summary>
	private struct SubState
	{
		public int INIT;
		public int GET_ROOM_INFO;
		public int GET_LOCAL_ROOM_INFO;
		public int GET_JOINT_ROOM_INFO;
		public int SET_ROOM_INFO;
		public int OPEN_ROOM;
		public int CLOSE_ROOM;
		public int CLOSE_JOINT_ROOM;
	}
#endif
}
