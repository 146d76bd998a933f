/*
 * Runs an online multiplayer battle as a state machine driven by string state names, with
 * subclasses registering the handlers in initFsm. The states go from setup and object creation
 * through a UI intro, waiting for the network, input sync and a countdown into battle, hurry and
 * sudden-death phases, and finally a result. After the result the scene either leaves or resets
 * the stage for another round. Local input is sent to the NetworkManager through send callbacks,
 * and received input is stored per player slot. updateBattle applies that stored input before it
 * updates the controllers and asks the referee for a decision. Once error handling is switched on,
 * every frame checks for network errors and can move to a dialog, the room or the top screen.
 */
using System;
using UnityEngine;

/// <summary>
/// オンライン対戦シーンの抽象クラス.
/// </summary>
public abstract class AbstractNetBattleScene : AbstractMultiBattleSceneBase, BattleInput.IInputListener, BattleCameraController.ITargets
{
	/// <summary>
	/// Local input slots given to battleInput.init; there are two, matching the lengths of
	/// _sendDatas and _dropFrameDatas, so onInput and onSendInputData ignore any other index.
	/// </summary>
	private static readonly int[] INPUT_INDICES = { 0, 1 };

	/// <summary>
	/// Passed to the UI as the only player index that may open the pause menu.
	/// </summary>
	private static readonly int[] ENABLE_PAUSE_PLAYER_INDEX = new int[] { 0 };

	/// <summary>
	/// 送信してはいけないプレイヤーの様態.
	/// </summary>
	private static readonly string[] NO_SEND_PLAYER_POS_STATES =
	{
		NET_BATTLE_STATE.ERROR_TO_ROOM,
		NET_BATTLE_STATE.ERROR_TO_TOP,
		NET_BATTLE_STATE.RE_ERROR,
		NET_BATTLE_STATE.END,
	};

	/// <summary>
	/// プレッシャーが終了するまでの秒数(オフセット).
	/// </summary>
	private const float PRESSURE_END_OFFSET = 1f;

	/// <summary>
	/// シーン再開のフェードにかかる時間.
	/// </summary>
	private const float RESET_FADE_DURATION = 0.25f;

	/// <summary>
	/// リザルトジングルのフェードにかかる時間.
	/// </summary>
	private const float RESULT_JINGLE_FADE_TIME = 0.1f;

#region STATE
	/// <summary>
	/// オンライン対戦のステート定数.
	/// </summary>
	protected struct NET_BATTLE_STATE
	{
		/// <summary>
		/// ロード.
		/// </summary>
		public const string LOAD = "load";

		/// <summary>
		/// 初期化.
		/// </summary>
		public const string INIT = "init";

		/// <summary>
		/// 全ての作成前.
		/// </summary>
		public const string PRE_CREATE = "preCreate";

		/// <summary>
		/// ブロックテーブル生成.
		/// </summary>
		public const string CREATE_BLOCK_TABLE = "createBattleBlock";

		/// <summary>
		/// ステージ生成.
		/// </summary>
		public const string CREATE_STAGE = "createBattleStage";

		/// <summary>
		/// ユニット生成.
		/// </summary>
		public const string CREATE_UNIT = "createBattleUnit";

		/// <summary>
		/// 全ての作成後.
		/// </summary>
		public const string POST_CREATE = "postCreate";

		/// <summary>
		/// 準備待ち.
		/// </summary>
		public const string WAIT_READY = "waitReady";

		/// <summary>
		/// 同期開始.
		/// </summary>
		public const string SYNC_START = "syncStart";

		/// <summary>
		/// 再同期.
		/// </summary>
		public const string RE_SYNC = "reSync";

		/// <summary>
		/// UIイン.
		/// </summary>
		public const string UI_IN = "uiIn";

		/// <summary>
		/// 再バトル前スタート.
		/// </summary>
		public const string PRE_START_RE_BATTLE = "preStartReBattle";

		/// <summary>
		/// バトル準備.
		/// </summary>
		public const string START = "start";

		/// <summary>
		/// バトル.
		/// </summary>
		public const string BATTLE = "battle";

		/// <summary>
		/// バトル切迫.
		/// </summary>
		public const string HURRY = "hurry";

		/// <summary>
		/// サドンデス.
		/// </summary>
		public const string SUDDEN = "sudden";

		/// <summary>
		/// リザルト.
		/// </summary>
		public const string RESULT = "result";

		/// <summary>
		/// リザルト後.
		/// </summary>
		public const string POST_RESULT = "postResult";

		/// <summary>
		/// リセット前.
		/// </summary>
		public const string PRE_RESET = "preReset";

		/// <summary>
		/// リセット後.
		/// </summary>
		public const string POST_RESET = "postReset";

		/// <summary>
		/// ルームへエラー.
		/// </summary>
		public const string ERROR_TO_ROOM = "errorToRoom";

		/// <summary>
		/// トップへエラー.
		/// </summary>
		public const string ERROR_TO_TOP = "errorToTop";

		/// <summary>
		/// バトル準備中にトップへのエラー.
		/// </summary>
		public const string ERROR_TO_TOP_WHILE_WAIT_SYNC = "errorToTopWhileWaitSync";

		/// <summary>
		/// エラーの後始末.
		/// </summary>
		public const string RE_ERROR = "reError";

		/// <summary>
		/// 終了.
		/// </summary>
		public const string END = "end";
	}
#endregion STATE

#region SE
	/// <summary>
	/// Jingle names passed to playSe; in this class only BATTLE_START and HURRY_UP are played.
	/// </summary>
	private struct SE
	{
		/// <summary>
		/// バトル開始.
		/// </summary>
		public const string BATTLE_START = "SE_jingle_01";

		/// <summary>
		/// ハーリー.
		/// </summary>
		public const string HURRY_UP = "SE_jingle_02";

		/// <summary>
		/// 結果.
		/// </summary>
		public const string SETTLEMENT = "SE_jingle_03";

		/// <summary>
		/// 引き分け.
		/// </summary>
		public const string DRAW = "SE_jingle_04";

		/// <summary>
		/// 時間切れ.
		/// </summary>
		public const string TIME_UP = "SE_jingle_05";

		/// <summary>
		/// 勝ち.
		/// </summary>
		public const string WIN = "SE_jingle_07";

		/// <summary>
		/// 負け.
		/// </summary>
		public const string LOSE = "SE_jingle_08";
	}
#endregion SE

	/// <summary>
	/// ステートマシン用.
	/// </summary>
	private FsmSystem _fsm = new FsmSystem();

	/// <summary>
	/// Created in entryInit only when the REVENGE_CART rule flag is set and stays null otherwise.
	/// execBattle checks it to decide whether to notify dead players.
	/// </summary>
	private RevengeCartController		_revengeCart = null;		//!< リベンジカート.
	/// <summary>
	/// Copied again from mapData each round so initStartPoints can rearrange this array without
	/// changing the map's own array.
	/// </summary>
	private RuntimeMapData.PlayerStartPointData[]	_startPoints;	//!< プレイヤー初期位置.

	/// <summary>
	/// ステーションの数を同期開始時にカウントし、ネットワーク処理中の例外をチェックする.
	/// </summary>
	private int _syncStationCnt = 0;

	/// <summary>
	/// 送信データ.
	/// </summary>
	private BattleInput.InputData[] _sendDatas =
	{
		BattleInput.InputData.INVAID_DATA,
		BattleInput.InputData.INVAID_DATA,
	};

	/// <summary>
	/// 受信.
	/// </summary>
	private BattleInput.InputData[] _recieveDatas = new BattleInput.InputData[8];

