/*
 * Holds the state of one battle player and drives it: a state machine is registered in the
 * constructor, init links the controllers, map and listeners, create builds the model object and
 * skills, and start places the model and enters the play state. Each frame update folds queued
 * input into the current state and runs it, and postUpdate finishes the status step. Other players
 * and game objects do not change state directly; they queue stun, knock-back, break, status-effect
 * or death requests, and updateRequests turns them into state changes. Items, equipment and base
 * parameters all feed one shared Status object, which is rebuilt from scratch whenever one of them
 * changes.
 */
using UnityEngine;
using System;

public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator, FallState.IFallable, AbstractBattleUIBase.IUILink
{
	public const int INVALID_PLAYER_INDEX = -1;
	public const int PLAYER_HEIGHT = 2; // プレイヤー以外が考慮するプレイヤーの高さ
	public const int ITEM_COUNT_MAX = 128; // アイテム取得上限数

    private const int UI_ATTACHED_HEIGHT = 2;
    private const int CHECK_BLOCK_OVER_HEAD_INDEX = 6;

	private const int PUNCH_SIZE_Y = 2;
	private const int KICK_SIZE_Y = 2;
	private const int POS_BUFFER_SIZE = 16;
	private const float SP_IDLE_SE_FADE = 0.5f;
	private const float MOVE_ANIM_DECAY = 20f;

    /// <summary>
    /// One entry per effect slot, and attachEffects passes the array index straight to the effects
    /// object as the slot number, so entries must stay in slot order. The two flags choose whether
    /// the effect is parented to the model's parent or to the model, and whether it switches itself
    /// active.
    /// </summary>
    private static readonly Player.EffectParam[] EFFECT_PARAMS = new Player.EffectParam[]
    {
		new Player.EffectParam(true, false),		// landing
		new Player.EffectParam(true, false),		// foot smoke
		new Player.EffectParam(false, false),		// vanish
		new Player.EffectParam(false, false),		// up item
		new Player.EffectParam(false, false),		// down item
		new Player.EffectParam(false, false),		// rest bomb
		new Player.EffectParam(true, false),		// re_spawn
		new Player.EffectParam(false, false),		// swing big bomb
		new Player.EffectParam(false, true),		// swing small bomb
		new Player.EffectParam(true, false),		// bounce
		new Player.EffectParam(false, false),		// key item
		new Player.EffectParam(false, false),		// invincible
		new Player.EffectParam(false, true),		// terminal
		new Player.EffectParam(false, false),		// YUKIDARUMA_HEAD
    };

	/** プレイヤーの状態 */
	private readonly State STATE;
	/// <summary>
	/// isDead counts any state index at or above this one as dead, and isDying excludes only DEAD
	/// from that range. The four dying states and DEAD are registered after PRE_DYING, so a new
	/// state that is not a death state belongs before it in the constructor.
	/// </summary>
	private readonly int START_DEAD_INDEX;
	/// <summary>
	/// Bit set of state indices in which command input is accepted in full; command and the
	/// one-argument startEntrust both check against it.
	/// </summary>
	private readonly Bit32 ALLOW_CMD_STATES;

	private GameObject _model;
	private CommonEffects _effects;
	private CharacterModel _charaModel;
	private Map _map;
	private InstantController _instant;
	private BombController _bomb;
	private PlayerController _playerCtrl;
	private EnemyController _enemy;
	private PlayerItemDropController _playerItemDrop;
	private ItemController _item;
	private FireController _fire;
	private BossRobotController _bossRobot;
	private EscortTarget _behindEscortTarget;
	/// <summary>
	/// Built in init from the caller's listeners plus the status effect, so the status effect hears
	/// the same start, item and drop events as every other listener.
	/// </summary>
	private IActionListener[] _aListeners;
	private int[] _putBombs;
	private int[] _putSpecialBombs;
	private Bomb _liftBomb;
	private float _tmpTimer;
	private float _moveAnimSpd;
	private bool _permitThrow;
	private bool _straddleIndex;
	private Bomb.IInvoker _normalCountBombEventReciever;
	private Bomb.IInvoker _specialCountBombEventReciever;

	private FsmSystem _fsm = new FsmSystem();
	private FallState _fallState = new FallState();
	private Voice _voice;
	private PlayerItemBase _myItem = new PlayerItemBase();
	private Status _status = new Status();
	private SkillState _normalSkillState = new SkillState( "normalSkill" );
	private SkillState _specialSkillState = new SkillState( "specialSkill" );
	private KnockBackState _knockBackState = new KnockBackState();
	private PosBuffer _posBuffer = new PosBuffer( POS_BUFFER_SIZE );
	private Vector3 _oldMoveCmdDir = Vector3.zero;
	private IntVector3 _curIndex = IntVector3.ZERO;
	private IntVector3 _prevIndex = IntVector3.ZERO;
	private IntVector3 _slipDir = IntVector3.ZERO;
	private int _spIdleSeId = SoundManager.INVALID_ID;
	private Cmd _cmd;
	private CauseOfDeath _causeOfDeath;
	private Bomb.ActivateInfo _tmpBombInfo;
	private Vector3 _forceMoveDiff = Vector3.zero;
	private int _playerIndex = INVALID_PLAYER_INDEX;
	private Settings _settings;
	/// <summary>
	/// Requests from players and from other sources are kept apart because updateRequests gives the
	/// second set priority over the first.
	/// </summary>
	private Request _requestByPlayer = new Request( 8 );
	private Request _requestByOther = new Request( 1 );
	private ActionLog _actionLog = ActionLog.create();
	private CommonAnimSeEventInvoker _animSeEventInvoker = new CommonAnimSeEventInvoker();
	private EffectEventInvoker _animEffeEventInvoker = new EffectEventInvoker();
	private bool _isParticipatingGame = true;

	public int playerIndex { get { return _playerIndex; } }

	/// <summary>
	/// Reads the model transform each call and falls back to the origin before create or after
	/// destroy, so callers get no error but do get a zero position.
	/// </summary>
	public Vector3   pos     { get { return _model == null ? Vector3.zero       : _model.transform.position; } }
	public Quaternion rot    { get { return _model == null ? Quaternion.identity : _model.transform.rotation; } }
	public IntVector3 idx    { get { return _curIndex; } }
	public IntVector3 prevIdx { get { return _prevIndex; } }
	public Vector3   forward { get { return _model != null ? _model.transform.forward : Vector3.zero; } }
	// ちょっと重い処理なのでループで使うのは禁止。
	public IntVector3 fixForward { get { return _model != null ? IntVector3.fixVec( _model.transform.forward ) : IntVector3.ZERO; } }

	public bool isStraddleIndex { get { return _straddleIndex; } }

	public bool isInit { get { return _fsm.isState( STATE.INIT ); } }
	public bool isStun { get { return _fsm.isState( STATE.STUN ); } }

	/** 断末魔状態 */
	public bool isDying { get { return isDead && !_fsm.isState( STATE.DEAD ); } }

	/** 死亡状態 */
	public bool isDead { get { return _fsm.curStateIndex >= START_DEAD_INDEX; } }

	/** 代行中かどうか */
	public bool isEntrust { get { return _fsm.isState( STATE.ENTRUST ); } }

	/** マップ上にプレイヤーがいるかどうか */
	public bool isInMap { get { return _map == null || _model == null ? false : _map.isValidIndex( posToIndex( pos ) ); } }

	/// <summary>
	/// Exposed only through the interface, so outside code reads status but changes it through
	/// Player's methods.
	/// </summary>
	public IStatus status { get { return _status; } }

	public SKILL_TYPE specialSkillType { get { return _status.specialSkillInfo != null ? _status.specialSkillInfo.skillType : SKILL_TYPE.NONE; } }

	public bool isLift { get { return ( _liftBomb != null ); } }

	/// <summary>プレイヤーは現在のゲームに参加しているかどうか</summary>
	public bool isParticipatingGame { get { return _isParticipatingGame; } }

	public PlayerItemBase myItem { get { return _myItem; } }

	public BattleDef.UNIT_TYPE unitType { get { return BattleDef.UNIT_TYPE.PLAYER; } }

	public EscortTarget behindEscortTarget
	{
		get { return _behindEscortTarget; }
		set { _behindEscortTarget = value; }
	}

	private Map map { get { return _map; } }
	private PlayerController player { get { return _playerCtrl; } }
	private EnemyController enemy { get { return _enemy; } }

	public bool checkTrophy{ get; private set; }  // チェック対象プレイヤ.
	
	/// <summary>
	/// True only when the player controller has a revenge-cart controller whose cart for this
	/// player index exists and is active; any missing link gives false.
	/// </summary>
	public bool isMisobon
	{
		get
		{
			if ( _playerCtrl != null )
			{
				var revengeCartController = _playerCtrl.revengeCartController;
				if ( revengeCartController != null )
				{
					var revengeCart = revengeCartController.getRevengeCart( _playerIndex );
					if( revengeCart != null )
					{
						return revengeCart.isActive;	// リベンジカートと現在のプレイヤが同時に存在しているかどうか.
					}
				}
			}
			return false;
		}
	}

	/// <summary>戦闘が終了した時点で保持しているアイテムを取得した数</summary>
	public int itemAddCount{ get; private set; }
	
	/// <summary>デフォルトコンストラクタ</summary>
	/** 各ステートの登録をしておきます。 */
	// プレイヤーの生成
	public Player()
    {
		_knockBackState.init( this );

        // The constructor goes on to add exactly 24 states, the same number passed here.
        _fsm.init( 24 );

		// Each add returns the index stored in STATE, and every later state check compares against
		// these stored indices rather than fixed numbers.
		STATE.INIT				= _fsm.add( new FsmState( "init",			null,						null,						null ) );
        STATE.PLAY				= _fsm.add( new FsmState( "play",			new FsmState.Entry(entryPlay),			new FsmState.Execute(execPlay),			null ) );
		STATE.PUNCH				= _fsm.add( new FsmState( "punch",			entryPunch,					execPunch,					null ) );
		STATE.POST_PUNCH		= _fsm.add( new FsmState( "postPunch",		entryPostPunch,				execPostPunch,				null ) );
		STATE.PRE_LIFT			= _fsm.add( new FsmState( "preLift",		entryPreLift,				execPreLift,				null ) );
		STATE.LIFT				= _fsm.add( new FsmState( "lift",			null,						execLift,					null ) );
		STATE.THROW				= _fsm.add( new FsmState( "throw",			entryThrow,					execThrow,					null ) );
		STATE.POST_THROW		= _fsm.add( new FsmState( "postThrow",		entryPostThrow,				execPostThrow,				null ) );
		STATE.SLIP				= _fsm.add( new FsmState( "slip",			entrySlip,					execSlip,					exitSlip ) );
		STATE.POST_SLIP			= _fsm.add( new FsmState( "postSlip",		null,						execPostSlip,				exitPostSlip ) );
		// The two skill states and the knock-back and fall states are added as the field objects
		// themselves, so later init calls on those fields configure the registered states.
		STATE.NORMAL_SKILL		= _fsm.add( _normalSkillState );
		STATE.SPECIAL_SKILL		= _fsm.add( _specialSkillState );
        STATE.BREAK             = _fsm.add( new FsmState( "break",          null,                       execBreak,                  null ) );
		STATE.STUN				= _fsm.add( new FsmState( "stun",			entryStun,					execStun,					exitStun ) );
		STATE.KNOCK_BACK		= _fsm.add( _knockBackState );
		STATE.ENTRUST			= _fsm.add( new FsmState( "entrust",		entryEntrust,				null,						exitEntrust ) );
		STATE.FALL				= _fsm.add( _fallState );
		STATE.POST_FALL			= _fsm.add( new FsmState( "postFall",		null,						execPostFall,				null ) );
		STATE.PRE_DYING			= _fsm.add( new FsmState( "preDying",		entryPreDying,				execPreDying,				null ) );
		STATE.LAND_DYING		= _fsm.add( new FsmState( "landDying",		entryLandDying,				execLandDying,				null ) );
		STATE.LEAP_DYING		= _fsm.add( new FsmState( "leapDying",		entryLeapDying,				execLeapDying,				exitLeapDying ) );
		STATE.PRESS_DYING		= _fsm.add( new FsmState( "pressDying",		entryPressDying,			execPressDying,				null ) );
		STATE.FALL_DYING			= _fsm.add( new FsmState( "fallDying",		entryFallDying,				execFallDying,				null ) );
		STATE.DEAD				= _fsm.add( new FsmState( "dead",			entryDead,					null,						null ) );

		// 死亡系のステート ID (判定)
		START_DEAD_INDEX		= STATE.PRE_DYING;

		// プレイヤーのコマンドが通るステート
		ALLOW_CMD_STATES		= new Bit32( new int[]{ STATE.PLAY, STATE.LIFT, STATE.SLIP, STATE.POST_SLIP, STATE.NORMAL_SKILL, STATE.SPECIAL_SKILL } );

		// Two separate receivers let bomb events be counted against the normal or the special bomb
		// total.
		_normalCountBombEventReciever = new BombInvokerNormalCount( this );
		_specialCountBombEventReciever = new BombInvokerSpecialCount( this );
    }

	/** 死亡時の振動 */
	public static void vibrationOnDead( int ctrlIndex, COD cause )
	{
		// Both press causes share one pattern; causes not listed here produce no vibration.
		switch( cause )
		{
		case COD.LAND :
			VibrationUtility.vibration( ctrlIndex, VibrationUtility.VIB_TYPE.COD_LAND, 0.7f, 0.1f, 0.2f, 0.2f );
			break;
		case COD.LEAP :
			VibrationUtility.vibration( ctrlIndex, VibrationUtility.VIB_TYPE.COD_LEAP, 0.7f, 0.1f, 0.2f, 0.1f );
			break;
		case COD.FALL :
			VibrationUtility.vibration( ctrlIndex, VibrationUtility.VIB_TYPE.COD_FALL, 1.4f, 0.3f, 0.5f, 0.3f );
			break;
		case COD.PRESS_FROM_OTHER :
		case COD.PRESS_FROM_BLOCK :
			VibrationUtility.vibration( ctrlIndex, VibrationUtility.VIB_TYPE.COD_PRESS, 0.7f, 0.1f, 0.2f, 0.2f );
			break;
		}
	}

	//-------------------------------------------------------------------------
	// Public Methods : Player
	//-------------------------------------------------------------------------
	public void	    init(InitParams initParams)
    {
		// Only stores references; the model, effects and character model are cleared below, so
		// create and the attach calls are needed afterwards.
		_playerIndex	= initParams.playerIndex;
		_settings		= initParams.settings;
		_myItem			= initParams.playerItem;
		_playerCtrl	= initParams.playerCtrl;
		_enemy			= initParams.enemyCtrl;
		_bomb			= initParams.bombCtrl;
		_instant		= initParams.instantCtrl;
		_map			= initParams.map;
		_playerItemDrop = initParams.playerItemDropCtrl;
		_item           = initParams.itemCtrl;
		_fire            = initParams.fireCtrl;

		// プレイヤーの状態を監視するもの
		ArrayUtility.merge( out _aListeners, new IActionListener[][]{ initParams.actionListeners, new IActionListener[]{ _status.statusEffect } } );
		// The fall state needs the map from this call, so init must run before any fall can
		// happen.
		_fallState.init( this, _map );

        _charaModel   = null;
        _effects      = null;
		_model			    = null;

		// Read once per init from the trophy manager for this player index.
		checkTrophy = SingletonBaseWithGameObject<TrophyManager>.getInstance().getCheckTrophyPlayer( _playerIndex );

		// Runs last so the status sees a fully linked player and its parameter listeners.
		_status.init( this, initParams.paramsListeners );
	}

	/** ステータスのリセット */
	public void resetStatus()
	{
		// Clears input, the put-bomb slots, any held bomb and the movement animation speed before
		// resetting the status values.
		_cmd.reset();

		// The bomb slot arrays are null until create sizes them, so these checks let resetStatus
		// run before create without failing.
		if( _putBombs != null )
		{
			for( int i = 0; i < _putBombs.Length; i++ )
			{
				_putBombs[i] = -1;
			}
		}
		if( _putSpecialBombs != null )
		{
			for( int i = 0; i < _putSpecialBombs.Length; i++ )
			{
				_putSpecialBombs[i] = -1;
			}
		}
		_liftBomb		= null;
		_oldMoveCmdDir	= Vector3.zero;
		_moveAnimSpd	= 0.0f;

		_status.reset();
	}

	/// <summary>
	/// Builds the bare model object, optionally under root with local placement kept, then the bomb
	/// slots and skills; the model is left inactive until start.
	/// </summary>
	public void create(CreateInfo info, Transform root)
    {
        // プレイヤーの "モデル" AND 当たり判定生成
        _model = new GameObject("Chara");
        if (_model == null)
            return;

		if( root != null )
        {
			_model.transform.SetParent( root, false );
        }

   		PlayerDefData playerDef = SingletonBase<DefineManager>.getInstance().playerDef;
		// Slot counts come from the defined maximums, not from the player's current bomb count.
		_putBombs			= new int[ playerDef.maxBombMax ];
		_putSpecialBombs	= new int[ playerDef.maxSpecialBombMax ];

		//create.
		ISkill normalSkill	= createSkill( info.normalSkillType, null, STATE.NORMAL_SKILL, root );
		ISkill specialSkill	= createSkill( info.specialSkillType, info.specialSkillAssetsKey, STATE.SPECIAL_SKILL, root );

		// set.
		_normalSkillState.init( normalSkill as ISkillState );
		_specialSkillState.init( specialSkill as ISkillState );
		_status.setNormalSkill( normalSkill );
		_status.setSpecialSkill( specialSkill );
		_voice	= info.voice;

        // Runs here because the bomb arrays now exist and can be filled.
        resetStatus();
		_model.SetActive( false );
    }

    public void destroy()
    {
		// The idle sound is faded out first, and the player is taken off the map before the model
		// is destroyed.
		stopSe( ref _spIdleSeId, 0.5f);

		_myItem.destroy();
		exitMap();

		_putBombs			= null;
		_putSpecialBombs	= null;

		_animEffeEventInvoker.destroy();
		_status.destroy();

		if ( _model != null )
        {
			UnityEngine.Object.Destroy( _model );
			_model = null;
        }
    }

    /// <summary>
    /// The character model is placed under the player object so it follows it, then its animation
    /// events are routed to this player's effect and sound invokers.
    /// </summary>
    public void attachCharaModel(CharacterModel charaModel)
    {
        if (charaModel == null)
            return;

        _charaModel = charaModel;

		// model.
		if ( _model != null )
        {
			_charaModel.setContentParent( _model.transform );
        }
		if ( _charaModel.model != null )
		{
			_charaModel.model.SetActive( true );
		}

		// anim effect / se.
		var recrit = _charaModel.animEvtRcvr;
		// Without an animation event receiver the invokers are not registered, so animation-driven
		// effects and sounds stay silent.
		if ( recrit != null )
        {
			_animEffeEventInvoker.init( _charaModel.presetEffects );
			recrit.registerEffectEventInvoker( _animEffeEventInvoker );
			recrit.registerSoundEventInvoker( _animSeEventInvoker );
        }
	
		// Skill animation is applied only when the status has a special skill.
		if( _status.haveSpecialSkill )
		{
			_charaModel.setSkillAnim( _status.specialSkillInfo.skillAssets );
		}
	}

	/** 細かいデータの所有権キャラモデル側にあるので、キャラとモデルを同時に所有権の譲渡が必要*/
	
	public CharacterModel detachModel()
    {
		// Unregisters both invokers before handing the model back, so animation events on a model
		// reused elsewhere no longer reach this player.
		if( _charaModel == null )
        {
            return null;
        }

		var recrit = _charaModel.animEvtRcvr;
		if ( recrit != null )
        {
            recrit.registerSoundEventInvoker( null );
            recrit.registerEffectEventInvoker( null );
			// Only done when a receiver exists, because the invoker was only initialised in that
			// case by attachCharaModel.
			_animEffeEventInvoker.destroy();
        }
        var charaModel = _charaModel;
        _charaModel   = null;
        return charaModel;
    }

	/** プレイヤーのエフェクトのアタッチ*/
	public void attachEffects( CommonEffects effects )
    {
		// Needs the model, since effects are parented to it or to its parent; the effects object
		// is not stored when there is no model.
		if ( _model == null )
        {
			return;
        }

		_effects = effects;
		if (_effects == null)
			return;

		Transform	modelX = _model.transform;
		Transform	parent = modelX.parent;

		// Each slot is configured from the table entry at the same index.
		for( int i = 0; i < EFFECT_PARAMS.Length; i++ )
		{
			EffectParam param = EFFECT_PARAMS[i];

			// Parenting to the model's parent leaves the effect where it spawned as the model
			// moves, while parenting to the model makes it follow the player.
			if( param.isParentRoot )
			{
				_effects.setParent( i, parent );
			}
			else
			{
				_effects.setParent( i, modelX );
			}

			_effects.setIsAutoSwitchActive( i, param.isAutoSwitchActive );
		}
	}

	/** プレイヤーのエフェクトのデタッチ*/
	public CommonEffects detachEffects()
    {
		if ( _effects == null )
			return null;

		var effects = _effects;
		_effects = null;
        return effects;
    }

	/** プレイヤーモデルのアウトライン表示の有効無効を設定.*/
	public void setCharaModelOutlineEnable( bool enable )
	{
		if ( _charaModel == null )
		{
			return;
		}
		_charaModel.setShaderEnableOutline ( enable );
	}

	/** プレイヤーモデルのshaderで使ってるRimLight_Styleの有効無効を設定.*/
	public void setCharaModelRimLightStyleEnable( bool enable )
	{
		if ( _charaModel == null )
		{
			return;
		}
		_charaModel.setShaderEnableRimLightStyle ( enable );
	}


	/// <summary>
	/// Replaces the held items, so the status is reset first and the new items are applied to clean
	/// values.
	/// </summary>
	public void setMyItem(PlayerItemBase item)
    {
		if ( item == null )
        {
			return;
        }

		// これまでのステータスはリセットしておく。
		_status.reset();

		// Copies into the existing item object rather than keeping the caller's, so later changes
		// on either side stay separate.
		_myItem.copyFrom( item );

		// 所持アイテムを適応する
        _myItem.applyToPlayer( _status );
    }

	// プレイヤーのパラメータ「セット」
	public void setStatusParam( CharacterStatusDataTable.CharacterStatusData statusData )
	{
		// 初期値.
		{
			// Initial and limit values are built from the same status data row before the status
			// is reset to them.
			ParamInit	paramInit = ParamInit.create();
			paramInit.setFromStatusData( statusData );
			_status.setParamInitial( paramInit );
		}

		// 制限値.
		{
			ParamLimit	paramLimit = ParamLimit.create();
			paramLimit.setFromStatusData( statusData );
			_status.setParamLimit( paramLimit );
		}

		// 初期値、リミットが決まったのでリセット
		_status.reset();

		// 所持アイテムを適応する
		_myItem.applyToPlayer( _status );
	}

	// プレイヤーの装備部品「セット」
	public void setEquipmentItem( PlayerItemBase item )
	{
		// The steps below apply the equipment to a reset status, store the result as the new base,
		// reset to that base and then apply held items again, so held items stack on top of
		// equipment and not the other way round.
		if ( item == null )
		{
			return;
		}

		// これまでのステータスはリセットしておく。
		_status.reset();

		// 部品を適応する
		item.applyToPlayer( _status );

		// 装備部品をベースステータスとする。
		_status.setEquipmentByCurrent();

		// ベースとなるステータスが決まったので、リセット
		_status.reset();

		// 所持アイテムを適応する
		_myItem.applyToPlayer( _status );
    }
	
	/** ボスロボットバトルのための設定*/
	public void setupBossRobotBattle( BossRobotController bossRobot, BossRobotDefData bossRobotDef )
	{
		// The controller is stored even without a model, but the physics parts are added only when
		// the model exists.
		_bossRobot = bossRobot;

		if ( _model == null )
		{
			return;
		}

		// A trigger box lets overlaps be reported without physical pushes; its centre and size
		// come from the boss robot definition.
		BoxCollider boxCol = _model.AddComponent<BoxCollider>();
		if ( boxCol == null )
		{
			return;
		}
		boxCol.isTrigger = true;
		boxCol.center = bossRobotDef.playerColliderCenter;
		boxCol.size = bossRobotDef.playerColliderSize;

		// Unity reports trigger events only when one of the bodies has a rigidbody; making it
		// kinematic without gravity keeps physics from moving the player.
		Rigidbody body = _model.AddComponent<Rigidbody>();
		if ( body == null )
		{
			return;
		}

		body.isKinematic = true;
		body.useGravity = false;

		CollisionEventReceiver recrit = _model.AddComponent<CollisionEventReceiver>();
		if ( recrit == null )
		{
			return;
		}

		// Only the enter callback is registered, so leaving the trigger produces no callback.
		recrit.registerCallback( onTriggerEnter, null );  // Player Body is on trigger.
	}

	/** ボスロボットバトルのための設定をリセット*/
	public void resetBossRobotBattle()
	{
		// Clears the controller first so boss-robot checks stop even when there is no model to
		// clean up.
		_bossRobot = null;

		if ( _model == null )
		{
			return;
		}

		// Removes the receiver, rigidbody and collider added by setupBossRobotBattle; GetComponent
		// returns the first match found on the model.
		CollisionEventReceiver recrit = _model.GetComponent<CollisionEventReceiver>();
		if ( recrit != null )
		{
			UnityEngine.Object.Destroy( recrit );
			recrit = null;
		}

		Rigidbody body = _model.GetComponent<Rigidbody>();
		if ( body != null )
		{
			UnityEngine.Object.Destroy( body );
			body = null;
		}

		Collider col = _model.GetComponent<Collider>();
		if ( col != null )
		{
			UnityEngine.Object.Destroy( col );
			col = null;
		}
	}

	public void command(Cmd cmd)
    {
		// Outside the allowed states, commands other than the position move are dropped entirely.
		if ( !ALLOW_CMD_STATES.isUp( _fsm.curStateIndex ) )
		{
			if( cmd.movCmd != MOV_CMD.POS )
			{				
				return;
			}
			else
			{
				// A position move is still accepted in any state, but with direction and action
				// removed; for example a position move carrying a throw action while stunned keeps
				// only its move part.
				cmd.resetDir();
				cmd.resetAct();
			}
		}

		// Merged into the pending command instead of replacing it, so several command calls before
		// one update are combined.
		_cmd.overMerge( cmd );
    }

	public bool statusEffectRequestByPlayer( int playerIndex, StatusEffect.TYPE type, StatusEffectOption option, IRequestStatusEffectListener listener = null )
	{
		// Returns whatever the request queue reports, which the caller can use to see whether the
		// request was taken.
		return _requestByPlayer.statusEffect( playerIndex, type, option, listener );
	}

	/** 他プレイヤーからプレイヤーをブレイク状態にするリクエスト */
	public void breakRequestByPlayer( int playerIndex )
	{
		_requestByPlayer.breakState();
	}

	/** 他プレイヤーからプレイヤーをスタン状態にするリクエスト */
	public void stunRequestByOther()
	{
		_requestByOther.stun();
	}

	/** プレイヤーからプレイヤーをスタン状態にするリクエスト */
	public void stunRequestByPlayer( int playerIndex )
	{
		_requestByPlayer.stun();
	}
	
	/** 他プレイヤーからプレイヤーを吹き飛ばし状態にするリクエスト */
	public void knockBackRequestByOther( KnockBackParam param )
	{
		// Requests from other sources carry no player index, so 0 is passed in its place.
		_requestByOther.knockBack( 0, param );
	}

	/** 他プレイヤーからプレイヤーを吹き飛ばし状態にするリクエスト */
	public void knockBackRequestByPlayer( int playerIndex, KnockBackParam param )
	{
		_requestByPlayer.knockBack( playerIndex, param );
	}

	/** 他プレイヤーからのプレイヤー死亡リクエスト、ブレイク中のプレイヤーもリクエストで殺す */
	public void dieRequestByOther( COD cause, int killerIndex = INVALID_PLAYER_INDEX )
	{
		// An invalid cause is ignored, so no death request is queued.
		if ( cause == COD.INVALID )
		{
			return;
		}

		CauseOfDeath causeOfDeath = new CauseOfDeath();

		causeOfDeath.cause			= cause;
		causeOfDeath.deadPointIndex	= _curIndex;
		// Without an attacker direction the back-hit animation is always chosen.
		causeOfDeath.animTrg		= ANIM.TRIG_LAND_DEADH_BY_BACK;
		causeOfDeath.killerIndex	= killerIndex;
		
		_requestByOther.die( 0, causeOfDeath );
	}

	/** プレイヤーからのプレイヤー死亡リクエスト、ブレイク中のプレイヤーもリクエストで殺す */
	public void dieRequestByPlayer( int playerIndex, COD cause, IntVector3 playerDir )
	{
		if ( cause == COD.INVALID )
		{
			return;
		}

		CauseOfDeath causeOfDeath = new CauseOfDeath();

		causeOfDeath.cause			= cause;
		causeOfDeath.deadPointIndex	= _curIndex;
		causeOfDeath.animTrg		= ANIM.TRIG_LAND_DEADH_BY_BACK;		// 攻撃を食らった向き依存のアニメを再生するために、アタッカーのプレイヤー index を渡す
		causeOfDeath.killerIndex	= playerIndex;

		if ( _model != null )
		{
			// The dot of own facing and attack direction chooses the animation: facing (1,0,0) and
			// attacked along (1,0,0) gives 1, so the back-hit animation; along (-1,0,0) gives -1
			// and a side hit along (0,0,1) gives 0, both choosing the front-hit animation.
			IntVector3 forward = IntVector3.fixVec( _model.transform.forward );
			int dotNum = IntVector3.dot( forward, playerDir );

			if ( dotNum > 0 )
			{
				// 自分の後ろから攻撃されたか？
				causeOfDeath.animTrg = ANIM.TRIG_LAND_DEADH_BY_BACK;
			}
			else
			{
				// 自分の前から攻撃されたか？
				causeOfDeath.animTrg = ANIM.TRIG_LAND_DEADH_BY_FRONT;
			}
		}

		// Queued with the attacker's index so the killer is kept with the cause.
		_requestByPlayer.die( playerIndex, causeOfDeath );
	}

	/** プレイヤーが保護攻撃すべき方向を設定する */
	public void setProtectAttackDir( MapDef.DIR dir )
	{
		// Sets a direction bit in the status, so several directions can be set over several calls.
		_status.upProtectAttackDirBit( dir );
	}

	public void setForceMoveDiff( Vector3 forceMoveDiff )
	{
		_forceMoveDiff = forceMoveDiff;
	}

	/** プレイヤーが乗っているコマのボムを爆破（発動）させる */
	public bool tryBombExplosionInCurrentElem()
	{
		if ( _map == null )
		{
			return false;
		}

		// Uses the cell under the model position and asks the map element whether a bomb is there
		// before exploding it.
		IntVector3 index = posToIndex( pos );
		Map.MapElement curElem = _map.getMapElement( index );
		if ( curElem == null || !curElem.isExistBomb( false ) )
		{
			return false;
		}

		curElem.bomb.explosion( true );
		return true;
	}

	/** 代行するかどうか、代行してOKなステートならする */
    public bool startEntrust( bool requestSkillReset )
    {
		// Entrust is allowed only from the same states that accept commands.
		return startEntrust( requestSkillReset, ALLOW_CMD_STATES );
    }

    public void forceStartEntrustForProduction()
    {
        // Unlike startEntrust, this checks no state: animation speed and triggers are reset,
        // skills cancelled, and the state machine is run once so the entrust entry happens
        // immediately.
        resetMoveAnimSpeed();
        if(_charaModel != null)
			_charaModel.setAnimTrigger( ANIM.TRIG_RESET );
        _status.cancelSkills();
        _fsm.setState(STATE.ENTRUST);
        _fsm.execute();
    }

	public void endEntrust( bool isAffectedByTheFloor )
	{
		// A dead player stays in its death states; entrust end does nothing.
		if( isDead ) {
			return;
		}

		_status.onEndEntrust();

		// On a slippery floor the player slides on in the direction it faces; otherwise it enters
		// the break state.
		if( isAffectedByTheFloor && getGroundEffectType() == Block.EFFECT_TYPE.SLIP ) {
			_slipDir = fixForward;
			_fsm.setState( STATE.SLIP );
		}
		else {
			_fsm.setState( STATE.BREAK );
		}
	}

	public void setPosWhileEntruct( Vector3 wldPos )
	{
		// The transform setters below act only during entrust, because in other states the state
		// machine places and turns the model itself.
		if( !_fsm.isState( STATE.ENTRUST ) ) {
			return;
		}

		if ( _model != null ) {
			_model.transform.position = wldPos;
		}
	}

	public void setForwardWhileEntrust( Vector3 forward )
	{
		if( !_fsm.isState( STATE.ENTRUST ) ) {
			return;
		}

		if ( _model != null ) {
			_model.transform.forward = forward;
		}
	}

	public void setRotWhileEntruct( Quaternion wldRot )
	{
		if( !_fsm.isState( STATE.ENTRUST ) ) {
			return;
		}

		if ( _model != null ) {
			_model.transform.rotation = wldRot;
		}
	}

	/** 代行中にアニメーショントリガーをセットする */
	public void setAnimTriggerWhileEntruct( int triggerId )
	{
		if( !_fsm.isState( STATE.ENTRUST ) ) {
			return;
		}

		if( _charaModel != null ) {
			_charaModel.setAnimTrigger( triggerId );
		}
	}

	/** 代行中に終端アニメーションを抜ける */
	public void endTerminalAnimWhileEntruct()
	{
		if( !_fsm.isState( STATE.ENTRUST ) ) {
			return;
		}

		if( _charaModel != null ) {
			_charaModel.exitTerminalAnim();
		}
	}

	/** 代行中にプレイヤーの爆弾持ち状態を解除する */
	public void removeBombWhenEntrust()
	{
		if( !_fsm.isState( STATE.ENTRUST ) ) {
			return;
		}

		if( _charaModel != null ) {
			_charaModel.setAnimBool( ANIM.BOOL_HAS_BOMB, false );
		}

		if( _liftBomb != null ) {
			// The held bomb is dropped into the cell under the player and marked unexploded before
			// the reference is cleared.
			_liftBomb.drop( posToIndex( pos ) );
			_liftBomb.unexploded( true );
			_liftBomb = null;
		}
	}

	/** 代行する場合のエフェクトの発生 */
	public void playEffectWhenEntrust( EFF eff )
	{
		if( !_fsm.isState( STATE.ENTRUST ) ) {
			return;
		}

		// The listed effects are also played at the current world position; every effect, these
		// included, is then played through the plain call below.
		switch( eff )
		{
		case EFF.RE_SPAWN :
		case EFF.LANDING :
		case EFF.VANISH :
			playEffect( eff, pos );
			break;
		}

		playEffect( eff );
	}

	/** 他プレイヤーからのリクエストの計算と要求の更新 */
	public void updateRequests()
	{
		// 他プレイヤーからのリクエストを計算
		if( _bossRobot != null && _bossRobot.isDead ) {
			return;
		}

		// When the other-source queue reports that it acted, player requests are left for a later
		// call, so a stun or death from the stage wins over player attacks in the same frame.
		if( _requestByOther.calcRequests( this, _fsm ) ) {
			return;
		}

		_requestByPlayer.calcRequests( this, _fsm );
	}

	/** プレイヤーのアップデート */
	public void update()
    {
		// A throw action is turned into a permission that holds only while a bomb is lifted, and
		// it is removed from the pending command before the states run.
		if ( ( _cmd.actCmd == ACT_CMD.THROW_BOMB ) )
		{
			_permitThrow = isLift;
			_cmd.resetAct();
		}

		// The position is recorded before the state runs, so the buffer holds where the player
		// stood at the start of each update.
		_posBuffer.add( pos );

		_status.update( this );

		if ( _effects != null )
			_effects.updateActive();

        // Cleared every frame before the states run, so it is true only when set during this
        // frame's execute.
        _straddleIndex = false;

		_fsm.execute();
    }

	public void postUpdate()
	{
		_status.postUpdate();
	}

	/** スタート(セットする必要のある情報を渡してあげる) */
	public void start( IntVector3 startIndex, MapDef.DIR startDir, float invincibleTime = 0.0f, bool playRespawnEff = false )
    {
        // Without a model only the map entry, status and state parts of the start are done.
        if (_model != null)
        {
			Vector3 wldPos	= MapUtility.indexToPos( startIndex );

			_model.transform.position = wldPos;

			// 速度取得用のバッファを初期値で埋める
			for( int i = 0; i < POS_BUFFER_SIZE; i++ )
			{
				// Writing it 16 times, its constructed size, leaves no slot holding a position
				// from before this start.
				_posBuffer.add( wldPos );
			}

			// プレイヤーの方向
			IntVector3	fix = MapDef.getVector( startDir );
			// The facing direction is turned into a world offset and added to the position to give
			// a point to look at.
			setLookAt( _model.transform.position + MapUtility.indexToPos( fix ) );
            _model.SetActive(true);
        }

        if (_charaModel != null) {
            _charaModel.setVisibleByScale(true);
        }

		// プレイヤーの情報の初期化
		_oldMoveCmdDir = Vector3.zero;

        // フィールドに登録
		entryMap( startIndex );

		// Always called, so a zero time also sets the invincible timer for this start.
		_status.startInvincible( invincibleTime );

		if( invincibleTime > 0.0f ) {
			playEffect( EFF.INVINCIBLE );
		}
        if (playRespawnEff)
        {
            playSe("SE_btl_cmn_33");
            playEffect(EFF.RE_SPAWN, pos);
        }

		// プレイヤーの状態のリセット等
        _fsm.setState(STATE.PLAY);
        // Executing at once runs the play state's entry before listeners are told the player has
        // started.
        _fsm.execute();

		if( _aListeners != null ) {
			for( int i = 0; i < _aListeners.Length; i++ ) {
				var e = _aListeners[i];
				if( e == null ) {
					continue;
				}
				e.onStartPlayer( _playerIndex );
			}
		}
    }

    //-------------------------------------------------------------------------
	/** プレイヤー情報, アニメーション関連のリセット */
    public void reset( bool needResetStatus=true, bool needResetEffect=true, bool needResetActionLog = false, bool needResetParticipatingGame = false )
	{
		// Clearing the cause first means no earlier death information outlives the reset.
		_causeOfDeath.cause = COD.INVALID;

		_status.resetSkills ();

		// A status reset also clears held items, so callers that keep items across rounds pass
		// false.
		if( needResetStatus ) {
			resetStatus();
			_myItem.reset();
		}
		resetRequest();

		if( needResetEffect ) {
			stopAllEffect();
		}

		if( needResetActionLog ) {
            _actionLog.reset();
		}

		if( needResetParticipatingGame ) {
			_isParticipatingGame = true;
		}

		// The player leaves the map and the previous cell is set invalid, so the next start does
		// not compare with a cell from the last round.
		exitMap();
		_prevIndex = MapDef.INVALID_INDEX;

        if (_charaModel != null) {
            _charaModel.setAnimBool(ANIM.BOOL_HAS_BOMB, false);
			_charaModel.setAnimBool(ANIM.BOOL_END, false);
			_charaModel.setAnimTrigger(ANIM.TRIG_RESET);
			// The character model is hidden by scale, not deactivated; start makes it visible
			// again.
			_charaModel.setVisibleByScale(false);
        }
		itemAddCount = 0;

		stopSe( ref _spIdleSeId, 0.5f);

		// プレイヤーの状態を初期化
		_fsm.setState( STATE.INIT );
		// Executed once so the init state is entered immediately, which makes isInit true right
		// after reset.
		_fsm.execute();
	}

	public void resetRequest()
	{
		// Both queues are cleared together so no request from before the reset is processed later.
		_requestByOther.reset( false );
		_requestByPlayer.reset( false );
	}

	public void pause()
	{
		// Effects, animation and status are stopped here and resumed in reverse order by resume.
		if ( _effects != null )
			_effects.pauseAll();

		if( _charaModel != null )
			_charaModel.setAnimSpeed( 0 );

		_status.onPause();
	}
	/**  Pause復帰. */
	public void resume()
	{
		_status.onResume();

		if( _charaModel != null )
			_charaModel.setAnimSpeed( 1 );

		if ( _effects != null )
			_effects.resumeAll();
	}

	/** アイテムを取得 */
	public bool addItem( ItemTypedef.TYPE type, bool isPosi, StatusEffectOption option )
	{
		// When the status cannot use the item and the settings reject such items, it is refused;
		// otherwise it is kept even if it had no effect on the status.
		if( !_status.addItem( type, option ) && _settings.repelNoWorkItems ) {
			return false;
		}
		// Every accepted item is recorded and counted, so itemAddCount includes items that changed
		// nothing.
		_myItem.addItem( type );
		itemAddCount++;
		SingletonBaseWithGameObject<TrophyManager>.getInstance().FuncGetItem( this, type );

		// Skull items get no effect or sound; keys and crystals share the key-item effect, and
		// other items pick an up or down effect from isPosi.
		if( type != ItemTypedef.TYPE.SKULL )
		{
			if( type == ItemTypedef.TYPE.KEY )
			{
				playSe( "SE_sty_key_00" );
				playEffect( EFF.KEY_ITEM );
			}
			else if( type == ItemTypedef.TYPE.CRYSTAL )
			{
				playSe( "SE_btl_cmn_51" );
				playEffect( EFF.KEY_ITEM );
			}
			else if ( isPosi )
			{
				playEffect( EFF.UP_ITEM );
				playSe( "SE_btl_cmn_17" );
			}
			else
			{
				playEffect( EFF.DOWN_ITEM );
				playSe( "SE_btl_cmn_18" );
			}
		}

		if( _aListeners != null ) {
			for( int i = 0; i < _aListeners.Length; i++ ) {
				IActionListener e = _aListeners[i];
				if( e == null ) {
					continue;
				}
				e.onGetItem( _playerIndex, type, isPosi );
			}
		}

		return true;
	}

	/** アイテムを失う */
	public bool subItem( ItemTypedef.TYPE itemType )
	{
        // Fails when the item is not held, and then the status and listeners are left unchanged.
        if (!_myItem.subItem(itemType))
            return false;

        // The status change is undone only after the held item was actually removed.
        _status.lostItem(itemType);

		if( _aListeners != null ) {
			for( int i = 0; i < _aListeners.Length; i++ ) {
				IActionListener e = _aListeners[i];
				if( e == null ) {
					continue;
				}
				e.onDropItem( _playerIndex, itemType );
			}
		}

        return true;
    }

	/** @MEMO:プレイヤー位置のみ更新しておきます。 */
	public bool requestPush( IntVector3 direction )
	{
		// Moves one step by the given offset with no check that the target cell is free.
		IntVector3 nextIdx = _curIndex + direction;

		// Leaving the old cell before entering the new one keeps the player registered in exactly
		// one cell.
		exitMap();
		entryMap( nextIdx );

		// Snaps the model to the centre of the new cell rather than moving it smoothly.
		_model.transform.position = MapUtility.indexToPos( _curIndex );

		return true;
    }
}
