/*
 * Models one map block that can span several cells: a main cell plus child offsets measured from
 * it. A finite state machine drives its life through idle, shake, fall-determinate, fall, move,
 * vanish, post-vanish, pressure, broken and repop states. Request methods such as requestFall,
 * requestMove, reqPressure and breakBlock mostly set flags or switch states, and update() advances
 * the machine each frame. The block registers itself in Map elements through put and removeBlock,
 * and carries the enemies and escort targets standing on top by entrusting them while it moves.
 * init must run first: without a block controller every map lookup returns null, and destroy
 * resets the block to that empty condition.
 */
using UnityEngine;

public partial class Block {

	/// <summary>
	/// Child offsets are relative to the main index, so a zero offset would land on the main cell
	/// itself. It therefore marks an unused child slot: every loop over _children skips it, and
	/// getContainIndex turns it into MapDef.INVALID_INDEX.
	/// </summary>
	public static readonly IntVector3 INVALID_CHILD = new IntVector3(0, 0, 0);

	public enum EFFECT_TYPE {
		NORMAL,
		SLIP,
	}

	/// <summary>
	/// The declared order matters: getLowerProperty and getHigherProperty compare the raw enum
	/// values, so NONE &lt; FORCE_PASSING &lt; CAN_PASSING &lt; STOP.
	/// </summary>
	public enum PROPERTY_FOR_FIRE {
		NONE,
		FORCE_PASSING,
		CAN_PASSING,
		STOP,
	}

	/// <summary>
	/// Bit positions inside the Bit32 passed to init; setBlockProperty copies most of them into the
	/// public bool fields below.
	/// </summary>
	public enum BLOCK_PROPERTY {
		BREAKABLE,					// 破壊可能なブロックかどうか
		UNIT_RIDABLE,				// ブロック上にキャラが乗れるのかどうか
		FALLABLE,					// ブロックがスロープ横で落ちるかどうか
		FIRE_RIDABLE,				// ファイアが置けるかどうか
		FIRE_PASSABLE_OVER,			// ブロック上を通過可能か
		OBJ_RIDABLE,				// オブジェの上に乗れるかどうか
		PUSHABLE,					// 水平方向に押せるかどうか
		BREAK_BY_RIDDEN_BLOCK,		// 上に乗られたら壊れるか
		HELL,						// oldhell,sinkhellで画面外に消えたらゲームオーバーか
		ENABLE_BATCHING_RENDERING,	// ブロックのバッチングを行うかどうか
		BLOCK_RIDABLE,				// 登れるかどうか
		ENABLE_ATTATCH_OBJ_BATCHING_RENDERING,	// BLOCK_OBJECT_COMやBlock_OBJECT_UNITに沿って傾くかどうか
		FORCE_DYNAMIC,				// バッチングを行うものでもバッチングを解除するかどうか
		CANCELABLE_MOVE_SKILL,		// 移動できるブロックの移動を取り消せるかどうか
	}

	/// <summary>
	/// Input to init: initial visibility, the resource key used to look up prefab and shape data,
	/// and the per-block map data (direction, children, item and scope flags).
	/// </summary>
	public struct BlockInfo {
		public bool								isActive;
		public string							resourceType;
		public RuntimeMapData.BlockData			blockData;
	}
	/// <summary>
	/// init aborts when block is null; enemy and player are kept for crushing and pushing, and the
	/// other entries are read through the block controller instead.
	/// </summary>
	public struct Controllers {
		public BlockController					block;
		public EnemyController					enemy;
		public PlayerController					player;
		public EscortTargetController			escortTarget;
	}
	/// <summary>
	/// Callbacks from this block: onFall when a fall lands in executeFallDeterminate, onMove
	/// whenever setIndex or startMove commits a new index, and onDestroy from vanishBlock with the
	/// main index the block had when it left the map.
	/// </summary>
	public interface IChangeStatusListener {

		void onFall();

		void onMove();

		void onDestroy(IntVector3 livingIdx);
	}
	public struct Layer {
		public const string NORMAL_BLOCK                    = "BlockNormal";
		public const string SCOPE_HIDE_BLOCK                = "BlockHideScope";
	}
	/// <summary>
	/// State names registered by the constructor; states without a stored index constant are
	/// switched to by these strings.
	/// </summary>
	public struct BASE_STATE
	{
		public const string IDLE                = "idle";
		public const string SHAKE               = "shake";
		public const string FALL_DETERMINATE    = "fallDeterminate";
		public const string FALL                = "fall";
		public const string MOVE                = "move";
		public const string VANISH              = "vanish";
		public const string POST_VANISH         = "postVanish";
		public const string PRESSURE            = "pressure";
		public const string BROKEN              = "broken";
		public const string REPOP               = "repop";
	}
	public delegate bool 						IterateIndicesFunc(IntVector3 index);
	// 自分自身が静的なブロックかどうか
	public bool isActive = false;
	public bool	ridable = false;				// ブロック上にキャラが乗れるのかどうか
	public bool breakable = false;				// このブロックは壊せるかどうか
	public bool	fallable = false;				// ブロックがスロープ横で落ちるかどうか
	public bool fireRidable = false;			// ファイアが置けるかどうか
	public bool	firePassableOver = false;		// ブロック上を通過可能か
	public bool	breakByRiddenBlock = false;		// 上に乗られたら壊れるか
	public bool	isHell = false;					// oldhell,sinkhellで画面外に消えたらゲームオーバーか
	public bool enableBatchingRendering = false;// ブロックのバッチングを行うかどうか
	public bool	isBlockRidable = false;			// 登れるかどうか
	public bool enableAttatchBatchingRendering = false;// BLOCK_OBJECT_COMやBlock_OBJECT_UNITに沿って傾くかどうか
	public bool cancelableMoveSkill = false;	// 移動できるブロックの移動を取り消せるかどうか

	/// <summary>
	/// Number of cells this block covers: 1 for the main cell, plus the child count added in init;
	/// getContainIndex accepts ids 0 to indexCount - 1.
	/// </summary>
	public int indexCount = 1;
	protected Vector3 _position = Vector3.zero;
	protected Quaternion _rotation = Quaternion.identity;
	protected MeshBatchingRenderer _batchingRenderer = null;
	protected BlockController _blockCtrl = null;

	/// <summary>
	/// Positions of states in the array passed to _fsm.init in the constructor; they must stay in
	/// step with that array's order.
	/// </summary>
	private readonly int IDLE_STATE_INDEX;
	private readonly int SHAKE_STATE_INDEX;
	private readonly int FALL_DETERMINATE_STATE_INDEX;
	private readonly int FALL_STATE_INDEX;
	private readonly int MOVE_STATE_INDEX;
	private readonly int PRESSURE_STATE_INDEX;

	/// <summary>
	/// Sentinel returned internally by getTopHeihtIdxY while no cell of this block lies in the
	/// asked column.
	/// </summary>
	private const int INVALID_TOP_HEIGHT	= -1;
	/// <summary>
	/// Seconds executeVanish counts down between breakBlock and the actual removal from the map in
	/// vanishBlock.
	/// </summary>
	private const float VANISH_TIME			= 0.6f;
	private const float WAIT_POST_VANISH_TIME = 0.15f;
	/// <summary>
	/// Uniform particle scale applied to the fall-marker effect when it is created in init.
	/// </summary>
	private const float FALL_MARKER_SCALE	= 0.75f;

	/// <summary>
	/// Main cell; each child offset is added to it to get the other occupied cells.
	/// </summary>
	private IntVector3 _index = MapDef.INVALID_INDEX;
	/// <summary>
	/// Fallback spawn cell for repop: the main cell's column with y = mapLengthY - _maxHeight, so
	/// the tallest child still fits. Example: mapLengthY 10 with a child at offset y 1 gives
	/// _maxHeight 2 and y 8.
	/// </summary>
	private IntVector3 _defaultRepopIndex = MapDef.INVALID_INDEX;
	/// <summary>
	/// Height in cells: 1 plus the largest child y offset, computed in init.
	/// </summary>
	private int _maxHeight = 1;
	private string _resourceType = string.Empty;
	private IHandle _shapeHandle = null;
	private GameObject _model = null;
	/// <summary>
	/// Raw property bits; objRidable and pushable read OBJ_RIDABLE and PUSHABLE from here because
	/// setBlockProperty does not mirror them into fields.
	/// </summary>
	private Bit32 _blockProperty = new Bit32();
	private Effect _fallMarkerEffect = null;
	/// <summary>
	/// Child cell offsets relative to _index, cloned from the map data by createChildren.
	/// </summary>
	private IntVector3[] _children = null;
	private int _childCount = 0;
	private FsmSystem _fsm = new FsmSystem();
	private VanishParam _vanishParam = new VanishParam();
	private Block.EFFECT_TYPE _effectType = Block.EFFECT_TYPE.NORMAL;

	/// <summary>
	/// Oscillator that supplies the horizontal shake offset; it is built in init only when battle
	/// definitions exist.
	/// </summary>
	private Shake _shake = null;
	/// <summary>
	/// Remaining shake seconds, counted down in executeShake; together with _shakeMaxTime it gives
	/// the shake progress.
	/// </summary>
	private float _shakeTime = 0f;
	private float _shakeMaxTime = 0f;
	
	/// <summary>
	/// Set when a fall has been accepted, and cleared once the block lands or is told to wait for a
	/// shaking block below.
	/// </summary>
	private bool	_fallRequestFlg = false;
	/// <summary>
	/// Target cell of the current one-cell fall step; its world position is where the descent
	/// animation stops.
	/// </summary>
	private IntVector3 _fallBeforeIndex = MapDef.INVALID_INDEX;
	/// <summary>
	/// Seconds since the fall started; it is not reset between cell steps, so gravity-driven falls
	/// keep accelerating until landing.
	/// </summary>
	private float	_fallTime = 0f;

	/// <summary>
	/// True from requestMove until executeMove arrives at the destination.
	/// </summary>
	private bool _moveRequestFlg = false;
	private float _moveSpeed = 0f;
	/// <summary>
	/// Cells occupied before a horizontal move, one slot per getContainIndex id; the block keeps
	/// them registered until endMove releases them.
	/// </summary>
	private IntVector3[] _moveBeforeIndices= null;

	/// <summary>
	/// Set by reqPressure, consumed by executeIdle to enter the pressure state, and cleared when
	/// the pressure fall lands.
	/// </summary>
	private bool _pressureReqFlg = false;

	/// <summary>
	/// Item swallowed from the block's cell during init or given by assignItem; vanishBlock puts it
	/// back on the map.
	/// </summary>
	private Item _item = null;
	private bool _isItemExclude = false;
	private bool _isDispScopeByRidden = false;

	private bool _isDynamicUpdate = false; // trueにすると行儀が悪くても、常にupdateを回し続けるようになる
	public bool isDynamicUpdate {
		get {
			return _isDynamicUpdate;
		}
	}

	/// <summary>
	/// Returns the operand with the smaller enum value; for example CAN_PASSING and STOP yield
	/// CAN_PASSING.
	/// </summary>
	public static PROPERTY_FOR_FIRE getLowerProperty(PROPERTY_FOR_FIRE lhs, PROPERTY_FOR_FIRE rhs) {
		return lhs < rhs ? lhs : rhs;
	}

	/// <summary>
	/// Returns the operand with the larger enum value; for example NONE and FORCE_PASSING yield
	/// FORCE_PASSING.
	/// </summary>
	public static PROPERTY_FOR_FIRE getHigherProperty(PROPERTY_FOR_FIRE lhs, PROPERTY_FOR_FIRE rhs) {
		return lhs > rhs ? lhs : rhs;
	}