	/// <summary>
	/// 送信無しのフレームに発生した入力データ.
	/// </summary>
	private BattleInput.InputData[] _dropFrameDatas =
	{
		BattleInput.InputData.INVAID_DATA,
		BattleInput.InputData.INVAID_DATA,
	};

	/// <summary>
	/// 操作受付と入力をバトルへ送る.
	/// </summary>
	private CommandSetterFromBattleInput _btlCtrlsCmdSetter = new CommandSetterFromBattleInput();

	/// <summary>
	/// プレイヤーの消滅したブロック上にあったアイテムのドロップ.
	/// </summary>
	private PlayerItemDropController _playerItemDrop = new PlayerItemDropController();

	/// <summary>
	/// 審判.
	/// </summary>
	private IBattleReferee _referee = null;

	/// <summary>
	/// 同期判定.
	/// </summary>
	private bool _isSync = false;

	/// <summary>
	/// バトルユニット.
	/// </summary>
	private IBattleUnit[] _battleUnits = null;

	/// <summary>
	/// 勝者.
	/// </summary>
	private IBattleUnit _winner = null;

	/// <summary>
	/// タイマー.
	/// </summary>
	private Timer _timer = new Timer();

	/// <summary>
	/// サドンデス開始用.
	/// </summary>
	private Timer _tmpTimer = new Timer();

	/// <summary>
	/// タイマーの時間.
	/// </summary>
	private float _timeLimit = 3f;

	/// <summary>
	/// 時間切れしたかどうか.
	/// </summary>
	private bool _isTimeLimited = true;

	/// <summary>
	/// サドンデス(プレッシャー発生)か.
	/// </summary>
	private bool _isNextSudden = false;

	/// <summary>
	/// バトル終了に必要な得点.
	/// </summary>
	private int _setCount = 3;

	/// <summary>
	/// ネットワークUI.
	/// </summary>
	[SerializeField]
	private NetworkBattleUI _ui = null;

	/// <summary>
	/// ネットワークバトルのエラー処理を管理するか.
	/// </summary>
	private bool _enableErrorHandling = false;

	/// <summary>
	/// 一時的なフラグ.
	/// </summary>
	private bool _tmpFlag = false;

	/// <summary>
	/// 描画先3Dモデルターゲット.
	/// </summary>
	private RenderTextures _render3dTargets = new RenderTextures();

	/// <summary>
	/// 通常時カメラパラメータ.
	/// </summary>
	private CameraParams _normalCameraParams = new CameraParams();

	/// <summary>
	/// リザルト時カメラパラメータ.
	/// </summary>
	private CameraParams _resultCameraParams = new CameraParams();

	/// <summary>
	/// プロパティ: 設定済みゲーム取得に必要な得点.
	/// </summary>
	protected int setCount { get { return _setCount; } }
	/// <summary>
	/// プロパティ: バトルユニット配列.
	/// </summary>
	protected IBattleUnit[] battleUnits { get { return _battleUnits; } }
	/// <summary>
	/// プロパティ: 勝者ユニット.
	/// </summary>
	protected IBattleUnit winner { get { return _winner; } }
	/// <summary>
	/// プロパティ: 同期判定.
	/// </summary>
	protected bool isSync { get { return _isSync; } }
	/// <summary>
	/// プロパティ: ネットワークUI.
	/// </summary>
	protected NetworkBattleUI ui { get { return _ui; } }

	/// <summary>
	/// 入力遅延ターン数のプロパティ.
	/// </summary>
	protected virtual uint inputDelay
	{
		// Read from the scene parameters on every access; the same value goes to player.init and
		// to startSyncInStdBattle, so both work with the same delay.
		get
		{
			GameSceneManager gsMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			MoveSceneParam.NetBattleParam npParam = gsMgr.param.netBattleParam;
			return npParam.inputDelay;
		}
	}

	/// <summary>
	/// 入力時処理.
	/// </summary>
	/// <param name="inputIndex">operateIndex.</param>
	/// <param name="inData">inData.</param>
	public void onInput(int inputIndex, BattleInput.InputData inData)
	{
		// Only the local slots in _sendDatas are accepted; any other index is dropped.
		if (!_sendDatas.isValidIndex(inputIndex)) {
			return;
		}
		// While paused the input is cleared, so a neutral input is still sent and the battle keeps
		// receiving frames.
		if (_ui != null && _ui.isPause) {
			inData.reset();
		}
		// Input gathered during frames when game updates were blocked is merged in, so a press
		// made during a stall is still sent. The slot is then cleared so it is not sent twice.
		BattleInput.InputData dropFrameData = getDropFrameInputData(inputIndex);
		_sendDatas[inputIndex] = BattleInput.InputData.merge(dropFrameData, inData);
		resetDropFrameData(inputIndex);
	}

	public override void onStartPlayer(int playerIndex)
	{
		// Clears the death UI for this player when the player starts a round.
		base.onStartPlayer(playerIndex);
		if (_ui != null) {
			_ui.resetDeathUI(playerIndex);
		}
	}

	public override void onPreDyingPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
		base.onPreDyingPlayer(playerIndex, cause, killerIndex, deadPointIndex);
		// Shows the death UI first, then vibrates the local controller that owns the dying player.
		if (_ui != null) {
			_ui.dispDeathUI(playerIndex);
		}

