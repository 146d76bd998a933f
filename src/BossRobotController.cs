/*
 * Runs one boss enemy in a Unity battle. It builds the boss model and an optional intro NPC from
 * data assets, drives a string-keyed state machine each frame that moves the boss along route
 * segments, turns it and picks weighted actions, and applies player hits to breakable parts and
 * core parts. Callers must run init (which registers states and the scheduler) before create
 * (which instantiates objects and builds the tables), and only then call update; pause and resume
 * freeze and restore the animators and effects. Long-range attacks are chains of timed callbacks
 * on a TimeScheduler, and the ids of the cancelable ones sit in a flag array so that a hit can
 * remove them. Part HP, colours and invincibility timers live in value-type structs that are
 * edited in place through their array slots.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;

/// <summary>
/// Implements the camera target interface through getCameraTargets, so the battle camera can frame
/// the boss by its footprint corners.
/// </summary>
public class BossRobotController : BattleCameraController.ITargets
{
    /// <summary>
    /// Maps an action type to the state that starts it. changeStateFromAction uses (int)ACTION_TYPE
    /// as the index, so the order here must follow the enum's numeric values. A value outside the
    /// table leaves the state unchanged.
    /// </summary>
    private static readonly string[] ACTION_STATE_TABLE = new string[]
    {
        STATE.DEFAULT_ACTION,
        STATE.STOP_ACTION,
        STATE.PRE_CLOSE_RANGE_ATTACK_ACTION,
        STATE.PRE_LONG_RANGE_ATTACK_ACTION,
    };
    /// <summary>
    /// Shader colour property names. getMaterialColor and setMaterialColor skip any material that
    /// lacks them, and reading a missing property yields white.
    /// </summary>
    private const string ALBEDO_COLOR_SHADER_PROPERTY = "_Color";
    private const string EMISSION_COLOR_SHADER_PROPERTY = "_EmissionColor";
    private const string LONG_RANGE_ATTACK_COLLIDERS_NAME = "LongRangeAttackColliders";

    /// <summary>
    /// Radius used both to decide that the boss has reached a route endpoint and as the capsule
    /// radius for finding routes the boss stands on. TURN_CHECK_THRESHOLD, the larger radius, picks
    /// the endpoint to head for and guards against re-detecting the endpoint just left.
    /// </summary>
    private const float ROUTE_REACH_CHECK_THRESHOLD = 0.5f;
    private const float TURN_CHECK_THRESHOLD = 1.0f;
    /// <summary>
    /// Per-axis tolerance in degrees for isNearlyEqualEuler. It is so small that turning goes on
    /// until RotateTowards lands exactly on the target rotation.
    /// </summary>
    private const float ROTATION_FINISH_ANGLE_THREASHOLD = 0.0001f;

    private const int LONG_RANGE_ATTACK_MAX = 32;
    /// <summary>
    /// Capacity handed to the TimeScheduler and the length of the cancel flag array, so every valid
    /// schedule id can index a flag.
    /// </summary>
    private const int SCHEDULE_MAX = 224;
    /// <summary>
    /// Pool sizing for long-range effects: each prefab gets multipleFireCount * rapidFireCount * 2
    /// instances, and no fewer than 4 when the prefab is first registered. Example: 3 multiple
    /// shots times 2 rapid volleys gives 12.
    /// </summary>
    private const int EFFECT_COUNT_MAGNIFICATION = 2;
    private const int MIN_EFFECT_COUNT = 4;
    private const int INVALID_MATERIAL_INDEX = -1;

    /// <summary>
    /// Animator state tags. AppearIdle ends the appear state, and Jump ends the NPC exit once its
    /// normalized time passes 1.
    /// </summary>
    private const string ANIM_APPEAR_IDLE_TAG = "AppearIdle";
    private const string ANIM_JUMP_TAG = "Jump";

    private PlayerController _playerCtrl;
    private BombController _bombCtrl;
    private BlockController _blockCtrl;
    private FireCollisionController _fireCollision;
    private Map _map;

    private BossRobotDefData _bossRobotDef;
    /// <summary>
    /// Maps a prefab name to an index into _longRangeAttackEffectCaches. Each inner array is a pool
    /// of pre-instantiated effects for that prefab.
    /// </summary>
    private Hashtable _longRangeAttackEffectIndices;
    private EffectCache[][] _longRangeAttackEffectCaches;
    /// <summary>
    /// Pool of sphere colliders for long-range hits. They stay disabled until an impact enables
    /// one.
    /// </summary>
    private SphereCollider[] _longRangeColliders;

    /// <summary>
    /// Working copy of the route segments, shifted so the first route's begin sits at the spawn
    /// position.
    /// </summary>
    private BossRobotData.MoveRoute[] _moveRoutes;
    private BossRobotData _bossRobotData;
    private GameObject _bossRobotObj;
    private GameObject _bossNpcObj;
    private Transform _referenceTrans;
    private Animator _animator;
    /// <summary>
    /// Animator parameters keyed by name hash. The setAnimParam helpers check it, so triggers or
    /// floats that a controller lacks are skipped rather than passed to the Animator.
    /// </summary>
    private Hashtable _animatorParameters;
    private Animator _npcAnimator;
    private Effect _powerUpEffect;
    private float _moveSpeed;
    private float _countDownTimer;
    /// <summary>
    /// _actionTable excludes STOP actions and is drawn by weight. _routePointActionTable holds
    /// every action and is drawn by routePointWeight. Both are rebuilt when the boss powers up.
    /// </summary>
    private BossRobotData.ActionData[] _actionTable;
    private BossRobotData.ActionData[] _routePointActionTable;
    private uint _actionWeightSum;
    private uint _routePointActionWeightSum;
    /// <summary>
    /// Cells just above the topmost ridable, unbreakable block in each map column, used as
    /// RANDOM_POINT targets.
    /// </summary>
    private IntVector3[] _enableTargetPoints;
    /// <summary>
    /// Hit count per player index, raised by one for each hit that player lands. getTargetPlayer
    /// aims at the highest value.
    /// </summary>
    private int[] _hateValues;
    private bool _isPowerUp;
    private bool _isCreated;
    /// <summary>
    /// Breakable parts (_parts) decide stun, and core parts (_coreParts) decide death. The two are
    /// filled from the same part data, split by isCore.
    /// </summary>
    private PartInfo[] _parts;
    private PartInfo[] _coreParts;
    /// <summary>
    /// _damageShake offsets the reference transform along X after a hit. _colorBlink modulates the
    /// damage colour of invincible parts.
    /// </summary>
    private Shake _damageShake;
    private float _shakeTimer;
    private Shake _colorBlink;
    private bool _isClear;
    private bool _isFinishedAppear;
    private bool _isExistDamageMotion;
    /// <summary>
    /// Animator speed saved by pause and restored by resume.
    /// </summary>
    private float _animSpeed;
    /// <summary>
    /// Voice key to clip label array, filled only when voice data is given. playVoice chooses a
    /// random label from the array.
    /// </summary>
    private Hashtable _voiceTable;

    private FsmSystem _fsm = new FsmSystem();
    private TimeScheduler _scheduler = new TimeScheduler();

    /// <summary>
    /// Marks schedule ids that a hit may cancel. Every scheduled callback clears its own flag when
    /// it fires, so a reused id is not removed by mistake.
    /// </summary>
    private bool[] _cancelableScheduleFlgs = new bool[SCHEDULE_MAX];
    private BossRobotAnimEventInvoker _animEventInvoker = new BossRobotAnimEventInvoker();

    private Vector3 _moveTargetPoint = Vector3.zero;
    private Vector3 _attackTargetPoint = Vector3.zero;
    /// <summary>
    /// Position where the current leg began. The default action checks for route endpoints only
    /// once the boss has left a TURN_CHECK_THRESHOLD sphere around it, or when the move target lies
    /// inside that sphere.
    /// </summary>
    private Vector3 _turnPoint = Vector3.zero;
    private BossRobotData.ActionData _currentAction = new BossRobotData.ActionData();
    /// <summary>
    /// Facing the boss returns to. Vector3.back matches the 180° spawn rotation. In non-directional
    /// mode the default action overwrites it every frame with the current forward.
    /// </summary>
    private Vector3 _bossLookVec = Vector3.back;

    /// <summary>
    /// Gates onEnterDefaultState, which animator behaviours call. States that run their own logic
    /// (default action, pre-attack turning, dead) set it false, so entering the animator's default
    /// state does not pull them back into the default action.
    /// </summary>
    private bool _isEnableAutoDefaultState = true;
    /// <summary>
    /// Logical position of the boss. Movement adds to it and writes it to the root object, and the
    /// hit shake offsets the reference transform from it.
    /// </summary>
    private Vector3 _position = Vector3.zero;

    public Vector3 position
    {
        get
        {
            return _position;
        }
    }
    public int partsHp
    {
        get
        {
            return getPartsHpSum(_parts);
        }
    }
    public int coreHp
    {
        get
        {
            return getPartsHpSum(_coreParts);
        }
    }
    /// <summary>
    /// True when the core parts' HP sum is 0 or below. With no core parts the sum is 0, so the boss
    /// counts as dead.
    /// </summary>
    public bool isDead
    {
        get
        {
            return 0 >= coreHp;
        }
    }
    public bool isClear
    {
        get
        {
            return _isClear;
        }
    }
    public bool isFinishedAppear
    {
        get
        {
            return _isFinishedAppear;
        }
    }

    /// <summary>
    /// Stores the shared controllers and registers every state handler. It must run before create,
    /// because create may call _fsm.setState and build the tables these handlers read. States with
    /// no execute handler do no per-frame work and are left only through setState from elsewhere,
    /// such as onEnterDefaultState or onTriggerEnter.
    /// </summary>
    public void init(Map map, PlayerController playerCtrl, BombController bombCtrl, BlockController blockCtrl)
    {
        _map = map;
        _playerCtrl = playerCtrl;
        _bombCtrl = bombCtrl;
        _blockCtrl = blockCtrl;

        _fsm.init(
            new FsmState(
                STATE.NPC_EXIT,
                entryNpcExit,
                executeNpcExit,
                exitNpcExit),
            new FsmState(
                STATE.APPEAR,
                entryAppearAction,
                executeAppear,
                exitAppear),
            new FsmState(STATE.START_WAIT, null, null, null),
            new FsmState(
                STATE.ACTION_DETERMINATE,
                null,
                executeActionDeterminate,
                null),
            new FsmState(
                STATE.ROUTE_POINT_ACTION_DETERMINATE,
                null,
                executeRoutePointActionDeterminate,
                null),
            new FsmState(
                STATE.CORRECT_DIRECTION,
                entryCorrectDirection,
                executeCorrectDirection,
                null),
            new FsmState(
                STATE.DEFAULT_ACTION,
                entryDefaultAction,
                executeDefaultAction,
                exitDefaultAction),
            new FsmState(
                STATE.STOP_ACTION,
                entryStopAction,
                executeStopAction,
                null),
            new FsmState(
                STATE.PRE_CLOSE_RANGE_ATTACK_ACTION,
                entryPreCloseRangeAttackAction,
                executePreCloseRangeAttackAction,
                null),
            new FsmState(
                STATE.CLOSE_RANGE_ATTACK_ACTION,
                entryCloseRangeAttackAction,
                null,
                exitCloseRangeAttackAction),
            new FsmState(
                STATE.PRE_LONG_RANGE_ATTACK_ACTION,
                entryPreLongRangeAttackAction,
                executePreLongRangeAttackAction,
                null),
            new FsmState(
                STATE.LONG_RANGE_ATTACK_ACTION,
                entryLongRangeAttackAction,
                null,
                exitLongRangeAttackAction),
            new FsmState(
                STATE.DAMAGE_ACTION,
                entryDamageAction,
                null,
                null),
            new FsmState(
                STATE.STUN_ACTION,
                entryStunAction,
                executeStunAction,
                exitStunAction),
            new FsmState(
                STATE.POWER_UP_ACTION,
                entryPowerUpAction,
                null,
                null),
            new FsmState(
                STATE.DEAD_ACTION,
                entryDeadAction,
                executeDeadAction,
                null),
            new FsmState(
                STATE.CLEAR,
                entryClear,
                null,
                null));

        // Capacity equals the flag array length, so every id the scheduler returns can be marked
        // cancelable.
        _scheduler.init(SCHEDULE_MAX);

        clearAttackScheduleCache();
    }
    /// <summary>
    /// Instantiates the boss and optional NPC under root, hides both, and builds routes, action
    /// tables and parts. A null bossRobotData returns before _isCreated is set, so update stays a
    /// no-op. The APPEAR state is selected only when there is no NPC prefab; with an NPC, create
    /// sets no state.
    /// </summary>
    public void create(
        FireCollisionController fireCollision,
        BossRobotData bossRobotData,
        BossRobotDefData bossRobotDef,
        BossRobotVoiceDataTable.BossRobotVoiceData bossRobotVoiceData,
        Vector3 basePosition,
        Transform root)
    {
        if (bossRobotData == null)
        {
            return;
        }
        _fireCollision = fireCollision;

        if (bossRobotDef != null)
        {
            _bossRobotDef = bossRobotDef;

            _damageShake = new Shake(bossRobotDef.dmgShakeAmplitude, bossRobotDef.dmgShakeHz, bossRobotDef.dmgShakeDecay);
            // A fixed 0.5 amplitude, to which updatePartsDamage adds 0.5 so the blink factor
            // swings around 0.5.
            _colorBlink = new Shake(0.5f, bossRobotDef.dmgColorBlinkHz, bossRobotDef.dmgColorBlinkDecay);
        }

        if (bossRobotVoiceData != null)
        {
            _voiceTable = new Hashtable();
            _voiceTable.Add("startBattle", bossRobotVoiceData.startBattle);
            _voiceTable.Add("attack", bossRobotVoiceData.attack);
            _voiceTable.Add("damage", bossRobotVoiceData.damage);
            _voiceTable.Add("dead", bossRobotVoiceData.dead);
            _voiceTable.Add("powerUp", bossRobotVoiceData.powerUp);
            _voiceTable.Add("special", bossRobotVoiceData.special);
        }

        if (_playerCtrl != null)
        {
            // One hate counter per player slot, indexed the same way as _playerCtrl.getPlayer.
            _hateValues = new int[_playerCtrl.playerMax];
        }

        _bossRobotData = bossRobotData;

        // 演出用
        if (bossRobotData.bossNpcModelPrefab != null)
        {
            _bossNpcObj = instantiateObject(root, bossRobotData.bossNpcModelPrefab);
            initBossNpcAnimation();
            initObjectTransform(_bossNpcObj, basePosition);
        }
        else
        {
            // With no intro NPC, the NPC exit state is skipped and the boss starts with its own
            // appearance.
            _fsm.setState(STATE.APPEAR);
        }

        if (_bossNpcObj != null)
        {
            _bossNpcObj.SetActive(false);
        }
        // 演出用ここまで

        _bossRobotObj = instantiateObject(root, bossRobotData.bossRobotModelPrefab);
        // Must follow instantiation because it reads _bossRobotObj. Without a root or an Animator,
        // no parameter table is built and every animator call below becomes a no-op.
        initBossRobotAnimation(root);

        initPowerUpEffect();
        // Needs _blockCtrl and _map from init. It builds the random target points and the effect
        // and collider pools.
        initLongRangeAttack(root);

        initObjectTransform(_bossRobotObj, basePosition);
        _position = basePosition;

        // DIRECTIONAL bosses keep a fixed authored facing. Other bosses start facing back and
        // steer toward their move target.
        if (bossRobotData.rotateType == BossRobotData.ROTATE_TYPE.DIRECTIONAL)
        {
            _bossLookVec = bossRobotData.lookVector;
        }

        if (_bossRobotObj != null)
        {
            // Turning and the hit shake act on this child, while movement acts on the root.
            _referenceTrans = _bossRobotObj.transform.Find("reference");

            // Hidden until entryAppearAction shows it.
            _bossRobotObj.SetActive(false);
        }

        // Routes are authored relative to the first route's begin, and the offset moves every
        // begin and end so that point lands on basePosition. Example: begin (2,0,3) with
        // basePosition (10,0,5) gives offset (8,0,2).
        _moveRoutes = bossRobotData.moveRoutes.Clone() as BossRobotData.MoveRoute[];
        if (0 < _moveRoutes.Length)
        {
            Vector3 offset = basePosition - _moveRoutes[0].begin;
            for (int moveRoutesIndex = 0; moveRoutesIndex < _moveRoutes.Length; ++moveRoutesIndex)
            {
                _moveRoutes[moveRoutesIndex].begin += offset;
                _moveRoutes[moveRoutesIndex].end += offset;
            }
        }

        _moveSpeed = _bossRobotData.normalMoveSpeed;

        createActionTable(bossRobotData.normalActions);
        createPartsTable();
        // createPartsTable sizes the core and part arrays first, and initPartsTable then fills
        // them in data order, so the two must run in this order.
        initPartsTable();

        _isCreated = true;
    }
    public void start()
    {
        // The Start trigger is skipped when the controller has no such parameter.
        setAnimParamTrigger(ANIM.TRIG_START);
    }
    public void destroy()
    {
    }

    /// <summary>
    /// Order per frame: animation event effects, part colours and invincibility, state logic, then
    /// timed callbacks, so callbacks due this frame see the state set this frame.
    /// </summary>
    public void update()
    {
        if (!_isCreated)
        {
            return;
        }

        _animEventInvoker.update();
        updateParts();
        _fsm.execute();
        _scheduler.update();

        // 被弾中の振動
        if (0f < _shakeTimer)
        {
            if ((_damageShake != null) && (_bossRobotDef != null) && (0f < _bossRobotDef.dmgShakeTime))
            {
                // Progress through the shake runs from 0 to 1. Example: dmgShakeTime 0.4 and 0.3
                // remaining gives (0.4 - 0.3) / 0.4 = 0.25.
                float shakeAmplitude = _damageShake.getAmplitude((_bossRobotDef.dmgShakeTime - _shakeTimer) / _bossRobotDef.dmgShakeTime);
                if (_referenceTrans != null)
                {
                    _referenceTrans.position = _position + new Vector3(shakeAmplitude, 0f);
                }
            }

            _shakeTimer -= TimeAdapter.getInstance().deltaTime;
        }

        // 長距離攻撃用演出オブジェクトループチェック
        if (_longRangeAttackEffectCaches != null)
        {
            // Returns pool slots to free once their effect has stopped playing. Effects that are
            // still playing, inactive or missing are left as they are.
            for (int effectType = 0; effectType < _longRangeAttackEffectCaches.Length; ++effectType)
            {
                EffectCache[] effectCaches = _longRangeAttackEffectCaches[effectType];
                if (effectCaches == null)
                {
                    continue;
                }

                for (int index = 0; index < effectCaches.Length; ++index)
                {
                    if (!effectCaches[index].isActive)
                    {
                        continue;
                    }

                    Effect effect = effectCaches[index].effect;
                    if (effect == null)
                    {
                        continue;
                    }
                    if (!effect.gameObject.activeSelf)
                    {
                        continue;
                    }

                    if (effect.isPlaying())
                    {
                        continue;
                    }

                    effectCaches[index].isActive = false;

                    effect.stop();
                }
            }
        }
    }
    /// <summary>
    /// Saves the current animator speed before zeroing it, so resume can restore an attack's
    /// motionSpeed instead of 1.
    /// </summary>
    public void pause()
    {
        // パラメータがAnimatorClipの時に更新が行われない問題が発生するため
        // Animator.speedの更新によって対応する
        if (_animator != null && _animator.isActiveAndEnabled)
        {
            _animSpeed = _animator.speed;
            setAnimSpeed(0f);
        }

        if ((_npcAnimator != null) && _npcAnimator.isActiveAndEnabled)
        {
            _npcAnimator.speed = 0f;
        }

        if (_animEventInvoker != null)
        {
            _animEventInvoker.pauseEffectAll();
        }

        if (_powerUpEffect != null)
        {
            _powerUpEffect.pause();
        }

        // Pauses only pooled effects that are marked in use and whose objects are active.
        if (_longRangeAttackEffectCaches != null)
        {
            for (int effectType = 0; effectType < _longRangeAttackEffectCaches.Length; ++effectType)
            {
                EffectCache[] effectCaches = _longRangeAttackEffectCaches[effectType];
                if (effectCaches == null)
                {
                    continue;
                }

                for (int index = 0; index < effectCaches.Length; ++index)
                {
                    if (!effectCaches[index].isActive)
                    {
                        continue;
                    }

                    Effect effect = effectCaches[index].effect;
                    if (effect == null)
                    {
                        continue;
                    }
                    if (!effect.gameObject.activeSelf)
                    {
                        continue;
                    }

                    effect.pause();
                }
            }
        }
    }
    /// <summary>
    /// Mirrors pause: it restores the saved boss animator speed and resumes the same sets of
    /// effects.
    /// </summary>
    public void resume()
    {
        setAnimSpeed(_animSpeed);

        if ((_npcAnimator != null) && _npcAnimator.isActiveAndEnabled)
        {
            _npcAnimator.speed = 1f;
        }

        if (_animEventInvoker != null)
        {
            _animEventInvoker.resumeEffectAll();
        }

        if (_powerUpEffect != null)
        {
            _powerUpEffect.resume();
        }

        if (_longRangeAttackEffectCaches != null)
        {
            for (int effectType = 0; effectType < _longRangeAttackEffectCaches.Length; ++effectType)
            {
                EffectCache[] effectCaches = _longRangeAttackEffectCaches[effectType];
                if (effectCaches == null)
                {
                    continue;
                }

                for (int index = 0; index < effectCaches.Length; ++index)
                {
                    if (!effectCaches[index].isActive)
                    {
                        continue;
                    }

                    Effect effect = effectCaches[index].effect;
                    if (effect == null)
                    {
                        continue;
                    }
                    if (!effect.gameObject.activeSelf)
                    {
                        continue;
                    }

                    effect.resume();
                }
            }
        }
    }

    /// <summary>
    /// Plays a random clip from the labels stored under playKey. It returns SoundManager.INVALID_ID
    /// when there is no voice table, the key is unknown or the label array is empty. delayTime is
    /// passed straight to the sound manager.
    /// </summary>
    public int playVoice(string playKey, float delayTime = -1f)
    {
        if (_voiceTable == null)
        {
            return SoundManager.INVALID_ID;
        }
        if (!_voiceTable.Contains(playKey))
        {
            return SoundManager.INVALID_ID;
        }

        string[] clipLabels = _voiceTable[playKey] as string[];
        if ((clipLabels == null) || (clipLabels.Length <= 0))
        {
            return SoundManager.INVALID_ID;
        }

        return SoundManager.getInstance().playRandom(clipLabels, delayTime);
    }
    public int playSe(string label, float delayTime = -1f)
    {
        return SoundManager.getInstance().play(label, delayTime);
    }

    /// <summary>
    /// Writes world positions into targets from startIndex on and returns how many it wrote,
    /// stopping at the array bounds. During NPC exit it writes a single point at the robot's
    /// origin; otherwise it writes the four footprint corners at the centre's height. Example: size
    /// (4,2,6) and centre (0,1,0) give offsets (±2,1,±3).
    /// </summary>
    public int getCameraTargets(ref Vector3[] targets, int startIndex)
    {
        // 演出用
        if (_bossRobotObj == null)
        {
            return 0;
        }

        Vector3 bossCenter = _bossRobotData.bossCenter;
        Vector3 bossHalfSize = _bossRobotData.bossSize * 0.5f;

        // ※カメラのターゲットの量は追加順（startIndex）によって決まる
        Vector3[] relativeTargetPositions = _fsm.isState(STATE.NPC_EXIT)
            ? new Vector3[]
                {
                    Vector3.zero,
                }
            : new Vector3[]
                {
                    new Vector3(bossHalfSize.x, 0f, bossHalfSize.z) + bossCenter,
                    new Vector3(-bossHalfSize.x, 0f, bossHalfSize.z) + bossCenter,
                    new Vector3(bossHalfSize.x, 0f, -bossHalfSize.z) + bossCenter,
                    new Vector3(-bossHalfSize.x, 0f, -bossHalfSize.z) + bossCenter,
                };

        int addTarget_num = 0;
        for (int pointCount = 0; pointCount < relativeTargetPositions.Length; ++pointCount)
        {
            int targetIndex = startIndex + pointCount;
            if (targets.Length <= targetIndex || targetIndex < 0)
            {
                break;
            }

            targets[targetIndex] = _bossRobotObj.transform.position + relativeTargetPositions[pointCount];

            addTarget_num++;
        }
        return addTarget_num;
    }

    /// <summary>
    /// Returns null for a null prefab. The instance is parented under root only when root is given.
    /// </summary>
    private GameObject instantiateObject(Transform root, GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }

        GameObject result = GameObject.Instantiate(prefab);
        if (result == null)
        {
            return null;
        }

        if (root != null)
        {
            result.transform.SetParent(root);
        }

        return result;
    }
    private void initObjectTransform(GameObject target, Vector3 position)
    {
        if (target == null)
        {
            return;
        }

        target.transform.position = position;
        // Turning 180° about Y makes the model face -Z, which matches the default _bossLookVec of
        // Vector3.back.
        target.transform.rotation = Quaternion.AngleAxis(180f, Vector3.up);
    }
    /// <summary>
    /// Sets up the boss Animator, routes every kind of animation event from the model's
    /// AnimEventReceiver to _animEventInvoker, and caches the parameter table. Each early return
    /// leaves the parameter table null, which turns every later trigger or float into a no-op.
    /// </summary>
    private void initBossRobotAnimation(Transform root)
    {
        if (root == null)
        {
            return;
        }
        if(_bossRobotObj == null)
        {
            return;
        }

        _animator = _bossRobotObj.GetComponent<Animator>();
        if(_animator == null)
        {
            return;
        }

        _animEventInvoker.init(root, _bossRobotObj.transform, _animator, this);

        AnimEventReceiver animEventReceiver = _bossRobotObj.GetComponent<AnimEventReceiver>();
        if(animEventReceiver != null)
        {
            animEventReceiver.registerEffectEventInvoker(_animEventInvoker);
            animEventReceiver.registerSoundEventInvoker(_animEventInvoker);
            animEventReceiver.registerVoiceEventInvoker(_animEventInvoker);
            animEventReceiver.registerVibrationEventInvoker(_animEventInvoker);
            animEventReceiver.registerColliderEventInvoker(_animEventInvoker);
            animEventReceiver.registerObjectEventInvoker(_animEventInvoker);
        }

        AnimatorControllerParameter[] parameters = _animator.parameters;
        if (parameters == null)
        {
            return;
        }

        // Keyed by the boxed int hash, so the Contains check in isExistAnimatorParameter matches
        // by value.
        _animatorParameters = new Hashtable(parameters.Length);
        for (int index = 0; index < parameters.Length; ++index)
        {
            AnimatorControllerParameter parameter = parameters[index];
            if (parameter == null)
            {
                continue;
            }

            _animatorParameters.Add(parameter.nameHash, parameter);
        }

        // With no Damage trigger, hits that neither kill nor stun do not change state.
        _isExistDamageMotion = isExistAnimatorParameter(ANIM.TRIG_DAMAGE);
    }
    private void initPowerUpEffect()
    {
        if (_bossRobotObj == null)
        {
            return;
        }

        Transform robotTrans = _bossRobotObj.transform;

        // The power-up effect is found by name anywhere under the model and stopped until the
        // power-up or stun exit plays it.
        Transform powerUpEffect = robotTrans.FindChildRecursively(_bossRobotData.powerUpEffectName);
        if (powerUpEffect != null)
        {
            GameObject effectObject = powerUpEffect.gameObject;
            _powerUpEffect = effectObject.GetComponent<Effect>();
            if (_powerUpEffect != null)
            {
                _powerUpEffect.stop();
            }
        }
    }
    /// <summary>
    /// Builds the random target points and pre-creates the effect and collider pools that
    /// long-range attacks draw from, so no object is instantiated mid-battle.
    /// </summary>
    private void initLongRangeAttack(Transform root)
    {
        if (_blockCtrl == null)
        {
            return;
        }
        if (_bossRobotData == null)
        {
            return;
        }

        IntVector3[] tmp = new IntVector3[_blockCtrl.blockCnt];

        int enableTargetPointCount = 0;
        int mapX_length = _map.mapLengthX;
        int mapY_length = _map.mapLengthY;
        int mapZ_length = _map.mapLengthZ;
        // Each column (x, z) is scanned from the top down and only its topmost block counts. If
        // that block is ridable and not breakable, the cell above it is recorded; otherwise the
        // column yields nothing. Example: a topmost ridable, solid block at y = 2 gives (x, 3, z).
        for (int mapX = 0; mapX < mapX_length; ++mapX)
        {
            for (int mapZ = 0; mapZ < mapZ_length; ++mapZ)
            {
                for (int mapY = mapY_length - 1; mapY >= 0; --mapY)
                {
                    Map.MapElement mapElement = _map.getMapElement(mapX, mapY, mapZ);

                    if (!mapElement.isExistBlock)
                    {
                        continue;
                    }
                    if (!mapElement.block.ridable)
                    {
                        break;
                    }
                    if (mapElement.block.breakable)
                    {
                        break;
                    }

                    tmp[enableTargetPointCount] = new IntVector3(mapX, mapY + 1, mapZ);

                    enableTargetPointCount++;
                    break;
                }
            }
        }

        _enableTargetPoints = new IntVector3[enableTargetPointCount];
        for (int index = 0; index < _enableTargetPoints.Length; ++index)
        {
            _enableTargetPoints[index] = tmp[index];
        }

        BossRobotData.LongRangeAttackParameter[] longRangeAttackParameters = _bossRobotData.longRangeAttackParameters;
        if (longRangeAttackParameters == null || longRangeAttackParameters.Length <= 0)
        {
            return;
        }

        // Each parameter brings up to two prefabs (impact and targeting), hence twice the
        // parameter count as the table size. A prefab shared by several parameters keeps the
        // largest count. Example: A (3x2) uses P and Q, B (1x1) uses P: P = max(max(4,12), 2) = 12
        // and Q = 12.
        GameObject[] effectPrefabs = new GameObject[2];
        int checkInfoTableIndex = 0;
        EffectCountCheckTmp[] effectCountCheckTable = new EffectCountCheckTmp[longRangeAttackParameters.Length * 2];
        for (int paramIndex = 0; paramIndex < longRangeAttackParameters.Length; ++paramIndex)
        {
            int countCandidate = longRangeAttackParameters[paramIndex].multipleFireCount * longRangeAttackParameters[paramIndex].rapidFireCount;
            countCandidate *= EFFECT_COUNT_MAGNIFICATION;

            effectPrefabs[0] = longRangeAttackParameters[paramIndex].impactEffectPrefab;
            effectPrefabs[1] = longRangeAttackParameters[paramIndex].targettingEffectPrefab;

            for (int effectTagIndex = 0; effectTagIndex < effectPrefabs.Length; ++effectTagIndex)
            {
                GameObject prefab = effectPrefabs[effectTagIndex];
                if (prefab == null)
                {
                    continue;
                }

                // Unused entries have a null prefab and never match, because null prefabs are
                // skipped before this search.
                int tmpInfoIndex = Array.FindIndex(effectCountCheckTable, checkInfo => checkInfo.prefab == prefab);
                if (effectCountCheckTable.isValidIndex(tmpInfoIndex))
                {
                    effectCountCheckTable[tmpInfoIndex].effectCnt = Math.Max(effectCountCheckTable[tmpInfoIndex].effectCnt, countCandidate);
                }
                else
                {
                    effectCountCheckTable[checkInfoTableIndex].prefab = prefab;
                    effectCountCheckTable[checkInfoTableIndex].effectCnt = Math.Max(MIN_EFFECT_COUNT, countCandidate);
                    checkInfoTableIndex++;
                }
            }
        }

        int maxEffectCount = 0;
        _longRangeAttackEffectIndices = new Hashtable(effectCountCheckTable.Length);
        // The outer array has one slot per table entry, but addEffectCaches fills only as many as
        // distinct names. The remaining slots stay null and the loops skip them.
        _longRangeAttackEffectCaches = new EffectCache[effectCountCheckTable.Length][];
        for (int tmpIndex = 0; tmpIndex < effectCountCheckTable.Length; ++tmpIndex)
        {
            int effectCount = effectCountCheckTable[tmpIndex].effectCnt;
            addEffectCaches(effectCountCheckTable[tmpIndex].prefab, effectCount, root);

            // The collider pool matches the largest effect pool, since each impact enables at most
            // one collider.
            maxEffectCount = Math.Max(effectCount, maxEffectCount);
        }

        // The collider host is created at the world origin, so activateLongRangeColliderEvent can
        // write a world target position straight into SphereCollider.center.
        GameObject colliders = new GameObject();
        colliders.name = LONG_RANGE_ATTACK_COLLIDERS_NAME;
        if (root != null)
        {
            colliders.transform.SetParent(root);
        }
        colliders.tag = "BossRobotBombExplosionAttackCollider";
        _longRangeColliders = new SphereCollider[maxEffectCount];
        for (int sphereColliderIndex = 0; sphereColliderIndex < maxEffectCount; ++sphereColliderIndex)
        {
            SphereCollider sphereCollider = colliders.AddComponent<SphereCollider>();
            sphereCollider.enabled = false;
            _longRangeColliders[sphereColliderIndex] = sphereCollider;
        }
    }
    /// <summary>
    /// Creates effectCnt stopped instances of prefab under root and stores them in the next free
    /// outer slot. That slot index is the number of names registered so far, so pools fill from 0
    /// in registration order. Pools are keyed by prefab name, so a second prefab whose name is
    /// already registered gets no pool of its own.
    /// </summary>
    private void addEffectCaches(GameObject prefab, int effectCnt, Transform root)
    {
        if (prefab == null)
        {
            return;
        }
        if (root == null)
        {
            return;
        }
        if (_longRangeAttackEffectCaches == null)
        {
            return;
        }
        if (_longRangeAttackEffectIndices == null)
        {
            return;
        }

        string prefabName = prefab.name;

        int checkCacheInfoLoopStartIndex = 0;
        EffectCache[] effectCaches = null;
        if (_longRangeAttackEffectIndices.Contains(prefabName))
        {
            return;
        }

        effectCaches = new EffectCache[effectCnt];
        int effectTagCount = _longRangeAttackEffectIndices.Count;
        _longRangeAttackEffectCaches[effectTagCount] = effectCaches;
        _longRangeAttackEffectIndices.Add(prefabName, effectTagCount);

        for (int cacheinfoIndex = checkCacheInfoLoopStartIndex; cacheinfoIndex < effectCaches.Length; cacheinfoIndex++)
        {
            GameObject cacheInfoPrefab = GameObject.Instantiate(prefab);
            if (cacheInfoPrefab == null)
            {
                continue;
            }

            if (root != null)
            {
                cacheInfoPrefab.transform.SetParent(root);
            }

            effectCaches[cacheinfoIndex].isActive = false;

            Effect effect = cacheInfoPrefab.GetComponent<Effect>();
            if (effect != null)
            {
                effect.stop();
            }

            effectCaches[cacheinfoIndex].effect = effect;
        }
    }

    /// <summary>
    /// The Hashtable indexer yields null for an unknown name, which fails the int test and returns
    /// null.
    /// </summary>
    private EffectCache[] getEffectCaches(string prefabName)
    {
        if (_longRangeAttackEffectCaches == null)
        {
            return null;
        }

        if (_longRangeAttackEffectIndices == null)
        {
            return null;
        }

        object type = _longRangeAttackEffectIndices[prefabName];
        if (!(type is int))
        {
            return null;
        }

        int effectIndex = (int)type;
        if (!_longRangeAttackEffectCaches.isValidIndex(effectIndex))
        {
            return null;
        }

        return _longRangeAttackEffectCaches[effectIndex];
    }
    /// <summary>
    /// Marks the first free pool slot busy and returns its effect, or null when the name is unknown
    /// or every slot is in use. The caller then skips that shot.
    /// </summary>
    private Effect activateEffectFromCache(string prefabName)
    {
        if (_longRangeAttackEffectCaches == null)
        {
            return null;
        }

        if(!_longRangeAttackEffectIndices.Contains(prefabName))
        {
            return null;
        }

        EffectCache[] effectCaches = getEffectCaches(prefabName);
        if(effectCaches == null)
        {
            return null;
        }

        int index = Array.FindIndex(effectCaches, effectCache => !effectCache.isActive);
        if (!effectCaches.isValidIndex(index))
        {
            return null;
        }

        effectCaches[index].isActive = true;

        return effectCaches[index].effect;
    }
    /// <summary>
    /// Finds the slot by effect reference and marks it free. The effect itself is left as it is.
    /// </summary>
    private void deactivateEffectFromCache(string prefabName, Effect effect)
    {
        if (_longRangeAttackEffectCaches == null)
        {
            return;
        }

        if (!_longRangeAttackEffectIndices.Contains(prefabName))
        {
            return;
        }

        EffectCache[] effectCaches = getEffectCaches(prefabName);
        if (effectCaches == null)
        {
            return;
        }

        int index = Array.FindIndex(effectCaches, effectCache => effectCache.effect == effect);
        if (!effectCaches.isValidIndex(index))
        {
            return;
        }

        effectCaches[index].isActive = false;
    }
    /// <summary>
    /// Enables and returns the first disabled collider, or null when all of them are in use.
    /// </summary>
    private SphereCollider activateLongRangeAttackCollider()
    {
        if (_longRangeColliders == null)
        {
            return null;
        }

        int targetIndex = Array.FindIndex(_longRangeColliders, col => !col.enabled);
        if (!_longRangeColliders.isValidIndex(targetIndex))
        {
            return null;
        }

        SphereCollider sphereCollider = _longRangeColliders[targetIndex];
        sphereCollider.enabled = true;

        return sphereCollider;
    }
    /// <summary>
    /// Swaps in the exit animation controller and forwards only sound and voice events from the NPC
    /// model.
    /// </summary>
    private void initBossNpcAnimation()
    {
        if (_bossNpcObj == null)
        {
            return;
        }

        if (_bossRobotData == null)
        {
            return;
        }

        _npcAnimator = _bossNpcObj.GetComponent<Animator>();
        _npcAnimator.runtimeAnimatorController = _bossRobotData.bossNpcExitAnimation;

        AnimEventReceiver animEventReceiver = _bossNpcObj.GetComponent<AnimEventReceiver>();
        if(animEventReceiver != null)
        {
            BossRobotNpcAnimEventInvoker animEventInvoker = new BossRobotNpcAnimEventInvoker();
            animEventInvoker.init(this);
            animEventReceiver.registerSoundEventInvoker(animEventInvoker);
            animEventReceiver.registerVoiceEventInvoker(animEventInvoker);
        }
    }

    /// <summary>
    /// Fills both tables from one list. The route-point table keeps every action and sums
    /// routePointWeight, while the normal table drops STOP and sums weight. Example:
    /// DEFAULT(w5,rp1), STOP(w9,rp3), LONG(w2,rp0) give a normal table [DEFAULT, LONG] with sum 7
    /// and a route table of all three with sum 4. A null list keeps the current tables.
    /// </summary>
    private void createActionTable(BossRobotData.ActionData[] actions)
    {
        if (actions == null)
        {
            return;
        }

        _routePointActionWeightSum = 0u;
        _routePointActionTable = new BossRobotData.ActionData[actions.Length];

        int normalActionsCount = 0;
        for (int index = 0; index < actions.Length; ++index)
        {
            _routePointActionTable[index] = actions[index];
            _routePointActionWeightSum += actions[index].routePointWeight;

            if (actions[index].actionType == BossRobotData.ACTION_TYPE.STOP)
            {
                continue;
            }

            ++normalActionsCount;
        }

        _actionWeightSum = 0u;
        _actionTable = new BossRobotData.ActionData[normalActionsCount];

        int actionTableIndex = 0;
        for (int index = 0; index < actions.Length; ++index)
        {
            if (actions[index].actionType == BossRobotData.ACTION_TYPE.STOP)
            {
                continue;
            }

            _actionTable[actionTableIndex] = actions[index];
            _actionWeightSum += actions[index].weight;
            ++actionTableIndex;
        }
    }
    /// <summary>
    /// Sizes the core and part arrays by the isCore count. initPartsTable relies on these sizes
    /// when it fills them in the same order.
    /// </summary>
    private void createPartsTable()
    {
        if (_bossRobotData == null)
        {
            return;
        }

        BossRobotData.PartData[] partDatas = _bossRobotData.parts;
        if (partDatas == null)
        {
            return;
        }

        int coreCount = 0;
        int partsCount = 0;
        for (int index = 0; index < partDatas.Length; ++index)
        {
            if (partDatas[index].isCore)
            {
                ++coreCount;
            }
            else
            {
                ++partsCount;
            }
        }

        _coreParts = new PartInfo[coreCount];
        _parts = new PartInfo[partsCount];
    }
    /// <summary>
    /// For each part, resolves the objects toggled at break, the renderer and material slot found
    /// by material name, the original colours and the collider set. It also attaches a
    /// CollisionEventReceiver to each collider object so trigger hits reach onTriggerEnter.
    /// </summary>
    private void initPartsTable()
    {
        if (_bossRobotObj == null)
        {
            return;
        }
        if (_bossRobotData == null)
        {
            return;
        }

        BossRobotData.PartData[] partDatas = _bossRobotData.parts;
        if (partDatas == null)
        {
            return;
        }

        int coreIndex = 0;
        int partIndex = 0;
        // Includes inactive renderers, so a part whose mesh starts hidden can still be matched.
        Renderer[] renderers = _bossRobotObj.GetComponentsInChildren<Renderer>(true);
        for (int index = 0; index < partDatas.Length; ++index)
        {
            Transform root = _bossRobotObj.transform;

            string activateObjectName = partDatas[index].activateObjectNameAtBreak;
            GameObject activateObject = null;
            if (!string.IsNullOrEmpty(activateObjectName))
            {
                Transform child = root.FindChildRecursively(activateObjectName);
                if (child != null)
                {
                    activateObject = child.gameObject;
                }
            }

            string deactivateObjectName = partDatas[index].deactivateObjectNameAtBreak;
            GameObject deactivateObject = null;
            if (!string.IsNullOrEmpty(deactivateObjectName))
            {
                Transform child = root.FindChildRecursively(deactivateObjectName);
                if (child != null)
                {
                    deactivateObject = child.gameObject;
                }
            }

            int targetMaterialIndex;
            Renderer targetRenderer = findRendererByMaterialName(renderers,
                                                                 partDatas[index].materialName,
                                                                 out targetMaterialIndex);
            Material baseMaterial = null;
            if (targetRenderer != null)
            {
                Material[] materials = targetRenderer.sharedMaterials;
                if (materials != null &&
                    materials.isValidIndex(targetMaterialIndex))
                {
                    baseMaterial = materials[targetMaterialIndex];
                }
            }

            string[] colliderNames = partDatas[index].colliderObjectNames;
            // Used as a name set for findPartIteration. Collider names must be unique within a
            // part, since Hashtable.Add throws on a duplicate key.
            Hashtable colliderTable = new Hashtable(colliderNames.Length);
            for (int colliderNameIndex = 0; colliderNameIndex < colliderNames.Length; ++colliderNameIndex)
            {
                colliderTable.Add(colliderNames[colliderNameIndex], colliderNames[colliderNameIndex]);
            }

            PartInfo partInfo = new PartInfo();
            partInfo.activateObjectAtBreak = activateObject;
            partInfo.deactivateObjectAtBreak = deactivateObject;
            partInfo.hp = partDatas[index].hp;
            partInfo.maxHp = partDatas[index].hp;
            partInfo.renderer = targetRenderer;
            partInfo.materialIndex = targetMaterialIndex;
            partInfo.baseMaterial = baseMaterial;
            // A per-boss copy, so the colour write in setRendererMaterial changes the copy and not
            // the shared asset.
            partInfo.materialAtBreak = (partDatas[index].materialAtBreak == null)
                                       ? null
                                       : GameObject.Instantiate(partDatas[index].materialAtBreak);
            partInfo.colliderObjectNames = colliderTable;

            // Missing material or property yields white, which then becomes both the original and
            // the current target colour.
            Color originalAlbedoColor = getMaterialColor(baseMaterial, ALBEDO_COLOR_SHADER_PROPERTY);
            partInfo.albedo.original = originalAlbedoColor;
            partInfo.albedo.current = originalAlbedoColor;

            Color originalEmissionColor = getMaterialColor(baseMaterial, EMISSION_COLOR_SHADER_PROPERTY);
            partInfo.emission.original = originalEmissionColor;
            partInfo.emission.current = originalEmissionColor;

            for (int colliderNameIndex = 0; colliderNameIndex < colliderNames.Length; ++colliderNameIndex)
            {
                string colliderName = colliderNames[colliderNameIndex];
                if (string.IsNullOrEmpty(colliderName))
                {
                    continue;
                }

                Transform child = root.FindChildRecursively(colliderName);
                CollisionEventReceiver eventReceiver = child.gameObject.AddComponent<CollisionEventReceiver>();
                eventReceiver.registerCallback(onTriggerEnter, null);
            }

            if (partDatas[index].isCore)
            {
                _coreParts[coreIndex] = partInfo;
                ++coreIndex;
            }
            else
            {
                _parts[partIndex] = partInfo;
                ++partIndex;
            }
        }
    }

    /// <summary>
    /// Only clears the cancel marks. Pending schedules still fire, but a hit can no longer remove
    /// them.
    /// </summary>
    private void clearAttackScheduleCache()
    {
        for (int index = 0; index < _cancelableScheduleFlgs.Length; ++index)
        {
            _cancelableScheduleFlgs[index] = false;
        }
    }
    /// <summary>
    /// Stops every pooled effect and disables every collider, whichever attack started them. It is
    /// used when a hit cancels a long-range attack.
    /// </summary>
    private void deactivateLongRangeAttackObjects()
    {
        if (_longRangeAttackEffectCaches == null)
        {
            return;
        }

        for (int effectTypeIndex = 0; effectTypeIndex < _longRangeAttackEffectCaches.Length; ++effectTypeIndex)
        {
            EffectCache[] effectCaches = _longRangeAttackEffectCaches[effectTypeIndex];
            if (effectCaches == null)
            {
                continue;
            }

            for (int index = 0; index < effectCaches.Length; ++index)
            {
                effectCaches[index].isActive = false;

                Effect effect = effectCaches[index].effect;
                if (effect == null)
                {
                    continue;
                }

                effect.stop();
            }
        }

        for (int index = 0; index < _longRangeColliders.Length; ++index)
        {
            SphereCollider sphereCollider = _longRangeColliders[index];
            if (sphereCollider == null)
            {
                continue;
            }

            sphereCollider.enabled = false;
        }
    }

    /// <summary>
    /// Ids outside the flag array, including the -1 the scheduler returns on failure, are ignored.
    /// </summary>
    private void setScheduleCancelableFlg(int scheduleId, bool flg)
    {
        if (!_cancelableScheduleFlgs.isValidIndex(scheduleId))
        {
            return;
        }

        _cancelableScheduleFlgs[scheduleId] = flg;
    }

    /// <summary>
    /// Removes every schedule marked cancelable and clears its mark. Schedules that were never
    /// marked keep running.
    /// </summary>
    private void removeCancelableSchedules()
    {
        for (int index = 0; index < _cancelableScheduleFlgs.Length; ++index)
        {
            if (!_cancelableScheduleFlgs[index])
            {
                continue;
            }

            _scheduler.removeSchedule(index);
            _cancelableScheduleFlgs[index] = false;
        }
    }

    private FsmSystem.ACTION executeActionDeterminate(FsmSystem fsm)
    {
        // If no action matches the drawn number, _currentAction keeps its previous value. If the
        // resulting type has no table entry, the state stays here and a new draw follows on the
        // next execute.
        selectActionFromWeight(_actionTable, _actionWeightSum, ref _currentAction);

        BossRobotData.ACTION_TYPE actionType = _currentAction.actionType;
        changeStateFromAction(actionType);

        return FsmSystem.ACTION.END;
    }
    private FsmSystem.ACTION executeRoutePointActionDeterminate(FsmSystem fsm)
    {
        selectActionFromRoutePointWeight(_routePointActionTable, _routePointActionWeightSum, ref _currentAction);

        BossRobotData.ACTION_TYPE actionType = _currentAction.actionType;
        switch (actionType)
        {
            case BossRobotData.ACTION_TYPE.DEFAULT:
                // Only the default action needs a new route here; the other action states pick one
                // in their own entry handlers.
                selectRoute();
                break;
        }

        // Resetting the turn point here keeps the default action from reacting again to the
        // endpoint that triggered this draw until the boss has moved away from it.
        _turnPoint = _bossRobotObj.transform.position;

        changeStateFromAction(actionType);

        return FsmSystem.ACTION.END;
    }

    private void entryNpcExit(FsmSystem fsm)
    {
        if (_bossNpcObj != null)
        {
            _bossNpcObj.SetActive(true);
        }
    }
    /// <summary>
    /// Switches to APPEAR once the Jump-tagged NPC animation has played past its first full run, or
    /// at once when there is no NPC animator.
    /// </summary>
    private FsmSystem.ACTION executeNpcExit(FsmSystem fsm)
    {
        if (_npcAnimator == null)
        {
            _fsm.setState(STATE.APPEAR);

            return FsmSystem.ACTION.CONTINUE;
        }

        AnimatorStateInfo stateInfo = _npcAnimator.GetCurrentAnimatorStateInfo(0);
        if (stateInfo.IsTag(ANIM_JUMP_TAG) && 1f < stateInfo.normalizedTime)
        {
            _fsm.setState(STATE.APPEAR);

            return FsmSystem.ACTION.CONTINUE;
        }

        return FsmSystem.ACTION.END;
    }
    private void exitNpcExit(FsmSystem fsm)
    {
        if (_bossNpcObj == null)
        {
            return;
        }

        _bossNpcObj.SetActive(false);
    }

    /// <summary>
    /// Shows the boss, registers onEnterDefaultState with every CallbackRegister behaviour on the
    /// animator, and picks the first move target. The flag is set true so the first callback can
    /// start the default action.
    /// </summary>
    private void entryAppearAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = true;

        if (_bossRobotObj != null)
        {
            _bossRobotObj.SetActive(true);

            _turnPoint = _bossRobotObj.transform.position;
        }

        if (_animator != null)
        {
            CallbackRegister[] registers = _animator.GetBehaviours<CallbackRegister>();
            if (registers != null)
            {
                for (int index = 0; index < registers.Length; ++index)
                {
                    CallbackRegister register = registers[index];
                    if (register == null)
                    {
                        continue;
                    }

                    register.registerCallback(onEnterDefaultState);
                }
            }
        }

        selectRoute();
    }
    /// <summary>
    /// Moves to START_WAIT once the animator reaches an AppearIdle-tagged state. exitAppear then
    /// reports the appearance as finished.
    /// </summary>
    private FsmSystem.ACTION executeAppear(FsmSystem fsm)
    {
        if (_animator.GetCurrentAnimatorStateInfo(0).IsTag(ANIM_APPEAR_IDLE_TAG))
        {
            _fsm.setState(STATE.START_WAIT);

            return FsmSystem.ACTION.CONTINUE;
        }

        return FsmSystem.ACTION.END;
    }
    private void exitAppear(FsmSystem fsm)
    {
        _isFinishedAppear = true;
    }

    /// <summary>
    /// Fires the rotation motion only when the boss is not yet facing _bossLookVec.
    /// executeCorrectDirection does the actual turning.
    /// </summary>
    private void entryCorrectDirection(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = true;

        Quaternion targetQuat = Quaternion.LookRotation(_bossLookVec, Vector3.up);
        if ((_referenceTrans != null) &&
            !isNearlyEqualEuler(_referenceTrans.rotation, targetQuat, ROTATION_FINISH_ANGLE_THREASHOLD))
        {
            setAnimParamTrigger(ANIM.TRIG_ROTATION);
        }
    }
    /// <summary>
    /// Turns by at most one frame's step toward _bossLookVec. Once within tolerance it snaps
    /// exactly and starts the default action.
    /// </summary>
    private FsmSystem.ACTION executeCorrectDirection(FsmSystem fsm)
    {
        Quaternion targetQuat = Quaternion.LookRotation(_bossLookVec, Vector3.up);
        if ((_referenceTrans != null) &&
            isNearlyEqualEuler(_referenceTrans.rotation, targetQuat, ROTATION_FINISH_ANGLE_THREASHOLD))
        {
            _referenceTrans.rotation = targetQuat;
            _fsm.setState(STATE.DEFAULT_ACTION);

            return FsmSystem.ACTION.END;
        }

        rotation(targetQuat);

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Disables the animator callback path while walking, and starts the countdown to the next
    /// weighted action.
    /// </summary>
    private void entryDefaultAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = false;

        _countDownTimer = _bossRobotData.actionCicle;
    }
    /// <summary>
    /// Each frame: power up when core HP first falls to the trigger value, correct the facing if it
    /// has drifted, then move, then check for a route endpoint before the action timer. Reaching an
    /// endpoint therefore takes priority over an expiring timer in the same frame.
    /// </summary>
    private FsmSystem.ACTION executeDefaultAction(FsmSystem fsm)
    {
        if (!_isPowerUp &&
            coreHp <= _bossRobotData.powerUpTriggerHp)
        {
            _fsm.setState(STATE.POWER_UP_ACTION);

            return FsmSystem.ACTION.CONTINUE;
        }

        Quaternion targetQuat = Quaternion.LookRotation(_bossLookVec, Vector3.up);

        if ((_referenceTrans != null) &&
            !isNearlyEqualEuler(_referenceTrans.rotation, targetQuat, ROTATION_FINISH_ANGLE_THREASHOLD))
        {
            _fsm.setState(STATE.CORRECT_DIRECTION);
            return FsmSystem.ACTION.CONTINUE;
        }

        _countDownTimer -= TimeAdapter.getInstance().deltaTime;

        // 移動処理
        if (_bossRobotData.rotateType == BossRobotData.ROTATE_TYPE.DIRECTIONAL)
        {
            // Walks straight toward the target, capping each step at speed * deltaTime. Example:
            // speed 3 and deltaTime 0.02 allow 0.06 per frame; with 0.04 left, the boss lands
            // exactly on the target.
            Vector3 movingVec = _moveTargetPoint - _bossRobotObj.transform.position;
            Vector3 direction = movingVec.normalized;
            setAnimParamFloat(ANIM.FLOAT_MOVE_VEC_X, direction.x);
            setAnimParamFloat(ANIM.FLOAT_MOVE_VEC_Z, direction.z);
            // Directional bosses never turn while walking, so the turn blend stays at zero.
            setAnimParamFloat(ANIM.FLOAT_ROTATION_Y, .0f);

            float distance = TimeAdapter.getInstance().deltaTime * _moveSpeed;
            if (movingVec.sqrMagnitude > distance * distance)
            {
                movingVec = direction * distance;
            }

            _position += movingVec;

            _bossRobotObj.transform.position = _position;
        }
        else
        {
            // In the non-directional mode the boss turns toward the target at the capped rate and
            // moves along its new forward, so its path curves. afterVec is a unit vector, scaled
            // by one frame's step, or by the remaining distance when the target is closer.
            Vector3 prevVec = _referenceTrans.forward;

            Vector3 targetVec = _moveTargetPoint - _bossRobotObj.transform.position;
            Quaternion rot = Quaternion.LookRotation(targetVec, Vector3.up);
            rotation(rot);

            Vector3 afterVec = _referenceTrans.forward;

            _bossLookVec = afterVec;

            float angle = Vector3.Angle(prevVec, afterVec);
            // The unsigned turn angle a becomes the blend direction (sin a, cos a). Example:
            // turning 30° this frame gives (0.5, 0.866), and no turn gives (0, 1).
            Vector3 direction = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;

            setAnimParamFloat(ANIM.FLOAT_MOVE_VEC_X, direction.x);
            setAnimParamFloat(ANIM.FLOAT_MOVE_VEC_Z, direction.z);

            float distance = TimeAdapter.getInstance().deltaTime * _moveSpeed;
            if (targetVec.sqrMagnitude > distance * distance)
            {
                afterVec *= distance;
            }
            else
            {
                afterVec *= targetVec.magnitude;
            }

            _position += afterVec;

            _bossRobotObj.transform.position = _position;
        }

        // The route-end check runs only when the move target is inside the turn-point sphere or
        // the boss has left that sphere, so the endpoint the leg started from is not detected
        // again at once.
        if (CollisionUtility.isHitPointAndSphere(_turnPoint, _moveTargetPoint, TURN_CHECK_THRESHOLD) ||
            !CollisionUtility.isHitPointAndSphere(_turnPoint, _bossRobotObj.transform.position, TURN_CHECK_THRESHOLD))
        {
            if (isHitRoutesPoint(_moveRoutes, ROUTE_REACH_CHECK_THRESHOLD))
            {
                _fsm.setState(STATE.ROUTE_POINT_ACTION_DETERMINATE);
                return FsmSystem.ACTION.CONTINUE;
            }
        }

        // A negative timer means actionCicle has run out, so a new weighted action is drawn.
        if (0f > _countDownTimer)
        {
            _fsm.setState(STATE.ACTION_DETERMINATE);
            return FsmSystem.ACTION.CONTINUE;
        }

        return FsmSystem.ACTION.END;
    }
    private void exitDefaultAction(FsmSystem fsm)
    {
        // Restores normal animator speed in case another state changed it.
        setAnimSpeed(1f);
    }

    /// <summary>
    /// actionIndex selects the stop parameters. When it is out of range the timer is zeroed and
    /// neither the Idle trigger nor a new route is set. executeStopAction counts down and feeds the
    /// remaining time to the animator's IdleTime float.
    /// </summary>
    private void entryStopAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = true;

        if (_bossRobotData.stopParameters.Length <= _currentAction.actionIndex)
        {
            _countDownTimer = .0f;

            return;
        }

        BossRobotData.StopParameter stopParameter = _bossRobotData.stopParameters[_currentAction.actionIndex];

        _countDownTimer = stopParameter.stopTime;
        setAnimParamTrigger(ANIM.TRIG_STOP);

        selectRoute();
    }
    private FsmSystem.ACTION executeStopAction(FsmSystem fsm)
    {
        _countDownTimer -= TimeAdapter.getInstance().deltaTime;
        setAnimParamFloat(ANIM.FLOAT_STOP_TIME, _countDownTimer);

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Resolves the attack target once and stores it, so the turn aims at a fixed point. A target
    /// on top of the boss, or an already aligned facing, skips the rotation motion.
    /// </summary>
    private void entryPreCloseRangeAttackAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = false;

        BossRobotData.CloseRangeAttackParameter actionParam = _bossRobotData.closeRangeAttackParameters[_currentAction.actionIndex];
        if (!actionParam.isLookToTarget)
        {
            return;
        }

        _attackTargetPoint = getTargetPos(actionParam.targetType, MapUtility.indexToPos(actionParam.targetPos));
        Vector3 sub = _attackTargetPoint - _bossRobotObj.transform.position;

        if (sub.sqrMagnitude <= float.Epsilon)
        {
            return;
        }

        Quaternion targetQuat = Quaternion.LookRotation(sub, Vector3.up);
        if ((_referenceTrans != null) &&
            !isNearlyEqualEuler(_referenceTrans.rotation, targetQuat, ROTATION_FINISH_ANGLE_THREASHOLD))
        {
            setAnimParamTrigger(ANIM.TRIG_ROTATION);
        }
    }
    /// <summary>
    /// Turns toward the stored target at the capped rate and starts the attack once aligned,
    /// snapping to the exact rotation. Attacks that do not look at the target, or a target on top
    /// of the boss, start at once.
    /// </summary>
    private FsmSystem.ACTION executePreCloseRangeAttackAction(FsmSystem fsm)
    {
        BossRobotData.CloseRangeAttackParameter actionParam = _bossRobotData.closeRangeAttackParameters[_currentAction.actionIndex];
        if (!actionParam.isLookToTarget)
        {
            _fsm.setState(STATE.CLOSE_RANGE_ATTACK_ACTION);

            return FsmSystem.ACTION.CONTINUE;
        }

        Vector3 sub = _attackTargetPoint - _bossRobotObj.transform.position;

        if (sub.sqrMagnitude <= float.Epsilon)
        {
            _fsm.setState(STATE.CLOSE_RANGE_ATTACK_ACTION);
            return FsmSystem.ACTION.CONTINUE;
        }

        Quaternion targetQuat = Quaternion.LookRotation(sub, Vector3.up);
        if ((_referenceTrans != null) &&
            isNearlyEqualEuler(_referenceTrans.rotation, targetQuat, ROTATION_FINISH_ANGLE_THREASHOLD))
        {
            _referenceTrans.rotation = targetQuat;
            _fsm.setState(STATE.CLOSE_RANGE_ATTACK_ACTION);

            return FsmSystem.ACTION.CONTINUE;
        }

        rotation(targetQuat);

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Fires the attack's own trigger by name hash (skipped if the controller lacks it), applies
    /// its motion speed, and picks the next move target for after the attack.
    /// </summary>
    private void entryCloseRangeAttackAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = true;

        BossRobotData.CloseRangeAttackParameter[] actionParams = _bossRobotData.closeRangeAttackParameters;
        if (!actionParams.isValidIndex(_currentAction.actionIndex))
        {
            return;
        }

        BossRobotData.CloseRangeAttackParameter actionParam = actionParams[_currentAction.actionIndex];
        int animNameHash = Animator.StringToHash(actionParam.motionTriggerName);
        setAnimParamTrigger(animNameHash);
        setAnimSpeed(actionParam.motionSpeed);

        selectRoute();
    }
    /// <summary>
    /// Resets speed and turns off any hit colliders that animation events left active.
    /// </summary>
    private void exitCloseRangeAttackAction(FsmSystem fsm)
    {
        setAnimSpeed(1f);

        if(_animEventInvoker != null)
        {
            _animEventInvoker.resetColliderActive();
        }
    }

    /// <summary>
    /// Same turning preparation as the close-range attack, read from the long-range parameters.
    /// </summary>
    private void entryPreLongRangeAttackAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = false;

        BossRobotData.LongRangeAttackParameter actionParam = _bossRobotData.longRangeAttackParameters[_currentAction.actionIndex];
        if (!actionParam.isLookToTarget)
        {
            return;
        }

        _attackTargetPoint = getTargetPos(actionParam.targetType, MapUtility.indexToPos(actionParam.targetPos));
        Vector3 sub = _attackTargetPoint - _bossRobotObj.transform.position;

        if (sub.sqrMagnitude <= float.Epsilon)
        {
            return;
        }

        Quaternion targetQuat = Quaternion.LookRotation(sub, Vector3.up);
        if ((_referenceTrans != null) &&
            !isNearlyEqualEuler(_referenceTrans.rotation, targetQuat, ROTATION_FINISH_ANGLE_THREASHOLD))
        {
            setAnimParamTrigger(ANIM.TRIG_ROTATION);
        }
    }
    /// <summary>
    /// Same alignment loop as the close-range attack, ending in LONG_RANGE_ATTACK_ACTION.
    /// </summary>
    private FsmSystem.ACTION executePreLongRangeAttackAction(FsmSystem fsm)
    {
        BossRobotData.LongRangeAttackParameter actionParam = _bossRobotData.longRangeAttackParameters[_currentAction.actionIndex];
        if (!actionParam.isLookToTarget)
        {
            _fsm.setState(STATE.LONG_RANGE_ATTACK_ACTION);

            return FsmSystem.ACTION.CONTINUE;
        }

        Vector3 sub = _attackTargetPoint - _bossRobotObj.transform.position;

        if (sub.sqrMagnitude <= float.Epsilon)
        {
            _fsm.setState(STATE.LONG_RANGE_ATTACK_ACTION);
            return FsmSystem.ACTION.CONTINUE;
        }

        Quaternion targetQuat = Quaternion.LookRotation(sub, Vector3.up);
        if ((_referenceTrans != null) &&
            isNearlyEqualEuler(_referenceTrans.rotation, targetQuat, ROTATION_FINISH_ANGLE_THREASHOLD))
        {
            _referenceTrans.rotation = targetQuat;
            _fsm.setState(STATE.LONG_RANGE_ATTACK_ACTION);

            return FsmSystem.ACTION.CONTINUE;
        }

        rotation(targetQuat);

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Schedules rapidFireCount volleys of multipleFireCount targeting events. All shots in a
    /// volley share one delay, and each volley comes shootInterval later. Example: delay 0.5,
    /// interval 0.3, 3 volleys of 2 fire 2 shots at 0.5, 0.8 and 1.1 s. Each shot resolves its own
    /// target when it fires.
    /// </summary>
    private void entryLongRangeAttackAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = true;

        BossRobotData.LongRangeAttackParameter[] actionParams = _bossRobotData.longRangeAttackParameters;
        if (!actionParams.isValidIndex(_currentAction.actionIndex))
        {
            return;
        }

        BossRobotData.LongRangeAttackParameter actionParam = actionParams[_currentAction.actionIndex];
        int animNameHash = Animator.StringToHash(actionParam.motionTriggerName);
        setAnimParamTrigger(animNameHash);
        setAnimSpeed(actionParam.motionSpeed);

        float delayTime = actionParam.shootDelay;
        for (int rapidFireIndex = 0; rapidFireIndex < actionParam.rapidFireCount; ++rapidFireIndex)
        {
            for (int multipleFireIndex = 0; multipleFireIndex < actionParam.multipleFireCount; ++multipleFireIndex)
            {
                LongRangeAttackScheduleParam param = new LongRangeAttackScheduleParam();
                param.actionParam = actionParam;
                int scheduleId = _scheduler.addSchedule(targettingEvent, param, delayTime);
                // -1 means the scheduler had no room, so that shot is simply not fired.
                if (scheduleId != -1)
                {
                    setScheduleCancelableFlg(scheduleId, true);
                }
            }

            delayTime += actionParam.shootInterval;
        }

        selectRoute();
    }
    /// <summary>
    /// Pending shots keep firing after the state ends, but they are no longer cancelable by a hit.
    /// </summary>
    private void exitLongRangeAttackAction(FsmSystem fsm)
    {
        setAnimSpeed(1f);

        clearAttackScheduleCache();
    }

    /// <summary>
    /// One shot's chain. It shows the targeting effect now, sized to the hit diameter (hitRadius *
    /// 2); after impactEffectDelay it stops that effect and runs impactEvent; after seDelay it
    /// plays the shot's sound. With isEnableAllCancel the follow-ups are marked cancelable, and if
    /// the stop could not be scheduled, the pool slot is freed at once.
    /// </summary>
    public void targettingEvent(TimeScheduler.IScheduleParam param, int scheduleId)
    {
        setScheduleCancelableFlg(scheduleId, false);

        if(!(param is LongRangeAttackScheduleParam))
        {
            return;
        }

        LongRangeAttackScheduleParam actionParam = (LongRangeAttackScheduleParam)param;
        BossRobotData.LongRangeAttackParameter longRangeAttackParam = actionParam.actionParam;

        GameObject prefab = longRangeAttackParam.targettingEffectPrefab;
        if (prefab == null)
        {
            return;
        }

        string prefabName = prefab.name;
        Effect effect = activateEffectFromCache(prefabName);
        if (effect == null)
        {
            return;
        }

        playSe(SE.TARGETTING);
        // The target is resolved here and captured by the impact lambda, so the impact lands where
        // the marker was placed even if the target moves.
        Vector3 targetPos = getTargetPos(longRangeAttackParam.targetType, MapUtility.indexToPos(longRangeAttackParam.targetPos));
        GameObject impactObj = effect.gameObject;
        impactObj.transform.position = targetPos;
        Vector3 scaleVec = Vector3.one * longRangeAttackParam.hitRadius * 2f;
        impactObj.transform.localScale = scaleVec;
        effect.setParticleScale(scaleVec);
        effect.play();

        StopEffectScheduleParam stopEffectParam = new StopEffectScheduleParam();
        stopEffectParam.effect = effect;
        stopEffectParam.prefabName = prefabName;
        int stopEffectScheduleId = _scheduler.addSchedule(stopEffectEvent, stopEffectParam, longRangeAttackParam.impactEffectDelay);
        int impactEffectScheduleId = _scheduler.addSchedule(
            (TimeScheduler.IScheduleParam bridgeParam, int id) => { impactEvent(targetPos, bridgeParam, id); },
            param,
            longRangeAttackParam.impactEffectDelay);

        PlaySeScheduleParam playSeParam = new PlaySeScheduleParam();
        playSeParam.seLabelName = longRangeAttackParam.seLabelName;
        int playSeScheduleId = _scheduler.addSchedule(playSeEvent, playSeParam, longRangeAttackParam.seDelay);

        if (longRangeAttackParam.isEnableAllCancel)
        {
            if (stopEffectScheduleId != -1)
            {
                setScheduleCancelableFlg(stopEffectScheduleId, true);
            }
            else
            {
                deactivateEffectFromCache(prefabName, effect);
            }

            if (impactEffectScheduleId != -1)
            {
                setScheduleCancelableFlg(impactEffectScheduleId, true);
            }

            if (playSeScheduleId != -1)
            {
                setScheduleCancelableFlg(playSeScheduleId, true);
            }
        }
    }
    /// <summary>
    /// Plays the impact effect at the captured point and schedules the hit collider after
    /// collisionDelay. The impact effect gets no stop schedule; the loop in update frees its slot
    /// once it stops playing.
    /// </summary>
    public void impactEvent(Vector3 targetPos, TimeScheduler.IScheduleParam param, int scheduleId)
    {
        setScheduleCancelableFlg(scheduleId, false);

        if (!(param is LongRangeAttackScheduleParam))
        {
            return;
        }

        LongRangeAttackScheduleParam actionParam = (LongRangeAttackScheduleParam)param;
        BossRobotData.LongRangeAttackParameter longRangeAttackParam = actionParam.actionParam;

        GameObject prefab = longRangeAttackParam.impactEffectPrefab;
        if (prefab == null)
        {
            return;
        }

        string prefabName = prefab.name;
        Effect effect = activateEffectFromCache(prefabName);
        if(effect == null)
        {
            return;
        }

        GameObject effectObj = effect.gameObject;
        effectObj.transform.position = targetPos;
        effect.play();

        int activateColliderScheduleId = _scheduler.addSchedule(
            (TimeScheduler.IScheduleParam bridgeParam, int id) => { activateLongRangeColliderEvent(targetPos, bridgeParam, id); },
            param,
            longRangeAttackParam.collisionDelay);
        if (longRangeAttackParam.isEnableAllCancel && activateColliderScheduleId != -1)
        {
            setScheduleCancelableFlg(activateColliderScheduleId, true);
        }
    }
    public void playSeEvent(TimeScheduler.IScheduleParam param, int scheduleId)
    {
        setScheduleCancelableFlg(scheduleId, false);

        if (!(param is PlaySeScheduleParam))
        {
            return;
        }

        PlaySeScheduleParam seParam = (PlaySeScheduleParam)param;

        playSe(seParam.seLabelName);
    }
    /// <summary>
    /// Enables a pooled sphere at the target with radius hitRadius and schedules its disable after
    /// collisionTime. If the pool is exhausted the shot deals no hit. Under isEnableAllCancel a
    /// failed disable schedule turns the sphere off at once.
    /// </summary>
    public void activateLongRangeColliderEvent(Vector3 targetPos, TimeScheduler.IScheduleParam param, int scheduleId)
    {
        setScheduleCancelableFlg(scheduleId, false);

        if (!(param is LongRangeAttackScheduleParam))
        {
            return;
        }

        LongRangeAttackScheduleParam actionParam = (LongRangeAttackScheduleParam)param;
        BossRobotData.LongRangeAttackParameter attackParam = actionParam.actionParam;

        SphereCollider sphereCollider = activateLongRangeAttackCollider();
        if(sphereCollider == null)
        {
            return;
        }

        sphereCollider.center = targetPos;
        sphereCollider.radius = attackParam.hitRadius;

        DeactivateColliderScheduleParam deactivateColliderParam = new DeactivateColliderScheduleParam();
        deactivateColliderParam.collider = sphereCollider;
        int deactivateColliderScheduleId = _scheduler.addSchedule(deactivateLongRangeColliderEvent, deactivateColliderParam, attackParam.collisionTime);
        if(attackParam.isEnableAllCancel)
        {
            if (deactivateColliderScheduleId != -1)
            {
                setScheduleCancelableFlg(deactivateColliderScheduleId, true);
            }
            else
            {
                sphereCollider.enabled = false;
            }
        }
    }
    /// <summary>
    /// Disables the sphere carried by the param. Wrong param types and null colliders are ignored.
    /// </summary>
    public void deactivateLongRangeColliderEvent(TimeScheduler.IScheduleParam param, int scheduleId)
    {
        setScheduleCancelableFlg(scheduleId, false);

        if (!(param is DeactivateColliderScheduleParam))
        {
            return;
        }

        DeactivateColliderScheduleParam actionParam = (DeactivateColliderScheduleParam)param;

        SphereCollider sphereCollider = actionParam.collider;
        if(sphereCollider == null)
        {
            return;
        }

        sphereCollider.enabled = false;
    }
    /// <summary>
    /// Stops the targeting effect and frees its pool slot by name and reference.
    /// </summary>
    public void stopEffectEvent(TimeScheduler.IScheduleParam param, int scheduleId)
    {
        setScheduleCancelableFlg(scheduleId, false);

        if (!(param is StopEffectScheduleParam))
        {
            return;
        }

        StopEffectScheduleParam actionParam = (StopEffectScheduleParam)param;
        
        Effect effect = actionParam.effect;
        if (effect == null)
        {
            return;
        }

        effect.stop();

        deactivateEffectFromCache(actionParam.prefabName, effect);
    }

    /// <summary>
    /// Stops effects started by animation events before playing the damage motion. The state ends
    /// only when another setState replaces it.
    /// </summary>
    private void entryDamageAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = true;

        if (_animEventInvoker != null)
        {
            _animEventInvoker.stopEffectAll();
        }

        setAnimParamTrigger(ANIM.TRIG_DAMAGE);
    }
    /// <summary>
    /// Freezes the boss for stunTime. The power-up aura is stopped during the stun, and the
    /// remaining time is fed to the animator's SwoonTime float.
    /// </summary>
    private void entryStunAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = true;

        if (_animEventInvoker != null)
        {
            _animEventInvoker.stopEffectAll();
        }

        if (_isPowerUp && _powerUpEffect != null)
        {
            _powerUpEffect.stop();
        }

        if (_bossRobotData == null)
        {
            return;
        }

        _countDownTimer = _bossRobotData.stunTime;
        setAnimParamTrigger(ANIM.TRIG_STUN);

        selectRoute();
    }
    private FsmSystem.ACTION executeStunAction(FsmSystem fsm)
    {
        _countDownTimer -= TimeAdapter.getInstance().deltaTime;
        setAnimParamFloat(ANIM.FLOAT_STUN_TIME, _countDownTimer);

        return FsmSystem.ACTION.END;
    }
    /// <summary>
    /// Brings the aura back and, unless the boss died, restores every non-core part to full HP,
    /// original colours, pre-break objects and base material. The parts must therefore be broken
    /// again to cause the next stun.
    /// </summary>
    private void exitStunAction(FsmSystem fsm)
    {
        if (_isPowerUp && _powerUpEffect != null)
        {
            _powerUpEffect.play();
        }

        if (_parts == null)
        {
            return;
        }
        if (isDead)
        {
            return;
        }

        for (int index = 0; index < _parts.Length; ++index)
        {
            _parts[index].hp = _parts[index].maxHp;
            _parts[index].albedo.reset();
            _parts[index].emission.reset();

            GameObject obj = _parts[index].activateObjectAtBreak;
            if (obj != null)
            {
                obj.SetActive(false);
            }

            obj = _parts[index].deactivateObjectAtBreak;
            if (obj != null)
            {
                obj.SetActive(true);
            }

            _parts[index].setRendererMaterial(_parts[index].baseMaterial);
        }
    }
    /// <summary>
    /// Runs once per boss, since executeDefaultAction checks _isPowerUp. It switches to the faster
    /// speed and the power-up action tables. onTriggerEnter ignores hits while this state is
    /// active.
    /// </summary>
    private void entryPowerUpAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = true;
        _isPowerUp = true;

        if (_powerUpEffect != null)
        {
            _powerUpEffect.play();
        }

        _moveSpeed = _bossRobotData.powerUpMoveSpeed;

        createActionTable(_bossRobotData.powerUpActions);

        setAnimParamTrigger(ANIM.TRIG_POWER_UP);
    }
    /// <summary>
    /// The countdown comes from the definition data. Without it, _countDownTimer keeps whatever
    /// value it had, and executeDeadAction moves to CLEAR once that value goes negative.
    /// </summary>
    private void entryDeadAction(FsmSystem fsm)
    {
        _isEnableAutoDefaultState = false;

        if (_bossRobotDef != null)
        {
            _countDownTimer = _bossRobotDef.deadStateTime;
        }

        if (_isPowerUp && _powerUpEffect != null)
        {
            _powerUpEffect.stop();
        }
    }
    private FsmSystem.ACTION executeDeadAction(FsmSystem fsm)
    {
        _countDownTimer -= TimeAdapter.getInstance().deltaTime;

        if (0f > _countDownTimer)
        {
            _fsm.setState(STATE.CLEAR);
        }

        return FsmSystem.ACTION.END;
    }

    private void entryClear(FsmSystem fsm)
    {
        _isClear = true;
    }

    /// <summary>
    /// Among routes whose segment passes within ROUTE_REACH_CHECK_THRESHOLD of the boss, picks one
    /// at random. At its begin the target becomes its end, at its end the target becomes its begin,
    /// away from both it becomes a random route point, and at both ends the target is kept. With no
    /// nearby route the target is unchanged.
    /// </summary>
    private void selectRoute()
    {
        BossRobotData.MoveRoute[] moveRoutes = findNearRoutes(ROUTE_REACH_CHECK_THRESHOLD);
        if (moveRoutes == null)
        {
            return;
        }
        if (moveRoutes.Length <= 0)
        {
            return;
        }

        int targetRouteIndex = RandomManager.getInstance().range(0, moveRoutes.Length);
        BossRobotData.MoveRoute moveRoute = moveRoutes[targetRouteIndex];

        bool isHitBegin;
        bool isHitEnd;
        isHitRoutePoints(moveRoute, TURN_CHECK_THRESHOLD, out isHitBegin, out isHitEnd);

        if (isHitBegin && isHitEnd)
        {
            return;
        }
        else if (!isHitBegin && !isHitEnd)
        {
            int moveTargetPointIndex = RandomManager.getInstance().range(0, moveRoute.points.Length);

            _moveTargetPoint = moveRoute.points[moveTargetPointIndex];
        }
        else if (!isHitBegin)
        {
            _moveTargetPoint = moveRoute.begin;
        }
        else if (!isHitEnd)
        {
            _moveTargetPoint = moveRoute.end;
        }

        // Animation用
        Vector3 movingVec = _moveTargetPoint - _bossRobotObj.transform.position;
        Vector3 direction = movingVec.normalized;
        setAnimParamFloat(ANIM.FLOAT_MOVE_VEC_X, direction.x);
        setAnimParamFloat(ANIM.FLOAT_MOVE_VEC_Z, direction.z);
    }

    /// <summary>
    /// Called by animator behaviours, most likely when the controller returns to its default state.
    /// It does nothing while a self-driven state has cleared the flag; otherwise it restores the
    /// facing first or starts the default action.
    /// </summary>
    private void onEnterDefaultState()
    {
        if (!_isEnableAutoDefaultState)
        {
            return;
        }

        Quaternion targetQuat = Quaternion.LookRotation(_bossLookVec, Vector3.up);

        if ((_referenceTrans != null) &&
            !isNearlyEqualEuler(_referenceTrans.rotation, targetQuat, ROTATION_FINISH_ANGLE_THREASHOLD))
        {
            _fsm.setState(STATE.CORRECT_DIRECTION);
            return;
        }

        _fsm.setState(STATE.DEFAULT_ACTION);
    }

    /// <summary>
    /// Uses a strict squared-distance test, so a point exactly at the radius is not a hit. Example:
    /// radius 1 and distance 1 give 1 &gt; 1, which is false.
    /// </summary>
    private void isHitRoutePoints(BossRobotData.MoveRoute moveRoute, float radius, out bool isHitBegin, out bool isHitEnd)
    {
        Vector3 pos = _bossRobotObj.transform.position;
        Vector3 dirBegin = pos - moveRoute.begin;
        Vector3 dirEnd = pos - moveRoute.end;

        isHitBegin = radius * radius > dirBegin.sqrMagnitude;
        isHitEnd = radius * radius > dirEnd.sqrMagnitude;
    }
    /// <summary>
    /// True when the boss is near the begin or end of any route.
    /// </summary>
    private bool isHitRoutesPoint(BossRobotData.MoveRoute[] moveRoutes, float radius)
    {
        if (moveRoutes == null)
        {
            return false;
        }

        for (int routeIndex = 0; routeIndex < moveRoutes.Length; ++routeIndex)
        {
            BossRobotData.MoveRoute moveRoute = moveRoutes[routeIndex];

            bool isHitBegin;
            bool isHitEnd;
            isHitRoutePoints(moveRoute, radius, out isHitBegin, out isHitEnd);

            if (isHitBegin)
            {
                return true;
            }
            if (isHitEnd)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Collects routes whose segment capsule of the given radius contains the boss and trims the
    /// array to the matches. The result is empty, not null, when none match.
    /// </summary>
    private BossRobotData.MoveRoute[] findNearRoutes(float threshold)
    {
        if (_bossRobotObj == null)
        {
            return null;
        }

        Vector3 pos = _bossRobotObj.transform.position;
        BossRobotData.MoveRoute[] result = new BossRobotData.MoveRoute[_moveRoutes.Length];
        int tableIndex = 0;
        for (int routeIndex = 0; routeIndex < _moveRoutes.Length; ++routeIndex)
        {
            BossRobotData.MoveRoute moveRoute = _moveRoutes[routeIndex];

            if (!CollisionUtility.isHitPointAndCapsule(pos, moveRoute.begin, moveRoute.end, threshold))
            {
                continue;
            }

            result[tableIndex] = moveRoute;
            ++tableIndex;
        }
        System.Array.Resize(ref result, tableIndex);

        return result;
    }

    private bool isExistAnimatorParameter(int parameterNameHash)
    {
        if (_animatorParameters == null)
        {
            return false;
        }

        bool result = _animatorParameters.Contains(parameterNameHash);

        return result;
    }
    /// <summary>
    /// Roulette pick: the first entry whose running weight total exceeds the random value wins.
    /// Example: weights 5 and 2 (sum 7) pick the first for values 0-4 and the second for 5-6. When
    /// nothing matches, result keeps its previous value.
    /// </summary>
    private void selectActionFromWeight(BossRobotData.ActionData[] actionTable, uint weightSum, ref BossRobotData.ActionData result)
    {
        uint randomValue = (uint)RandomManager.getInstance().range(0, (int)weightSum);
        uint weightAccumulator = 0;
        if (actionTable == null)
        {
            return;
        }

        for (int index = 0; index < actionTable.Length; ++index)
        {
            weightAccumulator += actionTable[index].weight;
            if (weightAccumulator <= randomValue)
            {
                continue;
            }

            result = actionTable[index];
            break;
        }
    }
    /// <summary>
    /// Same roulette pick as selectActionFromWeight, using routePointWeight.
    /// </summary>
    private void selectActionFromRoutePointWeight(BossRobotData.ActionData[] actionTable, uint weightSum, ref BossRobotData.ActionData result)
    {
        uint randomValue = (uint)RandomManager.getInstance().range(0, (int)weightSum);
        uint weightAccumulator = 0;
        if (actionTable == null)
        {
            return;
        }

        for (int index = 0; index < actionTable.Length; ++index)
        {
            weightAccumulator += actionTable[index].routePointWeight;
            if (weightAccumulator <= randomValue)
            {
                continue;
            }

            result = actionTable[index];
            break;
        }
    }
    private void changeStateFromAction(BossRobotData.ACTION_TYPE type)
    {
        int typeIndex = (int)type;
        if (!ACTION_STATE_TABLE.isValidIndex(typeIndex))
        {
            return;
        }

        _fsm.setState(ACTION_STATE_TABLE[typeIndex]);
    }

    /// <summary>
    /// Turns the reference transform by at most rotateAngleMax * deltaTime degrees and reports the
    /// change in yaw to the RotationY float.
    /// </summary>
    private void rotation(Quaternion quat)
    {
        if (_referenceTrans == null)
        {
            return;
        }

        float rotateAngle = _bossRobotData.rotateAngleMax * TimeAdapter.getInstance().deltaTime;
        quat = Quaternion.RotateTowards(_referenceTrans.rotation, quat, rotateAngle);

        Quaternion prevQuat = _referenceTrans.rotation;
        _referenceTrans.rotation = quat;

        setAnimParamFloat(ANIM.FLOAT_ROTATION_Y, quat.eulerAngles.y - prevQuat.eulerAngles.y);
    }

    /// <summary>
    /// Resolves a target by type. BOMB falls back to PLAYER and PLAYER to RANDOM_POINT, and each
    /// fallback is called with a zero offset, so the authored offset is dropped. BOSS, BOMB and
    /// PLAYER add the offset to the base position; any other type returns the boss position.
    /// </summary>
    private Vector3 getTargetPos(BossRobotData.TARGET_TYPE type, Vector3 targetPos)
    {
        switch (type)
        {
            case BossRobotData.TARGET_TYPE.ABSOLUTE:
                return targetPos;
            case BossRobotData.TARGET_TYPE.BOMB:
                Bomb bomb = getTargetBomb();
                if (bomb == null)
                {
                    return getTargetPos(BossRobotData.TARGET_TYPE.PLAYER, Vector3.zero);
                }

                return bomb.pos + targetPos;
            case BossRobotData.TARGET_TYPE.BOSS:
                return _bossRobotObj.transform.position + targetPos;
            case BossRobotData.TARGET_TYPE.PLAYER:
                Player player = getTargetPlayer();
                if (player == null)
                {
                    return getTargetPos(BossRobotData.TARGET_TYPE.RANDOM_POINT, Vector3.zero);
                }

                return player.pos + targetPos;
            case BossRobotData.TARGET_TYPE.RANDOM_POINT:
                Vector3 result = getTargetRandomPoint();
                return result;
        }

        return _bossRobotObj.transform.position;
    }
    /// <summary>
    /// Picks the living player with the highest hate value, skipping missing players, dead players
    /// and players whose isInit is set. Ties go to the later index because only a strictly higher
    /// earlier value keeps the current pick. Example: hate [2,3,3] selects index 2.
    /// </summary>
    private Player getTargetPlayer()
    {
        if (_playerCtrl == null)
        {
            return null;
        }

        Player targetPlayer = null;
        int hateIndex = 0;
        for (int playerIndex = 0; playerIndex < _hateValues.Length; ++playerIndex)
        {
            Player player = _playerCtrl.getPlayer(playerIndex);
            if (player == null)
            {
                continue;
            }
            if (player.isDead)
            {
                continue;
            }
            if (player.isInit)
            {
                continue;
            }

            if ((targetPlayer != null) && _hateValues[hateIndex] > _hateValues[playerIndex])
            {
                continue;
            }

            targetPlayer = player;
            hateIndex = playerIndex;
        }

        return targetPlayer;
    }
    /// <summary>
    /// Chooses uniformly among active bombs: the first pass counts them and the second returns the
    /// n-th active one.
    /// </summary>
    private Bomb getTargetBomb()
    {
        if (_bombCtrl == null)
        {
            return null;
        }
        Bomb[] bombs = _bombCtrl.bombs;
        if (bombs == null)
        {
            return null;
        }

        int activeBombCount = 0;
        for (int index = 0; index < bombs.Length; ++index)
        {
            if (!bombs[index].isActive)
            {
                continue;
            }

            ++activeBombCount;
        }

        if (activeBombCount <= 0)
        {
            return null;
        }

        int randomBombIndex = RandomManager.getInstance().range(0, activeBombCount);
        int activeBombIndex = 0;
        for (int index = 0; index < bombs.Length; ++index)
        {
            if (!bombs[index].isActive)
            {
                continue;
            }
            if (activeBombIndex == randomBombIndex)
            {
                return bombs[index];
            }

            ++activeBombIndex;
        }

        return null;
    }
    private Vector3 getTargetRandomPoint()
    {
        if (_map == null)
        {
            return Vector3.zero;
        }

        int targetPosIndex = RandomManager.getInstance().range(0, _enableTargetPoints.Length);
        return MapUtility.indexToPos(_enableTargetPoints[targetPosIndex]);
    }

    /// <summary>
    /// Returns the first renderer holding a shared material named materialName, with the slot index
    /// in materialIndex. When nothing matches it returns null and materialIndex stays
    /// INVALID_MATERIAL_INDEX.
    /// </summary>
    private Renderer findRendererByMaterialName(Renderer[] renderers, string materialName, out int materialIndex)
    {
        materialIndex = INVALID_MATERIAL_INDEX;

        if (renderers == null)
        {
            return null;
        }

        for (int renderersIndex = 0; renderersIndex < renderers.Length; ++renderersIndex)
        {
            Renderer renderer = renderers[renderersIndex];
            if (renderer == null)
            {
                continue;
            }

            Material[] sharedMaterials = renderer.sharedMaterials;
            for (int materialsIndex = 0; materialsIndex < sharedMaterials.Length; ++materialsIndex)
            {
                Material material = sharedMaterials[materialsIndex];
                if (material == null)
                {
                    continue;
                }

                if (material.name == materialName)
                {
                    materialIndex = materialsIndex;

                    return renderer;
                }
            }
        }

        return null;
    }
    /// <summary>
    /// Compares each Euler angle of the two rotations in degrees against the threshold.
    /// </summary>
    private bool isNearlyEqualEuler(Quaternion left, Quaternion right, float threashold)
    {
        Vector3 sub = left.eulerAngles - right.eulerAngles;

        return Mathf.Abs(sub.x) < threashold &&
               Mathf.Abs(sub.y) < threashold &&
               Mathf.Abs(sub.z) < threashold;
    }

    /// <summary>
    /// Triggers and floats the controller does not define are skipped, so controllers without some
    /// motions stay quiet.
    /// </summary>
    private void setAnimParamTrigger(int paramNameHash)
    {
        if (_animator == null)
        {
            return;
        }

        if (!isExistAnimatorParameter(paramNameHash))
        {
            return;
        }

        _animator.SetTrigger(paramNameHash);
    }
    private void setAnimParamFloat(int paramNameHash, float value)
    {
        if (_animator == null)
        {
            return;
        }

        if (!isExistAnimatorParameter(paramNameHash))
        {
            return;
        }

        _animator.SetFloat(paramNameHash, value);
    }

    /// <summary>
    /// Colour easing runs before the damage blink. The easing skips invincible parts, and the blink
    /// handles only those parts, so each part gets exactly one colour write per frame.
    /// </summary>
    private void updateParts()
    {
        updatePartsColor(_parts);
        updatePartsColor(_coreParts);

        updatePartsDamage(_parts);
        updatePartsDamage(_coreParts);
    }
    /// <summary>
    /// Albedo moves toward its current target by colorAnimAttenuation each frame. Example: factor
    /// 0.2 from 1.0 toward 0.5 gives 0.9. Emission is set directly. These are shared materials, so
    /// every renderer using the material changes too.
    /// </summary>
    private void updatePartsColor(PartInfo[] parts)
    {
        if (parts == null)
        {
            return;
        }

        for (int index = 0; index < parts.Length; ++index)
        {
            if (parts[index].isInvincible)
            {
                continue;
            }

            Renderer renderer = parts[index].renderer;
            if (renderer == null)
            {
                continue;
            }

            Material[] materials = renderer.sharedMaterials;
            int materialIndex = parts[index].materialIndex;
            if (materials == null ||
                !materials.isValidIndex(materialIndex))
            {
                continue;
            }

            Material material = materials[materialIndex];
            if (material == null)
            {
                continue;
            }

            Color colorAlbedo = getMaterialColor(material, ALBEDO_COLOR_SHADER_PROPERTY);
            colorAlbedo += (parts[index].albedo.current - colorAlbedo) * _bossRobotDef.colorAnimAttenuation;
            setMaterialColor(material, ALBEDO_COLOR_SHADER_PROPERTY, colorAlbedo);

            setMaterialColor(material, EMISSION_COLOR_SHADER_PROPERTY, parts[index].emission.current);
        }
    }
    /// <summary>
    /// Counts down invincibility and blends the part's colour toward damageColor by the blink
    /// amplitude plus 0.5 over the invincible time. Both the albedo and the emission property
    /// receive the same blended colour.
    /// </summary>
    private void updatePartsDamage(PartInfo[] parts)
    {
        if (parts == null)
        {
            return;
        }

        for (int index = 0; index < parts.Length; ++index)
        {
            if (!parts[index].isInvincible)
            {
                continue;
            }

            parts[index].invincibleTimer -= TimeAdapter.getInstance().deltaTime;

            Renderer renderer = parts[index].renderer;
            if (renderer == null)
            {
                continue;
            }

            Material[] materials = renderer.sharedMaterials;
            int materialIndex = parts[index].materialIndex;
            if (materials == null ||
                !materials.isValidIndex(materialIndex))
            {
                continue;
            }

            Material material = materials[materialIndex];
            if (material == null)
            {
                continue;
            }
            if (_colorBlink == null)
            {
                continue;
            }

            float currentTime = parts[index].invincibleTimer;
            float totalTime = _bossRobotData.invincibleTime;
            float colorAttenuation = _colorBlink.getAmplitude((totalTime - currentTime) / totalTime) + .5f;

            Color diff = _bossRobotData.damageColor - parts[index].albedo.current;

            setMaterialColor(material, ALBEDO_COLOR_SHADER_PROPERTY, parts[index].albedo.current + diff * colorAttenuation);

            setMaterialColor(material, EMISSION_COLOR_SHADER_PROPERTY, parts[index].albedo.current + diff * colorAttenuation);
        }
    }


    /// <summary>
    /// Handles a trigger on a part collider. Only BoxColliders tagged as player attacks count, and
    /// only when the attacker is a Player, the boss is alive and not powering up. The first
    /// attackable core part or breakable part owning the hit collider loses 1 HP, becomes
    /// invincible for invincibleTime and adds hate to the attacker; the state then reacts to the
    /// new HP.
    /// </summary>
    private void onTriggerEnter(Collider self, Collider eventCollider)
    {
        if (self == null)
        {
            return;
        }

        BoxCollider box = eventCollider as BoxCollider;
        if (box == null)
        {
            return;
        }

        if (_coreParts == null)
        {
            return;
        }
        if (_parts == null)
        {
            return;
        }
        if (_fireCollision == null)
        {
            return;
        }

        if (!box.CompareTag("PlayerAttackToBossRobotCollider"))
        {
            return;
        }

        if (_fsm.isState(STATE.POWER_UP_ACTION))
        {
            return;
        }
        if (isDead)
        {
            return;
        }

        FireCollisionController.FireCollisionInfo collisionInfo = _fireCollision.findFireCollisionInfo(box);
        Player attacker = collisionInfo.invoker as Player;
        if (attacker == null)
        {
            return;
        }

        // Finds the attacker's slot for the hate increment and checks whether every player is
        // missing or dead. In that case, with no stock left, the hit is ignored.
        int attackerIndex = 0;
        bool isTotalDamage = true;
        if (_playerCtrl != null)
        {
            for (int playerIndex = 0; playerIndex < _playerCtrl.playerMax; ++playerIndex)
            {
                Player player = _playerCtrl.getPlayer(playerIndex);
                if (player == null)
                {
                    continue;
                }
                if (player == attacker && playerIndex < _hateValues.Length)
                {
                    attackerIndex = playerIndex;
                }

                if (player.isDead)
                {
                    continue;
                }

                isTotalDamage = false;
            }
        }
        if (isTotalDamage && StoryManager.getInstance().playerStockNum <= 0)
        {
            return;
        }

        // Core parts are searched first, so a collider name listed under both a core part and a
        // breakable part damages the core. Only parts that are not invincible and still have HP
        // can match.
        int coreIndex = System.Array.FindIndex(_coreParts, part => findPartIteration(part, self.gameObject.name));
        if (_coreParts.Length <= coreIndex || 0 > coreIndex)
        {
            int partsIndex = System.Array.FindIndex(_parts, part => findPartIteration(part, self.gameObject.name));
            if (_parts.Length <= partsIndex || 0 > partsIndex)
            {
                return;
            }

            _parts[partsIndex].hp--;
            _parts[partsIndex].invincibleTimer = _bossRobotData.invincibleTime;

            _hateValues[attackerIndex]++;

            // A part at 0 HP swaps its break objects, targets the broken colours and takes the
            // break material.
            if (_parts[partsIndex].hp <= 0)
            {
                GameObject obj = _parts[partsIndex].activateObjectAtBreak;
                if (obj != null)
                {
                    obj.SetActive(true);
                }

                obj = _parts[partsIndex].deactivateObjectAtBreak;
                if (obj != null)
                {
                    obj.SetActive(false);
                }

                _parts[partsIndex].albedo.current = _bossRobotData.brokenAlbedoColor;
                _parts[partsIndex].emission.current = _bossRobotData.brokenEmissionColor;

                _parts[partsIndex].setRendererMaterial(_parts[partsIndex].materialAtBreak);
            }
        }
        else
        {
            _coreParts[coreIndex].hp--;
            _coreParts[coreIndex].invincibleTimer = _bossRobotData.invincibleTime;

            _hateValues[attackerIndex]++;
        }

        // The damage voice plays when the roll in 0-99 is at least damageVoiceRate.
        int voiceRate = RandomManager.getInstance().range(0, 100);
        if (voiceRate >= _bossRobotDef.damageVoiceRate)
        {
            playVoice("damage");
        }

        playSe(SE.DAMAGE);

        _shakeTimer = _bossRobotDef.dmgShakeTime;

        // Reactions in order of priority: death when core HP reaches 0, stun when every breakable
        // part is broken and stunTime is positive, otherwise the damage motion if one exists. With
        // none of these the method returns and the current action goes on.
        if (0 >= coreHp)
        {
            _fsm.setState(STATE.DEAD_ACTION);

            setAnimParamTrigger(ANIM.TRIG_DEAD);
        }
        else if (0 >= partsHp && 0f < _bossRobotData.stunTime)
        {
            _fsm.setState(STATE.STUN_ACTION);
        }
        else if (_isExistDamageMotion)
        {
            _fsm.setState(STATE.DAMAGE_ACTION);
        }
        else
        {
            return;
        }

        // When the state machine still reports the long-range attack here, its cancelable shots
        // are removed and, with isEnableAllCancel, every pooled effect and collider is shut down.
        if (_fsm.isState(STATE.LONG_RANGE_ATTACK_ACTION))
        {
            removeCancelableSchedules();

            BossRobotData.LongRangeAttackParameter[] actionParams = _bossRobotData.longRangeAttackParameters;
            if (!actionParams.isValidIndex(_currentAction.actionIndex))
            {
                return;
            }

            BossRobotData.LongRangeAttackParameter actionParam = actionParams[_currentAction.actionIndex];
            if (actionParam.isEnableAllCancel)
            {
                deactivateLongRangeAttackObjects();
            }
        }
    }
    private bool findPartIteration(PartInfo part, string colliderName)
    {
        if (!part.isAttackTarget)
        {
            return false;
        }

        return part.colliderObjectNames.Contains(colliderName);
    }
    /// <summary>
    /// Sums HP over the parts, negative values included. A null or empty array gives 0.
    /// </summary>
    private int getPartsHpSum(PartInfo[] parts)
    {
        if (parts == null)
        {
            return 0;
        }

        int sum = 0;
        for (int index = 0; index < parts.Length; ++index)
        {
            sum += parts[index].hp;
        }

        return sum;
    }

    /// <summary>
    /// Ignored while the animator is inactive, so a hidden boss keeps its previous speed.
    /// </summary>
    private void setAnimSpeed(float speed)
    {
        if (_animator == null ||
            !_animator.isActiveAndEnabled)
        {
             return;
        }

        _animator.speed = speed;
    }

    private Color getMaterialColor(Material material, string property)
    {
        if (material == null)
        {
            return Color.white;
        }
        if (string.IsNullOrEmpty(property))
        {
            return Color.white;
        }
        
        if(!material.HasProperty(property))
        {
            return Color.white;
        }

        return material.GetColor(property);
    }
    private void setMaterialColor(Material material, string property, Color color)
    {
        if (material == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(property))
        {
            return;
        }

        if (!material.HasProperty(property))
        {
            return;
        }

        material.SetColor(property, color);
    }

    /// <summary>
    /// original holds the material's starting colour; current is the target the easing moves
    /// toward. reset aims back at the original.
    /// </summary>
    private struct PartColorInfo
    {
        public Color original;
        public Color current;

        public void reset()
        {
            current = original;
        }
    }
    /// <summary>
    /// A value type: changes must go through the array slot, as in parts[i].hp--, because a copy
    /// would be discarded.
    /// </summary>
    private struct PartInfo
    {
        public int hp;
        public int maxHp;
        public float invincibleTimer;
        public Hashtable colliderObjectNames;

        public GameObject activateObjectAtBreak;
        public GameObject deactivateObjectAtBreak;

        public Renderer renderer;
        public int materialIndex;
        public Material baseMaterial;
        public Material materialAtBreak;

        public PartColorInfo albedo;
        public PartColorInfo emission;

        public bool isInvincible
        {
            get
            {
                return invincibleTimer > 0f;
            }
        }
        /// <summary>
        /// A part can be hit only when it is not invincible, still has HP and has a collider name
        /// set.
        /// </summary>
        public bool isAttackTarget
        {
            get
            {
                return (!isInvincible &&
                        0 < hp &&
                        colliderObjectNames != null);
            }
        }

        /// <summary>
        /// Replaces this part's material slot with material, first copying the old slot's colour
        /// onto it. Renderer.sharedMaterials returns a copy of the array, so the edited array must
        /// be assigned back.
        /// </summary>
        public void setRendererMaterial(Material material)
        {
            if (material == null)
            {
                return;
            }
            if (renderer == null)
            {
                return;
            }

            Material[] materials = renderer.sharedMaterials;
            if (materials == null ||
                !materials.isValidIndex(materialIndex))
            {
                return;
            }

            Material baseMaterial = materials[materialIndex];
            if (baseMaterial == null)
            {
                return;
            }

            material.color = baseMaterial.color;
            materials[materialIndex] = material;
            renderer.sharedMaterials = materials;
        }
    }

    /// <summary>
    /// One pooled instance. isActive marks it as handed out until it is freed.
    /// </summary>
    private struct EffectCache
    {
        public bool isActive;
        public Effect effect;
    }
    /// <summary>
    /// Working entry used while sizing pools in initLongRangeAttack.
    /// </summary>
    private struct EffectCountCheckTmp
    {
        public GameObject prefab;
        public int effectCnt;
    }

    /// <summary>
    /// Scheduler payloads. They are boxed when passed as IScheduleParam, and each callback checks
    /// the type before unpacking.
    /// </summary>
    private struct LongRangeAttackScheduleParam : TimeScheduler.IScheduleParam
    {
        public BossRobotData.LongRangeAttackParameter actionParam;
    }
    private struct DeactivateColliderScheduleParam : TimeScheduler.IScheduleParam
    {
        public SphereCollider collider;
    }
    private struct PlaySeScheduleParam : TimeScheduler.IScheduleParam
    {
        public string seLabelName;
    }
    private struct StopEffectScheduleParam : TimeScheduler.IScheduleParam
    {
        public Effect effect;
        public string prefabName;
    }


    /// <summary>
    /// Animator parameter hashes. The names must match the controller's parameters, because missing
    /// ones are skipped without notice.
    /// </summary>
    private struct ANIM
    {
        public readonly static int TRIG_START = Animator.StringToHash("Start");

        public readonly static int FLOAT_MOVE_VEC_X = Animator.StringToHash("MoveVecX");
        public readonly static int FLOAT_MOVE_VEC_Z = Animator.StringToHash("MoveVecZ");
        public readonly static int FLOAT_ROTATION_Y = Animator.StringToHash("RotationY");
        public readonly static int TRIG_ROTATION = Animator.StringToHash("Rotation");

        public readonly static int TRIG_STOP = Animator.StringToHash("Idle");
        public readonly static int FLOAT_STOP_TIME = Animator.StringToHash("IdleTime");

        public readonly static int TRIG_DAMAGE = Animator.StringToHash("Damage");

        public readonly static int TRIG_STUN = Animator.StringToHash("Swoon");
        public readonly static int FLOAT_STUN_TIME = Animator.StringToHash("SwoonTime");

        public readonly static int TRIG_POWER_UP = Animator.StringToHash("Anger");

        public readonly static int TRIG_DEAD = Animator.StringToHash("Death");
    }

    private struct SE
    {
        public const string DAMAGE = "SE_rob_dam_00";

        public const string TARGETTING = "SE_rob_wa_00";
    }

    /// <summary>
    /// State keys registered in init and passed to setState and isState. Each value only has to be
    /// unique.
    /// </summary>
    private struct STATE
    {
        public const string NPC_EXIT = "npcExit";
        public const string APPEAR = "appear";
        public const string START_WAIT = "startWait";

        public const string ACTION_DETERMINATE = "actionDeterminate";
        public const string ROUTE_POINT_ACTION_DETERMINATE = "routePointActionDeterminate";

        public const string CORRECT_DIRECTION = "collectDirection";

        public const string DEFAULT_ACTION = "defaultAction";
        public const string STOP_ACTION = "stopAction";
        public const string PRE_CLOSE_RANGE_ATTACK_ACTION = "preCloseRangeAttackAction";
        public const string CLOSE_RANGE_ATTACK_ACTION = "closeRangeAttackAction";
        public const string PRE_LONG_RANGE_ATTACK_ACTION = "preLongRangeAttackAction";
        public const string LONG_RANGE_ATTACK_ACTION = "longRangeAttackAction";
        
        public const string DAMAGE_ACTION = "damageAction";
        public const string STUN_ACTION = "stunAction";
        public const string POWER_UP_ACTION = "powerUpAction";
        public const string DEAD_ACTION = "deadAction";

        public const string CLEAR = "clear";
    }
}
