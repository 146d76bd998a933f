/// <summary>
/// Runs the internet free battle scene as a state machine of named states. On top of its base scene
/// it adds a state for when only the local player remains, a time limit on the sync start phase,
/// and league score and gem updates on a decided result. Awake stores the local player index from
/// NetworkManager, and updateLeagueScore later uses it to count the rounds that player won. Each
/// frame, the error checks choose between going to the room, going to the top, or entering the last
/// player state; once in that state, both error checks return false. Leaving the battle moves to
/// the InternetReady scene with a FREE_REMATCH or FREE_TOP start type and then sets "end".
/// </summary>
public class InetFreeBattleScene : AbstractNetBattleScene
{
	/// <summary>
	/// Counted down by TimeAdapter.deltaTime in execSyncStart. Once the remaining time drops below
	/// zero, checkErrorToTopWhileWaitSync reports an error.
	/// </summary>
	private const float WAIT_SYNC_TIME_LIMIT = 10.0f;		// 同期開始待ちの制限時間.

	private struct STATE
	{
		/// <summary>
		/// One constant is used both to register the state and in the isState checks, so the name
		/// always matches.
		/// </summary>
		public const string					LAST_PLAYER = "lastPlayer";				// 最後にのこったプレイヤーの表示.
	}

	/// <summary>
	/// Stays -1 until Awake reads the index.
	/// </summary>
	private int							_myIndex = -1;							// 自分のインデックス.
	/// <summary>
	/// Reset to the limit on every entry into syncStart.
	/// </summary>
	private float						_tmpTimer;								// 残り時間.

	// Awake.
	protected override void Awake()
	{
		// 継承先のAwake.
		base.Awake();

		// インデックスの取得.
		var networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		_myIndex = networkMgr.getMyIndex();
	}

	// ゲームシーン開始.
	protected override void mainStart()
	{
		// 継承先のゲームシーン開始.
		base.mainStart();

		// OSフック情報を設定する.
		var networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Set only after base.mainStart has run.
		networkMgr.setOSHookInfo( new NetworkManager.OSHookInfo(){
			timing = NetworkManager.OSHookInfo.TIMING.ROOM,
			process = NetworkManager.OSHookInfo.PROCESS.END_ALONE,
		});
	}

	// ステートマシンの初期化.
	protected override void initFsm( FsmSystem fsm )
	{
		// ステートの登録.
		fsm.init( new IFsmState[] {
			new FsmState( "load",							new FsmState.Entry( entryLoad ),			new FsmState.Execute( execLoad ),				null ),						// ロード.
			new FsmState( "init",							new FsmState.Entry( entryInit ),			null, 											null ),						// 初期化.
			new FsmState( "preCreate",						null,										new FsmState.Execute( execPreCreate ),			null ),						// ステージ生成直前.
			createBlockTableState,																																		// ブロックテーブルの作成.
			createStageState,																																			// ステージの作成.
			createUnitState,																																			// ユニットの作成.
			new FsmState( "postCreate",						null,										new FsmState.Execute( execPostCreate ),			null ),						// ステージ生成直後.
			new FsmState( "uiIn",							new FsmState.Entry( entryUiIn ),			new FsmState.Execute( execUiIn ),				null ),						// UIイン.
			new FsmState( "preStartReBattle",				new FsmState.Entry( entryPreStartReBattle ),new FsmState.Execute( execPreStartReBattle ),	null ),						// 再バトル開始直前.
			new FsmState( "waitReady",						null,										new FsmState.Execute( execWaitReady ),			null ),						// 準備完了(ゲーム開始直前).
			new FsmState( "syncStart",						new FsmState.Entry( entrySyncStart ),		new FsmState.Execute( execSyncStart ),			null ),						// 同期.
			new FsmState( "reSync",							null,										new FsmState.Execute( execReSync ),				null ),						// 再同期.
			new FsmState( "start",							new FsmState.Entry( entryStart ),			new FsmState.Execute( execStart ),				null ),						// ゲーム開始.
			new FsmState( "battle",							new FsmState.Entry( entryBattle ),			new FsmState.Execute( execBattle ),				null ),						// バトル.
			new FsmState( "hurry",							new FsmState.Entry( entryHurry ),			new FsmState.Execute( execHurry ),				new FsmState.Exit( exitHurry ) ),			// ハリーフェイズ.
			new FsmState( "sudden",							new FsmState.Entry( entrySudden ),			new FsmState.Execute( execSudden ),				new FsmState.Exit( exitSudden ) ),			// サドンデスフェイズ.
			resultState,																																				// リザルト.
			new FsmState( "postResult",						null,										new FsmState.Execute( execPostResult ),			null ),						// リザルト後.
			new FsmState( "preReset",						new FsmState.Entry( entryPreReset ),		new FsmState.Execute( execPreReset ),			null ),						// リセット直前.
			new FsmState( "postReset",						new FsmState.Entry( entryPostReset ),		new FsmState.Execute( execPostReset ),			null ),						// リセット後.
			new FsmState( STATE.LAST_PLAYER,				new FsmState.Entry( entryLastPlayer ),		null,											null ),						// 残り1人.
			new FsmState( "errorToRoom",					new FsmState.Entry( entryErrorToRoom ),		null,											null ),						// エラー(ルームへ).
			new FsmState( "errorToTop",						new FsmState.Entry( entryErrorToTop ),		new FsmState.Execute( execErrorToTop ),			null ),						// エラー(ゲームをやめる).
			new FsmState( "errorToTopWhileWaitSync",		new FsmState.Entry( entryErrorToTop ),		new FsmState.Execute( execErrorToTop ),			null ),						// エラー(ゲームをやめる).
			new FsmState( "reError",						null,										null,											null ),						// 再エラー.
			new FsmState( "end",							null,										null,											null ),						// 終了.
		} );
	}