		// マルチゲームバイブレーション
		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Local player slot 0 maps to the own index and slot 1 to the sub index; a death of a
		// remote player causes no vibration.
		int myIndex		= netMgr.getMyIndex();
		int subIndex	= netMgr.getSubIndex();
		if (myIndex == playerIndex) {
			Player.vibrationOnDead(0, cause);
		} else if (subIndex == playerIndex) {
			Player.vibrationOnDead(1, cause);
		}
	}

	/**
	 * カメラ撮影先を取得.
	 * @param[out]		targets		カメラ撮影先を格納する配列.
	 * @param[in]		startIndex	配列格納開始位置.
	 * @retval			格納された数.
	 */
	public int getCameraTargets(ref Vector3[] targets, int startIndex)
	{
		// 勝者がいなければ何もしない.
		if (_winner == null) {
			// The result camera params use this scene as their target, so the camera gets no
			// points until a winner exists. A draw leaves _winner null.
			return 0;
		}
		return _winner.getCameraTargets(ref targets, startIndex);
	}

	/// <summary>
	/// ポーズ中にトップへ戻る.
	/// </summary>
	public void toTopInPause()
	{
		// Works only while the pause UI is open; the subclass disconnects before it moves to the
		// top screen.
		if (_ui == null || !_ui.isPause) {
			return;
		}
		disconnectInPause();
		backToTop();
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		// The create states are chained block table, stage, unit, then post-create. execPreReset
		// later changes the stage state's next state to POST_RESET.
		base.Awake();

		// 自身ステート登録.
		createBlockTableState.init(NET_BATTLE_STATE.CREATE_BLOCK_TABLE, NET_BATTLE_STATE.CREATE_STAGE);
		createStageState.init(NET_BATTLE_STATE.CREATE_STAGE, NET_BATTLE_STATE.CREATE_UNIT);
		createUnitState.init(NET_BATTLE_STATE.CREATE_UNIT, NET_BATTLE_STATE.POST_CREATE);
		resultState.init(NET_BATTLE_STATE.RESULT, this);

		// The subclass registers the entry, exec and exit handlers in this order; fsm.next()
		// elsewhere depends on that order.
		initFsm(_fsm);

		// The send callbacks provide local input, controller connection and death flags, and the
		// receive callback fills _recieveDatas. mainDestroy removes both.
		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();

		// ネットワークマネージャにコールバックを設定（送信)
		netMgr.setSendCBs(new NetworkManager.SendCBs() {
			inputData = onSendInputData,
			ctrlEnable = onSendCtrlEnable,
			playerIsDead = onSendPlayerIsDead,
		});

		// ネットワークマネージャにコールバックを設定（受信)
		netMgr.setRecieveCBs(new NetworkManager.RecieveCBs() {
			inputData = onRecieveInputData,
		});
	}

	/// <summary>
	/// メインループ更新.
	/// </summary>
	protected override void mainUpdate()
	{
		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// When the network holds back game updates, neither the base update nor the state machine
		// runs. Inputs are only gathered into the drop-frame buffers.
		if (netMgr.allowGameUpdate()) {
			base.mainUpdate();
			_fsm.execute();
		} else {
			updateDropFrameData();
		}

		//招待されたらとるもとりあえず戻る
		if (isInvited) {
			netMgr.disconnect(true);
			backToTop();
		}

		// Error checks are skipped until execUiIn or execPostReset turn them on, and also while
		// already in an end or error state, so an error state is entered only once.
		if (!_enableErrorHandling) {
			return;
		} else if (_fsm.isState(NET_BATTLE_STATE.END)
			|| _fsm.isState(NET_BATTLE_STATE.ERROR_TO_TOP)
			|| _fsm.isState(NET_BATTLE_STATE.ERROR_TO_ROOM))
		{
			return;
		}

		// The top-screen error is checked before the room error, so when both report true the top
		// screen wins. With neither, the subclass hook runs.
		if (checkErrorToTop()) {
			_fsm.setState(NET_BATTLE_STATE.ERROR_TO_TOP);
		} else if (checkErrorToRoom()) {
			_fsm.setState(NET_BATTLE_STATE.ERROR_TO_ROOM);
		} else {
			onUpdateHandlingErrorNone();
		}
	}

	/// <summary>
	/// シーン開始.
	/// </summary>
	protected override void mainStart()
	{
		base.mainStart();
		// ここでは60FPS.
		TimeAdapter timeAdaptor = SingletonBase<TimeAdapter>.getInstance();
		// Sets the fixed 60 FPS mode on entering the scene; mainDestroy sets the same mode again
		// on leaving.
		timeAdaptor.setMode(TimeAdapter.MODE.FIX_60);
	}

	/// <summary>
	/// 破棄時.
	/// </summary>
	protected override void mainDestroy()
	{
		// ゲームシーンから抜けるのでfps設定を60に戻す.
		TimeAdapter timeAdaptor = SingletonBase<TimeAdapter>.getInstance();
		timeAdaptor.setMode(TimeAdapter.MODE.FIX_60);

		_render3dTargets.clear();
		
		// Removes the callbacks so the NetworkManager, which outlives the scene, does not call
		// into a destroyed scene.
		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		if (netMgr != null) {
			netMgr.setOnDisconnectByOS(null);

			//シーンは切り替わったので、コールバック設定を解除
			// ネットワークマネージャにコールバックを設定（送信)
			netMgr.setSendCBs(null);

			// ネットワークマネージャにコールバックを設定（受信)
			netMgr.setRecieveCBs(null);
		}

		// The cart is destroyed explicitly and the reference cleared before base.mainDestroy runs.
		if (_revengeCart != null) {
			_revengeCart.destroy();
			_revengeCart = null;
		}

		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		if (soundMgr != null) {
			// Unregisters the sound listener that execPreCreate registered with battleCamera.
			soundMgr.unregisterQuasi3DSoundListner();
		}

		base.mainDestroy();
	}

#region STATE_INIT
	/// <summary>
	/// ゲームの初期化.
	/// </summary>
	/// <param name="fsm">fsm.</param>
	protected virtual void entryInit(FsmSystem fsm)
	{
		//プレイヤー名
		GameSceneManager mgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Sets the UI name for each player entry, together with its language code.
		MoveSceneParam.MultiplayParam.PlayerParam[] playerParams = mgr.param.multiplayParam.playerParams;
		for (int i = 0; i < playerParams.Length; i++) {
			MoveSceneParam.MultiplayParam.PlayerParam playerParam = playerParams[i];
			if (_ui != null) {
				_ui.setPlayerName(i, playerParam.playerName, LocaleManager.toLanguageCode(playerParam.playerNameLang));
			}
		}

		// モード通りに人数が揃っているか.
		int playerCount = mgr.param.playerCount;
		// With one player or none the battle cannot run. The loading screen is opened, the state
		// goes to ERROR_TO_TOP, and the real cameras are hidden behind the dummy camera before
		// returning early.
		if (playerCount <= 1) {
			// 強制に戻す.
			mgr.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f);
			fsm.setState(NET_BATTLE_STATE.ERROR_TO_TOP);

			if (cameras != null)
			{
				for (int i=0; i<cameras.Length; ++i)
				{
					Camera camera = cameras[i];
					if (camera == null) {
						continue;
					}
					camera.gameObject.SetActive(false);
				}
			}
			setDummyCameraActive(true);
			return;
		}
		// Everything below runs only when there are at least two players.
		initPlayerIndices();

		// ルール.
		_timeLimit = MathUtility.minToSec(mgr.param.ruleParam.getTimeLimit());
		// A converted limit of 0 or less turns off the timer-driven move to HURRY in execBattle.
		_isTimeLimited = _timeLimit > 0f;	// 制限が発生するかどうか
		_setCount = mgr.param.ruleParam.getSetCount();
		// The same _timeLimit is used again by execPreReset and by onStartResult's battle-time
		// sum.
		_timer.init(_timeLimit);

		// プレッシャー.
		if (mgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_PRESSURE_BLOCK)) {
			// A pressure drop is set only when the rule flag allows it; otherwise pressure may be
			// null, which execSudden and execPreReset check.
			setPressureDrop(new PressureDrops.Vortex());
		}

		// リベンジカート.
		BattleCameraController.ITargets[] normalLookAtTargets = null;
		BattleCameraController.ITargets[] resultLookAtTargets = null;
		Player.IActionListener[] playerAltListeners = null;
		// With the cart rule on, the cart is added to the in-view camera targets and to the player
		// action listeners.
		if (mgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.REVENGE_CART)) {
			_revengeCart = new RevengeCartController();
			resultLookAtTargets = new BattleCameraController.ITargets[]{ player, bomb, _revengeCart,};
			playerAltListeners = new Player.IActionListener[]{ this, _revengeCart,};
		} else {
			resultLookAtTargets = new BattleCameraController.ITargets[]{ player, bomb,};
			playerAltListeners = new Player.IActionListener[]{ this,};
		}

		// バトルカメラの設定
		if (SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.FIX_MULTI_BATTLE_CAMERA))
		{
			normalLookAtTargets = new BattleCameraController.ITargets[]{ new GetCameraTargetMapOutline(mapData), };
			resultLookAtTargets = new BattleCameraController.ITargets[]{ new GetCameraTargetMapOutline(mapData), };
		}
		else
		{
			// Otherwise the camera looks at the players and pressure, and keeps the player, bomb
			// and optional cart list as in-view targets.
			normalLookAtTargets = new BattleCameraController.ITargets[]{ player, pressure, };
		}
		_normalCameraParams = new CameraParams()
		{
			lookAtTargets = normalLookAtTargets,
			inViewTargets = resultLookAtTargets,
		};

		// During the result the camera uses this scene, and so getCameraTargets, for both look-at
		// and in-view targets.
		_resultCameraParams = new CameraParams()
		{
			lookAtTargets = new BattleCameraController.ITargets[] { this },
			inViewTargets = new BattleCameraController.ITargets[] { this },
		};

		bool isClassicMap = mapData.isClassic;
		MapDataManager.MultiMapID multiMapId = mgr.param.mapParam.multiMapId;
		MultiMapInfoDataTable.MultiMapInfoData multiMapInfo = SingletonBase<MapDataManager>.getInstance().getMultiMapInfo(multiMapId);
		// The bombs use classic behaviour when the map is classic or when the map info forces it.
		bool isForceBombClassicMap = MapUtility.isForceBombClassicMap(multiMapInfo);

		// 各種コントローラ作成.
		PlayerController.Controllers controllers = new PlayerController.Controllers()
		{
			instantCtrl		= instant,
			bombCtrl		= bomb,
			enemyCtrl		= null,
			playerItemDropCtrl = _playerItemDrop,
			itemCtrl		= item,
			fireCtrl		= fire,
		};
		// battleInput reports to onInput for slots 0 and 1.
		battleInput.init(this, INPUT_INDICES);
		block.init(map, null, player, null, null); // ネットバトルに管理者いらない	
		instant.init(map);
		bomb.init(isClassicMap || isForceBombClassicMap, map, player, null, fire, instant, battleCamera);
		fire.init(map, player, instant);
		item.init(itemInfos, isClassicMap, map, player);
		// inputDelay is passed to the players so they delay commands by the same amount the
		// network sync uses.
		player.init(map, controllers, playerIndices, null, playerAltListeners, PlayerController.SCENE_TYPE.BATTLE, inputDelay);
		if (_revengeCart != null) {
			_revengeCart.init(map, player, bomb, null);
		}
		_playerItemDrop.init(map, block, item, playerIndices, PlayerItemDropController.SCENE_TYPE.BATTLE);
		_btlCtrlsCmdSetter.setInputAllowType(CommandSetterFromBattleInput.INPUT_ALLOW_TYPE.BATTLE);

		// バトルユニット作成.
		_battleUnits = createBattleUnits();
		_referee = createReferee(_battleUnits);

		// 交換可能アイテム.
		createGemsAcquisitionCondition(multiMapInfo, new Bit8());

		// コアなUI.
		if (_ui != null) {
			// The UI gets the same timer object that the battle states update, together with the
			// set count and the time-limit flag.
			_ui.init(playerIndices, ENABLE_PAUSE_PLAYER_INDEX, player, _revengeCart,
				_setCount, _timer, _isTimeLimited, battleCamera, comResHdl, comUIResHdl);
		}

		// Moves on to the next state in the order that initFsm registered.
		fsm.next();
	}
