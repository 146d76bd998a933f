/*
 * Runs the internet free-battle scene: at match start it snapshots the player's gems and GP league
 * score, and at the result it adds a victory bonus and a participation gem bonus to those
 * snapshots, clamps the score inside the current league and saves. Both snapshots travel through
 * `GameSceneManager.param.multiBattleScoreParam`, so `onStartMatch` must run before
 * `onStartMatchResult`. The nested `NetworkProcess` pairs a battle-phase handler with a
 * result-phase handler. The battle handler gives up start-up sync after a 20-second timer and
 * watches for a lone player or an emptied team. A rematch goes back to the ready scene with the
 * network data synced to its clone.
 */
using UnityEngine;
using System.Xml.Serialization;

//<summary>
// インターネット　フリー対戦シーン
//</summary>
public partial class GPInetFreeMultiBattleScene : AbstractGPNetBattleScene, GPInternetResultUI.IGetGpLeagueIcon
{
	///<summary>準備シーン名</summary>
	protected override string readySceneName { get{ return "GPInternetReady"; } }
	//<summary>自駒プレイヤー番号</summary>
	int _myPlayerIndex = -1;


	/// <summary>
	/// Hands the result UI its league icons by delegating to `LeagueManager`, which is how this
	/// scene satisfies `IGetGpLeagueIcon`.
	/// </summary>
	public Sprite getGpLeagueIcon( GPLeagueDataTable.GPLeagueData gpLeagueData )
	{
		LeagueManager leagueMgr = SingletonBase<LeagueManager>.getInstance();
		return leagueMgr.getGpLeagueIcon(gpLeagueData);
	}

	//<summary>
	// メイン更新前処理
	//</summary>
	protected override void mainStart()
	{
		base.mainStart();

		NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Registers an OS hook on the network manager with room timing and the `END_ALONE` process
		// for the rest of this scene.
		networkMgr.setOSHookInfo( new NetworkManager.OSHookInfo
			{
				timing = NetworkManager.OSHookInfo.TIMING.ROOM,
				process = NetworkManager.OSHookInfo.PROCESS.END_ALONE
			} );

		// Only a `GPInternetMultiBattleUI` gets the icon provider; any other UI type fails the
		// `as` cast and is left untouched.
		GPInternetMultiBattleUI ui = _ui as GPInternetMultiBattleUI;
		if( ui != null ){
			ui.setGetGpLeagueIconInterface( this );
		}
	}

	//<summary>
	// マッチ開始時の処理
	//</summary>
	protected override void onStartMatch()
	{
		GameSceneManager sceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData saveSystemData = saveMgr.systemData;

		// Remembers which player index is this device's own piece, so the result can find this
		// player's team.
		_myPlayerIndex = sceneMgr.param.netBattleParam.myPlayerIndex;
		
		// 所持宝石数保持
		sceneMgr.param.multiBattleScoreParam.beforeGems = saveSystemData.gems;

		// GPリーグ点数を設定
		sceneMgr.param.multiBattleScoreParam.beforeGpLeagueScore = saveSystemData.gpLeagueScore;
	}