	// UIインの開始処理.
	protected override void entryUiIn( FsmSystem fsm )
	{
		// 継承先の開始処理.
		base.entryUiIn( fsm );
	}

	// 同期開始（プレイヤートラッキング）の開始処理.
	protected override void entrySyncStart( FsmSystem fsm )
	{
		// 継承先の処理.
		_tmpTimer = WAIT_SYNC_TIME_LIMIT;
		// The timer is reset before the base entry, so each entry into syncStart starts with the
		// full 10 again.
		base.entrySyncStart( fsm );
	}

	// 同期開始（プレイヤートラッキング）の実行.
	protected override FsmSystem.ACTION execSyncStart( FsmSystem fsm )
	{
		// カウントダウン.
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		// Counts down before the base step. At a steady deltaTime of 0.016, the timer crosses zero
		// after about 625 frames.
		return base.execSyncStart( fsm );
	}

	// 残り1人になった処理.
	private void entryLastPlayer( FsmSystem fsm )
	{
		// 通信切断.
		var networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Passes false here, whereas disconnectInPause passes true. The dialog below is shown
		// instead.
		networkMgr.disconnect( false );

		// 「プレイヤーがいません」ダイアログ表示.
		if( ui != null ){
			// When ui is null, no dialog opens and backToTop is never reached. The scene then
			// stays in the last player state, which has no execute step.
			ui.showNoOppositionDialog( new NotificationDialog.OnClose( backToTop ) );
		}
	}

	// リーグスコアを更新する.
	private void updateLeagueScore()
	{
		// リーグ戦や対人戦ボーナス等で使用するパラメータの初期化.
		var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		gameSceneManager.param.multiBattleScoreParam.resetGemsBonus();
		// Both bonuses are reset first, so every early return below leaves zeroed bonuses and
		// never values from an earlier battle.
		gameSceneManager.param.multiBattleScoreParam.resetScoreBonusAndPenarty();

		// セーブデータの取得.
		var saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		var systemData = saveDataMgr.systemData;
		if( systemData == null ){
			// Without save data, neither the score nor the gems change.
			return;
		}

		// インターネットロビーテーブルの取得.
		var defMgr = SingletonBase<DefineManager>.getInstance();
		var inetBattleDef = defMgr.inetBattleDef;
		if( inetBattleDef == null ){
			// A missing define table also leaves the save data untouched.
			return;
		}
		var multiBattleDef = defMgr.multiBattleDef;
		if( multiBattleDef == null ){
			return;
		}

		// プレイヤーが勝ったラウンド数の取得.
		var playerWinCount = getPlayerWinCount( battleUnits, this._myIndex );

		// 計算に必要なパラメータの取得.
		var leagueMgr = SingletonBase<LeagueManager>.getInstance();
		var beforeScore = systemData.leagueScore;
		var leagueData = leagueMgr.findStdLeagueByScore( beforeScore );
		// The league is chosen by the score before the update, and its scoreBorder caps the new
		// score below.
		if( leagueData == null ){
			return;
		}

		// リーグスコアボーナスの計算.
		var leagueScoreBonus = MoveSceneParam.MultiBattleScoreParam.LeagueScoreBonus.create();
		var gemsBonus = MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();
		// Example: 3 rounds won with a per-round bonus of 10 gives a roundWinCountBonus of 30.
		leagueScoreBonus.roundWinCountBonus = (uint)playerWinCount * inetBattleDef.freeRoundWinCountScoreBonus;
		if( isMeetGemsAcquisition() ){
			// The participation gems are granted only when isMeetGemsAcquisition holds; otherwise
			// the gem sum stays at the value create returned.
			gemsBonus.participateInMultiBattleBonus = multiBattleDef.battleParticipationGemsBonus;
		}
		var leagueScore = beforeScore;
		leagueScore += leagueScoreBonus.getSum();
		// Example: a score of 95 plus a bonus of 30 against a border of 100 gives 125, which is
		// clamped to 99. This update therefore never reaches the current league's border.
		leagueScore = System.Math.Min( leagueScore, leagueData.scoreBorder - 1u );
		var gems = gemsBonus.getSum();

		// セーブデータを更新する.
		systemData.leagueScore = leagueScore;
		systemData.addGems( gems );
		// Marks the score to be sent to the ranking server, then starts the save.
		systemData.setVariousSetting( SaveDataManager.SystemData.VARIOUS_SETTING.SEND_LEAGUE_SCORE_TO_RANKING_SERVER, true );
		saveDataMgr.startSystemSave();

		// リーグ戦や対人戦ボーナス等で使用するパラメータの設定.
		gameSceneManager.param.multiBattleScoreParam.leagueScoreBonus = leagueScoreBonus;
		// Stored in the scene parameters, where the next scene can read the bonus breakdown.
		gameSceneManager.param.multiBattleScoreParam.gemsBonus = gemsBonus;
	}