#endregion STATE_INIT

#region STATE_PRE_CREATE
	protected override FsmSystem.ACTION execPreCreate(FsmSystem fsm)
	{
		// 再初期化.
		SingletonBase<RandomManager>.getInstance().reinit();

		ResourceManager resourceMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		// オフスクリーン用レンダーテクスチャ.
		_render3dTargets.mobile = null;
		// Both offscreen targets are set to null here; onPerformanceChanged later picks one of
		// these fields as the render target.
		_render3dTargets.tv = null;

		// シーンが構築される前準備.
		battleCamera.init(
			cameras,
			_normalCameraParams.lookAtTargets,
			_normalCameraParams.inViewTargets,
			!SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.FIX_MULTI_BATTLE_CAMERA), false
		);
		// Registers the sound listener; mainDestroy unregisters it.
		SingletonBaseWithGameObject<SoundManager>.getInstance().registerQuasi3DSoundListner(battleCamera);

		base.execPreCreate(fsm);

		// ステートマシンの各ステートに処理用パッケージを渡しておく.
		AbstractCreateBattleState.Controllers controllers = new AbstractCreateBattleState.Controllers()
		{
			map			= map,
			player		= player,
			block		= block,
			bomb		= bomb,
			fire		= fire,
			item		= item,
			revengeCart	= _revengeCart,
		};
		// The unit creation state gets the controllers and infos now, before the create states
		// run.
		createUnitState.setControllers(controllers);
		AbstractCreateBattleState.Infos infos;
		UIResource[] uiResources;
		createInfos(out infos, out uiResources);
		createUnitState.setInfos(infos);

		// setupUI needs the UI resources filled in by createInfos.
		setupUI(uiResources);

		fsm.next();
		return FsmSystem.ACTION.END;
	}
#endregion STATE_PRE_CREATE

#region STATE_POST_CREATE
	/// <summary>
	/// ゲーム生成後.
	/// </summary>
	/// <param name="fsm">fsm.</param>
	protected FsmSystem.ACTION execPostCreate(FsmSystem fsm)
	{
		ResourceManager resourceMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		// カメラの位置を調整する.
		cameraMoveToStartPos();

		// バトルパラメータ.
		_startPoints = mapData.playerStartPointDatas.Clone() as RuntimeMapData.PlayerStartPointData[];

		GameSceneManager mgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		BattleCameraDataTable table = resourceMgr.getAsset<BattleCameraDataTable>(comBattleResHdl, "BattleCameraDataTable");
		// Camera params are looked up by the names stored in the map info. The table is destroyed
		// after the lookup, and missing info leaves the params unchanged.
		if (table != null && table.initTable()) {
			MultiMapInfoDataTable.MultiMapInfoData info = SingletonBase<MapDataManager>.getInstance()
				.getMultiMapInfo(mgr.param.mapParam.multiMapId);

			if (info != null) {
				_normalCameraParams.cameraParamData = table.findByName(info.normalCameraParamName);
				_resultCameraParams.cameraParamData = table.findByName(info.resultCameraParamName);
			}
			table.destroyTable();
		}

		SingletonBaseWithGameObject<SoundManager>.getInstance().stopBGM(0.5f);

		// 使用キャラ能力値.
		this.setupStatusParamByCharacterStatus();
		// 装備アイテムセットアップ.
		this.setupEquipmentItem();

		// ここまできてロード等のフローに入ったので、参照されない資産を排除
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();

		// Jumps to UI_IN by name rather than calling fsm.next().
		fsm.setState(NET_BATTLE_STATE.UI_IN);
		return FsmSystem.ACTION.END;
	}
#endregion STATE_POST_CREATE

#region STATE_UI_START
	protected virtual void entryUiIn(FsmSystem fsm)
	{
		var perfomance = MessageReciever.getPerformance();
		// Applies the current performance mode's render target before the loading screen opens.
		onPerformanceChanged(perfomance);

		// ローディング画面を外す.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f);

		if (_ui != null) {
			_ui.startCockpitAnimation();
			_ui.resetNamePlates();
		}

		// Starts the intro countdown; execUiIn waits until it runs out.
		_tmpTimer.init(SingletonBase<DefineManager>.getInstance().battleDef.uiReadyStartSec);

		// 開始ジングルを鳴らす.
		playSe(SE.BATTLE_START);

		// プレイヤー初期状態.
		initStartPoints(ref _startPoints);
		// Places every player at the start points for the first round.
		player.startAll(_startPoints);
	}

	protected FsmSystem.ACTION execUiIn(FsmSystem fsm)
	{
		battleCamera.update();

		if (_ui != null) {
			_ui.setNamePlate();
		}

		_tmpTimer.update();

		// Waits while time is left on the intro countdown.
		if (_tmpTimer.timer > 0f) {
			return FsmSystem.ACTION.END;
		}

		// Network error checks in mainUpdate begin only after the intro. Errors during loading and
		// creation are not handled by that path.
		_enableErrorHandling = true;
		fsm.setState(NET_BATTLE_STATE.WAIT_READY);
		return FsmSystem.ACTION.END;
	}
