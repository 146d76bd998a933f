/*
 * Owns every block of a stage. It builds shared batching renderers for each resource type, creates
 * blocks through a factory keyed by resource type name, places them on the Map and then drives
 * them every frame. The expected order is init, then setCullingCameras, then create to size the
 * arrays from renderer infos. Next come createBlock and createPressureBlock for each block, then
 * onCreatedStage to wire the gimmick link groups. After that update runs every frame until
 * destroy. update runs dynamic and pressure blocks, moves queued gimmick effects into fixed
 * running slots, recycles finished smoke and plays at most one block sound per category from that
 * frame's requests.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BlockController {
    /// <summary>
    /// Set by startResult and endResult and cleared by destroy; nothing in this class reads it.
    /// </summary>
    public bool isResult;
    /// <summary>
    /// True only once the pressure array has at least one slot, either from a PRESSURE renderer
    /// info with a positive shapeMax in create or from createPressureBlock growing it. False before
    /// create and after destroy.
    /// </summary>
    public bool isUsePressure { get { return _pressureBlocks != null && _pressureBlocks.Length > 0; } }
    /// <summary>
    /// Input for create: rendererInfos sizes every block array and the renderers, and the prefabs
    /// are stored for later use.
    /// </summary>
    public struct CreateInfo {
        public BlockController.RendererInfo[] rendererInfos;
        public Transform blocksRoot;
        public GimmickDataTable gimmickDataTable;
        public bool isClassic; //!<  クラシックモード
        /// <summary>
        /// Counts dynamic blocks including PRESSURE blocks. create subtracts the PRESSURE shapeMax
        /// and clamps at zero to size _dynamicBlocks.
        /// </summary>
        public int dynamicBlockCnt;
        public GameObject fullVanishEffectPrefab; //!< 全消えエフェクト
        public GameObject halfVanishEffectPrefab; //!< 半消えエフェクト
        public GameObject explosionEffectPrefab; //!< 爆発エフェクト
        public GameObject smokeEffectPrefab; //!< 煙エフェクト
        public GameObject fallMarkerPrefab; //!< 落下予告のプレハブ
    }

    // このいじょうふえてしまったらSmokeEffects配列の要素数を増やす
    public struct SmokeEffect {
        /// <summary>
        /// Marked true by emitSmoke when it takes the slot, and set back to false by update once
        /// the effect has stopped playing.
        /// </summary>
        public bool isActive;
        public Effect effect;
    }

    /// <summary>
    /// Three sizes of sound for each of shake, fall and landing, matched to the tier tables built
    /// in the static constructor.
    /// </summary>
    private struct SE {
        public const string S_SHAKE = "SE_btl_cmn_35";
        public const string S_FALL = "SE_btl_cmn_22";
        public const string S_LANDING = "SE_btl_cmn_23";
        public const string M_SHAKE = "SE_btl_cmn_36";
        public const string M_FALL = "SE_btl_cmn_37";
        public const string M_LANDING = "SE_btl_cmn_38";
        public const string L_SHAKE = "SE_btl_cmn_39";
        public const string L_FALL = "SE_btl_cmn_40";
        public const string L_LANDING = "SE_btl_cmn_41";
    }

    /// <summary>
    /// Per-frame totals of block index counts requested for each sound category; update plays from
    /// them and then zeroes each one.
    /// </summary>
    private struct PlaySeRequestParam {
        public int shakeBlockPseudoMass;
        public int fallBlockPseudoMass;
        public int landingBlockPseudoMass;
        /// <summary>
        /// Returns an instance whose three totals are zero; reset restores the same state and
        /// removeAll calls it again.
        /// </summary>
        public static PlaySeRequestParam create() {
            var result = new PlaySeRequestParam();
            result.reset();
            return result;
        }
        public void reset() {
            shakeBlockPseudoMass = 0;
            fallBlockPseudoMass = 0;
            landingBlockPseudoMass = 0;
        }
    }

    /// <summary>
    /// Capacity of both the schedule queue and the running slots. A request that finds no free slot
    /// in either is dropped.
    /// </summary>
    private const int GIMMICK_SCHEDULE_MAX = 16;
    /// <summary>
    /// Maps a resource type name to a hook that createRendererData runs on that type's
    /// RendererData; types missing from the table get no hook.
    /// </summary>
    private static readonly Dictionary<string,InitRendererData> INIT_RENDERER_DATA_CALLBACK_TABLE;
    /// <summary>
    /// Size of the fixed smoke pool; createSmoke and emitSmoke index into it, and it never grows.
    /// </summary>
    public const int SMOKE_EFFECT_MAX = 32;
    /// <summary>
    /// Upper bounds of the small and medium sound tiers. A total of 1 to 3 plays the small sound, 4
    /// to 9 the medium one, and anything larger the large one.
    /// </summary>
    private const int S_SE_BLOCK_PSEUDO_MASS = 3;
    private const int M_SE_BLOCK_PSEUDO_MASS = 9;
    /// <summary>
    /// Each table is ordered by rising maxPseudoMass and ends with int.MaxValue, so any positive
    /// total finds a tier.
    /// </summary>
    private static readonly SeParam[] SHAKE_SE_PARAMS;
    private static readonly SeParam[] FALL_SE_PARAMS;
    private static readonly SeParam[] LANDING_SE_PARAMS;
    /// <summary>
    /// Created per instance and filled by init; createBlock and createPressureBlock ask it for a
    /// new block by resource type.
    /// </summary>
    private BlockFactory _blockFactory = new BlockFactory(); //!< ブロック生成工場
    private Map _map = null;
    /// <summary>
    /// Values are RendererData structs boxed into the Hashtable, which is why every reader checks
    /// the type before unboxing.
    /// </summary>
    private Hashtable _rendererDatas = null; //!< キーにマップリソースのタイプが入ってる（MapResourceData.MAP_RESOURCE_TYPE_TABLE）
    private Transform _blocksRoot = null;
    /// <summary>
    /// Filled from the last index toward 0 by createBlock. When there are fewer blocks than slots,
    /// the empty entries are the low indices.
    /// </summary>
    private Block[] _blocks = null; //!< とりあえずここに入れておく（開放している配列要素は null を入れておく）
    private int _blockCount = 0;
    /// <summary>
    /// Holds the same Block objects as _blocks for blocks with isDynamicUpdate, also filled from
    /// the end. update walks only the last _dynamicBlockCount entries.
    /// </summary>
    private Block[] _dynamicBlocks = null;
    private int _dynamicBlockCount = 0;
    /// <summary>
    /// Filled from index 0 by createPressureBlock; requestPressure hands the entries out in that
    /// order.
    /// </summary>
    private Block[] _pressureBlocks = null; //!< 踏むブロック
    private int _pressureBlockCount = 0;
    /// <summary>
    /// Entries below this index have been handed out by requestPressure, and only they are updated
    /// each frame.
    /// </summary>
    private int _activePressureIndex = 0; //!< 現在アクティブになってるブロック
    private SmokeEffect[] _smokeEffects = new SmokeEffect[SMOKE_EFFECT_MAX];
    /// <summary>
    /// Gathers one frame's requests. It is changed through ref, so the struct stored in this field
    /// is what changes.
    /// </summary>
    private PlaySeRequestParam _playRequestSeParam = PlaySeRequestParam.create();
    /// <summary>
    /// Packed from index 0. scheduleGimmickEffectRequest writes the first inactive slot, and update
    /// stops at the first inactive slot and clears everything it processed.
    /// </summary>
    private ScheduleContainer[] _scheduleGimmicks; //!< とりあえずActiveの古いものから処理する
    /// <summary>
    /// Active entries may have gaps between them, so update scans every slot.
    /// </summary>
    private ScheduleContainer[] _runningGimmicks; //!< 現在ギミックが実行中であるフラグ群
    /// <summary>
    /// Indexed by the int value of GimmickTypedef.TYPE and sized by the number of enum values. A
    /// null entry makes scheduleGimmickEffectRequest ignore that gimmick type.
    /// </summary>
    private GimmickDataTable.GimmickData[] _gimmickDatas = new GimmickDataTable.GimmickData[System.Enum.GetValues(typeof(GimmickTypedef.TYPE)).Length];   //!< ギミックのデータキャッシュ
    /// <summary>
    /// The array cloned by setCullingCameras. It is passed to every batching renderer built in
    /// create, so it must be set before create runs.
    /// </summary>
    private Camera[] _cullingCameras = null;
    private EnemyController _enemy = null;
    private PlayerController _player = null;
    private ItemController _item = null;
    private EscortTargetController _escortTarget = null;
    /// <summary>
    /// One entry per renderer info, filled only where a batching renderer with UV animation was
    /// built; other entries stay null, which is why the loops check for null.
    /// </summary>
    private BatchingRendererUVAnimation[] _uvAnims = null;
    /// <summary>
    /// Slot where emitSmoke starts its search for a free smoke slot; it wraps within the pool.
    /// </summary>
    private int _smokeIndex = 0;
    /// <summary>
    /// Appended from index 0. removeAll resets only the count and leaves the earlier references in
    /// the array.
    /// </summary>
    private Block[] _objRidableBlocks = null; //!< ブロックの上に乗ることのできる（アイテムなどを乗せることのできる）ブロック群（ブロックの形状を無視してワールド上での高さのみ）
    private int _objRidableBlockCount = 0; //!< objRidableBlocks のアクティブ数
    private GameObject _fullVanishEffectPrefab = null; //!< ブロックが全消えするときの演出
    private GameObject _halfVanishEffectPrefab = null; //!< ブロックが半消えするときの演出
    private GameObject _explosionEffectPrefab = null; //!< ブロックが爆発するときの演出
    private GameObject _smokeEffectPrefab = null; //!< 砂煙（アイテムを出現させた時に出る）エフェクトのプレハブ
    private GameObject _fallMarkerPrefab = null; //!< 落とし穴のアイコンのプレハブ（プレイヤーとかと重なり防止用）
    /// <summary>
    /// Layer id looked up by the "BlockNormal" name in init and given to every batching renderer
    /// GameObject, children included.
    /// </summary>
    private int _bachingRenderLayer = 0; //!< バッチングレンダラーのレイヤー
    private bool _isClassic = false; //!<  クラシックモード


    /// <summary>
    /// Six link groups built once in the static constructor and shared by all instances. initGroup
    /// fills them with the current stage's blocks, and removeAll resets them.
    /// </summary>
    private static AbstractGimmickLinkGroup[] _groupTable;
    /// <summary>
    /// Holds an entry for every type in MAP_RESOURCE_TYPE_TABLE, including types that no group
    /// links to.
    /// </summary>
    private static Hashtable _runnerTable; // マップリソースのタイプとそれに関連付いたリンクリスト群（LinkGroupRunnerインスタンス）の HashTable
    /// <summary>
    /// Order matters here: _groupTable must be assigned before createRunnerTable reads it at the
    /// end.
    /// </summary>
    static BlockController() {
        Dictionary<string,InitRendererData> initRendererTable = new Dictionary<string,InitRendererData>();
        // All fifteen belt conveyor types share one hook: BEGIN, straight, END and both corners
        // for each of A, B and C.
        initRendererTable.Add("BELT_CONVEYOR_BEGIN_A", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_A", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_END_A", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_CORNER_L_A", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_CORNER_R_A", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_BEGIN_B", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_B", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_END_B", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_CORNER_L_B", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_CORNER_R_B", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_BEGIN_C", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_C", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_END_C", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_CORNER_L_C", BeltConveyor.onInitRendererData);
        initRendererTable.Add("BELT_CONVEYOR_CORNER_R_C", BeltConveyor.onInitRendererData);
        INIT_RENDERER_DATA_CALLBACK_TABLE = initRendererTable;

        // The tiers are checked in order, and the int.MaxValue bound in the last one catches every
        // larger total.
        SHAKE_SE_PARAMS = new SeParam[] {
            new SeParam() { seLabel = SE.S_SHAKE, maxPseudoMass = S_SE_BLOCK_PSEUDO_MASS },
            new SeParam() { seLabel = SE.M_SHAKE, maxPseudoMass = M_SE_BLOCK_PSEUDO_MASS },
            new SeParam() { seLabel = SE.L_SHAKE, maxPseudoMass = int.MaxValue },
        };
        FALL_SE_PARAMS = new SeParam[] {
            new SeParam() { seLabel = SE.S_FALL, maxPseudoMass = S_SE_BLOCK_PSEUDO_MASS },
            new SeParam() { seLabel = SE.M_FALL, maxPseudoMass = M_SE_BLOCK_PSEUDO_MASS },
            new SeParam() { seLabel = SE.L_FALL, maxPseudoMass = int.MaxValue },
        };
        LANDING_SE_PARAMS = new SeParam[] {
            new SeParam() { seLabel = SE.S_LANDING, maxPseudoMass = S_SE_BLOCK_PSEUDO_MASS },
            new SeParam() { seLabel = SE.M_LANDING, maxPseudoMass = M_SE_BLOCK_PSEUDO_MASS },
            new SeParam() { seLabel = SE.L_LANDING, maxPseudoMass = int.MaxValue },
        };

        // Three sequential groups pair each letter's shaft switch types with that letter's shaft
        // block types. Three immediate groups pair the same switches with that letter's belt
        // conveyor types, so each switch type appears in two groups.
        _groupTable = new AbstractGimmickLinkGroup[] {
            AbstractGimmickLinkGroup.create<SequentialGimmickLinkGroup>(
             new string[] { "SHAFT_SWITCH_A_0_5", "SHAFT_SWITCH_A_1" },
             new string[] { "SHAFT_BLOCK_HORIZONTAL_A", "SHAFT_BLOCK_VERTICAL_A" }
            ),
            AbstractGimmickLinkGroup.create<SequentialGimmickLinkGroup>(
             new string[] { "SHAFT_SWITCH_B_0_5", "SHAFT_SWITCH_B_1" },
             new string[] { "SHAFT_BLOCK_HORIZONTAL_B", "SHAFT_BLOCK_VERTICAL_B" }
            ),
            AbstractGimmickLinkGroup.create<SequentialGimmickLinkGroup>(
             new string[] { "SHAFT_SWITCH_C_0_5", "SHAFT_SWITCH_C_1" },
             new string[] { "SHAFT_BLOCK_HORIZONTAL_C", "SHAFT_BLOCK_VERTICAL_C" }
            ),
            // SHAFT_SWITCHのパネルはクッキングブロックに書いてあるがそれのランナーに
            // ベルトコンベアを参加させるかは微妙（見た目的には乗っかるブロックのドロップ率みたいな扱い）
            AbstractGimmickLinkGroup.create<ImmediateGimmickLinkGroup>(
             new string[] { "SHAFT_SWITCH_A_0_5", "SHAFT_SWITCH_A_1" },
             new string[] { "BELT_CONVEYOR_BEGIN_A", "BELT_CONVEYOR_A", "BELT_CONVEYOR_END_A",
                             "BELT_CONVEYOR_CORNER_L_A", "BELT_CONVEYOR_CORNER_R_A" }
            ),
            AbstractGimmickLinkGroup.create<ImmediateGimmickLinkGroup>(
             new string[] { "SHAFT_SWITCH_B_0_5", "SHAFT_SWITCH_B_1" },
             new string[] { "BELT_CONVEYOR_BEGIN_B", "BELT_CONVEYOR_B", "BELT_CONVEYOR_END_B",
                             "BELT_CONVEYOR_CORNER_L_B", "BELT_CONVEYOR_CORNER_R_B" }
            ),
            AbstractGimmickLinkGroup.create<ImmediateGimmickLinkGroup>(
             new string[] { "SHAFT_SWITCH_C_0_5", "SHAFT_SWITCH_C_1" },
             new string[] { "BELT_CONVEYOR_BEGIN_C", "BELT_CONVEYOR_C", "BELT_CONVEYOR_END_C",
                             "BELT_CONVEYOR_CORNER_L_C", "BELT_CONVEYOR_CORNER_R_C" }
            ),
        };

        // Every resource type receives a LinkGroupRunner built from the groups that accept it as a
        // link base.
        _runnerTable = createRunnerTable();
    }
    /// <summary>
    /// Reads each static table and discards the result, so the static constructor has run before
    /// callers use the tables.
    /// </summary>
    public static void initStatic() {
        //  static値をimportして使う場合も、呼び出し元で「CLASS.initStatic();」
        //  と呼び出さない場合は怒られる
        _groupTable.GetLength(0); //to break strict rule
        _runnerTable.ContainsKey("");//to break strict rule
        INIT_RENDERER_DATA_CALLBACK_TABLE.ContainsKey("");//to break strict rule
    }
    public Map map { get { return _map; } }
    /// <summary>
    /// This is the array length, unused slots included, not the number of blocks created so far.
    /// </summary>
    public int blockCnt { get { return _blocks == null ? 0 : _blocks.Length; } }
    public Transform blocksRoot { get { return _blocksRoot; } }
    public PlayerController player { get { return _player; } }
    public EscortTargetController escortTarget { get { return _escortTarget; } }
    public EnemyController enemy { get { return _enemy; } }
    public GameObject fullVanishEffectPrefab { get { return _fullVanishEffectPrefab; } }
    public GameObject halfVanishEffectPrefab { get { return _halfVanishEffectPrefab; } }
    public GameObject explosionEffectPrefab { get { return _explosionEffectPrefab; } }
    public GameObject fallMarkerPrefab { get { return _fallMarkerPrefab; } }
    /// <summary>
    /// The array can be longer than objRidableBlockCount; only the first objRidableBlockCount
    /// entries are current.
    /// </summary>
    public Block[] objRidableBlocks { get { return _objRidableBlocks; } }
    public int objRidableBlockCount { get { return _objRidableBlockCount; } }

    /// <summary>
    /// Stores the controllers that createBlock later gives each block through Block.Controllers,
    /// and registers one creator per resource type. createBlock can build only the types registered
    /// here.
    /// </summary>
    public void init( Map map, EnemyController enemy, PlayerController player, EscortTargetController escortTarget, ItemController item ) {
        _map = map;
        _enemy = enemy;
        _player = player;
        _item = item;
        _escortTarget = escortTarget;

        // Types without special behaviour map to a plain Block. These include PRESSURE, the
        // STATUE_SLOT types, and every HARD, PILLAR, SOFT and FLOATING size.
        _blockFactory.registerFunc("PRESSURE", this.createNormalBlock);
        _blockFactory.registerFunc("END_0_5", this.createNormalBlock);
        _blockFactory.registerFunc("END_1", this.createNormalBlock);
        _blockFactory.registerFunc("HARD_A_0_5", this.createNormalBlock);
        _blockFactory.registerFunc("HARD_A_1", this.createNormalBlock);
        _blockFactory.registerFunc("HARD_B_0_5", this.createNormalBlock);
        _blockFactory.registerFunc("HARD_B_1", this.createNormalBlock);
        _blockFactory.registerFunc("HARD_C_0_5", this.createNormalBlock);
        _blockFactory.registerFunc("HARD_C_1", this.createNormalBlock);
        _blockFactory.registerFunc("PILLAR_A_0_5", this.createNormalBlock);
        _blockFactory.registerFunc("PILLAR_A_1", this.createNormalBlock);
        _blockFactory.registerFunc("SOFT_FLOOR_0_5", this.createNormalBlock);
        _blockFactory.registerFunc("SOFT_FLOOR_1", this.createNormalBlock);
        _blockFactory.registerFunc("SOFT_BLOCK_0_5", this.createNormalBlock);
        _blockFactory.registerFunc("SOFT_BLOCK_1", this.createNormalBlock);
        _blockFactory.registerFunc("FLOATING_A_0_5", this.createNormalBlock);
        _blockFactory.registerFunc("FLOATING_A_1", this.createNormalBlock);
        _blockFactory.registerFunc("SLOPE", this.createSlopeBlock);
        _blockFactory.registerFunc("MAGNET", this.createMagnet);
        _blockFactory.registerFunc("TRAMPOLINE_A_0_5", this.createTrampoline);
        _blockFactory.registerFunc("TRAMPOLINE_A_1", this.createTrampoline);
        _blockFactory.registerFunc("ENEMY_GATE_A_0_5", this.createEnemyGate);
        _blockFactory.registerFunc("ENEMY_GATE_A_1", this.createEnemyGate);
        _blockFactory.registerFunc("OPEN_GOAL_SWITCH_0_5", this.createOpenGoalSwitch);
        _blockFactory.registerFunc("OPEN_GOAL_SWITCH_1", this.createOpenGoalSwitch);
        _blockFactory.registerFunc("SHAFT_SWITCH_A_0_5", this.createShaftSwitch);
        _blockFactory.registerFunc("SHAFT_SWITCH_A_1", this.createShaftSwitch);
        _blockFactory.registerFunc("SHAFT_BLOCK_HORIZONTAL_A", this.createShaftBlock);
        _blockFactory.registerFunc("SHAFT_BLOCK_VERTICAL_A", this.createShaftBlockVertical);
        _blockFactory.registerFunc("SHAFT_SWITCH_B_0_5", this.createShaftSwitch);
        _blockFactory.registerFunc("SHAFT_SWITCH_B_1", this.createShaftSwitch);
        _blockFactory.registerFunc("SHAFT_BLOCK_HORIZONTAL_B", this.createShaftBlock);
        _blockFactory.registerFunc("SHAFT_BLOCK_VERTICAL_B", this.createShaftBlockVertical);
        _blockFactory.registerFunc("SHAFT_SWITCH_C_0_5", this.createShaftSwitch);
        _blockFactory.registerFunc("SHAFT_SWITCH_C_1", this.createShaftSwitch);
        _blockFactory.registerFunc("SHAFT_BLOCK_HORIZONTAL_C", this.createShaftBlock);
        _blockFactory.registerFunc("SHAFT_BLOCK_VERTICAL_C", this.createShaftBlockVertical);
        _blockFactory.registerFunc("SLIPPERY_FLOOR_A_0_5", this.createSlipperyFloor);
        _blockFactory.registerFunc("SLIPPERY_FLOOR_A_1", this.createSlipperyFloor);
        _blockFactory.registerFunc("MOVE_FLOOR", this.createMoveFloor);
        // Belt conveyor pieces pass 2 to the constructor for BEGIN, straight and END, 1 for
        // CORNER_L and 3 for CORNER_R.
        _blockFactory.registerFunc("BELT_CONVEYOR_BEGIN_A", this.createBeltConveyor);
        _blockFactory.registerFunc("BELT_CONVEYOR_A", this.createBeltConveyor);
        _blockFactory.registerFunc("BELT_CONVEYOR_END_A", this.createBeltConveyor);
        _blockFactory.registerFunc("BELT_CONVEYOR_CORNER_L_A", this.createBeltConveyorL);
        _blockFactory.registerFunc("BELT_CONVEYOR_CORNER_R_A", this.createBeltConveyorR);
        _blockFactory.registerFunc("BELT_CONVEYOR_BEGIN_B", this.createBeltConveyor);
        _blockFactory.registerFunc("BELT_CONVEYOR_B", this.createBeltConveyor);
        _blockFactory.registerFunc("BELT_CONVEYOR_END_B", this.createBeltConveyor);
        _blockFactory.registerFunc("BELT_CONVEYOR_CORNER_L_B", this.createBeltConveyorL);
        _blockFactory.registerFunc("BELT_CONVEYOR_CORNER_R_B", this.createBeltConveyorR);
        _blockFactory.registerFunc("BELT_CONVEYOR_BEGIN_C", this.createBeltConveyor);
        _blockFactory.registerFunc("BELT_CONVEYOR_C", this.createBeltConveyor);
        _blockFactory.registerFunc("BELT_CONVEYOR_END_C", this.createBeltConveyor);
        _blockFactory.registerFunc("BELT_CONVEYOR_CORNER_L_C", this.createBeltConveyorL);
        _blockFactory.registerFunc("BELT_CONVEYOR_CORNER_R_C", this.createBeltConveyorR);
        _blockFactory.registerFunc("STATUE_SLOT_0", this.createNormalBlock);
        _blockFactory.registerFunc("STATUE_SLOT_1", this.createNormalBlock);
        _blockFactory.registerFunc("STATUE_SLOT_2", this.createNormalBlock);
        _blockFactory.registerFunc("STATUE_SLOT_3", this.createNormalBlock);

        // Unity's LayerMask.NameToLayer returns -1 when no layer has that name.
        _bachingRenderLayer = LayerMask.NameToLayer("BlockNormal");
    }
    /// <summary>
    /// A null argument keeps any cameras already stored. The array is cloned, so later changes to
    /// the caller's array do not reach the renderers built in create.
    /// </summary>
    public void setCullingCameras( Camera[] cullingCameras) {
        if( cullingCameras == null) {
            return;
        }
        _cullingCameras = (cullingCameras.Clone() as Camera[]);
    }
    /// <summary>
    /// Builds renderers first, then sizes every block array from the renderer infos. A null
    /// rendererInfos returns before any array is allocated, which leaves update and removeAll doing
    /// nothing.
    /// </summary>
    public void create( BlockController.CreateInfo createInfo ) {
        _blocksRoot = createInfo.blocksRoot;
        _isClassic = createInfo.isClassic;

        BlockController.RendererInfo[] rendererInfos = createInfo.rendererInfos;
        // Runs before the null check because createRendererDatas handles a null array itself. It
        // uses the cameras stored by setCullingCameras.
        this.createRendererDatas( rendererInfos, _cullingCameras);
        if( rendererInfos == null) {
            return;
        }

        int blockMax = 0;
        int pressureBlockCount = 0;
        int objRidableBlockCnt = 0;
        for( int i = 0; i < rendererInfos.Length; ++i) {
            BlockController.RendererInfo rendererInfo = rendererInfos[i];
            MapResourceData.ResourceTypeHandle typeHandle = rendererInfo.resourceInfo.resourceTypeHandle;

            // Infos whose type handle is invalid add to no count.
            if( typeHandle.isValid()) {
                string resourceType = MapResourceData.getResourceType( typeHandle);
                // PRESSURE assigns rather than adds, so with several PRESSURE infos only the last
                // one's shapeMax counts. PRESSURE blocks are kept out of blockMax and the ridable
                // count.
                if( resourceType == "PRESSURE") {
                    pressureBlockCount = rendererInfo.shapeMax;
                } else {
                    // Example: 10 shapes of a type with IS_ACTIVE_OBJECT plus 5 of a type without
                    // it give blockMax 15 and objRidableBlockCnt 10. createBlock can still end up
                    // adding fewer ridable blocks, depending on the cell above each one.
                    if( rendererInfo.resourceInfo.blockProperty.isUp( (int)Block.PROPERTY.IS_ACTIVE_OBJECT)) {
                        objRidableBlockCnt += rendererInfo.shapeMax;
                    }
                    blockMax += rendererInfo.shapeMax;
                }
            }
        }
        _blocks = new Block[ blockMax];
        _blockCount = 0;
        // Example: dynamicBlockCnt 20 with 4 pressure shapes gives 16 slots. If the pressure count
        // exceeds the total, the clamp below keeps the array size at zero rather than negative.
        int dynamicBlockMax = createInfo.dynamicBlockCnt - pressureBlockCount;
        dynamicBlockMax = System.Math.Max( dynamicBlockMax, 0);
        _dynamicBlocks = new Block[ dynamicBlockMax];
        _dynamicBlockCount = 0;
        _pressureBlocks = new Block[ pressureBlockCount];
        _pressureBlockCount = 0;
        _objRidableBlocks = new Block[ objRidableBlockCnt];
        _objRidableBlockCount = 0;

        {
            // Clears entries left by an earlier create, so types missing from the new table read
            // as null.
            for( int i = 0, max = _gimmickDatas.Length; i < max; ++i) {
                _gimmickDatas[ i] = null;
            }
            GimmickDataTable gimmickDataTable = createInfo.gimmickDataTable;

            for( int i = 0, max = gimmickDataTable.gimmickDataCount; i < max; ++i) {
                GimmickDataTable.GimmickData gimmickData = gimmickDataTable.getGimmickData( i);
                int gimmickIndex = (int)gimmickData.gimmickType;
                // The first data found for a gimmick type wins; later ones with the same type are
                // skipped.
                if( _gimmickDatas[ gimmickIndex] != null) {
                    continue;
                }
                _gimmickDatas[ gimmickIndex] = gimmickData;
            }
        }
        // New arrays of default structs, so every slot starts with isActive false.
        _scheduleGimmicks = new ScheduleContainer[ GIMMICK_SCHEDULE_MAX];
        _runningGimmicks = new ScheduleContainer[ GIMMICK_SCHEDULE_MAX];

        _fullVanishEffectPrefab = createInfo.fullVanishEffectPrefab;
        _halfVanishEffectPrefab = createInfo.halfVanishEffectPrefab;
        _explosionEffectPrefab = createInfo.explosionEffectPrefab;
        _smokeEffectPrefab = createInfo.smokeEffectPrefab;
        _fallMarkerPrefab = createInfo.fallMarkerPrefab;
    }

    /// <summary>
    /// Pauses every block in _blocks, which includes the dynamic ones, and every UV animation.
    /// Pressure blocks are not in _blocks and are not paused here.
    /// </summary>
    public void pause() {
        if( _blocks != null) {
            for( int i = 0, blocksLen = _blocks.Length; i < blocksLen; ++i) {
                Block block = _blocks[i];
                if( block == null) {
                    continue;
                }
                block.pause();
            }
        }
        if( _uvAnims != null) {
            for( int i = 0, animLen = _uvAnims.Length; i < animLen; ++i) {
                BatchingRendererUVAnimation uvAnim = _uvAnims[ i];
                if( uvAnim == null) {
                    continue;
                }
                uvAnim.pause();
            }
        }
    }

    public void resume() {
        if( _blocks != null) {
            for( int i = 0, blocksLen = _blocks.Length; i < blocksLen; ++i) {
                Block block = _blocks[i];
                if( block == null) {
                    continue;
                }
                block.resume();
            }
        }
        if( _uvAnims != null) {
            for( int i = 0, animLen = _uvAnims.Length; i < animLen; ++i) {
                BatchingRendererUVAnimation uvAnim = _uvAnims[ i];
                if( uvAnim == null) {
                    continue;
                }
                uvAnim.resume();
            }
        }
    }

    /// <summary>
    /// Stops only the UV scrolling and sets isResult; unlike pause, the blocks themselves keep
    /// running.
    /// </summary>
    public void startResult() {
        isResult = true;
        if( _uvAnims != null) {
            for( int i = 0, animLen = _uvAnims.Length; i < animLen; ++i) {
                BatchingRendererUVAnimation uvAnim = _uvAnims[ i];
                if( uvAnim == null) {
                    continue;
                }
                uvAnim.pause();
            }
        }
    }

    public void endResult() {
        isResult = false;
        if( _uvAnims != null) {
            for( int i = 0, animLen = _uvAnims.Length; i < animLen; ++i) {
                BatchingRendererUVAnimation uvAnim = _uvAnims[ i];
                if( uvAnim == null) {
                    continue;
                }
                uvAnim.resume();
            }
        }
    }

    /// <summary>
    /// Returns at once until create has allocated the arrays. The steps run in a fixed order:
    /// preUpdate on dynamic blocks, then update on dynamic blocks, then pressure blocks, moving
    /// queued gimmicks to running slots, updating running effects, freeing finished smoke, and
    /// finally sound.
    /// </summary>
    public void update() {
        if( _dynamicBlocks == null
            || _scheduleGimmicks == null
            || _runningGimmicks == null) {
            return;
        }

        // Dynamic blocks sit at the end of the array; for example, length 16 with 10 blocks starts
        // at index 6.
        int dynamicBlockCount = _dynamicBlocks.Length - _dynamicBlockCount;
        // Every active block gets preUpdate before any block gets update, so update can rely on
        // all pre-steps of this frame being done.
        for( int i = dynamicBlockCount; i < _dynamicBlocks.Length; ++i) {
            Block block = _dynamicBlocks[i];
            if( block == null
                || block.isActive == false) {
                continue;
            }
            block.preUpdate();
        }
        for( int i = dynamicBlockCount; i < _dynamicBlocks.Length; ++i) {
            Block block = _dynamicBlocks[i];
            if( block == null
                || block.isActive == false) {
                continue;
            }
            block.update();
        }

        // Only pressure blocks already handed out by requestPressure are updated.
        for( int i = 0; i < _activePressureIndex; ++i) {
            Block block = _pressureBlocks[i];
            if( block == null
                || block.isActive == false) {
                continue;
            }
            block.update();
        }

        //  ギミックの処理
        for( int i = 0; i < _scheduleGimmicks.Length; ++i) {
            // Stops at the first inactive entry because the queue is packed from index 0. Every
            // entry processed is then marked inactive, whether or not it got a running slot, so
            // the queue is empty after update.
            ScheduleContainer scheduleGimmick = _scheduleGimmicks[i];
            if( scheduleGimmick.isActive == false) {
                break;
            }
            // The search ends at the first free running slot, so only running entries before that
            // slot are compared for a match. When every slot is active with other gimmicks, the
            // queued request gets no slot.
            for( int j = 0; j < _runningGimmicks.Length; ++j) {
                ScheduleContainer runningGimmick = _runningGimmicks[j];
                if( runningGimmick.isActive) {
                    // A gimmick that is already running restarts with the newer request: its end
                    // effect runs, the slot takes the new container and its target flags, and its
                    // start effect runs again.
                    if( runningGimmick.gimmick == scheduleGimmick.gimmick) {
                        // 前回の演出を上書きして最新のスケジュールで演出
                        // 終了演出
                        runningGimmick.gimmick.onEndEffect();
                        _runningGimmicks[ j] = scheduleGimmick;
                        // 開始演出
                        runningGimmick.gimmick.onStartEffect();
                        break;
                    }
                    continue;
                }

                // 新規追加
                _runningGimmicks[ j] = scheduleGimmick;
                scheduleGimmick.gimmick.onStartEffect();
                break;
            }

            // スケジュールから削除
            _scheduleGimmicks[i].isActive = false;
        }

        // ギミックの更新
        for( int i = 0; i < _runningGimmicks.Length; ++i) {
            // The ScheduleContainer read here is a copy, so ending an effect writes isActive back
            // through the array index.
            ScheduleContainer runningGimmick = _runningGimmicks[ i];
            if( runningGimmick.isActive == false) {
                continue;
            }

            // The result is cast to int, and 0 ends the effect and frees the slot; any other value
            // keeps it running.
            int gimmickState = (int)runningGimmick.gimmick.onUpdateEffect( runningGimmick.targetFlg);

            if( gimmickState == 0) {
                runningGimmick.gimmick.onEndEffect();
                _runningGimmicks[ i].isActive = false; // 非アクティブ化
            }
        }

        // A slot is freed once its effect has stopped playing. Slots without an effect object stay
        // marked active.
        for( int i = 0; i < _smokeEffects.Length; ++i) {
            if( _smokeEffects[i].isActive == false) {
                continue;
            }
            Effect effect = _smokeEffects[i].effect;
            if( effect == null) {
                continue;
            }
            if( effect.isPlaying()) {
                continue;
            }
            _smokeEffects[i].isActive = false;
        }

        // Plays at most one sound per category from this frame's requests, then zeroes their
        // totals.
        this.playRequestedBlockSe();
    }

    /// <summary>
    /// A block covering several cells is found from any of them, because createBlock puts it into
    /// each child cell as well.
    /// </summary>
    public Block getBlock( IntVector3 idx) {
        Map.MapElement mapElm = this.getMapElement( idx);
        if( mapElm == null) {
            return null;
        }
        return mapElm.block;
    }

    /// <summary>
    /// The first pass counts blocks with isItemAssignable, and the second returns the one at a
    /// random position among them in array order. For example, with eligible blocks at indices 2, 5
    /// and 9 and a draw of 1, it returns the block at 5. Returns null when _dynamicBlocks is
    /// missing or the draw matches no block.
    /// </summary>
    public Block selectItemAssignableBlock() {
        if( _dynamicBlocks == null) {
            return null;
        }
        // 代入を受け入れることができるブロックの数を数える
        int count = 0;
        for( int i = 0; i < _dynamicBlocks.Length; ++i) {
            Block block = _dynamicBlocks[ i];
            if( block == null) {
                continue;
            }
            if( block.isItemAssignable == false) {
                continue;
            }
            ++count;
        }
        
        // 代入を受け入れることができるブロックの数の中から代入するインデックスを決める
        RandomManager random = SingletonBase<RandomManager>.getInstance();
        int assignIndex = random.range( 0, count);

        count = 0;
        for( int i = 0; i < _dynamicBlocks.Length; ++i) {
            Block block = _dynamicBlocks[ i];
            if( block == null) {
                continue;
            }
            if( block.isItemAssignable == false) {
                continue;
            }
            if( assignIndex == count) {
                return block;
            }
            ++count;
        }

        return null;
    }
    /// <summary>
    /// Returns false for cells outside the map or without a block; otherwise returns the occupying
    /// block's breakable flag.
    /// </summary>
    public bool isBreakableBlock( IntVector3 idx) {
        Map.MapElement mapElm = this.getMapElement( idx);
        if( mapElm == null) {
            return false;
        }
        if( mapElm.isExistBlock == false) {
            return false;
        }
        return mapElm.block.breakable;
    }
    public bool isBurnableBlock( IntVector3 idx) {
        Map.MapElement mapElm = this.getMapElement( idx);
        if( mapElm == null) {
            return false;
        }
        if( mapElm.isExistBlock == false) {
            return false;
        }
        return mapElm.block.burnable;
    }

    /// <summary>
    /// Returns null and leaves the map unchanged when the cell is outside the map, already holds a
    /// block, or no creator is registered for the type.
    /// </summary>
    public Block createBlock( Block.BlockInfo info, IntVector3 idx) {
        Map.MapElement mapElm = _map.getMapElement( idx);
        if( mapElm == null
            || mapElm.isExistBlock) {
            return null;
        }
        // Grows by one slot and copies the old entries to the end of the new array, keeping the
        // fill-from-the-end layout. For example, a full array of 3 becomes 4 with the old entries
        // at 1 to 3, and the new block goes to index 0.
        if( _blocks.Length <= _blockCount) {
            Block[] resizedBlocks = new Block[ _blockCount + 1];
            System.Array.Copy( _blocks, 0, resizedBlocks, resizedBlocks.Length - _blocks.Length, _blocks.Length);
            _blocks = resizedBlocks;
        }
        string resourceType = info.resourceType;
        // For a type with no renderer data this is a default ResourceInfo, so the block's
        // properties and effect type come from that default.
        BlockController.ResourceInfo resourceInfo = this.getResourceInfo( resourceType);
        Block block = _blockFactory.createBlock( resourceType);
        if( block == null) {
            return null;
        }
        _blocks[ _blocks.Length - (_blockCount + 1)] = block;
        if( info.blockData.isDynamicUpdate) {
            if( _dynamicBlocks.Length <= _dynamicBlockCount) {
                Block[] resizedDynamicBlocks = new Block[ _dynamicBlockCount + 1];
                System.Array.Copy( _dynamicBlocks, 0, resizedDynamicBlocks, resizedDynamicBlocks.Length - _dynamicBlocks.Length, _dynamicBlocks.Length);
                _dynamicBlocks = resizedDynamicBlocks;
            }
            // Uses the same layout as _blocks, so update's start index, Length minus
            // _dynamicBlockCount, lands on the first filled slot.
            _dynamicBlocks[ _dynamicBlocks.Length - (_dynamicBlockCount + 1)] = block;
            ++_dynamicBlockCount;
        }
        Block.Controllers ctrls = new Block.Controllers() {
            block = this,
            enemy = _enemy,
            player = _player,
            escortTarget = _escortTarget,
        };
        // In classic mode, blocks with IS_COUNT_ALIVE lose IS_ACTIVE_OBJECT from this value. That
        // keeps them out of the ridable list below, and block.init receives the reduced bits.
        Bit32 blockProperty = resourceInfo.blockProperty;
        // アクティブオブジェクトの処理
        if( _isClassic
            && resourceInfo.blockProperty.isUp( (int)Block.PROPERTY.IS_COUNT_ALIVE)) {
            // クラシック仕様のモンスターズに表記されているだけのブロック
            // フィールド上に存在しない
            blockProperty.drop( (int)Block.PROPERTY.IS_ACTIVE_OBJECT); //<  弾かれるのを防ぐ
        }
        // The cell above decides whether objects can rest on this block. It becomes ridable only
        // when that cell is inside the map and is either empty or holds a dynamic block.
        Map.MapElement upMapElm = _map.getMapElement( idx + IntVector3.AXIS_Y); // 上MapElm
        if( blockProperty.isUp( (int)Block.PROPERTY.IS_ACTIVE_OBJECT)
            && upMapElm != null) {
            // 上にブロックが無いまたは上のブロックが動的ブロック
            if( upMapElm.isExistBlock == false
                || upMapElm.block.isDynamicUpdate) {
                // Grows by one when create's estimate was too small.
                if( _objRidableBlocks.Length <= _objRidableBlockCount) {
                    System.Array.Resize( ref _objRidableBlocks, _objRidableBlockCount + 1);
                }
                _objRidableBlocks[ _objRidableBlockCount] = block;
                ++_objRidableBlockCount;
            }
        }

        // block.init runs before childCount and getChild are read below and before the cell is
        // filled.
        block.init( info, blockProperty, resourceInfo.effectType, idx, ctrls);
        ++_blockCount;
        mapElm.put( block);
        Map.MapElement childMapElm = null;
        // Children are offsets from idx. Each child cell inside the map also points at this block;
        // offsets equal to INVALID_CHILD and cells outside the map are skipped.
        for( int i = 0; i < block.childCount; ++i) {
            IntVector3 child = block.getChild(i);
            if( child == Block.INVALID_CHILD) {
                continue;
            }
            childMapElm = _map.getMapElement( child + idx);
            if( childMapElm == null) {
                continue;
            }
            childMapElm.put( block);
        }

        return block;
    }
    /// <summary>
    /// Prepares smoke slot idx and frees it. An existing effect is kept and stopped if playing;
    /// otherwise a new one is instantiated from the prefab under _blocksRoot. A missing prefab or
    /// an index outside the pool does nothing. emitSmoke can only play in slots prepared this way.
    /// </summary>
    public void createSmoke( int idx) {
        if( _smokeEffectPrefab == null) {
            return;
        }
        if( ArrayExtension.isValidIndex( _smokeEffects, idx) == false) {
            return;
        }
        _smokeEffects[ idx].isActive = false;
        Effect effect = _smokeEffects[ idx].effect;
        if( effect != null) {
            if( effect.isPlaying()) {
                _smokeEffects[ idx].effect.stop();
            }
            return;
        }
        GameObject effectGo = GameObject.Instantiate<GameObject>(_smokeEffectPrefab);
        if( effectGo == null) {
            return;
        }
        effectGo.transform.SetParent(_blocksRoot);
        _smokeEffects[ idx].effect = effectGo.GetComponent<Effect>();
    }
    /// <summary>
    /// The map element is pressed even when it holds no block; only an occupying block receives
    /// pressBlock.
    /// </summary>
    public void pressBlock( IntVector3 idx) {
        Map.MapElement mapElm = this.getMapElement( idx);
        if( mapElm == null) {
            return;
        }
        mapElm.press();
        if( mapElm.isExistBlock == false) {
            return;
        }
        Block block = mapElm.block;
        block.pressBlock();
    }

    /// <summary>
    /// Adds one PRESSURE block to the pool, initialised inactive at MapDef.INVALID_INDEX. It is
    /// never put on the map or into _blocks; requestPressure later gives it a position.
    /// </summary>
    public void createPressureBlock() {
        if( _pressureBlocks == null) {
            return;
        }
        if( _pressureBlocks.Length <= _pressureBlockCount) {
            System.Array.Resize( ref _pressureBlocks, _pressureBlockCount + 1);
        }

        Block block = _blockFactory.createBlock( "PRESSURE");
        if( block == null) {
            return;
        }
        _pressureBlocks[ _pressureBlockCount] = block;
        Block.BlockInfo info;
        info.isActive = false;
        info.resourceType = "PRESSURE";
        info.blockData = new RuntimeMapData.BlockData() { index = MapDef.INVALID_INDEX, isDynamicUpdate = true };
        BlockController.ResourceInfo resourceInfo = this.getResourceInfo( "PRESSURE");
        Block.Controllers ctrls = new Block.Controllers() {
            block = this,
            enemy = _enemy,
            player = _player,
            escortTarget = _escortTarget,
        };
        block.init( info, resourceInfo.blockProperty, resourceInfo.effectType, MapDef.INVALID_INDEX, ctrls);
        ++_pressureBlockCount;
    }
    /// <summary>
    /// Presses cell idx and the cell below it, then hands the lower index to the next unused
    /// pressure block. Once every pooled block has been handed out, calls return at once until
    /// removeAll resets _activePressureIndex. Example: a call at y 3 presses y 3 and y 2, and the
    /// pressure block receives y 2.
    /// </summary>
    public void requestPressure( IntVector3 idx) {
        if( _pressureBlocks == null
            || ArrayExtension.isValidIndex( _pressureBlocks, _activePressureIndex) == false) {
            return;
        }

        this.pressBlock( idx);
        --idx.y;
        this.pressBlock( idx);

        Block pressureBlock = _pressureBlocks[ _activePressureIndex];
        // The pool entry counts as used even when it holds null.
        ++_activePressureIndex;
        if( pressureBlock != null) {
            pressureBlock.reqPressure( idx);
            return;
        }
    }
    /// <summary>
    /// removeAll has to run first, because it returns early once the arrays are null. After it,
    /// renderer GameObjects and smoke effects are destroyed and the renderer table is emptied.
    /// </summary>
    public void destroy() {
        this.removeAll();
        _blocks = null;
        _dynamicBlocks = null;
        _pressureBlocks = null;
        _objRidableBlocks = null;
        isResult = false;

        if( _rendererDatas != null) {
            foreach( DictionaryEntry item in _rendererDatas) {
                object itemValue = item.Value;
                if( (itemValue is BlockController.RendererData) == false) {
                    continue;
                }
                MeshBatchingRenderer renderer = ((BlockController.RendererData)itemValue).batchingRenderer;
                if( renderer == null) {
                    continue;
                }
                GameObject.Destroy( renderer.gameObject);
            }
            _rendererDatas.Clear();
        }

        for( int i = 0; i < _smokeEffects.Length; ++i) {
            _smokeEffects[ i].isActive = false;
            Effect effect = _smokeEffects[ i].effect;
            if( effect != null) {
                GameObject.Destroy( effect.gameObject);
                _smokeEffects[ i].effect = null;
            }
        }
    }
    /// <summary>
    /// Does nothing unless create allocated all three arrays. Dynamic entries are only cleared, not
    /// destroyed, because the same blocks are destroyed through _blocks. Counters, pending sounds,
    /// the shared link groups and every runner are reset as well.
    /// </summary>
    public void removeAll() {
        if( _blocks == null
            || _dynamicBlocks == null
            || _pressureBlocks == null) {
            return;
        }
        for( int i = 0; i < _blocks.Length; ++i) {
            if( _blocks[ i] == null) {
                continue;
            }
            _blocks[ i].destroy();
            _blocks[ i] = null;
        }
        for( int i = 0; i < _dynamicBlocks.Length; ++i) {
            if( _dynamicBlocks[ i] == null) {
                continue;
            }
            _dynamicBlocks[ i] = null;
        }
        for( int i = 0; i < _pressureBlocks.Length; ++i) {
            if( _pressureBlocks[ i] == null) {
                continue;
            }
            _pressureBlocks[ i].destroy();
            _pressureBlocks[ i] = null;
        }
        _blockCount = 0;
        _dynamicBlockCount = 0;
        _pressureBlockCount = 0;
        _activePressureIndex = 0;
        _objRidableBlockCount = 0;

        _playRequestSeParam.reset();

        for( int i = 0; i < _groupTable.Length; ++i) {
            AbstractGimmickLinkGroup group = _groupTable[ i];
            if( group == null) {
                continue;
            }
            group.reset();
        }
        // The runners live in the static table, so this resets them for every instance that shares
        // it.
        for( int i = 0; i < MapResourceData.MAP_RESOURCE_TYPE_TABLE.Length; ++i) {
            string resourceType = MapResourceData.MAP_RESOURCE_TYPE_TABLE[ i];
            if( _runnerTable.Contains( resourceType) == false) {
                continue;
            }
            AbstractGimmickLinkGroup.LinkGroupRunner runner = _runnerTable[ resourceType] as AbstractGimmickLinkGroup.LinkGroupRunner;
            if( runner == null) {
                continue;
            }
            runner.reset();
        }
    }
    /// @brief ランダムにブロック配置とかする
    /// @param blockPutRate 破片がランダム配置される確率？
    /// @param itemPutRate 
    /// @param repopDelay 
    /// @param repopInterval 
    public void randomRepop( int blockPutRate, int itemPutRate, float repopDelay, float repopInterval, float fallMarkerInterval) {
        // Walks the dynamic blocks from last to first. Each inactive block is revived when its
        // draw is below blockPutRate, and a draw is taken for every entry, including null or
        // active ones. Each successful revival pushes the next delay by repopInterval and the
        // marker timer by fallMarkerInterval. It places an item on the block when a second draw is
        // below itemPutRate.
        RandomManager random = SingletonBase<RandomManager>.getInstance();
        float FrameChallengerTimer = 0.0f;
        for( int i = _dynamicBlocks.Length; --i >= 0;) {
            Block block = _dynamicBlocks[ i];
            int val = random.range( 0, 100);
            if( block == null
                || block.isActive
                || val >= blockPutRate) {
                continue;
            }

            // Example with repopDelay 1.0, repopInterval 0.5 and fallMarkerInterval 0.2:
            // successive revivals get (1.0, 0), (1.3, 0.2) and (1.6, 0.4) as their first two
            // arguments.
            bool isRepop = block.repop( repopDelay - FrameChallengerTimer, FrameChallengerTimer, MapDef.INVALID_INDEX);
            if( isRepop == false) {
                continue;
            }
            repopDelay += repopInterval;
            FrameChallengerTimer += fallMarkerInterval;

            val = random.range( 0, 100);
            if( _item == null
                || val >= itemPutRate) {
                continue;
            }
            int noUseItemIndex;
            _item.putRandom( block.index, out noUseItemIndex);
        }
    }
    /// @brief 煙を出す
    /// @param block その直下から煙を出す
    public void emitSmoke( Block block) {
        // For each cell the block covers, smoke is emitted when the cell below holds a different
        // block. Cells above empty space or above the same block are skipped. A block filling two
        // stacked cells can therefore emit only from its lower cell.
        int containIndexCount = block.indexCount;
        for( int i = 0; i < containIndexCount; ++i) {
            IntVector3 containIndex = block.getContainIndex( i);
            if( containIndex == MapDef.INVALID_INDEX) {
                continue;
            }
            Map.MapElement downElm = this.getMapElement( containIndex - IntVector3.AXIS_Y);
            if( downElm == null) {
                continue;
            }
            if( downElm.block == null
                || downElm.block == block) {
                continue;
            }
            this.emitSmoke( containIndex);
        }
    }
    /// <summary>
    /// Starts at _smokeIndex and goes round the pool looking for a free slot, marks it taken, and
    /// plays its effect at the cell's position. A free slot without an effect is marked taken and
    /// the search moves on. When every slot is taken, nothing plays.
    /// </summary>
    public void emitSmoke( IntVector3 index) {
        int smokeEffectCnt = _smokeEffects.Length;
        // The header's increment does not run after break, so _smokeIndex stays on the slot just
        // used. The next call moves past it because that slot is now active.
        for( int i = 0; i < smokeEffectCnt; ++i, _smokeIndex = MathUtility.repeat( _smokeIndex + 1, 0, smokeEffectCnt)) {
            if( _smokeEffects[ _smokeIndex].isActive) {
                continue;
            }
            _smokeEffects[ _smokeIndex].isActive = true;
            Effect effect = _smokeEffects[ _smokeIndex].effect;
            if( effect == null) {
                continue;
            }
            effect.transform.position = MapUtility.indexToPos( index);
            effect.play();
            break;
        }
    }
    /// <summary>
    /// Returns null when the type has no renderer data or was built without batching. It expects
    /// create to have made the table.
    /// </summary>
    public MeshBatchingRenderer getBatchingRenderer( string resourceType) {
        if( _rendererDatas.ContainsKey( resourceType) == false) {
            return null;
        }
        object itemValue = _rendererDatas[ resourceType];
        if( (itemValue is BlockController.RendererData) == false) {
            return null;
        }
        return ((BlockController.RendererData)itemValue).batchingRenderer;
    }
    /// <summary>
    /// Returns null unless the type had an attach prefab with IS_ATTACH_TYPE and its renderer was
    /// built.
    /// </summary>
    public MeshBatchingRenderer getAttatchBatchingRenderer( string resourceType) {
        if( _rendererDatas.ContainsKey( resourceType) == false) {
            return null;
        }
        object itemValue = _rendererDatas[ resourceType];
        if( (itemValue is BlockController.RendererData) == false) {
            return null;
        }
        return ((BlockController.RendererData)itemValue).attatchBatchingRenderer;
    }
    /// <summary>
    /// The fallback is a default struct, not ResourceInfo.create(), so its fields are default
    /// values rather than INVALID_RESOURCE_TYPE_HANDLE and NORMAL.
    /// </summary>
    public BlockController.ResourceInfo getResourceInfo( string resourceType) {
        if( _rendererDatas.ContainsKey( resourceType) == false) {
            return new BlockController.ResourceInfo();
        }
        object itemValue = _rendererDatas[ resourceType];
        if( (itemValue is BlockController.RendererData) == false) {
            return new BlockController.ResourceInfo();
        }
        return ((BlockController.RendererData)itemValue).resourceInfo;
    }
    /// @brief ギミックのスケジューリング
    public void scheduleGimmickEffectRequest( AbstractGimmick gimmick) {
        // Queues the gimmick's effect after reconciling it with running and queued effects on the
        // same targetIndex. A request whose index matches a running or queued gimmick is dropped.
        // Gimmick types without cached data are ignored.
        if( gimmick == null) {
            return;
        }
        if( _scheduleGimmicks == null) {
            return;
        }

        ScheduleContainer srcSchedule;
        srcSchedule = new ScheduleContainer();
        srcSchedule.gimmick = gimmick;
        // Starts as the gimmick's targetType and may lose bits to conflicting effects below before
        // it is queued.
        srcSchedule.targetFlg = gimmick.targetType;
        srcSchedule.isActive = true;

        int gimmickIndex = (int)gimmick.gimmickType;
        if( gimmickIndex >= _gimmickDatas.Length) {
            return;
        }
        GimmickDataTable.GimmickData srcGimmickData = _gimmickDatas[ gimmickIndex];
        if( srcGimmickData == null) { // データがないギミック
            return;
        }

        for( int i = 0, runningMax = _runningGimmicks.Length; i < runningMax; ++i) {
            ScheduleContainer runningSchedule = _runningGimmicks[ i];
            if( runningSchedule.isActive == false) { //< runningギミックの有効チェック
                continue;
            }
            if( runningSchedule.gimmick == null) {
                continue;
            }
            int runningIndex = (int)runningSchedule.gimmick.gimmickType;
            if( runningIndex >= _gimmickDatas.Length) {
                continue;
            }
            GimmickDataTable.GimmickData runningGimmickData = _gimmickDatas[ runningIndex];
            if( runningGimmickData == null) {
                continue;
            }
            if( runningSchedule.gimmick.index == gimmick.index) {
                // 同じインデックスに対する同じギミックはスケジューリングしない
                return;
            }
            if( runningSchedule.gimmick.targetIndex != gimmick.targetIndex) {
                // 効果がかかるターゲットが違うなら何もしない
                continue;
            }

            // With different flags both effects can stay. The one whose data has the higher
            // priority value gives up the bits the other holds, and on a tie the running effect
            // gives them up. Example: new flags 0b0110 against running 0b0011, with new priority 5
            // over running 3, leave the new one with 0b0100.
            if( srcSchedule.targetFlg.bits != runningSchedule.targetFlg.bits) {
                if( srcGimmickData.priority > runningGimmickData.priority) {
                    // 有効化フラグの差集合
                    srcSchedule.targetFlg.drop( runningSchedule.targetFlg);
                } else {
                    // 有効化フラグの差集合
                    runningSchedule.targetFlg.drop( srcSchedule.targetFlg);
                    // runningSchedule is a copy of the array's struct, so the trimmed flags are
                    // written back explicitly.
                    _runningGimmicks[ i].targetFlg = runningSchedule.targetFlg;
                    // A running effect left with no target bits is ended and its slot freed.
                    if( runningSchedule.targetFlg.bits == 0) {
                        runningSchedule.gimmick.onEndEffect();
                        _runningGimmicks[ i].isActive = false;
                        break; // schedule は空いている前提（修正する時は注意すること）
                    }
                }
            } else {
                // With equal flags only one survives. The running effect is ended when the new
                // priority value is higher, or, failing that, when the new gimmick's sqrtMagnitude
                // from index to targetIndex is strictly smaller. Otherwise the request is dropped.
                if( srcGimmickData.priority <= runningGimmickData.priority) {
                    int srcSqrtMagnitude = (gimmick.index - gimmick.targetIndex).sqrtMagnitude;
                    int runningSqrtMagnitude = (runningSchedule.gimmick.index - runningSchedule.gimmick.targetIndex).sqrtMagnitude;
                    if( srcSqrtMagnitude >= runningSqrtMagnitude) {
                        // 新しい方が大きいなら置き換えない
                        return;
                    }
                }
                // 大きさが更新されるか優先度が上なら入れ替える
                runningSchedule.gimmick.onEndEffect();
                _runningGimmicks[ i].isActive = false;
                break; // schedule は空いている前提（修正する時は注意すること）
            }
        }

        for( int i = 0, scheduleMax = _scheduleGimmicks.Length; i < scheduleMax; ++i) {
            // The first free queue slot receives the request, and active entries before it are
            // reconciled on the way. If every slot is active and none returned early, the request
            // is not queued.
            ScheduleContainer schedule = _scheduleGimmicks[ i];
            if( schedule.isActive == false) {
                _scheduleGimmicks[ i] = srcSchedule;
                break;
            }
            if( schedule.gimmick == null) {
                continue;
            }
            int scheduleIndex = (int)schedule.gimmick.gimmickType;
            if( scheduleIndex >= _gimmickDatas.Length) {
                continue;
            }
            GimmickDataTable.GimmickData scheduleGimmickData = _gimmickDatas[ scheduleIndex];
            if( scheduleGimmickData == null) {
                continue;
            }
            if( schedule.gimmick.index == gimmick.index) {
                // 同じインデックスに対する同じギミックはスケジューリングしない
                return;
            }
            if( schedule.gimmick.targetIndex != gimmick.targetIndex) {
                // 効果がかかるターゲットが違うなら何もしない
                continue;
            }
            // Same flag split as for running effects, written back into the queue slot.
            if( srcSchedule.targetFlg.bits != schedule.targetFlg.bits) {
                if( srcGimmickData.priority > scheduleGimmickData.priority) {
                    // 有効化フラグの差集合
                    srcSchedule.targetFlg.drop( schedule.targetFlg);
                } else {
                    // 有効化フラグの差集合
                    schedule.targetFlg.drop( srcSchedule.targetFlg);
                    _scheduleGimmicks[ i].targetFlg = schedule.targetFlg;
                }
            } else {
                // With equal flags against a queued entry, a higher priority value drops the new
                // request. Otherwise the new request takes this slot only when its sqrtMagnitude
                // distance is strictly smaller.
                if( srcGimmickData.priority > scheduleGimmickData.priority) {
                    return;
                }
                int srcSqrtMagnitude = (gimmick.index - gimmick.targetIndex).sqrtMagnitude;
                int schedulerSqrtMagnitude = (schedule.gimmick.index - schedule.gimmick.targetIndex).sqrtMagnitude;
                if( srcSqrtMagnitude >= schedulerSqrtMagnitude) {
                    // 新しい方が大きいなら置き換えない
                    return;
                }
                _scheduleGimmicks[ i] = srcSchedule;
                return;
            }
        }
    }

    /// <summary>
    /// Does nothing for cells outside the map or without a block.
    /// </summary>
    public void setLayer( IntVector3 idx, int layer) {
        Map.MapElement mapElm = this.getMapElement( idx);
        if( mapElm == null) {
            return;
        }
        if( mapElm.isExistBlock == false) {
            return;
        }
        mapElm.block.setLayer( layer);
    }
    /// <summary>
    /// A raw index into _blocks, which fills from the end, so low indices stay null until the array
    /// is full.
    /// </summary>
    public Block getBlock( int blockIndex) {
        if( _blocks == null) {
            return null;
        }
        if( 0 > blockIndex
            || _blocks.Length <= blockIndex) {
            return null;
        }
        return _blocks[ blockIndex];
    }
    /// <summary>
    /// Call this after every createBlock. initGroup reads _dynamicBlocks, and groups and runners
    /// are linked before each dynamic block's onCreatedStage runs.
    /// </summary>
    public void onCreatedStage() {
        this.initGroup();
        if( _dynamicBlocks != null) {
            for( int i = 0, max = _dynamicBlocks.Length; i < max; ++i) {
                Block block = _dynamicBlocks[ i];
                if( block == null) {
                    continue;
                }
                block.onCreatedStage();
            }
        }
    }

    /// <summary>
    /// Each adds the block's indexCount to its category's total. Several requests in one frame
    /// merge into one sound whose size tier follows the sum.
    /// </summary>
    public void requestPlayShakeBlockSe( Block block) {
        requestPlayBlockSeInternal( ref _playRequestSeParam.shakeBlockPseudoMass, block);
    }
    public void requestPlayFalltBlockSe( Block block) {
        requestPlayBlockSeInternal( ref _playRequestSeParam.fallBlockPseudoMass, block);
    }
    public void requestPlayLandingBlockSe( Block block) {
        requestPlayBlockSeInternal( ref _playRequestSeParam.landingBlockPseudoMass, block);
    }

    /// <summary>
    /// Two passes per resource type: the first counts the groups that accept the type as a link
    /// base, and the second fills an array of exactly that size. A type no group accepts gets a
    /// runner with an empty array.
    /// </summary>
    private static Hashtable createRunnerTable() {
        Hashtable result = new Hashtable( MapResourceData.MAP_RESOURCE_TYPE_TABLE.Length);
        for( int resourceTypeIndex = 0, resourceTypeMax = MapResourceData.MAP_RESOURCE_TYPE_TABLE.Length; resourceTypeIndex < resourceTypeMax; ++resourceTypeIndex) {
            string resourceType = MapResourceData.MAP_RESOURCE_TYPE_TABLE[ resourceTypeIndex];
            int validGroupCount = 0;
            for( int groupIndex = 0, groupMax = _groupTable.Length; groupIndex < groupMax; ++groupIndex) {
                AbstractGimmickLinkGroup group = _groupTable[ groupIndex];
                if( group == null
                    || group.isLinkBase( resourceType) == false) {
                    continue;
                }
                ++validGroupCount;
            }
            AbstractGimmickLinkGroup[] validGroups = new AbstractGimmickLinkGroup[ validGroupCount];
            validGroupCount = 0;
            for( int groupIndex = 0, groupMax = _groupTable.Length; groupIndex < groupMax; ++groupIndex) {
                AbstractGimmickLinkGroup group = _groupTable[ groupIndex];
                if( group == null
                    || group.isLinkBase( resourceType) == false) {
                    continue;
                }
                validGroups[ validGroupCount] = group;
                ++validGroupCount;
                if( validGroupCount >= validGroups.Length) {
                    break;
                }
            }
            AbstractGimmickLinkGroup.LinkGroupRunner runner = new AbstractGimmickLinkGroup.LinkGroupRunner();
            runner.init( validGroups);
            result.Add( resourceType, runner);
        }
        return result;
    }

    /// <summary>
    /// Returns null before init has set the map; otherwise returns whatever Map gives for idx.
    /// </summary>
    private Map.MapElement getMapElement( IntVector3 idx) {
        if( _map == null) {
            return null;
        }
        return _map.getMapElement( idx);
    }

    /// <summary>
    /// Keeps an existing table, so types already present are skipped, but replaces _uvAnims on each
    /// call. Infos with shapeMax 0 or less and types whose renderers fail to build are not added,
    /// and the first info of each type wins.
    /// </summary>
    private void createRendererDatas( BlockController.RendererInfo[] rendererInfos, Camera[] cullingCameras) {
        if( rendererInfos == null) {
            return;
        }

        int count = rendererInfos.Length;
        if( _rendererDatas == null) {
            _rendererDatas = new Hashtable( count);
        }

        _uvAnims = new BatchingRendererUVAnimation[ count];
        for( int i = 0; i < rendererInfos.Length; ++i) {
            BlockController.RendererInfo rendererInfo = rendererInfos[ i];
            if( rendererInfo.shapeMax <= 0) {
                continue;
            }
            string resourceTypeName = MapResourceData.getResourceType( rendererInfo.resourceInfo.resourceTypeHandle);
            if( _rendererDatas.Contains( resourceTypeName)) {
                continue;
            }

            BlockController.RendererData rendererData = new BlockController.RendererData();
            // Writing the out value to _uvAnims[i] keeps that array aligned with rendererInfos by
            // index.
            if( this.createRendererData( resourceTypeName, rendererInfo, cullingCameras, ref rendererData, out _uvAnims[ i]) == false) {
                continue;
            }

            _rendererDatas.Add( resourceTypeName, rendererData);
        }
    }
    /// <summary>
    /// Builds a batching renderer for the main prefab and, for attach-type blocks, another one for
    /// the attach prefab. Returns false if either of them cannot be built. Prefabs that are not
    /// batched get their shared materials' render queue set instead. On success it stores the
    /// resource info and runs the type's hook.
    /// </summary>
    private bool createRendererData( string resourceType, BlockController.RendererInfo rendererInfo, Camera[] cullingCameras, ref BlockController.RendererData rendererData, out BatchingRendererUVAnimation uvAnimation) {
        rendererData.batchingRenderer = null;
        rendererData.attatchBatchingRenderer = null;
        uvAnimation = null;

        if( rendererInfo.shapeMax <= 0) {
            return false;
        }
        int sortOrder = rendererInfo.resourceInfo.sortOrder;
        Bit32 blockProperty = rendererInfo.resourceInfo.blockProperty;
        bool isVisible = rendererInfo.resourceInfo.mapResFlgs.isUp( (int)MapResourceData.MAP_RES_FLG.IS_VISIBLE);
        {
            // Each sort order takes two queue values above 2050: the attach prefab uses the even
            // one and the main prefab the next. For example, sortOrder 3 gives 2056 to the attach
            // and 2057 to the main mesh, so the attach is drawn first.
            int renderQueueOffset = sortOrder * 2; // 2 = MATERIAL_COUNT_PER_CRYSTAL_BLOCK;
            GameObject prefab = rendererInfo.resourceInfo.prefab;
            if( prefab != null) {
                bool isUseBatching = blockProperty.isUp( (int)Block.PROPERTY.USE_BATCHING);
                if( isUseBatching) {
                    string bachingRendererName = "(System)BatchingRenderer:" + resourceType;
                    // The capacity is shapeMax instances. It passes the stored _cullingCameras
                    // field, which is also what create passes as the parameter.
                    MeshBatchingRenderer renderer = this.createBatchingRenderer( prefab, bachingRendererName, rendererInfo.shapeMax, rendererInfo.bounds, _cullingCameras, renderQueueOffset + 1);
                    if( renderer == null) {
                        return false;
                    }
                    rendererData.batchingRenderer = renderer;
                    GameObject rendererGameObject = renderer.gameObject;
                    if( _blocksRoot != null) {
                        rendererGameObject.transform.parent = _blocksRoot;
                    }
                    MapResourceData.UVAnimationData[] uvAnimDatas = rendererInfo.resourceInfo.uvAnimDatas;
                    if( uvAnimDatas != null
                        && uvAnimDatas.Length > 0) {
                        // Each UV animation entry is resolved to the renderer's material id by
                        // name; createBatchingRenderer keeps those names equal to the source
                        // materials' names.
                        uvAnimation = ( rendererGameObject.AddComponent<BatchingRendererUVAnimation>() as BatchingRendererUVAnimation);
                        BatchingRendererUVAnimation.AnimationData[] animDatas = new BatchingRendererUVAnimation.AnimationData[ uvAnimDatas.Length];
                        for( int i = 0; i < uvAnimDatas.Length; ++i) {
                            animDatas[ i].materialId = renderer.getMaterialId( uvAnimDatas[ i].materialName);
                            animDatas[ i].speed = uvAnimDatas[ i].speed;
                        }
                        uvAnimation.init( renderer, animDatas);
                        rendererData.uvAnim = uvAnimation;
                    }
                } else {
                    // 全ての _RendererInfo[] の上のマテリアルの描画順を無理矢理調整する
                    this.initPrefabRenderQueue( prefab, renderQueueOffset + 1);
                }
            } else if( isVisible){ // プレハブは無いけど見えた方がいいブロック（※バッチング不可なブロック限定）
            }
            GameObject attatchPrefab = rendererInfo.resourceInfo.attachPrefab;
            if( attatchPrefab != null) {
                bool isAttatchType = blockProperty.isUp( (int)Block.PROPERTY.IS_ATTACH_TYPE);
                if( isAttatchType) {
                    string bachingRendererName = "(System)AttatchBatchingRenderer:" + resourceType;
                    MeshBatchingRenderer renderer = this.createBatchingRenderer( attatchPrefab, bachingRendererName, rendererInfo.shapeMax, rendererInfo.bounds, _cullingCameras, renderQueueOffset);
                    if( renderer == null) {
                        return false;
                    }
                    rendererData.attatchBatchingRenderer = renderer;
                    GameObject rendererGameObject = renderer.gameObject;
                    if( _blocksRoot != null) {
                        rendererGameObject.transform.parent = _blocksRoot;
                    }
                } else {
                    // 全ての _RendererInfo[] の上のマテリアルの描画順を無理矢理調整する
                    this.initPrefabRenderQueue( attatchPrefab, renderQueueOffset);
                }
            }
        }

        rendererData.resourceInfo = rendererInfo.resourceInfo;
        // Runs last, with resourceInfo already set.
        this.initRendererData( resourceType, rendererData);

        return true;
    }
    /// <summary>
    /// The struct is passed by value, so changes to its fields inside the hook do not reach the
    /// RendererData stored in the table.
    /// </summary>
    private void initRendererData( string resourceType, RendererData rendererData) {
        InitRendererData callback;
        if( INIT_RENDERER_DATA_CALLBACK_TABLE.TryGetValue( resourceType, out callback) == false) {
            return;
        }
        callback( resourceType, rendererData);
    }
    /// <summary>
    /// Needs a MeshRenderer and a MeshFilter on baseObject, otherwise returns null. Materials are
    /// instantiated for this renderer with their queue set and "(Clone)" removed from their names,
    /// leaving the prefab's own materials untouched. Children recurse with the same capacity and
    /// offset, and each child renderer is parented under this one. A child without a mesh is
    /// skipped together with everything below it.
    /// </summary>
    private MeshBatchingRenderer createBatchingRenderer( GameObject baseObject, string objName, int shapeCount, Bounds bounds, Camera[] cullingCameras, int renderQueueOffset) {  
        if( baseObject == null) {
            return null;
        }
        MeshRenderer sharedRenderer = ( baseObject.GetComponent<MeshRenderer>() as MeshRenderer);
        if( sharedRenderer == null) {
            return null;
        }
        MeshFilter sharedMeshFilter = ( baseObject.GetComponent<MeshFilter>() as MeshFilter);
        if( sharedMeshFilter == null) {
            return null;
        }
        Material[] sharedMaterials = (sharedRenderer.sharedMaterials.Clone() as Material[]);
        if( sharedMaterials == null) {
            return null;
        }
        for( int sharedMaterialIndex = 0; sharedMaterialIndex < sharedMaterials.Length; ++sharedMaterialIndex) {
            Material copyMaterial = GameObject.Instantiate<Material>( sharedMaterials[ sharedMaterialIndex]);
            string name = copyMaterial.name;
            copyMaterial.name = name.Replace("(Clone)", string.Empty);
            // Example: an offset of 7 gives render queue 2057.
            copyMaterial.renderQueue = 2050 + renderQueueOffset;
            sharedMaterials[ sharedMaterialIndex] = copyMaterial;
        }
        GameObject bachingRendererGameObject;
        {
            bachingRendererGameObject = new GameObject();
            bachingRendererGameObject.name = objName;
        }
        MeshBatchingRenderer renderer = ( bachingRendererGameObject.AddComponent<MeshBatchingRenderer>() as MeshBatchingRenderer);
        renderer.init( shapeCount, bounds, cullingCameras, sharedMaterials, sharedMeshFilter.sharedMesh);
        renderer.useLightProbes = false;
        bachingRendererGameObject.layer = _bachingRenderLayer;
        Transform view = baseObject.transform;
        for( int childIndex = 0, childCount = baseObject.transform.childCount; childIndex < childCount; ++childIndex) {
            Transform child = view.GetChild( childIndex);
            MeshBatchingRenderer childRenderer = this.createBatchingRenderer( child.gameObject, child.name, shapeCount, bounds, cullingCameras, renderQueueOffset);
            if( childRenderer == null) {
                continue;
            }
            childRenderer.transform.SetParent( bachingRendererGameObject.transform);
        }

        return renderer;
    }
    /// <summary>
    /// Unlike createBatchingRenderer, this writes straight into the prefab's shared materials, so
    /// every renderer that uses those materials gets the new queue.
    /// </summary>
    private void initPrefabRenderQueue( GameObject prefab, int renderQueueOffset) {
        if( prefab == null) {
            return;
        }
        MeshRenderer[] renderers = prefab.GetComponentsInChildren<MeshRenderer>();
        if( renderers == null) {
            return;
        }
        for( int i = 0; i < renderers.Length; ++i) {
            MeshRenderer renderer = renderers[ i];
            if( renderer == null) {
                continue;
            }
            Material[] materials = renderer.sharedMaterials;
            foreach( Material material in materials) {
                if( material == null) {
                    continue;
                }
                material.renderQueue = 2050 + renderQueueOffset;
            }
        }
    }
    /// <summary>
    /// For each link group, collects the dynamic blocks it accepts as targets and initialises the
    /// group with them. Then each dynamic block that implements ILinkBaseGimmick receives its
    /// type's runner. Groups with no target on this stage are left as they were.
    /// </summary>
    private void initGroup() {
        if( _runnerTable == null
            || _groupTable == null
            || _dynamicBlocks == null) {
            return;
        }

        // 消さないように
        bool[] isLinkTargetTable = new bool[ _dynamicBlocks.Length];

        // グループにターゲットのブロックを登録する
        for( int i = 0; i < _groupTable.Length; ++i) {
            AbstractGimmickLinkGroup group = _groupTable[ i];
            if( group == null) {
                continue;
            }

            // グループのターゲットを調べる
            int linkTargetCount = 0;
            // The same flag table is reused for every group. Each pass rewrites the entry of every
            // non-null block, and null blocks are never marked.
            for( int j = 0; j < _dynamicBlocks.Length; ++j) {
                Block block = _dynamicBlocks[ j];
                if( block == null) {
                    continue;
                }
                string resourceType = block.resourceType;
                bool isLinkTarget = group.isLinkTarget( resourceType);
                isLinkTargetTable[ j] = isLinkTarget;
                if( isLinkTarget == false) {
                    continue;
                }
                ++linkTargetCount;
            }
            if( linkTargetCount <= 0) {
                continue;
            }

            // ターゲットが1つでも存在するならターゲットを持つグループを作る
            AbstractGimmickLinkGroup.ILinkTargetGimmick[] linkTargets = new AbstractGimmickLinkGroup.ILinkTargetGimmick[ linkTargetCount];
            linkTargetCount = 0;
            for( int j = 0; j < _dynamicBlocks.Length; ++j) {
                bool isLinkTarget = isLinkTargetTable[ j];
                if( isLinkTarget == false) {
                    continue;
                }
                // A target block that does not implement ILinkTargetGimmick ends up as a null
                // entry.
                linkTargets[ linkTargetCount] = _dynamicBlocks[ j] as AbstractGimmickLinkGroup.ILinkTargetGimmick;
                ++linkTargetCount;
                if( linkTargetCount >= linkTargets.Length) {
                    break;
                }
            }
            group.init( linkTargets);
        }

        // ベースにランナーを割り当てる
        for( int i = 0; i < _dynamicBlocks.Length; ++i) {
            Block block = _dynamicBlocks[ i];
            if( block == null) {
                continue;
            }
            string resourceType = block.resourceType;
            if( string.IsNullOrEmpty( resourceType)
                || _runnerTable.Contains( resourceType) == false) {
                continue;
            }
            AbstractGimmickLinkGroup.LinkGroupRunner runner = _runnerTable[ resourceType] as AbstractGimmickLinkGroup.LinkGroupRunner;
            AbstractGimmickLinkGroup.ILinkBaseGimmick linkBase = (block as AbstractGimmickLinkGroup.ILinkBaseGimmick);
            if( linkBase == null) {
                continue;
            }
            linkBase.onLinked( runner);
        }
    }
    /// <summary>
    /// Saturates at int.MaxValue instead of overflowing: with pseudoMass at int.MaxValue - 2 and
    /// indexCount 5, only 2 is added. A null block adds nothing.
    /// </summary>
    private void requestPlayBlockSeInternal( ref int pseudoMass, Block block) {
        if( block == null
            || pseudoMass >= int.MaxValue) {
            return;
        }
        pseudoMass += Mathf.Min( block.indexCount, int.MaxValue - pseudoMass);
    }
    private void playRequestedBlockSe() {
        this.playRequestedBlockSeInternal( ref _playRequestSeParam.shakeBlockPseudoMass, SHAKE_SE_PARAMS);
        this.playRequestedBlockSeInternal( ref _playRequestSeParam.fallBlockPseudoMass, FALL_SE_PARAMS);
        this.playRequestedBlockSeInternal( ref _playRequestSeParam.landingBlockPseudoMass, LANDING_SE_PARAMS);
    }
    /// <summary>
    /// Plays the first tier whose maxPseudoMass is at least the total, then resets the total so the
    /// next frame starts from zero. For example, a total of 7 passes the small tier's 3 and plays
    /// the medium sound. A total of zero plays nothing.
    /// </summary>
    private void playRequestedBlockSeInternal( ref int pseudoMass, SeParam[] seParams) {
        if( pseudoMass <= 0
            || seParams == null) {
            return;
        }
        for( int i = 0; i < seParams.Length; ++i) {
            SeParam seParam = seParams[ i];
            if( pseudoMass > seParam.maxPseudoMass) {
                continue;
            }
            SingletonBaseWithGameObject<SoundManager>.getInstance().play( seParam.seLabel, -1.0f);
            break;
        }
        pseudoMass = 0;
    }

    /// <summary>
    /// Each creator only constructs the block class for its type; createBlock or
    /// createPressureBlock then initialises and places the block.
    /// </summary>
    private Block createNormalBlock() {
        return new Block();
    }
    private Block createSlopeBlock() {
        return new Slope();
    }

    private Block createMagnet() {
        return new Magnet();
    }

    //!< バネ生成
    private Block createTrampoline() {
        return new Trampoline();
    }

    private Block createEnemyGate() {
        return new EnemyGate();
    }

    private Block createOpenGoalSwitch() {
        return new OpenGoalSwitch();
    }

    private Block createShaftSwitch() {
        return new ShaftSwitch();
    }

    private Block createShaftBlock() {
        return new ShaftBlockHorizontal();
    }

    private Block createShaftBlockVertical() {
        return new ShaftBlockVertical();
    }

    //!< スリップ生成
    private Block createSlipperyFloor() {
        return new SlipperyFloor();
    }

    private Block createMoveFloor() {
        return new MoveFloor();
    }

    private Block createBeltConveyor() {
        return new BeltConveyor( 2);
    }
    private Block createBeltConveyorL() {
        return new BeltConveyor( 1);
    }
    private Block createBeltConveyorR() {
        return new BeltConveyor( 3);
    }

    /// <summary>
    /// Shared by all blocks of one resource type. create() sets effectType to NORMAL and the type
    /// handle to INVALID_RESOURCE_TYPE_HANDLE explicitly.
    /// </summary>
    public struct ResourceInfo { // 1タイプで 1 個の共通するデータ群
        public BlockShapeData.BoolArray2D[] shapeDatas; //!< ブロック形状
        public Bit32 mapResFlgs; //!< MapResourceData.MAP_RES_FLG　マップリソースのフラグ
        public GameObject prefab; //!< ブロックプレハブ
        public GameObject attachPrefab; //!< グラデーションなどのプレハブ
        public Bit32 blockProperty; //!< Block.PROPERTY ブロックの属性
        public Block.EFFECT_TYPE effectType;
        public MapResourceData.UVAnimationData[] uvAnimDatas; //!< ブロックのuvアニメーション
        public int sortOrder; //!< 描画順
        public MapResourceData.ResourceTypeHandle resourceTypeHandle;
        public static BlockController.ResourceInfo create() {
            return new BlockController.ResourceInfo() {
                shapeDatas = null,
                mapResFlgs = new Bit32(),
                prefab = null,
                attachPrefab = null,
                blockProperty = new Bit32(),
                effectType = Block.EFFECT_TYPE.NORMAL,
                uvAnimDatas = null,
                sortOrder = 0,
                resourceTypeHandle = MapResourceData.INVALID_RESOURCE_TYPE_HANDLE,
            };
        }
    }
    /// <summary>
    /// One per resource type in CreateInfo. shapeMax sizes both the batching renderer's capacity
    /// and create's block arrays, and bounds is passed to the batching renderer.
    /// </summary>
    public struct RendererInfo {
        public BlockController.ResourceInfo resourceInfo;
        public int shapeMax; //!<  この此島にセットしたいブロック配置数
        public Bounds bounds;
        public static RendererInfo create() {
            return new RendererInfo() {
                resourceInfo = BlockController.ResourceInfo.create(),
                shapeMax = 0,
                bounds = new Bounds(),
            };
        }
    }
    private delegate void InitRendererData( string resourceType, RendererData rendererData);
    /// <summary>
    /// This is a struct, so reading it from the schedule or running arrays gives a copy; changes
    /// have to be written back through the array index.
    /// </summary>
    private struct ScheduleContainer {
        public AbstractGimmick gimmick;
        public Bit32 targetFlg;
        public bool isActive;
    }
    // レンダラーのデータ群
    public struct RendererData { // 1タイプで 1 個の共通するデータ群
        /// <summary>
        /// Null when the type is not batched or its renderer was not built.
        /// </summary>
        public MeshBatchingRenderer batchingRenderer;
        /// <summary>
        /// Null unless the type has IS_ATTACH_TYPE and an attach prefab.
        /// </summary>
        public MeshBatchingRenderer attatchBatchingRenderer;
        /// <summary>
        /// Set only for batched types with UV animation data. It is a component on the batching
        /// renderer's GameObject, so destroy removes it with that object.
        /// </summary>
        public BatchingRendererUVAnimation uvAnim;
        public BlockController.ResourceInfo resourceInfo;
    }

    /// <summary>
    /// One tier: the label played when the frame's total is at most maxPseudoMass.
    /// </summary>
    private struct SeParam {
        public string seLabel;
        public int maxPseudoMass;
    }
}