	// リザルトの開始(リーグスコア更新含む).
	protected override void onStartResult( AbstractMultiBattleSceneBase.ResultState.ResultParam resultParam)
	{
		// 継承先のリザルトの開始.
		base.onStartResult( resultParam );

		var gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Scores change only when a winner exists and has reached setCount wins. Otherwise,
		// neither the before values nor the save data change.
		if( this.winner == null ||
			this.winner.winCount < this.setCount ){
			return;
		}

		// セーブデータの取得.
		var saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		var systemData = saveDataMgr.systemData;
		if( systemData == null ){
			return;
		}

		// 更新前のリーグスコアの保存.
		gameSceneManager.param.multiBattleScoreParam.beforeLeagueScore = systemData.leagueScore;
		// Captured before updateLeagueScore changes them, so both the before and after values stay
		// available.
		gameSceneManager.param.multiBattleScoreParam.beforeGems = systemData.getGems();

		// リーグスコアを更新する.
		updateLeagueScore();
	}

	// リザルトへ移動する.
	protected override void moveToResult()
	{
		// インターネットで遊ぶリザルト画面へ移動.
		moveScene( "InetFreeResult", false );
	}

	// ルームシーンに戻る.
	protected override void backToRoom()
	{
		// BGMをクロスフェードで変更する
		var soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		soundMgr.popBGM( false, 0.5f );

		// インターネットロビーの開始タイプを設定する.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.internetReadyStartType = InternetReadyScene.START_TYPE.FREE_REMATCH;

		// 通信を同期状態をといておく.
		var networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Only backToRoom ends the network sync; backToTop leaves it as it is.
		networkMgr.endSync();

		// インターネットロビーシーンへ移動.
		moveScene( "InternetReady", false );

		// Set after moveScene has been requested.
		this.setState( "end" );
	}

	// トップに戻る.
	protected override void backToTop()
	{
		// BGMをクロスフェードで変更する
		var soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();

		soundMgr.popBGM( false, 0.5f );

		// インターネットロビーの開始タイプを設定する.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.internetReadyStartType = InternetReadyScene.START_TYPE.FREE_TOP;

		// インターネットロビーシーンへ移動.
		moveScene( "InternetReady", false );

		this.setState( "end" );
	}
	
	// ポーズ中の通信切断処理.
	protected override void disconnectInPause()
	{
		// 通信切断.
		var networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		networkMgr.disconnect( true );	// メッセージ表示フラグは立てる。
	}
	// エラー発生(ロビーへ移動）のチェック.
	protected override bool checkErrorToTop()
	{
		// ラストプレイヤーになったら、エラー移らない
		if( isState( STATE.LAST_PLAYER ) ){
			// Keeps the disconnect made in the last player state from sending the scene into an
			// error state.
			return false;
		}
		
		// 発生判断.
		var networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
        return networkMgr.isError;
	}

	// エラー発生(ルームへ移動）のチェック.
	protected override bool checkErrorToRoom()
	{
		// ラストプレイヤーになったら、エラー移らない
		if( isState( STATE.LAST_PLAYER ) ){
			return false;
		}
		
		// 発生判断.
		var networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// A room error means this scene was synced while the network no longer is. Before the
		// scene has synced, this check never fires.
		return this.isSync && !networkMgr.isSync;
	}

	// エラー未発生(復帰中）時の更新.
	protected override void onUpdateHandlingErrorNone()
	{
		var networkMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// 他にプレイヤーが居なくなったらラストプレイヤーに移動する
		if( networkMgr.getStationCount() <= 1 ){
			// At one station or fewer, the local player is treated as the last one left, e.g. when
			// every opponent has left.
			setState( STATE.LAST_PLAYER );
		}
	}
	
	// SyncStart中にエラーおきた時のエラー発生判断
	protected override bool checkErrorToTopWhileWaitSync(){
		// True only once the syncStart countdown has gone below zero.
		return _tmpTimer < 0.0f;
	}
}