	/// <summary>
	/// Checks only the cells the block occupies now. During a horizontal move the cells being left
	/// are answered by isMoveBeforeIndex instead.
	/// </summary>
	public bool isExistIndex(IntVector3 index) {
		for (int i = 0; i < indexCount; ++i) {
			IntVector3 target = getContainIndex(i);
			if (target == index) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Starts a move by the given cell offset. It is ignored while the block is already moving,
	/// falling or vanishing. For horizontal or downward moves, every occupied cell's destination is
	/// checked first, and any obstacle turns the move into a shake-and-fall. For upward moves no
	/// check is made, and the fallable blocks above are moved before this one so their cells are
	/// vacated first.
	/// </summary>
	public void requestMove(IntVector3 movement, float moveSpeed) {
		if (_moveRequestFlg) {
			return;
		}
		if (_fallRequestFlg) {
			return;
		}
		if (isVanishing) {
			return;
		}
		// 落下ブロックは同時に上に積まれたのもを動かせない
		if (movement.y <= 0) {
			// A destination passes only if it exists, holds no bomb, player, enemy, item or escort
			// target, and has no block other than this one or a block that is merely leaving that
			// cell. Anything else falls through to requestFall.
			for (int i = 0; i < indexCount; ++i) {
				IntVector3 base_idx = getContainIndex(i);
				if (base_idx == MapDef.INVALID_INDEX) {
					continue;
				}
				IntVector3 targetIndex = base_idx + movement;
				Map.MapElement targetEelement = getMapElement(targetIndex);
				if (targetEelement != null &&
					!targetEelement.isExistBomb(false) &&
					!targetEelement.isExistPlayer &&
					!targetEelement.isExistEnemies &&
					!targetEelement.isExistItem &&
					!targetEelement.isExistEscortTargets) {
					if (!targetEelement.isExistBlock) {
						continue;
					}
					Block block = targetEelement.block;
					if (block == this) {
						continue;
					}
					if (block.isMoveBeforeIndex(targetIndex) && !block.isExistIndex(targetIndex)) {
						continue;
					}
				}
				BattleDefData battleDefData = SingletonBase<DefineManager>.getInstance().battleDef;
				requestFall(battleDefData.shakeTime);
				return;
			}
			_moveRequestFlg = true;
			_moveSpeed = moveSpeed;
			// After startMove the contained indices already point at the destination. Subtracting
			// movement again in the next loop gives the cell above each old position, which is
			// where stacked fallable blocks are carried from.
			startMove(_index + movement);

			for (int i = 0; i < indexCount; ++i) {
				IntVector3 base_idx = getContainIndex(i);
				if (base_idx == MapDef.INVALID_INDEX) {
					continue;
				}
				IntVector3 upperIndex = base_idx - movement + IntVector3.AXIS_Y;
				Map.MapElement upperEelement = getMapElement(upperIndex);
				if (upperEelement != null && upperEelement.isExistBlock && upperEelement.block != this && upperEelement.block.fallable) {
					upperEelement.block.requestMove(movement, moveSpeed);
				}
			}
		} else {
			_moveRequestFlg = true;
			_moveSpeed = moveSpeed;
			for (int i = 0; i < indexCount; ++i) {
				IntVector3 base_idx = getContainIndex(i);
				if (base_idx == MapDef.INVALID_INDEX) {
					continue;
				}
				IntVector3 upperIndex = base_idx + IntVector3.AXIS_Y;
				Map.MapElement upperEelement = getMapElement(upperIndex);
				if (upperEelement != null && upperEelement.isExistBlock && upperEelement.block != this && upperEelement.block.fallable) {
					upperEelement.block.requestMove(movement, moveSpeed);
				}
			}
			startMove(_index + movement);
		}
	}

	/// <summary>
	/// Pushes the block one step in direction and returns whether the push was accepted. The next
	/// main cell and each child's next cell are handed to requestPushNextObject, which pushes
	/// whatever stands there; the block then moves itself through requestMove. Returning true while
	/// already moving lets chained pushes treat an in-progress move as success.
	/// </summary>
	public virtual bool requestPush(IntVector3 direction, float moveSpeed) {
		// このブロックが動いている場合は、上に乗ってるオブジェクトやキャラがすでに反応しているので何もしない
		if (_moveRequestFlg) {
			return true;
		}

		IntVector3 next = _index + direction;
		bool isSuccess = true;
		Map.MapElement nextElem = getMapElement(next);
		if (nextElem == null) {
			// Off-map destination: the push fails without starting a fall.
			return false;
		}
		isSuccess = requestPushNextObject(next, nextElem, direction, moveSpeed);
		if (!isSuccess) {
			// Without battle definitions the fall starts with no shake time.
			BattleDefData battleDefData = SingletonBase<DefineManager>.getInstance().battleDef;
			if (battleDefData == null) {
				requestFall(0f);
			} else {
				requestFall(battleDefData.shakeTime);
			}
			return false;
		}
		if (_children != null) {
			for (int i = 0; i < _children.Length; i++) {
				if (_children[i] == INVALID_CHILD) {
					continue;
				}
				// Child destinations are the child offset added to the main cell's next position.
				var child = _children[i] + next;
				Map.MapElement childElem = getMapElement(child);
				if (childElem == null) {
					continue;
				}
				isSuccess = requestPushNextObject(child, childElem, direction, moveSpeed);
				if (!isSuccess) {
					BattleDefData battleDefData2 = SingletonBase<DefineManager>.getInstance().battleDef;
					if (battleDefData2 == null) {
						requestFall(0f);
					} else {
						requestFall(battleDefData2.shakeTime);
					}
					return false;
				}
			}
		}

		requestMove(direction, moveSpeed);

		return true;
	}

	/// <summary>
	/// True when any bit set in property is also set on this block.
	/// </summary>
	public bool isIncludeProperty(Bit32 property) {
		return _blockProperty.isUpAnyBit(property);
	}

	public bool isVanishing {
		get {
			return _vanishParam.isVanishing;
		}
	}

	public bool moveRequestFlg {
		get {
			return _moveRequestFlg;
		}
	}

	public bool fallRequestFlg {
		get {
			return _fallRequestFlg;
		}
	}
	
	/// <summary>
	/// Out-of-range or childless queries return INVALID_CHILD rather than throwing.
	/// </summary>
	public IntVector3 getChild(int childIndex) {
		if (_children == null || _children.Length <= 0) {
			return INVALID_CHILD;
		}
		if (_children.isValidIndex(childIndex) == false) {
			return INVALID_CHILD;
		}
		return _children[childIndex];
	}

	/// <summary>
	/// Maps an id to a world cell: id 0 is the main cell, and id k is child k - 1 plus the main
	/// cell. Example: main (3,1,2) with child (0,1,0) gives id 1 = (3,2,2). Missing or sentinel
	/// children give MapDef.INVALID_INDEX, which callers skip.
	/// </summary>
	public IntVector3 getContainIndex(int id) {
		if (id == 0) {
			return _index;
		}
		var childIdx = id - 1;
		if (_children.isValidIndex(childIdx) == false) {
			return MapDef.INVALID_INDEX;
		}
		var child = _children[childIdx];
		if (child == INVALID_CHILD) {
			return MapDef.INVALID_INDEX;
		}
		return child + _index;
	}

	/// <summary>
	/// Applies the layer to whichever renderer the block uses, the batched shape or the
	/// instantiated model.
	/// </summary>
	public void setLayer(int layer) {
		if (_batchingRenderer != null && _batchingRenderer.isValidHandle(_shapeHandle)) {
			_batchingRenderer.setLayer(_shapeHandle, layer);
		}
		if (_model != null) {
			_model.layer = layer;
		}
	}
	
	public bool isIdle {
		get {
			return _fsm.isState(IDLE_STATE_INDEX);
		}
	}

	public float shakeTime {
		get {
			return _shakeTime;
		}
	}

	public bool isExistChild {
		get {
			return _children != null && _children.Length > 0;
		}
	}

	public int childCount {
		get {
			return _childCount;
		}
	}

	public virtual Block.EFFECT_TYPE effectType {
		get {
			return _effectType;
		}
	}

	public IHandle shapeHandle {
		get {
			return _shapeHandle;
		}
	}

	public GameObject model {
		get {
			return _model;
		}
	}

	/// <summary>
	/// Fall-determinate counts as shaking too, so callers see a block that is about to drop as
	/// still unstable.
	/// </summary>
	public bool isShake {
		get {
			return _fsm.isState(SHAKE_STATE_INDEX) || _fsm.isState(FALL_DETERMINATE_STATE_INDEX);
		}
	}

	public bool isFall {
		get {
			return _fsm.isState(FALL_STATE_INDEX);
		}
	}

	public string resourceType {
		get {
			return _resourceType;
		}
	}

	/// <summary>
	/// Reads OBJ_RIDABLE straight from the bits, and reports false while the block is in the move
	/// state.
	/// </summary>
	public bool objRidable {
		get {
			return _blockProperty.isUp((int)BLOCK_PROPERTY.OBJ_RIDABLE) && !_fsm.isState(MOVE_STATE_INDEX);
		}
	}

	/// <summary>
	/// Reads PUSHABLE straight from the bits, and reports false while the block is in the move
	/// state; isHit also calls isPushable for the full geometry check.
	/// </summary>
	public bool pushable {
		get {
			return _blockProperty.isUp((int)BLOCK_PROPERTY.PUSHABLE) && !_fsm.isState(MOVE_STATE_INDEX);
		}
	}

	public IntVector3 index {
		get {
			return _index;
		}
	}

	/// <summary>
	/// The order of this array fixes the state indices assigned below: idle 0, shake 1,
	/// fall-determinate 2, fall 3, move 4 and pressure 7. Vanish, post-vanish, broken and repop are
	/// reached by name instead. The repop state is a nested machine kept in a field so repop can
	/// configure it.
	/// </summary>
	public Block() {
		_repopState = new RepopState(this, "repop");
		_fsm.init(new IFsmState[]{
			new FsmState(BASE_STATE.IDLE,				null, this.executeIdle, null),
			new FsmState(BASE_STATE.SHAKE,				this.entryShake, this.executeShake, this.exitShake),
			new FsmState(BASE_STATE.FALL_DETERMINATE,	null, this.executeFallDeterminate, null),
			new FsmState(BASE_STATE.FALL,				this.entryFall, this.executeFall, null),
			new FsmState(BASE_STATE.MOVE,				null, this.executeMove, this.exitMove),
			new FsmState(BASE_STATE.VANISH,				this.entryVanish, this.executeVanish, null),
			new FsmState(BASE_STATE.POST_VANISH,		null, this.executePostVanish, null),
			new FsmState(BASE_STATE.PRESSURE,			this.entryPressure, this.executePressure, null),
			new FsmState(BASE_STATE.BROKEN,				this.entryBroken, null, null),
			_repopState,
		});

		IDLE_STATE_INDEX			= 0;
		SHAKE_STATE_INDEX			= 1;
		FALL_DETERMINATE_STATE_INDEX = 2;
		FALL_STATE_INDEX			= 3;
		MOVE_STATE_INDEX			= 4;
		PRESSURE_STATE_INDEX		= 7;
	}

	/// <summary>
	/// Binds the block to its controllers, copies map data and properties, and creates its visual.
	/// It then resets the request flags and enters idle, builds the children, and pre-creates the
	/// break and fall-marker effects. Without a block controller it logs and returns, leaving the
	/// block unbound.
	/// </summary>
	public virtual void init(BlockInfo info, Bit32 blockProperty, EFFECT_TYPE effectType, IntVector3 index, Controllers controllers) {
		if (controllers.block == null) {
			DebugTraceLog.LogError("blockController is null");
			return;
		}
		this.isActive = info.isActive;
		_resourceType = info.resourceType;
		_index = index;
		this._shakeTime = 0f; 
		_blockCtrl = controllers.block;
		_enemy = controllers.enemy;
		_player = controllers.player;
		_effectType = effectType;
		_isDynamicUpdate = info.blockData.isDynamicUpdate;
		MapDef.DIR dir = info.blockData.direction;
		_isItemExclude = info.blockData.isItemExclude;
		_isDispScopeByRidden = info.blockData.isDispScopeByRidden;
		
		setBlockProperty(blockProperty);

		// Rotation comes from the map direction around the vertical axis, and the world position
		// from the cell index.
		float angle = MapDef.getAngle(dir);
		_rotation = Quaternion.AngleAxis(angle, Vector3.up);
		_position = MapUtility.indexToPos(index);

		var resourceInfo = _blockCtrl.getResourceInfo(_resourceType);
		// Resource flag bit 0 decides whether a visual is made at all. Batched blocks add a shape
		// to the shared renderer; others instantiate the prefab under the blocks root. Inactive
		// blocks get zero scale or a disabled model.
		if (resourceInfo.mapResFlgs.isUp(0)) {
			if (this.enableBatchingRendering) {
				_batchingRenderer = _blockCtrl.getBatchingRenderer(_resourceType);
				if (_batchingRenderer == null) {
					// With no batching renderer for this resource type, init stops here, before
					// the flags, state machine and children are set up.
					return;
				}
				_shapeHandle = _batchingRenderer.addShape();
				if (_batchingRenderer.isValidHandle(_shapeHandle)) {
					Vector3 scale = isActive ? Vector3.one : Vector3.zero;
					_batchingRenderer.setTRS(_shapeHandle, _position, _rotation, scale);
				}
			} else {
				GameObject modelPrefab = resourceInfo.prefab;
				if (modelPrefab != null) {
					_model = UnityEngine.Object.Instantiate(modelPrefab) as GameObject;
					if (_model != null) {
						_model.SetActive(this.isActive);
						_model.transform.SetParent(_blockCtrl.blocksRoot);
						_model.transform.position = _position;
						_model.transform.rotation = _rotation;
					}
				}
			}
		}

		_moveRequestFlg = false;
		_pressureReqFlg = false;
		_fallRequestFlg = false;
		// Enters idle and runs it once; with every request flag just cleared, idle simply ends.
		_fsm.setState(IDLE_STATE_INDEX);
		_fsm.execute();

		_children = createChildren(info);
		_childCount = _children.Length;
		// Child count is added to indexCount here, so the child loops and getContainIndex see
		// every cell from now on.
		indexCount += _childCount;
		for (int i = 0; i < _children.Length; i++) {
			_maxHeight = System.Math.Max(_maxHeight, _children[i].y + 1);
		}
		_defaultRepopIndex = index;
		// Default repop height places the block at the top of its column with room for its tallest
		// child.
		_defaultRepopIndex.y = _blockCtrl.map.mapLengthY - _maxHeight;

		// Presets the vanish countdown; breakBlock sets it again before each vanish.
		_vanishParam.currentTime = VANISH_TIME;

		Map.MapElement element = getMapElement(index);
		// An item already lying in the block's cell is hidden and taken off the map; vanishBlock
		// restores it when the block disappears.
		if (element != null && element.isExistItem) {
			_item = element.item;
			_item.setVisible(false);
			_item.removeFromMap();
		}

		// 破壊用エフェクトのオブジェクトを用意しておくしておく。1ステージで使う数が固定なので、起動直後に作成しておく。
		if (breakable || breakByRiddenBlock) {
			GameObject vanishEffectPrefab = _blockCtrl.halfVanishEffectPrefab;
			// One half-size vanish effect per cell. A block of exactly two cells uses a single
			// full-size effect instead. Examples: 0 children gives 1 half, 1 child gives 1 full,
			// and 2 children give 3 halves.
			int poolNum = _childCount + 1;
			if (poolNum == 2) {
				vanishEffectPrefab = _blockCtrl.fullVanishEffectPrefab;
				poolNum = 1;
			}
			if (vanishEffectPrefab != null) {
				_vanishEffects = new Effect[poolNum];
				for (int i = 0; i < _vanishEffects.Length; ++i) {
					GameObject clone = (GameObject)GameObject.Instantiate(vanishEffectPrefab);
					clone.transform.SetParent(_blockCtrl.blocksRoot);
					_vanishEffects[i] = clone.GetComponent<Effect>();
					clone.SetActive(false);
				}
			}
			if (_blockCtrl.explosionEffectPrefab != null) {
				var clone = (GameObject)GameObject.Instantiate(_blockCtrl.explosionEffectPrefab);
				clone.transform.SetParent(_blockCtrl.blocksRoot);
				_explosionEffect = clone.GetComponent<Effect>();
				clone.SetActive(false);
			}
			if (_blockCtrl.fallMarkerPrefab != null) {
				var clone = (GameObject)GameObject.Instantiate(_blockCtrl.fallMarkerPrefab);
				clone.transform.SetParent(_blockCtrl.blocksRoot);
				_fallMarkerEffect = clone.GetComponent<Effect>();
				if (_fallMarkerEffect != null) {
					_fallMarkerEffect.setParticleScale(Vector3.one * FALL_MARKER_SCALE);
				}
				clone.SetActive(false);
			}
		}

		// Shake amplitude, frequency and decay come from battle definitions; without them _shake
		// stays null and executeShake skips the offset.
		BattleDefData battleDefData = SingletonBase<DefineManager>.getInstance().battleDef;
		if (battleDefData != null) {
			_shake = new Shake(battleDefData.shakeAmptitude, battleDefData.shakeHz, battleDefData.shakeDecay);
		} else {
			DebugTraceLog.LogError("battleDefData is null");
		}

		// Slots match getContainIndex ids, and all start invalid so isMoveBeforeIndex matches
		// nothing until a move records cells.
		_moveBeforeIndices = new IntVector3[_children.Length + 1];
		for (int i = 0; i < _moveBeforeIndices.Length; i++) {
			_moveBeforeIndices[i] = MapDef.INVALID_INDEX;
		}
	}

	public virtual void onCreatedStage() {}
	
	/// <summary>
	/// Removes the visual, unregisters the main and child cells from the map, destroys the pooled
	/// effects, and clears the fields. Map cleanup uses _index and _children, so it runs before
	/// they are reset.
	/// </summary>
	public virtual void destroy() {
		if (_blockCtrl != null) {
			if (_batchingRenderer != null && _batchingRenderer.isValidHandle(_shapeHandle)) {
				_batchingRenderer.removeShape(_shapeHandle);
			}
			if (_model != null) {
				GameObject.Destroy(_model);
				_model = null;
			}
		}
		Map.MapElement element = getMapElement(_index);
		if (element != null) {
			element.removeBlock();
		}
		if (_children != null) {
			for (int i = 0; i < _children.Length; ++i) {
				if (_children[i] == INVALID_CHILD) {
					continue;
				}
				IntVector3 childIndex = _children[i] + _index;
				element = getMapElement(childIndex);
				if (element == null) {
					continue;
				}
				element.removeBlock();
			}
		}

		if (_vanishEffects != null) {
			for (int i = 0; i < _vanishEffects.Length; ++i) {
				if (_vanishEffects[i] == null) {
					continue;
				}
				GameObject.Destroy(_vanishEffects[i].gameObject);
				_vanishEffects[i] = null;
			}
			_vanishEffects = null;
		}
		if (_explosionEffect != null) {
			GameObject.Destroy(_explosionEffect.gameObject);
			_explosionEffect = null;
		}
		if (_fallMarkerEffect != null) {
			GameObject.Destroy(_fallMarkerEffect.gameObject);
			_fallMarkerEffect = null;
		}

		isActive = false;
		_index = MapDef.INVALID_INDEX;
		_shapeHandle = null;
		_model = null;
		_position = Vector3.zero;
		_rotation = Quaternion.identity;
		_resourceType = string.Empty;
		_blockProperty.clear();
		_children = null;
		_childCount = 0;
		_blockCtrl = null;
		_shake = null;
		_shakeTime = 0f;
		_shakeMaxTime = 0f;
		_fallBeforeIndex = MapDef.INVALID_INDEX;
		_fallRequestFlg = false;
		_fallTime = 0f;
		_moveRequestFlg = false;
		_item = null;
		_isItemExclude = false;
		_vanishEffects = null;
		_explosionEffect = null;
		_csListener = null;
		_batchingRenderer = null;
	}

	/// <summary>
	/// Pauses only the break effects that are playing, and only for active blocks.
	/// </summary>
	public virtual void pause() {
		if (this.isActive == false) {
			return;
		}
		this.pauseEffect();
	}

	/// <summary>
	/// Resumes only break effects whose particles are paused, and only for active blocks.
	/// </summary>
	public virtual void resume () {
		if (this.isActive == false) {
			return;
		}
		this.resumeEffect();
	}

	public virtual void preUpdate() {}
	
	/// <summary>
	/// Advances the state machine, then handles break-when-ridden. Any other block found directly
	/// above any cell of this one breaks it, unless that block is itself under a pressure request.
	/// </summary>
	public virtual void update() {
		_fsm.execute();

		if (this.breakByRiddenBlock) {
			for (int i = 0; i < indexCount; i++) {
				IntVector3 idx = getContainIndex(i);
				if (idx == MapDef.INVALID_INDEX) {
					continue;
				}
				IntVector3 up_idx = idx + IntVector3.AXIS_Y;
				Map.MapElement element = getMapElement(up_idx);
				if (element == null || !element.isExistBlock || element.block == this || element.block._pressureReqFlg) {
					continue;
				}
				this.breakBlock();
				break;
			}
		}
	}

	/// <summary>
	/// Crushing skips the vanish animation and removes the block at once.
	/// </summary>
	public void pressBlock() {
		breakBlockImmediate();
	}

	/// <summary>
	/// Starts the timed vanish. It is ignored while already vanishing, or unless the block is idle,
	/// shaking or holding a move request. element is the cell the fire arrived from; if its
	/// strongest fire was invoked by a player, the break is reported to the trophy manager.
	/// </summary>
	public void breakBlock(Map.MapElement element = null) {
	
		if ( _vanishParam.isVanishing || (!_fsm.isState(IDLE_STATE_INDEX) && !_fsm.isState(SHAKE_STATE_INDEX) && !_moveRequestFlg) ) {
			return;
		}

		// ブロック破壊の判定
		if ( element != null && element.strongestFire != null && element.strongestFire.invoker != null )
		{
			Player player = element.strongestFire.invoker as Player;
			if(player != null)
			{
				SingletonBaseWithGameObject<TrophyManager>.getInstance().FuncBreakBrock(player);
			}
		}

		_vanishParam.isVanishing = true;
		_vanishParam.currentTime = VANISH_TIME;
		_fsm.setState("vanish");
	}

	/// <summary>
	/// Hides and unregisters the block right away. Only a block that was still active is then
	/// marked inactive and driven into the broken state, which clears the vanishing flag.
	/// </summary>
	public void breakBlockImmediate() {
		undispBlock();

		vanishBlock();
		if (this.isActive == false) {
			return;
		}
		this.isActive = false;
		_fsm.setState("broken");
		_fsm.execute();
		_fsm.execute();
	}

	/// <summary>
	/// Performs the map-side removal. It unregisters the main and child cells, and asks whatever
	/// rests above them to fall. It then restores a held item at the old main cell, and notifies
	/// the listener. It needs an initialised block: _children and _blockCtrl are both set by init.
	/// </summary>
	public void vanishBlock() {
		if (_children == null || _blockCtrl == null) {
			return;
		}
		BattleDefData battleDefData = SingletonBase<DefineManager>.getInstance().battleDef;
		float fallStartTime = 0f;
		if (battleDefData != null) {
			fallStartTime = battleDefData.shakeTime;
		} else {
			DebugTraceLog.LogError("battleDefData is null");
		}
		// Captured before anything changes so the item and listener get the cell the block
		// occupied.
		var item_idx = this._index;
		// 自分と子供の情報をマップから削除し
		if (_index != MapDef.INVALID_INDEX) {
			Map.MapElement element = getMapElement(_index);
			if (element == null) {
				// If the main cell is off the map, the item is not restored and the listener is
				// not notified.
				return;
			}
			element.removeBlock();
			for (int i = 0; i < _children.Length; ++i) {
				if (_children[i] == INVALID_CHILD) {
					continue;
				}
				element = getMapElement(_index + _children[i]);
				if (element == null) {
					continue;
				}
				element.removeBlock();
			}
			// 上のエレメントにブロックがあるかどうかをチェックしながら、フォールダウンをリクエストする
			requestFallOfOverElement(fallStartTime);
		}

		if (_item != null) {
			_item.setIndex(item_idx);
			_item.setVisible(true);
			// 下のエレメントに移動先のブロックがあるかどうかをチェックしながら、フォールダウンをリクエストする
			Map.MapElement underOneElement = getMapElement(item_idx - IntVector3.AXIS_Y);
			if (underOneElement != null) {
				if (!underOneElement.isExistBlock || underOneElement.block.fallRequestFlg || underOneElement.block.isVanishing) {
					_item.requestFall(fallStartTime);
				}
			}
			_item = null;
		}

		if (_csListener != null) {
			_csListener.onDestroy(item_idx);
		}
	}

	/// <summary>
	/// Hides the block by zero scale or a disabled model, without touching its map registration,
	/// and stops any fall marker.
	/// </summary>
	public virtual void undispBlock() {
		if (_batchingRenderer != null && _batchingRenderer.isValidHandle(_shapeHandle)) {
			_batchingRenderer.setTRS(_shapeHandle, _position, _rotation, Vector3.zero);
		}
		if (_model != null) {
			_model.SetActive(false);
		}
		this.stopFallMarkerEffect();
	}

	/// <summary>
	/// Asks the block, item and bomb above each cell of this block to fall with the given shake
	/// delay. For the main cell a block is asked when it has no fall request yet or is vanishing;
	/// for child cells when it is not vanishing. requestFall itself still rejects blocks that are
	/// already falling. An off-map cell above a child ends the scan.
	/// </summary>
	public void requestFallOfOverElement(float shakeTime) {
		Map.MapElement element = getMapElement(_index + IntVector3.AXIS_Y);

		if (element == null) {
			return;
		}
		if (element.isExistBlock && element.block != this) {
			if (!element.block._fallRequestFlg || element.block.isVanishing) {
				element.block.requestFall(shakeTime);
			}
		}
		if (element.isExistItem) {
			element.item.requestFall(shakeTime);
		}
		if (element.isExistBomb(false)) {
			element.bomb.requestFall(shakeTime);
		}
		if (_children == null) {
			return;
		}
		for (int i = 0; i < _children.Length; ++i) {
			if (_children[i] == INVALID_CHILD) {
				continue;
			}
			var childIndex = _children[i] + _index;
			element = getMapElement(childIndex + IntVector3.AXIS_Y);
			if (element == null) {
				return;
			}
			if (element.isExistBlock && element.block != this && !element.block.isVanishing) {
				element.block.requestFall(shakeTime);
			}
			if (element.isExistItem) {
				element.item.requestFall(shakeTime);
			}
			if (element.isExistBomb(false)) {
				element.bomb.requestFall(shakeTime);
			}
		}
	}

	/// <summary>
	/// Accepts a fall only when the block is fallable and has no pending fall, move, vanish or
	/// pressure. Every cell below must exist and be empty, belong to this block, or hold a block
	/// that is itself falling or vanishing. On success the shake timers are set and the fall
	/// cascades upward.
	/// </summary>
	public void requestFall(float shakeTime) {
		if (!fallable || _fallRequestFlg || _moveRequestFlg || isVanishing || _pressureReqFlg || _fsm.isState(PRESSURE_STATE_INDEX)) {
			return;
		}
		Map.MapElement element = getMapElement(_index - IntVector3.AXIS_Y);
		if (element == null) {
			return;
		}
		if (element.isExistBlock && element.block != this && !element.block._fallRequestFlg && !element.block.isVanishing) {
			return;
		}
		if (_children != null) {
			for (int i = 0; i < _children.Length; ++i) {
				if (_children[i] == INVALID_CHILD) {
					continue;
				}
				var childIndex = _children[i] + _index;
				element = getMapElement(childIndex - IntVector3.AXIS_Y);
				if (element == null) {
					return;
				}
				if (element.isExistBlock && element.block != this && !element.block._fallRequestFlg && !element.block.isVanishing) {
					return;
				}
			}
		}
		// The flag is set before cascading, so a block above sees this one as falling in its own
		// below-check and accepts its fall.
		_fallRequestFlg = true;
		_shakeTime = shakeTime;
		_shakeMaxTime = shakeTime;
		BattleDefData battleDefData = SingletonBase<DefineManager>.getInstance().battleDef;
		if (battleDefData == null) {
			requestFallOfOverElement(_shakeTime);
			return;
		}
		// Blocks above shake longer by shakeTimeInterval, so a stack drops from the bottom up.
		// Example: shakeTime 0.5 and interval 0.1 give 0.6 for the block above and 0.7 for the one
		// above that.
		requestFallOfOverElement(_shakeTime + battleDefData.shakeTimeInterval);
	}

	/// <summary>
	/// Returns the highest cell y this block occupies in column (x, z). Example: main (2,1,4) with
	/// child (0,1,0) gives 2 for column (2,4). When no current cell is in the column, it returns 0.
	/// During a move it returns instead the highest y among the cells being left, never below 0.
	/// </summary>
	public int getTopHeihtIdxY(int x, int z) {
		int max_height = INVALID_TOP_HEIGHT;
		if (x == this._index.x && z == this._index.z) {
			max_height = _index.y;
		}
		if (_children != null) {
			for (int i = 0; i < _children.Length; i++) {
				if (_children[i] == INVALID_CHILD) {
					continue;
				}
				var child = _children[i] + _index;
				if (x != child.x || z != child.z) {
					continue;
				}
				if (max_height < child.y) {
					max_height = child.y;
				}
			}
		}
		if (max_height == INVALID_TOP_HEIGHT) {
			max_height = 0;
			if (_moveBeforeIndices == null || (!_fsm.isState(MOVE_STATE_INDEX) && !_moveRequestFlg)) {
				return max_height;
			}
			for (int i = 0; i < _moveBeforeIndices.Length; i++) {
				IntVector3 moveBeforeIndex = _moveBeforeIndices[i];
				if (x != moveBeforeIndex.x || z != moveBeforeIndex.z) {
					continue;
				}
				if (max_height < moveBeforeIndex.y) {
					max_height = moveBeforeIndex.y;
				}
			}
		}
		return max_height;
	}

	/// <summary>
	/// Places the block at idx at once, makes it visible with upright rotation, and raises the
	/// pressure request. executeIdle picks up the request and switches to the pressure state.
	/// </summary>
	public void reqPressure(IntVector3 idx) {
		Map.MapElement element = getMapElement(idx);
		if (element == null) {
			return;
		}
		_index = idx;
		element.put(this);
		this.isActive = true;
		_pressureReqFlg = true;
		_position = MapUtility.indexToPos(idx);
		_rotation = Quaternion.identity;
		if (_batchingRenderer != null && _batchingRenderer.isValidHandle(_shapeHandle)) {
			_batchingRenderer.setTRS(_shapeHandle, _position, _rotation, Vector3.one);
		}
		if (_model != null) {
			_model.SetActive(true);
		}
	}

	public virtual void onBounceBomb() {
	}

	public virtual void onFellBomb(Bomb bomb) {
	}

	/// <summary>
	/// Decides how fire interacts with this block. Unbreakable, shaking, falling or
	/// fall-determinate blocks stop it, and so does a cell the block is only leaving. Otherwise
	/// fire passes and the block breaks. With isSimulate set, the result is returned without
	/// breaking, so callers can probe the outcome.
	/// </summary>
	public virtual PROPERTY_FOR_FIRE onHitFire(IntVector3 hitIdx, IntVector3 vec, bool isSimulate) {
		if (!breakable ||
			_fsm.isState(SHAKE_STATE_INDEX) ||
			_fsm.isState(FALL_STATE_INDEX) ||
			_fsm.isState(FALL_DETERMINATE_STATE_INDEX) ||
			(isMoveBeforeIndex(hitIdx) && !isExistIndex(hitIdx))
		   ) {
			return PROPERTY_FOR_FIRE.STOP;
		}
		if (!isSimulate) {
			// hitIdx - vec is the cell the fire came from; breakBlock inspects it for the fire's
			// invoker.
			breakBlock(getMapElement(hitIdx - vec));
		}
		return PROPERTY_FOR_FIRE.CAN_PASSING;
	}

	/// <summary>
	/// Default for plain blocks: a unit keeps its own index; overrides can substitute another cell.
	/// </summary>
	public virtual IntVector3 getImpersonateIdx(IntVector3 unitIndex) {
		return unitIndex;
	}

	/// <summary>
	/// Fire passes one cell above the top of this block in that column.
	/// </summary>
	public virtual int getImpersonatePassOverFireY(int passOverFireX, int passOverFireZ, MapDef.DIR dir) {
		return getTopHeihtIdxY(passOverFireX, passOverFireZ) + 1;
	}

	public virtual bool ridableUnit(MapDef.DIR dir) {
		return ridable;
	}

	/// <summary>
	/// Units can enter only ridable blocks that are neither moving nor falling; the direction and
	/// relative height are ignored here.
	/// </summary>
	public virtual bool enableEntryUnit(MapDef.DIR dir, int relativeHeight) {
		return ridable &&
				!_fsm.isState(MOVE_STATE_INDEX) &&
				!_fsm.isState(FALL_STATE_INDEX);
	}

	public virtual bool enableExitUnit(MapDef.DIR dir) {
		return true;
	}

	public virtual bool enableJumpingOff(MapDef.DIR dir) {
		return false;
	}

	public virtual bool isExistsNext(ref IntVector3 nextIndex, MapDef.DIR dir) {
		return false;
	}

	public bool isItemAssignable {
		get {
			return breakable && _item == null && !_isItemExclude;
		}
	}

	public bool isDispScopeByRidden {
		get {
			return _isDispScopeByRidden;
		}
	}

	/// <summary>
	/// Returns the world y of the cell just above this block's top in the column containing pos.
	/// </summary>
	public virtual float getUnitOnPosY(Vector3 pos) {
		IntVector3 idx = MapUtility.posToIndex(pos);
		idx.y = getTopHeihtIdxY(idx.x, idx.z) + 1;
		return MapUtility.indexToPos(idx).y;
	}

	public virtual bool enableEntryFire(MapDef.DIR dir, int firePosY) {
		// ファイアについては足場のスロープによって切断されることはない
		return ridable && !_fsm.isState(MOVE_STATE_INDEX);
	}

	/// <summary>
	/// Objects, like fire, can enter only ridable blocks that are not moving.
	/// </summary>
	public virtual bool enableEntryObj(MapDef.DIR dir) {
		return ridable && !_fsm.isState(MOVE_STATE_INDEX);
	}

	public virtual bool enableExitObj(MapDef.DIR dir) {
		// オブジェクトはスロープから降りられない
		return enableExitUnit(dir);
	}

	/// <summary>
	/// MAX serves as the no-preference value for bounce direction.
	/// </summary>
	public virtual MapDef.DIR getObjBouncePriorityDir() {
		return MapDef.DIR.MAX;
	}

	/// <summary>
	/// Burning and map-node influence both follow breakability by default.
	/// </summary>
	public virtual bool burnable {
		get {
			return breakable;
		}
	}

	public virtual bool allowInfluenceMapNode {
		get {
			return breakable;
		}
	}

	/// <summary>
	/// Only a breakable block that holds no item and is not excluded accepts one; vanishBlock later
	/// releases it.
	/// </summary>
	public void assignItem(Item item) {
		if (!isItemAssignable) {
			return;
		}
		this._item = item;
	}

	/// <summary>
	/// A single listener is kept, and setting a new one replaces the old.
	/// </summary>
	public void setChangeStatusListener(IChangeStatusListener changeStatusListener) {
		_csListener = changeStatusListener;
	}

	/// <summary>
	/// Checks every destination cell of a move in moveDirection through isHit. isHit may entrust
	/// enemies it would push, so any blocking cell releases all of them before returning false. On
	/// success they stay entrusted for requestPushNextObject.
	/// </summary>
	public bool isPushable(IntVector3 moveDirection) {
		var next = _index + moveDirection;
		if (_children != null) {
			for (int i = 0; i < _children.Length; ++i) {
				if (_children[i] == INVALID_CHILD) {
					continue;
				}
				var child = _children[i] + next;
				if (isHit(child, moveDirection)) {
					endAllUnitsEntrust();
					return false;
				}
			}
		}
		if (isHit(next, moveDirection)) {
			endAllUnitsEntrust();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Relies on _moveBeforeIndices, which init allocates; outside a horizontal move all entries
	/// are invalid.
	/// </summary>
	public bool isMoveBeforeIndex(IntVector3 index) {
		for (int i = 0; i < _moveBeforeIndices.Length; i++) {
			if (_moveBeforeIndices[i] == index) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Turns pending requests into states with priority pressure, then fall, then move. CONTINUE
	/// lets the chosen state run within the same execute call, and END leaves the block idle.
	/// </summary>
	private FsmSystem.ACTION executeIdle(FsmSystem fsm) {
		if (_pressureReqFlg) {
			fsm.setState(PRESSURE_STATE_INDEX);
			return FsmSystem.ACTION.CONTINUE;
		}
		if (_fallRequestFlg) {
			fsm.setState(SHAKE_STATE_INDEX);
			return FsmSystem.ACTION.CONTINUE;
		}
		if (_moveRequestFlg) {
			fsm.setState(MOVE_STATE_INDEX);
			return FsmSystem.ACTION.CONTINUE;
		}
		return FsmSystem.ACTION.END;
	}

	private float _tmpTimer = 0f;
	private void entryPostVanish(FsmSystem fsm) {
		_tmpTimer = WAIT_POST_VANISH_TIME;
	}

	/// <summary>
	/// Waits while _tmpTimer, counted down by frame time, stays positive. Then it hides the break
	/// effects, marks the block inactive and enters broken.
	/// </summary>
	private FsmSystem.ACTION executePostVanish(FsmSystem fsm) {
		_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_tmpTimer > 0f) {
			return FsmSystem.ACTION.END;
		}

		if (_vanishEffects != null) {
			for (int i = 0; i < _vanishEffects.Length; ++i) {
				var fx = _vanishEffects[i] as Effect;
				if (fx == null) {
					continue;
				}
				fx.gameObject.SetActive(false);
			}
		}
		if (_explosionEffect != null) {
			_explosionEffect.gameObject.SetActive(false);
		}
		this.isActive = false;
		_fsm.setState("broken");
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Clearing the vanishing flag lets isVanishing report false once the block is gone.
	/// </summary>
	private void entryBroken(FsmSystem fsm) {
		_vanishParam.isVanishing = false;
	}

	/// <summary>
	/// Plays the shake sound and flags the empty cells under every cell of the block as about to
	/// receive a falling block.
	/// </summary>
	private void entryShake(FsmSystem fsm) {
		if (_blockCtrl != null) {
			_blockCtrl.requestPlayShakeBlockSe(this);
		}

		// 上や斜めに動いたときに下が空いた場所を落下状態にする、
		setScheduleFallBlockToUnder(_index);
		if (_children != null) {
			for (int i = 0; i < _children.Length; ++i) {
				var child = _children[i];
				if (child == INVALID_CHILD) {
					continue;
				}
				setScheduleFallBlockToUnder(_index + child);
			}
		}
	}

	/// <summary>
	/// Counts the shake down and draws the block offset from its grid position. An override of
	/// setTranslation that returns false cuts the shake short; the base version always returns
	/// true. Once the time runs out, the fall is determined within the same execute.
	/// </summary>
	private FsmSystem.ACTION executeShake(FsmSystem fsm) {
		_shakeTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_shake != null) {
			Vector3 nextPos = getShakedPos(MapUtility.indexToPos(_index));
			if (setTranslation(nextPos) == false) {
				fsm.setState(FALL_DETERMINATE_STATE_INDEX);
				return FsmSystem.ACTION.END;
			}
		}

		if (_shakeTime <= 0f) {
			fsm.setState(FALL_DETERMINATE_STATE_INDEX);
			return FsmSystem.ACTION.CONTINUE;
		}
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Snaps the visual back to the unshaken position and plays the fall sound.
	/// </summary>
	private void exitShake(FsmSystem fsm) {
		setTranslation(_position);
		if (_blockCtrl != null) {
			_blockCtrl.requestPlayFalltBlockSe(this);
		}
	}

	/// <summary>
	/// Prepares what rides on top before the block moves. Enemies and escort targets above a cell
	/// are carried only if the cell above its destination is free or already this block's. Those
	/// entities are recorded in _liftTarget, entrusted to the block, and have their logical index
	/// shifted by the move offset. Bombs and items above start bouncing instead of riding.
	/// </summary>
	private void startMoveAtOverElement(IntVector3 nextIndex) {
		if (_blockCtrl == null) {
			return;
		}
		var diff = nextIndex - _index;
		// 上のエレメントにキャラとか爆弾とかほ保留状態にしたり、ブロックの移動予定をしていしておく
		for (int i = 0; i < indexCount; i++) {
			var idx = getContainIndex(i);
			if (idx == MapDef.INVALID_INDEX) {
				continue;
			}
			Map.MapElement destElement = getMapElement(idx + IntVector3.AXIS_Y + diff);
			if (destElement != null && (!destElement.isExistBlock || destElement.isExist(this))) {
				Map.MapElement srcElement = getMapElement(idx + IntVector3.AXIS_Y);
				if (srcElement != null && srcElement.block != this) {
					if (srcElement.isExistEnemies) {
						Bit32 enemyBits = srcElement.enemyBits;
						// Bit32 holds 32 bits, so this loop covers every possible enemy slot in
						// the mask.
						for (int b = 0; b < 32; b++) {
							if (enemyBits.isUp(b)) {
								_liftTarget.addLiftingEnemy(b);
							}
						}
					}
					if (srcElement.isExistEscortTargets) {
						Bit32 targetedEscortTargetBits = srcElement.escortTargetBits;
						// Escort target bits are converted by MapUtility before their bit
						// positions are used as indices into escortTargets.
						targetedEscortTargetBits = MapUtility.convToEscortTargetIndexBits(targetedEscortTargetBits);
						for (int b = 0; b < 32; b++) {
							if (targetedEscortTargetBits.isUp(b)) {
								_liftTarget.addLiftingEscortTarget(b);
							}
						}
					}

					if (srcElement.isExistBomb(false)) {
						srcElement.bomb.startBounce();
					}
					if (srcElement.isExistItem) {
						srcElement.item.startBounce();
					}
				}

			}
		}

		EnemyController enemyController = _blockCtrl.enemy;
		if (enemyController != null) {
			for (int i = 0; i < enemyController.enemyCount; i++) {
				if (!_liftTarget.isLiftingEnemy(i)) {
					continue;
				}
				Enemy curEnemy = enemyController.getEnemy(i);
				if (curEnemy == null || curEnemy.isDead()) {
					continue;
				}
				if (!curEnemy.startEntrust()) {
					DebugTraceLog.LogError("startEntrust error.");
				}
				curEnemy.idx += diff;
			}
		}

		EscortTargetController escortTargetController = _blockCtrl.escortTarget;
		if (escortTargetController != null) {
			EscortTarget[] escortTargets = escortTargetController.escortTargets;
			if (escortTargets != null) {
				for (int i = 0; i < escortTargets.Length; i++) {
					if (!_liftTarget.isLiftingEscortTarget(i)) {
						continue;
					}
					EscortTarget escortTarget = escortTargets[i];
					if (escortTarget == null || escortTarget.isDead) {
						continue;
					}
					if (!escortTarget.startEntrust()) {
						DebugTraceLog.LogError("not found escortTarget.");
						continue;
					}
					escortTarget.setIndexWhileEntrust(escortTarget.idx + diff);
				}
			}
		}
	}
	
	/// <summary>
	/// Counterpart of startMoveAtOverElement. Each carried enemy and escort target is snapped to
	/// the grid position of its already-shifted index and released from entrust, then the masks are
	/// cleared. It dereferences _blockCtrl, so it runs only on a bound block.
	/// </summary>
	private void endMoveAtOverElement() {
		EnemyController enemyController = _blockCtrl.enemy;
		if (enemyController != null) {
			for (int i = 0; i < enemyController.enemyCount; i++) {
				if (!_liftTarget.isLiftingEnemy(i)) {
					continue;
				}
				Enemy curEnemy = enemyController.getEnemy(i);
				if (curEnemy == null) {
					continue;
				}
				curEnemy.setPosWhileEntrust(MapUtility.indexToPos(curEnemy.idx));
				if (!curEnemy.endEntrust()) {
					DebugTraceLog.LogWarning("no match event");
				}
			}
		}

		EscortTargetController escortTargetController = _blockCtrl.escortTarget;
		if (escortTargetController != null) {
			EscortTarget[] escortTargets = escortTargetController.escortTargets;
			if (escortTargets != null) {
				for (int i = 0; i < escortTargets.Length; i++) {
					if (!_liftTarget.isLiftingEscortTarget(i)) {
						continue;
					}
					EscortTarget curEscortTarget = escortTargets[i];
					if (curEscortTarget == null) {
						continue;
					}
					curEscortTarget.setPosWhileEntrust(MapUtility.indexToPos(curEscortTarget.idx));
					if (!curEscortTarget.endEntrust()) {
						DebugTraceLog.LogWarning("no match event");
					}
				}
			}
		}

		_liftTarget.clearLiftingEnemy();
		_liftTarget.clearLiftingEscortTarget();
	}

	/// <summary>
	/// Drags riders along with the block's visual motion. indexDiff is the offset from the cell
	/// under the block's current position to its target cell. Players standing above a cell are
	/// commanded to the world point one cell above the matching part of the block. Lifted enemies
	/// and escort targets shift by posDiff, and dead ones are dropped from the masks.
	/// </summary>
	private void transmitMove(IntVector3 indexDiff, Vector3 posDiff) {
		if (_blockCtrl == null) {
			return;
		}
		// 動いた結果、上に乗っているオブジェクトの上がない場合は落とす
		for (int i = 0; i < indexCount; i++) {
			var idx = getContainIndex(i);
			if (idx == MapDef.INVALID_INDEX) {
				continue;
			}
			Map.MapElement upper = getMapElement(idx + IntVector3.AXIS_Y);
			// Cells whose upper neighbour is a block are skipped; only free space above a cell can
			// hold a rider.
			if (upper == null || upper.isExistBlock) {
				continue;
			}
			Map.MapElement element = getMapElement(idx - indexDiff + IntVector3.AXIS_Y);
			if(element == null){
				continue;
			}

			IntVector3 diff = idx - _index + IntVector3.AXIS_Y;
			// The cell offset from the main cell, raised by one, is converted to a world offset
			// and added to the block's interpolated position.
			Vector3 pos = _position + MapUtility.indexToPos(diff);

			if (element.isExistPlayer) {
				PlayerController player = _blockCtrl.player;
				if (player == null) {
					continue;
				}
				for (int j = 0; j < player.playerMax; j++) {
					if (!element.isExist(j) || player.isPlayerDead(j)) {
						continue;
					}
					Player.Cmd cmd = new Player.Cmd();
					cmd.movCmd = Player.MOV_CMD.POS;
					cmd.movPos = pos;
					player.command(j, cmd);
				}
			}
		}
		EnemyController enemyController = _blockCtrl.enemy;
		if (enemyController != null) {
			for (int i = 0; i < enemyController.enemyCount; i++) {
				if (!_liftTarget.isLiftingEnemy(i)) {
					continue;
				}
				Enemy curEnemy = enemyController.getEnemy(i);
				if (curEnemy == null) {
					continue;
				}
				if (curEnemy.isDead()) {
					_liftTarget.removeLiftingEnemy(i);
				} else {
					curEnemy.setPosWhileEntrust(curEnemy.pos + posDiff);
				}
			}
		}

		EscortTargetController escortTargetController = _blockCtrl.escortTarget;
		if (escortTargetController != null) {
			EscortTarget[] escortTargets = escortTargetController.escortTargets;
			if (escortTargets != null) {
				for (int i = 0; i < escortTargets.Length; i++) {
					if (!_liftTarget.isLiftingEscortTarget(i)) {
						continue;
					}
					EscortTarget curEscortTarget = escortTargets[i];
					if (curEscortTarget == null) {
						continue;
					}
					if (curEscortTarget.isDead) {
						_liftTarget.removeLiftingEscortTarget(i);
					} else {
						curEscortTarget.setPosWhileEntrust(curEscortTarget.pos + posDiff);
					}
				}
			}
		}
	}

	/// <summary>
	/// Decides whether the block keeps falling or has landed. If every cell below is free
	/// (isFallUnderBlock), each of those cells is checked. A shaking block beneath makes this block
	/// re-request its fall and wait in idle; items below are told a block is coming, and players
	/// below are crushed. Otherwise the block lands: the marker stops, the landing sound plays, and
	/// the listener hears onFall.
	/// </summary>
	private FsmSystem.ACTION executeFallDeterminate(FsmSystem fsm) {
		if (isFallUnderBlock()) {
			for (int i = 0; i < indexCount; i++) {
				var idx = getContainIndex(i);
				if (idx == MapDef.INVALID_INDEX) {
					continue;
				}
				var underOneIndex = idx - IntVector3.AXIS_Y;
				Map.MapElement underOneElement = getMapElement(underOneIndex);
				if (underOneElement != null) {
					if (underOneElement.isExistBlock) {
						var underOneBlock = underOneElement.block;
						if (underOneBlock != this && underOneBlock.isShake) {
							// The flag is cleared first because requestFall ignores a block whose
							// fall request is already set.
							_fallRequestFlg = false;
							_fallTime = 0f;
							requestFall(SingletonBase<DefineManager>.getInstance().battleDef.shakeTime);
							_fsm.setState(IDLE_STATE_INDEX);
							return FsmSystem.ACTION.END;
						}
					}
					if (underOneElement.isExistItem) {
						underOneElement.item.onBlockFallFromTop();
					}
				}
				killPlayer(underOneIndex);
			}
			fsm.setState(FALL_STATE_INDEX);
			return FsmSystem.ACTION.END;
		}
		stopFallMarkerEffect();
		if (_blockCtrl != null) {
			_blockCtrl.requestPlayLandingBlockSe(this);
		}
		_fallRequestFlg = false;
		_fallTime = 0f;
		_fsm.setState(IDLE_STATE_INDEX);
		if (_csListener != null) {
			_csListener.onFall();
		}
		return FsmSystem.ACTION.END;
	}
	
	/// <summary>
	/// The map registration moves down one cell as the fall step starts, so the index leads the
	/// visual. The new index becomes the target the animation descends to.
	/// </summary>
	private void entryFall(FsmSystem fsm) {
		setIndex(_index - IntVector3.AXIS_Y);
		_fallBeforeIndex = _index;
	}
	
	/// <summary>
	/// Animates one cell of descent. It is frozen while the block is inactive or the battle is
	/// showing its result. With gravity enabled, the speed is gravity times elapsed fall time; for
	/// example gravity y -20, fall time 0.1 s and frame 0.016 s move y by -0.032. Otherwise the
	/// block falls at the constant fallMoveSpeed.
	/// </summary>
	private FsmSystem.ACTION executeFall(FsmSystem fsm) {
		if (!this.isActive) {
			return FsmSystem.ACTION.END;
		}
		if (_blockCtrl != null) {
			if (_blockCtrl.isResult) {
				return FsmSystem.ACTION.END;
			}
		}
		_fallTime += SingletonBase<TimeAdapter>.getInstance().deltaTime;
		BattleDefData battleDefData = SingletonBase<DefineManager>.getInstance().battleDef;
		if (battleDefData == null) {
			_fsm.setState(FALL_DETERMINATE_STATE_INDEX);
			return FsmSystem.ACTION.CONTINUE;
		}
		Vector3 moveValue = Vector3.zero;
		if (battleDefData.usingGravityWhenFall) {
			Vector3 gravityX = new Vector3(battleDefData.gravity.x, battleDefData.gravity.y, battleDefData.gravity.z) * _fallTime;
			moveValue = gravityX * SingletonBase<TimeAdapter>.getInstance().deltaTime;
		} else {
			moveValue = battleDefData.fallMoveSpeed * SingletonBase<TimeAdapter>.getInstance().deltaTime;
		}
		Vector3 nextPosition = _position + moveValue;
		Vector3 beforePosition = MapUtility.indexToPos(_fallBeforeIndex);

		// Passing the target height snaps the block to it, clears the scheduled-fall marks on its
		// new cells, and re-checks for a further fall in the same execute.
		if (nextPosition.y < beforePosition.y) {
			_position = beforePosition;
			setTranslation(_position);

			unsetScheduleFallBlock(_index);
			if (_children != null) {
				for (int i = 0; i < _children.Length; ++i) {
					var child = _children[i];
					if (child == INVALID_CHILD) {
						continue;
					}
					unsetScheduleFallBlock(_index + child);
				}
			}

			_fsm.setState(FALL_DETERMINATE_STATE_INDEX);
			return FsmSystem.ACTION.CONTINUE;
		}
		_position = nextPosition;
		setTranslation(_position);
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Slides the visual toward the grid position of the already-updated _index at _moveSpeed units
	/// per second. Example: speed 4 and a 0.02 s frame give a 0.08 step, taken only while the
	/// remaining distance is longer. Otherwise the block snaps to the target, clears the move
	/// request and returns to idle.
	/// </summary>
	private FsmSystem.ACTION executeMove(FsmSystem fsm) {
		if (_blockCtrl != null) {
			if (_blockCtrl.isResult) {
				return FsmSystem.ACTION.END;
			}
		}
		Vector3 nextPosition = MapUtility.indexToPos(_index);

		Vector3 diff = nextPosition - _position;
		float speed = SingletonBase<TimeAdapter>.getInstance().deltaTime * _moveSpeed;
		// Cell under the visual before this step; compared with _index it tells transmitMove which
		// cells riders are coming from.
		var cacheIndex = MapUtility.posToIndex(_position);
		Vector3 posDiff = diff;
		if (diff.sqrMagnitude > speed * speed) {
			posDiff = diff.normalized * speed;
			_position = _position + posDiff;
			setTranslation(_position);
			transmitMove(_index - cacheIndex, posDiff);
			return FsmSystem.ACTION.END;
		}
		_position = nextPosition;
		setTranslation(_position);
		transmitMove(_index - cacheIndex, posDiff);
		_moveRequestFlg = false;
		fsm.setState(IDLE_STATE_INDEX);
		// The old cells are released (exitMove) in this same frame, before a gimmick's next
		// preUpdate can start another move and overwrite the cells still to release.
		return FsmSystem.ACTION.CONTINUE;
	}
	
	/// <summary>
	/// Leaving the move state releases the old cells and riders and checks for a fall at the new
	/// spot.
	/// </summary>
	private void exitMove(FsmSystem fsm) {
		endMove();
	}

	/// <summary>
	/// Plays the break effects and starts falls above with the normal shake delay, then hides the
	/// block. The block stays registered in the map until executeVanish times out.
	/// </summary>
	private void entryVanish(FsmSystem fsm) {
		emitBreakEffect();

		BattleDefData battleDefData = SingletonBase<DefineManager>.getInstance().battleDef;
		if (battleDefData == null) {
			requestFallOfOverElement(0f);
		} else {
			requestFallOfOverElement(battleDefData.shakeTime);
		}
		undispBlock();
	}

	/// <summary>
	/// Counts the vanish time down by frame time; when it expires, vanishBlock removes the block
	/// from the map and post-vanish follows within the same execute.
	/// </summary>
	private FsmSystem.ACTION executeVanish(FsmSystem fsm) {
		_vanishParam.currentTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		// 内部状態だけはこのタイミングで進行する
		if (VANISH_TIME <= 0f || _vanishParam.currentTime <= 0f) {
			vanishBlock();
			_fsm.setState("postVanish");
			return FsmSystem.ACTION.CONTINUE;
		}
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Pressure falls accelerate from rest, so the elapsed time is zeroed on entry.
	/// </summary>
	private void entryPressure(FsmSystem fsm) {
		_fallTime = 0f;
		playSe(SE.PRESSURE_FALL);
	}

	/// <summary>
	/// Drops the block under pressure gravity, with speed growing over time. If the cell under the
	/// next position is off the map, the target is clamped upward to the first existing cell and
	/// the pressure fall ends. When the grid cell changes, cells from the new index upward are
	/// crushed through the controller. Crushing skips this block's own cells and stops at the map
	/// edge or an already pressed cell. setPosition then moves the registration.
	/// </summary>
	private FsmSystem.ACTION executePressure(FsmSystem fsm) {
		_fallTime = _fallTime + SingletonBase<TimeAdapter>.getInstance().deltaTime;
		Vector3 gravity = SingletonBase<DefineManager>.getInstance().battleDef.pressureG;
		Vector3 gravityX = gravity * _fallTime;
		Vector3 gravityXsec = gravityX * SingletonBase<TimeAdapter>.getInstance().deltaTime;
		Vector3 nextPosition = _position + gravityXsec;
		IntVector3 nextIndex = MapUtility.posToIndex(nextPosition);
		IntVector3 underPosition = nextIndex - IntVector3.AXIS_Y;
		Map.MapElement underElement = getMapElement(underPosition);

		if (underElement == null) {
			for (IntVector3 idx = nextIndex; true; idx += IntVector3.AXIS_Y) {
				underElement = getMapElement(idx);
				if (underElement == null) {
					continue;
				}
				nextIndex = idx;
				nextPosition = MapUtility.indexToPos(idx);
				break;
			}
			_pressureReqFlg = false;
			playSe(SE.PRESSURE_LANDING);
			fsm.setState(BASE_STATE.IDLE);
		}

		var beforeIndex = MapUtility.posToIndex(_position);
		if (beforeIndex != nextIndex) {
			// ブロックの圧死処理
			// 進行方向へのブロックを順次拾い、空いていれば先行して巻き込んでいく

			for (IntVector3 crashIndex = nextIndex;; crashIndex += IntVector3.AXIS_Y) {
				Map.MapElement crashElement = getMapElement(crashIndex);
				if (crashElement != null && crashElement.isExist(this)) {
					continue;
				}
				if (crashElement == null || crashElement.isPressed) {
					break;
				}
				_blockCtrl.pressBlock(crashIndex);
			}
		}

		setPosition(nextPosition);

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Looks straight down from lowerIndex through empty cells. Off the map means no fall. Reaching
	/// another block means a fall only if that block is block-ridable or hell; reaching this
	/// block's own cell means the fall can proceed.
	/// </summary>
	private bool canFall(IntVector3 lowerIndex) {
		Map.MapElement lowerElement = getMapElement(lowerIndex);
		if (lowerElement == null) {
			return false;
		}
		if (lowerElement.isExistBlock) {
			var block = lowerElement.block;
			if (block != this) {
				if (block.isBlockRidable || block.isHell) {
					return true;
				}
				// 自分じゃないブロックの場合は落下できないのがはっきりしたのでfalseを返却。
				return false;
			}
		} else {
			return canFall(lowerIndex - IntVector3.AXIS_Y);
		}
		// 自分自身のブロックしか見てない上に一番下のブロックが空いている。
		return true;
	}

	/// <summary>
	/// True when every cell of the block has an existing cell below that is empty or holds a block
	/// with a fall request. Off-map cells below always return false. A child of this block below
	/// another of its cells passes, because during a fall the block's own flag is set.
	/// </summary>
	protected virtual bool isFallUnderBlock() {
		for (int i = 0; i < indexCount; i++) {
			var idx		= getContainIndex(i);
			if (idx == MapDef.INVALID_INDEX) {
				continue;
			}
			var underOneIndex	= idx - IntVector3.AXIS_Y;
			Map.MapElement underOneElement = getMapElement(underOneIndex);
			if (underOneElement == null) {
				return false;
			}
			if (!underOneElement.isExistBlock) {
				continue;
			}
			if (!underOneElement.block._fallRequestFlg) {
				return false;
			}
		}
		return true;
	}

	// 有機的なブロックの形も許可する場合は継承して上書きすることで実現できる
	// 出来ればかくしたいので、レベルデザインでは継承して上書きしたりしない
	protected virtual IntVector3[] createChildren(BlockInfo info) {
		// No shape data or no children in the map data yields an empty array, giving a one-cell
		// block.
		var resourceInfo = _blockCtrl.getResourceInfo(info.resourceType);
		var shapeDatas = resourceInfo.shapeDatas;
		if (shapeDatas == null) {
			return new IntVector3[0];
		}
		var children = info.blockData.children as IntVector3[];
		if (children == null) {
			return new IntVector3[0];
		}
		// The map data's array is cloned, so setChild rewrites only this block's copy.
		return children.Clone() as IntVector3[];
	}

	/// <summary>
	/// Updates the map registration before the world position, so setIndex's crush logic runs
	/// against the old position.
	/// </summary>
	protected virtual void setPosition(Vector3 nextPosition) {
		var nextIndex = MapUtility.posToIndex(nextPosition);
		setIndex(nextIndex);
		_position = nextPosition;
		setTranslation(_position);
	}

	/// <summary>
	/// Moves the block's map registration to nextIndex. Nothing happens unless both the current and
	/// the next main elements exist. Old cells are unregistered before new ones are filled. A
	/// pressed destination crushes the block, except in the pressure state, and leaves _index
	/// unchanged. Enemies in each new cell are killed, and the listener hears onMove even when the
	/// index does not change.
	/// </summary>
	protected virtual void setIndex(IntVector3 nextIndex) {
		var element = getMapElement(_index);
		var nextElement = getMapElement(nextIndex);
		if (element == null || nextElement == null) {
			return;
		}
		var isProcPressed = _fsm.isState(PRESSURE_STATE_INDEX);
		if (_index != nextIndex) {
			element.removeBlock();
			if (_children != null) {
				for (int i = 0; i < _children.Length; i++) {
					if (_children[i] == INVALID_CHILD) {
						continue;
					}
					var childIndex = _children[i] + _index;
					Map.MapElement childElement = getMapElement(childIndex);
					childElement.removeBlock();
				}
			}
			if (nextElement.isPressed && !isProcPressed) {
				pressBlock();
				return;
			}
			nextElement.put(this);
			killEnemy(nextIndex);
			if (_children != null) {
				for (int i = 0; i < _children.Length; i++) {
					if (_children[i] == INVALID_CHILD) {
						continue;
					}
					var childIndex = _children[i] + nextIndex;
					Map.MapElement childElement = getMapElement(childIndex);
					if (childElement == null) {
						continue;
					}
					if (childElement.isPressed && !isProcPressed) {
						pressBlock();
						return;
					}
					childElement.put(this);
					killEnemy(childIndex);
				}
			}
		}
		_index = nextIndex;
		if (_csListener != null) {
			_csListener.onMove();
		}
	}

	/// <summary>
	/// Commits a move logically before the animation. Riders are set up first, while _index is
	/// still the old cell. Vertical moves re-register at once through setIndex. Horizontal moves
	/// record the old cells and reserve the destinations without freeing the sources, so the block
	/// spans both until endMove. A pressed destination crushes the block instead.
	/// </summary>
	private void startMove(IntVector3 nextIndex) {
		startMoveAtOverElement(nextIndex);
		var diff = nextIndex - _index;
		if (diff.y != 0) {
			// 縦移動の場合は移動前のElementは空けず、移動後のマスを予約状態にしない。
			setIndex(nextIndex);
			return;
		} else {
			for (int i = 0; i < indexCount; i++) {
				var idx = getContainIndex(i);
				if (idx == MapDef.INVALID_INDEX) {
					continue;
				}
				this._moveBeforeIndices[i] = idx;
				Map.MapElement destElement = getMapElement(idx + diff);
				if (destElement != null && !destElement.isExist(this)) {
					if (!destElement.isPressed) {
						destElement.put(this);
						killEnemy(idx);
					} else {
						this.pressBlock();
						break;
					}
				}
			}
		}

		// 移動中であることを表すフラグで、現在の進捗状態を記録しているわけではない。
		if (!this.isActive) {
			// A crush during reservation deactivates the block, so the index is left unchanged and
			// no move is reported.
			return;
		}
		_index = nextIndex;
		if (_csListener != null) {
			_csListener.onMove();
		}
	}

	/// <summary>
	/// Finishes a horizontal move. Each recorded old cell that the block no longer covers, and that
	/// still names this block, is unregistered. Any block above that cell is asked to fall. Carried
	/// riders are then released, and the block checks whether it should fall from its new cell.
	/// </summary>
	private void endMove() {
		BattleDefData battleDefData = SingletonBase<DefineManager>.getInstance().battleDef;
		for (int i = 0; i < _moveBeforeIndices.Length; i++) {
			IntVector3 cacheIndex = _moveBeforeIndices[i];
			_moveBeforeIndices[i] = MapDef.INVALID_INDEX;
			if(isExistIndex(cacheIndex)){
				continue;
			}

			Map.MapElement srcMapElement = getMapElement(cacheIndex);
			// ここで消しておかないと、エレメントごと保持しなくなって、メモリリークしたりするのでここで消す
			if (srcMapElement == null || srcMapElement.block != this) {
				continue;
			}
			srcMapElement.removeBlock();
			// 移動前のマスに存在したブロックの上にブロックがあるのかを判定して、FallをリクエストされたらFallをリクエストする
			var upperMapElement = getMapElement(cacheIndex + IntVector3.AXIS_Y);
			if (upperMapElement != null && upperMapElement.isExistBlock && battleDefData != null) {
				upperMapElement.block.requestFall(battleDefData.shakeTime);
			}
		}
		endMoveAtOverElement();
		requestFall(battleDefData.shakeTime);
	}

	/// <summary>
	/// Returns null until init has bound a controller with a map, and after destroy; every caller
	/// checks for null.
	/// </summary>
	protected Map.MapElement getMapElement(IntVector3 idx) {
		if (_blockCtrl == null || _blockCtrl.map == null) {
			return null;
		}
		return _blockCtrl.map.getMapElement(idx.x, idx.y, idx.z);
	}

	protected Map.MapElement getMapElement(int xIndex, int yIndex, int zIndex) {
		if (_blockCtrl == null || _blockCtrl.map == null) {
			return null;
		}
		return _blockCtrl.map.getMapElement(xIndex, yIndex, zIndex);
	}
	
	/// <summary>
	/// Overwrites one child offset in place; out-of-range indices or a childless block return false
	/// and change nothing.
	/// </summary>
	protected bool setChild(int childIndex, IntVector3 newIndex) {
		if (_children == null || _children.Length <= 0) {
			return false;
		}
		if (_children.Length <= childIndex || 0 > childIndex) {
			return false;
		}
		_children[childIndex] = newIndex;
		return true;
	}

	/// <summary>
	/// Shows where a repopping block will land. It scans down from below the main cell until off
	/// the map or reaching an idle block, and puts the marker one cell above that point. Example:
	/// main y 5 and an idle block at y 2 put the marker at y 3.
	/// </summary>
	protected void playFallMarkerEffect() {
		if (_fallMarkerEffect == null) {
			return;
		}
		var fallIndex = _index;
		while (true) {
			fallIndex.y--;
			Map.MapElement elem = getMapElement(fallIndex);
			if (elem == null || (elem.isExistBlock && elem.block.isIdle)) {
				break;
			}
		}
		fallIndex.y++;
		_fallMarkerEffect.transform.position = MapUtility.indexToPos(fallIndex);
		_fallMarkerEffect.gameObject.SetActive(true);
		_fallMarkerEffect.play();
	}

	protected void stopFallMarkerEffect() {
		if (_fallMarkerEffect == null || !_fallMarkerEffect.gameObject.activeSelf) {
			return;
		}
		_fallMarkerEffect.stop();
		_fallMarkerEffect.gameObject.SetActive(false);
	}

	/// <summary>
	/// Moves the visual only. It always returns true here; executeShake treats false from an
	/// override as a signal to stop shaking.
	/// </summary>
	protected virtual bool setTranslation(Vector3 nextPosition) {
		if (_batchingRenderer != null && _batchingRenderer.isValidHandle(_shapeHandle)) {
			_batchingRenderer.setTRS(_shapeHandle, nextPosition, _rotation, Vector3.one);
		}
		if (_model != null) {
			_model.transform.position = nextPosition;
		}
		return true;
	}

	protected void baseStateToIdle() {
		_fsm.setState("idle");
	}

	/// <summary>
	/// Shake offset is included only when asked for and the block is shaking or about to fall.
	/// </summary>
	public Vector3 getPosition(bool isConsideShake) {
		Vector3 pos = _position;
		if (isConsideShake && isShake) {
			pos = getShakedPos(pos);
		}
		return pos;
	}

	protected int playSe(string label) {
		return SingletonBaseWithGameObject<SoundManager>.getInstance().play(label);
	}

	protected void stopSe(int seId) {
		if (seId == SoundManager.INVALID_ID) {
			return;
		}
		SoundManager soundMng = SingletonBaseWithGameObject<SoundManager>.getInstance();
		if (!soundMng.isPlaying(seId)) {
			return;
		}
		soundMng.stop(seId);
	}

	/// <summary>
	/// Returns INVALID_ID when the started sound is not playing, so callers never hold a dead
	/// handle.
	/// </summary>
	protected int playQuasi3DSe(string label) {
		int seId = playSe(label);
		if (updateSoundSourcePos(seId) == false) {
			return SoundManager.INVALID_ID;
		}
		return seId;
	}

	/// <summary>
	/// Places the sound at the block's logical world position, without any shake offset.
	/// </summary>
	protected bool updateSoundSourcePos(int seId) {
		if (seId == SoundManager.INVALID_ID) {
			return false;
		}
		SoundManager soundMng = SingletonBaseWithGameObject<SoundManager>.getInstance();
		if (!soundMng.isPlaying(seId)) {
			return false;
		}
		soundMng.setQuasi3DSoundSourcePos(seId, _position);
		return true;
	}

	private bool isMisaligned() {
		Vector3 pos = MapUtility.indexToPos(_index);
		bool isMisaligned = (pos != _position);
		return isMisaligned;
	}

	/// <summary>
	/// Adds a shake offset on x only. The oscillator is fed the progress from 0 at the start of the
	/// shake to 1 at its end. Example: max 0.5 s with 0.2 s remaining gives 0.6.
	/// </summary>
	private Vector3 getShakedPos(Vector3 pos) {
		if (isShake == false) {
			return pos;
		}
		pos.x += _shake.getAmplitude((_shakeMaxTime - _shakeTime) / _shakeMaxTime);
		return pos;
	}

	/// <summary>
	/// Stores the raw bits and mirrors most properties into the public fields. OBJ_RIDABLE and
	/// PUSHABLE are read from the bits by their properties instead.
	/// </summary>
	private void setBlockProperty(Bit32 flags) {
		_blockProperty = flags;
		ridable				= flags.isUp((int)BLOCK_PROPERTY.UNIT_RIDABLE);
		breakable			= flags.isUp((int)BLOCK_PROPERTY.BREAKABLE);
		fallable			= flags.isUp((int)BLOCK_PROPERTY.FALLABLE);
		fireRidable			= flags.isUp((int)BLOCK_PROPERTY.FIRE_RIDABLE);
		firePassableOver	= flags.isUp((int)BLOCK_PROPERTY.FIRE_PASSABLE_OVER);
		breakByRiddenBlock	= flags.isUp((int)BLOCK_PROPERTY.BREAK_BY_RIDDEN_BLOCK);
		isHell				= flags.isUp((int)BLOCK_PROPERTY.HELL);
		enableBatchingRendering = flags.isUp((int)BLOCK_PROPERTY.ENABLE_BATCHING_RENDERING);
		isBlockRidable		= flags.isUp((int)BLOCK_PROPERTY.BLOCK_RIDABLE);
		enableAttatchBatchingRendering = flags.isUp((int)BLOCK_PROPERTY.ENABLE_ATTATCH_OBJ_BATCHING_RENDERING);
		cancelableMoveSkill	= flags.isUp((int)BLOCK_PROPERTY.CANCELABLE_MOVE_SKILL);
	}

	/// <summary>
	/// Marks each empty cell below baseIdx, going down to the map bottom, as scheduled to receive a
	/// falling block. The walk stops at the first missing, occupied or pressed cell.
	/// </summary>
	private void setScheduleFallBlockToUnder(IntVector3 baseIdx) {
		if (_blockCtrl == null) {
			return;
		}
		var map = _blockCtrl.map;
		if (map == null) {
			return;
		}
		IntVector3 currIdx = baseIdx - IntVector3.AXIS_Y;
		while (currIdx.y >= 0) {
			Map.MapElement elem = map.getMapElement(currIdx);
			if (elem == null || elem.isExistBlock || elem.isPressed) {
				return;
			}
			elem.setScheduledFallBlock(true);
			currIdx.y--;
		}
	}

	/// <summary>
	/// Clears the mark on a single cell once a falling block reaches it.
	/// </summary>
	private void unsetScheduleFallBlock(IntVector3 index) {
		if (_blockCtrl == null) {
			return;
		}
		var map = _blockCtrl.map;
		if (map == null) {
			return;
		}
		Map.MapElement elem = map.getMapElement(index);
		if (elem == null) {
			return;
		}
		elem.setScheduledFallBlock(false);
	}

	/// <summary>
	/// Vanish flag and countdown; the flag is set by breakBlock and cleared in the broken state.
	/// </summary>
	private struct VanishParam {
		public bool	isVanishing;
		public float currentTime;
	}

	/// <summary>
	/// Sound labels played on entering and finishing the pressure fall.
	/// </summary>
	private struct SE {
		public const string PRESSURE_FALL			= "SE_btl_cmn_19";
		public const string PRESSURE_LANDING		= "SE_btl_cmn_20";
	}

	/// <summary>
	/// Bit masks of the enemy and escort-target indices the block is currently carrying or pushing;
	/// Bit32 limits each to 32 entries.
	/// </summary>
	private struct LiftTarget {
		private Bit32 _enemyMask;
		private Bit32 _escortTargetMask;

		public void clearLiftingEnemy() {
			_enemyMask.clear();
		}
		public void setLiftingEnemy(Bit32 enemyBits) {
			_enemyMask = enemyBits;
		}
		public void addLiftingEnemy(int enemyIndex) {
			_enemyMask.up(enemyIndex);
		}
		public void removeLiftingEnemy(int enemyIndex) {
			_enemyMask.drop(enemyIndex);
		}
		public bool isLiftingEnemy(int enemyIndex) {
			return _enemyMask.isUp(enemyIndex);
		}

		public void clearLiftingEscortTarget() {
			_escortTargetMask.clear();
		}
		public void setLiftingEscortTarget(Bit32 escortTargetBits) {
			_escortTargetMask = escortTargetBits;
		}
		public void addLiftingEscortTarget(int escortTargetIndex) {
			_escortTargetMask.up(escortTargetIndex);
		}
		public void removeLiftingEscortTarget(int escortTargetIndex) {
			_escortTargetMask.drop(escortTargetIndex);
		}
		public bool isLiftingEscortTarget(int escortTargetIndex) {
			return _escortTargetMask.isUp(escortTargetIndex);
		}
	}
	
	/// <summary>
	/// Kills every living player registered in the cell, giving the press-from-block cause; it is
	/// used for cells under a block that starts falling.
	/// </summary>
	private void killPlayer(IntVector3 idx) {
		if (_player == null) {
			return;
		}
		Map.MapElement elem = getMapElement(idx);
		if (elem == null || !elem.isExistPlayer) {
			return;
		}
		for (int i = 0; i < _player.playerMax; ++i) {
			if (!elem.isExist(i)) {
				continue;
			}
			Player player = _player.getPlayer(i);
			if (player == null || player.isDead) {
				continue;
			}
			player.dieRequestByOther(Player.COD.PRESS_FROM_BLOCK);
		}
	}

	/// <summary>
	/// Delegates the kill to the enemy controller when the cell holds enemies; it is used as the
	/// block enters cells.
	/// </summary>
	private void killEnemy(IntVector3 idx) {
		if (_enemy == null) {
			return;
		}
		Map.MapElement elem = getMapElement(idx);
		if (elem == null || !elem.isExistEnemies) {
			return;
		}
		_enemy.killEnemy(idx);
	}

	/// <summary>
	/// Effect i plays at the main cell for i 0, and at child i - 1 otherwise; the single full-size
	/// effect of a two-cell block plays at the main cell. The explosion is raised by half of
	/// childCount + 1 cells; for example, 2 children put it 1.5 cells up.
	/// </summary>
	private void emitBreakEffect() {
		if (_vanishEffects != null) {
			for (int i = 0; i < _vanishEffects.Length; ++i) {
				IntVector3 pos = this._index;
				int childIdx = i - 1;
				if (_children != null && 0 <= childIdx) {
					pos += _children[childIdx];
				}
				var fx = _vanishEffects[i] as Effect;
				if (fx == null) {
					continue;
				}
				fx.transform.position = MapUtility.indexToPos(pos);
				fx.gameObject.SetActive(true);
				fx.play();
			}
		}
		if (_explosionEffect != null) {
			this._explosionEffect.transform.position = MapUtility.indexToPos(this._index);
			this._explosionEffect.transform.position += MapUtility.indexToPos(IntVector3.AXIS_Y * (_childCount + 1)) * 0.5f;
			this._explosionEffect.gameObject.SetActive(true);
			this._explosionEffect.play();
		}
	}

	private void pauseEffect() {
		if (_vanishEffects != null) {
			for (int i = 0; i < _vanishEffects.Length; ++i) {
				Effect fx = _vanishEffects[i] as Effect;
				if (fx == null || !fx.isActiveAndEnabled || !fx.isPlaying()) {
					continue;
				}
				fx.pause();
			}
		}
		if (_explosionEffect != null && _explosionEffect.isActiveAndEnabled && _explosionEffect.isPlaying()) {
			_explosionEffect.pause();
		}
	}

	private void resumeEffect() {
		if (_vanishEffects != null) {
			for (int i = 0; i < _vanishEffects.Length; ++i) {
				Effect fx = _vanishEffects[i] as Effect;
				if (fx == null || !fx.isActiveAndEnabled || !fx.isPausedParticles()) {
					continue;
				}
				fx.resume();
			}
		}
		if (_explosionEffect != null && _explosionEffect.isActiveAndEnabled && _explosionEffect.isPausedParticles()) {
			_explosionEffect.resume();
		}
	}

	/// <summary>
	/// Riders and pushed enemies collected by startMoveAtOverElement and isHit, and released by
	/// endMoveAtOverElement and endAllUnitsEntrust.
	/// </summary>
	private LiftTarget _liftTarget = new LiftTarget();

	/// <summary>
	/// Receives onFall, onMove and onDestroy; it may be null.
	/// </summary>
	private IChangeStatusListener _csListener = null;
	
	private EnemyController _enemy = null;
	private PlayerController _player = null;
	private Effect[] _vanishEffects = null;
	private Effect _explosionEffect = null;

	private RepopState _repopState = null;
	/// <summary>
	/// Brings a removed block back. With MapDef.INVALID_INDEX the default column top is used and
	/// lowered until the main and child cells hold no block. A missing cell aborts with false. The
	/// chosen cells must then be free of blocks and pressure. On success the block is registered,
	/// marked active and handed to the repop state, which shows it after the delays.
	/// </summary>
	public bool repop(float repopDelay, float fallMarkerDelay, IntVector3 repopIndex) {
		IntVector3 newIndex = repopIndex;
		if (newIndex == MapDef.INVALID_INDEX) {
			newIndex = _defaultRepopIndex;
			// 現状では、リスポーン予定位置に何もない場合に一番下までブロック下げる設計
			while (newIndex.y >= 0) {
				Map.MapElement element = getMapElement(newIndex);
				if (element == null) {
					return false;
				}
				if (element.isExistBlock) {
					newIndex.y--;
					continue;
				}
				if (_children == null) {
					break;
				}
				bool isExistChild = false;
				for (int i = 0; i < _children.Length; i++) {
					if (_children[i] == INVALID_CHILD) {
						continue;
					}
					var childIndex = _children[i] + newIndex;
					Map.MapElement childElement = getMapElement(childIndex);
					if (childElement == null) {
						return false;
					}
					if (!childElement.isExistBlock) {
						continue;
					}
					isExistChild = true;
					break;
				}
				if (isExistChild) {
					newIndex.y--;
					continue;
				}
				break;
			}
		}
		Map.MapElement newElement = getMapElement(newIndex);
		// Explicit and searched positions both face the same final check, so a repop never
		// overlaps a block or a pressed cell.
		if (newElement == null || newElement.isExistBlock || newElement.isPressed) {
			return false;
		}
		if (_children != null) {
			for (int i = 0; i < _children.Length; i++) {
				if (_children[i] == INVALID_CHILD) {
					continue;
				}
				var childIndex = _children[i] + newIndex;
				Map.MapElement childElement = getMapElement(childIndex);
				if (childElement == null || childElement.isExistBlock || childElement.isPressed) {
					return false;
				}
			}
		}

		_index = newIndex;
		_position = MapUtility.indexToPos(_index);
		_repopState.setParam(fallMarkerDelay, repopDelay);
		isActive = true;
		newElement.put(this);
		// 指定の配置マス以外にはシリコンブロックやコンベア等に乗ると足の部分がなくなることが確定しているブロックのみ
		// 配置することになる
		if (_children != null) {
			for (int i = 0; i < _children.Length; ++i) {
				if (_children[i] == INVALID_CHILD) {
					continue;
				}
				var child = _children[i] + _index;
				Map.MapElement childElement = getMapElement(child);
				if (childElement == null) {
					continue;
				}
				childElement.put(this);
			}
		}
		// The block stays hidden until the repop state's wait ends, because nothing here resets
		// the visual's scale.
		_fsm.setState(_repopState.name);
		return true;
	}

	/// <summary>
	/// Nested machine run as one state of the block's machine. Entering it picks the fall-marker
	/// wait, or goes straight to the repop wait when the marker delay is negative. Leaving it
	/// resets to init, so a later repop starts fresh.
	/// </summary>
	private class RepopState : IFsmState {
		public void setParam(float fallMarkerDelay, float repopDelay) {
			_fallMarkerDelay = fallMarkerDelay;
			_repopDelay = repopDelay;
		}

		public void entry(FsmSystem fsm) {
			if (_fallMarkerDelay < 0f) {
				_fsm.setState(RepopState.STATE.REPOP_WAIT);
			}
			else {
				_fsm.setState(RepopState.STATE.FALL_MARKER_WAIT);
			}
		}


		/// <summary>
		/// Each outer tick runs one inner tick; the block leaves this state only when the repop
		/// wait switches the outer machine to idle.
		/// </summary>
		public FsmSystem.ACTION execute(FsmSystem fsm) {
			_fsm.execute();
			return FsmSystem.ACTION.END;
		}

		public void exit(FsmSystem fsm) {
			_fsm.setState(RepopState.STATE.INIT);
			_fsm.execute();
		}

		public string name {
			get {
				return _stateName;
			}
		}

		/// <summary>
		/// A negative marker delay means no fall marker is shown.
		/// </summary>
		public const float	INVISIBLE_FALLMARKER	= -1f;
		private string		_stateName				= string.Empty;
		private Block		_block					= null;
		private float		_fallMarkerDelay		= INVISIBLE_FALLMARKER;
		private float		_repopDelay				= 0f;
		private float		_tmpTimer				= 0f;
		private FsmSystem	_fsm					= new FsmSystem();

		public RepopState(Block block, string stateName) {
			_block = block;
			_stateName = stateName;
			_fsm.init(new IFsmState[]{
			new FsmState(RepopState.STATE.INIT,				null, null, null),
			new FsmState(RepopState.STATE.FALL_MARKER_WAIT,	entryFallMarkerWait, executeFallMarkerWait, null),
			new FsmState(RepopState.STATE.REPOP_WAIT,		entryRepopWait, executeRepopWait, null),
			});
		}
		
		private void entryFallMarkerWait(FsmSystem fsm) {
			_tmpTimer = _fallMarkerDelay;
		}
		
		/// <summary>
		/// After the marker delay the fall marker is shown, and the machine moves on to the repop
		/// wait.
		/// </summary>
		private FsmSystem.ACTION executeFallMarkerWait(FsmSystem fsm) {
			if (_block == null) {
				return FsmSystem.ACTION.END;
			}
			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if (_tmpTimer > 0f) {
				return FsmSystem.ACTION.END;
			}
			_block.playFallMarkerEffect();
			_fsm.setState(RepopState.STATE.REPOP_WAIT);
			return FsmSystem.ACTION.END;
		}
		
		private void entryRepopWait(FsmSystem fsm) {
			_tmpTimer = _repopDelay;
		}
		
		/// <summary>
		/// After the repop delay the block is shown, forced to idle (which also resets this inner
		/// machine through exit), and asked to fall with no shake so it drops if unsupported.
		/// </summary>
		private FsmSystem.ACTION executeRepopWait(FsmSystem fsm) {
			if (_block == null) {
				return FsmSystem.ACTION.END;
			}
			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			if (_tmpTimer > 0f) {
				return FsmSystem.ACTION.END;
			}
			// 生成物を表示状態にする
			_block.setTranslation(_block._position);
			//  問答無用でidle状態にする
			_block.baseStateToIdle();
			// 1マス以上落下する場合はExit時のfall requestで落下状態完了状態から落とされるはず
			_block.requestFall(0f);
			return FsmSystem.ACTION.END;
		}

		public struct STATE {
			public const string INIT				= "init";
			public const string FALL_MARKER_WAIT	= "fallMarkerWait";
			public const string REPOP_WAIT			= "repopWait";
		}
	}

	/// <summary>
	/// Pushes everything in one destination cell: another block recursively, players in slots 0 to
	/// 7, a bomb and an item. Enemies entrusted by isHit for exactly this cell are shifted one cell
	/// in world space and released. Any enemies still entrusted are released afterwards. It returns
	/// false only for a missing cell.
	/// </summary>
	protected bool requestPushNextObject(IntVector3 ind, Map.MapElement elem, IntVector3 direction, float moveSpeed) {
		if (elem == null) {
			return false;
		}
		var offsetPos = MapUtility.indexToPos(direction);
		if (elem.isExistBlock) {
			var block = elem.block;
			if (block != this) {
				block.requestPush(direction, moveSpeed);
			}
		}
		if (elem.isExistPlayer) {
			for (int i = 0; i < 8; ++i) {
				if (!elem.isExist(i)) {
					continue;
				}
				Player player = _player.getPlayer(i);
				if (player == null) {
					continue;
				}
				player.requestPush(direction);
			}
		}
		if (elem.isExistBomb(false)) {
			var bomb = elem.bomb;
			bomb.requestPush(direction);
		}
		if (elem.isExistItem) {
			var item = elem.item;
			item.requestPush(direction);
		}
		EnemyController enemyController = _blockCtrl.enemy;
		if (enemyController != null) {
			for (int i = 0; i < enemyController.enemyCount; i++) {
				if (!_liftTarget.isLiftingEnemy(i)) {
					continue;
				}
				Enemy curEnemy = enemyController.getEnemy(i);
				if (curEnemy == null || curEnemy.isDead() || ind != curEnemy.idx) {
					continue;
				}
				curEnemy.setPosWhileEntrust(curEnemy.pos + offsetPos, true);
				curEnemy.endEntrust();
				_liftTarget.removeLiftingEnemy(i);
			}
		}
		endAllUnitsEntrust();
		return true;
	}

	/// <summary>
	/// Releases every enemy recorded in _liftTarget and clears the enemy mask; escort targets are
	/// left untouched.
	/// </summary>
	private void endAllUnitsEntrust() {
		if (_blockCtrl == null) {
			return;
		}
		EnemyController enemyController = _blockCtrl.enemy;
		if (enemyController != null) {
			for (int i = 0; i < enemyController.enemyCount; i++) {
				if (!_liftTarget.isLiftingEnemy(i)) {
					continue;
				}
				Enemy curEnemy = enemyController.getEnemy(i);
				if (curEnemy == null) {
					continue;
				}
				curEnemy.endEntrust();
			}
		}
		_liftTarget.clearLiftingEnemy();
	}

	/// <summary>
	/// Returns true when nextIndex blocks a push. A missing cell, a busy or unpushable block, an
	/// unpushable player, bomb or item, and any escort target all block. An enemy that cannot be
	/// pushed or entrusted blocks, and releases all entrusted enemies first. Pushable enemies are
	/// entrusted and recorded. An otherwise empty cell blocks when canFall on the cell below is
	/// false, for example over an ordinary block that is neither block-ridable nor hell.
	/// </summary>
	private bool isHit(IntVector3 nextIndex, IntVector3 direction) {
		var nextElem = getMapElement(nextIndex);
		if (nextElem == null) {
			return true;
		}
		bool hit = false;
		if (nextElem.isExistBlock) {
			var block = nextElem.block;
			if (block != this) {
				if (block.moveRequestFlg || block.fallRequestFlg || block.isVanishing || !block.pushable || !block.isPushable(direction)) {
					// 外周が動かさないので境界チェックしない
					// テキトーに通り抜けさせる
					return true;
				}
			}
			hit = true;
		}
		if (nextElem.isExistPlayer) {
			for (int i = 0; i < 8; ++i) {
				if (!nextElem.isExist(i)) {
					continue;
				}
				Player player = _player.getPlayer(i);
				if (player == null) {
					continue;
				}
				if (!player.isPushable(direction)) {
					return true;
				}
			}
			hit = true;
		}
		if (nextElem.isExistBomb(false)) {
			var bomb = nextElem.bomb;
			if (!bomb.isPushable(direction)) {
				return true;
			}
			hit = true;
		}
		if (nextElem.isExistEnemies) {
			Bit32 enemyBits = nextElem.enemyBits;
			for (int i = 0; i < _enemy.enemyCount; i++) {
				if (!enemyBits.isUp(i)) {
					continue;
				}
				Enemy curEnemy = _enemy.getEnemy(i);
				if (curEnemy == null || nextIndex != curEnemy.idx) {
					continue;
				}
				if (!curEnemy.isPushable(direction) || !curEnemy.startEntrust()) {
					endAllUnitsEntrust();
					return true;
				}
				_liftTarget.addLiftingEnemy(i);
			}

			hit = true;
		}
		if (nextElem.isExistItem) {
			var item = nextElem.item;
			if (!item.isPushable(direction)) {
				return true;
			}
			hit = true;
		}
		if (nextElem.isExistEscortTargets) {
			return true;
		}
		if (!hit) {
			return !canFall(nextIndex - IntVector3.AXIS_Y);
		}
		return false;
	}
}
