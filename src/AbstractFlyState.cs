/*
 * Moves a thrown or bounced object over the grid map along a four-point Bezier curve, driven by a
 * private state machine. After init, initFlyUp, initFlyDown or initBounce sets up a flight: a
 * subclass hook picks the landing cell, and shared helpers build the curve, the speed and the
 * start cell. Each outer execute runs one inner step. The fly step advances along the curve,
 * updates the object's cell and asks the object what to do at each cell center; a flight marked as
 * warping continues in the warp step, which searches the line for a landing spot and starts a
 * short drop. When the inner machine reaches end, it is parked in wait and the outer machine goes
 * to postFly.
 */
using UnityEngine;


public abstract class AbstractFlyState : IFsmState
{
	public enum ACTION
	{
		CONTINUE,
		END,
		RE_FLY,
	}

	public enum MOVE_DIR
	{
		UP,
		SIDE,
		DOWN,
	}

	public interface IFlyable
	{
		IntVector3 idx  { get; }
		IntVector3 dir  { get; }
		int height { get; }

		Vector3 getPos();
		void    setPos( Vector3 pos, bool calcIndexEnable );
		void    moveDiff( Vector3 diff );
		void    setIndexDirect( IntVector3 idx );
		void    setDir( IntVector3 dir );

		ACTION onCenter( IntVector3 idx, MOVE_DIR moveDir );
		void entryFly( FsmSystem fsm );
		void exitFly( FsmSystem fsm );
		bool isExistMine( IntVector3 idx, Map.MapElement elem );
		bool canRideable( Map.MapElement elem );
		float getFlyingMoveSpeed();
		float getBounceMoveSpeed();
		bool isEnableToIdx( IntVector3 toIdx );
		bool isEnableToBounceIdx( IntVector3 toIdx );
		void onFailedFly();
	}

	/// <summary>
	/// Inner state names; POST_FLY is the outer state entered afterwards, not one of them.
	/// </summary>
	internal struct STATE
	{
		public const string WAIT    = "wait";
		public const string FLY     = "fly";
		public const string POST_FLY = NEXT_STATE_NAME;
		public const string WARP    = "warp";
		public const string END     = "end";
		public const string RE_FLY  = "reFly";
	}

	public const string STATE_NAME      = "fly";
	public const string NEXT_STATE_NAME = "postFly";

	// private ---------------------------------------------------
	private const float RAISE_THROW_CTRL_POINT_2_ADD_OFFSET_H = 0.5f;
	/// <summary>
	/// Control point offsets for initFlyCurve: H values lie along the throw direction, V values
	/// point upward, and most ADD values are scaled by a cell count.
	/// </summary>
	private static readonly Vector3 RAISE_THROW_CTRL_POINT_1_OFFSET       = new Vector3( 0, 1.5f, 0 );
	private const float RAISE_THROW_CTRL_POINT_2_BASE_OFFSET_V = 2.5f;
	private const float RAISE_THROW_CTRL_POINT_2_ADD_OFFSET_V = 0.5f;
	private const float THROW_CTRL_POINT_1_ADD_OFFSET_H = 0.15f;
	private const float THROW_CTRL_POINT_1_BASE_OFFSET_V = 0.275f;
	private const float THROW_CTRL_POINT_1_ADD_OFFSET_V = 0.175f;
	private const float THROW_CTRL_POINT_2_BASE_OFFSET_H = 3.5f;
	private const float THROW_CTRL_POINT_2_ADD_OFFSET_H = 0.08f;
	private const float THROW_CTRL_POINT_2_BASE_OFFSET_V = 2.75f;
	private const float THROW_CTRL_POINT_2_ADD_OFFSET_V = 0.1f;

	/// <summary>
	/// Cells added above a warping target; during the drop set up by execWarp, the index is lowered
	/// by this much on each cell crossed.
	/// </summary>
	protected const int TO_WARP_HEIGHT_OFFSET = 2;
	protected static readonly bool CONSIDER_THE_HEIGHT = true;
	public    static readonly Bit32 DEFAULT_BOUNCE_CHECK_TARGETS = MapDef.BIT_BLOCK_AND_BOMB;
	private static IntVector3[] _tmpDirs = new IntVector3[ 4 ];

	FsmSystem _fsm = new FsmSystem();
	Bezier _bezier = new Bezier();

	private IFlyable _flyable;
	private Map      _map;

	/// <summary>
	/// Speed in cells per second along the flight axis; one frame of it is execFly's tolerance for
	/// reaching a cell center.
	/// </summary>
	protected float _rawVelocity;
	/// <summary>
	/// Rate of _t per second, equal to _rawVelocity over the cell count: 2 cells at speed 4 give 2,
	/// so the flight lasts half a second.
	/// </summary>
	protected float _velocity;
	protected float _t;
	private float _posH;
	protected Vector3 _moveDir     = Vector3.zero;
	/// <summary>
	/// Throw distance in cells, read by calcHeight and halved for getMoveDir; down throws use -1,
	/// while bounces and warp drops use 1.
	/// </summary>
	protected int     _airDistance = 0;
	protected IntVector3 _airBaseIdx = IntVector3.ZERO;
	/// <summary>
	/// Horizontal cell count between the curve endpoints, set by setFlyParams and zeroed in exit.
	/// </summary>
	private float _fixAirDistance = 0;
	protected bool _isWarp;             // 現在のY座標にブロックがないものとして扱うか(true: 扱う)
	protected bool _isRaiseThrow;       // 投下位置が本来より上になるかどうか
	private bool _isWarping;            // 落とすときのワープかどうか
	/// <summary>
	/// In execFly it swaps the calcHeight height update for the step stored in _moveDir.
	/// </summary>
	private bool _isBounce;             // 跳ね返る系か否か

