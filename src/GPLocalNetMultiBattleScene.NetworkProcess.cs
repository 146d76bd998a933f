/*
 * Builds the network process for the local-network GP battle scene by handing the base class a
 * battle-phase handler and a result-phase handler. The battle handler arms a 10 second timer when
 * start sync is entered, lowers it each start-sync update, and reports a timeout once it drops
 * below zero. The error checks read the NetworkManager singleton, except in the LAST_PLAYER state,
 * where they report no error. When no error is flagged, onUpdateHandlingErrorNone picks the next
 * state from whether the network was ever started, how many stations remain and whether a team has
 * lost all its members.
 */
using UnityEngine;
using UnityEngine.UI;


// GP用ローカル通信対戦ネットワーク進行クラス.
public partial class GPLocalNetMultiBattleScene : AbstractGPNetBattleScene {

	// ネットワーク進行クラス.
	private class NetworkProcess : AbstractNetworkProcess {

		//=========================================================================
		// コンストラクタ.
		//=========================================================================
		public NetworkProcess( GPLocalNetMultiBattleScene scene, AbstractGPNetworkMultiBattleUIBase ui, int playerCntInStation ) : base(
			new NetworkProcessBattle( scene, ui, playerCntInStation ),
			new NetworkProcessResult( scene, ui )
		) {
		}

		// ネットワーク対戦専用のバトル進行クラス.
		private class NetworkProcessBattle : AbstractNetworkProcessBattle {
			// 同期待ち時間制限.
			private const float WAIT_SYNC_TIME_LIMIT = 10.0f;
			// LocalNet用のバトルシーン.
			private GPLocalNetMultiBattleScene _localNetBattleScene;
			// 制限チェック用のタイマー.
			private float _tmpTimer = 0.0f;
			//--------------------------------------------------
			// コンストラクタ.
			//--------------------------------------------------
			public NetworkProcessBattle( GPLocalNetMultiBattleScene scene, AbstractGPNetworkMultiBattleUIBase ui, int playerCntInStation ) : base(
				scene,
				ui,
				playerCntInStation
			) {
				// Kept as the concrete scene type so that onUpdateHandlingErrorNone can ask it for
				// per-team member counts.
				_localNetBattleScene = scene;
			}

			//--------------------------------------------------
			// メソッド(protected).
			//--------------------------------------------------
			// 開始同期ステート処理開始のタイミングで呼ばれる.// override.
			protected override void entryStartSyncInternal() {
				// Rearmed on every entry, so each start sync gets the full 10 seconds.
				_tmpTimer = WAIT_SYNC_TIME_LIMIT;
			}
			// 開始同期ステート更新処理.// override.
			protected override void execStartSyncInternal() {
				TimeAdapter timeAdapter = SingletonBase<TimeAdapter>.getInstance();
				// The timer may go negative; checkErrorToTopWhileWaitSync only tests whether it is
				// below zero.
				_tmpTimer -= timeAdapter.deltaTime;
			}

			// トップへのエラー処理が発生したことでもたらすエラー処理を行う.// override.
			protected override void onErrorToTopWhenStartSync() {
			}

			// 処理クラスの状態が最後の一人になった場合に呼ばれる処理.// override.
			protected override void onLastPlayer() {
			}

			// 処理クラスの状態が残ったもう一人がいなくなった場合に呼ばれる処理.// override.
			protected override void onOpponentHasGoneAway() {
			}

			// トップへのエラー処理へ行くかチェックする.// override.
			protected override bool checkErrorToTop() {
				// Once this player is the last one left, network errors no longer send the scene
				// to the top.
				if( isState( STATE.LAST_PLAYER ) == true ){
					return false;
				}
				NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				return networkManager.isError;
			}
			// Roomへのエラー処理へ行くかチェックする.// override.
			protected override bool checkErrorToRoom() {
				if( isState( STATE.LAST_PLAYER ) == true ){
					return false;
				}
				NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// A room error needs both conditions: the process must want sync, and the manager
				// must report it is not synced.
				return ( needSync == true ) && ( networkManager.isSync == false );
			}

			// 汎用バトル用エラー処理の処理分岐更新(エラー無し).// override.
			protected override void onUpdateHandlingErrorNone() {
				NetworkManager networkManager = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// 一度でも開始していた場合.
				if( networkManager.isStarted == true ){
					// This check runs first, so a network that was ever started always leads to
					// ERROR_TO_TOP, even when only one station remains.
					setState( STATE.ERROR_TO_TOP );
					return;
				}
				// ステーション的に自分が一人である場合.
				if( networkManager.getStationCount() <= 1 ){
					// A station count of one or less means no other station is connected.
					setState( STATE.LAST_PLAYER );
					return;
				}

				// プレイヤー参加するチーム所属を走査する.
				if( _localNetBattleScene != null ){
					// The first team in GP_TEAMS with no participating members sets
					// OPPONENT_HAS_GONE_AWAY; the break keeps the state from being set again for a
					// later team.
					foreach( int teamInt in BattleDef.GP_TEAMS ){
						int teamMemberCount = _localNetBattleScene.getParticipatingGameTeamMemberCount( (MoveSceneParam.GPTeamParam.TEAM_TYPE)teamInt );
						if( teamMemberCount > 0 ){
							continue;
						}

						// 参加プレイヤーがいなくなったことを検知.
						setState( STATE.OPPONENT_HAS_GONE_AWAY );
						break;
					}
				}
			}

			// 汎用バトル用のエラー処理の処理分岐更新(トップへのエラー処理のみ).// override
			protected override bool checkErrorToTopWhileWaitSync() {
				// The test is strict, so a timer of exactly 0.0 is not yet a timeout; the next
				// frame's deltaTime pushes it below zero.
				return ( _tmpTimer < 0.0f );
			}
		}
		// ネットワーク対戦専用のバトル結果進行クラス.
		private class NetworkProcessResult : AbstractNetworkProcessResult {
			//--------------------------------------------------
			// コンストラクタ.
			//--------------------------------------------------
			public NetworkProcessResult( AbstractGPNetBattleScene scene, AbstractGPNetworkMultiBattleUIBase ui ) : base(
				scene,
				ui
			) {
			}
		}
	}
}
