/*
 * Base scene for network battles. It adds a network layer to the shared battle scene and connects
 * the battle phases to the network manager. AbstractNetworkProcess owns one state machine for
 * battle and one for results, and forwards every call to whichever one setProcessType selected.
 * Its own machine first runs cloneToSync until it finishes, then ticks the current process each
 * frame. Awake creates the process through the subclass, starts it, and registers the
 * OS-disconnect handler and the battle state's send and receive callbacks; mainDestroy clears them
 * again. Leaving the scene always goes through disconnect, and the post-disconnect callback picks
 * the next scene.
 */
using UnityEngine;

/// <summary>
/// 通信対戦場面の抽象クラス.
/// オンラインとローカルで使用.
/// </summary>
public abstract partial class AbstractGPNetBattleScene : AbstractGPBattleSceneBase,
												 AbstractGPMultiBattleUIBase.IInteractionMsgReceiver
{
    /// <summary>
    /// The one element keeps its default of 0, so player index 0 is the only player listed as
    /// allowed to pause.
    /// </summary>
    private static readonly int[] ENABLE_PAUSE_PLAYER_INDICES = new int[1];
    /// <summary>
    /// ポーズ可能なプレイヤーか？をインデックスで返す.
    /// </summary>
    protected override int[] enablePausePlayers
	{
        get
		{
            return ENABLE_PAUSE_PLAYER_INDICES;
        }
    }

	/// <summary>
	/// 入力遅延.
	/// </summary>
	protected override uint inputDelay
	{
		get
		{
			// Read from the scene parameters on every access; entryStartSync passes it to the
			// network manager when sync starts.
			GameSceneManager scnMng = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			MoveSceneParam.NetBattleParam netBattleParam = scnMng.param.netBattleParam;
			return netBattleParam.inputDelay;
		}
	}

	/// <summary>
	/// 通信処理情報.
	/// </summary>
	protected abstract class AbstractNetworkProcess
	{
		/// <summary>
		/// 種別.
		/// </summary>
		public enum TYPE
		{
			BATTLE,
			RESULT
		}

		/// <summary>
		/// 通信処理の抽象クラス.
		/// </summary>
		private interface INetworkProcess
		{
			bool needSync { get; }
			bool isSync { get; }
			bool isError { get; }
			bool isDisconnect { get; }

			void update();
			void updateErrorDetection();
			void startSync();
			void endSync();
			void endJointRoom();
			void startNeedSync();
			void endNeedSync();
			void startErrorHandling();
			void endErrorHandling();
			void onDisconnectByOS();
			void disconnect(DisconnectParam disconnectParam);
		};

		/// <summary>
		/// 状態.
		/// </summary>
		private struct State
		{
			/// <summary>
			/// Holds state ids returned by _fsm.add; being readonly, the fields can be set only in
			/// the constructor.
			/// </summary>
			public int INIT;
			public int CLONE_TO_SYNC;
			public int MAIN;

		};
		private readonly State STATE;

		private AbstractNetworkProcessBattle _networkProcessBattle = null;
		private AbstractNetworkProcessResult _networkProcessResult = null;
		/// <summary>
		/// Target of every forwarded call and query; it starts at the battle process and
		/// setProcessType switches it.
		/// </summary>
		private INetworkProcess _curNetworkProcess = null;
		private FsmSystem _fsm = new FsmSystem();

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="networkProcessBattle">対戦中の通信処理.</param>
		/// <param name="networkProcessResult">リザルト中の通信処理.</param>
		protected AbstractNetworkProcess(AbstractNetworkProcessBattle networkProcessBattle,
										 AbstractNetworkProcessResult networkProcessResult)
		{
			// The argument matches the three states added below.
			_fsm.init(3);
			STATE.INIT = _fsm.add(new FsmState(	"init" ) );
			STATE.CLONE_TO_SYNC = _fsm.add(new FsmState(	"cloneToSync",
															null,
															this.execCloneToSync ) );
			STATE.MAIN = _fsm.add(new FsmState(	"main",
												null,
												this.execMain ) );
			// The "init" state has no handlers, so the machine stays idle until init() selects
			// cloneToSync.
			_fsm.execute();

			_networkProcessBattle = networkProcessBattle;
			_networkProcessResult = networkProcessResult;
			_curNetworkProcess = _networkProcessBattle;
		}

		/// <summary>
		/// 事前同期が必要か.
		/// </summary>
		public bool needSync
		{
			get
			{
				// Every query answers false when no process is selected.
				if (_curNetworkProcess == null) return false;
				return _curNetworkProcess.needSync;
			}
		}

		/// <summary>
		/// 同期しているか.
		/// </summary>
		public bool isSync
		{
			get
			{
				if (_curNetworkProcess == null) return false;
				return _curNetworkProcess.isSync;
			}
		}

		/// <summary>
		/// エラー状態か.
		/// </summary>
		public bool isError
		{
			get
			{
				if (_curNetworkProcess == null) return false;
				return _curNetworkProcess.isError;
			}
		}

		/// <summary>
		/// 切断状態か.
		/// </summary>
		public bool isDisconnect
		{
			get
			{
				if (_curNetworkProcess == null) return false;
				return _curNetworkProcess.isDisconnect;
			}
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		public void init()
		{
			// Called once from Awake; from here, update() runs cloneToSync until it hands over to
			// main.
			_fsm.setState(STATE.CLONE_TO_SYNC);
		}

		/// <summary>
		/// 通信処理種別の設定.
		/// </summary>
		/// <param name="type"></param>
		public void setProcessType(TYPE type)
		{
			switch(type)
			{
				case TYPE.BATTLE:
					_curNetworkProcess = _networkProcessBattle;
					break;
				case TYPE.RESULT:
					_curNetworkProcess = _networkProcessResult;
					break;
				default:
					// Values without a case fall back to the battle process.
					_curNetworkProcess = _networkProcessBattle;
					break;
			}
		}

		/// <summary>
		/// 更新.
		/// </summary>
		public void update()
		{
			// Ticks this outer machine; the current process is advanced only after it reaches
			// main.
			_fsm.execute();
		}

		/// <summary>
		/// エラー発生検知の更新.
		/// </summary>
		public void updateErrorDetection()
		{
			if (_curNetworkProcess == null) return;
			// Errors are not checked until cloneToSync has finished and the machine is in main.
			if (!_fsm.isState(STATE.MAIN)) return;

			_curNetworkProcess.updateErrorDetection();
		}

		/// <summary>
		/// ゲーム内同期開始.
		/// </summary>
		public void startSync()
		{
			if (_curNetworkProcess == null) return;
			_curNetworkProcess.startSync();
		}

		/// <summary>
		/// ゲーム内同期終了.
		/// </summary>
		public void endSync()
		{
			if (_curNetworkProcess == null) return;
			_curNetworkProcess.endSync();
		}

		/// <summary>
		/// 事前同期要求開始.
		/// </summary>
		public void startNeedSync()
		{
			if (_curNetworkProcess == null) return;
			_curNetworkProcess.startNeedSync();
		}

		/// <summary>
		/// 事前同期要求終了.
		/// </summary>
		public void endNeedSync()
		{
			if (_curNetworkProcess == null) return;
			_curNetworkProcess.endNeedSync();
		}

		/// <summary>
		/// 部屋入室状態の終了.
		/// </summary>
		public void endJointRoom()
		{
			if (_curNetworkProcess == null) return;
			_curNetworkProcess.endJointRoom();
		}

		/// <summary>
		/// エラー処理開始.
		/// </summary>
		public void startErrorHandling()
		{
			if (_curNetworkProcess == null) return;
			_curNetworkProcess.startErrorHandling();
		}

		/// <summary>
		/// エラー処理終了.
		/// </summary>
		public void endErrorHandling()
		{
			if (_curNetworkProcess == null) return;
			_curNetworkProcess.endErrorHandling();
		}

		/// <summary>
		/// OS切断時.
		/// </summary>
		public void onDisconnectByOS()
		{
			if (_curNetworkProcess == null) return;
			// The result process reacts to this; the battle process's implementation does nothing.
			_curNetworkProcess.onDisconnectByOS();
		}

		/// <summary>
		/// 切断.
		/// </summary>
		/// <param name="disconnectParam"></param>
		public void disconnect(DisconnectParam disconnectParam)
		{
			if (_curNetworkProcess == null) return;
			_curNetworkProcess.disconnect(disconnectParam);
		}

		private FsmSystem.ACTION execCloneToSync(FsmSystem fsm)
		{
			NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// When the network manager is already disconnected, in error, started or initialized,
			// no clone is taken and control passes straight to main.
			if (networkMng.isDisconnect ||
				networkMng.isError ||
				networkMng.isStarted ||
				networkMng.isInit)
			{
				fsm.next();
				return FsmSystem.ACTION.END;
			}

			if (networkMng.isReady)
			{
				// When ready, the clone is taken before moving on. In any other state this handler
				// waits and checks again on the next update.
				networkMng.cloneToSync();
				fsm.next();
				return FsmSystem.ACTION.END;
			}

			return FsmSystem.ACTION.END;
		}

		private FsmSystem.ACTION execMain(FsmSystem fsm)
		{
			if (_curNetworkProcess == null) return FsmSystem.ACTION.END;

			// From here on, each update runs whichever process setProcessType chose.
			_curNetworkProcess.update();
			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// 戦闘中の通信処理の抽象クラス.
		/// </summary>
		protected abstract class AbstractNetworkProcessBattle : INetworkProcess
		{
			/// <summary>
			/// 状態.
			/// </summary>
			protected struct State
			{
				public int INIT;
				public int WAIT_READY;
				public int START_SYNC;
				public int RE_SYNC;
				public int END_SYNC;
				public int SYNC;
				public int ERROR_TO_TOP_WNEN_START_SYNC;
				public int LAST_PLAYER;
				public int OPPONENT_HAS_GONE_AWAY;
				public int ERROR_TO_ROOM;
				public int ERROR_TO_TOP;
				public int RE_ERROR;
				public int DISCONNECT;
				public int POST_DISCONNECT;
			};
			/// <summary>
			/// Ids of the fourteen states below. Subclasses pass them to isState and setState.
			/// </summary>
			protected readonly State STATE;

			private FsmSystem _fsm = new FsmSystem();
			private AbstractGPNetBattleScene _scene = null;
			private AbstractGPNetworkMultiBattleUIBase _ui = null;
			private int _playerCntInStation = 0;							// ステーション内プレイヤーの数.
			/// <summary>
			/// Compared with the live station count on every execStartSync; a difference restarts
			/// sync through reSync.
			/// </summary>
			private int _syncStationCnt = 0;								// 同期要求開始時の中継キャラクター数.
			private bool _needSync = false;									// 事前の同期が必要か.
			private DisconnectParam _disconnectParam = DisconnectParam.create();	// 切断用引数.
			/// <summary>
			/// While false, updateErrorDetection returns at once, so the dialog states cannot be
			/// replaced by a fresh error state.
			/// </summary>
			private bool _allowErrorHandling = false;						// エラー処理を実施するか.

			/// <summary>
			/// コンストラクタ.
			/// </summary>
			/// <param name="ui">インタラクション.</param>
			/// <param name="playerCntInStation">ステーション内プレイヤーの数.</param>
			protected AbstractNetworkProcessBattle(
				AbstractGPNetBattleScene scene,
				AbstractGPNetworkMultiBattleUIBase ui,
				int playerCntInStation)
			{
				_scene = scene;
				_ui = ui;
				_playerCntInStation = playerCntInStation;

				// The argument matches the fourteen states added below. The normal path is init,
				// then waitReady, startSync and sync; endSync leads back to init.
				_fsm.init(14);
				STATE.INIT = _fsm.add(new FsmState(	"init" ) );
				STATE.WAIT_READY = _fsm.add(new FsmState(	"waitReady",
															null,
															execWaitReady ) );
				STATE.START_SYNC = _fsm.add(new FsmState(	"startSync",
															entryStartSync,
															execStartSync ) );
				STATE.RE_SYNC = _fsm.add(new FsmState(	"reSync",
														null,
														execReSync ) );
				STATE.END_SYNC = _fsm.add(new FsmState(	"endSync",
														entryEndSync,
														null ) );
				STATE.SYNC = _fsm.add(new FsmState( 	"sync" ) );
				STATE.ERROR_TO_TOP_WNEN_START_SYNC = _fsm.add(new FsmState( "errorToTopWhenStartSync",
																			entryErrorToTopWhenStartSync,
																			execErrorToTopWhenStartSync ) );
				STATE.LAST_PLAYER = _fsm.add(new FsmState(	"lastPlayer",
															entryLastPlayer,
															execLastPlayer ) );
				STATE.OPPONENT_HAS_GONE_AWAY = _fsm.add(new FsmState(	"opponentHasGoneAway",
																		entryOpponentHasGoneAway,
																		execOpponentHasGoneAway ) );
				STATE.ERROR_TO_ROOM = _fsm.add(new FsmState(	"errorToRoom",
																entryErrorToRoom,
																execErrorToRoom ) );
				STATE.ERROR_TO_TOP = _fsm.add(new FsmState(	"errorToTop",
															entryErrorToTop,
															execErrorToTop ) );
				STATE.RE_ERROR = _fsm.add(new FsmState(	"reError",
														null,
														null ) );
				STATE.DISCONNECT = _fsm.add(new FsmState(	"disconnect",
															entryDisconnect,
															execDisconnect ) );
				STATE.POST_DISCONNECT = _fsm.add(new FsmState(	"postDisconnect",
																null,
																execPostDisconnect ) );
				_fsm.execute();
			}

			/// <summary>
			/// 事前同期が必要か.
			/// </summary>
			public bool needSync
			{
				get { return _needSync; }
			}

			/// <summary>
			/// 同期しているか.
			/// </summary>
			public bool isSync
			{
				// allowBattleUpdate checks this whenever needSync is set, so leaving sync pauses
				// the battle.
				get { return _fsm.isState(STATE.SYNC); }
			}

			/// <summary>
			/// エラー状態か.
			/// </summary>
			public bool isError
			{
				get
				{
					// reError and the no-opponent states are not counted. mainUpdate runs error
					// detection again only after the machine leaves these three states.
					return  _fsm.isState(STATE.ERROR_TO_TOP_WNEN_START_SYNC) ||
							_fsm.isState(STATE.ERROR_TO_ROOM) ||
							_fsm.isState(STATE.ERROR_TO_TOP);
				}
			}

			/// <summary>
			/// 切断状態か.
			/// </summary>
			public bool isDisconnect
			{
				get
				{
					return  _fsm.isState(STATE.DISCONNECT) ||
							_fsm.isState(STATE.POST_DISCONNECT);
				}
			}

			/// <summary>
			/// 更新.
			/// </summary>
			public void update()
			{
				_fsm.execute();
			}

			/// <summary>
			/// エラー発生検知の更新.
			/// </summary>
			public void updateErrorDetection()
			{
				if (!_allowErrorHandling) return;

				// Errors that return to the top screen are checked before errors that return to
				// the room; when neither is found, the subclass hook runs.
				if (checkErrorToTop())
				{
					_fsm.setState(STATE.ERROR_TO_TOP);
					return;
				}
				else if (checkErrorToRoom())
				{
					_fsm.setState(STATE.ERROR_TO_ROOM);
					return;
				}
				else
				{
					onUpdateHandlingErrorNone();
					return;
				}
			}

			/// <summary>
			/// ゲーム内同期の開始.
			/// </summary>
			public void startSync()
			{
				// Ignored outside init, so a repeated call does not restart a sync already under
				// way.
				if (!_fsm.isState(STATE.INIT)) return;
				_fsm.setState(STATE.WAIT_READY);
				// The machine runs right away, so waitReady is checked in this call instead of on
				// the next update.
				_fsm.execute();
			}

			/// <summary>
			/// ゲーム内同期の終了.
			/// </summary>
			public void endSync()
			{
				if (!_fsm.isState(STATE.SYNC)) return;
				// entryEndSync ends network sync and returns to init, so a later startSync can
				// begin again.
				_fsm.setState(STATE.END_SYNC);
				_fsm.execute();
			}

			/// <summary>
			/// 部屋入室状態の終了.
			/// </summary>
			public void endJointRoom()
			{
				// リザルトで実装.
				return;
			}

			/// <summary>
			/// 事前同期要求の開始.
			/// </summary>
			public void startNeedSync()
			{
				_needSync = true;
			}

			/// <summary>
			/// 事前同期要求の終了.
			/// </summary>
			public void endNeedSync()
			{
				_needSync = false;
			}

			/// <summary>
			/// エラー処理の開始.
			/// </summary>
			public void startErrorHandling()
			{
				_allowErrorHandling = true;
			}

			/// <summary>
			/// エラー処理の終了.
			/// </summary>
			public void endErrorHandling()
			{
				_allowErrorHandling = false;
			}

			/// <summary>
			/// OS切断時.
			/// </summary>
			public void onDisconnectByOS()
			{
				// リザルトで実装.
				return;
			}

			/// <summary>
			/// 切断.
			/// </summary>
			/// <param name="disconnectParam"></param>
			public void disconnect(DisconnectParam disconnectParam)
			{
				// The parameters are stored before the state change, because the disconnect
				// handlers read them.
				_disconnectParam = disconnectParam;

				// Entered from any state; the scene's disconnect wrapper refuses the request while
				// isDisconnect is already true.
				_fsm.setState(STATE.DISCONNECT);
			}

			private FsmSystem.ACTION execWaitReady(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// Polled on each update until the network manager is ready.
				if (!networkMng.isReady)
				{
					return FsmSystem.ACTION.END;
				}

				fsm.setState(STATE.START_SYNC);
				return FsmSystem.ACTION.END;
			}

			private void entryStartSync(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// The station count is recorded when sync starts, for the change check in
				// execStartSync.
				_syncStationCnt = networkMng.getStationCount();

				// Sync starts with the player count given at construction and the scene's input
				// delay.
				networkMng.startSyncInGpBattle(_playerCntInStation, _scene.inputDelay);

				// The subclass hook runs after network sync has been started.
				entryStartSyncInternal();
			}

			private FsmSystem.ACTION execStartSync(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// Example: sync starts with 2 stations and a third joins, so the count reads 3.
				// Sync is ended and reSync waits for ready before starting again with the new
				// count.
				if (_syncStationCnt != networkMng.getStationCount())
				{
					networkMng.endSync();
					fsm.setState(STATE.RE_SYNC);
					return FsmSystem.ACTION.END;
				}

				// The subclass hook runs only while the station count is unchanged; the error
				// check comes after it.
				execStartSyncInternal();

				if (checkErrorToTopWhileWaitSync())
				{
					fsm.setState(STATE.ERROR_TO_TOP_WNEN_START_SYNC);
					return FsmSystem.ACTION.END;
				}

				// A frame count of zero means no synced frame exists yet, so the machine keeps
				// waiting; the first nonzero count moves it to sync.
				uint key = networkMng.getFrameCount();
				if (key <= 0)
				{
					return FsmSystem.ACTION.END;
				}
				else
				{
					fsm.setState(STATE.SYNC);
					return FsmSystem.ACTION.CONTINUE;
				}
			}

			private FsmSystem.ACTION execReSync(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				if (!networkMng.isReady)
				{
					return FsmSystem.ACTION.END;
				}

				fsm.setState(STATE.START_SYNC);
				return FsmSystem.ACTION.END;
			}
			
			private void entryEndSync(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				networkMng.endSync();
				// The return to init happens inside the entry handler, so endSync has no exec
				// step.
				fsm.setState(STATE.INIT);
			}

			private void entryErrorToTopWhenStartSync(FsmSystem fsm)
			{
				// Shows the same handling as a normal error to the top screen, then runs the
				// subclass hook for errors that occur while sync is starting.
				entryErrorToTop(fsm);
				onErrorToTopWhenStartSync();
			}
		
			private FsmSystem.ACTION execErrorToTopWhenStartSync(FsmSystem fsm)
			{
				return execErrorToTop(fsm);
			}

			private void entryLastPlayer(FsmSystem fsm)
			{
				// エラー表示.
				if (_ui != null)
				{
					// The flag is cleared before the dialog opens; the dialog's callback sets it,
					// so execLastPlayer waits until the dialog is closed.
					setTmpFlgFalse();
					_ui.showNoOppositionDialog(setTmpFlgTrue);
				}

				SingletonBaseWithGameObject<NetworkManager>.getInstance().notifyInBattle(false);

				onLastPlayer();

				// Error handling stops so that updateErrorDetection cannot switch away while the
				// dialog is open.
				endErrorHandling();
			}

			private FsmSystem.ACTION execLastPlayer(FsmSystem fsm)
			{
				if (!isTmpFlgTrue()) return FsmSystem.ACTION.END;

				// startBackToReady moves this machine to disconnect, so this call runs only once.
				_scene.startBackToReady();
				return FsmSystem.ACTION.END;
			}


			private void entryOpponentHasGoneAway(FsmSystem fsm)
			{
				// エラー表示.
				if (_ui != null)
				{
					// Same sequence as lastPlayer: the flag is cleared, the dialog opens, the
					// network manager leaves the battle, the hook runs and error handling stops.
					setTmpFlgFalse();
					_ui.showNoOppositionDialog(setTmpFlgTrue);
				}

				SingletonBaseWithGameObject<NetworkManager>.getInstance().notifyInBattle(false);

				onOpponentHasGoneAway();

				endErrorHandling();
			}

			private FsmSystem.ACTION execOpponentHasGoneAway(FsmSystem fsm)
			{
				if (!isTmpFlgTrue()) return FsmSystem.ACTION.END;

				// As in execLastPlayer, the disconnect request moves this machine on after a
				// single call.
				_scene.startBackToReady();
				return FsmSystem.ACTION.END;
			}

			private void entryErrorToRoom(FsmSystem fsm)
			{
				// エラー表示.
				if (_ui != null)
				{
					setTmpFlgFalse();
					_ui.showErrorDialog(setTmpFlgTrue);
				}

				// Error handling stops so the dialog state is not replaced while it is shown.
				endErrorHandling();
			}

			private FsmSystem.ACTION execErrorToRoom(FsmSystem fsm)
			{
				if (!isTmpFlgTrue()) return FsmSystem.ACTION.END;

				// Returning to the room goes through disconnect, which keeps the network alive
				// because needEnd is false.
				_scene.startBackToReady();
				return FsmSystem.ACTION.END;
			}

			private void entryErrorToTop(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();

				// When the network manager has no error of its own, this side shows the dialog and
				// disconnects without leaving alone, then returns early, so
				// networkMng.startErrorHandling is not called.
				if (!networkMng.isError &&
					_ui != null)
				{
					setTmpFlgFalse();
					_ui.showErrorDialog(setTmpFlgTrue);
					networkMng.disconnect(false);
					return;
				}
				else
				{
					// When the network manager does report an error, it shows its error applet.
					// The UI dialog follows only if an error type came back; otherwise the flag is
					// set at once so execErrorToTop does not wait.
					NetworkManager.ERROR_TYPE errorType = networkMng.showErrorApplet();

					if (errorType != NetworkManager.ERROR_TYPE.NONE &&
						_ui != null)
					{
						setTmpFlgFalse();
						_ui.showErrorDialog(setTmpFlgTrue);
					}
					else
					{
						setTmpFlgTrue();
					}
				}

				networkMng.startErrorHandling();
			}

			private FsmSystem.ACTION execErrorToTop(FsmSystem fsm)
			{
				if (!isTmpFlgTrue()) return FsmSystem.ACTION.END;

				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();

				// When the network manager is still in error after the dialog closes, the machine
				// parks in reError, which has no handlers.
				if (networkMng.isError)
				{
					fsm.setState(STATE.RE_ERROR);
					return FsmSystem.ACTION.END;
				}

				// A started network goes back to the ready screen, and an initialized one goes
				// back to the top. Error handling is switched off first in both cases.
				if (networkMng.isStarted)
				{
					endErrorHandling();

					_scene.startBackToReady();
					return FsmSystem.ACTION.END;
				}

				if (networkMng.isInit)
				{
					endErrorHandling();

					_scene.startBackToTop();
					return FsmSystem.ACTION.END;
				}

				return FsmSystem.ACTION.END;
			}

			private void entryDisconnect(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// Sync data is copied to the clone before the connection is dropped.
				networkMng.syncDataToClone();
				networkMng.disconnect(_disconnectParam.tryLeaveAlone);
			}

			private FsmSystem.ACTION execDisconnect(FsmSystem fsm)
			{
				// When the network is to be ended, the machine waits until the network manager
				// reports started or initialized; otherwise it advances on the next update.
				if (_disconnectParam.needEnd)
				{
					NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
					if (!networkMng.isStarted &&
						!networkMng.isInit)
					{
						return FsmSystem.ACTION.END;
					}
				}

				fsm.next();
				return FsmSystem.ACTION.END;
			}

			private FsmSystem.ACTION execPostDisconnect(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();

				// The network ends here only when this was requested and the network manager is
				// not yet initialized.
				if (_disconnectParam.needEnd &&
					!networkMng.isInit)
				{
					networkMng.end();
				}

				if (_disconnectParam.postDisconnectCB != null)
				{
					// The callback runs before reset, because reset clears it. In the scene it
					// chooses the next scene.
					_disconnectParam.postDisconnectCB();
				}

				_disconnectParam.reset();

				// Returning to init lets the process take part in a later startSync or disconnect.
				fsm.setState(STATE.INIT);
				return FsmSystem.ACTION.END;
			}

			/// <summary>
			/// Dialog gate: an entry handler clears it and the dialog callback sets it, and each
			/// exec handler waits until it is true.
			/// </summary>
			private bool _tmpFlg = false;

			private void setTmpFlgTrue()
			{
				_tmpFlg = true;
			}

			private void setTmpFlgFalse()
			{
				_tmpFlg = false;
			}

			private bool isTmpFlgTrue()
			{
				return _tmpFlg;
			}


			/// <summary>
			/// entryStartSyncInternal runs after network sync starts; execStartSyncInternal runs
			/// each frame before the error check while the station count is unchanged.
			/// </summary>
			protected abstract void entryStartSyncInternal();
			protected abstract void execStartSyncInternal();

			protected abstract void onErrorToTopWhenStartSync();
			protected abstract void onLastPlayer();
			protected abstract void onOpponentHasGoneAway();

			/// <summary>
			/// The two error checks are polled only while error handling is on, and the check for
			/// the top screen wins.
			/// </summary>
			protected abstract bool checkErrorToTop();
			protected abstract bool checkErrorToRoom();
			protected abstract void onUpdateHandlingErrorNone();
			/// <summary>
			/// Polled only during startSync; when true, the machine enters errorToTopWhenStartSync.
			/// </summary>
			protected abstract bool checkErrorToTopWhileWaitSync();

			/// <summary>
			/// Lets subclasses test and drive this machine with STATE ids, for example to enter
			/// lastPlayer or opponentHasGoneAway.
			/// </summary>
			protected bool isState(int state)
			{
				return _fsm.isState(state);
			}

			protected void setState(int state)
			{
				_fsm.setState(state);
			}
		}

		/// <summary>
		/// リザルトでの通信処理の抽象クラス.
		/// </summary>
		protected abstract class AbstractNetworkProcessResult : INetworkProcess
		{
			/// <summary>
			/// 状態.
			/// </summary>
			protected struct State
			{
				public int INIT;
				public int END_JOINT_ROOM;
				public int ERROR_TO_TOP;
				public int RE_ERROR;
				public int DISCONNECT_BY_OS;
				public int DISCONNECT;
				public int POST_DISCONNECT;
			};
			/// <summary>
			/// Ids of the seven states below. init is the idle state, and every other path returns
			/// to it or ends in a scene change.
			/// </summary>
			protected readonly State STATE;

			private FsmSystem _fsm = new FsmSystem();
			private AbstractGPNetBattleScene _scene = null;
			private AbstractGPNetworkMultiBattleUIBase _ui = null;
			private DisconnectParam _disconnectParam = DisconnectParam.create();	// 切断用引数.
			private bool _allowErrorHandling = false;								// エラー処理を実施するか.

			protected AbstractNetworkProcessResult(
				AbstractGPNetBattleScene scene,
				AbstractGPNetworkMultiBattleUIBase ui)
			{
				_scene = scene;
				_ui = ui;

				// The argument matches the seven states added below.
				_fsm.init(7);
				STATE.INIT = _fsm.add(new FsmState(	"init" ) );
				STATE.END_JOINT_ROOM = _fsm.add(new FsmState(	"endJointRoom",
																null,
																execEndJointRooom ) );
				STATE.ERROR_TO_TOP = _fsm.add(new FsmState(	"errorToTop",
															entryErrorToTop,
															execErrorToTop ) );
				STATE.RE_ERROR = _fsm.add(new FsmState(	"reError",
														null,
														null ) );
				STATE.DISCONNECT_BY_OS = _fsm.add(new FsmState( "disconnectByOS",
																entryDisconnectByOS,
																execDisconnectByOS ) );
				STATE.DISCONNECT = _fsm.add(new FsmState(	"disconnect",
															entryDisconnect,
															execDisconnect ) );
				STATE.POST_DISCONNECT = _fsm.add(new FsmState(	"postDisconnect",
																null,
																execPostDisconnect ) );
				_fsm.execute();
			}

			/// <summary>
			/// 事前同期が必要か.
			/// </summary>
			public bool needSync
			{
				// Always false, so while results are shown, allowBattleUpdate never waits for
				// sync.
				get { return false; }
			}

			/// <summary>
			/// 同期しているか.
			/// </summary>
			public bool isSync
			{
				get { return false; }
			}

			/// <summary>
			/// エラー状態か.
			/// </summary>
			public bool isError
			{
				// Only errorToTop counts; reError does not, so mainUpdate resumes error detection
				// once the machine is parked there.
				get { return _fsm.isState(STATE.ERROR_TO_TOP); }
			}

			/// <summary>
			/// 切断状態か.
			/// </summary>
			public bool isDisconnect
			{
				get
				{
					return  _fsm.isState(STATE.DISCONNECT) ||
							_fsm.isState(STATE.POST_DISCONNECT);
				}
			}

			/// <summary>
			/// 更新.
			/// </summary>
			public void update()
			{
				_fsm.execute();
			}

			/// <summary>
			/// エラー発生検知の更新.
			/// </summary>
			public void updateErrorDetection()
			{
				if (!_allowErrorHandling) return;

				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// Only the network manager's own error state is checked here; there are no
				// subclass checks.
				if (networkMng.isError)
				{
					_fsm.setState(STATE.ERROR_TO_TOP);
				}
			}

			/// <summary>
			/// ゲーム内同期の開始.
			/// </summary>
			public void startSync()
			{
				// : 実装なし.
				return;
			}

			/// <summary>
			/// ゲーム内同期の終了.
			/// </summary>
			public void endSync()
			{
				// : 実装なし.
				return;
			}

			/// <summary>
			/// 部屋入室状態の終了.
			/// </summary>
			public void endJointRoom()
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// Ignored unless the machine is idle in init and a room is joined.
				if (!_fsm.isState(STATE.INIT) ||
					!networkMng.isRoomJointed)
				{
					return;
				}

				_fsm.setState(STATE.END_JOINT_ROOM);
			}

			/// <summary>
			/// 事前同期要求の開始.
			/// </summary>
			public void startNeedSync()
			{
				// : 実装なし.
				return;
			}

			/// <summary>
			/// 事前同期要求の終了.
			/// </summary>
			public void endNeedSync()
			{
				// : 実装なし.
				return;
			}

			/// <summary>
			/// エラー処理の開始.
			/// </summary>
			public void startErrorHandling()
			{
				_allowErrorHandling = true;
			}

			/// <summary>
			/// エラー処理の終了.
			/// </summary>
			public void endErrorHandling()
			{
				_allowErrorHandling = false;
			}

			/// <summary>
			/// OS切断時.
			/// </summary>
			public void onDisconnectByOS()
			{
				// Accepted only from init, so an OS disconnect during error or disconnect handling
				// is ignored.
				if (!_fsm.isState(STATE.INIT)) return;

				_fsm.setState(STATE.DISCONNECT_BY_OS);
			}

			/// <summary>
			/// 切断.
			/// </summary>
			public void disconnect(DisconnectParam disconnectParam)
			{
				_disconnectParam = disconnectParam;

				_fsm.setState(STATE.DISCONNECT);
			}

			private FsmSystem.ACTION execEndJointRooom(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				// Waits until the network manager is ready, then leaves the room and returns to
				// init.
				if (!networkMng.isReady) return FsmSystem.ACTION.END;

				networkMng.endJointRoom();
				fsm.setState(STATE.INIT);

				return FsmSystem.ACTION.END;
			}

			private void entryErrorToTop(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();

				// Same decision as in the battle process: without a network error, this side shows
				// its own dialog and disconnects; with one, the error applet decides.
				if (!networkMng.isError &&
					_ui != null)
				{
					setTmpFlgFalse();
					_ui.showErrorDialog(setTmpFlgTrue);
					networkMng.disconnect(false);
					return;
				}
				else
				{
					NetworkManager.ERROR_TYPE errorType = networkMng.showErrorApplet();

					if (errorType != NetworkManager.ERROR_TYPE.NONE &&
						_ui != null)
					{
						setTmpFlgFalse();
						_ui.showErrorDialog(setTmpFlgTrue);
					}
					else
					{
						setTmpFlgTrue();
					}
				}

				networkMng.startErrorHandling();
			}

			private FsmSystem.ACTION execErrorToTop(FsmSystem fsm)
			{
				if (!isTmpFlgTrue()) return FsmSystem.ACTION.END;

				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();

				if (networkMng.isError)
				{
					fsm.setState(STATE.RE_ERROR);
					return FsmSystem.ACTION.END;
				}

				// Both started and initialized go back to ready. onEndBackToReady later goes to
				// the top screen when the network is initialized.
				if (networkMng.isStarted ||
					networkMng.isInit)
				{
					_scene.startBackToReady();
					return FsmSystem.ACTION.END;
				}

				return FsmSystem.ACTION.END;
			}

			private void entryDisconnectByOS(FsmSystem fsm)
			{
				// With no UI, the flag is set at once so execDisconnectByOS proceeds on the next
				// update.
				if (_ui != null)
				{
					setTmpFlgFalse();
					_ui.showErrorDialog(setTmpFlgTrue);
				}
				else
				{
					setTmpFlgTrue();
				}
			}

			private FsmSystem.ACTION execDisconnectByOS(FsmSystem fsm)
			{
				if (!isTmpFlgTrue()) return FsmSystem.ACTION.END;

				// Return through disconnect, which moves this machine out of disconnectByOS.
				_scene.startBackToReady();
				return FsmSystem.ACTION.END;
			}

			private void entryDisconnect(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
				networkMng.syncDataToClone();
				// Same disconnect sequence as in the battle process: the clone copy is taken
				// first, then the disconnect runs with the leave-alone choice.
				networkMng.disconnect(_disconnectParam.tryLeaveAlone);
			}

			private FsmSystem.ACTION execDisconnect(FsmSystem fsm)
			{
				// When needEnd is set, the machine holds here until the network reports started or
				// initialized.
				if (_disconnectParam.needEnd)
				{
					NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
					if (!networkMng.isStarted &&
						!networkMng.isInit)
					{
						return FsmSystem.ACTION.END;
					}
				}

				fsm.next();
				return FsmSystem.ACTION.END;
			}

			private FsmSystem.ACTION execPostDisconnect(FsmSystem fsm)
			{
				NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();

				// Ending and callback order match the battle process; reset runs last because it
				// clears the callback.
				if (_disconnectParam.needEnd &&
					!networkMng.isInit)
				{
					networkMng.end();
				}

				if (_disconnectParam.postDisconnectCB != null)
				{
					_disconnectParam.postDisconnectCB();
				}

				_disconnectParam.reset();

				fsm.setState(STATE.INIT);
				return FsmSystem.ACTION.END;
			}

			private bool _tmpFlg = false;

			private void setTmpFlgTrue()
			{
				_tmpFlg = true;
			}

			private void setTmpFlgFalse()
			{
				_tmpFlg = false;
			}

			private bool isTmpFlgTrue()
			{
				return _tmpFlg;
			}
		}
    };

	#region -- GPMImain用拡張
	/// <summary>
	/// Called from Awake with the UI and the largest member count across all stations; a null
	/// result leaves the scene without a network process.
	/// </summary>
	protected abstract AbstractGPNetBattleScene.AbstractNetworkProcess createNetworkProcess(AbstractGPNetworkMultiBattleUIBase ui, int playerCntInStation);
	#endregion

	/// <summary>
	/// 切断用引数.
	/// </summary>
	protected struct DisconnectParam
	{
		public delegate void PostDisconnect();
		
		/// <summary>
		/// Passed to networkMng.disconnect in the disconnect entry handlers.
		/// </summary>
		public bool tryLeaveAlone;
		/// <summary>
		/// When set, the disconnect waits for started or initialized, and postDisconnect ends the
		/// network unless it is already initialized.
		/// </summary>
		public bool needEnd;
		/// <summary>
		/// Called once in postDisconnect; reset clears it afterwards.
		/// </summary>
		public PostDisconnect postDisconnectCB;

		public static DisconnectParam create()
		{
			DisconnectParam tmp;

			tmp = new DisconnectParam();
			// Every field starts false or null.
			tmp.reset();

			return tmp;
		}

		public void reset()
		{
			tryLeaveAlone = false;
			needEnd = false;
			postDisconnectCB = null;
		}
	}

	/// <summary>
	/// Created in Awake. Most wrappers treat null as no network: they do nothing or return false.
	/// </summary>
	private AbstractNetworkProcess _networkProcess = null;

	protected AbstractGPNetBattleScene()
	{}

	protected AbstractNetworkProcess networkProcess
	{
		get { return _networkProcess; }
	}

	/// <summary>
	/// InteractionMSG.
	/// </summary>
	public void onInteractionMsg(AbstractGPMultiBattleUIBase.INTERACTION_MSG msg,
								 AbstractGPMultiBattleUIBase.IInteractionMsgParam param = null)
	{
		switch(msg)
		{
			case AbstractGPMultiBattleUIBase.INTERACTION_MSG.REQUEST_START_PAUSE:
			{
				AbstractGPMultiBattleUIBase.InteractionMsgPushPausePlayerParam tParam =
					param as AbstractGPMultiBattleUIBase.InteractionMsgPushPausePlayerParam;
				// A missing or wrongly typed parameter, or a player index of -1, means the pause
				// request is ignored.
				if (tParam == null || tParam.playerIndex == -1) return;

				startPause(tParam.playerIndex);
			}
			break;
			case AbstractGPMultiBattleUIBase.INTERACTION_MSG.REQUEST_END_PAUSE:
			{
				endPause();
			}
			break;
			case AbstractGPMultiBattleUIBase.INTERACTION_MSG.BACK_TO_READY:
			{
				startBackToReady();
			}
			break;
			case AbstractGPMultiBattleUIBase.INTERACTION_MSG.BACK_TO_MAIN_MENU:
			{
				startBackToTop();
			}
			break;
			case AbstractGPMultiBattleUIBase.INTERACTION_MSG.FORCIBLY_AS_SET_SIDEWAYS:
			{
				InputAdapter input = SingletonBaseWithGameObject<InputAdapter>.getInstance();
				// Switches all input assignment to single mode.
				input.setAllAssignmentModeSingle();
			}
			break;
            case AbstractGPMultiBattleUIBase.INTERACTION_MSG.REMATCH:
                {
                    // Messages without a case fall through the switch and are ignored.
                    rematch();
                }
                break;
        }
	}

    protected abstract void rematch();

    protected override void Awake()
    {
        base.Awake();

		// 通信.
		int playerCntInStation = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.gpNetMemberMaxInAllStation;
        // This uses the largest member count across all stations, while createBattleState uses the
        // count in this station.
        _networkProcess = createNetworkProcess(_ui as AbstractGPNetworkMultiBattleUIBase, playerCntInStation);
		// If the battle state is not this scene's BattleState, the network callbacks are not
		// registered.
		BattleState battleState = base.battleState as BattleState;

		NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (_networkProcess != null)
		{
			_networkProcess.init();
			// OS disconnects go to whichever process is current; only the result process acts on
			// them.
			networkMng.setOnDisconnectByOS(_networkProcess.onDisconnectByOS);
		}

		if (battleState != null)
		{
			// The network manager pulls outgoing input, control-enable state and death state from
			// the battle state, and pushes received input and enable messages into it.
			networkMng.setSendCBs(new NetworkManager.SendCBs()
									{
										inputData = battleState.onSendInputData,
										ctrlEnable = battleState.onSendCtrlEnable,
										playerIsDead = battleState.onSendPlayerIsDead
									});
			networkMng.setRecieveCBs(new NetworkManager.RecieveCBs()
										{
											inputData = battleState.onRecieveInputData,
											ctrlEnable = battleState.onRecieveCtrlEnable
										});
		}
	}

    /// <summary>
    /// 本メインのOnStart.
    /// </summary>
    protected override void mainStart()
	{
        base.mainStart();

		if (_ui != null)
		{
			_ui.registerInteractionMsgReceiver(this);
		}
	}

	/// <summary>
	/// メインのOnDestroy.
	/// </summary>
	protected override void mainDestroy()
	{
		NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (networkMng != null)
		{
			// Handlers are cleared before the base teardown so the network manager stops calling
			// into this scene's states; the manager may already be gone, hence the null check.
			networkMng.setOnDisconnectByOS(null);
			networkMng.setSendCBs(null);
			networkMng.setRecieveCBs(null);
		}

		base.mainDestroy();
	}

    /// <summary>
    /// 本メインのUpdate.
    /// </summary>
    protected override void mainUpdate()
	{
		// The network process runs before the battle states, so allowBattleUpdate sees this
		// frame's sync state.
		if (_networkProcess != null) _networkProcess.update();
        base.mainUpdate();

		// Detection is skipped while an error state is active, so an error already being shown is
		// not set again each frame.
		if (_networkProcess != null && !_networkProcess.isError)
		{
			_networkProcess.updateErrorDetection();
		}
	}

	/// <summary>
	/// 準備状態へ戻る.
	/// </summary>
	private void onEndBackToReady()
	{
		NetworkManager netMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// When the network has returned to initialized, the ready scene cannot be used, so the
		// player goes to the top scene with the initial start type.
		if (netMng.isInit)
		{
			setReadySceneInitialStartType();
			backToTopScene();
		}
		else
		{
			setReadySceneNetTopStartType();
			backToReadyScene();
		}
	}

	/// <summary>
	/// 切断して準備状態へ戻る.
	/// </summary>
	protected void startBackToReady()
	{
		DisconnectParam disconnectParam = new DisconnectParam();
		// Leave alone without ending the network; after disconnect, onEndBackToReady chooses the
		// scene.
		disconnectParam.tryLeaveAlone = true;
		disconnectParam.needEnd = false;
		disconnectParam.postDisconnectCB = onEndBackToReady;

		// When a disconnect is already in progress, nothing happens and the scene stays open.
		if (!disconnect(disconnectParam)) return;

		closeScene();
	}



	/// <summary>
	/// 切断してトップ画面へ戻る.
	/// </summary>
	protected void startBackToTop()
	{
		DisconnectParam disconnectParam = new DisconnectParam();
		disconnectParam.tryLeaveAlone = true;
		// The network is ended before the top scene is loaded; postDisconnect waits for started or
		// initialized first.
		disconnectParam.needEnd = true;
		disconnectParam.postDisconnectCB = backToTopScene;
		if (!disconnect(disconnectParam)) return;

		// The ready scene's start type is reset now, because this path always ends at the top
		// screen.
		setReadySceneInitialStartType();
		closeScene();
	}

	protected override AbstractBattleState createBattleState(string name)
	{
		// The station count limits which send slots transmit and which report control enabled.
		int playerCntInStation = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.gpNetMemberInStation;
		return new BattleState(playerCntInStation, name, this, _ui as AbstractGPNetworkMultiBattleUIBase);
	}

	protected override AbstractBattleResultState createBattleResultState(string name)
	{
		return new BattleResultState(name, this, _ui);
	}

	protected override AbstractMatchResultState createMatchResultState(string name)
	{
		return new MatchResultState(name, this, _ui);
	}

	protected override void createMapInfoForAI()
	{
		// No AI map is built; BattleState.updateAi does nothing either.
		return;
	}

	/// <summary>
	/// 通信関連.
	/// </summary>
	private void startSync()				{ if (_networkProcess == null) return; _networkProcess.startSync(); }
	/// <summary>
	/// Wrappers for the nested battle states: each does nothing, or returns false, when there is no
	/// network process.
	/// </summary>
	private void endSync()					{ if (_networkProcess == null) return; _networkProcess.endSync(); }
	private bool isSync()					{ if (_networkProcess == null) return false; return _networkProcess.isSync; }
	private void startNeedSync()			{ if (_networkProcess == null) return; _networkProcess.startNeedSync(); }
	private void endNeedSync()				{ if (_networkProcess == null) return; _networkProcess.endNeedSync(); }
	private void endJointRoom()				{ if (_networkProcess == null) return; _networkProcess.endJointRoom(); }
	private void startErrorHandling()		{ if (_networkProcess == null) return; _networkProcess.startErrorHandling(); }
	private void endErrorHandling()			{ if (_networkProcess == null) return; _networkProcess.endErrorHandling(); }
	private void setNetworkProcessType(AbstractNetworkProcess.TYPE type){ if (_networkProcess == null) return; _networkProcess.setProcessType(type); }

	protected bool disconnect(DisconnectParam disconnectParam)
	{
		// Returns false while a disconnect is already in progress, so callers skip closing the
		// scene and the parameters are not overwritten.
		if (_networkProcess.isDisconnect) return false;
		_networkProcess.disconnect(disconnectParam);
		return true;
	}

    protected abstract void setReadySceneNetTopStartType();

	/// <summary>
	/// アップデートが可能か.
	/// true: 可能.
	/// false: 不可能.
	/// </summary>
	private bool allowBattleUpdate()
	{
		if (_networkProcess == null) return false;
		// Blocks the update once sync is required but the battle process has left sync, for
		// example during reSync. BattleState collects input on blocked frames.
		if (_networkProcess.needSync && !_networkProcess.isSync) return false;

		NetworkManager networkMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// The network manager has the last say on each frame.
		if (!networkMng.allowGameUpdate()) return false;

		return true;
	}

	protected void setReadySceneInitialStartType()
	{
		GameSceneManager scnMng = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// Makes the ready scene start with its initial start type the next time it opens.
		scnMng.param.gpInternetReadyStartType = GPInternetReadyScene.START_TYPE.START;

		return;
	}


}