	protected abstract bool initFlyUpInternal( Vector3 ownerPos, IntVector3 baseIdx, IntVector3 dir, int distance, bool canWarpable );
	protected abstract bool initFlyDownInternal( IntVector3 baseIdx, IntVector3 dir, out IntVector3 toIdx, out bool isWarp );
	protected abstract bool initBounceInternal( IntVector3 idx, IntVector3 dir, bool canWarpable, Bit32 checkTargets );
	protected abstract int calcHeight( IntVector3 idx, int advancedDistance, int flooredHalfDistance, bool isEven );
	protected abstract MOVE_DIR getMoveDir( int advanced, int flooredHalfDist );


	protected AbstractFlyState() : base() {}


	/*=========================================================*/
	// public:
	/*=========================================================*/
	public string name    { get { return STATE_NAME; } }
	public float  velocity { get { return _velocity; } }
	public float  t        { get { return _t; } }

	protected IFlyable flyable  { get { return _flyable; } }
	protected Map      map      { get { return _map; } }


	public bool init( IFlyable flyable, Map map )
	{
		if ( flyable == null || map == null ) return	false;
		
		_flyable = flyable;
		_map     = map;
		
		IFsmState[] states = new IFsmState[]
		{
			new FsmState( STATE.WAIT,   null,           null,         null ),
			new FsmState( STATE.FLY,    entryFly,       execFly,      exitFly ),
			new FsmState( STATE.WARP,   null,           execWarp,     null ),
			new FsmState( STATE.END,    null,           execEnd,      null ),
			new FsmState( STATE.RE_FLY, null,           execReFly,    null ),
		};

		_fsm.init( states );

		return	true;
	}


	// 上投げ初期化
	// distance: 投下マスから跳んでいけるマス数
	// canWarpable: 画面外に落ちたとき、落下可能マスがあるならワープ許可を出すかどうか
	public bool initFlyUp( Vector3 ownerPos, IntVector3 baseIdx, IntVector3 dir, int distance, bool canWarpable )
	{
		if ( initFlyUpInternal( ownerPos, baseIdx, dir, distance, canWarpable ) == false )
		{
			return	false;
		}

		_moveDir = Vector3.zero;
		_isBounce = false;

		return	true;
	}


	// 下投げ初期化
	public bool initFlyDown( Vector3 ownerPos, IntVector3 baseIdx, IntVector3 dir )
	{
		IntVector3 toIdx = IntVector3.ZERO;
		bool isWarp      = false;

		if ( initFlyDownInternal( baseIdx, dir, out toIdx, out isWarp ) == false || baseIdx == toIdx )
		{
			return	false;
		}

		// initFlyCurve reads this flag; unless its warp scan sets it again, the isDown branch is
		// used, which puts the second control point behind and below.
		_isRaiseThrow = false;

		if ( initFlyCurve( ownerPos, baseIdx, dir, toIdx, -1, 0, true ) == false )
		{
			return	false;
		}

		// A value of -1 gives execFly a half distance of -1 and means calcHeight never uses its
		// keep-height rule.
		_airDistance = -1;
		_isWarp      = isWarp;
		_moveDir     = Vector3.zero;
		_isBounce    = false;

		return	true;
	}


	// 跳ね返り初期化
	// 戻り値は「到達可能地点が存在したかどうか」
	public bool initBounce( IntVector3 baseIdx, IntVector3 dir, bool canWarpable, Bit32 checkTargets )
	{
		// Order tried: forward, the two sides (minus and plus the cross product with down), then
		// backward; the first direction the hook accepts wins. For dir +x this is +x, +z, -z, -x.
		IntVector3 invDir    = -dir;
		IntVector3 cross     = IntVector3.cross( dir, -IntVector3.AXIS_Y );
		_tmpDirs[ 0 ] = dir;
		_tmpDirs[ 1 ] = -cross;
		_tmpDirs[ 2 ] = cross;
		_tmpDirs[ 3 ] = invDir;
		_isWarp = false;

		for ( int i = 0; i < _tmpDirs.Length; i ++ )
		{
			if ( initBounceInternal( baseIdx, _tmpDirs[ i ], canWarpable, checkTargets ) == false ) continue;
			
			_isBounce = true;
			return	true;
		}

		return false;
	}


	public void entry( FsmSystem fsm )
	{
		_fsm.setState( STATE.FLY );

		if ( _flyable == null ) return;

		_flyable.entryFly( fsm );
	}