#endregion STATE_UI_START

#region STATE_PRE_START_RE_BATTLE
	/// <summary>
	/// バトル再開前の処理へのエントリー.
	/// </summary>
	/// <param name="fsm">ステートマシン.</param>
	protected void entryPreStartReBattle(FsmSystem fsm)
	{
		// 再始動する時のカウント前カウント.
		_tmpTimer.init(SingletonBase<DefineManager>.getInstance().battleDef.uiReadyStartSec);

		// 開始ジングルを鳴らす.
		playSe(SE.BATTLE_START);
	}

	/// <summary>
	/// バトル再開前の処理.
	/// </summary>
	/// <param name="fsm">ステートマシン.</param>
	/// <returns>あれこれ.</returns>
	protected FsmSystem.ACTION execPreStartReBattle(FsmSystem fsm)
	{
		battleCamera.update();
		if (_ui != null) {
			_ui.setNamePlate();
		}

		_tmpTimer.update();

		// Same countdown as execUiIn; error handling was already re-enabled by execPostReset.
		if (_tmpTimer.timer > 0f) {
			return FsmSystem.ACTION.END;
		}
		fsm.setState(NET_BATTLE_STATE.WAIT_READY);
		return FsmSystem.ACTION.END;
	}
#endregion STATE_PRE_START_RE_BATTLE

#region STATE_WAIT_READY
	protected FsmSystem.ACTION execWaitReady(FsmSystem fsm)
	{
		battleCamera.update();

		if (_ui != null) {
			_ui.setNamePlate();
		}

		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Stays here each frame until the NetworkManager reports ready.
		if (!netMgr.isReady) {
			return FsmSystem.ACTION.END;
		}
		
		// Moves on to the next state in initFsm's order.
		fsm.next();
		return FsmSystem.ACTION.END;
	}
#endregion STATE_WAIT_READY

#region STATE_SYNC_START
	protected virtual void entrySyncStart(FsmSystem fsm)
	{
		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// The station count is saved so execSyncStart can notice someone joining or leaving while
		// sync is being set up.
		_syncStationCnt = netMgr.getStationCount();
		
		//同期開始
		SingletonBaseWithGameObject<NetworkManager>.getInstance().startSyncInStdBattle(2, inputDelay);
	}

	/// <summary>
	/// Each frame checks, in order, for a changed station count, an error while waiting, and the
	/// first synced frame.
	/// </summary>
	protected virtual FsmSystem.ACTION execSyncStart(FsmSystem fsm)
	{
		battleCamera.update();
		if (_ui != null) {
			_ui.setNamePlate();
		}

		/* ステーション数を同期開始時にカウントし、ネットワーク処理中の例外を検知する */
		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// エントリー時と変化してたら再同期へ戻す
		if (_syncStationCnt != netMgr.getStationCount()) {
			// The sync is ended before the retry. RE_SYNC waits for ready and then enters
			// SYNC_START again, whose entry counts stations again and restarts the sync.
			netMgr.endSync();
			fsm.setState(NET_BATTLE_STATE.RE_SYNC);
			return FsmSystem.ACTION.END;
		}

		// 同期待ち中のエラーをチェック
		if (checkErrorToTopWhileWaitSync()) {
			fsm.setState(NET_BATTLE_STATE.ERROR_TO_TOP_WHILE_WAIT_SYNC);
			return FsmSystem.ACTION.END;
		}

		uint syncEnd = netMgr.getFrameCount();
		// The frame count is unsigned, so this waits only while it is 0; any frame counted means
		// sync has started.
		if (syncEnd <= 0) {
			return FsmSystem.ACTION.END;
		}

		// _isSync stays true until onStartResult clears it.
		_isSync = true;
		fsm.setState(NET_BATTLE_STATE.START);
		return FsmSystem.ACTION.END;
	}
	
	protected FsmSystem.ACTION execReSync(FsmSystem fsm)
	{
		battleCamera.update();
		if (_ui != null) {
			_ui.setNamePlate();
		}

		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// A resync starts only once the network reports ready again.
		if (!netMgr.isReady) {
			return FsmSystem.ACTION.END;
		}

		fsm.setState(NET_BATTLE_STATE.SYNC_START);
		return FsmSystem.ACTION.END;
	}
#endregion STATE_SYNC_START

#region STATE_START
	protected void entryStart(FsmSystem fsm)
	{
		if (_ui != null) {
			_ui.startBattleRuleTextAnimation();
			_ui.startReadyTextAnimation();
		}

		// Starts the ready countdown; setupBattle runs in the same entry before the first
		// execStart.
		_tmpTimer.init(SingletonBase<DefineManager>.getInstance().battleDef.uiReadyWaitSec);

		setupBattle();
		playPlayerVoiceRandom(Player.VOICE_TYPE.BATTLE_START, BattleDef.ALL_PLAYER_BITS8);
	}

	protected FsmSystem.ACTION execStart(FsmSystem fsm)
	{
		battleCamera.update();
		if (_ui != null) {
			_ui.setNamePlate();
		}

		_tmpTimer.update();

		// BATTLE begins when the ready countdown runs out.
		if(_tmpTimer.timer > 0f){
			return FsmSystem.ACTION.END;
		}

		fsm.setState(NET_BATTLE_STATE.BATTLE);
		return FsmSystem.ACTION.END;
	}
#endregion STATE_START

#region STATE_BATTLE
	protected virtual void entryBattle(FsmSystem fsm)
	{
		SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM(normalBgmName, 0.5f);
		// The controllers are told that battle has started when the BGM starts, before any battle
		// update runs.
		notifyStartBattleToControllers();
		if (_ui != null) {
			_ui.endBattleRuleTextAnimation();
			_ui.startGoTextAnimation();
			_ui.changeMainState();
		}
	}

	protected FsmSystem.ACTION execBattle(FsmSystem fsm)
	{
		// A decision from the referee ends the battle before the timer moves on.
		if (updateBattle()) {
			startResult(fsm);
			return FsmSystem.ACTION.END;
		}

		// タイムリミットに達したらハリー.
		_timer.update();
		// A time-limited battle goes to HURRY once 60 or fewer remain on the timer. A battle
		// without a limit never leaves this state on time.
		if (_isTimeLimited && _timer.timer <= 60f) {
			fsm.setState(NET_BATTLE_STATE.HURRY);
		}

		// リベンジカート無しの場合のみ通知
		if(_revengeCart == null){
			notifyDeadPlayers();
		}

		return FsmSystem.ACTION.END;
	}
#endregion STATE_BATTLE

#region STATE_HURRY
	protected void entryHurry(FsmSystem fsm)
	{
		// HURRY UPの表示.
		if (_ui != null) {
			_ui.startHurryTextAnimation();
		}

		// With the cart rule, every cart is sent out when hurry starts.
		if (_revengeCart != null) {
			_revengeCart.goOutAll();
		}

		float blendTime = SingletonBase<DefineManager>.getInstance().battleDef.bgmCrossFadeSec;
		// Cross-fades to the pinch BGM over the time set in the battle definitions.
		SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM(pinchBgmName, blendTime);

		// ハリージングルを鳴らす.
		playSe(SE.HURRY_UP);

		// 全員のサドンデスボイス
		playPlayerVoiceRandom(Player.VOICE_TYPE.SUDDEN_DEATH, BattleDef.ALL_PLAYER_BITS8);

		// Reset on entry so exitHurry pops the BGM unless execHurry moves on to sudden death.
		_isNextSudden = false;
	}

	protected FsmSystem.ACTION execHurry(FsmSystem fsm)
	{
		if (updateBattle()) {
			startResult(fsm);
			return FsmSystem.ACTION.END;
		}

		_timer.update();

		// タイムリミット.
		if (_timer.timer <= 55f) {
			// フラグ立ててみる.
			_isNextSudden = true;
			fsm.setState(NET_BATTLE_STATE.SUDDEN);
		}

		notifyDeadPlayers();
		return FsmSystem.ACTION.END;
	}

	protected void exitHurry(FsmSystem fsm)
	{
		if(!_isNextSudden){ // サドンへ移る場合はここではpopしない
			SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(false, 0.5f);
		}
	}
