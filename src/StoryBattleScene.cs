/*
 * Runs one story-mode battle as a Unity scene, driven by a single string-keyed state machine that
 * mainUpdate executes each frame. The flow loads sound and unit resources, builds the stage
 * through the base class's create states, places players, boss and goal, and then plays until the
 * goal is reached, every human is out, or the game is paused. After a clear, the same scene either
 * hands off to another scene or reloads the next story stage in place through the RE_INIT states.
 * Player and enemy callbacks arrive through the implemented listener interfaces and are forwarded
 * to the UI, an optional external listener and the NPC controller. Clear, interrupt and give-up
 * each write progress through save or startSave.
 */
using System.Collections;

using UnityEngine;

/// <summary>
/// ストーリー戦闘のシーン.
/// </summary>
public class StoryBattleScene : AbstractBattleSceneBase
	, BattleInput.IInputListener
	, Player.IChangeParamsListener
	, Player.IActionListener
	, Enemy.IActionListener
{
	/* ---- attribute ---------------- */

	private struct STATE
	{
		/// <summary>
		/// Each constant names a state registered with _fsm in Awake. States that end with
		/// fsm.next() rather than setState depend on the order of that registration array, not on
		/// the order of this list.
		/// </summary>
		public const string INIT					= "init";
		public const string LOAD					= "load";
		/// <summary>追加でダウンロード.</summary>
		public const string LOAD_PACK				= "loadPack";
		/// <summary>インスタンス用のリソースのロード.</summary>
		public const string LOAD_UNIT				= "loadUnit";
		public const string PRE_CREATE				= "preCreate";
		/// <summary>
		/// These three values must equal the literal names passed to createBlockTableState,
		/// createStageState and createUnitState in Awake, because execReInitPreCreate jumps to them
		/// by these constants.
		/// </summary>
		public const string CREATE_BLOCL_TABLE		= "createBattleBlock";
		public const string CREATE_STAGE			= "createBattleStage";
		public const string CREATE_UNIT				= "createBattleUnit";
		public const string POST_CREATE				= "postCreate";
		public const string SETUP_INFO				= "setupInfo";
		public const string BOSS_ROBOT_APPEAR_DEMO	= "bossRobotAppearDemo";
		public const string START					= "start";
		public const string TUTORIAL				= "tutorial";
		public const string PRE_PLAY				= "prePlay";
		public const string PLAY					= "play";
		public const string CLEAR					= "clear";
		public const string DEAD					= "dead";
		public const string TIME_IS_UP				= "timeIsUp";
		public const string PAUSE					= "pause";
		public const string CONTINUE				= "continue";
		public const string MOVE_TO_NEXT_SCENE		= "moveToNextScene";
		/// <summary>
		/// PRE_RE_INIT through RE_INIT_POST_CREATE rebuild the next stage inside this scene when
		/// execResult finds that the next scene is again "StoryBattle", instead of loading a new
		/// scene.
		/// </summary>
		public const string PRE_RE_INIT				= "preReInit";
		public const string RE_INIT					= "reInit";
		public const string RE_INIT_UNLOAD_ENV_SCENE= "reInitUnloadEnvScene";
		public const string RE_INIT_LOAD_1ST		= "reInitLoad1st";
		public const string RE_INIT_LOAD_2ND		= "reInitLoad2nd";
		public const string RE_INIT_LOAD_3RD		= "reInitLoad3rd";
		public const string RE_INIT_PRE_CREATE		= "reInitPreCreate";
		public const string RE_INIT_POST_CREATE		= "reInitPostCreate";
		public const string MOVE_SCENE				= "moveScene";
	};

	/// <summary>
	/// Turns a held camera button into stepped changes of the scene's camera preset. A press must
	/// be held for PRESS_TIME before the first step, and further steps follow every WAIT_TIME while
	/// the button stays down. Only one pad and one direction are tracked at a time.
	/// </summary>
	private class CameraOperation
	{
		private struct STATE
		{
			public const string INIT	= "init";
			public const string PRESS	= "press";
			public const string WAIT	= "wait";
			public const string END		= "end";
		}

		/// <summary>
		/// At 60 frames per second (deltaTime about 0.0167), PRESS_TIME 0.25 needs roughly 15
		/// frames of holding before the first step, and WAIT_TIME 0.4 spaces repeats about 24
		/// frames apart.
		/// </summary>
		private const float PRESS_TIME	= 0.25f;	//カメラ移動開始タイミングとなる押しっぱなし時間.
		private const float WAIT_TIME	= 0.4f;		//連続操作の場合のカメラ移動までの待ち時間.

		/// <summary>
		/// NONE means no operation is active. beginOperation ignores a request whose direction
		/// equals this value, so a held direction does not restart its own timer.
		/// </summary>
		private StoryBattleScene.CAMERA_MOVE_TYPE _type = StoryBattleScene.CAMERA_MOVE_TYPE.NONE;
		private float _tmpTimer	= 0f;
		private StoryBattleScene _scene = null;

		/// <summary>
		/// The INIT, PRESS, WAIT and END states below share _type, _tmpTimer and _padIndex with
		/// beginOperation and endOperation.
		/// </summary>
		private FsmSystem		_fsm		= new FsmSystem();
		/// <summary>
		/// -1 means no pad owns the operation, so any pad may begin one.
		/// </summary>
		private int				_padIndex	= -1;

		public CameraOperation()
		{
			_fsm.init(new IFsmState[] {
				new FsmState(STATE.INIT		, entryInit		, null			, null),
				new FsmState(STATE.PRESS	, entryPress	, execPress	, null),
				new FsmState(STATE.WAIT		, entryWait		, execWait	, null),
				new FsmState(STATE.END		, null			, null			, null),
			});

			// This runs before init() has given the class its scene, so any entry action that
			// reaches the scene is skipped by its null check.
			_fsm.execute();
		}

		public void init(StoryBattleScene scene)
		{
			_scene = scene;
		}

		/// <summary>
		/// Ignored when another pad already owns the operation, or when the same direction is
		/// already active. Otherwise the indicator is reset and the press timer is armed. For
		/// example, if pad 0 holds LEFT, pad 1 pressing RIGHT is ignored, but pad 0 switching to
		/// RIGHT restarts the press with a fresh 0.25 second wait.
		/// </summary>
		public void beginOperation(int padIndex, StoryBattleScene.CAMERA_MOVE_TYPE moveType)
		{
			if(_padIndex != -1
				&& _padIndex != padIndex)
			{
				return;
			}

			if(_type == moveType)
			{
				return;
			}

			if(_scene != null)
			{
				_scene.resetMoveCameraUI();
			}

			// These fields are set before setState so that entryPress, which reads _type for the
			// indicator, sees the new direction.
			_padIndex	= padIndex;
			_type		= moveType;
			_tmpTimer	= PRESS_TIME;
			_fsm.setState(STATE.PRESS);
		}

		/// <summary>
		/// Only the owning pad with the matching direction can stop the operation. Releasing RIGHT
		/// while LEFT is active changes nothing.
		/// </summary>
		public void endOperation(int padIndex, StoryBattleScene.CAMERA_MOVE_TYPE moveType)
		{
			if(_padIndex != padIndex
				|| _type != moveType)
			{
				return;
			}

			// Executing immediately after setState lets entryInit clear the fields and the
			// indicator in this frame, so a new begin later in the same frame starts from a clean
			// state.
			_fsm.setState(STATE.INIT);
			_fsm.execute();
		}

		public void update()
		{
			_fsm.execute();
		}

		/// <summary>
		/// Clears ownership and direction so that the next beginOperation from any pad is accepted.
		/// </summary>
		private void entryInit(FsmSystem fsm)
		{
			_padIndex	= -1;
			_type		= StoryBattleScene.CAMERA_MOVE_TYPE.NONE;
			_tmpTimer	= 0f;

			if(_scene != null)
			{
				_scene.resetMoveCameraUI();
			}
		}

		/// <summary>
		/// Shows the direction indicator on every entry into PRESS, including re-entries from WAIT
		/// during a held repeat.
		/// </summary>
		private void entryPress(FsmSystem fsm)
		{
			if(_scene != null)
			{
				_scene.startMoveCameraUI(_type);
			}
		}

		/// <summary>
		/// Counts the press timer down; once it reaches zero, asks the scene to step the preset one
		/// place. On success it waits in WAIT and comes back here to repeat. At either end of the
		/// preset list it goes to END, which has no actions, so no more steps happen until
		/// endOperation resets to INIT.
		/// </summary>
		private FsmSystem.ACTION execPress(FsmSystem fsm)
		{
			if(_scene == null)
			{
				return FsmSystem.ACTION.END;
			}

			// Only reachable when PRESS is entered without a direction; END stops the operation
			// without touching the camera.
			if(_type == StoryBattleScene.CAMERA_MOVE_TYPE.NONE)
			{
				fsm.setState(STATE.END);
				return FsmSystem.ACTION.END;
			}

			TimeAdapter timeAd = SingletonBase<TimeAdapter>.getInstance();
			_tmpTimer -= timeAd.deltaTime;
			if(_tmpTimer > 0f)
			{
				return FsmSystem.ACTION.END;
			}

			// LEFT maps to -1 and RIGHT to +1. moveCamera returns false when the index is already
			// at the first or last preset.
			bool isMove = _scene.moveCamera(_type == StoryBattleScene.CAMERA_MOVE_TYPE.LEFT ? -1 : +1);
			if(isMove)
			{
				fsm.setState(STATE.WAIT);
			}
			else
			{
				fsm.setState(STATE.END);
			}

			// The indicator is ended whether or not the step happened; entryPress starts it again
			// on the next repeat.
			_scene.endMoveCameraUI(_type);

			return FsmSystem.ACTION.END;
		}

		/// <summary>
		/// The repeat delay is armed here, not in entryPress, so it applies only between steps and
		/// not before the first one.
		/// </summary>
		private void entryWait(FsmSystem fsm)
		{
			_tmpTimer = WAIT_TIME;
		}

		private FsmSystem.ACTION execWait(FsmSystem fsm)
		{
			TimeAdapter timeAd = SingletonBase<TimeAdapter>.getInstance();
			_tmpTimer -= timeAd.deltaTime;
			if(_tmpTimer > 0f)
			{
				return FsmSystem.ACTION.END;
			}

			// _tmpTimer is already at or below zero when PRESS is re-entered, and entryPress does
			// not re-arm it, so the next execPress steps at once. The repeat interval is therefore
			// WAIT_TIME alone.
			fsm.setState(STATE.PRESS);
			return FsmSystem.ACTION.END;
		}
	}

	/// <summary>
	/// カメラの移動方向.
	/// </summary>
	public enum CAMERA_MOVE_TYPE
	{
		NONE = 0,	// なし.
		LEFT,		// 右に回転し、視点を左に移す.
		RIGHT,		// 左に回転し、視点を右に移す.
	}

	/// <summary>
	/// 2Pの状態.
	/// </summary>
	private enum SECOND_PLAYER_STATE
	{
		NONE = 0,	//未入力状態
		WAIT,		//入力待ち状態（Pressスタートが必要
		ENTRY,		//Pressスタート状態
		PLAY,		//戦闘中

	}

	//----------------------------------------------------------------------------
	private struct SE
	{
		/// <summary>
		/// GAME_OVER and the two camera sounds go through playSe. GAME_OVER_JINGLE is played
		/// directly through SoundManager in entryDead, so its id can be stopped in exitDead.
		/// </summary>
		public const string GAME_OVER		= "SE_jingle_18";
		public const string GAME_OVER_JINGLE= "SE_jingle_08";
		public const string ROTATE_CAMERA	= "SE_sys_cmn_13";
		public const string NO_ROTATE_CAMERA= "SE_sys_cmn_29";
	}

	/// <summary>
	/// Loaded in entryLoadPack before any other pack and unloaded in mainDestroy; it is not
	/// reloaded during an in-place stage reload.
	/// </summary>
	private const string	STORY_SE_PACK				= "sound/snd_se_sty_pack";

	/// <summary>ストーリーモードのプレイヤーの最大インデックス.</summary>
	private const int		STORY_PLAYER_MAX_INDEX		= 1;
	/// <summary>ゲームオーバージングル停止時のフェードアウト時間.</summary>
	private const float		GAME_OVER_JINGLE_STOP_FADE	= 0.5f;
	/// <summary>チュートリアルが最低限表示される時間.</summary>
	private const float		DISP_TUTORIAL_MIN_TIME		= 0.2f;
	/// <summary>コンティニュー可能ではないことを意味する数.</summary>
	private const int		INVALID_CONTINUE_NUM		= -1;

	/// <summary>
	/// These controllers belong to this scene. mainDestroy destroys them, and execReInit resets or
	/// destroys several of them between stages.
	/// </summary>
	private EnemyController							_enemy			= new EnemyController();
	private BossRobotController						_bossRobot		= new BossRobotController();
	private EscortTargetController					_escortTarget	= new EscortTargetController();
	private InfluenceMap							_influenceMap	= new InfluenceMap();
	private NPCController							_npc			= new NPCController();
	private Timer									_timer			= new Timer();
	/// <summary>ステートマシン.</summary>
	private FsmSystem								_fsm			= new FsmSystem();
	/// <summary>ゴール.</summary>
	private Goal									_goal			= new Goal();
	/// <summary>護衛対象ゴール.</summary>
	private EscortTargetGoal						_escortTargetGoal = new EscortTargetGoal();
	private	CommandSetterFromBattleInput			_btlCtrlsCmdSetter = new CommandSetterFromBattleInput();
	/// <summary>
	/// Resource handles stay null until the matching load. mainDestroy releases every one of them,
	/// and execReInit releases the two boss handles before the next stage loads its own.
	/// </summary>
	private IHandle									_enemyAiResHdl			= null;
	private ResourceInfo[]							_enemyResInfos			= null;
	private IHandle									_bossResHdl				= null;
	private IHandle									_bossDefHdl				= null;
	private IHandle									_charaPack				= null;
	private IHandle									_npcAiResHdl			= null;
	/// <summary>
	/// Holds one slot per entry in the map's enemy list, in the same order, plus a final slot for
	/// the boss robot's sound bundle when there is one. It stays null when neither exists.
	/// </summary>
	private string[]								_loadingSePacks			= null;
	/// <summary>
	/// Death flags indexed by player slot, separate from the Player objects. They are seeded from
	/// StoryManager in entrySetupInfo, set in onDeadPlayer for non-NPC slots, and cleared on
	/// resurrection and continue. getLivingPlayerCount treats a set flag as dead even if the Player
	/// reports alive.
	/// </summary>
	private bool[]									_isDeadPlayers			= new bool[8];
	/// <summary>
	/// Frame counter shared by execPostCreate and execSetupInfo; each entry method resets it to 0
	/// before use.
	/// </summary>
	private int										_tmpCounter				= 0;
	/// <summary>
	/// Wait timer reused by the opening UI wait in entryStart and the result waits in entryClear
	/// and entryTimeIsUp; execResult reads it for every result state.
	/// </summary>
	private Timer									_tmpTimer				= new Timer();
	/// <summary>
	/// Read by execResult. The value "StoryBattle" triggers the in-place reload, and any other
	/// value is passed to moveScene.
	/// </summary>
	private	string									_tmpNextSceneName		= string.Empty;
	private EnemyDataTable							_enemyDataTable			= null;
	private BossNPCDataTable.BossNPCData			_bossNpcData			= null;
	private BossRobotData							_bossRobotData			= null;
	private BossRobotDefData						_bossRobotDefData		= null;
	private StoryMapInfoDataTable.StoryMapInfoData	_storyMapInfo			= null;
	private TutorialDataTable.TutorialData			_tutorialData			= null;
	/// <summary>
	/// Holds the id of the running game-over jingle so exitDead can fade it out; it is reset to
	/// INVALID_ID afterwards.
	/// </summary>
	private int										_gameOverJingleId		= SoundManager.INVALID_ID;
	/// <summary>
	/// Created only for robot boss stages in entryPostCreate, so every update loop checks it for
	/// null.
	/// </summary>
	private FireCollisionController					_fireCollision			= null;

	/// <summary>クリア/ゲームオーバー条件.</summary>
	private IOpenGoalCondition						_openGoalCondition		= null;
	/// <summary>
	/// Optional outside listeners set through setPlayerActionListener and setEnemyActionListener.
	/// Callbacks reach them before the NPC controller.
	/// </summary>
	private Player.IActionListener					_playerActionListener	= null;
	private Enemy.IActionListener					_enemyActionListener	= null;

	/// <summary>メイン通常時のカメラパラメータ.</summary>
	private int										_normalCameraParamIndex				= 0;
	/// <summary>メイン通常時のカメラパラメータが変更されたことを示すフラグ.</summary>
	private	bool									_isChangeNormalCameraParamIndex		= false;
	/// <summary>
	/// Camera presets built in entryPostCreate, one per name in the map info, or a single entry
	/// with null data when the map names none. _normalCameraParamIndex selects the active one,
	/// while _isChangeNormalCameraParamIndex marks a change made during play so save stores it.
	/// _cameraOperatable, set only when the saved operation type is 0, allows updateCameraParam to
	/// step the index.
	/// </summary>
	private AbstractBattleSceneBase.CameraParams[]	_normalCameraParams					= null;
	/// <summary>
	/// Fallback returned by getNormalCameraParams when no valid preset exists. Its target arrays
	/// are shared by every entry of _normalCameraParams.
	/// </summary>
	private AbstractBattleSceneBase.CameraParams	_normalCameraParamDefault			= new AbstractBattleSceneBase.CameraParams();
	private AbstractBattleSceneBase.CameraParams	_bossRobotDemoCameraParams			= new AbstractBattleSceneBase.CameraParams();
	private AbstractBattleSceneBase.CameraParams	_resultCameraParams					= new AbstractBattleSceneBase.CameraParams();
	/// <summary>
	/// Assigned through the Unity inspector; most calls check it for null before use.
	/// </summary>
	[SerializeField]
	private StoryBattleUI							_uiRoot								= null;
	/// <summary>
	/// Updated by update2PState only while a single human plays. ENTRY at clear changes the next
	/// scene to "StageSetup" with slot 1 turned into a human player. The other fields below cover
	/// continue handling: _isContinue is set by toContinue and cleared in entryDead,
	/// _isChangedSystemData marks a gem spend so startSave does a full save, and _continueGem is
	/// the cost computed in execDead. _settingUp stays true while loading or leaving the scene,
	/// which keeps mainUpdate from handling invitations.
	/// </summary>
	private SECOND_PLAYER_STATE						_secondPlayerState					= SECOND_PLAYER_STATE.NONE;

	/// <summary>カメラ操作.</summary>
	private CameraOperation							_cameraOperation					= new CameraOperation();
	/// <summary>カメラをボタンで操作可能か.</summary>
	private bool									_cameraOperatable					= false;

	/// <summary>コンティニュー.</summary>
	private bool									_isContinue							= false;
	/// <summary>セーブデータが変更されたかのフラグ.</summary>
	private bool									_isChangedSystemData				= false;

	/// <summary>設定中か否か.</summary>
	private bool									_settingUp							= true;

	/// <summary>チュートリアルでの操作待ち時間.</summary>
	private float									_tutorialTimer						= 0f;

	/// <summary>コンティニューGEM.</summary>
	private uint									_continueGem						= 0u;

	/* ---- public functions --------- */

	public EnemyController enemy
	{
		get
		{
			return _enemy;
		}
	}

	public Timer timer
	{
		get
		{
			return _timer;
		}
	}

	/// <summary>
	/// Re-exposes the base class's block and item controllers publicly, next to the controllers
	/// this class owns.
	/// </summary>
	public BlockController block
	{
		get
		{
			return base.block;
		}
	}

	public ItemController item
	{
		get
		{
			return base.item;
		}
	}

	public EscortTargetGoal escortTargetGoal
	{
		get
		{
			return _escortTargetGoal;
		}
	}

	public NPCController npc
	{
		get
		{
			return _npc;
		}
	}

	public BossRobotController bossRobot
	{
		get
		{
			return _bossRobot;
		}
	}

	public EscortTargetController escortTarget
	{
		get
		{
			return _escortTarget;
		}
	}


	/// <summary>
	/// Input for slots driven by an NPC is dropped, so a pad cannot steer the boss NPC.
	/// </summary>
	public void onInput(int inputIndex, BattleInput.InputData inData)
	{
		if(_npc.isNpc(inputIndex))
		{
			return;
		}

		// The same input data goes both to the player command setter and to the escort target;
		// each setter decides from the index whether it applies.
		_btlCtrlsCmdSetter.setPlayerCmd(player, inputIndex, inData);

		// 護衛対象の操作.
		_btlCtrlsCmdSetter.setEscortTargetCmd(_escortTarget, inputIndex, inData);
	}

	//----------------------------------------------
	// プレイヤーUI
	public void onChangePlayerSpeedLv(int playerIndex, int speedLv)
	{
		// Each onChangePlayer handler here only starts the matching UI animation with the new
		// value. Without _uiRoot the change is simply not shown.
		if(_uiRoot != null)
		{
			_uiRoot.startSpeedAnimation(playerIndex, speedLv);
		}
	}

	public void onChangePlayerFirepower(int playerIndex, int firepower)
	{
		if(_uiRoot != null)
		{
			_uiRoot.startFireAnimation(playerIndex, firepower);
		}
	}

	public void onChangePlayerBombMax(int playerIndex, int bombMax)
	{
		if(_uiRoot != null)
		{
			_uiRoot.startBombAnimation(playerIndex, bombMax);
		}
	}

	public void onChangePlayerKickable(int playerIndex, bool kickable)
	{
		if(_uiRoot != null)
		{
			_uiRoot.startKickAnimation(playerIndex, kickable);
		}
	}

	public void onChangePlayerPunchable(int playerIndex, bool punchable)
	{
		if(_uiRoot != null)
		{
			_uiRoot.startPunchAnimation(playerIndex, punchable);
		}
	}

	public void onChangePlayerLiftable(int playerIndex, bool liftable)
	{
		if(_uiRoot != null)
		{
			_uiRoot.startGloveAnimation(playerIndex, liftable);
		}
	}

	public void onChangePlayerFullFire(int playerIndex, bool fullFire)
	{
		if(_uiRoot != null)
		{
			_uiRoot.startFullFireAnimation(playerIndex, fullFire);
		}
	}

	public void onChangePlayerBombType(int playerIndex, Bomb.TYPE bombType)
	{
		if(_uiRoot != null)
		{
			_uiRoot.startBombTypeAnimation(playerIndex, bombType);
		}
	}

	/// <summary>
	/// Skill cool time, status effects, dropped items and fire hits have no story-mode handling;
	/// these interface methods do nothing.
	/// </summary>
	public void onStartPlayerSkillCoolTime(int playerIndex)
	{
	}

	public void onChangePlayerSkillCoolTime(int playerIndex, float remainingTime, float coolTime)
	{
	}

	public void onEndPlayerSkillCoolTime(int playerIndex)
	{
	}

	public void onStartPlayerStatusEffect(int playerIndex, Player.StatusEffect.TYPE type, Player.StatusEffectOption option)
	{
	}

	public void onEndPlayerStatusEffect(int playerIndex, Player.StatusEffect.TYPE type, Player.StatusEffectOption option)
	{
	}

	public void onStartPlayer(int playerIndex)
	{
		// The forwarding pattern repeats in the action handlers below: the external listener is
		// called first, then the NPC controller, so the boss NPC's AI can react to every player
		// action.
		if(_playerActionListener != null) _playerActionListener.onStartPlayer(playerIndex);
		if(_npc	!= null) _npc.onStartPlayer(playerIndex);
	}

	public void onGetItem(int playerIndex, ItemTypedef.TYPE itemType, bool isPosi)
	{
		if(_playerActionListener != null) _playerActionListener.onGetItem(playerIndex, itemType, isPosi);
		if(_npc	!= null) _npc.onGetItem(playerIndex, itemType, isPosi);
	}

	public void onDropItem(int playerIndex, ItemTypedef.TYPE itemType)
	{
	}

	public void onPutBomb(int playerIndex)
	{
		if(_playerActionListener != null) _playerActionListener.onPutBomb(playerIndex);
		if(_npc	!= null) _npc.onPutBomb(playerIndex);
	}

	public void onPutSpecialBomb(int playerIndex)
	{
		if(_playerActionListener != null) _playerActionListener.onPutSpecialBomb(playerIndex);
		if(_npc	!= null) _npc.onPutSpecialBomb(playerIndex);
	}

	public void onFailedToInvokeSpecialSkill(int playerIndex)
	{
		if(_playerActionListener != null) _playerActionListener.onFailedToInvokeSpecialSkill(playerIndex);
		if(_npc	!= null) _npc.onFailedToInvokeSpecialSkill(playerIndex);
	}

	public void onKickBomb(int playerIndex)
	{
		if(_playerActionListener != null) _playerActionListener.onKickBomb(playerIndex);
		if(_npc	!= null) _npc.onKickBomb(playerIndex);
	}

	public void onPunchBomb(int playerIndex)
	{
		if(_playerActionListener != null) _playerActionListener.onPunchBomb(playerIndex);
		if(_npc	!= null) _npc.onPunchBomb(playerIndex);
	}

	public void onLiftBomb(int playerIndex)
	{
		if(_playerActionListener != null) _playerActionListener.onLiftBomb(playerIndex);
		if(_npc	!= null) _npc.onLiftBomb(playerIndex);
	}

	public void onThrowBomb(int playerIndex)
	{
		if(_playerActionListener != null) _playerActionListener.onThrowBomb(playerIndex);
		if(_npc	!= null) _npc.onThrowBomb(playerIndex);
	}

	public void onHitFire(int playerIndex, int fireInvokerIndex)
	{
	}

	public void onPreDyingPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
		// NPC deaths skip the controller vibration; only human slots trigger it.
		if(_npc.isNpc(playerIndex))
		{
			return;
		}

		Player.vibrationOnDead(playerIndex, cause);
	}

	public void onDeadPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
		// The external listener hears about every death, NPCs included, while the local flag is
		// only set for in-range, non-NPC slots.
		if(_playerActionListener != null) _playerActionListener.onDeadPlayer(playerIndex, cause, killerIndex, deadPointIndex);

		// The range check keeps an index outside the eight flag slots from throwing.
		if(_isDeadPlayers	!= null
			&& playerIndex	>= 0
			&& playerIndex	< _isDeadPlayers.Length
			&& !_npc.isNpc(playerIndex))
		{
			_isDeadPlayers[playerIndex] = true;
		}
	}

	public void onDeadEnemy(Enemy enemy)
	{
		// Enemy deaths are only relayed; nothing here changes scene state.
		if(_enemyActionListener == null)
		{
			return;
		}

		_enemyActionListener.onDeadEnemy(enemy);
	}

	public void setPlayerActionListener(Player.IActionListener actionListener)
	{
		_playerActionListener = actionListener;
	}

	public void setEnemyActionListener(Enemy.IActionListener actionListener)
	{
		_enemyActionListener = actionListener;
	}

	/// <summary>
	/// Valid only during DEAD. Returns false in any other state, so the caller can tell that the
	/// continue was not taken.
	/// </summary>
	public bool toContinue()
	{
		if(!_fsm.isState(STATE.DEAD))
		{
			return false;
		}

		// Set before the state change so that exitDead, which reads this flag, restarts the paused
		// BGM instead of popping it.
		_isContinue = true;
		_fsm.setState(STATE.CONTINUE);
		return true;
	}

	/// <summary>
	/// Valid only from PAUSE or DEAD. It rolls story progress back to the values saved at game
	/// start, restarts the world's story flow, writes the save, and sends the result state to
	/// nextSceneName. Unlike interrupt, it does not copy the current player items into the save.
	/// </summary>
	public bool giveUp(string nextSceneName)
	{
		if(!_fsm.isState(STATE.PAUSE)
			&& !_fsm.isState(STATE.DEAD))
		{
			return false;
		}

		// UI input is switched off so that no further pause or dialog buttons act while the scene
		// is leaving.
		UnityEngine.EventSystems.EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);

		SaveDataManager	saveDataMgr	= SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SaveDataManager.StoryData			storyData				= saveDataMgr.storyData;
		StoryManager						storyMgr				= SingletonBase<StoryManager>.getInstance();
		StoryManager.PlayerInfo[]			storyParams				= storyMgr.playerInfos;

		//主にリトライするためのデータ復帰の為.
		//ゲームスタートの瞬間の情報に戻します.
		storyData.resetStoryPlayParams();
		// Runs after resetStoryPlayParams so that StoryManager's battle parameters come from the
		// rolled-back data, not from this attempt.
		storyMgr.setFromSaveDataToBattleParams(storyData);
		// 世界を変更した場合はStoryFlow等を全てをリセットする
		storyMgr.resetStoryFlow();
		// Stock is re-initialised for the current world before being written back into storyData
		// just below.
		storyMgr.initPlayerStockNum((uint)storyMgr.worldId);

		storyData.stock = storyMgr.playerStockNum;
		// ここでstoryFlowIdが0に変わる
		storyData.setStoryFlowId(storyMgr.worldId, storyMgr.storyFlowId);

		// startSave, not save, is called, because the player data has already been reset above.
		startSave();

		_tmpNextSceneName = nextSceneName;
		// MOVE_TO_NEXT_SCENE runs execResult, which waits for _tmpTimer and for the save to finish
		// before calling moveScene.
		_fsm.setState(STATE.MOVE_TO_NEXT_SCENE);

		// Setting this stops mainUpdate's invitation check from calling interrupt again while
		// leaving.
		_settingUp = true;

		return true;
	}

	/// <summary>
	/// Valid from PAUSE or DEAD, or from any state when forceInterrupt is set, as mainUpdate does
	/// for invitations. For each human story slot, the death state is saved, but a dead player is
	/// revived first if resurrections remain. The save is written, the BGM is popped, and the
	/// result state moves to nextSceneName.
	/// </summary>
	public bool interrupt(string nextSceneName, bool forceInterrupt = false)
	{
		if(	!_fsm.isState(STATE.PAUSE)
			&& !_fsm.isState(STATE.DEAD)
			&& !forceInterrupt)
		{
			return false;
		}

		StoryManager storyMgr = SingletonBase<StoryManager>.getInstance();
		// STORY_PLAYER_MAX_INDEX is 1, so only slots 0 and 1 are checked.
		for(int i = 0; i < STORY_PLAYER_MAX_INDEX + 1; i++)
		{
			if(_npc.isNpc(i))
			{
				continue;
			}

			//死んでいたらコンティニュー出来ないので
			//フラグをリセットしておく.
			//コンティニュー出来るので復活も出来る場合は復活させておく.
			bool deadFlg	= false;
			Player pl		= player.getPlayer(i);
			if(pl != null)
			{
				deadFlg = pl.isDead;
			}
			// A slot counts as dead if either the Player object or the local flag says so. When
			// resurrections remain, resurrectPlayer is called and the slot is saved as alive.
			storyMgr.playerInfos[i].isDead = deadFlg || _isDeadPlayers[i];
			if(storyMgr.playerInfos[i].isDead
				&& storyMgr.isResurrectable())
			{
				storyMgr.playerInfos[i].isDead = false;
				storyMgr.resurrectPlayer();
			}
		}
		// save copies items and alive flags from StoryManager.playerInfos, so the loop above must
		// finish first.
		save(storyMgr.worldId, storyMgr.storyFlowId);

		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();;
		// Fades the BGM out over 0.5 seconds before the scene change.
		soundMgr.popBGM(false, GAME_OVER_JINGLE_STOP_FADE);

		_tmpNextSceneName = nextSceneName;
		_fsm.setState(STATE.MOVE_TO_NEXT_SCENE);

		_settingUp = true;

		return true;
	}

	/// <summary>
	/// Registers every state of the scene machine. The camera operation is bound to this scene
	/// last, after the machine exists.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		// On the first build, the three create states chain block table, then stage, then unit,
		// then postCreate. execReInitPreCreate later redirects the unit state's successor to
		// RE_INIT_POST_CREATE.
		createBlockTableState	.init("createBattleBlock"	, "createBattleStage");
		createStageState		.init("createBattleStage"	, "createBattleUnit");
		createUnitState			.init("createBattleUnit"	, "postCreate");
		// The array ties each state name to its entry, exec and exit callbacks and gives the
		// successor for states that call fsm.next(), for example INIT then LOAD_PACK, LOAD_UNIT
		// and PRE_CREATE. CLEAR, TIME_IS_UP and MOVE_TO_NEXT_SCENE share execResult. POST_CREATE
		// and RE_INIT_POST_CREATE share their entry and exec methods but use different exits.
		// MOVE_SCENE has no callbacks, so the machine stays idle there.
		_fsm.init(
			new IFsmState[] {
				new FsmState(STATE.LOAD              		, entryLoad				, execLoad				, null),
				new FsmState(STATE.INIT              		, entryInit				, null					, null),
				new FsmState(STATE.LOAD_PACK         		, entryLoadPack			, execLoadPack			, null),
				new FsmState(STATE.LOAD_UNIT         		, entryLoadUnit			, execLoadUnit			, null),
				new FsmState(STATE.PRE_CREATE       		, null					, execPreCreate			, null),
				createBlockTableState,
				createStageState,
				createUnitState,
				new FsmState(STATE.POST_CREATE       		, entryPostCreate		, execPostCreate		, exitPostCreate	),
				new FsmState(STATE.SETUP_INFO		 		, entrySetupInfo		, execSetupInfo			, null				),
				new FsmState(STATE.BOSS_ROBOT_APPEAR_DEMO	, entryBossRobotAppearDemo, execBossRobotAppearDemo, exitBossRobotAppearDemo	),
				new FsmState(STATE.START					, entryStart			, execStart				, null				),
				new FsmState(STATE.TUTORIAL					, entryTutorial			, execTutorial			, exitTutorial		),
				new FsmState(STATE.PRE_PLAY					, null					, execPrePlay			, null				),
				new FsmState(STATE.PLAY						, entryPlay				, execPlay				, exitPlay			),
				new FsmState(STATE.CLEAR					, entryClear			, execResult			, null				),
				new FsmState(STATE.DEAD						, entryDead				, execDead				, exitDead			),
				new FsmState(STATE.TIME_IS_UP				, entryTimeIsUp			, execResult			, null				),
				new FsmState(STATE.PAUSE					, entryPause			, execPause				, exitPause			),
				new FsmState(STATE.CONTINUE					, entryContinue			, execContinue			, exitContinue		),
				new FsmState(STATE.MOVE_TO_NEXT_SCENE		, null					, execResult			, null				),
				new FsmState(STATE.PRE_RE_INIT				, entryPreReInit		, execPreReInit			, null				),
				new FsmState(STATE.RE_INIT           		, entryReInit			, execReInit			, null				),
				new FsmState(STATE.RE_INIT_UNLOAD_ENV_SCENE , entryReInitUnloadEnvScene, execReInitUnloadEnvScene, null            ),
				new FsmState(STATE.RE_INIT_LOAD_1ST  		, entryReInitLoad1st	, execReInitLoad1st		, null				),
				new FsmState(STATE.RE_INIT_LOAD_2ND  		, entryReInitLoad2nd	, execReInitLoad2nd		, null				),
				new FsmState(STATE.RE_INIT_LOAD_3RD  		, entryReInitLoad3rd	, execReInitLoad3rd		, null				),
				new FsmState(STATE.RE_INIT_PRE_CREATE		, null					, execReInitPreCreate	, null				),
				new FsmState(STATE.RE_INIT_POST_CREATE		, entryPostCreate		, execPostCreate		, exitReInitPostCreate),
				new FsmState(STATE.MOVE_SCENE				, null					, null					, null				),
			}
		);

		// Binds the camera operation to this scene so its state callbacks can reach the camera and
		// UI helpers.
		_cameraOperation.init(this);
	}

	/// <summary>
	/// Switches time to variable steps and keeps the app running in the background. Every focus
	/// loss opens the pause UI. mainDestroy restores fixed steps and the normal mode.
	/// </summary>
	protected override void mainStart()
	{
		base.mainStart();

		TimeAdapter timeAd = SingletonBase<TimeAdapter>.getInstance();
		// TimeAdapter.deltaTime drives the camera and tutorial timers, so those timers follow this
		// mode.
		timeAd.setMode(TimeAdapter.MODE.VARIABLE_60);

		// Focus-out and background callbacks both go to onForcusOut, which pauses the game.
		MessageReciever.setMode(MessageReciever.MODE.BACK_GROUND); //アプリ動作そのまま
		MessageReciever.setOnFocusBGCB( onForcusOut);
		MessageReciever.setOnFocusOutCB(onForcusOut);
		MessageReciever.setOnFocusInCB( onForcusIn );

		_settingUp = true;
	}

	/// <summary>
	/// The invitation check runs before the base update and the state machine. _settingUp blocks it
	/// during loading and after a leave has started, so interrupt is not called twice.
	/// </summary>
	protected override void mainUpdate()
	{
		//2Dがポーズ画面になった時にインターネットからの招待を受けた場合.
		if(isInvited && !_settingUp)
		{
			// Destination chosen by invitation type: "GPMainMenu" when isInvitedToGP is set,
			// otherwise "MainMenu".
			string nextSceneName = "MainMenu";
			if(isInvitedToGP)
			{
				nextSceneName = "GPMainMenu";
			}
			// forceInterrupt lets this leave from any state, not only PAUSE or DEAD.
			interrupt(nextSceneName, true);
		}

		// The base update runs before the state machine, so the base class has already run its
		// update when state code executes.
		base.mainUpdate();

		_fsm.execute();
	}

	/// <summary>
	/// Runs the base reset only when _runReset is false, then sends the scene through execResult to
	/// whatever scene name was last stored.
	/// </summary>
	protected override void toReset()
	{
		if(!_runReset)
		{
			base.toReset();
		}

		// Going through MOVE_TO_NEXT_SCENE keeps the usual waits for the result timer and any save
		// in progress before the scene changes.
		_fsm.setState(STATE.MOVE_TO_NEXT_SCENE);

		_settingUp = true;
	}

	/// <summary>
	/// Teardown runs in reverse of setup. Time and message modes are restored before the base class
	/// tears down, then owned controllers are destroyed and every resource handle and sound pack is
	/// released.
	/// </summary>
	protected override void mainDestroy()
	{
		// Restores the fixed 60 step mode that mainStart replaced with the variable mode.
		TimeAdapter timeAd = SingletonBase<TimeAdapter>.getInstance();
		timeAd.setMode(TimeAdapter.MODE.FIX_60);

		MessageReciever.setMode(MessageReciever.MODE.NOMAL);
		MessageReciever.setOnFocusBGCB(		null );
		MessageReciever.setOnFocusOutCB(	null );
		MessageReciever.setOnFocusInCB(	null );

		base.mainDestroy();

		// The influence map is destroyed before the NPC controller, which was given it in
		// entryInit.
		_influenceMap.destory();
		_npc.destroy();
		_enemy.destroy();
		_bossRobot.destroy();
		_escortTarget.destroy();

		_escortTargetGoal.destroy();

		if(_enemyDataTable != null)
		{
			_enemyDataTable.destroyTable();
			_enemyDataTable = null;
		}

		// Each handle is passed by ref so unloadRes can work on the field itself; a null handle is
		// passed through too.
		ResourceManager	resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		if(resourceManager != null)
		{
			unloadRes(resourceManager, ref _enemyAiResHdl);
			unloadRes(resourceManager, ref _bossResHdl);
			unloadRes(resourceManager, ref _charaPack);
			unloadRes(resourceManager, ref _bossDefHdl);
			// 敵リソース.
			if(_enemyResInfos != null)
			{
				// Enemy handles are released through ref to each array element, since ResourceInfo
				// is stored by value in the array.
				for(int i = 0; i < _enemyResInfos.Length; i++)
				{
					unloadRes(resourceManager, ref _enemyResInfos[i].resHdl);
				}
				_enemyResInfos = null;
			}
			unloadRes(resourceManager, ref _npcAiResHdl);
		}

		// Sound cleanup undoes entryInit's listener registration and unloads the story pack plus
		// the enemy and robot packs.
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		if(soundMgr != null)
		{
			soundMgr.unregisterQuasi3DSoundListner();
			soundMgr.popBGM(false, GAME_OVER_JINGLE_STOP_FADE);
			soundMgr.unloadPacks(new string[] { STORY_SE_PACK });
			// 敵.
			if(_loadingSePacks != null)
			{
				soundMgr.unloadPacks(_loadingSePacks);
				_loadingSePacks = null;
			}
		}
	}

	//----------------------------------------------------------------------------------------------
	// 【ローディング】：基本ステート。
	//----------------------------------------------------------------------------------------------
	private void entryInit(FsmSystem fsm)
	{
		// Builds controllers and camera target sets that stay for the whole scene. Player slot
		// indices must be set, by initPlayerIndices, before any controller init call that receives
		// playerIndices.
		GameSceneManager		gameSceneMgr			= SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		MapDataManager			mapDataMgr				= SingletonBase<MapDataManager>.getInstance();
		SoundManager			soundMgr				= SingletonBaseWithGameObject<SoundManager>.getInstance();
		int						playerCount				= gameSceneMgr.param.playerCount;
		int						npcCount				= gameSceneMgr.param.npcCount;
		MoveSceneParam.CharacterParam[]	charcterParams	= gameSceneMgr.param.characterParams;
		
		// Collects the indices of computer-controlled slots among the eight character slots. For
		// example, with npcCount 1 and slot 1 set to COM, npcIndices becomes {1}, and the NPC
		// controller drives slot 1.
		int[] npcIndices = new int[gameSceneMgr.param.npcCount];
		int npcIndex = 0;

		initPlayerIndices();

		// プレイヤーのインデックスとキャラクターデータを設定.初期化前に行う.
		for(int i = 0; i < 8; i++)
		{
			// Only COM slots are of interest; human slots fall through the switch.
			switch(charcterParams[i].controlType)
			{
			case BattleDef.CONTROL_TYPE.COM:
				npcIndices[npcIndex] = i;
				npcIndex++;
				break;
			}
        }

		// 通常カメラパラメータ.
		_normalCameraParamDefault.lookAtTargets	= new BattleCameraController.ITargets[]
												{
													player,
													_bossRobot
												};
		// The normal view looks at players and the boss but also keeps bombs and the goal on
		// screen. The boss demo keeps players and boss in view, and the result view frames only
		// the goal.
		_normalCameraParamDefault.inViewTargets	= new BattleCameraController.ITargets[]
												{
													player,
													bomb,
													_goal,
													_bossRobot
												};
		// ボス出現カメラパラメータ.
		_bossRobotDemoCameraParams.lookAtTargets= new BattleCameraController.ITargets[]
												{
													player,
													_bossRobot,
												};
		_bossRobotDemoCameraParams.inViewTargets= new BattleCameraController.ITargets[]
												{
													player,
													_bossRobot,
												};
		// 結果カメラパラメータ.
		_resultCameraParams.lookAtTargets		= new BattleCameraController.ITargets[]
												{
													_goal,
												};
		_resultCameraParams.inViewTargets		= new BattleCameraController.ITargets[]
												{
													_goal,
												};

		// クラシックフラグ.
		bool isClassic = mapData.isClassic;

		// Shared controller bundle handed to every player; story mode gives no item-drop
		// controller.
		PlayerController.Controllers plyController = new PlayerController.Controllers();
		plyController.instantCtrl	= instant;
		plyController.bombCtrl		= bomb;
		plyController.enemyCtrl		= enemy;
		plyController.playerItemDropCtrl = null;
		plyController.itemCtrl			= item;
		plyController.fireCtrl		= fire;

		// The influence map object is given to the NPC controller before the influence map's own
		// init runs, a few lines later.
		battleInput.init(this, playerIndices);
		block.init(map, _enemy, player, _escortTarget, null);
		instant.init(map);
		bomb.init(isClassic, map, player, _enemy, fire, instant, battleCamera);
		fire.init(map, player, instant);
		item.init(itemInfos, isClassic, map, player);
		player.init(map, plyController, playerIndices, new Player.IChangeParamsListener[] { this }, new Player.IActionListener[] { this }, PlayerController.SCENE_TYPE.STORY, 0, false);
		_bossRobot.init(map, player, bomb, block);
		_goal.init(map, player, battleCamera, mapDataMgr.getStoryMapInfo(gameSceneMgr.param.mapParam.storyMapId), _escortTargetGoal);
		// npcIndices tells the NPC controller which player slots it drives; isNpc checks
		// throughout this class depend on it.
		_npc.init(map, _influenceMap, player, null, null, npcIndices);
		_influenceMap.init(map, block, bomb);
		soundMgr.registerQuasi3DSoundListner(battleCamera);

		// Restricts the command setter to battle input, as used by onInput.
		_btlCtrlsCmdSetter.setInputAllowType(CommandSetterFromBattleInput.INPUT_ALLOW_TYPE.BATTLE);

		StoryManager storyMgr = SingletonBase<StoryManager>.getInstance();
		// The UI is sized for human players only: playerCount minus npcCount, for example 2 minus
		// 1 gives one player panel.
		_uiRoot.init(playerCount - npcCount, storyMgr.playerStockNum, this);

		// Moves on to LOAD_PACK, the next state in the Awake array.
		fsm.next();
	}

	// 独自のSE用のパックをロードします.
	private void entryLoadPack(FsmSystem fsm)
	{
		// Starts the story SE pack and, depending on the map's boss type, the boss definition pack
		// and, for robots, the boss model pack. execLoadPack polls them.
		ResourceManager	resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		SoundManager	soundMgr		= SingletonBaseWithGameObject<SoundManager>.getInstance();

		// The story SE pack is requested before the map lookup, so it loads even when map info is
		// missing.
		soundMgr.loadPacks(new string[] { STORY_SE_PACK });

		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// The lookup uses storyMapId; the error text reports worldId and stageId from the same
		// parameters.
		_storyMapInfo = SingletonBase<MapDataManager>.getInstance().getStoryMapInfo(gameSceneMgr.param.mapParam.storyMapId);
		if(_storyMapInfo == null)
		{
            Debug.LogError("not found storyMapInfo worldId:" + gameSceneMgr.param.mapParam.worldId + " stageId:" + gameSceneMgr.param.mapParam.stageId);
		}
		if(_storyMapInfo != null)
		{
			// NPC bosses need only the definition pack. Robot bosses also need their own resource
			// pack named by the map info.
			switch(_storyMapInfo.appearBossType)
			{
			case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NONE:
				break;
			case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NPC:
				_bossDefHdl = resourceManager.load("define/define_boss_npc_pack");
				break;
			case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.ROBOT:
				_bossResHdl = resourceManager.load(_storyMapInfo.bossPackName);
				_bossDefHdl = resourceManager.load("define/define_boss_robot_pack");
				break;
			}
		}
	}

	/// <summary>
	/// Called every frame until the story SE pack and any boss handles requested in entryLoadPack
	/// report loaded. A null handle means the pack was not needed and is skipped.
	/// </summary>
	private FsmSystem.ACTION execLoadPack(FsmSystem fsm)
	{
		ResourceManager	resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		SoundManager	soundMgr		= SingletonBaseWithGameObject<SoundManager>.getInstance();

		// Returning END leaves the state unchanged, so this check repeats next frame.
		if(!soundMgr.isLoadedPack(new string[] { STORY_SE_PACK }))
		{
			return FsmSystem.ACTION.END;
		}

		if(_bossResHdl != null
			&& !resourceManager.isLoaded(_bossResHdl))
		{
			return FsmSystem.ACTION.END;
		}

		if(_bossDefHdl != null
			&& !resourceManager.isLoaded(_bossDefHdl))
		{
			return FsmSystem.ACTION.END;
		}

		// CONTINUE after next() is returned only once everything is ready; all waiting paths
		// return END.
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	//----------------------------------------------------------------------------------------------
	// 【ローディング】：インスタンス用のリソースのロード.
	//----------------------------------------------------------------------------------------------
	private void entryLoadUnit(FsmSystem fsm)
	{
		// Requests every per-stage resource: boss robot data, the enemy AI pack, each enemy's
		// model pack, the enemy and robot sound packs, the boss NPC AI pack, and the character
		// pack used by escort targets. execLoadUnit waits on them.
		ResourceManager	resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		StoryManager	storyMgr		= SingletonBase<StoryManager>.getInstance();
		SoundManager	soundMgr		= SingletonBaseWithGameObject<SoundManager>.getInstance();

		// The difficulty suffix chosen here is appended to the boss robot file name, the enemy
		// table name and, later, NPC AI and equipment names.
		DifficultyDataTable.DifficultyData difficultyData	= storyMgr.curDifficultyData;
		if(difficultyData != null)
		{
			_bossRobotData = resourceManager.getAsset<BossRobotData>(_bossResHdl, _storyMapInfo.bossFileName + difficultyData.fileNameSuffix);
		}

		// 敵リソース.
		int loadingPackNum = 0;
		// _loadingSePacks gets one slot per enemy name, and the robot sound takes the next one.
		// With three enemies and a robot that has a sound bundle, the array has four slots and the
		// robot's sound goes in slot 3.
		string[] enemyNames = mapData.useEnemyList;
		if(enemyNames != null)
		{
			loadingPackNum += enemyNames.Length;
		}

		// ロボット用.
		int robotPackIndex = loadingPackNum;
		// Reserves the robot slot only when the robot data names a sound bundle; otherwise
		// robotPackIndex points past the end and the later index check skips it.
		if(_bossRobotData != null && !string.IsNullOrEmpty(_bossRobotData.soundAssetBundleName))
		{
			loadingPackNum++;
		}

		// With no enemies and no robot sound, _loadingSePacks stays null.
		if(loadingPackNum > 0)
		{
			_loadingSePacks = new string[loadingPackNum];
		}

		// 敵AI.
		_enemyAiResHdl = resourceManager.load("enemy/enemy_ai_pack");

		// 敵.
		string enemyDataTableName = "EnemyDataTable" + (difficultyData != null ? difficultyData.fileNameSuffix: string.Empty);
		// The enemy table comes from the common battle pack, already loaded by the base class, so
		// it is read synchronously here.
		_enemyDataTable	= resourceManager.getAsset<EnemyDataTable>(comBattleResHdl, enemyDataTableName);
		if(_enemyDataTable != null)
		{
			// A false result only logs a warning; loading continues with whatever the table
			// returns.
			if(!_enemyDataTable.initTable())
			{
				Debug.LogWarning("EnemyDataTable loaded by AssetBundle is incompatible with current code.");
			}

			if(enemyNames != null)
			{
				_enemyResInfos = new ResourceInfo[enemyNames.Length];
				for(int i = 0; i < enemyNames.Length; i++)
				{
					// Names missing from the table leave their ResourceInfo at its default with a
					// null handle, and isLoadedEnemies skips null handles.
					EnemyDataTable.EnemyData enemyData = _enemyDataTable.findByName(enemyNames[i]);
					// A missing entry also leaves its SE slot at its default value.
					if(enemyData == null)
					{
						continue;
					}
					string packName = enemyData.modelPackName;
					string fileName = enemyData.modelFileName;
					_enemyResInfos[i].packName	= packName;
					_enemyResInfos[i].fileName	= fileName;
					// The model pack load starts here; the prefab is fetched later in
					// execPreCreateInternal from the same index.
					_enemyResInfos[i].resHdl	= resourceManager.load(packName);

					// The SE slot uses the same index as the enemy name, so slot i always belongs
					// to enemy i.
					if(_loadingSePacks != null
						&& ArrayExtension.isValidIndex(_loadingSePacks, i))
					{
						_loadingSePacks[i] = enemyData.sePackName;
					}
				}
			}
		}

		// ロボットの音.
		if(_loadingSePacks != null)
		{
			// Writes the robot's sound bundle into the slot reserved after the enemy slots.
			if(_bossRobotData != null
				&& !string.IsNullOrEmpty(_bossRobotData.soundAssetBundleName)
				&& ArrayExtension.isValidIndex(_loadingSePacks, robotPackIndex))
			{
				_loadingSePacks[robotPackIndex] = _bossRobotData.soundAssetBundleName;
			}

			if(_loadingSePacks.Length > 0)
			{
				soundMgr.loadPacks(_loadingSePacks);
			}
		}

		// BossNPC用.
		if(_storyMapInfo != null
			&& _storyMapInfo.appearBossType == StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NPC
			&& _bossDefHdl != null)
		{
			// The boss NPC table is opened only long enough to copy out the record for this boss;
			// the record is kept in _bossNpcData after the table is destroyed.
			BossNPCDataTable bossNpcDataTable = resourceManager.getAsset<BossNPCDataTable>(_bossDefHdl, "BossNPCDataTable");
			if(bossNpcDataTable != null)
			{
				bossNpcDataTable.initTable();
				_bossNpcData = bossNpcDataTable.findByBossCharaKey(_storyMapInfo.bossFileName);
				bossNpcDataTable.destroyTable();		//使い終わったら破棄.
			}

			// The AI pack is loaded only when a record was found, so _npcAiResHdl stays null for
			// maps without an NPC boss.
			if(_bossNpcData != null)
			{
				_npcAiResHdl = resourceManager.load(_bossNpcData.aiPackName);
			}
		}

		// The character pack provides the escort target model and its stun and resurrection
		// effects in execPreCreateInternal.
		_charaPack = resourceManager.load("chara/chara_pack_01");
	}

	/// <summary>
	/// Waits until every handle requested in entryLoadUnit is loaded. Enemy handles are checked
	/// through isLoadedEnemies, which skips missing ones.
	/// </summary>
	private FsmSystem.ACTION execLoadUnit(FsmSystem fsm)
	{
		ResourceManager	resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		SoundManager	soundMgr		= SingletonBaseWithGameObject<SoundManager>.getInstance();

		// The enemy AI pack is always requested, so its handle is checked without a null test.
		if(!resourceManager.isLoaded(_enemyAiResHdl)
			|| !isLoadedEnemies())
		{
			return FsmSystem.ACTION.END;
		}

		if(!soundMgr.isLoadedPack(_loadingSePacks))
		{
			return FsmSystem.ACTION.END;
		}

		if(!resourceManager.isLoaded(_charaPack))
		{
			return FsmSystem.ACTION.END;
		}

		if(_npcAiResHdl	!= null
			&& !resourceManager.isLoaded(_npcAiResHdl))
		{
			return FsmSystem.ACTION.END;
		}

		//各種呼び出し終わったのでフラグを落とす.
		_settingUp = false;

		// Loading is finished and _settingUp has just been cleared, so invitations may interrupt
		// from here on.
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	//----------------------------------------------------------------------------------------------
	// 【生成】：ステージ生成前の生成物.
	//----------------------------------------------------------------------------------------------
	private FsmSystem.ACTION execPreCreateInternal(FsmSystem fsm, AbstractCreateBattleState.Controllers controllers, AbstractCreateBattleState.Infos infos)
	{
		ResourceManager	resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		// createInfos()は先にコールしておくこと.
		base.execPreCreate(fsm);

		// 敵マネージャー.
		if(chaRoot != null)
		{
			// Keys are enemy names from the map's list; the enemy controller looks them up when
			// spawning.
			System.Collections.Hashtable enemyNameToEnemyData = new System.Collections.Hashtable();
			string[] enemyNames = mapData.useEnemyList;
			if(enemyNames != null
				&& _enemyDataTable != null)
			{
				for(int i = 0; i < enemyNames.Length; i++)
				{
					string enemyName = enemyNames[i];
					EnemyDataTable.EnemyData enemyData = _enemyDataTable.findByName(enemyName);
					if(enemyData == null)
					{
						continue;
					}
					// The prefab handle is taken from _enemyResInfos at the same index as the
					// name, which holds because both arrays were filled in enemy-list order.
					enemyNameToEnemyData.Add(enemyName, new EnemyController.EnemyInfo() {
						data	= enemyData,
						prefab	= resourceManager.getAsset<GameObject>(	_enemyResInfos[i].resHdl,	enemyData.modelFileName),
						aiData	= resourceManager.getAsset<EnemyAIData>(	_enemyAiResHdl,	enemyData.aiFileName) });
				}
			}
			// Enemy setup happens only when chaRoot exists, since spawned enemies are parented to
			// it.
			_enemy.init(map, player, instant, fire, chaRoot.transform, enemyNameToEnemyData, this);
		}

		// 護衛対象の作成情報を作成.
		EscortTarget.CreateInfo[] escortTargetInfos = null;
		// Maps without escort start points leave escortTargetInfos null and skip escort init.
		RuntimeMapData.EscortTargetStartPointData[] escortStartPoints = mapData.escortTargetStartPointDatas;
		if(escortStartPoints != null)
		{
			int escortTargetNum = escortStartPoints.Length;
			_escortTarget.init(map, player, escortTargetNum);
			escortTargetInfos = new EscortTarget.CreateInfo[escortTargetNum];

			// All escort targets share one model and one set of effect prefabs; only the start
			// index and direction differ.
			GameObject model				= resourceManager.getAsset<GameObject>(_charaPack, "model_np001_boy");
			GameObject stunEffectPrefab		= resourceManager.getAsset<GameObject>(_charaPack, "eff_ply002");
			GameObject resurrectionPrefab	= resourceManager.getAsset<GameObject>(_charaPack, "eff_rsp000");
			for(int i = 0; i < escortTargetNum; i++)
			{
				escortTargetInfos[i].prefab					= model;
				escortTargetInfos[i].stunEffectPrefab		= stunEffectPrefab;
				escortTargetInfos[i].resurrectionEffectPrefab= resurrectionPrefab;
				escortTargetInfos[i].idx					= escortStartPoints[i].index;
				escortTargetInfos[i].dir					= escortStartPoints[i].direction;
			}
		}

		// Filling enemy and escort controllers into the bundle from the caller lets the unit
		// create state spawn them alongside players.
		controllers.enemy			= _enemy;
		controllers.escortTarget	= _escortTarget;
		createUnitState.setControllers(controllers);

		// The infos are changed after setControllers and passed to createUnitState only after the
		// escort data is added.
		infos.escortTargetInfos = escortTargetInfos;
		createUnitState.setInfos(infos);

		return FsmSystem.ACTION.END;
	}
	/// <summary>
	/// First-build entry into stage creation. Controllers come from the base class, createInfos
	/// fills infos and UI resources, character icons are set, and the shared internal step runs
	/// before the machine moves to the block table state.
	/// </summary>
	protected override FsmSystem.ACTION execPreCreate(FsmSystem fsm)
	{
		AbstractCreateBattleState.Controllers	controllers = new AbstractCreateBattleState.Controllers();
			controllers.map			= map;
			controllers.player		= player;
			controllers.block		= block;
			controllers.bomb		= bomb;
			controllers.fire		= fire;
			controllers.item		= item;

		AbstractCreateBattleState.Infos infos;
		AbstractBattleSceneBase.UIResource[] uiResources;
		// createInfos must run before the base execPreCreate inside execPreCreateInternal, as
		// noted there.
		createInfos(out infos, out uiResources);
		setupUI(uiResources);

		// The internal result is ignored because this method chooses the next state itself.
		execPreCreateInternal(fsm, controllers, infos);
		// next() goes to createBlockTableState, the entry after PRE_CREATE in the Awake array.
		fsm.next();
		return FsmSystem.ACTION.END;
	}

	//----------------------------------------------------------------------------------------------
	// 【生成】：生成後の処理.
	//----------------------------------------------------------------------------------------------
	private void entryPostCreate(FsmSystem fsm)
	{
		// Runs once the create states have placed blocks, stage and units. It creates the boss,
		// goal and escort goal, builds the camera presets, picks the active one, and initialises
		// the battle camera.
		ResourceManager		resourceManager	= SingletonBaseWithGameObject<ResourceManager>.getInstance();
		CharacterDataManager	charaDataMgr	= SingletonBase<CharacterDataManager>.getInstance();
		SaveDataManager		saveDataMgr		= SingletonBaseWithGameObject<SaveDataManager>.getInstance();

		if(chaRoot != null)
		{
			//　ボスBOSS作成.
			IntVector3 startPosIdx = mapData.bossStartPoint.index;
			// A boss is created only when the map has a valid boss start point and map info
			// exists.
			if(startPosIdx != MapDef.INVALID_INDEX
				&& _storyMapInfo != null)
			{
				switch(_storyMapInfo.appearBossType)
				{
				case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NONE:
					break;
				// An NPC boss becomes one NPC whose AI file is aiFileName plus the difficulty
				// suffix; it has no cart or respawn AI and no team mates.
				case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NPC:
					{
						if(_bossNpcData != null
							&& _npcAiResHdl != null)
						{
							//ゲームスタート時の敵を作成します.
							DifficultyDataTable.DifficultyData difficultyData	= SingletonBase<StoryManager>.getInstance().curDifficultyData;
							if(difficultyData != null)
							{
								// Without difficulty data no NPC is created, even though the AI
								// pack is loaded.
								NPCAIData playerAIData	= resourceManager.getAsset<NPCAIData>(_npcAiResHdl, _bossNpcData.aiFileName + difficultyData.fileNameSuffix);

								NPC.Info[] npcInfos = new NPC.Info[1];
								npcInfos[0].playerAiData			= playerAIData;			// プレイヤーAIデータ. typeがNULL以外ならプレイヤーを行動させる.
								npcInfos[0].revengeCartAiData		= null;					// 復讐カートAIデータ.
								npcInfos[0].playerRespawnAiData		= null;					// プレイヤー復活AIデータ.
								npcInfos[0].teamMemberPlayerBits	= new Bit32();			// 同じチームのプレイヤー.
								npcInfos[0].calcEmptyCountAvg		= false;				// 空き箇所カウントで数える.

								_npc.create(npcInfos);
							}
						}
					}
					break;
				// A robot boss needs its definition data, an optional voice table entry found by
				// boss file name, and a fire collision controller registered as an explosion
				// listener so explosions can reach it.
				case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.ROBOT:
					{
						if(_bossDefHdl != null)
						{
							_bossRobotDefData = resourceManager.getAsset<BossRobotDefData>(_bossDefHdl, "BossRobotDefData");
						}

						// ロボットの音声テーブル.
						BossRobotVoiceDataTable.BossRobotVoiceData bossRobotVoiceData = null;
						BossRobotVoiceDataTable bossRobotVoices = charaDataMgr.bossRobotVoices;
						if(bossRobotVoices != null
							&& bossRobotVoices.isExistByBossRobotDataName(_storyMapInfo.bossFileName))
						{
							bossRobotVoiceData = bossRobotVoices.findByBossRobotDataName(_storyMapInfo.bossFileName);
						}
						
						// Creates the only FireCollisionController instance, which the update
						// loops drive when it is present.
						_fireCollision = new FireCollisionController();
						_fireCollision.init(chaRoot.transform);
						fire.registerExplosionListner(_fireCollision);

						// The boss grid start index is turned into a world position for placement
						// under chaRoot.
						_bossRobot.create(_fireCollision, _bossRobotData, _bossRobotDefData, bossRobotVoiceData, MapUtility.indexToPos(startPosIdx), chaRoot.transform);
					}
					break;
				}
			}

			//　ゴールを作成.
			IntVector3 goalPosIdx = mapData.goalPoint;
			// A goal without a valid index only logs a warning; _goal stays uncreated.
			if(goalPosIdx != MapDef.INVALID_INDEX)
			{
				Goal.GoalPrefabs prefabs = new Goal.GoalPrefabs();
				prefabs.closedEffPrefab	= resourceManager.getAsset<GameObject>(comResHdl, "eff_stg001");
				prefabs.openedEffPrefab	= resourceManager.getAsset<GameObject>(comResHdl, "eff_stg000");

				// The goal is hidden right after creation.
				_goal.create(_storyMapInfo.goalType, goalPosIdx, prefabs, chaRoot.transform);
				_goal.hide();
			}
			else
			{
				Debug.LogWarning("Not found goal");
			}
		}

		// The factory may return null; checkOpenGoal then never opens the goal, and UI and setup
		// calls skip a null condition.
		_openGoalCondition = OpenGoalConditionFactory.createOpenGoalCondition(_storyMapInfo);

		// 護衛対象を作成.
		_escortTargetGoal.init(_escortTarget, mapData.escortGoalAreas);
		// The escort goal areas come from map data, and its effect prefab from the common battle
		// pack.
		_escortTargetGoal.create(resourceManager.getAsset<GameObject>(comBattleResHdl, "eff_stg002"), chaRoot);

		// カメラパラメータテーブル.
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Builds camera presets from the map's named entries, all sharing the default target
		// arrays. With no names, a single preset with null data is used. The result preset and the
		// default index also come from map info, and the table is destroyed once the lookups are
		// done.
		BattleCameraDataTable cameraDataTable = resourceManager.getAsset<BattleCameraDataTable>(comBattleResHdl, "BattleCameraDataTable");
		int defaultCameraParamIndex = 0;
		if(cameraDataTable != null
			&& cameraDataTable.initTable())
		{
			StoryMapInfoDataTable.StoryMapInfoData mapInfoData = SingletonBase<MapDataManager>.getInstance().getStoryMapInfo(gameSceneMgr.param.mapParam.storyMapId);
			if(mapInfoData == null)
			{
				Debug.LogError("StoryBattleScene: Not found StoryMapInfoData");
			}
			else
			{
				// 通常時のパラメータ.
				string[] normalCameraParamNames = mapInfoData.normalCameraParamNames;
				// An empty name list is treated like a missing one and falls back to the single
				// null-data preset.
				if(normalCameraParamNames != null
					&& normalCameraParamNames.Length > 0)
				{
					_normalCameraParams = new AbstractBattleSceneBase.CameraParams[normalCameraParamNames.Length];
					for(int i = 0; i < normalCameraParamNames.Length; i++)
					{
						_normalCameraParams[i] = new AbstractBattleSceneBase.CameraParams();
						_normalCameraParams[i].lookAtTargets	= _normalCameraParamDefault.lookAtTargets;
						_normalCameraParams[i].inViewTargets	= _normalCameraParamDefault.inViewTargets;
						_normalCameraParams[i].cameraParamData	= cameraDataTable.findByName(normalCameraParamNames[i]);
					}
				}
				else
				{
					// This branch makes sure at least one preset exists, so index 0 is always
					// valid afterwards.
					_normalCameraParams = new AbstractBattleSceneBase.CameraParams[1];
					_normalCameraParams[0] = new AbstractBattleSceneBase.CameraParams();
					_normalCameraParams[0].lookAtTargets	= _normalCameraParamDefault.lookAtTargets;
					_normalCameraParams[0].inViewTargets	= _normalCameraParamDefault.inViewTargets;
					_normalCameraParams[0].cameraParamData	= null;
				}

				// 結果時のパラメータ.
				_resultCameraParams.cameraParamData	= cameraDataTable.findByName(mapInfoData.resultCameraParamName);

				// デフォルト値.
				defaultCameraParamIndex = mapInfoData.defaultCameraParamIndex;
			}

			// Only the found records are kept after the table is destroyed.
			cameraDataTable.destroyTable();
		}
		else
		{
			Debug.LogWarning("Failed loading BattleCameraDataTable.");
		}

		// 保存データからカメラパラメータを決定.
		if(_normalCameraParams != null)
		{
			// The saved index is preferred, then the map default, then 0. For example, with three
			// presets, a saved index of 5 is out of range, so a map default of 1 is used. If the
			// default were 7, the index would be 0. Afterwards, _cameraOperatable is true only
			// when the saved operation type is 0, the mode in which the saved index is used.
			int savedCameraParamIndex = getSavedCameraParamIndex(saveDataMgr.systemData, saveDataMgr.storyData);
			if(ArrayExtension.isValidIndex(_normalCameraParams, savedCameraParamIndex))
			{
				_normalCameraParamIndex = savedCameraParamIndex;
			}
			else if(ArrayExtension.isValidIndex(_normalCameraParams, defaultCameraParamIndex))
			{
				_normalCameraParamIndex = defaultCameraParamIndex;
			}
			else
			{
				_normalCameraParamIndex = 0;
			}

			//ボタンで動かせるかどうか.
			_cameraOperatable = (saveDataMgr.systemData.storyCameraOperationType == 0);
		}

		// バトルカメラ.
		AbstractBattleSceneBase.CameraParams normalCameraParams = getNormalCameraParams();
		// The boss demo reuses the current normal preset's camera data but keeps its own
		// players-and-boss targets.
		_bossRobotDemoCameraParams.cameraParamData = normalCameraParams.cameraParamData;
		// The camera starts with the normal preset's targets; robot stages switch to the demo
		// preset in entryBossRobotAppearDemo.
		battleCamera.init(cameras, normalCameraParams.lookAtTargets, normalCameraParams.inViewTargets, true, false);

		// カメラ.
		if(_storyMapInfo != null
			&& _storyMapInfo.appearBossType != StoryMapInfoTypedef.APPEAR_BOSS_TYPE.ROBOT)
		{
			// Robot boss maps, and maps without info, skip this; for robot maps the appear demo
			// sets the camera instead.
			setCameraSettings(normalCameraParams);
			cameraMoveToStartPos();
		}

		// 影響マップを作成.
		_influenceMap.create();

		// ゴールを見えるように.
		_goal.dispAll();

		// Prepares the one-frame delay counted in execPostCreate.
		_tmpCounter = 0;
	}

	/// <summary>
	/// Waits one extra frame after the entry: the first call raises the counter to 1, and the
	/// second moves to SETUP_INFO. RE_INIT_POST_CREATE shares this method, so a reloaded stage also
	/// goes through SETUP_INFO.
	/// </summary>
	protected	FsmSystem.ACTION execPostCreate(FsmSystem fsm)
	{
		// Leaves by name rather than next(), so the shared method reaches SETUP_INFO from either
		// post-create state.
		if(_tmpCounter > 0)
		{
			fsm.setState(STATE.SETUP_INFO);
			return FsmSystem.ACTION.END;
		}
		++_tmpCounter;

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Lighting is adjusted only now that the environment and units exist. The goal, shown by
	/// dispAll in the entry, is hidden again here.
	/// </summary>
	private void exitPostCreate(FsmSystem fsm)
	{
		//----------------------------------------------
		//Spotlight、はじめるとき影を表示
		spotLightShadowSetting();

		//----------------------------------------------
		//蒸気、はじめるとき眠らせる
		steamLightSetting();

		// 最初はまだゴールを見えなくする.
		_goal.hide();
	}

	//----------------------------------------------------------------------------------------------
	// 【生成】：生成後の情報設定.
	//----------------------------------------------------------------------------------------------
	private void entrySetupInfo(FsmSystem fsm)
	{
		// Prepares stage info and players for the start sequence: UI, goal condition, a tutorial
		// if one is due, boss robot battle links, equipment, and player placement from the saved
		// story state.
		StoryManager storyMgr	= SingletonBase<StoryManager>.getInstance();
		GameSceneManager	gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		//UIの設定
		if(_openGoalCondition != null)
		{
			// The goal condition is initialised before the UI reads it in setStageInfo.
			_openGoalCondition.init(this);
		}
		if(_uiRoot != null)
		{
			_uiRoot.setStageInfo(_storyMapInfo, player, _openGoalCondition);
			_uiRoot.setPlayerStockText(storyMgr.playerStockNum);
		}

		StoryMapInfoTypedef.APPEAR_BOSS_TYPE bossType = StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NONE;
		if(_storyMapInfo != null)
		{
			bossType = _storyMapInfo.appearBossType;

			// A tutorial is kept only when the table has an entry for this world and stage and
			// StoryManager reports that it should be shown. The data is cloned because the table
			// is destroyed right after.
			TutorialDataTable tutorialDataTable = SingletonBaseWithGameObject<ResourceManager>.getInstance().getAsset<TutorialDataTable>(comResHdl, "TutorialDataTable");
			if(tutorialDataTable == null)
			{
				Debug.LogError("failed load tutorialDataTable.");
			}
			else
			{
				tutorialDataTable.initTable();
				if(tutorialDataTable.isExistByWorldIdAndStageId(_storyMapInfo.worldId, _storyMapInfo.stageId))
				{
					TutorialDataTable.TutorialData tutorialData = tutorialDataTable.findByWorldIdAndStageId(_storyMapInfo.worldId, _storyMapInfo.stageId);
					if(tutorialData != null
						&& storyMgr.needDispTutorial())
					{
						_tutorialData		= tutorialData.clone();
					}
				}
				tutorialDataTable.destroyTable();
			}
		}

		//ボスラッシュならBOSSの準備を行う
		if(bossType == StoryMapInfoTypedef.APPEAR_BOSS_TYPE.ROBOT)
		{
			// Bombs are linked to the robot boss before players are set up for the same battle in
			// the loop below.
			bomb.setupBossRobotBattle(player, _bossRobotDefData);
		}

		// Status and equipment are applied before the players are started in the loop below.
		setupStatusParamByCharacterStatus();

		setupEquipmentItem();

		// Refreshes StoryManager.playerInfos from save data, which the death flags below are read
		// from.
		storyMgr.setFromSaveDataToBattleParams(SingletonBaseWithGameObject<SaveDataManager>.getInstance().storyData);

		StoryManager.PlayerInfo[]	playerInfos				= storyMgr.playerInfos;
		MoveSceneParam				moveSceneParam			= gameSceneMgr.param;
		MoveSceneParam.CharacterParam[]
									characterParams			= moveSceneParam.characterParams;
		if(playerInfos != null
			&& characterParams != null)
		{
			// Human slots take start points in order and skip dead slots, so a dead player does
			// not use up a start point. For example, if slot 0 is dead and slot 1 is alive, slot 1
			// starts at start point 0. The NPC boss always starts at the boss start point.
			RuntimeMapData.PlayerStartPointData[] startPoints			= mapData.playerStartPointDatas;
			int									startPointIndex			= 0;
			// The death flag is copied into _isDeadPlayers for every slot, even ones without a
			// Player object.
			for(int i = 0; i < characterParams.Length; i++)
			{
				bool isDead = false;
				if(ArrayExtension.isValidIndex(playerInfos, i))
				{
					isDead = playerInfos[i].isDead;
				}

				if(ArrayExtension.isValidIndex(_isDeadPlayers, i))
				{
					_isDeadPlayers[i] = isDead;
				}

				Player player = this.player.getPlayer(i);
				if(player == null)
				{
					continue;
				}

				// NPC slots ignore the player start point list entirely.
				if(_npc.isNpc(i))
				{
					player.start(mapData.bossStartPoint.index, mapData.bossStartPoint.direction, 0f, false);
				}
				else
				{
					if(bossType == StoryMapInfoTypedef.APPEAR_BOSS_TYPE.ROBOT)
					{
						player.setupBossRobotBattle(_bossRobot, _bossRobotDefData);
					}

					// A dead human is still linked to the robot battle above but is not started,
					// so it stays off the field until resurrected.
					if(isDead)
					{
						continue;
					}

					// If start points run out, the remaining humans are left unstarted rather than
					// failing.
					if(ArrayExtension.isValidIndex(startPoints, startPointIndex))
					{
						player.start(startPoints[startPointIndex].index, startPoints[startPointIndex].direction, 0f, false);
						++startPointIndex;
					}
				}
			}
		}

		_tmpCounter = 0;
	}
	/// <summary>
	/// Waits until the third call, two frames after the entry, before choosing the next state,
	/// showing the scene and starting the BGM.
	/// </summary>
	private FsmSystem.ACTION execSetupInfo(FsmSystem fsm)
	{
		++_tmpCounter;
		// _tmpCounter was reset to 0 in entrySetupInfo, so calls one and two return here.
		if(_tmpCounter < 3)
		{
			return FsmSystem.ACTION.END;
		}

		// ボスラッシュかどうか.
		StoryMapInfoTypedef.APPEAR_BOSS_TYPE bossType = StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NONE;
		if(_storyMapInfo != null)
		{
			bossType = _storyMapInfo.appearBossType;
		}

		// Robot boss stages go through the appear demo first; all others go straight to START.
		if( bossType == StoryMapInfoTypedef.APPEAR_BOSS_TYPE.ROBOT)
		{
			//ボスラッシュならデモに遷移.
			fsm.setState(STATE.BOSS_ROBOT_APPEAR_DEMO);
		}
		else
		{
			fsm.setState(STATE.START);
		}

		// onPerformanceChanged in this class calls startPause with the current mode, so the pause
		// UI is requested here.
		MessageReciever.PERFORMANCE	performance	= MessageReciever.getPerformance();
		onPerformanceChanged(performance);

		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// The transition opens only after the next state is chosen, over 0.5 seconds, and the
		// normal BGM starts with the same fade.
		gameSceneMgr.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);

		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		soundMgr.playAsBGM(normalBgmName, 0.5f);

		return FsmSystem.ACTION.CONTINUE;
	}

	//----------------------------------------------------------------------------------------------
	// 【生成後】：ボスロボの出現デモ
	//----------------------------------------------------------------------------------------------
	private void entryBossRobotAppearDemo(FsmSystem fsm)
	{
		// The demo preset and the boss's position give the demo camera its framing; the normal
		// preset returns in exitBossRobotAppearDemo.
		setCameraSettings(_bossRobotDemoCameraParams);
		battleCamera.setDemoRootPos(_bossRobot.position);
		battleCamera.playDemo();
	}

	/// <summary>
	/// Runs only the camera and the boss while the demo plays. It leaves for START once the boss's
	/// appear sequence has finished and the demo camera has stopped.
	/// </summary>
	private FsmSystem.ACTION execBossRobotAppearDemo(FsmSystem fsm)
	{
		// 2P pad entry is still watched during the demo.
		update2PState();

		//各モデルを動かす
		battleCamera.update();
		_bossRobot.update();

		// 地面演出が終了したかチェック.
		if(_bossRobot.isFinishedAppear
			&& !battleCamera.isPlayingDemoCamera)
		{
			//ボスラッシュで登場したので通常演出へ.
			fsm.setState(STATE.START);
			return FsmSystem.ACTION.CONTINUE;
		}
		return FsmSystem.ACTION.END;
	}

	protected void exitBossRobotAppearDemo(FsmSystem fsm)
	{
		// Restores the normal preset, which was skipped in entryPostCreate for robot maps.
		setCameraSettings(getNormalCameraParams());
	}

	//----------------------------------------------------------------------------------------------
	// 【生成後】：開始演出
	//----------------------------------------------------------------------------------------------
	private void entryStart( FsmSystem fsm)
	{
		// The wait is longer when a tutorial is pending, using uiReadyWaitSecWhenTutorial instead
		// of uiReadyWaitSec.
		if(_uiRoot != null)
		{
			_uiRoot.startStageTextAnimation();
		}

		DefineManager			defMgr			= SingletonBase<DefineManager>.getInstance();
		BattleDefData			battleDef		= defMgr.battleDef;
		_tmpTimer.init(_tutorialData != null ? battleDef.uiReadyWaitSecWhenTutorial : battleDef.uiReadyWaitSec);

		// setupBattle runs after the stage text animation is started.
		setupBattle();
	}

	/// <summary>
	/// Leaves only when the ready timer has run out and the UI reports its opening animator as
	/// displayed, then goes to the tutorial or straight to PRE_PLAY.
	/// </summary>
	private FsmSystem.ACTION execStart(FsmSystem fsm)
	{
		update2PState();

		battleCamera.update();

		// UIの準備時間終了チェック.
		_tmpTimer.update();
		if(_tmpTimer.timer <= 0f
			&& _uiRoot != null
			&& _uiRoot.isDispOpeningUIAnimator)
		{
			//チュートリアルデータがあるかないか
			//ないなら通常のプレイステートへ
			//あるならチュートリアルステートへ
			if(_tutorialData != null)
			{
				fsm.setState(STATE.TUTORIAL);
			}
			else
			{
				fsm.setState(STATE.PRE_PLAY);
			}
		}

		return FsmSystem.ACTION.END;
	}

	private void entryTutorial(FsmSystem fsm)
	{
		// Without tutorial data or UI, the tutorial is skipped at once by moving to the next
		// state, PRE_PLAY.
		if(_tutorialData == null
			|| _uiRoot == null)
		{
			fsm.next();
		}
		else
		{
			ResourceManager	resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
			Sprite sprite = resourceManager.getAsset<Sprite>(comResHdl, _tutorialData.imageName);
			_uiRoot.openTutorialWindow(sprite, _tutorialData.localeKey);

			// The window must stay up for at least 0.2 seconds before input can close it, so a
			// button already held at entry does not dismiss it.
			_tutorialTimer = DISP_TUTORIAL_MIN_TIME;
		}
	}

	private FsmSystem.ACTION execTutorial(FsmSystem fsm)
	{
		update2PState();

		// The minimum display time counts down with TimeAdapter's delta, like the camera timers.
		_tutorialTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if(_tutorialTimer > 0f)
		{
			return FsmSystem.ACTION.END;
		}

		if(_uiRoot != null)
		{
			GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

			for(int i = 0; i < gameSceneMgr.param.playerCount - gameSceneMgr.param.npcCount; i++)	//NPCを除くだけなら、（player数 - NPC数）でも行ける
			{
				// Any human pad's submit or cancel closes the window; the loop covers pads 0 to
				// playerCount minus npcCount minus 1.
				if(UIUtility.isInputSubmit(i) || UIUtility.isInputCancel(i))
				{
					_uiRoot.closeTutorialWindow();
					break;
				}
			}

			// Waits for the UI to finish closing before play starts.
			if(_uiRoot.isDispTutorial)
			{
				return FsmSystem.ACTION.END;
			}
		}

		fsm.next();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Clearing the data ensures the tutorial shows once; entrySetupInfo sets it again on a reload
	/// only if the next stage has one due.
	/// </summary>
	private void exitTutorial(FsmSystem fsm)
	{
		//チュートリアルの情報は消す
		_tutorialData = null;
	}

	//----------------------------------------------------------------------------------------------
	// 【生成後】：プレイ直前に呼ばれる演出とかに使う
	//----------------------------------------------------------------------------------------------
	private FsmSystem.ACTION execPrePlay( FsmSystem fsm)
	{
		// Starts the robot boss and plays the NPC boss's battle-start voice, then moves on to
		// PLAY.
		StoryMapInfoTypedef.APPEAR_BOSS_TYPE bossType = StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NONE;
		if(_storyMapInfo != null)
		{
			bossType = _storyMapInfo.appearBossType;
		}

		if(bossType == StoryMapInfoTypedef.APPEAR_BOSS_TYPE.ROBOT)
		{
			_bossRobot.start();
		}

		// Only the first NPC speaks; story stages create at most one NPC in entryPostCreate.
		if(_npc.npcCount > 0)
		{
			//NPCボイス.
			NPC npc = _npc.getNPC(0);
			if(npc != null && npc.player != null)
			{
				npc.player.playVoice(Player.VOICE_TYPE.BATTLE_START);
			}
		}

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	//----------------------------------------------------------------------------------------------
	// 【プレイ】：ゲームプレイ中.
	//----------------------------------------------------------------------------------------------
	private void entryPlay( FsmSystem fsm)
	{
		// Controllers are told the battle has started; exitPlay tells them it ended, on every way
		// out of PLAY, including pause.
		notifyStartBattleToControllers();

		if(_uiRoot != null)
		{
			_uiRoot.changeMainState();
		}

		update2PState();
	}

	/// <summary>
	/// Per-frame order: pause request, battle update with game-over check, camera step, goal
	/// reached, timer, UI counter, goal open. A goal reached this frame wins over the timer and
	/// open checks below.
	/// </summary>
	private FsmSystem.ACTION execPlay( FsmSystem fsm)
	{
		update2PState();

		// The pause request comes from the UI, and the pause canvas is activated before the state
		// change.
		if(_uiRoot.isPause)
		{
			_uiRoot.setPauseCanvaseActive(true);
			fsm.setState(STATE.PAUSE);

			return FsmSystem.ACTION.END;
		}

		// 死亡チェック.
		if(updateBattle())
		{
			// updateBattle returns true only when no human is alive and no resurrection is left.
			fsm.setState(STATE.DEAD);
			return FsmSystem.ACTION.END;
		}

		// カメラパラメータ更新.
		updateCameraParam();

		// ゴールチェック.
		if(_goal.isGoaled)
		{
			//クリア.
			fsm.setState(STATE.CLEAR);
			return FsmSystem.ACTION.END;
		}

		// ゲームタイマー.
		_timer.update();

		// 残り時間を表示させる.
		_uiRoot.count(_openGoalCondition.remainingValue);

		// ゴール解放チェック.
		if(!_goal.isOpend)
		{
			// The goal stays closed until the condition reports enabled, and is opened only once.
			if(checkOpenGoal())
			{
				_goal.open();
			}
		}

		return FsmSystem.ACTION.END;
	}

	private void exitPlay(FsmSystem fsm)
	{
		notifyEndBattleToControllers();
	}

	//----------------------------------------------------------------------------------------------
	// 【プレイ】：ゲームクリア
	//----------------------------------------------------------------------------------------------
	private void entryClear(FsmSystem fsm)
	{
		// Starts the result: freezes the blocks into result mode, plays the goal UI, frames the
		// goal and starts the result wait. It then works out the next scene, saves progress and
		// hands surviving humans to automatic control.
		GameSceneManager		gameSceneMgr	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		StoryManager			storyMgr		= SingletonBase<StoryManager>.getInstance();
		CharacterDataManager	charaDataMgr	= SingletonBase<CharacterDataManager>.getInstance();
		MapDataManager			mapDataMgr		= SingletonBase<MapDataManager>.getInstance();

		// Blocks switch to result mode first, before the result UI starts.
		block.startResult();

		if( _uiRoot != null )
		{
			_uiRoot.startGoalTextAnimation();
			_uiRoot.changeWaitState();
			_uiRoot.resetCameraIndicator();
		}

		DefineManager defMgr	= SingletonBase<DefineManager>.getInstance();
		BattleDefData	battleDefData = defMgr.battleDef;

		// execResult waits for this timer before leaving.
		_tmpTimer.init(battleDefData.storyResultWaitTime);

		// The result preset frames only the goal.
		setCameraSettings(_resultCameraParams);

		//リザルトにいく前みとのキャラ情計報が一致しない場合がある.
		//あくまでプレイヤーであるかコンピューターであるか等の情報だが最新にしておく.
		resetCharacterParams();

		// resetCharacterParams has already updated gameSceneMgr.param, which initToNext receives
		// along with the other managers.
		_tmpNextSceneName = StoryUtility.initToNext(gameSceneMgr, storyMgr, mapDataMgr, charaDataMgr, true);
		if(_tmpNextSceneName == "StoryBattle")
		{
			// If a second pad joined during this stage, slot 1 becomes a human player and the flow
			// goes through "StageSetup" instead of reloading in place.
			if(_secondPlayerState == SECOND_PLAYER_STATE.ENTRY)
			{
				gameSceneMgr.param.characterParams[1].controlType = BattleDef.CONTROL_TYPE.PLAYER;
				_tmpNextSceneName = "StageSetup";
			}
		}

		//クリア情報を送る
		save(storyMgr.worldId, storyMgr.storyFlowId);

		//クリアしたら最後にコマンドコントロールを辞める
		for(int i = 0 ; i < player.playerMax ; ++i)
		{
			if(_npc.isNpc(i))
			{
				continue;
			}

			// Dead, missing or already entrusted players are skipped.
			Player plyPlayer = player.getPlayer(i);
			if(plyPlayer == null || plyPlayer.isDead || plyPlayer.isEntrust)
			{
				continue;
			}
			// 先に指示中を解除して、デフォルト指示にする.
			plyPlayer.startEntrust(true);
		}
	}
	//----------------------------------------------------------------------------------------------
	// 【プレイ】：ゲームオーバー
	//----------------------------------------------------------------------------------------------
	private void entryDead(FsmSystem fsm)
	{
		// 死亡状態のプレイヤーを探す.
		int maxPlayer = player.playerMax;
		// Falls back to slot 0 when no human is found dying.
		int playerIndex = 0;
		for(int i = 0; i < maxPlayer; i++)
		{
			if(_npc.isNpc(i))
			{
				continue;
			}

			Player player = this.player.getPlayer(i);
			if(player == null)
			{
				continue;
			}
			// The first dying human gets control of the game-over UI.
			if(player.isDying)
			{
				playerIndex = i;
				break;
			}
		}

		if(_uiRoot != null)
		{
			_uiRoot.startDeadTextAnimation();
			_uiRoot.changeWaitState();
			_uiRoot.setUiControlPlayer(playerIndex);
		}

		// Cleared so that leaving DEAD without toContinue pops the BGM in exitDead.
		_isContinue = false;

		// プレイヤー個人がやられたときのサウンド.
		playSe(SE.GAME_OVER);

		//ジングルは直接鳴らす.
		//リトライの場合はBGMを再開するだけです.
		//配列になかったので直接知っているので.
		SoundManager	soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		// Stops the BGM before the jingle starts; exitDead resumes or pops it depending on
		// _isContinue.
		soundMgr.stopBGM(GAME_OVER_JINGLE_STOP_FADE);
		// The id is kept so exitDead can fade the jingle out.
		_gameOverJingleId = soundMgr.play(SE.GAME_OVER_JINGLE, -1f);
	}

	private FsmSystem.ACTION execDead(FsmSystem fsm)
	{
		// Opens the continue dialog once the dead text is shown, pausing the world. While the
		// dialog is open nothing updates; after it closes without leaving DEAD, the world keeps
		// updating with no battle input.
		update2PState();

		// 「コンティニュー」ダイアログをダイアログ表示.
		if( _uiRoot != null 
			&& !_uiRoot.isDispContinueDialog
			&& _uiRoot.isDeadTextState(StoryBattleUI.UI_ANIMATOR_HASH.DISP))
		{
			// pause stops the enemy, boss and escort controllers along with the base class before
			// the dialog opens.
			pause();

			SaveDataManager	saveDataMgr		= SingletonBaseWithGameObject<SaveDataManager>.getInstance();
			StoryManager		storyMgr		= SingletonBase<StoryManager>.getInstance();

			byte			worldId			= _storyMapInfo.worldId;
			StoryInfoDataTable.StoryInfoData storyData = storyMgr.getStoryInfoData(worldId);
			uint					haveGem		= saveDataMgr.systemData.getGems();
			// The cost drops to 0 once continueCount reaches noGemContinueNum, unless that number
			// is INVALID_CONTINUE_NUM. For example, with a cost of 10, a free threshold of 3 and 3
			// continues already used, this continue is free.
			_continueGem = storyData.continueGem;
			//コンティニュー回数が規定数以上であればコンティニューに必要なGEMは0にします.
			if(storyData.noGemContinueNum != INVALID_CONTINUE_NUM
				&& saveDataMgr.storyData.continueCount >= storyData.noGemContinueNum)
			{
				_continueGem = 0;
			}
			// Continuing is offered only when the owned gems cover the cost; with 8 gems and a
			// cost of 10 it is not.
			bool					isContinueable	= true;
			if(haveGem < _continueGem)
			{
				isContinueable = false;
			}
			uint					nextGem			= haveGem - _continueGem;

			// The dialog receives owned gems, gems after payment, the cost and whether continuing
			// is allowed.
			_uiRoot.initContinueDialog(haveGem, nextGem, _continueGem, isContinueable);
			_uiRoot.openContinueDialog();
			_uiRoot.setGemActive();
		}

		// コンティニューダイアログを表示中はゲーム更新を行わない.
		if(_uiRoot != null && _uiRoot.isDispContinueDialog)
		{
			return FsmSystem.ACTION.END;
		}

		// Same controller order as updateBattle, but without battle input, automatic resurrection
		// or goal checks.
		_influenceMap.update();
		_npc.update();

		block.update();
		instant.update();
		item.update();
		bomb.update();
		fire.update();
		if(_fireCollision != null)
		{
			_fireCollision.update();
		}
		_enemy.update();
		player.update();
		_bossRobot.update();

		// カメラを動かす.
		battleCamera.update();

		return FsmSystem.ACTION.END;
	}

	private void exitDead(FsmSystem fsm)
	{
		// Fades out the jingle started in entryDead.
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		soundMgr.stop(_gameOverJingleId, GAME_OVER_JINGLE_STOP_FADE);
		_gameOverJingleId = SoundManager.INVALID_ID;

		// リトライしない場合はストーリーBGMを止める.
		// コンテニュー画面を経由して、リトライする場合は初期化直前ぐらいにポップする.
		if(!_isContinue)
		{
			// BGM終了(ストーリーシーンを終了する際に終わるようにしている)
			SingletonBaseWithGameObject<SoundManager>.getInstance().popBGM(false, GAME_OVER_JINGLE_STOP_FADE);
		}
		else
		{
			// A continue resumes the BGM stopped in entryDead rather than popping it.
			SingletonBaseWithGameObject<SoundManager>.getInstance().restartBGM(GAME_OVER_JINGLE_STOP_FADE);
		}
	}


	//----------------------------------------------------------------------------------------------
	// 【プレイ】：タイムアップ
	//----------------------------------------------------------------------------------------------
	private void entryTimeIsUp(FsmSystem fsm)
	{
		// Shows the time-up text, waits 5 seconds and then leaves for "Title" through execResult.
		_uiRoot.startTimeupTextAnimation();
		_tmpTimer.init(5f);
		_tmpNextSceneName = "Title";
	}

	//----------------------------------------------------------------------------------------------
	// 【プレイ】：リザルト
	//----------------------------------------------------------------------------------------------
	private FsmSystem.ACTION execResult(FsmSystem fsm)
	{
		// Shared by CLEAR, TIME_IS_UP and MOVE_TO_NEXT_SCENE. The world keeps animating without
		// input until the result timer is done, any save has finished, and the goal UI has closed.
		// It then reloads in place for "StoryBattle", or otherwise moves to the stored scene.
		block.update();
		instant.update();
		item.update();
		bomb.update();
		fire.update();
		if(_fireCollision != null)
		{
			_fireCollision.update();
		}
		_enemy.update();
		player.update();
		_bossRobot.update();

		battleCamera.update();

		_goal.update();

		_tmpTimer.update();
		//タイマーが0よりある または　セーブの通信中は更新を抜ける
		SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		// A save started by save or startSave must finish before the scene may change.
		if(_tmpTimer.timer > 0 || saveMgr.isWorking)
		{
			return FsmSystem.ACTION.END;
		}

		//UIが終わるまでは待つ
		if(_uiRoot != null
			&& _uiRoot.isAppearGoalUIAnimator)
		{
			return FsmSystem.ACTION.END;
		}

		// Both branches end the goal; a reload goes through PRE_RE_INIT.
		if(_tmpNextSceneName == "StoryBattle")	//次もストーリーバトルなら.
		{
			// リロード.
			fsm.setState(STATE.PRE_RE_INIT);

			// ゴールの終了.
			_goal.end();
		}
		else if(moveScene(_tmpNextSceneName, false))
		{
			// If moveScene returns false, nothing changes and the call is retried next frame.
			_fsm.setState(STATE.MOVE_SCENE);

			// ゴールの終了.
			_goal.end();

			_uiRoot.setUiControlPlayer(0);
		}

		return FsmSystem.ACTION.END;
	}

	private void entryPause(FsmSystem fsm)
	{
		// Pause and resume are paired through entry and exit, so every way out of PAUSE resumes
		// the controllers.
		pause();
	}

	private FsmSystem.ACTION execPause(FsmSystem fsm)
	{
		// Play resumes once the UI has cleared its pause flag, with the pause canvas turned off
		// first.
		if(!_uiRoot.isPause)
		{
			_uiRoot.setPauseCanvaseActive(false);

			fsm.setState(STATE.PLAY);
		}

		return FsmSystem.ACTION.END;
	}

	private void exitPause(FsmSystem fsm)
	{
		// resume restarts the base, enemy, boss and escort controllers paused in entryPause.
		resume();
	}

	private void entryContinue(FsmSystem fsm)
	{
		// Takes the continue: it re-checks the gem cost, counts the continue, restores stock,
		// takes the gems, and restarts every human at their own start point with respawn
		// invincibility before resuming.
		SaveDataManager	saveDataMgr		= SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		StoryManager		storyMgr		= SingletonBase<StoryManager>.getInstance();

		byte			worldId			= _storyMapInfo.worldId;
		uint					haveGem			= saveDataMgr.systemData.getGems();

		//万が一所持していない場合にやられたときのカバー
		if(haveGem < _continueGem)
		{
			// Returning to DEAD runs entryDead again, which replays the game-over sound and
			// reopens the dialog flow.
			fsm.setState(STATE.DEAD);
			return;
		}

		//コンティニューご保険:コンティニュー回数をカウントアップ.
		saveDataMgr.storyData.continueCount++;
		//保持していないプレイヤーストック設定を取得しなおす.
		storyMgr.initPlayerStockNum(worldId);

		//UIの再設定.
		if( _uiRoot != null)
		{
			_uiRoot.decreaseGem(haveGem, _continueGem);
			_uiRoot.setPlayerStockText(storyMgr.playerStockNum);
		}

		// Marking system data changed makes the next startSave a full save, so the gem spend is
		// written.
		saveDataMgr.systemData.subGems(_continueGem);
		_isChangedSystemData = true;

		//プレイヤーを復帰させる.
		//プレイヤーが死亡した際にコンティニューする場合.
		//プレイヤー格納リストが破棄されているので(復活時に利用するため)復活させる.
		RuntimeMapData.PlayerStartPointData[] startPoints = mapData.playerStartPointDatas;
		// Each restarted player gets the respawn invincibility time.
		float invincibilityTime	= SingletonBase<DefineManager>.getInstance().playerDef.respawnInvincibleTime;
		for(int i = 0 ; i < player.playerMax ; ++i)
		{
			if(_npc.isNpc(i))
			{
				continue;
			}

			Player plyPlayer = player.getPlayer(i);
			if(plyPlayer == null)
			{
				continue;
			}
			// Unlike entrySetupInfo, start points here are taken by slot index i, not compacted
			// over living players.
			plyPlayer.reset(false, false, false, false);
			// Every human slot is reset and started, alive or dead, so all humans begin the
			// continued play together.
			plyPlayer.start(startPoints[i].index, startPoints[i].direction, invincibilityTime, true);
		}

		//プレイヤーのアレイも初期化
		for(int i = 0; i < _isDeadPlayers.Length; ++i)
		{
			_isDeadPlayers[i] = false;
		}

		// Resumes the controllers paused when the dialog opened in execDead.
		resume();

		//元のステートへ
		if(_uiRoot != null)
		{
			_uiRoot.changeMainState();
		}
	}

	private FsmSystem.ACTION execContinue(FsmSystem fsm)
	{
		// Goes to PLAY one frame after the entry has restarted the players.
		fsm.setState(STATE.PLAY);

		return FsmSystem.ACTION.END;
	}

	private void exitContinue(FsmSystem fsm)
	{

	}

	private void entryPreReInit(FsmSystem fsm)
	{
		GameSceneManager		gameSceneMgr	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// Starts a 0.5 second fade-out; execPreReInit and execReInit wait for it to end.
		gameSceneMgr.close(SceneTransition.TransitionType.FADE, 0.5f, false);

	}
	/// <summary>
	/// Keeps the world moving without input while the fade runs, then ends entrusted players' final
	/// animations before the stage is torn down.
	/// </summary>
	private FsmSystem.ACTION execPreReInit(FsmSystem fsm)
	{
		GameSceneManager		gameSceneMgr	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		//シーン切り替え用のフェードが終わったら.
		if(gameSceneMgr.isFade)
		{
			// While isFade reports true, only the world updates and the state does not change.
			block.update();
			instant.update();
			item.update();
			bomb.update();
			fire.update();
			if(_fireCollision != null)
			{
				_fireCollision.update();
			}
			_enemy.update();
			player.update();
			_bossRobot.update();

			return FsmSystem.ACTION.END;
		}

		//この時点で先にエントラストの終了処理を送る
		//遅かったので先出しする
		for(int i = 0; i < 8; ++i)
		{
			// All eight slots are checked; only entrusted players get the call.
			Player plyPlayer = player.getPlayer(i);
			if(plyPlayer == null || !plyPlayer.isEntrust)
			{
				continue;
			}

			plyPlayer.endTerminalAnimWhileEntruct();
		}

		// RE_INIT runs once the fade has ended, which is checked again in execReInit.
		fsm.setState(STATE.RE_INIT);

		return FsmSystem.ACTION.END;
	}

	private void entryReInit(FsmSystem fsm)
	{
		//保留.
	}

	/// <summary>
	/// Tears the finished stage down and re-inits players, NPC and goal for the stage named in the
	/// scene parameters. It chooses whether the environment scene must be unloaded, and releases
	/// the old boss handles.
	/// </summary>
	private FsmSystem.ACTION execReInit(FsmSystem fsm)
	{
		GameSceneManager		gameSceneMgr	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		//シーン切り替え用のフェードが終わったら.
		if(gameSceneMgr.isFade)
		{
			return FsmSystem.ACTION.END;
		}

		// A dummy camera is kept active until exitReInitPostCreate, while the stage cameras are
		// rebuilt.
		setDummyCameraActive(true);

		//ロード画面再表示.
		gameSceneMgr.setActiveLoadingIcon(true);

		if(_uiRoot != null)
		{
			//ストーリー名コール
			_uiRoot.resetStageTextAnimation();
			//ゴールコール
			_uiRoot.resetGoalTextAnimation();
			//UI情報のリセット
			_uiRoot.resetStageInfo();
			//カメラインジケータのリセット
			_uiRoot.resetCameraIndicator();
		}

		MapDataManager			mapDataMgr				= SingletonBase<MapDataManager>.getInstance();
		// The scene parameters already name the next stage here, and the map info is read from
		// them again.
		_storyMapInfo = mapDataMgr.getStoryMapInfo(gameSceneMgr.param.mapParam.storyMapId);
		if(_storyMapInfo == null)
		{
			fsm.setState(STATE.MOVE_TO_NEXT_SCENE);
			return FsmSystem.ACTION.END;
		}
		// When the environment pack and file are unchanged, the unload state is skipped and
		// loading starts directly.
		if(envSceneInfo.isEqual(_storyMapInfo.envPackName, _storyMapInfo.envFileName))
		{
			fsm.setState(STATE.RE_INIT_LOAD_1ST);
		}
		else
		{
			fsm.setState(STATE.RE_INIT_UNLOAD_ENV_SCENE);
		}

		// プレイヤー情報をクリア.
		ContentManager			contentMgr		= SingletonBaseWithGameObject<ContentManager>.getInstance();

		// リソース返却だけはプレイヤーごとに行う
		for(int i = 0; i < player.playerMax; ++i)
		{
			// Each player returns its effects and model to ContentManager before player.destroy
			// below drops the players.
			Player plyPlayer = player.getPlayer(i);
			if(plyPlayer == null)
			{
				continue;
			}

			// BOSS対戦終了（これは復讐カートリソース返却のため、プレイヤークラスから復讐カートクラスを切り離すのに必要）
			plyPlayer.resetBossRobotBattle();

			// プレイヤーのリソースを返却.
			contentMgr.returnPlayerEffects(plyPlayer.detachEffects());
			contentMgr.returnCharacterModel(plyPlayer.detachModel());
		}

		// ボマーにもBOSS戦終了を通知する.
		bomb.resetBossRobotBattle();

		// 画面管理をクリアする.
		instant.reset();

		// メモリ上にあるもの.
		block.destroy();
		// Teardown covers blocks, items, bombs, fire, players, NPCs, escort targets, enemies,
		// goals and the influence map. The explosion listener is cleared because the fire
		// collision controller belonged to the old boss.
		item.removeAll();
		item.resetAll();
		bomb.resetAll();
		fire.resetAll();
		// Passing null removes the old boss's fire collision controller from the fire controller.
		fire.registerExplosionListner(null);
		player.destroy();
		_npc.destroy();
		_escortTarget.resetAll();
		_enemy.resetAll();
		_goal.destroy();
		_escortTargetGoal.destroy();
		_influenceMap.destory();
		// A new condition is built in entryPostCreate; until then checkOpenGoal would see null.
		_openGoalCondition = null;

		// プレイヤーのインデックスとキャラクターデータを設定.初期化前に行う.
		int npcCount = gameSceneMgr.param.npcCount;	//NPC数.
		MoveSceneParam.CharacterParam[] charcterParams = gameSceneMgr.param.characterParams;

		initPlayerIndices();

		// Same COM slot scan as entryInit, run again because resetCharacterParams may have changed
		// the slots.
		int[] maxplayIndex = new int[npcCount];
		int npcIndex = 0;

		for(int i = 0 ; i < 8 ; ++i)
		{
			switch(charcterParams[i].controlType)
			{	
			case BattleDef.CONTROL_TYPE.COM:
				maxplayIndex[npcIndex] = i;
				npcIndex++;
				break;
			}
		}

		PlayerController.Controllers plyController = new PlayerController.Controllers();
		plyController.instantCtrl	= instant;
		plyController.bombCtrl		= bomb;
		plyController.enemyCtrl		= enemy;
		plyController.playerItemDropCtrl = null;
		plyController.itemCtrl			= item;
		plyController.fireCtrl		= fire;

		// Players and NPC are re-inited before any map data is unloaded and reloaded.
		player.init(map, plyController, playerIndices, new Player.IChangeParamsListener[] { this }, new Player.IActionListener[] { this }, PlayerController.SCENE_TYPE.STORY, 0, false);
		_npc.init(map, _influenceMap, player, null, null, maxplayIndex);
		_goal.init(map, player, battleCamera, _storyMapInfo, _escortTargetGoal);

		// The old map data is released here; entryReInitLoad1st starts loading the new one.
		unloadMapData();

		// Boss records from the old stage are cleared so the next stage cannot reuse them.
		_bossNpcData = null;
		_bossRobotData = null;
		_bossRobotDefData = null;
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// ボス.
		if(_bossDefHdl != null)
		{
			// Boss handles are released here and loaded again in entryReInitLoad1st only if the
			// new stage has a boss.
			resourceManager.unload(_bossDefHdl);
			_bossDefHdl = null;
		}
		if(_bossResHdl != null)
		{
			resourceManager.unload(_bossResHdl);
			_bossResHdl = null;
		}

		return FsmSystem.ACTION.END;
	}

	private void entryReInitUnloadEnvScene(FsmSystem fsm)
	{
		// execReInitUnloadEnvScene polls the unload that starts here.
		startUnloadEnvScene();
	}

	/// <summary>
	/// Waits until the old environment scene is gone, finishes the unload, then moves to
	/// RE_INIT_LOAD_1ST.
	/// </summary>
	private FsmSystem.ACTION execReInitUnloadEnvScene(FsmSystem fsm)
	{
		//下準備が無い場合は落ちる.
		if(!isUnloadedEnvScene())
		{
			return FsmSystem.ACTION.END;
		}

		// endUnloadEnvScene runs once the unload reports done, before the next load starts.
		endUnloadEnvScene();
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryReInitLoad1st(FsmSystem fsm)
	{
		// Starts the first load group: map data, normal and pinch BGM, characters, boss packs for
		// the new boss type, and the environment scene unless it is still loaded.
		GameSceneManager		gameSceneMgr	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		if(_storyMapInfo == null)
		{
			fsm.setState(STATE.MOVE_TO_NEXT_SCENE);
			return;
		}

		//マップだけ.
		startLoadMapData(_storyMapInfo.mapPackName, _storyMapInfo.mapFileName);

		//DEFAULTのBGM.
		AbstractBattleSceneBase.BgmInfo normalBgmInfo		= new AbstractBattleSceneBase.BgmInfo();
		normalBgmInfo.packName	= _storyMapInfo.normalBgmPackName;
		normalBgmInfo.fileName	= _storyMapInfo.normalBgmFileName;

		AbstractBattleSceneBase.BgmInfo pinchBgmInfo		= new AbstractBattleSceneBase.BgmInfo();
		pinchBgmInfo.packName	= _storyMapInfo.pinchBgmPackName;
		pinchBgmInfo.fileName	= _storyMapInfo.pinchBgmFileName;

		// BGM pack and file names come from the new map info.
		reloadBgm(true, false, normalBgmInfo, pinchBgmInfo);

		//キャラクタの呼び出し
		reloadCharacters();

		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		//ボス.
		switch(_storyMapInfo.appearBossType)
		{
		case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NONE:
			break;
		case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NPC:
			_bossDefHdl = resourceManager.load("define/define_boss_npc_pack");
			break;
		case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.ROBOT:
			_bossResHdl = resourceManager.load(_storyMapInfo.bossPackName);
			_bossDefHdl = resourceManager.load("define/define_boss_robot_pack");
			break;
		default:
			break;
		}

		//アンロード途中なければ呼び出しておく.
		if(!isLoadedEnvScene())
		{
			startLoadEnvScene(_storyMapInfo.envPackName, _storyMapInfo.envFileName);
		}
	}

	/// <summary>
	/// Proceeds only when map data, sound packs, characters, environment scene and any boss handles
	/// are loaded; it then finishes the map and environment loads.
	/// </summary>
	private FsmSystem.ACTION execReInitLoad1st(FsmSystem fsm)
	{
		if(!isLoadedMapData()
			|| !isLoadedSoundPacks()
			|| !isLoadecCharacters()
			|| !isLoadedEnvScene())
		{
			return FsmSystem.ACTION.END;
		}

		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		if(_bossDefHdl	!= null && !resourceManager.isLoaded(_bossDefHdl))
		{
			return FsmSystem.ACTION.END;
		}
		if(_bossResHdl != null	&& !resourceManager.isLoaded(_bossResHdl))
		{
			return FsmSystem.ACTION.END;
		}

		// endLoadMapData makes mapData readable by entryReInitLoad2nd, which reads its enemy list.
		endLoadMapData();
		endLoadEnvScene();
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Rebuilds enemy resources and sound packs for the new stage, reusing whatever matches the old
	/// ones. It also reloads map resources when they change, and always reloads statues.
	/// </summary>
	private void entryReInitLoad2nd(FsmSystem fsm)
	{
		if(mapData == null)
		{
			return;
		}

		if(_enemyDataTable == null)
		{
			return;
		}

		ResourceManager		resourceManager	= SingletonBaseWithGameObject<ResourceManager>.getInstance();
		StoryManager		storyMgr		= SingletonBase<StoryManager>.getInstance();
		SoundManager		soundMgr		= SingletonBaseWithGameObject<SoundManager>.getInstance();

		// The old pack names are kept so they can be reused or unloaded; packNumToUnload counts
		// the ones still to be unloaded.
		string[]			oldSePacks		= _loadingSePacks;
		// Starts at the old pack count and drops by one for every pack reused below.
		int					packNumToUnload	= (oldSePacks != null) ? oldSePacks.Length : 0;

		DifficultyDataTable.DifficultyData difficultyData	= storyMgr.curDifficultyData;
		if( difficultyData != null && _bossResHdl != null )
		{
			_bossRobotData = resourceManager.getAsset<BossRobotData>(_bossResHdl, _storyMapInfo.bossFileName + difficultyData.fileNameSuffix);
		}

		//各データの作成.
		int loadingPackNum = 0;
		string[] enemyNames = mapData.useEnemyList;
		if(enemyNames != null)
		{
			loadingPackNum += enemyNames.Length;
		}

		// ロボット用.
		int robotPackIndex = loadingPackNum;
		if(_bossRobotData != null && !string.IsNullOrEmpty(_bossRobotData.soundAssetBundleName))
		{
			loadingPackNum++;
		}

		if(loadingPackNum > 0)
		{
			// The array is rebuilt with the enemy slots first and the robot's sound slot last, the
			// same layout as in entryLoadUnit.
			_loadingSePacks = new string[loadingPackNum];
		}

		// 敵リソース.
		ResourceInfo[] oldEnemyResInfos = _enemyResInfos;
		// A map with no enemy list gets an empty array, as the first load allows such maps.
		_enemyResInfos	= new ResourceInfo[enemyNames != null ? enemyNames.Length : 0];
		// Reuses an old model handle when the pack and file match, and starts a new load
		// otherwise.
		for(int i = 0; i < _enemyResInfos.Length; i++)
		{
			string enemyName = enemyNames[i];
			EnemyDataTable.EnemyData enemyData	= _enemyDataTable.findByName(enemyName);
			if(enemyData == null)
			{
				continue;
			}

			string modelPackName	= enemyData.modelPackName;
			string modelFileName	= enemyData.modelFileName;
			int oldinfoIndex		= -1;
			if(oldEnemyResInfos != null)
			{
				// The match needs both the pack name and the file name.
				oldinfoIndex = System.Array.FindIndex(oldEnemyResInfos, (ResourceInfo info) => { return ( info.packName == modelPackName && info.fileName == modelFileName ); } );
			}
			if(oldEnemyResInfos != null && ArrayExtension.isValidIndex(oldEnemyResInfos, oldinfoIndex))
			{
				//リソースの再利用.
				_enemyResInfos[i] = oldEnemyResInfos[oldinfoIndex];
				// Resetting the old entry after moving it keeps the release loop below from
				// unloading the reused handle.
				oldEnemyResInfos[oldinfoIndex].reset();
			}
			else
			{
				_enemyResInfos[i].packName	= modelPackName;
				_enemyResInfos[i].fileName	= modelFileName;
				_enemyResInfos[i].resHdl	= resourceManager.load(modelPackName);
			}

			//新しいSEパック.
			string newSePack = enemyData.sePackName;
			oldinfoIndex = -1;
			if(oldSePacks != null)
			{
				// An old SE pack with the same name is reused instead of being loaded again.
				oldinfoIndex = System.Array.FindIndex(oldSePacks, (string name) => { return ( name == newSePack ); } );
			}
			if(oldSePacks != null && ArrayExtension.isValidIndex(oldSePacks, oldinfoIndex))
			{
				//SEパック再利用.
				_loadingSePacks[i] = oldSePacks[oldinfoIndex];
				// Blanking the old slot means each old pack is reused at most once. It also leaves
				// the name out of the unload list; a second enemy with the same pack name takes
				// the new-name branch.
				oldSePacks[oldinfoIndex] = string.Empty;			//使い回す場合は後に入れない.
				// For example, old packs {a, b} and new enemies needing {b, c}: b is reused, old
				// becomes {a, ""}, and the count drops from 2 to 1, so only a is unloaded.
				packNumToUnload--;
			}
			else
			{
				_loadingSePacks[i] = newSePack;
			}
		}

		// ロボットの音.
		if(	_loadingSePacks != null
			&& _bossRobotData != null
			&& !string.IsNullOrEmpty(_bossRobotData.soundAssetBundleName)
			&& ArrayExtension.isValidIndex(_loadingSePacks, robotPackIndex))
		{
			_loadingSePacks[robotPackIndex] = _bossRobotData.soundAssetBundleName;
		}

		//敵リソースの破棄.
		if(oldEnemyResInfos != null)
		{
			// Only handles that were not moved above remain here, and each is unloaded.
			for(int i = 0; i < oldEnemyResInfos.Length; i++)
			{
				IHandle hdl = oldEnemyResInfos[i].resHdl;
				if(hdl == null)
				{
					continue;
				}

				resourceManager.unload(hdl);
				oldEnemyResInfos[i].reset();
			}
		}

		//SEパックの破棄.
		if(oldSePacks != null && packNumToUnload > 0)
		{
			// The unload list is packed tightly: blank or null names are skipped, and the
			// remaining old names go into tmpNames in order.
			string[] tmpNames = new string[packNumToUnload];
			int addIndex = 0;
			int tmpNameIndex = 0;
			for(; addIndex < oldSePacks.Length; addIndex++)
			{
				if(string.IsNullOrEmpty(oldSePacks[addIndex]))
				{
					continue;
				}

				tmpNames[tmpNameIndex++] = oldSePacks[addIndex];
			}
			// Old packs are unloaded before the new list is loaded.
			soundMgr.unloadPacks(tmpNames);
		}

		// 敵.
		if(_loadingSePacks != null)
		{
			// The whole new list, reused names included, is passed to loadPacks.
			soundMgr.loadPacks(_loadingSePacks);
		}

		//マップリソース
		string newMapResPackName	= mapData.mapResourcePackName;
		string newMapResFileName	= mapData.mapResourceFileName;
		// Map resources and blocks are reloaded only when the map resource pack or file changes;
		// otherwise the loaded ones stay.
		if(	mapResDataInfo.packName != newMapResPackName
			|| mapResDataInfo.fileName != newMapResFileName)
		{
			unloadMapResData();
			unloadBlocks();
			startLoadMapResData(newMapResPackName, newMapResFileName);
		}

		// Statues are unloaded and reloaded on every stage change.
		unloadStatues();
		startLoadStatues();
	}

	/// <summary>
	/// Waits for enemies, sound packs, map resources and statues before moving to the block load.
	/// </summary>
	private FsmSystem.ACTION execReInitLoad2nd(FsmSystem fsm)
	{
		if(	!isLoadedEnemies()
			|| !isLoadedSoundPacks()
			|| !isLoadedMapResData()
			|| !isLoadedStatues())
		{
			return FsmSystem.ACTION.END;
		}

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Blocks are loaded only if they are not already present, for example when the map resources
	/// did not change.
	/// </summary>
	private void entryReInitLoad3rd(FsmSystem fsm)
	{
		if(!isLoadedBlocks())
		{
			startLoadBlocks();
		}
	}

	/// <summary>
	/// Moves on to RE_INIT_PRE_CREATE once the blocks are loaded.
	/// </summary>
	private FsmSystem.ACTION execReInitLoad3rd(FsmSystem fsm)
	{
		if(!isLoadedBlocks())
		{
			return FsmSystem.ACTION.END;
		}

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Reload counterpart of execPreCreate. It also passes the new item infos to the item
	/// controller, then reroutes the create states so the unit state ends in RE_INIT_POST_CREATE,
	/// and jumps to the block table state by name.
	/// </summary>
	private FsmSystem.ACTION execReInitPreCreate(FsmSystem fsm)
	{
		AbstractCreateBattleState.Controllers	createControllers = new AbstractCreateBattleState.Controllers();
			createControllers.map		= map;
			createControllers.player	= player;
			createControllers.block		= block;
			createControllers.bomb		= bomb;
			createControllers.fire		= fire;
			createControllers.item		= item;

		AbstractCreateBattleState.Infos infos;
		AbstractBattleSceneBase.UIResource[] uiResources;
		createInfos(out infos, out uiResources);
		setupUI(uiResources);

		// Item infos are refreshed here only; the first build passed them through item.init in
		// entryInit.
		item.setItemInfos(infos.itemInfos);

		execPreCreateInternal(fsm, createControllers, infos);
		// Successors are set on each reload so the create chain does not fall back to the
		// first-build postCreate state.
		createBlockTableState.setNextStateName(STATE.CREATE_STAGE);
		createStageState.setNextStateName(STATE.CREATE_UNIT);
		createUnitState.setNextStateName(STATE.RE_INIT_POST_CREATE);
		// Jumps by name because next() from RE_INIT_PRE_CREATE would not reach the create states.
		fsm.setState(STATE.CREATE_BLOCL_TABLE);
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Frees assets that nothing references any more after the stage swap, removes the dummy
	/// camera, gives fire the new cameras, applies lighting, and hides the goal as exitPostCreate
	/// does.
	/// </summary>
	private void exitReInitPostCreate(FsmSystem fsm)
	{
		// 未参照アセットの解放
		Resources.UnloadUnusedAssets();

		//初期時に有効化しておいたカメラダミーの回収.
		setDummyCameraActive(false);

		// The cameras were rebuilt during the reload, so fire is given the new ones.
		fire.setCameras(cameras);

		//----------------------------------------------
		//Spotlight、はじめるとき影を表示
		spotLightShadowSetting();

		//----------------------------------------------
		//蒸気、はじめるとき眠らせる
		steamLightSetting();

		// 最初はまだゴールを見えなくする.
		_goal.hide();
	}

	// 装備アイテムを設定
	private void setupEquipmentItem()
	{
		// NPC boss slots get a default item plus the boss's equipment table entry for the current
		// difficulty. Human slots get their saved item through setMyItem and an empty equipment
		// item. Every existing player receives an equipment item.
		GameSceneManager gameSceneMgr	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		StoryManager storyMgr			= SingletonBase<StoryManager>.getInstance();

		// キャラクターデータ.
		MoveSceneParam.CharacterParam[] charaParams	= gameSceneMgr.param.characterParams;
		if(charaParams == null)
		{
			return;
		}

		// プレイヤー情報.
		StoryManager.PlayerInfo[] playerInfos = storyMgr.playerInfos;
		if(playerInfos == null)
		{
			return;
		}

		// ボスNPC？.
		StoryMapInfoTypedef.APPEAR_BOSS_TYPE bossType = StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NONE;
		if(_storyMapInfo != null)
		{
			bossType = _storyMapInfo.appearBossType;
		}
		// Only NPC boss maps use the boss equipment table; on robot or no-boss maps, COM slots
		// take the human branch.
		bool isBossNPC = (bossType == StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NPC);

		// プレイヤーの装備設定.
		for(int i = 0; i < player.playerMax; ++i)
		{
			Player player = this.player.getPlayer(i);
			if(player == null || !ArrayExtension.isValidIndex(charaParams, i))
			{
				continue;
			}

			PlayerItemStory equipmentItem = new PlayerItemStory();

			// The COM check uses the scene parameters, not isNpc, so it follows the control type
			// of each slot.
			if(isBossNPC
				&& charaParams[i].controlType == BattleDef.CONTROL_TYPE.COM)
			{
				// ボスNPCの場合はデフォルトアイテム(0埋め)と、ボスNPC用の装備データを設定.
				equipmentItem.init(PlayerController.createPlayerItem(PlayerController.SCENE_TYPE.STORY), 128);

				DifficultyDataTable.DifficultyData difficultyData	= storyMgr.curDifficultyData;
				string difficultyFileNameSuffix						= difficultyData != null ? difficultyData.fileNameSuffix : string.Empty;
				string ecTableName									= "BossNPCEquipmentItemDataTable" + difficultyFileNameSuffix;
				// The table name carries the difficulty suffix, and the table is read from the
				// boss definition pack loaded for NPC bosses.
				BossNPCEquipmentItemDataTable ecTable= SingletonBaseWithGameObject<ResourceManager>.getInstance().getAsset<BossNPCEquipmentItemDataTable>(_bossDefHdl, ecTableName);
				if(ecTable != null)
				{
					ecTable.initTable();
					string bossCharaKey = _storyMapInfo.bossFileName;
					BossNPCEquipmentItemDataTable.BossNPCEquipmentItemData ecDataTable = ecTable.findByBossCharaKey(bossCharaKey);
					if(ecDataTable != null)
					{
						// The boss's entry is added on top of the default item; the table is
						// destroyed after the lookup.
						equipmentItem.addFrom(ecDataTable);
					}
					else
					{
						Debug.LogError("Not found BossNPCEquipmentItemData key:" + bossCharaKey);
					}
					ecTable.destroyTable();
				}
				else
				{
					Debug.LogError("Not found BossNPCEquipmentItemData table");
				}
			}
			else
			{
				// 保存されているユーザデータを渡す.
				if(ArrayExtension.isValidIndex(playerInfos, i))
				{
					StoryManager.PlayerInfo playerInfo	= playerInfos[i];
					// Human slots keep their saved item as their own item; the equipment item set
					// below is the fresh empty one.
					player.setMyItem(playerInfo.playerItem);
				}
			}

			// setEquipmentItem runs for every valid slot, so even a lookup failure leaves the
			// player with a default equipment item.
			player.setEquipmentItem(equipmentItem);
		}
	}
	// 敵リソースのロード状況を調べる.
	private bool isLoadedEnemies()
	{
		// リソース情報.
		if(_enemyResInfos == null)
		{
			// A null array means no enemies were requested, which counts as loaded.
			return true;
		}

		// Entries with a null handle, from names missing in the enemy table, are skipped.
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		for(int i = 0; i < _enemyResInfos.Length; i++)
		{
			IHandle hdl = _enemyResInfos[i].resHdl;
			// Returns false at the first handle still loading.
			if(hdl == null
				|| resourceManager.isLoaded(hdl))
			{
				continue;
			}
			return false;
		}
		return true;
	}

	// ステージ用のサウンドリソースのロード状況を調べる.
	private bool isLoadedSounds()
	{
		// Reports false when no stage sound packs were requested.
		if(_loadingSePacks == null)
		{
			return false;
		}

		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();
		return soundMgr.isLoadedPack(_loadingSePacks);
	}

	/// <summary>
	/// バトルの更新.
	/// </summary>
	private bool updateBattle()
	{
		// 入力の受け取り.
		battleInput.update();

		// 影響マップを更新.
		_influenceMap.update();

		// プレイヤー自動復活. 
		autoResurrectPlayer();

		// Battle input and the influence map update before the NPC controller, and automatic
		// resurrection runs before any controller moves.
		_npc.update();

		// 各ControllerにUpdateを回す.
		block.update();
		// Same controller order as execDead and execResult, plus escort targets, camera, goal and
		// escort goal.
		instant.update();
		item.update();
		bomb.update();
		fire.update();
		if(_fireCollision != null)
		{
			_fireCollision.update();
		}
		_enemy.update();
		player.update();
		_escortTarget.update();
		_bossRobot.update();

		// カメラを動かす.
		battleCamera.update();

		// ゴール.
		_goal.update();

		// 護衛対象のゴール.
		_escortTargetGoal.update();

		// ゲームオーバー？
		bool isGameOver = false;
		// Game over needs both conditions: no living human and no resurrection left. With stock
		// remaining, autoResurrectPlayer revives a dead player on a later frame instead.
		StoryManager storyMgr = SingletonBase<StoryManager>.getInstance();
		// For example, with one human dead and one resurrection left, this is not game over.
		if(getLivingPlayerCount() < 1
			&& !storyMgr.isResurrectable())
		{
			isGameOver = true;
		}

		return isGameOver;
	}

	/// <summary>
	/// Extends the base pause to the enemy, boss and escort controllers; resume mirrors it.
	/// </summary>
	protected override void pause()
	{
		base.pause();

		_enemy.pause();
		_bossRobot.pause();
		_escortTarget.pause();

	}

	protected override void resume()
	{
		base.resume();

		_enemy.resume();
		_bossRobot.resume();
		_escortTarget.resume();
	}
	/// <summary>
	/// Any performance mode change opens the pause UI.
	/// </summary>
	protected override void onPerformanceChanged(MessageReciever.PERFORMANCE mode)
	{
		startPause();
	}

	/// <summary>
	/// Losing focus pauses the game and switches messages to normal mode while paused.
	/// </summary>
	private void onForcusOut()
	{
		startPause();
		MessageReciever.setMode(MessageReciever.MODE.NOMAL);	//Focusout:&ポーズ中 =Nomal
	}

	/// <summary>
	/// Regaining focus returns to background mode without ending the pause; the player leaves it
	/// through the UI.
	/// </summary>
	private void onForcusIn()
	{
		MessageReciever.setMode(MessageReciever.MODE.BACK_GROUND);	//Focusin:&ポーズ中 =バックグラウンド
	}

	/// <summary>
	/// Pause is requested from the UI for pad 0; without UI nothing happens.
	/// </summary>
	private void startPause()
	{
		if(_uiRoot == null)
		{
			return;
		}

		_uiRoot.startPause(0);
	}
	/// <summary>
	/// 生存しているプレイヤー数を取得する.
	/// </summary>
	/// <returns>生存しているプレイヤー数.</returns>
	private int getLivingPlayerCount()
	{
		// Counts human slots below playerMax that neither the player controller nor the local
		// death flag reports as dead. For example, two humans with one flagged dead gives 1.
		int livingNum = 0;
		int playerNum = player.playerMax;
		for(int i = 0; i < playerNum; ++i)
		{
			if(_npc.isNpc(i))
			{
				continue;
			}

			//死んでいるプレイヤーはカウントしない.
			//更に一時リストが死んでいるプレイヤーは弾く.
			if(player.isPlayerDead(i) || i < _isDeadPlayers.Length && _isDeadPlayers[i])
			{
				// The flag is read only for slots inside its eight entries.
				continue;
			}

			++livingNum;
		}

		return livingNum;
	}

	/// <summary>
	/// プレイヤー自動復活.
	/// </summary>
	private void autoResurrectPlayer()
	{
		// Revives flagged humans whose Player reports dead. Each revived player restarts at the
		// start point for its own slot with respawn invincibility, costing one resurrection, and
		// the loop stops when none are left.
		StoryManager storyMgr		= SingletonBase<StoryManager>.getInstance();
		//復活できなかった場合は抜ける.
		if(!storyMgr.isResurrectable())
		{
			return;
		}

		//死んでいるプレイヤーを検知して復活確認.
		for(int i = 0; i < player.playerMax; ++i)
		{
			if(_npc.isNpc(i))
			{
				continue;
			}

			// Only slots flagged in onDeadPlayer or entrySetupInfo are considered.
			if(!_isDeadPlayers[i])
			{
				continue;
			}

			Player player = this.player.getPlayer(i);
			// The Player must also report dead, so a flagged player still dying is revived on a
			// later frame.
			if(player == null || !player.isDead)
			{
				continue;
			}

			// The player is reset before start, as in entryContinue.
			player.reset(false, false, false, false);
			RuntimeMapData.PlayerStartPointData[] startPoints	= mapData.playerStartPointDatas;
			// The start point is chosen by slot index i.
			player.start(startPoints[i].index, startPoints[i].direction, SingletonBase<DefineManager>.getInstance().playerDef.respawnInvincibleTime, true);
			storyMgr.resurrectPlayer();

			_uiRoot.setPlayerStockText(storyMgr.playerStockNum);

			//死んでいない.
			_isDeadPlayers[i] = false;

			//これ以上復活出来ない場合は抜ける.
			if(!storyMgr.isResurrectable())
			{
				return;
			}
		}
	}

	/// <summary>
	/// Returns true only when a condition exists and reports enabled for this scene.
	/// </summary>
	private bool checkOpenGoal()
	{
		if(_openGoalCondition != null
			&& _openGoalCondition.isEnable(this))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// A drop also marks the influence map so NPC AI sees the change.
	/// </summary>
	protected override void startDrop(IntVector3 idx)
	{
		base.startDrop(idx);
		if(_influenceMap != null)
		{
			_influenceMap.startDrop(idx);
		}
	}

	/// <summary>
	/// Sets one character icon per UI resource, by its array index.
	/// </summary>
	protected override void setupUI(UIResource[] uiResources)
	{
		if(_uiRoot == null
			|| uiResources == null)
		{
			return;
		}

		for(int i = 0; i < uiResources.Length; i++)
		{
			UIResource uiResource = uiResources[i];
			_uiRoot.setCharacterIcon(i, uiResource.mainIcon);
		}
	}

	/// <summary>
	/// The cockpit icon is the small icon; null character info gives an empty name.
	/// </summary>
	protected override string getCharacterCockpitIconName(CharacterInfoDataTable.CharacterInfoData characterInfo)
	{
		if(characterInfo == null)
		{
			return string.Empty;
		}

		return characterInfo.smallIcon;
	}

	/// <summary>
	/// Left empty because story mode has no revenge carts.
	/// </summary>
	protected override void createRevengeCartInfo(
		ref RevengeCart.Info dst,
		MoveSceneParam.CharacterParam charaParam,
		CharacterInfoDataTable.CharacterInfoData charaInfo,
		AbstractBattleSceneBase.CharaResHdl charaResHdl)
	{
		// ストーリーにはカートは存在しない
	}

	/// <summary>
	/// セーブ.
	/// </summary>
	/// <param name="worldId">ワールドID.</param>
	/// <param name="storyFlowId">ストーリーフローID.</param>
	private void save(int worldId, int storyFlowId)
	{
		// Writes the story flow, each story player's items and alive flag, stock and, if changed
		// during play, the camera preset index, then starts the save.
		SaveDataManager saveDataMgr	= SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		//各セーブデータ
		SaveDataManager.StoryData		storyData			= saveDataMgr.storyData;
		// The flow id is written first, before the player data.
		storyData.setStoryFlowId(worldId, storyFlowId);
		StoryManager	storyMgr		= SingletonBase<StoryManager>.getInstance();

		for(int i = 0; i < STORY_PLAYER_MAX_INDEX + 1; ++i)
		{
			// Only slots 0 and 1 are copied, matching STORY_PLAYER_MAX_INDEX.
			storyMgr.playerInfos[i].playerItem.copyTo(ref storyData.characterDatas[i]);
			// A dead player is revived here when resurrections remain, so the save records them as
			// alive with one less resurrection.
			if(storyMgr.playerInfos[i].isDead && storyMgr.isResurrectable())
			{
				storyMgr.playerInfos[i].isDead = false;
				storyMgr.resurrectPlayer();
			}
			storyData.setCharacterAlive(i, !storyMgr.playerInfos[i].isDead);
		}
		storyData.stock = storyMgr.playerStockNum;
		// The camera index is stored only after a change made with the camera buttons, and the
		// flag is cleared either way.
		if(_isChangeNormalCameraParamIndex)
		{
			storyData.cameraParamIndex = _normalCameraParamIndex;
		}
		_isChangeNormalCameraParamIndex = false;

		// startSave chooses between a full save and a story-only save.
		startSave();
	}

	/// <summary>
	/// Does a full save after system data changed, for example after gems were spent on a continue,
	/// and a story-only save otherwise. The flag is cleared so later saves go back to story-only.
	/// </summary>
	private void startSave()
	{
		SaveDataManager saveDataMgr	= SingletonBaseWithGameObject<SaveDataManager>.getInstance();

		//システムデータが変更された場合は変更されている情報を送る.
		if(_isChangedSystemData)
		{
			//ストーリー中にゲームがもしかしたら変更される可能性もあるので調整します.
			saveDataMgr.startSaveAll();
		}
		else	//ストーリーの進捗だけなら.
		{
			saveDataMgr.startStorySave();
		}

		//やることしたら戻す
		_isChangedSystemData = false;
	}

	/// <summary>
	/// Tracks a second pad joining a single-player story. Connecting pad 1 shows the waiting text,
	/// any UI button on it marks entry, and unplugging clears it.
	/// </summary>
	private void update2PState()
	{
		GameSceneManager gameSceneMgr	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		InputAdapter		inputAd			= SingletonBaseWithGameObject<InputAdapter>.getInstance();

		//2Pでの参加なら無効
		int padCnt = gameSceneMgr.param.playerCount - gameSceneMgr.param.npcCount;
		// Does nothing when two or more humans already play.
		if(padCnt >= 2)
		{
			return;
		}

		//2P端子が刺さっているなら入力待ち状態
		if(inputAd.isConnected(1) &&
			(_secondPlayerState != SECOND_PLAYER_STATE.WAIT) &&
			(_secondPlayerState != SECOND_PLAYER_STATE.ENTRY))
		{
			// Entering WAIT only from NONE or PLAY keeps an ENTRY from falling back to WAIT.
			_secondPlayerState = SECOND_PLAYER_STATE.WAIT;
			_uiRoot.showWaitingText();
		}

		//2Pのボタンが押されたら
		if((_secondPlayerState == SECOND_PLAYER_STATE.WAIT) &&
			inputAd.getEvent(1, InputAdapter.EVENT.UI_ANY))
		{
			// ENTRY is read in entryClear, where it turns slot 1 into a human player for the next
			// stage.
			_secondPlayerState = SECOND_PLAYER_STATE.ENTRY;
			_uiRoot.showEntryText();
		}

		//2Pのコントローラーが抜けたら
		if(!inputAd.isConnected(1))
		{
			// This runs every frame while pad 1 is unplugged, resetting the state and hiding the
			// text each time.
			_secondPlayerState = SECOND_PLAYER_STATE.NONE;
			_uiRoot.hideWaitingEntryText();
		}
	}

	/// <summary>
	/// Feeds the left and right camera buttons of human pads 0 and 1 into the camera operation,
	/// then advances it. Nothing happens without presets or when button control is off.
	/// </summary>
	private void updateCameraParam()
	{
		if(_cameraOperation == null
			|| _normalCameraParams == null
			|| !_cameraOperatable)
		{
			return;
		}

		GameSceneManager gameSceneMgr	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		InputAdapter	inputAd			= SingletonBaseWithGameObject<InputAdapter>.getInstance();

		// Only the two story slots are polled.
		for(int i = 0; i < STORY_PLAYER_MAX_INDEX + 1; ++i)
		{
			// 未接続.
			if(!inputAd.isConnected(i))
			{
				continue;
			}

			// 操作対象外.
			if(gameSceneMgr.param.characterParams[i].controlType == BattleDef.CONTROL_TYPE.COM
				|| npc.isNpc(i))
			{
				continue;
			}

			// A BEGIN event starts the operation. Without BEGIN, a missing CONTINUE event ends it;
			// CameraOperation ignores ends from other pads or directions.
			if(inputAd.getEvent(i, InputAdapter.EVENT.BTL_STRY_CAMERA_L_BEGIN))
			{
				_cameraOperation.beginOperation(i, StoryBattleScene.CAMERA_MOVE_TYPE.LEFT);
			}
			else if(!inputAd.getEvent(i, InputAdapter.EVENT.BTL_STRY_CAMERA_L_CONTINUE))
			{
				// The end branch runs every frame the button is not held; endOperation filters out
				// pads and directions that are not active.
				_cameraOperation.endOperation(i, StoryBattleScene.CAMERA_MOVE_TYPE.LEFT);
			}

			if(inputAd.getEvent(i, InputAdapter.EVENT.BTL_STRY_CAMERA_R_BEGIN))
			{
				_cameraOperation.beginOperation(i, StoryBattleScene.CAMERA_MOVE_TYPE.RIGHT);
			}
			else if(!inputAd.getEvent(i, InputAdapter.EVENT.BTL_STRY_CAMERA_R_CONTINUE))
			{
				_cameraOperation.endOperation(i, StoryBattleScene.CAMERA_MOVE_TYPE.RIGHT);
			}
		}

		// The timers advance once per frame after all pads have been read.
		_cameraOperation.update();
	}

	/// <summary>
	/// Steps the preset index by one in the offset's direction, with no wrap-around. For example,
	/// with three presets at index 2, +1 keeps index 2, plays the refusal sound and returns false.
	/// At index 1, -1 moves to index 0, applies the preset, marks it for saving and returns true.
	/// </summary>
	private bool moveCamera(int offset)
	{
		if(offset == 0)
		{
			return false;
		}

		// The step is tried on a copy so that a blocked move leaves the index untouched.
		int tmpIndex = _normalCameraParamIndex;
		if(offset < 0)
		{
			if(tmpIndex > 0)
			{
				tmpIndex--;
			}
		}
		else
		{
			// Stops at the last preset rather than wrapping to 0.
			if(tmpIndex < _normalCameraParams.Length - 1)
			{
				++tmpIndex;
			}
		}

		//対象が変更されたら適用.
		if(_normalCameraParamIndex != tmpIndex)
		{
			// The preset is applied and marked changed so save will store it.
			playSe(SE.ROTATE_CAMERA);
			_normalCameraParamIndex = tmpIndex;
			setCameraSettings(getNormalCameraParams());
			_isChangeNormalCameraParamIndex = true;

			return true;
		}
		else
		{
			// A blocked step still gives the player audible feedback.
			playSe(SE.NO_ROTATE_CAMERA);
		}

		return false;
	}

	/// <summary>
	/// The camera UI helpers do nothing without _uiRoot; CameraOperation calls them for the
	/// indicator.
	/// </summary>
	private void startMoveCameraUI(StoryBattleScene.CAMERA_MOVE_TYPE moveType)
	{
		if(_uiRoot == null)
		{
			return;
		}

		_uiRoot.startCameraIndicator(moveType);
	}
	/// <summary>
	/// Ends the indicator for the given direction after a step attempt.
	/// </summary>
	private void endMoveCameraUI(StoryBattleScene.CAMERA_MOVE_TYPE moveType)
	{
		if(_uiRoot == null)
		{
			return;
		}

		_uiRoot.endCameraIndicator(moveType);
	}

	/// <summary>
	/// Clears the indicator when an operation starts or is reset.
	/// </summary>
	private void resetMoveCameraUI()
	{
		if(_uiRoot == null)
		{
			return;
		}

		_uiRoot.resetCameraIndicator();
	}

	/// <summary>
	/// For the boss NPC's character key only, the battle-start voice and every death voice are
	/// replaced by single clips from the boss record. The current locale suffix is appended to each
	/// clip name.
	/// </summary>
	protected override Player.Voice getVoice(string characterKey)
	{
		Player.Voice voice = base.getVoice(characterKey);

		//パラメータがないならそのままか.
		if(_bossNpcData == null
			|| _bossNpcData.bossCharaKey != characterKey)
		{
			return voice;
		}

		//パラメータがあるなら上書きしていく.
		//ここのReplaceはロケールのデータを置き換えるために使用しています.
		string voiceSuffix = SingletonBase<LocaleManager>.getInstance().getVoiceLabelSuffix();
		// All four death kinds share the boss's battle-end voice.
		voice.startBattle		= new string[1] { _bossNpcData.battleStartVoice + voiceSuffix };
		voice.dead				= new string[1] { _bossNpcData.battleEndVoice + voiceSuffix };
		voice.explosiveDeath	= new string[1] { _bossNpcData.battleEndVoice + voiceSuffix };
		voice.suddenDeath		= new string[1] { _bossNpcData.battleEndVoice + voiceSuffix };
		voice.pressureDeath		= new string[1] { _bossNpcData.battleEndVoice + voiceSuffix };

		return voice;
	}

	/// <summary>
	/// リザルトに移動する前にゲームのキャラクター情報を修正
	/// プレイヤー/コンピュータが一致するように確定させとく
	/// </summary>
	private void resetCharacterParams()
	{
		// Before the next scene is chosen, COM slots are cleared, and each human slot's death
		// state and current item are copied into StoryManager. The NPC count is then removed from
		// the player count.
		GameSceneManager gameSceneMgr	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		//情報確定
		StoryManager.PlayerInfo[] playerInfo =SingletonBase<StoryManager>.getInstance().playerInfos;
		MoveSceneParam.CharacterParam[] characterParams = gameSceneMgr.param.characterParams;
		if(playerInfo != null && characterParams != null)
		{
			// loopCount ends at the smaller of playerMax and playerInfo.Length, since skipped
			// slots still count; the second loop starts there.
			int loopCount = 0;
			for(int i = 0; i < player.playerMax && i < playerInfo.Length; ++i, ++loopCount)
			{
				Player ply = player.getPlayer(i);
				if(ply == null)
				{
					continue;
				}

				if(!ArrayExtension.isValidIndex(characterParams, i))
				{
					continue;
				}
				MoveSceneParam.CharacterParam chara = characterParams[i];
				// COM slots are reset so the next stage does not inherit the boss NPC.
				if(chara.controlType == BattleDef.CONTROL_TYPE.COM)
				{
					gameSceneMgr.param.characterParams[i].reset();
				}
				else
				{
					//死亡状態を保持
					playerInfo[i].isDead = (ply.isDead || _isDeadPlayers[i]);

					if(playerInfo[i].playerItem == null)
					{
						continue;
					}
					// A human's current item is copied back into StoryManager, so items picked up
					// this stage carry over.
					playerInfo[i].playerItem.copyFrom(ply.myItem);
				}
			}

			//もし参加していなかったらCOMに修正
			for(int i = loopCount; i < characterParams.Length; ++i)
			{
				// Slots beyond the first loop get the same COM reset.
				MoveSceneParam.CharacterParam chara = characterParams[i];
				if(chara.controlType == BattleDef.CONTROL_TYPE.COM)
				{
					gameSceneMgr.param.characterParams[i].reset();
				}
			}
		}

		//NPCを一度プレイヤー数から引いて計算します
		//NPC数が残らないように調整
		gameSceneMgr.param.playerCount -= gameSceneMgr.param.npcCount;
		// For example, playerCount 2 with npcCount 1 becomes playerCount 1 and npcCount 0.
		gameSceneMgr.param.npcCount = 0;

		//万が一プレイヤーが0人なら警告を出してプレイヤー1人をコントローラー数と一致させます.
		//（オフラインストーリー）
		if(gameSceneMgr.param.playerCount <= 0)
		{
			Debug.LogWarning("StoryBattleScene.resetCharacterParams() playerCountの数が０になったので補正しました。");
			// A count that reaches 0 or below is replaced by the connected pad count.
			gameSceneMgr.param.playerCount = SingletonBaseWithGameObject<InputAdapter>.getInstance().getPadCount();
		}
	}

	/// <summary>
	/// Falls back to the shared default preset when no presets exist or the index is out of range.
	/// </summary>
	private AbstractBattleSceneBase.CameraParams getNormalCameraParams()
	{
		if(_normalCameraParams == null || !ArrayExtension.isValidIndex(_normalCameraParams, _normalCameraParamIndex))
		{
			return _normalCameraParamDefault;
		}

		return _normalCameraParams[_normalCameraParamIndex];
	}

	/// <summary>
	/// カメラ操作タイプからカメラパラメータを推測.
	/// </summary>
	/// <returns>カメラパラメータ.</returns>
	private int getSavedCameraParamIndex(SaveDataManager.SystemData systemData, SaveDataManager.StoryData storyData)
	{
		// Missing save data gives preset 0.
		if(systemData == null || storyData == null)
		{
			return 0;
		}

		int index;
		// Operation type 0 uses the saved index; types 1 to 3 pick fixed presets 0 to 2, and any
		// other value gives 0. The caller still checks the result against the preset count.
		switch(systemData.storyCameraOperationType)
		{
		case 0:		index = storyData.cameraParamIndex;	break;
		case 1:		index = 0;							break;
		case 2:		index = 1;							break;
		case 3:		index = 2;							break;
		default:	index = 0;							break;
		}
		return index;
	}

	/// <summary>
	/// 招待を受けた時の処理.
	/// </summary>
	protected override void onInvitation()
	{}

	/// <summary>
	/// SpotlightのShadowBiasを変更するメソッド.
	/// タイプがSpot以外のライトはすべて除外.
	/// </summary>
	private void spotLightShadowSetting()
	{
		// Scans every GameObject in the loaded scenes and sets shadowBias to 0.5 on each Spot
		// light; other light types are left alone.
		UnityEngine.Object[] objects = FindObjectsOfType(typeof(GameObject));
		foreach(GameObject item in objects)
		{
			Light light = item.GetComponent<Light>();
			if(light == null)
			{
				continue;
			}
			if(light.type != LightType.Spot)
			{
				continue;
			}
			//タイプ:spotのみ.
			//shadowIntensityかshadowBiasを増やすときはここの値を変更すること.
			//0.1f, 0.5fどちらも増加してもくっきりした影が出せない.
			light.shadowBias = 0.5f;
		}
	}

	/// <summary>
	/// 蒸気を眠らせるメソッドです.
	/// </summary>
	private void steamLightSetting()
	{
		//システムデータでパフォーマンス設定取得
		SaveDataManager saveDataMgr	= SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		// All the changes below apply only when this steam setting is 0; any other value leaves
		// the scene as loaded.
		int setIndex						= saveDataMgr.systemData.getSteamSettingAt(5);
		if(setIndex == 0)
		{
			//検索してセットしたら省きます.
			GameObject[] strongs1 = System.Array.FindAll(FindObjectsOfType<GameObject>(), (GameObject item) => { return ( item.transform.parent == null && item.ToString().StartsWith("MapEnv") ); } );
			string madeObj = string.Empty;
			//存在がとても薄い影.
			if(strongs1.Length > 0)
			{
				// Only the first match has its shadow casting turned off, and its name selects the
				// per-area light angle below.
				DisableCastShadow(strongs1[0]);
				madeObj = strongs1[0].name;
			}

			//ライトの設定を変更する.
			UnityEngine.Object[] objects = FindObjectsOfType(typeof(GameObject));
			foreach(GameObject item in objects)
			{
				Light light = item.GetComponent<Light>();
				if(light == null)
				{
					continue;
				}

				switch(light.type)
				{
				//スポットライトはディレクショナルライトに変更する.
				case LightType.Spot:
					// Every Spot light becomes a Directional light at intensity 1; this runs after
					// spotLightShadowSetting in both exit methods.
					light.type = LightType.Directional;
					light.intensity = 1f;
					//Spotlight_key.名前だけのObjが存在する.
					if(light.name == "Spotlight_key")
					{
						//エリア別にライト光を設定する.
						switch(madeObj)
						{
						// For this area, the light named "Spotlight_key" is tilted to 60 degrees
						// on X, keeping its Y and Z angles.
						case "MapEnv_World01_01":
							//変数で値を取り出して.
							Vector3 angle = light.transform.eulerAngles;
							//Eulerで呼んでライトのオイラー角を設定.
							//primaryはxangle.
							//光は敵に刺さらないように60度.
							light.transform.rotation = Quaternion.Euler(60.0f, angle.y, angle.z);
							break;
						}
					}
					break;

				//点光源.
				case LightType.Point:
					// Point lights are switched off rather than converted.
					item.GetComponent<Light>().enabled = false;
					break;
				}
			}

			//全Cameraに対して画像エフェクトのコンポーネントはすべて非アクティブに設定.
			foreach(Camera cam in FindObjectsOfType<Camera>())
			{
				if(cam != null)
				{
					// Bloom, vignette and chromatic aberration, and LUT color correction are
					// turned off on every camera that has them.
					UnityStandardAssets.ImageEffects.Bloom bloom = cam.GetComponent<UnityStandardAssets.ImageEffects.Bloom>();
					if(bloom != null)
					{
						bloom.enabled = false;
					}

					UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration aberration = cam.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
					if(aberration != null)
					{
						aberration.enabled = false;
					}

					UnityStandardAssets.ImageEffects.ColorCorrectionLookupNew lut = cam.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionLookupNew>();
					if(lut != null)
					{
						lut.enabled = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// 蒸気の影を表示しないようにするメソッド.
	/// </summary>
	private void DisableCastShadow(GameObject obj)
	{
		// Turns off shadow casting on this object's MeshRenderer, if any, then does the same for
		// every child, depth first.
		MeshRenderer r = obj.GetComponent<MeshRenderer>();
		if(r != null)
		{
			r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
		// The recursion visits the whole hierarchy under the object passed in.
		for(int i = 0; i < obj.transform.childCount; ++i)
		{
			this.DisableCastShadow(obj.transform.GetChild(i).gameObject);
		}
	}
}