	public FsmSystem.ACTION execute( FsmSystem fsm )
	{
		// One inner step runs per outer step. Once the inner machine is in end, it is set to wait
		// and executed once more before the outer machine goes to postFly.
		_fsm.execute();

		if ( _fsm.isState( STATE.END ) == false )
		{
			// 終了状態でない場合
			return	FsmSystem.ACTION.END;
		}

		_fsm.setState( STATE.WAIT );
		_fsm.execute();

		fsm.setState( NEXT_STATE_NAME );

		return	FsmSystem.ACTION.CONTINUE;
	}


	public void exit( FsmSystem fsm )
	{
		// Stops any flight in progress; getVelocity then reports 0 until the next curve is set.
		forceEnd();

		if ( _flyable != null )
		{
			_flyable.exitFly( fsm );
		}

		_fixAirDistance = 0;
	}


	public float getVelocity()
	{
		// Returns _velocity × cells. Each setup passes the same endpoints to setFlyParams and
		// calcVelocity, so for a nonzero distance this equals _rawVelocity, e.g. 2 × 2 = 4.
		if ( _fixAirDistance <= 0 ) return	0.0f;

		return	_velocity * _fixAirDistance;
	}


	public void forceEnd()
	{
		_fsm.setState( STATE.WAIT );
		_fsm.execute();
		_fsm.execute();
	}


	/*=========================================================*/
	// private:
	/*=========================================================*/
	void entryFly( FsmSystem fsm )
	{
		// Snaps only the flight-axis coordinate to the current cell center, since execFly drives
		// that axis from the start cell.
		Vector3 targetPos = _flyable.getPos();
		Vector3 basePos   = MapUtility.indexToPos( _flyable.idx );
		if ( _flyable.dir.x != 0 ) targetPos.x = basePos.x;
		else targetPos.z = basePos.z;
		
		_flyable.setPos( targetPos, false );
		
		_posH = 0.0f;
	}


	FsmSystem.ACTION execFly( FsmSystem fsm )
	{
		// 値
		float delta = SingletonBase<TimeAdapter>.getInstance().deltaTime;
		
		// 進行
		_t += _velocity * delta;
		bool isEnd = _t >= 1.0f;
		if ( isEnd ) _t = 1;

		// 出発地点を取得
		Vector3 fromPos = MapUtility.indexToPos( _airBaseIdx );
		
		IntVector3 currentIndex = _flyable.idx;
		IntVector3 dir	= _flyable.dir;

		// 座標
		Vector3 pos = (Vector3)_bezier.getPoint( _t );
		
		// _airDistance方向に向かって進む
		int t = ( dir.x != 0 ) ? dir.x : dir.z;
		// The Bezier gives the height and the cross axis; the flight-axis coordinate is replaced
		// by linear progress, cells × _t × sign of dir. Example: 3 cells, _t 0.5 and dir -x give
		// -1.5 from the start cell.
		_posH = _fixAirDistance * _t * t;
		if ( dir.x != 0 ) pos.x = fromPos.x + _posH;
		else pos.z = fromPos.z + _posH;
		
		_flyable.setPos( pos, false );

		IntVector3 idx = MapUtility.posToIndex( pos );
		
		// 現在のインデックスを正確にする
		if ( dir.x == 0 ) idx.x = currentIndex.x;
		else if ( dir.z == 0 ) idx.z = currentIndex.z;
		
		// _airDistance分進んだらインデックス移動
		bool isProcessing = ( ( (idx.x - currentIndex.x) * dir.x ) + ( (idx.z - currentIndex.z) * dir.z ) ) > 0;
		
		// isProcessing is true once the position maps to a cell further along dir than the current
		// index; that new cell starts at the current height.
		IntVector3 moveIndex = new IntVector3( idx.x, currentIndex.y, idx.z );

		// 距離はマス数なので半分にするときはちょっと考える
		int traceHalfDist = Mathf.FloorToInt( _airDistance * 0.5f );
		if ( isProcessing )
		{
			if ( _isWarping )
			{
				moveIndex.y -= TO_WARP_HEIGHT_OFFSET;	// 画面外に投げた時ワープ仕様
			}
			else
			{
				// moveDist is the number of cells crossed this frame and advancedDist the number
				// of cells from the start; calcHeight runs once per crossed cell, so a fast frame
				// still applies each cell's rule.
				int moveDist      = Mathf.Abs( idx.x - currentIndex.x + ( idx.z - currentIndex.z ) );
				int advancedDist  = Mathf.Abs( currentIndex.x - _airBaseIdx.x  + ( currentIndex.z - _airBaseIdx.z ) );
				
				if ( !_isBounce ) {
					for ( int i = 0; i < moveDist; i++ )
					{
						moveIndex.y = calcHeight( moveIndex, advancedDist, traceHalfDist, MathUtility.isEven( _airDistance ) );
						advancedDist ++;
					}
				} else {
					moveIndex.y += MapUtility.posToIndex( _moveDir ).y;
				}
			}
			
			_flyable.setIndexDirect( moveIndex );
		}

		Vector3 centerPos = MapUtility.indexToPos( moveIndex );
		
		// 中央付近まで来たら
		if ( moveIndex != _airBaseIdx && Mathf.Abs( ( ( pos.x - centerPos.x ) * dir.x ) + ( ( pos.z - centerPos.z ) * dir.z ) ) < _rawVelocity * delta )
		{
			// The test above fires within one frame's travel of a cell center, outside the start
			// cell. advanced is the signed count from the start: start x 2, cell x 4 and dir +x
			// give 2.
			int advanced = ( (moveIndex.x - _airBaseIdx.x) * dir.x ) + ( (moveIndex.z - _airBaseIdx.z) * dir.z );
			MOVE_DIR md = getMoveDir( advanced, traceHalfDist );
			
			switch ( _flyable.onCenter( moveIndex, md ) )
			{
			case ACTION.END:
				_flyable.setPos( centerPos, true );
				fsm.setState( STATE.END );
				return	FsmSystem.ACTION.CONTINUE;
			case ACTION.RE_FLY:
				fsm.setState( STATE.RE_FLY );
				return	FsmSystem.ACTION.CONTINUE;
			}
		}
		
		if ( !isEnd )
		{
			return	FsmSystem.ACTION.END;
		}

		// At the curve end the object snaps to the last cell center with its index recomputed; a
		// warping flight then goes on to execWarp.
		_flyable.setPos( centerPos, true );

		if ( _isWarp == true )
		{
			// アイテムを画面外に投げたので違うステートへ
			fsm.setState( STATE.WARP );
			return	FsmSystem.ACTION.CONTINUE;
		}

		fsm.setState( STATE.END );
		return	FsmSystem.ACTION.END;
	}