	//<summary>
	// マッチ結果開始時の処理
	//</summary>
	protected override void onStartMatchResult( MoveSceneParam.GPTeamParam.TEAM_TYPE matchWinnerTeamType )
	{
		GameSceneManager sceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		sceneMgr.param.multiBattleScoreParam.resetGpScoreBonusAndPenarty();
		sceneMgr.param.multiBattleScoreParam.resetGemsBonus();

		SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData saveSystemData = saveMgr.systemData;

		uint currentGpLeagueScore = sceneMgr.param.multiBattleScoreParam.beforeGpLeagueScore;
		uint beforeGems = sceneMgr.param.multiBattleScoreParam.beforeGems;
		LeagueManager leagueMgr = SingletonBase<LeagueManager>.getInstance();
		GPLeagueDefData gpLeagueDef = leagueMgr.gpLeagueDef;

		// 所在GPリーグの最大GPリーグ点数を取得
		uint currentLeagueMaxScore = 0;
		// The clamp ceiling is one below the current league's `scoreUpperLimit`, so a free battle
		// can never move the score out of its league. If no league matches the score, the ceiling
		// stays 0.
		GPLeagueDataTable.GPLeagueData currentLeagueData = leagueMgr.findGpLeagueByScore( currentGpLeagueScore );
		if( currentLeagueData != null ){
			currentLeagueMaxScore = currentLeagueData.scoreUpperLimit - 1;
		}

		// リーグスコアボーナス設定
		MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus leagueScoreBonus
			= MoveSceneParam.MultiBattleScoreParam.GPLeagueScoreBonus.create();
		MoveSceneParam.GPTeamParam.TEAM_TYPE myTeamType
			= battleInfoAdapter.getTeamTypeByPlayerIndex( _myPlayerIndex );
		// Only a win earns score here; a loss or a draw leaves the bonus at the values `create()`
		// gave it.
		if( myTeamType == matchWinnerTeamType )
		{
			leagueScoreBonus.victoryBonus = gpLeagueDef.freeBattleVictoryBonusScore;
		}

		// 宝石ボーナス設定
		MoveSceneParam.MultiBattleScoreParam.GemsBonus gemsBonus = getGemsBonusByParticipatedInBattle();

		// 保存データに反映
		uint totalLeagueScoreBonus = leagueScoreBonus.calcSum();
		// For example, with a score of 995, a league upper limit of 1000 and a victory bonus of
		// 10, the sum 1005 is clamped to 999.
		uint afterGpLeagueScore = MathUtility.clamp( currentGpLeagueScore + totalLeagueScoreBonus, 0, currentLeagueMaxScore );
		// The change is measured against the current save, so the new balance equals the
		// start-of-match gems plus the bonus sum. For example, with 100 gems before, a bonus of 30
		// and 90 gems now, the change is 40 and the balance becomes 130.
		uint gemsChange = gemsBonus.getSum() + beforeGems - saveSystemData.getGems();
		saveSystemData.gpLeagueScore = afterGpLeagueScore;
		saveSystemData.addGems( gemsChange );
		// Saving happens only after both the score and the gems are written, so one save covers
		// both.
		saveMgr.startSystemSave();

		// ボーナス保存
		sceneMgr.param.multiBattleScoreParam.gpLeagueScoreBonus = leagueScoreBonus;
		// The score bonus replaces the stored value, but the gem bonus is added onto the stored
		// total after the reset above.
		sceneMgr.param.multiBattleScoreParam.gemsBonus.add( gemsBonus );
	}

	//<summary>
	// 通信プロセス作成
	//</summary>
	protected override AbstractGPNetBattleScene.AbstractNetworkProcess createNetworkProcess
		( AbstractGPNetworkMultiBattleUIBase ui, int playerCntInStation )
	{
		return new NetworkProcess( this, ui, playerCntInStation );
	}


	//<summary>
	//再戦
	//</summary>
	protected override void rematch()
	{
		// 再戦準備シーンから開始
		GameSceneManager sceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// A rematch re-enters the ready scene in its free-rematch mode instead of its top screen.
		sceneMgr.param.gpInternetReadyStartType = GPInternetReadyScene.START_TYPE.FREE_REMATCH;

		NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		networkMgr.syncDataToClone();

		backToReadyScene();
	}
	
	//<summary>
	// 準備シーン：通信時に戻る上段階のタイプを設定
	//</summary>
	protected override void setReadySceneNetTopStartType()
	{
		GameSceneManager sceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// After a network error the ready scene opens at the free-battle top.
		sceneMgr.param.gpInternetReadyStartType = GPInternetReadyScene.START_TYPE.FREE_TOP;
	}



	// ================================================================ //
	// NetworkProcess
	// ================================================================ //

	class NetworkProcess : AbstractGPNetBattleScene.AbstractNetworkProcess
	{
		/// <summary>
		/// Builds the base process from a battle-phase handler and a result-phase handler, both
		/// tied to this scene and UI.
		/// </summary>
		public NetworkProcess( GPInetFreeMultiBattleScene scene,
			AbstractGPNetworkMultiBattleUIBase ui, int playerCntInStation )
		: base( new NetworkProcessBattle( scene, ui, playerCntInStation ), new NetworkProcessResult( scene, ui ) )
		{
		}

		// ---------------------------------------------------------------- //
		// NetworkProcessBattle
		// ---------------------------------------------------------------- //

