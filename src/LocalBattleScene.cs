/*
 * Runs one local multiplayer battle session as a string-keyed state machine, which Awake builds
 * and mainUpdate steps once per frame. The flow loads the NPC AI pack, wires up the controllers,
 * builds the stage and units, plays the intro and ready countdown, then runs the battle, hurry and
 * sudden-death phases until the referee reports a result. After each result the scene either
 * reaches the set count and moves to the Result scene, or fades out, rebuilds the stage and starts
 * a rebattle. The phases share _timer for battle time and _tmpTimer for each phase's own wait, and
 * _winner is filled by the referee. Player input, UI messages and focus callbacks come in from
 * outside and are sent on to the controllers or the state machine.
 */
using UnityEngine;
using System;

/// <summary>
/// ローカルバトル用BattleScene
/// 
/// </summary>
public class LocalBattleScene : AbstractMultiBattleSceneBase
,	BattleInput.IInputListener
,	BattleCameraController.ITargets
,	LocalBattleUI.IInteractionMsgReceiver
{
	/// <summary>
	/// Seconds of battle time still left when the sudden-death pressure ratio reaches 1; execSudden
	/// also uses it to size _tmpTimer.
	/// </summary>
	private const	float		PRESSURE_END_OFFSET		= 1;
	/// <summary>
	/// Length in seconds of each fade around a reset: 0.25/2 = 0.125 for the fade-out and again for
	/// the fade-in.
	/// </summary>
	private const	float		RESET_FADE_DURATION		= 0.25f/2;
	private const	float		RESULT_JINGLE_FADE_TIME	= 0.1f;

	/// <summary>
	/// Sound-effect names passed to playSe at the start of a battle and when hurry begins.
	/// </summary>
	private struct SE {
		public const string BATTLE_START = "SE_jingle_01";
		public const string HURRY_UP = "SE_jingle_02";
		public const string SETTLEMENT = "SE_jingle_03";
		public const string DRAW = "SE_jingle_04";
		public const string TIME_UP = "SE_jingle_05";
		public const string WIN = "SE_jingle_07";
		public const string LOSE = "SE_jingle_08";
	}

	#region Definision

	/// <summary>
	/// State names used by _fsm. When a state calls fsm.next(), the next state is the one that
	/// follows it in the array given to _fsm.init in Awake, so that order matters as much as these
	/// values.
	/// </summary>
	private struct STATE
	{
		public const string		LOAD					= "load";
		public const string		INIT					= "init";
		public const string		LOAD_NPC_AI				= "loadNpcAi";
		public const string		PRE_CREATE				= "preCreate";			// 生成準備
		public const string		CREATE_BLOCK_TABLE		= "createBattleBlock";	// ブロック配置情報作成
		public const string		CREATE_STAGE			= "createBattleStage";	// ステージ作成
		public const string		CREATE_UNIT				= "createBattleUnit";	// ユニット作成
		public const string		POST_CREATE				= "postCreate";
		public const string		SETUP_INFO				= "setupInfo";
		public const string		UI_IN					= "uiIn";				// UIの登場モーション中
		public const string		PRE_START_RE_BATTLE		= "preStartReBattle";
		public const string		START					= "start";				// READYモーション中
		public const string		BATTLE					= "battle";
		public const string		HURRY					= "hurry";
		public const string		SUDDEN					= "sudden";
		public const string		RESULT					= "result";
		public const string		POST_RESULT				= "postResult";
		public const string		PRE_RESET				= "preReset";			// リセット準備
		public const string		POST_RESET				= "postReset";			// リセット終了待ち
		public const string		END						= "end";
	}

	#endregion

	[SerializeField]
	private	LocalBattleUI		_ui										= null;

	/// <summary>
	/// The scene's state machine. It is built in Awake and executed once per frame in mainUpdate,
	/// after base.mainUpdate.
	/// </summary>
	private	FsmSystem			_fsm									= new FsmSystem();

	/// <summary>
	/// Turns BattleInput data into commands for players and the revenge cart. entryInit limits it
	/// to battle-type input.
	/// </summary>
	private	CommandSetterFromBattleInput	_btlCtrlsCmdSetter			= new CommandSetterFromBattleInput();
	private	InfluenceMap		_influenceMap							= new InfluenceMap();

	private		NPCController		_npc								= new NPCController();

	/// <summary>
	/// Handle to the loaded NPC AI pack. execPostCreate reads AI assets through it, and mainDestroy
	/// unloads it.
	/// </summary>
	private		IHandle				_npcAiResHdl						= null;

	/// <summary>
	/// Exists only when the REVENGE_CART rule is on. Every use of it in this file is guarded by a
	/// null check.
	/// </summary>
	private	RevengeCartController
								_revengeCart;

	private	PlayerItemDropController
								_playerItemDrop							= new PlayerItemDropController();

	/// <summary>
	/// Main battle clock. It starts at _timeLimit and counts down; the checks against 60, 55 and 0
	/// depend on that. It is reset in entryPostReset for each new set.
	/// </summary>
	private	Timer				_timer									= new Timer();
	/// <summary>
	/// Reused wait timer for the intro, rebattle intro and ready phases. In sudden death it holds a
	/// fixed reference length instead.
	/// </summary>
	private	Timer				_tmpTimer								= new Timer();
	/// <summary>
	/// Placeholder value. entryInit replaces it with the rule's limit converted to seconds, and a
	/// result of 0 or less turns off the time limit.
	/// </summary>
	private	float				_timeLimit								= 3;
	private	bool				_isTimeLimited							= true;

	private AbstractBattleSceneBase.RenderTextures
								_render3dTargets						= new AbstractBattleSceneBase.RenderTextures();

	private	RuntimeMapData.PlayerStartPointData[]
								_startPoints							= null;

	/// <summary>
	/// Number of wins a unit needs to end the match. execPostResult and onStartResult compare
	/// winCount against it.
	/// </summary>
	private	int					_setCount								= 3;

	private	AbstractMultiBattleSceneBase.IBattleReferee
								_referee								= null;

	private	AbstractMultiBattleSceneBase.IBattleUnit[]
								_battleUnits							= null;

	/// <summary>
	/// Set by the referee in updateBattle. It stays null for a draw, and the result camera then has
	/// no targets.
	/// </summary>
	private	AbstractMultiBattleSceneBase.IBattleUnit
								_winner									= null;

	private	AbstractBattleSceneBase.CameraParams
								_normalCameraParams						= new AbstractBattleSceneBase.CameraParams();
	/// <summary>
	/// Camera settings used during results. They look at this scene, so getCameraTargets supplies
	/// the winner's positions.
	/// </summary>
	private	AbstractBattleSceneBase.CameraParams
								_resultCameraParams						= new AbstractBattleSceneBase.CameraParams();

	/// <summary>
	/// Set true only just before hurry moves to sudden. exitHurry then keeps the pinch BGM, which
	/// exitSudden later pops.
	/// </summary>
	private	bool				_isNextSudden							= false;

	/// <summary>
	/// Time the GO animation began. It is DateTime.MaxValue until the ready countdown ends, and
	/// entryPreReset sets it back to that value.
	/// </summary>
	protected DateTime			_goAnimationStart						= DateTime.MaxValue;

	/// <summary>
	/// Converts the local rule's npcType integer into an AI type by index. For example, 2 gives
	/// NORMAL, and an out-of-range index leaves INVALID in execPostCreate.
	/// </summary>
	private static readonly CharacterDataManager.NPC_AI_TYPE[]
								CHARACTER_NPC_AI_TYPES					= new CharacterDataManager.NPC_AI_TYPE[] {
																				CharacterDataManager.NPC_AI_TYPE.INVALID,
																				CharacterDataManager.NPC_AI_TYPE.WEAK,
																				CharacterDataManager.NPC_AI_TYPE.NORMAL,
																				CharacterDataManager.NPC_AI_TYPE.STRONG,
																			};

	/*
	 * IInputListener
	 */
	public void onInput(int inputIndex, BattleInput.InputData inData)
	{
		// Slots driven by the NPC controller ignore device input, so a human pad cannot steer a
		// COM player.
		if (_npc.isNpc(inputIndex)) return;

		// The same input goes to both the player and the revenge cart command setters.
		_btlCtrlsCmdSetter.setPlayerCmd(player, inputIndex, inData);
		_btlCtrlsCmdSetter.setRevengeCartCmd(_revengeCart, inputIndex, inData);
	}

	public override void onStartPlayer(int playerIndex)
	{
		base.onStartPlayer(playerIndex);

		if (_ui != null) _ui.resetDeathUI(playerIndex);
	}

	public override void onPreDyingPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
		base.onPreDyingPlayer(playerIndex, cause, killerIndex, deadPointIndex);

		// The death UI is shown for every player, but vibration is skipped for NPC slots.
		if (_ui != null) _ui.dispDeathUI(playerIndex);
		if (_npc.isNpc(playerIndex)) return;

		Player.vibrationOnDead(playerIndex, cause);
	}

	public int getCameraTargets(ref Vector3[] targets, int startIndex)
	{
		// Returns 0 when there is no winner, as in a draw, so the result camera then has nothing
		// to frame.
		if (_winner == null) return 0;

		return _winner.getCameraTargets(ref targets, startIndex);
	}

	public void onInteractionMsg(LocalBattleUI.INTERACTION_MSG msg, LocalBattleUI.IInteractionMsgParam param = null)
	{
		switch (msg) {
		case LocalBattleUI.INTERACTION_MSG.ON_PAUSE:
			onPause();
			break;
		case LocalBattleUI.INTERACTION_MSG.ON_RESUME:
			onResume();
			break;
		case LocalBattleUI.INTERACTION_MSG.MOVE_SCENE:
			moveSceneFromUI(param);
			break;
		case LocalBattleUI.INTERACTION_MSG.FORCIBLY_AS_SET_SIDEWAYS:
			// Puts every input assignment into single mode on the UI's request.
			SingletonBaseWithGameObject<InputAdapter>.getInstance().setAllAssignmentModeSingle();
			break;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		// Each creation state gets its own name and the state to go to after it, forming the chain
		// block table, stage, unit, post create. execPreReset later points the stage state
		// somewhere else.
		createBlockTableState	.init(STATE.CREATE_BLOCK_TABLE	, STATE.CREATE_STAGE);
		createStageState		.init(STATE.CREATE_STAGE		, STATE.CREATE_UNIT);
		createUnitState			.init(STATE.CREATE_UNIT			, STATE.POST_CREATE);
		// The result state is given this scene, which receives onStartResult, updateResult and
		// onEndResult.
		resultState				.init(STATE.RESULT				, this);

		_fsm.init(new IFsmState[] {
			new FsmState(STATE.LOAD,					entryLoad,			execLoad),
			new FsmState(STATE.INIT,					entryInit),
			new FsmState(STATE.LOAD_NPC_AI,				entryLoadNpcAi,		execLoadNpcAi),
			new FsmState(STATE.PRE_CREATE,				null,				execPreCreate),
			createBlockTableState,
			createStageState,
			createUnitState,
			new FsmState(STATE.POST_CREATE,				null,				execPostCreate),
			new FsmState(STATE.SETUP_INFO,				entrySetupInfo),
			new FsmState(STATE.UI_IN,					entryUiIn,			execUiIn),
			new FsmState(STATE.PRE_START_RE_BATTLE,		entryPreStartReBattle,execPreStartReBattle),
			new FsmState(STATE.START,					entryStart,			execStart),
			new FsmState(STATE.BATTLE,					entryBattle,		execBattle),
			new FsmState(STATE.HURRY,					entryHurry,			execHurry,			exitHurry),
			new FsmState(STATE.SUDDEN,					entrySudden,		execSudden,			exitSudden),
			resultState,
			new FsmState(STATE.POST_RESULT,				null,				execPostResult),
			new FsmState(STATE.PRE_RESET,				entryPreReset,		execPreReset),
			new FsmState(STATE.POST_RESET,				entryPostReset,		execPostReset),
			new FsmState(STATE.END),
		});
	}

	protected override void mainStart()
	{
		base.mainStart();

		// The fixed 60 mode and the background message mode last for the life of the scene.
		// mainDestroy restores the message mode and removes the callbacks.
		TimeAdapter.getInstance().setMode(TimeAdapter.MODE.FIX_60);
		MessageReciever.setMode(MessageReciever.MODE.BACK_GROUND);
		// Going to the background and losing focus both call onForcusOut, so either one pauses the
		// battle.
		MessageReciever.setOnFocusBGCB(onForcusOut);
		MessageReciever.setOnFocusOutCB(onForcusOut);
		MessageReciever.setOnFocusInCB(onForcusIn);
	}

	protected override void mainDestroy()
	{
		TimeAdapter.getInstance().setMode(TimeAdapter.MODE.FIX_60);
		MessageReciever.setMode(MessageReciever.MODE.NOMAL);
		MessageReciever.setOnFocusBGCB(null);
		MessageReciever.setOnFocusOutCB(null);
		MessageReciever.setOnFocusInCB(null);

		_render3dTargets.clear();

		ResourceManager rsm = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if (rsm != null) {
			// The NPC AI pack is unloaded only when the ResourceManager instance still exists
			// during teardown.
			unloadRes(rsm, ref _npcAiResHdl);
		}

		_influenceMap.destory();
		_npc.destroy();

		if (_revengeCart != null) {
			_revengeCart.destroy();
			_revengeCart = null;
		}

		SoundManager sdm = SingletonBaseWithGameObject<SoundManager>.getInstance();
		if (sdm != null) {
			sdm.unregisterQuasi3DSoundListner();
		}

		if (_ui != null) {
			_ui.unregisterInteractionReceiver();
		}

		// Scene-specific teardown runs first, and the base teardown runs last.
		base.mainDestroy();
	}

	protected override void mainUpdate()
	{
		// While isInvited is set, the scene leaves for a menu before the state machine runs this
		// frame.
		if (isInvited) {
			toMainMenu();
		}

		base.mainUpdate();
		_fsm.execute();
	}

	/// <summary>
	/// Reads the scene parameters, creates and initializes every controller in dependency order,
	/// builds the referee and UI, then moves on at once, since INIT has no exec step.
	/// </summary>
	private void entryInit(FsmSystem fsm)
	{
		GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();


		MoveSceneParam.MultiplayParam.PlayerParam[]		playerParams			= gsm.param.multiplayParam.playerParams;
		for (int i = 0; i < playerParams.Length; i++) {
			MoveSceneParam.MultiplayParam.PlayerParam	playerParam				= playerParams[i]; 
			if (_ui != null) {
				_ui.setPlayerName(i, playerParam.playerName);
			}
		}

		MoveSceneParam.CharacterParam[]	cParams	= gsm.param.characterParams;
		int[]							npcIdxs	= new int[gsm.param.npcCount];
		var								playerBits = new Bit8();
		int	npcIdx	= 0;
		initPlayerIndices();

		// Scans all 8 character slots. COM slots are packed, in slot order, into npcIdxs and
		// marked in playerBits, which later feeds the gem acquisition condition.
		for (int i = 0; i < 8; i++) {
			BattleDef.CONTROL_TYPE	controlType	= cParams[i].controlType;

			switch (controlType) {
			case BattleDef.CONTROL_TYPE.COM:	npcIdxs[npcIdx] = i;		npcIdx++;	playerBits.up(i);	break;
			default:							continue;
			}
		}

		// The rule's time limit is converted with MathUtility.minToSec. A limit of 0 turns off the
		// hurry and sudden phases, because execBattle checks _isTimeLimited.
		_timeLimit			= MathUtility.minToSec(gsm.param.ruleParam.getTimeLimit());
		_isTimeLimited		= _timeLimit > 0;
		_setCount			= gsm.param.ruleParam.getSetCount();
		_timer.init(_timeLimit);

		if (gsm.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_PRESSURE_BLOCK))	{
			setPressureDrop(new PressureDrops.Vortex());
		}

		BattleCameraController.ITargets[]	battleCameraTargets = null;
		BattleCameraController.ITargets[]	inViewTargets	= null;
		Player.IActionListener[]			actionListeners	= null;
		// With the revenge-cart rule, the cart also becomes a camera in-view target and a player
		// action listener.
		if (gsm.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.REVENGE_CART))	{
			_revengeCart			= new RevengeCartController();
			inViewTargets			= new BattleCameraController.ITargets[] { player, bomb, _revengeCart };
			actionListeners	= new Player.IActionListener[] { this, _npc, _revengeCart };
		} else {
			inViewTargets			= new BattleCameraController.ITargets[] { player, bomb };
			actionListeners	= new Player.IActionListener[] { this, _npc };
		}

		// The fixed multi-battle camera setting replaces both look-at and in-view targets with the
		// map outline, overriding the revenge-cart choice above.
		if (SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.FIX_MULTI_BATTLE_CAMERA)) {
			battleCameraTargets = new BattleCameraController.ITargets[] { new GetCameraTargetMapOutline(mapData) };
			inViewTargets = new BattleCameraController.ITargets[] { new GetCameraTargetMapOutline(mapData) };
		} else {
			battleCameraTargets	= new BattleCameraController.ITargets[] { player, pressure };
		}

		_normalCameraParams = new AbstractBattleSceneBase.CameraParams() {
			lookAtTargets	= battleCameraTargets,
			inViewTargets	= inViewTargets,
		};
		_resultCameraParams = new AbstractBattleSceneBase.CameraParams() {
			lookAtTargets	= new BattleCameraController.ITargets[] { this },
			inViewTargets	= new BattleCameraController.ITargets[] { this },
		};

		// クラシックブロックの有無
		// マップが強制的にクラシックブロックにさせるか
		bool							isClassic			= mapData.isClassic;
		var								multiMapId			= gsm.param.mapParam.multiMapId;
		var								multiMapInfo		= SingletonBase<MapDataManager>.getInstance().getMultiMapInfo(multiMapId);
		bool							isForceClassicBlock	= MapUtility.isForceBombClassicMap(multiMapInfo);

		PlayerController.Controllers	ctrls = new PlayerController.Controllers() {
			instantCtrl 				= instant,
			bombCtrl 					= bomb,
			enemyCtrl 					= null,
			playerItemDropCtrl			= _playerItemDrop,
			itemCtrl 					= item,
			fireCtrl 					= fire,
		};

		battleInput		.init(this, playerIndices);
		block			.init(map, null, player, null, null);
		instant			.init(map);
		// Classic bombs are used if either the map data is classic or the multi-map info forces
		// classic bombs.
		bomb			.init(isClassic || isForceClassicBlock, map, player, null, fire, instant, battleCamera);
		fire			.init(map, player, instant);
		item			.init(itemInfos, isClassic, map, player);
		// The player controller is initialized before the revenge cart, the NPC controller and the
		// influence map, each of which receives it.
		player			.init(map, ctrls, playerIndices, new Player.IChangeParamsListener[] { _npc }, actionListeners, PlayerController.SCENE_TYPE.BATTLE);

		if (_revengeCart != null)
		{
			_revengeCart.init(map, player, bomb, _npc);
		}

		// The NPC controller receives the COM slot list collected above and the cart, which may be
		// null.
		_npc			.init(map, _influenceMap, player, _revengeCart, null, npcIdxs);
		_influenceMap	.init(map, block, bomb);

		_playerItemDrop	.init(map, block, item, playerIndices, PlayerItemDropController.SCENE_TYPE.BATTLE);

		_btlCtrlsCmdSetter.setInputAllowType(CommandSetterFromBattleInput.INPUT_ALLOW_TYPE.BATTLE);

		// Battle units must exist before the referee is created from them. execPostCreate also
		// reads them to find NPC team members.
		_battleUnits	= createBattleUnits();
		_referee		= createReferee(_battleUnits);

		createGemsAcquisitionCondition(multiMapInfo, playerBits);

		if (_ui != null) {
			_ui.init(playerIndices, enablePausePlayers,
					 player, _revengeCart, _setCount, _timer, _isTimeLimited, battleCamera, comResHdl, comUIResHdl);
			_ui.registerInteractionMsgReceiver(this);
		}

		_goAnimationStart = DateTime.MaxValue;
		// INIT has no exec step, so its entry moves straight on to LOAD_NPC_AI.
		fsm.next();
	}

	private void entryLoadNpcAi(FsmSystem fsm)
	{
		ResourceManager	rsm = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		_npcAiResHdl		= rsm.load("npc_ai_pack");
	}

	private FsmSystem.ACTION execLoadNpcAi(FsmSystem fsm)
	{
		ResourceManager rsm = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		// Waits, returning END each frame, until the AI pack is loaded. Only after advancing does
		// it return CONTINUE.
		if (rsm.isLoaded(_npcAiResHdl) == false) return FsmSystem.ACTION.END;

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	protected override FsmSystem.ACTION execPreCreate(FsmSystem fsm)
	{
		ResourceManager	rsm = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		_render3dTargets.mobile	= null;
		_render3dTargets.tv		= null;

		// Camera following is on unless the fixed multi-battle camera setting is on.
		battleCamera.init(cameras, _normalCameraParams.lookAtTargets, _normalCameraParams.inViewTargets,
						  !SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData.getVariousSetting(
							  SaveDataManager.SystemData.VARIOUS_SETTING.FIX_MULTI_BATTLE_CAMERA), false);

		SingletonBaseWithGameObject<SoundManager>.getInstance().registerQuasi3DSoundListner(battleCamera);

		base.execPreCreate(fsm);

		AbstractCreateBattleState.Controllers	ctrls = new AbstractCreateBattleState.Controllers() {
			map 					= map,
			player 					= player,
			block 					= block,
			bomb 					= bomb,
			fire 					= fire,
			item 					= item,
			revengeCart 			= _revengeCart,
		};

		// The unit-creation state needs these controllers and infos before the state machine
		// reaches it, two states after this one.
		createUnitState.setControllers(ctrls);

		AbstractCreateBattleState.Infos			infos;
		AbstractBattleSceneBase.UIResource[]	uiResources;
		createInfos(out infos, out uiResources);
		createUnitState.setInfos(infos);

		setupUI(uiResources);

		// Moves to the block-table creation state, which starts the creation chain set up in
		// Awake.
		fsm.next();

		return FsmSystem.ACTION.END;
	}

	private FsmSystem.ACTION execPostCreate(FsmSystem fsm)
	{
		ResourceManager		rsm = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		GameSceneManager	gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		CharacterDataManager cdm = SingletonBase<CharacterDataManager>.getInstance();

		cameraMoveToStartPos();

		bool								isTeamBattle	= gsm.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);
		// npcInfos is indexed by NPC order (cIdx), not by player slot i. For example, COM players
		// in slots 1 and 5 fill entries 0 and 1. Skipped slots leave their entry at its default
		// value.
		NPC.Info[] npcInfos = new NPC.Info[8];
		MoveSceneParam.CharacterParam[]     paramArray = gsm.param.characterParams;
		CharacterDataManager.NPC_AI_TYPE	battleNpcType	= CharacterDataManager.NPC_AI_TYPE.INVALID;
		int									npcTypeIndex	= (int)gsm.param.localBattleRuleParam.npcType;
		if (CHARACTER_NPC_AI_TYPES.isValidIndex(npcTypeIndex))	{
			battleNpcType	= CHARACTER_NPC_AI_TYPES[npcTypeIndex];
		}
		for (int i = 0, npcCount = 0; (i < paramArray.Length) && (npcCount < paramArray.Length); i++)
		{
			MoveSceneParam.CharacterParam param = paramArray[i];

			if (param.controlType != BattleDef.CONTROL_TYPE.COM) {
				continue;
			}

			// The NPC counter advances before the lookups that may skip this slot, so a missing
			// character or AI entry leaves a gap rather than shifting later NPCs down.
			var											cIdx	= npcCount; npcCount++;
			CharacterInfoDataTable.CharacterInfoData	cInfo	= cdm.getCharacterInfo(param.characterId);

			if (cInfo == null) continue;

			CharacterNpcAiInfoDataTable.CharacterNpcAiInfoData	naInfo	= cdm.getCharacterNpcAiInfo(cInfo.charKey, battleNpcType);
			if (naInfo == null) continue;

			// Team battles and individual battles use separate AI assets for the player and for
			// the revenge cart.
			string			playerAiPath		= isTeamBattle ? naInfo.teamPlayerAiPath : naInfo.individualPlayerAiPath;
			string			revengeCartAiPath	= isTeamBattle ? naInfo.teamRevengeCartAiPath : naInfo.individualRevengeCartAiPath;

			npcInfos[cIdx].playerAiData			= rsm.getAsset<NPCAIData>(_npcAiResHdl, playerAiPath);
			npcInfos[cIdx].revengeCartAiData	= rsm.getAsset<NPCAIData>(_npcAiResHdl, revengeCartAiPath);

			if (isTeamBattle && (_battleUnits != null)) {
				// The team lookup uses the player slot i, while the data is written to the packed
				// entry cIdx.
				var					playerNpc				= _npc.getNpcByPlayerIndex(i);
				if ((playerNpc == null) || (playerNpc.player == null)) continue;

				AbstractMultiBattleSceneBase.IBattleUnit
									teamBattleInfo			= findBattleUnitByPlayerIndex(_battleUnits, playerNpc.player.playerIndex);
				if (teamBattleInfo == null) continue;

				Bit8				teamMemberPlayerBits8	= teamBattleInfo.getPlayerIds();
				// Team member bits are widened from Bit8 to Bit32 for the NPC info.
				npcInfos[cIdx].teamMemberPlayerBits			= new Bit32((uint)teamMemberPlayerBits8.bits);
				npcInfos[cIdx].calcEmptyCountAvg			= false;
			}
		}
		_npc			.create(npcInfos);
		_influenceMap	.create();

		// Start points are cloned, so initStartPoints can change this copy without touching
		// mapData.
		_startPoints	= mapData.playerStartPointDatas.Clone() as RuntimeMapData.PlayerStartPointData[];

		BattleCameraDataTable	cdt	= rsm.getAsset<BattleCameraDataTable>(comBattleResHdl,
																		  "BattleCameraDataTable");
		// Camera data is looked up only when the table loads and initializes. The table is
		// destroyed afterwards whether or not map info was found.
		if (cdt != null && cdt.initTable()) {
			var								multiMapInfo	= SingletonBase<MapDataManager>.getInstance().getMultiMapInfo(gsm.param.mapParam.multiMapId);
			if (multiMapInfo != null) {
				_normalCameraParams.cameraParamData				= cdt.findByName(multiMapInfo.normalCameraParamName);
				_resultCameraParams.cameraParamData				= cdt.findByName(multiMapInfo.resultCameraParamName);
			}

			cdt.destroyTable();
		}

		SingletonBaseWithGameObject<SoundManager>.getInstance().stopBGM(0.5f);
		// Jumps to SETUP_INFO by name instead of calling next().
		fsm.setState(STATE.SETUP_INFO);

		return FsmSystem.ACTION.END;
	}

	private void entrySetupInfo(FsmSystem fsm)
	{
		setupStatusParamByCharacterStatus();
		setupEquipmentItem();

		MessageReciever.PERFORMANCE		mode	= MessageReciever.getPerformance();
		onPerformanceChanged(mode);

		// The collect, wait for finalizers, collect sequence also frees objects that only became
		// unreachable once their finalizers ran, before the scene opens.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();

		SceneTransition.TransitionType		st	= SceneTransition.TransitionType.SAME_CLOSE;

		SingletonBaseWithGameObject<GameSceneManager>.getInstance().open(st, 0.5f);
		fd	= false;
		// Moves on to UI_IN.
		fsm.next();
	}

	private void entryUiIn(FsmSystem fsm)
	{
		if (_ui != null) {
			_ui.startCockpitAnimation();
			_ui.resetNamePlates();
		}

		_tmpTimer.init(SingletonBase<DefineManager>.getInstance().battleDef.uiReadyStartSec);
		playSe(LocalBattleScene.SE.BATTLE_START);
		// Places every player at the adjusted start points while the intro UI plays.
		initStartPoints(ref _startPoints);
		player.startAll(_startPoints);
	}

	private FsmSystem.ACTION execUiIn(FsmSystem fsm)
	{
		battleCamera.update();

		if (_ui != null) {
			_ui.setNamePlate();
		}

		_tmpTimer.update();

		// Each frame returns early until uiReadyStartSec has run down, then moves to the ready
		// state.
		if (_tmpTimer.timer > 0 ) return FsmSystem.ACTION.END;

		fsm.setState(STATE.START);

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Rebattle version of the UI intro: it plays the start jingle and waits the same time. Players
	/// were already placed in entryPostReset.
	/// </summary>
	private void entryPreStartReBattle(FsmSystem fsm)
	{
		_tmpTimer.init(SingletonBase<DefineManager>.getInstance().battleDef.uiReadyStartSec);

		playSe(LocalBattleScene.SE.BATTLE_START);
	}

	private FsmSystem.ACTION execPreStartReBattle(FsmSystem fsm)
	{
		battleCamera.update();

		if (_ui != null) {
			_ui.setNamePlate();
		}

		_tmpTimer.update();

		if (_tmpTimer.timer > 0 ) return FsmSystem.ACTION.END;

		fsm.setState(STATE.START);

		return FsmSystem.ACTION.END;
	}

	private void entryStart(FsmSystem fsm)
	{
		if (_ui != null) {
			_ui.startBattleRuleTextAnimation();
			_ui.startReadyTextAnimation();
		}

		_tmpTimer.init(SingletonBase<DefineManager>.getInstance().battleDef.uiReadyWaitSec);

		// Battle setup runs as the ready animation starts, while _tmpTimer counts uiReadyWaitSec.
		setupBattle();

		playPlayerVoiceRandom(Player.VOICE_TYPE.BATTLE_START, BattleDef.ALL_PLAYER_BITS8);
	}

	private FsmSystem.ACTION execStart(FsmSystem fsm)
	{
		battleCamera.update();

		if (_ui != null) {
			_ui.setNamePlate();
		}

		_tmpTimer.update();

		if (_tmpTimer.timer > 0 ) return FsmSystem.ACTION.END;

		// The GO animation start time is recorded as the ready countdown ends and BATTLE begins.
		_goAnimationStart = DateTime.Now;

		fsm.setState(STATE.BATTLE);

		return FsmSystem.ACTION.END;
	}

	private void entryBattle(FsmSystem fsm)
	{
		SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM(normalBgmName, 0.5f);

		// Controllers are told the battle started only when BATTLE is entered. entryBattle runs
		// again after each rebattle's ready phase.
		notifyStartBattleToControllers();

		if (_ui != null) {
			_ui.endBattleRuleTextAnimation();
			_ui.startGoTextAnimation();
			_ui.changeMainState();
		}
	}

	private FsmSystem.ACTION execBattle(FsmSystem fsm)
	{
		// While the UI is paused, nothing updates, including _timer, so the remaining time is
		// frozen.
		if ((_ui != null) && _ui.isPause) return FsmSystem.ACTION.END;

		// A decided result takes priority, and _timer is not advanced on the frame the result
		// starts.
		if (updateBattle()) {
			startResult(fsm);
			return FsmSystem.ACTION.END;
		}

		_timer.update();

		// With a time limit, hurry begins once 60 seconds or less remain. A limit of 60 seconds or
		// shorter enters hurry on the first battle frame.
		if (_isTimeLimited && (_timer.timer <= 60)) {
			fsm.setState(STATE.HURRY);
		}

		return FsmSystem.ACTION.END;
	}

	private void entryHurry(FsmSystem fsm)
	{
		if (_ui != null) {
			_ui.startHurryTextAnimation();
		}

		if (_revengeCart != null)
		{
			// The revenge cart is sent out when hurry begins.
			_revengeCart.goOutAll();
		}

		{
			float		crossFadeSec	= DefineManager.getInstance().battleDef.bgmCrossFadeSec;

			SoundManager	sdm = SingletonBaseWithGameObject<SoundManager>.getInstance();
			// Switches to the pinch BGM with the crossfade time from the battle definitions.
			// Either exitHurry or exitSudden pops it.
			sdm.playAsBGM(pinchBgmName, crossFadeSec);
		}

		playSe(LocalBattleScene.SE.HURRY_UP);
		playPlayerVoiceRandom(Player.VOICE_TYPE.SUDDEN_DEATH, BattleDef.ALL_PLAYER_BITS8);
		_isNextSudden = false;
	}

	private FsmSystem.ACTION execHurry(FsmSystem fsm)
	{
		if ((_ui != null) && _ui.isPause) return FsmSystem.ACTION.END;

		if (updateBattle()) {
			startResult(fsm);
			return FsmSystem.ACTION.END;
		}

		_timer.update();

		// Sudden death begins at 55 seconds remaining, five seconds after hurry started.
		if (_timer.timer <= 55) {
			_isNextSudden = true;
			fsm.setState(STATE.SUDDEN);
		}

		return FsmSystem.ACTION.END;
	}

	private void exitHurry(FsmSystem fsm)
	{
		// When moving to sudden death, the pinch BGM is kept playing. It is popped only when hurry
		// ends some other way, such as a result.
		if (_isNextSudden) return;

		SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(playPrev: false, fadeTime: 0.5f); 
	}

	private void entrySudden(FsmSystem fsm)
	{
		// _tmpTimer is set to the remaining time minus the end offset. For example, entering at 55
		// seconds gives 54. Nothing in this state updates it, so it keeps that value as the
		// pressure scale.
		_tmpTimer.init(_timer.timer - PRESSURE_END_OFFSET);
	}

	private FsmSystem.ACTION execSudden(FsmSystem fsm)
	{
		if ((_ui != null) && _ui.isPause) return FsmSystem.ACTION.END;

		// If the time left on entry was already at or below the offset, the result starts at once.
		if (_tmpTimer.timer <= 0) {
			startResult(fsm);
			return FsmSystem.ACTION.END;
		}

		if (pressure != null) {
			// Ratio of elapsed sudden-death time to its length. With a value of 54: at 55 seconds
			// left it is (54-55+1)/54 = 0, at 28 it is 0.5, and at 1 it is 1.
			float calcValue	= ((_tmpTimer.timer - _timer.timer + PRESSURE_END_OFFSET) / _tmpTimer.timer);
			pressure.calc(calcValue);
		}

		if (updateBattle()) {
			startResult(fsm);
			return FsmSystem.ACTION.END;
		}

		_timer.update();

		// When time runs out in sudden death, the result starts without a winner check beyond what
		// updateBattle already did this frame.
		if (_timer.timer <= 0) startResult(fsm);

		return FsmSystem.ACTION.END;
	}

	private void exitSudden(FsmSystem fsm)
	{
		SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(playPrev: false, fadeTime: 0.5f); 
	}

	private FsmSystem.ACTION execPostResult(FsmSystem fsm)
	{
		// Pops one BGM level after every result. When the match ends, a second pop follows.
		SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(playPrev: false, fadeTime: 0.5f); 

		// The match ends only when a winner has at least _setCount wins; draws and earlier sets go
		// to the reset path.
		if ((_winner != null) && (_winner.winCount >= _setCount)) {
			SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(playPrev: false, fadeTime: 0.5f); 

			GameSceneManager	gsm				= SingletonBaseWithGameObject<GameSceneManager>.getInstance();

			gsm.param.winnerNumber										= _winner.unitIndex;

			if (gsm.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE))	{
				int							teamParamsLength			= gsm.param.teamBattleParam.teamParams.Length;
				int							i							= 0;
				if (_battleUnits != null) {
					// Copies each unit's win count into the team params by index. A null unit
					// counts as 0, and the next loop zeroes any params beyond the unit array.
					for (; (i < _battleUnits.Length) && (i < teamParamsLength); i++) {
						AbstractMultiBattleSceneBase.IBattleUnit	battleUnit	= _battleUnits[i];
						int							winCount	= (battleUnit == null) ? 0 : battleUnit.winCount;
						gsm.param.teamBattleParam.teamParams[i].winCount = winCount;
					}
				}
				for (; i < teamParamsLength; i++) {
					gsm.param.teamBattleParam.teamParams[i].winCount = 0;
				}
			} else {
				int			multiplayParamsLength	= gsm.param.multiplayParam.playerParams.Length;
				int			i						= 0;
				if (_battleUnits != null) {
					// Same copy for individual play, writing into the per-player params.
					for (; (i < _battleUnits.Length) && (i < multiplayParamsLength); i++) {
						AbstractMultiBattleSceneBase.IBattleUnit	battleUnit	= _battleUnits[i];
						int							winCount	= (battleUnit == null) ? 0 : battleUnit.winCount;
						gsm.param.multiplayParam.playerParams[i].winCount = winCount;
					}
				}

				for (; i < multiplayParamsLength; i++) {
					gsm.param.multiplayParam.playerParams[i].winCount = 0;
				}
			}

			// Leaves for the Result scene and parks the machine in END, which has no handlers.
			moveScene("Result", fadeFromCurrent: false);
			fsm.setState(STATE.END);

			return FsmSystem.ACTION.END;
		}

		fsm.setState(STATE.PRE_RESET);

		return FsmSystem.ACTION.END;
	}

	private void entryPreReset(FsmSystem fsm)
	{
		{
			SceneTransition.TransitionType		st		= SceneTransition.TransitionType.FADE;
			// Fades the screen out for 0.125 seconds. execPreReset waits for the fade to finish.
			SingletonBaseWithGameObject<GameSceneManager>.getInstance().close(st, RESET_FADE_DURATION, true);
		}

		_goAnimationStart = DateTime.MaxValue;
	}

	private FsmSystem.ACTION execPreReset(FsmSystem fsm)
	{
		// All teardown waits until the fade-out finishes, so the rebuild is never seen on screen.
		if (SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade) return FsmSystem.ACTION.END;

		Resources.UnloadUnusedAssets();

		item.removeAll();
		item.resetAll();

		// The block result state is ended before the blocks are removed.
		block.endResult();
		block.removeAll();

		bomb.resetAll();
		fire.resetAll();
		player.resetAll(true, true, false, false);
		if (_revengeCart != null) {
			_revengeCart.resetAll();
		}
		_npc.resetAll();
		_playerItemDrop.resetAll();

		map.clear();

		if (pressure != null) {
			pressure.reset();
		}

		// The influence map is destroyed here and created again in entryPostReset, after the stage
		// has been rebuilt.
		_influenceMap.destory();

		// The stage state now goes to POST_RESET instead of CREATE_UNIT, so a rebattle rebuilds
		// only the stage and keeps the units. Later resets keep this setting.
		createStageState.setNextStateName(STATE.POST_RESET);

		fsm.setState(STATE.CREATE_STAGE);

		return FsmSystem.ACTION.END;
	}

	private void entryPostReset(FsmSystem fsm)
	{
		_influenceMap.create();

		if (_ui != null) {
			_ui.resetReadyAnimation();
			_ui.resetBattleRuleTextAnimation();
			_ui.resetGoTextAnimation();
			_ui.resetHurryTextAnimation();
			_ui.resetWinTextAnimation();
			_ui.resetDrawTextAnimation();
			_ui.resetAllDeathUIs();
		}

		// A new set starts with the full time limit.
		_timer.init(_timeLimit);

		SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(playPrev: false, fadeTime: 0.5f); 

		// Start points are cloned again from map data for the new set and then adjusted, as on
		// first entry.
		_startPoints	= mapData.playerStartPointDatas.Clone() as RuntimeMapData.PlayerStartPointData[];
		initStartPoints(ref _startPoints);
		player.startAll(_startPoints);

		setCameraSettings(_normalCameraParams);
		cameraMoveToStartPos();

		{
			SceneTransition.TransitionType		st		= SceneTransition.TransitionType.FADE;
			// Fades back in. execPostReset keeps the camera and name plates updating while it
			// waits for the fade to end.
			SingletonBaseWithGameObject<GameSceneManager>.getInstance().open(st, RESET_FADE_DURATION, true);
		}
	}

	private FsmSystem.ACTION execPostReset(FsmSystem fsm)
	{
		battleCamera.update();

		if (_ui != null) {
			_ui.setNamePlate();
		}

		if (SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade) return FsmSystem.ACTION.END;

		// After a reset, the rebattle intro runs, then START.
		fsm.setState(STATE.PRE_START_RE_BATTLE);

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Advances one battle frame. Input comes first so this frame's commands apply, and the
	/// influence map updates before the NPC controller it was given. The return value is the
	/// referee's verdict, which also sets _winner.
	/// </summary>
	private bool updateBattle()
	{
		battleInput		.update();
		_influenceMap	.update();
		_npc			.update();
		block			.update();
		instant			.update();
		item			.update();
		bomb			.update();
		fire			.update();
		player			.update();

		if (_revengeCart != null)
		{
			_revengeCart.update();
		}

		_playerItemDrop	.update();
		battleCamera	.update();

		if (_ui != null) {
			_ui.setNamePlate();
		}

		return _referee.judge(out _winner);
	}

	protected override void startDrop(IntVector3 idx)
	{
		base.startDrop(idx);

		// Drop events also go to the influence map.
		if (_influenceMap != null) {
			_influenceMap.startDrop(idx);
		}
	}

	protected override void setupUI(AbstractBattleSceneBase.UIResource[] uiResources)
	{
		if ((_ui == null) || (uiResources == null)) return;

		// Icons are assigned by the resource's position in the array, which is used as the player
		// index.
		for (int i = 0; i < uiResources.Length; i++) {
			AbstractBattleSceneBase.UIResource	uiResource = uiResources[i];
			_ui.setCharacterIcon(i, uiResource.mainIcon, uiResource.deadIcon);
		}
	}

	protected override void onStartResult(AbstractMultiBattleSceneBase.ResultState.ResultParam resultParam)
	{
		block.startResult();

		// A null winner means a draw, which shows the draw text.
		AbstractMultiBattleSceneBase.IBattleUnit	winner	= resultParam.winner;
		if (_ui != null) {
			_ui.changeWaitState();

			if (winner != null) {
				_ui.startWinTextAnimation(winner.unitIndex);
				// Inside the UI branch, the winner's count goes up by one before the win UI shows
				// the new total.
				winner.addWinCount(1);
				_ui.setWinUI(winner.unitIndex, winner.winCount);
			} else {
				_ui.startDrawTextAnimation();
			}
		}

		// Adds the elapsed time. For example, a limit of 180 with 42.5 seconds remaining adds
		// 137.5.
		addBattleTime(_timeLimit - resultParam.remainingTime);

		setCameraSettings(_resultCameraParams);

		// Scores and gems are handled only when this win ends the match.
		if ((winner == null) || (winner.winCount < _setCount)) return;

		GameSceneManager											gsm	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		gsm.param.multiBattleScoreParam.reset();

		SaveDataManager												sdm	= SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.SystemData									systemData = sdm.systemData;
		if (systemData == null) return;

		DefineManager												dfm	= SingletonBase<DefineManager>.getInstance();
		MultiBattleDefData											mbd	= dfm.multiBattleDef;
		if (mbd == null) return;

		gsm.param.multiBattleScoreParam.beforeLeagueScore			= systemData.leagueScore;
		gsm.param.multiBattleScoreParam.beforeGems					= systemData.getGems();

		MoveSceneParam.MultiBattleScoreParam.GemsBonus				gemsBonus = MoveSceneParam.MultiBattleScoreParam.GemsBonus.create();
		// The participation bonus is added only when the gem acquisition condition set up in
		// entryInit is met. Otherwise the freshly created bonus is added unchanged.
		if (isMeetGemsAcquisition()) {
			gemsBonus.participateInMultiBattleBonus					= mbd.battleParticipationGemsBonus;	
		}

		systemData.addGems(gemsBonus.getSum());
		// The gems are added to system data and a save starts before the bonus is recorded for the
		// Result scene.
		sdm.startSystemSave();

		gsm.param.multiBattleScoreParam.gemsBonus					= gemsBonus;	
	}

	/// <summary>
	/// During results, the world keeps animating, but input, NPCs, the influence map and the cart
	/// are not updated, and the referee is not consulted.
	/// </summary>
	protected override void updateResult()
	{
		block	.update();
		instant	.update();
		item	.update();
		bomb	.update();
		fire	.update();
		player	.update();

		_playerItemDrop.update();
		battleCamera.update();
	}

	/// <summary>
	/// Called by the result state when it finishes, and hands control back to this machine.
	/// </summary>
	protected override void onEndResult()
	{
		_fsm.setState(STATE.POST_RESULT);
	}

	private bool startResult(FsmSystem fsm)
	{
		notifyEndBattleToControllers();

		// Without a result state, controllers have already been told the battle ended, but the
		// state does not change.
		if (resultState == null) return false;

		if (_ui != null) {
			_ui.setActivePlayerFollowUI(false);
		}

		// Players are updated once more before the participating set is built.
		player.update();

		Bit8	participatingPlayerIds = new Bit8();
		// Every slot with a non-null player counts as participating.
		for (int playerIndex = 0; playerIndex < player.playerMax; playerIndex++) {
			Player	curPlayer	= this.player.getPlayer(playerIndex);
			if (curPlayer == null) continue;

			participatingPlayerIds.up(playerIndex);
		}

		AbstractMultiBattleSceneBase.ResultState.ResultParam resultParam = new AbstractMultiBattleSceneBase.ResultState.ResultParam() {
			participatingPlayerIds	= participatingPlayerIds,
			winner					= _winner,
			remainingTime			= _timer.timer,
		};
		resultState.setResultParam(resultParam);

		fsm.setState(LocalBattleScene.STATE.RESULT);

		return true;
	}

	protected override void pause()
	{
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
		startPause();

		if (_ui == null) return;

		// BOOST renders to the TV target; every other mode renders to the mobile target.
		if (mode == MessageReciever.PERFORMANCE.BOOST) {
			RenderTexture	tvRt	= _render3dTargets.tv;
			battleCamera.setRenderTarget(tvRt);
			_ui.setRender3dTexture(tvRt);
		} else {
			RenderTexture	mobileRt = _render3dTargets.mobile;
			battleCamera.setRenderTarget(mobileRt);
			_ui.setRender3dTexture(mobileRt);
		}
	}

	private void onPause()
	{
		// The pause request is honored only during the battle, hurry and sudden phases.
		bool	ret = _fsm.isState(LocalBattleScene.STATE.BATTLE) ||
					  _fsm.isState(LocalBattleScene.STATE.HURRY) ||
					  _fsm.isState(LocalBattleScene.STATE.SUDDEN);
		if (ret == false) return;

		pause();
	}

	private void onResume()
	{
		// Resume is ignored unless the UI reports a pause.
		if ((_ui == null) || (_ui.isPause == false)) return;
		resume();
	}

	private void toOfflineReady()
	{
		SoundManager				sdm	= SingletonBaseWithGameObject<SoundManager>.getInstance();
		sdm.popBGM(playPrev: false, fadeTime: 0.5f);

		moveScene("OfflineReady", fadeFromCurrent: false);
		_fsm.setState(STATE.END);
	}

	private void toMainMenu()
	{
		SoundManager				sdm	= SingletonBaseWithGameObject<SoundManager>.getInstance();
		sdm.popBGM(playPrev: false, fadeTime: 0.5f);

		// An invitation to GP goes to the GP main menu, and any other goes to the normal main
		// menu. Both fade from the current screen.
		if (isInvitedToGP) {
			moveScene("GPMainMenu", fadeFromCurrent: true);
		} else {
			moveScene("MainMenu", fadeFromCurrent: true);
		}

		_fsm.setState(STATE.END);
	}

	protected override void toReset()
	{
		// The base reset runs only when _runReset is false, but the machine always parks in END.
		if (_runReset == false) {
			base.toReset();
		}

		_fsm.setState(STATE.END);
	}

	private void moveSceneFromUI(LocalBattleUI.IInteractionMsgParam param)
	{
		LocalBattleUI.InteractionMsgMoveSceneParam	msg = param as LocalBattleUI.InteractionMsgMoveSceneParam;
		if (msg == null) return;

		// Only the "OfflineReady" scene name is acted on. Other names do nothing.
		switch (msg.sceneName)
		{
		case "OfflineReady":	toOfflineReady();	break;
		}
	}

	protected override void onInvitation()
	{
	}

	#region Event
	/// <summary>
	/// Pauses and switches the receiver to normal mode. onForcusIn restores background mode.
	/// </summary>
	private void onForcusOut()
	{
		startPause();
		MessageReciever.setMode(MessageReciever.MODE.NOMAL);
	}

	private void onForcusIn()
	{
		MessageReciever.setMode(MessageReciever.MODE.BACK_GROUND);
	}

	private void startPause()
	{
		if (_ui == null) {
			return;
		}

		// No-op when there is no UI, since pausing is handled through the UI.
		_ui.startPause(0);
	}
	#endregion

}