	void exitFly( FsmSystem fsm )
	{
		_isWarping = false;
	}


	FsmSystem.ACTION execWarp( FsmSystem fsm )
	{
		// Three passes run along the throw line. The first finds the last cell before a column
		// with a block, restarting from the far edge if none lies ahead. The second steps forward
		// looking for a landing height, and the third builds a one-cell drop to it.
		bool isExistGround = false;
		
		IntVector3 idx = _flyable.idx;
		IntVector3 dir = _flyable.dir;
		dir.y = 0;

		if ( dir.x != 0 ) idx.x = Mathf.Clamp( idx.x, 0, _map.mapLengthX - 1 );
		else idx.z = Mathf.Clamp( idx.z, 0, _map.mapLengthZ - 1 );
		idx.y = Mathf.Clamp( idx.y, 0, _map.mapLengthY - 1 );
		
		IntVector3 targetIdx = idx;
		while ( _map.isValidIndex( targetIdx ) )
		{
			targetIdx += dir;
			IntVector3 tempIdx = targetIdx;
			isExistGround = isExistLowerGround( tempIdx.x, _map.mapLengthY - 1, tempIdx.z );

			if ( isExistGround ) 
			{
				targetIdx -= dir;
				break;
			}
		}

		// 戻った
		if ( isExistGround == false )
		{
			targetIdx = idx - dir;
			while ( !_map.isValidIndex( targetIdx ) ) targetIdx -= dir;
			while ( _map.isValidIndex( targetIdx ) ) targetIdx -= dir;
			while ( _map.isValidIndex( targetIdx ) )
			{
				targetIdx += dir;
				IntVector3 tempIdx = targetIdx;
				isExistGround = isExistLowerGround( tempIdx.x, _map.mapLengthY - 1, tempIdx.z );

				if ( isExistGround ) 
				{
					targetIdx -= dir;
					break;
				}
			}
		}

		// 落とせる場所を探す	
		IntVector3 lastIdx = _airBaseIdx;
		bool isWarpToExist = false;
		int len = ( dir.x != 0 ) ? _map.mapLengthX : 
		_map.mapLengthZ;
		for ( int i = 0; i < len; i++ )
		{
			// フラグ立ってたら抜ける
			if ( isWarpToExist )
			{
				break;
			}
			
			// 一つ先へ
			targetIdx += dir;
			targetIdx.y = lastIdx.y;

			// 越えた
			while ( _map.isValidIndex( targetIdx.x, targetIdx.y - 1, targetIdx.z ) )
			{
				// Looks down for a block beneath; once one is found, it climbs past blocks
				// occupying the cell so the object sits on top.
				Map.MapElement mapElem = _map.getMapElement( targetIdx.x, targetIdx.y - 1, targetIdx.z );
				if ( mapElem != null && mapElem.isExistBlock )
				{
					// 上へ
					while ( _map.isValidIndex( targetIdx ) && isExist( targetIdx, 1, MapDef.BIT_BLOCK_ONLY ) )
					{
						targetIdx.y++;
					}
					
					isWarpToExist = true;
					break;
				}
				
				--targetIdx.y;
			}
			
			// 手前から探し直す
			if ( isWarpToExist == false )
			{
				// Otherwise it looks up from the start height for a cell with a block or bomb
				// beneath it and three free cells from there up.
				targetIdx.y = lastIdx.y;
				
				// 下へ
				while ( _map.isValidIndex( targetIdx.x, targetIdx.y + 1, targetIdx.z ) )
				{
					if ( isExist( targetIdx.x, targetIdx.y - 1, targetIdx.z, 1, MapDef.BIT_BLOCK_AND_BOMB )
					    && !isExist( targetIdx, 3, MapDef.BIT_BLOCK_AND_BOMB ) )
					{
						isWarpToExist = true;
						break;
					}
					
					++targetIdx.y;
				}
			}
		}

		// アイテムを安置できる場所がマップ上になかった場合、戻る処理へ
		if ( isWarpToExist == false )
		{
			// With no landing on this line, the flyable is told and the inner machine waits.
			_flyable.onFailedFly();
			fsm.setState( STATE.WAIT );
			return	FsmSystem.ACTION.END;
		}
		
		// The drop starts one unit back and one box height above the landing cell, with both
		// control points a half cell forward and a minimum box height up.
		Vector3 beforeLastPos = MapUtility.indexToPos( targetIdx );
		
		Vector3 offset = new Vector3( dir.x * 0.5f, MapDef.MINIMUM_BOX_SIZE.y, dir.z * 0.5f );
		Vector3 toPos = new Vector3( beforeLastPos.x - dir.x, beforeLastPos.y + MapDef.NORMAL_BOX_SIZE.y, beforeLastPos.z - dir.z );
		
		Vector3 fromPos = beforeLastPos;
		
		Vector3 toCenterPos = toPos + offset;
		Vector3 fromCenterPos = fromPos + offset;

		IntVector3 toIndex = MapUtility.posToIndex( toPos );

		setFlyParams( toPos, toCenterPos, fromCenterPos, fromPos, toIndex, targetIdx );
		_flyable.setPos( toPos, true );

		_t = 0.0f;
		_rawVelocity = _flyable.getFlyingMoveSpeed();
		_velocity = calcVelocity( toIndex, targetIdx, _rawVelocity );
		_isWarp = false;

		// ワープ中
		_isWarping = true;
		_airBaseIdx = toIndex;
		_airDistance = 1;
		_moveDir = new Vector3( 0, -1, 0 );
		_isRaiseThrow = false;

		fsm.setState( STATE.FLY );
		return	FsmSystem.ACTION.CONTINUE;
	}