#endregion STATE_HURRY

#region STATE_SUDDEN
	protected void entrySudden(FsmSystem fsm)
	{
		// Stores the span the pressure has to cover: time left minus PRESSURE_END_OFFSET. Entered
		// with 55 left, this is 54.
		_tmpTimer.init(_timer.timer - PRESSURE_END_OFFSET);
	}
	
	protected FsmSystem.ACTION execSudden(FsmSystem fsm)
	{
		// When the stored span is 0 or less, for example when entered with 1 or less left, the
		// result starts at once.
		if (_tmpTimer.timer <= 0f) {
			startResult(fsm);
			return FsmSystem.ACTION.END;
		}

		// プレッシャーの進行度を計算.
		if (pressure != null) {
			// Progress goes from near 0 to 1 as _timer falls. With a span of 54: at _timer 28, (54
			// - 28 + 1) / 54 = 0.5; at _timer 1, (54 - 1 + 1) / 54 = 1.
			float calcPercentage = (_tmpTimer.timer - _timer.timer + PRESSURE_END_OFFSET) / _tmpTimer.timer;
			pressure.calc(calcPercentage);
		}

		if (updateBattle()) {
			startResult(fsm);
			return FsmSystem.ACTION.END;
		}

		// 時間切れで終わる.
		_timer.update();
		// Running out of time also ends the round. With no winner from the referee, _winner stays
		// as judged, so the result is a draw.
		if (_timer.timer <= 0f) {
			startResult(fsm);
		}

		notifyDeadPlayers();
		return FsmSystem.ACTION.END;
	}

	protected void exitSudden(FsmSystem fsm)
	{
		// Pops the pinch BGM that exitHurry kept when it moved into SUDDEN.
		SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(false, 0.5f);

	}
#endregion STATE_SUDDEN

#region STATE_POST_RESULT
	protected FsmSystem.ACTION execPostResult(FsmSystem fsm)
	{
		// リザルトBGMの停止.
		SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(false, 0.5f);

		// 勝者がいるか、決着がついているか.
		if (_winner != null && _winner.winCount >= _setCount) {
			// ロード画面に切り替わるので、念のためバトルBGMを停止しておく
			SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(false, 0.5f);
			// Tells the network that the match is over before the results are written and the
			// scene changes.
			SingletonBaseWithGameObject<NetworkManager>.getInstance().notifyEndOfBattle();

			// 勝者を記録.
			GameSceneManager mgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			// The winner's unit index is stored for the result scene.
			mgr.param.winnerNumber = _winner.unitIndex;

			// 勝利数を記録する.
			if (mgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE)) {
				// チーム対戦.
				int length = mgr.param.teamBattleParam.teamParams.Length;
				// Copies each unit's win count into the team slot with the same index. A null unit
				// counts as 0.
				int loopCount = 0;
				if (_battleUnits != null) {
					for (; loopCount < _battleUnits.Length && loopCount < length; ++loopCount) {
						var unit = _battleUnits[loopCount];
						int winCount = (unit == null) ? 0 : unit.winCount;
						mgr.param.teamBattleParam.teamParams[loopCount].winCount = winCount;
					}
				}

				// 足りなかったら0で埋める.
				for (; loopCount < length; ++loopCount) {
					mgr.param.teamBattleParam.teamParams[loopCount].winCount = 0;
				}
			} else {
				// マルチプレイ.
				int length = mgr.param.multiplayParam.playerParams.Length;
				// Same copy and zero fill as for teams, but into the per-player params.
				int loopCount = 0;
				if (_battleUnits != null) {
					for (; loopCount < _battleUnits.Length && loopCount < length; ++loopCount) {
						var unit = _battleUnits[loopCount];
						int winCount = (unit == null) ? 0 : unit.winCount;
						mgr.param.multiplayParam.playerParams[loopCount].winCount = winCount;
					}
				}

				// 足りなかったら0で埋める.
				for (; loopCount < length; ++loopCount) {
					mgr.param.multiplayParam.playerParams[loopCount].winCount = 0;
				}
			}

			// The subclass changes scene, then the state goes to END, which stops error checks and
			// sending the death flag.
			moveToResult();
			fsm.setState(NET_BATTLE_STATE.END);
		} else {
			// 再初期化.
			fsm.setState(NET_BATTLE_STATE.PRE_RESET);
		}
		return FsmSystem.ACTION.END;
	}

#endregion STATE_POST_RESULT

#region STATE_RESET
	protected void entryPreReset(FsmSystem fsm)
	{
		// Error checks stay off while the stage is rebuilt; execPostReset turns them back on.
		_enableErrorHandling = false;

		// シーン再開を隠すためにフェードアウトする.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().close(SceneTransition.TransitionType.FADE, RESET_FADE_DURATION, true);
	}

	protected FsmSystem.ACTION execPreReset(FsmSystem fsm)
	{
		// Waits for the fade-out, so the rebuild happens behind a closed screen.
		if (SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade) {
			return FsmSystem.ACTION.END;
		}

		// Frees unused assets while the screen is hidden.
		Resources.UnloadUnusedAssets();

		// 各種要素リセット.

		// アイテムリセット.
		item.removeAll();
		item.resetAll();

		// ブロック.
		block.endResult();
		block.removeAll();

		// 爆弾リセット.
		bomb.resetAll();
		fire.resetAll();

		// プレイヤーリセット.
		player.resetAll(true, true);

		// リベンジカート
		if (_revengeCart != null) {
			_revengeCart.resetAll();
		}

		// プレイヤー消滅時のアイテムドロップリセット.
		_playerItemDrop.resetAll();

		// マップリセット.
		map.clear();

		// プレッシャーリセット.
		if (pressure != null) {
			pressure.reset();
		}

		// タイマーリセット.
		_timer.init(_timeLimit);

		// ステージ生成に飛んで欲しいステートを指定.
		createStageState.setNextStateName(NET_BATTLE_STATE.POST_RESET);
		fsm.setState(NET_BATTLE_STATE.CREATE_STAGE);
		return FsmSystem.ACTION.END;
	}

	protected void entryPostReset(FsmSystem fsm)
	{
		// リザルト系をリセット.
		if (_ui != null) {
			// Clears the text animations and death UI left over from the last round and result.
			_ui.resetReadyAnimation();
			_ui.resetBattleRuleTextAnimation();
			_ui.resetGoTextAnimation();
			_ui.resetHurryTextAnimation();
			_ui.resetWinTextAnimation();
			_ui.resetDrawTextAnimation();
			_ui.resetAllDeathUIs();
		}

		// リザルトBGMを停止.
		SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(false, 0.5f);

		// バトルパラメータ.
		_startPoints = mapData.playerStartPointDatas.Clone() as RuntimeMapData.PlayerStartPointData[];
		// Takes a fresh copy of the start points for the new round, as execPostCreate does.
		initStartPoints(ref _startPoints);

		// プレイヤー初期状態.
		player.startAll(_startPoints);

		// カメラの撮影先をバトル時用に戻す.
		setCameraSettings(_normalCameraParams);

		// カメラの位置を調整する.
		cameraMoveToStartPos();

		if (_ui != null) {
			_ui.resetNamePlates();
		}

		// フェードインが始まる.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().open(SceneTransition.TransitionType.FADE, RESET_FADE_DURATION, true);
	}

	protected FsmSystem.ACTION execPostReset(FsmSystem fsm)
	{
		battleCamera.update();
		if (_ui != null) {
			_ui.setNamePlate();
		}

		// フェードインしたら本当に終わり.
		if (SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade) {
			return FsmSystem.ACTION.END;
		}

		// エラーチェックを有効化.
		_enableErrorHandling = true;
		fsm.setState(NET_BATTLE_STATE.PRE_START_RE_BATTLE);
		return FsmSystem.ACTION.END;
	}