		class NetworkProcessBattle : AbstractGPNetBattleScene.AbstractNetworkProcess.AbstractNetworkProcessBattle
		{
			/// <summary>
			/// Seconds allowed for the start-up sync before the battle handler reports an error and
			/// leaves for the top.
			/// </summary>
			const float			WAIT_SYNC_TIME_LIMIT	= 20.0f;
			GPInetFreeMultiBattleScene	_inetFreeBattleScene	= null;
			float				_tmpTimer;		// 一時的に使用するタイマー（状態ごとの用途）


			public NetworkProcessBattle(
				GPInetFreeMultiBattleScene scene, AbstractGPNetworkMultiBattleUIBase ui, int playerCntInStation
			)
			: base( scene, ui, playerCntInStation )
			{
				_inetFreeBattleScene = scene;
			}

			//=========================================================
			// 状態ごとの処理
			//=========================================================

			///<summary>
			// 同期開始時の状態に入る（エントリー）
			///</summary>
			protected override void entryStartSyncInternal()
			{
				// The timer is re-armed on each entry to the sync-start state. Each frame,
				// `execStartSyncInternal` subtracts the frame time, and
				// `checkErrorToTopWhileWaitSync` fires once the timer drops below zero.
				_tmpTimer = WAIT_SYNC_TIME_LIMIT;
			}

			///<summary>
			// 同期開始時の状態中に実行する
			///</summary>
			protected override void execStartSyncInternal()
			{
				_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			}

			///<summary>
			//同期開始時にトップへエラー発生時の実行処理
			///</summary>
			protected override void onErrorToTopWhenStartSync()
			{
			}
			
			///<summary>
			//通信参加者が自分一人になった
			///</summary>
			protected override void onLastPlayer()
			{
			}
			
			///<summary>
			//対戦相手が離脱した
			///</summary>
			protected override void onOpponentHasGoneAway()
			{
			}


			//=========================================================
			// 状態遷移チェック
			//=========================================================

			///<summary>
			//ネットワークエラーにより、トップ状態へ移行できるかチェックするための共通処理をします
			///</summary>
			protected override bool checkErrorToTop()
			{
				// When only this player remains, network errors are not reported, so the
				// lone-player state is not overridden by a move to the top.
				if( isState( STATE.LAST_PLAYER ) ){ return false; }

				NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				return networkMgr.isError;
			}

			///<summary>
			//ネットワークエラーにより、ルーム待機状態へ移行できるかチェックする共通処理をします
			///</summary>
			protected override bool checkErrorToRoom()
			{
				if( isState( STATE.LAST_PLAYER ) ){ return false; }

				NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// This asks for a return to the room only when the current state needs sync and
				// the network manager reports that it is no longer in sync.
				return needSync && !networkMgr.isSync;
			}
			
			///<summary>
			//エラー処理中、正常時の処理をします
			///</summary>
			protected override void onUpdateHandlingErrorNone()
			{
				NetworkManager networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// One station or fewer means nobody else is connected. Otherwise, the first team
				// in `BattleDef.GP_TEAMS` with no participating members switches the state to
				// opponent-gone and ends the scan.
				if( networkMgr.getStationCount() <= 1 ){
					setState( STATE.LAST_PLAYER );
				}else if( _inetFreeBattleScene != null ){
					// ゲーム参加中のプレイヤーが全員いなくなったら対戦相手がいなくなった判定
					foreach( int teamId in BattleDef.GP_TEAMS ){
						int memberCount = _inetFreeBattleScene.getParticipatingGameTeamMemberCount( (MoveSceneParam.GPTeamParam.TEAM_TYPE)teamId );
						if( memberCount > 0 ){ continue; }
						setState( STATE.OPPONENT_HAS_GONE_AWAY );
						break;
					}
				}
			}

			///<summary>
			//同期開始状態中、トップへ抜けるチェックをします
			///</summary>
			protected override bool checkErrorToTopWhileWaitSync()
			{
				return _tmpTimer < 0.0f;
			}
			

		}


		// ---------------------------------------------------------------- //
		// NetworkProcessResult
		// ---------------------------------------------------------------- //

		class NetworkProcessResult : AbstractGPNetBattleScene.AbstractNetworkProcess.AbstractNetworkProcessResult
		{
			public NetworkProcessResult(
				AbstractGPNetBattleScene scene, AbstractGPNetworkMultiBattleUIBase ui 
			)
			: base( scene, ui )
			{
			}

		}
	}

}