	FsmSystem.ACTION execEnd( FsmSystem fsm )
	{
		return	FsmSystem.ACTION.END;
	}


	FsmSystem.ACTION execReFly( FsmSystem fsm )
	{
		fsm.setState( STATE.FLY );

		return	FsmSystem.ACTION.CONTINUE;
	}


	/// <summary>
	/// Builds the curve from the object's position to toIdx and resets progress and speed. With
	/// _isWarp set, it first walks the path with calcHeight and stops at the first cell without
	/// ground below; that cell makes a raise throw if it comes before the half distance.
	/// </summary>
	protected bool initFlyCurve( Vector3 ownerPos, IntVector3 baseIdx, IntVector3 dir, IntVector3 toIdx, int distance, int flooredHalfDistance, bool isDown = false )
	{
		IntVector3	outToIdx = toIdx;

		// ワープ有り
		if ( _isWarp )
		{
			// 目的地から手前に向かって調査
			IntVector3 tempIdx = baseIdx;
			bool isEven = MathUtility.isEven( distance );
			for ( int i = Mathf.Abs( toIdx.x - baseIdx.x + ( toIdx.z - baseIdx.z ) ), advanced = 0; advanced < i; advanced++ )
			{
				// 一つ進める
				tempIdx += dir;
				tempIdx.y = calcHeight( tempIdx, advanced, flooredHalfDistance, isEven );	// step1. 個人差

				if ( isExistLowerGround( tempIdx ) ) continue;

				// ブロックが存在しない場合、ブロック探索終了
				outToIdx          = tempIdx;
				_isRaiseThrow     = ( advanced < flooredHalfDistance );	// step2. 個人差

				break;
			}
		}
		
		// 開始座標
		Vector3 fromPos = flyable.getPos();
		Vector3 ctrlPos1 = Vector3.zero;
		Vector3 ctrlPos2 = Vector3.zero;

		// 終了座標
		Vector3 toPos = MapUtility.indexToPos( outToIdx );

		// 視覚効果に影響のない座標をキャラの位置にあわせる
		if ( dir.x != 0 ) fromPos.x = ownerPos.x;
		else fromPos.z = ownerPos.z;

		// 力加減
		if ( _isRaiseThrow )
		{
			// Raise throw: i is the cell count, so i 3 puts control 2 at 1.5 ahead and 4 up.
			int i = Mathf.Abs( baseIdx.x - outToIdx.x + ( baseIdx.z - outToIdx.z ) );
			ctrlPos1 = fromPos + RAISE_THROW_CTRL_POINT_1_OFFSET;
			float t = RAISE_THROW_CTRL_POINT_2_ADD_OFFSET_H * i;
			ctrlPos2 = fromPos + new Vector3( t * dir.x, RAISE_THROW_CTRL_POINT_2_BASE_OFFSET_V + ( RAISE_THROW_CTRL_POINT_2_ADD_OFFSET_V * i ), t * dir.z );
		}
		else if ( isDown )
		{
			// 特別な下投げ
			int i = Mathf.Abs( baseIdx.x - outToIdx.x + ( baseIdx.z - outToIdx.z ) );
			// Down throw: shaped like the raise throw, but control 2 lies behind and below.
			ctrlPos1 = fromPos + RAISE_THROW_CTRL_POINT_1_OFFSET;
			float t = RAISE_THROW_CTRL_POINT_2_ADD_OFFSET_H * i;
			ctrlPos2 = fromPos - new Vector3( t * dir.x, RAISE_THROW_CTRL_POINT_2_BASE_OFFSET_V + ( RAISE_THROW_CTRL_POINT_2_ADD_OFFSET_V * i ), t * dir.z );
		}
		else
		{
			// Normal throw: i is the number of cells beyond the half distance. 4 cells with half 2
			// give i 2, which puts control 1 at 0.625 up and control 2 at 3.66 ahead and 2.95 up.
			int i = Mathf.Abs( baseIdx.x - outToIdx.x + ( baseIdx.z - outToIdx.z ) ) - flooredHalfDistance;
			ctrlPos1 = fromPos + new Vector3( THROW_CTRL_POINT_1_ADD_OFFSET_H * dir.x, THROW_CTRL_POINT_1_BASE_OFFSET_V + ( THROW_CTRL_POINT_1_ADD_OFFSET_V * i ), THROW_CTRL_POINT_1_ADD_OFFSET_H * dir.z );
			float t = THROW_CTRL_POINT_2_BASE_OFFSET_H + ( THROW_CTRL_POINT_2_ADD_OFFSET_H * i );
			ctrlPos2 = fromPos + new Vector3( t * dir.x, THROW_CTRL_POINT_2_BASE_OFFSET_V + ( THROW_CTRL_POINT_2_ADD_OFFSET_V * i ), t * dir.z );
		}

		// 飛行曲線の基礎設定
		setFlyParams( fromPos, ctrlPos1, ctrlPos2, toPos, baseIdx, outToIdx );

		_t = 0.0f;
		_rawVelocity = flyable.getFlyingMoveSpeed();
		_velocity = calcVelocity( baseIdx, outToIdx, _rawVelocity );

		_airBaseIdx		= baseIdx;
		_airDistance	= distance;

		flyable.setIndexDirect( baseIdx );

		return	true;
	}