#endregion STATE_RESET

#region STATE_ERROR
	protected void entryErrorToRoom(FsmSystem fsm)
	{
		// The error dialog calls backToRoom when it is closed.
		_ui.showErrorDialog(this.backToRoom);
	}

	protected void entryErrorToTop(FsmSystem fsm)
	{
		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// When the network itself reports no error, the problem was found by this scene. A dialog
		// is shown, the flag is set when it closes, and the connection is dropped. The network's
		// own error handling is not started in this case.
		if (!netMgr.isError && _ui != null) {
			// 開かれている画面でエラーの検知をした場合
			setTmpFlagFalse();
			_ui.showErrorDialog(this.setTmpFlagTrue);
			netMgr.disconnect(false);
			return;
		}

		// Otherwise the error applet is shown. If it returns an error type and a UI exists, a
		// dialog is shown and the state waits for it to close; if not, the flag is set right away.
		NetworkManager.ERROR_TYPE errType = netMgr.showErrorApplet();
		if (errType != NetworkManager.ERROR_TYPE.NONE && _ui != null) {
			// applet起動結果エラーの場合
			setTmpFlagFalse();
			_ui.showErrorDialog(this.setTmpFlagTrue);
		} else {
			setTmpFlagTrue();
		}
		netMgr.startErrorHandling();
	}

	protected FsmSystem.ACTION execErrorToTop(FsmSystem fsm)
	{
		// Nothing happens until the dialog has closed or the flag was set directly.
		if (!isTmpFlagTrue()) {
			return FsmSystem.ACTION.END;
		}

		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// ネットワーク関連のエラー処理中であれば.
		if (netMgr.isError) {
			// While the network is still handling its error, the state goes to RE_ERROR.
			fsm.setState(NET_BATTLE_STATE.RE_ERROR);
			return FsmSystem.ACTION.END;
		}

		// トップに戻る.
		if (netMgr.isStarted) {
			backToTop();
		} else if (netMgr.isInit) {
			backToMainMenu();
		}
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// メインメニューに戻る.
	/// </summary>
	protected virtual void backToMainMenu()
	{
		// エラー処理がうまくいったならメニューへ移動.
		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Ends the network, pops the BGM, changes scene, and then sets END so no more error or
		// send logic runs.
		netMgr.end();

		SoundManager sndMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		sndMgr.popBGM(false, 0.5f);

		moveScene("MainMenu", false);
		setState(NET_BATTLE_STATE.END);
	}
#endregion STATE_ERROR

/// <summary>
/// リセットへ.
/// </summary>
	protected override void toReset()
	{
		// _runReset keeps this from running more than once. The network is ended before the base
		// reset and the change to the reset scene.
		if (!_runReset) {
			// ネットワークを終了させる.
			NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			netMgr.end();

			base.toReset();
			setState(NET_BATTLE_STATE.END);
			// リセット用シーンに繋ぐ.
			moveScene("Reset", false);
		}
	}

	/// <summary>
	/// ステート切り替え.
	/// </summary>
	/// <param name="state">切り替えるステートの名前.</param>
	protected void setState(string state)
	{
		// Thin wrappers so subclasses can change and test the state without access to _fsm.
		_fsm.setState(state);
	}

	/// <summary>
	/// ステート比較.
	/// </summary>
	/// <returns>同じならtrue.</returns>
	/// <param name="state">ステートの名前.</param>
	protected bool isState(string state)
	{
		return _fsm.isState(state);
	}

	/**
	 * 初期化
	 */
	protected abstract void initFsm(FsmSystem fsm);

	/// <summary>
	/// リザルトへ移動.
	/// </summary>
	protected abstract void moveToResult();

	/// <summary>
	/// ルームへ戻る.
	/// </summary>
	protected abstract void backToRoom();

	/// <summary>
	/// トップへ戻る.
	/// </summary>
	protected abstract void backToTop();

	/// <summary>
	/// ポーズ中の切断.
	/// </summary>
	protected abstract void disconnectInPause();

	/// <summary>
	/// トップへ戻るエラーのチェック.
	/// </summary>
	protected abstract bool checkErrorToTop();

	/// <summary>
	/// ルームへ戻るエラーのチェック.
	/// </summary>
	protected abstract bool checkErrorToRoom();


	/**
	 * バトル更新.
	 */
	private bool updateBattle()
	{
		// All 8 received slots are applied to the player and cart commands before any controller
		// update. A slot keeps its last received value until a new one arrives.
		for (int i = 0; i < _recieveDatas.Length; ++i) {
			BattleInput.InputData data = _recieveDatas[i];
			_btlCtrlsCmdSetter.setPlayerCmd(player, i, data);
			_btlCtrlsCmdSetter.setRevengeCartCmd(_revengeCart, i, data);
		}
		// Controllers update in a fixed order: blocks, instants, items, bombs, fire, players,
		// cart, item drops, then camera and name plates.
		block.update();
		instant.update();
		item.update();
		bomb.update();
		fire.update();
		player.update();
		if (_revengeCart != null) {
			_revengeCart.update();
		}
		_playerItemDrop.update();
		battleCamera.update();
		if (_ui != null) {
			_ui.setNamePlate();
		}

		// Returns true once the referee reaches a decision, and sets _winner (null for a draw).
		return _referee.judge(out _winner);
	}

	protected override void setupUI(UIResource[] uiResources)
	{
		if (_ui == null || uiResources == null) {
			return;
		}

		// Sets icons by array index, so uiResources is expected to follow the player order.
		for (int i=0; i<uiResources.Length; ++i) {
			UIResource res = uiResources[i];
			_ui.setCharacterIcon(i, res.mainIcon, res.deadIcon);
		}
	}

	protected override void onStartResult(ResultState.ResultParam resultParam)
	{
		// Closes the pause menu so it cannot stay open over the result.
		if (_ui != null && _ui.isPause) {
			_ui.closePause();
		}
		block.startResult();
		// Cleared when the result starts; execSyncStart sets it again for the next round.
		_isSync = false;
		if (_ui != null) {
			_ui.changeWaitState();
			var winner = resultParam.winner;
			if (winner != null) {
				_ui.startWinTextAnimation(winner.unitIndex);
				// The win is added to the unit here, and execPostResult compares it against
				// _setCount.
				winner.addWinCount(1);
				_ui.setWinUI(winner.unitIndex, winner.winCount);
			} else {
				_ui.startDrawTextAnimation();
			}
		}
        
		// バトル時間を加算.
		this.addBattleTime(_timeLimit - resultParam.remainingTime);

		// カメラをリザルト時用に切り替える
		setCameraSettings(_resultCameraParams);
	}

	/// <summary>
	/// Same update order as updateBattle, but with no input, no cart update and no judging, so the
	/// scene keeps animating during the result.
	/// </summary>
	protected override void updateResult()
	{
		block.update();
		instant.update();
		item.update();
		bomb.update();
		fire.update();
		player.update();
		_playerItemDrop.update();
		battleCamera.update();
	}

	protected override void onEndResult()
	{
		NetworkManager netMgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();
		// Ends the sync for this round before POST_RESULT decides between leaving and resetting.
		netMgr.endSync();
		_fsm.setState(NET_BATTLE_STATE.POST_RESULT);
	}

	protected bool startResult(FsmSystem fsm)
	{
		// The controllers are told the battle ended before the check below, so this happens even
		// when no result state exists.
		notifyEndBattleToControllers();

		if (resultState == null) {
			// リザルトステートが無いなら何もしない.
			return false;
		}

		if (_ui != null) {
			_ui.setActivePlayerFollowUI(false);
		}

		// One more player update before the participating players are collected.
		player.update();

		// リザルト表示のためのパラメータ設定.
		Bit8 partisipating	= new Bit8();
		// Every non-null player slot is marked as participating, whether alive or dead.
		for (int i=0; i<player.playerMax; ++i) {
			Player p = player.getPlayer(i);
			if (p == null) {
				continue;
			}
			partisipating.up(i);
		}
		ResultState.ResultParam param = new ResultState.ResultParam()
		{
			participatingPlayerIds	= partisipating,
			winner					= _winner,
			remainingTime			= _timer.timer,
		};
		resultState.setResultParam(param);

		fsm.setState(NET_BATTLE_STATE.RESULT);
		return true;
	}

	/*--!
	@brief	trueに設定
	*/
	private void setTmpFlagTrue()
	{
		// Set by the error dialog callbacks or directly in entryErrorToTop; execErrorToTop waits
		// for it.
		_tmpFlag = true;
	}

	/*--!
	@brief	_tmpFlagがtrueならtrue
	*/
	private bool isTmpFlagTrue()
	{
		return _tmpFlag;
	}

	/*--!
	@brief	falseに設定
	*/
	private void setTmpFlagFalse()
	{
		_tmpFlag = false;
	}

	/// <summary>
	/// 送信データが欲しい時に呼ばれるコールバック.
	/// </summary>
	/// <returns><c>true</c>, if input data was set, <c>false</c> otherwise.</returns>
	/// <param name="subIndex">Sub index.</param>
	/// <param name="inputData">入力データ.</param>
	private bool onSendInputData(int subIndex, ref BattleInput.InputData inputData)
	{
		// Only the local slots give data; other indices tell the network that there is nothing to
		// send.
		if (!_sendDatas.isValidIndex(subIndex)) {
			return false;
		}
		// Polls battleInput for this slot before the read, so input reported to onInput during the
		// poll is included.
		battleInput.update(subIndex);
		inputData = _sendDatas[subIndex];
		return true;
	}
	/// <summary>
	/// 接続チェック.
	/// </summary>
	/// <returns>常に<c>true</c>.</returns>
	/// <param name="subIndex">Sub index.</param>
	/// <param name="isEnable">コントローラが接続されていたらtrue.</param>
	private bool onSendCtrlEnable(int subIndex, ref bool isEnable)
	{
		InputAdapter inputAdpt = SingletonBaseWithGameObject<InputAdapter>.getInstance();
		// Always returns true; only the connection flag changes.
		isEnable = inputAdpt.isConnected(subIndex);
		return true;
	}

	private bool onSendPlayerIsDead(int playerIndex, ref bool playerIsDead)
	{
		// Gives no death flag when there is no player controller, in a state listed in
		// NO_SEND_PLAYER_POS_STATES, or when the slot holds no player.
		if (player == null) {
			return false;
		}

		for (int i = 0; i< NO_SEND_PLAYER_POS_STATES.Length; ++i)
		{
			if (_fsm.isState(NO_SEND_PLAYER_POS_STATES[i])) {
				return false;
			}
		}
		Player target = player.getPlayer(playerIndex);
		if (target == null) {
			return false;
		}
		playerIsDead = target.isDead;
		return true;
	}
	
	/// <summary>
	/// 受信データが来た時に呼ばれるコールバック.
	/// </summary>
	/// <param name="index">インデックス.</param>
	/// <param name="inputData">入力データ.</param>
	private void onRecieveInputData(int index, BattleInput.InputData inputData)
	{
		// Drops indices outside the 8 receive slots; updateBattle reads these slots every battle
		// frame.
		if (_recieveDatas == null || !_recieveDatas.isValidIndex(index)) {
			return;
		}
		_recieveDatas[index] = inputData;
	}

	private BattleInput.InputData getDropFrameInputData(int inputIndex)
	{
		// An out-of-range slot yields the invalid-input value, so the merge in onInput adds
		// nothing.
		if (!_dropFrameDatas.isValidIndex(inputIndex)) {
			return BattleInput.InputData.INVAID_DATA;
		}
		return _dropFrameDatas[inputIndex];
	}

	private void resetDropFrameData(int inputIndex)
	{
		if (!_dropFrameDatas.isValidIndex(inputIndex)) {
			return;
		}
		// Clears the slot after onInput has merged it into the send data.
		_dropFrameDatas[inputIndex] = BattleInput.InputData.INVAID_DATA;
	}

	private void resetDropFrameData()
	{
		// Clears every drop-frame slot through the single-slot overload.
		for (int i=0; i<_dropFrameDatas.Length; ++i) {
			resetDropFrameData(i);
		}
	}

	private void updateDropFrameData()
	{
		for (int i=0; i<_dropFrameDatas.Length; ++i) {
			// Runs on frames when game updates are blocked and merges each new input into what is
			// already gathered. The result is sent later by onInput.
			_dropFrameDatas[i] = BattleInput.InputData.merge(_dropFrameDatas[i], battleInput.getInputData(i));
		}
	}

	protected override void pause()
	{
		// Pauses and resumes the cart together with the base scene.
		base.pause();

		if (_revengeCart != null) {
			_revengeCart.pause();
		}
	}

	protected override void resume()
	{
		base.resume();

		if (_revengeCart != null) {
			_revengeCart.resume();
		}
	}

	protected override void onPerformanceChanged(MessageReciever.PERFORMANCE mode)
	{
		if (_ui == null) {
			return;
		}
		// BOOST mode uses the tv target and any other mode uses the mobile target. The camera and
		// the UI always get the same texture.
		if (mode == MessageReciever.PERFORMANCE.BOOST) {
			RenderTexture rt = _render3dTargets.tv;
			battleCamera.setRenderTarget(rt);
			_ui.setRender3dTexture(rt);
		} else {
			RenderTexture rt = _render3dTargets.mobile;
			battleCamera.setRenderTarget(rt);
			_ui.setRender3dTexture(rt);
		}
	}

	/// <summary>
	/// ネットワークバトルのエラー処理管理中かついつもの処理動作.
	/// </summary>
	protected virtual void onUpdateHandlingErrorNone()
	{
	}

	/// <summary>
	/// 各エラーへのチェック.
	/// </summary>
	/// <returns>トップへ戻る.</returns>
	protected virtual bool checkErrorToTopWhileWaitSync()
	{
		// Subclasses can override this to report errors while sync is being set up; by default
		// there is none.
		return false;
	}

	protected override void onInvitation()
	{
	}

	/// <summary>
	/// 死亡プレイヤーの通知.
	/// </summary>
	private void notifyDeadPlayers()
	{
	}
}