	/// <summary>
	/// Adding x and z works because flights run along one axis; a zero distance gives 1, so the
	/// flight finishes in one second.
	/// </summary>
	protected float calcVelocity( IntVector3 startIdx, IntVector3 toIdx, float speed )
	{
		int v = Mathf.Abs( toIdx.x - startIdx.x + ( toIdx.z - startIdx.z ) );

		if (v == 0) return	1.0f;

		return	speed / v;
	}


	/// <summary>
	/// _fixAirDistance counts flight-axis cells: x 2 to x 5 gives 3.
	/// </summary>
	protected void setFlyParams( Vector4 v1, Vector4 v2, Vector4 v3, Vector4 v4, IntVector3 fromIdx, IntVector3 toIdx )
	{
		if ( _bezier == null ) return;

		_bezier.setPoints( v1, v2, v3, v4 );

		_fixAirDistance = Mathf.Abs( toIdx.x - fromIdx.x + ( toIdx.z - fromIdx.z ) );
	}


	/// <summary>
	/// Checks height cells upward from idx. Bits 0, 1, 2, 3 and 5 select blocks, players, enemies,
	/// bombs and items, each ignored when isExistMine claims it. Cells without an element are
	/// skipped.
	/// </summary>
	protected bool isExist( IntVector3 idx, int height, Bit32 checkTarget )
	{
		if ( _flyable == null || _map == null ) {
			return false;
		}

		for ( int i = 0; i < height; ++i, ++idx.y ) {
			Map.MapElement elem = _map.getMapElement( idx );
			if ( elem == null ) continue;
			if ( checkTarget.isUp( 0 ) && elem.isExistBlock && !_flyable.isExistMine( idx, elem ) ) return	true;
			if ( checkTarget.isUp( 1 ) && elem.isExistPlayer && !_flyable.isExistMine( idx, elem ) ) return	true;
			if ( checkTarget.isUp( 2 ) && elem.isExistEnemies && !_flyable.isExistMine( idx, elem ) ) return	true;
			if ( checkTarget.isUp( 3 ) && elem.isExistBomb( false ) && !_flyable.isExistMine( idx, elem ) ) return	true;
			if ( checkTarget.isUp( 5 ) && elem.isExistItem && !_flyable.isExistMine( idx, elem ) ) return	true;
		}

		return	false;
	}


	protected bool isExist( int x, int y, int z, int height, Bit32 checkTarget )
	{
		return	( isExist( new IntVector3( x, y, z ), height, checkTarget ) );
	}


	/// <summary>
	/// Scans from y down to 0 and returns true at the first block; a missing element ends the scan
	/// as false.
	/// </summary>
	protected bool isExistLowerGround( int x, int y, int z )
	{
		while ( y >= 0 )
		{
			Map.MapElement mapElement = _map.getMapElement( x, y, z );
			if ( mapElement == null ) return false;
			if ( mapElement.isExistBlock ) return true;
			--y;
		}

		return	false;
	}


	protected bool isExistLowerGround( IntVector3 idx )
	{
		return	isExistLowerGround( idx.x, idx.y, idx.z );
	}
}



/*
===========================================================================
	通常状態での飛翔
===========================================================================
*/
public class ClassicFlyState : AbstractFlyState
{
	public ClassicFlyState() : base() {}


	/// <summary>
	/// Targets the cell distance cells ahead. If that cell is off the map or has no ground, the
	/// method either fails or takes the farthest grounded cell while walking back (else the next
	/// cell), marks a warp and lifts the target; otherwise it finds the landing height on that
	/// column.
	/// </summary>
	protected override bool initFlyUpInternal( Vector3 ownerPos, IntVector3 baseIdx, IntVector3 dir, int distance, bool canWarpable )
	{
		if ( flyable == null || map == null ) return	false;

		IntVector3 toIdx = baseIdx + ( dir * distance );

		// 投げきった先がステージ外 or ブロックがない
		if ( !map.isValidIndex( toIdx ) || !isExistLowerGround( toIdx ) )
		{
			if ( canWarpable == false ) return	false;

			IntVector3 t = toIdx;
			bool isOk = false;
			for ( int i = 0; i < distance; i++, t -= dir )
			{
				if ( !map.isValidIndex( t ) || !isExistLowerGround( t ) ) continue;

				isOk = true;
				toIdx = t;
				break;
			}

			// ワープ
			if ( isOk == false ) toIdx = baseIdx + dir;
			
			_isWarp = true;
			toIdx.y = toIdx.y + TO_WARP_HEIGHT_OFFSET;
		}
		else
		{
			// ブロックが存在する場合、高さを調べる
			for ( IntVector3 pos = toIdx + new IntVector3( 0, MapDef.NORMAL_BOX_INT_SIZE.y, 0 ); pos.y > 0; --pos.y )
			{
				// Scanning down from one box height above, the first cell with a block or bomb
				// directly below sets the height; if there is none, the height stays.
				if ( !isExist( pos.x, pos.y - 1, pos.z, 1, MapDef.BIT_BLOCK_AND_BOMB ) ) continue;

				toIdx.y = pos.y;
				break;
			}
		}

		// 投げた先がNG
		if ( !flyable.isEnableToIdx( toIdx ) ) return	false;

		if ( initFlyCurve( ownerPos, baseIdx, dir, toIdx, distance, Mathf.FloorToInt( distance * 0.5f ), false ) == false ) return false;

		// 離脱
		return	true;
	}


	/// <summary>
	/// Walks forward one cell and down two per pass. It stops when the step can drop onto blocks
	/// with ground under the current cell, when a block lies just below the step, or at y 0, which
	/// marks a warp. y always falls, so the loop ends.
	/// </summary>
	protected override bool initFlyDownInternal( IntVector3 baseIdx, IntVector3 dir, out IntVector3 toIdx, out bool isWarp )
	{
		toIdx = MapDef.INVALID_INDEX;
		isWarp = false;

		if ( flyable == null || map == null ) return	false;

		toIdx = baseIdx;
		isWarp = false;

		// 投げた先（ ループ：ターゲット ）
		IntVector3 tempIdx  = baseIdx;
		bool isLoopBreak = false;

		IntVector3 targetIdx = IntVector3.ZERO;
		while ( !isLoopBreak )
		{
			// 見ていく先
			targetIdx = tempIdx + dir;
			targetIdx.y -= 2;

			// 投げていく先がステージ範囲内かつブロックが存在する
			bool isFlyDown = ( map.isValidIndex( targetIdx ) || map.isValidIndex( targetIdx + IntVector3.AXIS_Y ) )
				&& ( isExist( targetIdx, flyable.height, MapDef.BIT_BLOCK_ONLY ) || isExist( targetIdx + ( IntVector3.AXIS_Y * 2 ), flyable.height, MapDef.BIT_BLOCK_ONLY ) );
			
			if ( isFlyDown
			    // 見ていく先より手前にブロックが存在
			    && isExistLowerGround( tempIdx )
			    )
			{
				toIdx = tempIdx;
				break;
			}

			// A block just below is the landing, unless the flyable cannot ride it, which fails
			// the throw.
			if ( isExist( targetIdx - IntVector3.AXIS_Y, 1, MapDef.BIT_BLOCK_ONLY ) )
			{
				// 乗っても良い場所かを判定する
				if ( !flyable.canRideable( map.getMapElement( targetIdx - IntVector3.AXIS_Y ) ) ) return	false;
				
				toIdx = targetIdx;
				
				break;
			}
			
			// 範囲外 ブロックなし = ワープ
			if ( targetIdx.y <= 0 )
			{
				isWarp = true;

				// toIdxをもとめる
				targetIdx = ( tempIdx.x == baseIdx.x && tempIdx.z == baseIdx.z ) ? tempIdx + dir : tempIdx;
				// Warp target: walks back toward the cell next to the start until isExist finds a
				// block in that column while scanning down from the start height.
				while ( targetIdx.x != ( baseIdx.x + dir.x ) || targetIdx.z != ( baseIdx.z + dir.z ) )
				{
					bool isExistGround = false;

					// 探索
					for ( int j = baseIdx.y; j >= 0; j-- )
					{
						if ( !isExist( targetIdx.x, j, targetIdx.z, flyable.height, MapDef.BIT_BLOCK_ONLY ) ) continue;
						
						isExistGround = true;
						
						break;
					}
					
					if ( isExistGround ) break;
					targetIdx -= dir;
				}
				
				toIdx = targetIdx;
				
				break;
			}

			tempIdx = targetIdx;
		}

		// 離脱
		return	true;
	}


	/// <summary>
	/// Targets the next cell along dir. If that cell is off the map or has no ground, the method
	/// fails unless warping is allowed, and then marks a warp TO_WARP_HEIGHT_OFFSET above the
	/// start. Otherwise it takes the lowest height, starting two below, where the flyable's cells
	/// are free of checkTargets.
	/// </summary>
	protected override bool initBounceInternal( IntVector3 idx, IntVector3 dir, bool canWarpable, Bit32 checkTargets )
	{
		if ( flyable == null || map == null ) return	false;
		
		IntVector3 toIdx = idx + dir;
		if ( map.isValidIndex( toIdx ) == false || isExistLowerGround( toIdx ) == false )
		{
			// マップ範囲外か地形消失している場合

			if ( canWarpable == false ) return false;

			_isWarp = true;

			toIdx.y = idx.y + TO_WARP_HEIGHT_OFFSET;
		}
		else
		{
			// マップ範囲内
			int start = Mathf.Max( toIdx.y - 2, 1 );
			for ( int y = start; y < map.mapLengthY; y++ )
			{
				if ( isExist( toIdx.x, y, toIdx.z, flyable.height, checkTargets ) )
				    { continue; }
				toIdx.y = y;

				break;
			}
		}

		Vector3 fromPos = MapUtility.indexToPos( idx );
		Vector3 ctrlPos1 = Vector3.zero;
		Vector3 ctrlPos2 = Vector3.zero;
		Vector3 toPos = MapUtility.indexToPos( toIdx );

		float d = 0;
		if ( CONSIDER_THE_HEIGHT ) {
			Vector2 fromPosH = new Vector2( fromPos.x, fromPos.z );
			Vector2 toPosH = new Vector2( toPos.x, toPos.z );
			d = ( fromPosH - toPosH ).magnitude;
		} else {
			d = ( fromPos - toPos ).magnitude;
		}
		bool isProcessing = ( fromPos.y > toPos.y );

		if ( _isWarp || isProcessing )
		{
			// Falling or warping: both control points sit a half cell forward and one box height
			// up from their ends.
			Vector3 ctrlPosVec = new Vector3( dir.x * 0.5f, MapDef.NORMAL_BOX_SIZE.y, dir.z * 0.5f );
			ctrlPos1 = fromPos + ctrlPosVec;
			ctrlPos2 = toPos + ctrlPosVec;
		}
		else
		{
			// Level or climbing: the control points sit one box height up and a third of the
			// distance in from each end.
			Vector3 heightVec = new Vector3( 0, MapDef.NORMAL_BOX_SIZE.y, 0 );
			float p = ( d != 0 ? d / 3 : 0);
			Vector3 posVec = new Vector3( p * dir.x, 0, p * dir.z );
			ctrlPos1 = fromPos + heightVec + posVec;
			ctrlPos2 = toPos + heightVec - posVec;
		}

		setFlyParams( fromPos, ctrlPos1, ctrlPos2, toPos, idx, toIdx );

		_t = 0.0f;
		_rawVelocity = flyable.getBounceMoveSpeed();
		_velocity = calcVelocity( idx, toIdx, _rawVelocity );

		_airBaseIdx		= idx;
		_airDistance	= 1;

		_moveDir = MapUtility.indexToPos( toIdx - idx );

		flyable.setIndexDirect( idx );
		flyable.setDir( dir );

		return	true;
	}


	/// <summary>
	/// Gives the height for the cell being entered, by cells already advanced. At 0 it rises by
	/// flyAddHeight, below _airDistance - 1 it keeps the height, and after that it settles onto the
	/// first block below. Distance 3: 0 rises, 1 keeps, 2 settles.
	/// </summary>
	protected override int calcHeight( IntVector3 idx, int advancedDistance, int flooredHalfDistance, bool isEven ) {
		int flyAddHeight = SingletonBase<DefineManager>.getInstance().bombDef.flyAddHeight;

		if ( advancedDistance == 0 )
		{
			return	idx.y + flyAddHeight;		// ブロックとにかく超える
		}
		else if ( advancedDistance < ( _airDistance - 1.0f ) )
		{
			return idx.y;							// 現状維持
		}

		// 現状維持するか降りるかの判定
		IntVector3 tempIdx = idx;
		while ( tempIdx.y > 0 )
		{
			Map.MapElement elem = map.getMapElement( tempIdx.x, tempIdx.y - 1, tempIdx.z );
			
			// ブロックが存在しない場合
			if ( elem == null || !elem.isExistBlock )
			{
				tempIdx.y --;
				continue;
			}

			// ブロックが目の前に存在する場合、現在のYを返す
			return		tempIdx.y;
		}

		// ブロックが見つからなかった
		return	idx.y;	// 現状維持
	}


	/// <summary>
	/// Every cell is reported as a sideways move.
	/// </summary>
	protected override MOVE_DIR getMoveDir( int advanced, int flooredHalfDist ) {
		return	MOVE_DIR.SIDE;
	}
}
