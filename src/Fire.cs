/*
 * Models one pooled fire cell of an explosion, driven by a three-state FSM: HIDE (inactive, effect
 * cleared), EXPLOSION (registered in the map and counting its time down) and WAIT_END_PARTICLE
 * (waiting for the batch effect to finish). init registers the states and runs the FSM once, put
 * loads a PutInfo and switches to EXPLOSION, and update advances the FSM each frame.
 * FireController is told whenever a fire becomes active or inactive. The static entryToMap and
 * exitFromMap write the fire into, or remove it from, a column of HEIGHT map cells.
 */
using UnityEngine;

public partial class Fire
{
	#region 定義

	/// <summary>
	/// Placement data that put copies into the fire: grid index, blast direction, burn time,
	/// invoker and chain counter.
	/// </summary>
	public struct PutInfo
	{
		public IntVector3 idx;
		public IntVector3 dir;
		public float time;
		public IInvoker invoker;
		public RenbakuCounter renbaku;
		
		public PutInfo( IntVector3 idx, IntVector3 dir, float time, IInvoker invoker, RenbakuCounter renbaku )
		{
			this.idx = idx;
			this.dir = dir;
			this.time = time;
			this.invoker = invoker;
			this.renbaku = renbaku;
		}
	}

	#endregion
	#region 定数

	/// <summary>
	/// FireCollisionController also uses EXPLOSION_TIME as the lifetime of its colliders; HEIGHT is
	/// how many stacked cells one fire covers.
	/// </summary>
	public const float EXPLOSION_TIME = 0.5f;
	public const int HEIGHT = 2;

	#endregion
	#region メンバー変数

	/// <summary>
	/// Set on entry to EXPLOSION and cleared only on entry to HIDE, so a fire whose particles are
	/// still ending is not yet puttable.
	/// </summary>
	public bool isActive;
	BatchRenderingEffectController _effCtrl;
	IHandle _effectHdl;

	Map _map;
	IntVector3 _idx = IntVector3.ZERO;
	IntVector3 _dir = IntVector3.ZERO;
	float _time;
	IInvoker _invoker;

	FireController _fireCtrl;

	FsmSystem _fsm = new FsmSystem();

	// 連爆カウンター
	RenbakuCounter _renbaku;

	#endregion
	#region プロパティ

	public IntVector3 idx { get { return _idx; } }
	public IntVector3 dir { get { return _dir; } }
	public float time { get { return _time; } }
	public IInvoker invoker { get { return _invoker; } }
	public RenbakuCounter renbaku {  get { return _renbaku; } }

	#endregion
	#region メソッド

	/// <summary>
	/// マップに破片を配置する処理
	/// </summary>
	public static void entryToMap( Map map, Fire fire, IntVector3 idx, IntVector3 dir, int height, bool isSimulate )
	{
		// ガード
		if( map == null ) { return; }
		
		// The loop climbs one cell per step from idx; height 2 starting at y 0 touches y 0 and y
		// 1, and cells the map lacks are skipped. isSimulate is passed only to blocks.
		for( int h = 0; h < height; h++, idx.y ++ )
		{
			Map.MapElement mapElement = map.getMapElement( idx );
			// ガード
			if ( mapElement == null ) { continue; }

			// 爆風の設定
			mapElement.entryExplosion( dir );

			// 炎の配置
			mapElement.tryPut( fire );

			// Blockに通知
			if ( mapElement.isExistBlock ) { mapElement.block.onHitFire( idx, dir, isSimulate ); }
			// 炎をアイテムに通知する
			if ( mapElement.isExistItem  ) { mapElement.item.onHitFire(  dir ); }
		}
	}
	
	/// <summary>
	/// マップから破片を取り出す処理
	/// </summary>
	public static void exitFromMap( Map map, Fire fire, IntVector3 idx, IntVector3 dir, int height )
	{
		// ガード
		if( map == null ) { return; }
		
		// The fire is removed only where it is still the strongest, so a fire that has since taken
		// the cell over is left in place.
		for( int h = 0; h < height; h++, idx.y ++ )
		{
			Map.MapElement mapElement = map.getMapElement( idx );
			// ガード
			if ( mapElement == null ) { continue; }

			// 爆風の削除
			mapElement.exitExplosion( dir );

			// こちらの炎が置かれていたら炎は消す
			if ( mapElement.isExistStrongestFire( fire ) ) { mapElement.removeStrongestFire(); }
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void init( Map map, FireController fireCtrl )
	{
		_map = map;
		_fireCtrl = fireCtrl;

		_fsm.init(new IFsmState[]
		          {
			new FsmState( STATE.HIDE,
			             new FsmState.Entry( entryHide ),
			             null,
			             null ),
			new FsmState( STATE.EXPLOSION, 
			             new FsmState.Entry( entryExplosion ),
			             new FsmState.Execute( executeExplosion ),
			             new FsmState.Exit( exitExplosion ) ),
			new FsmState( STATE.WAIT_END_PARTICLE,
			             new FsmState.Entry( entryWaitEndParticle ),
			             new FsmState.Execute( executeWaitEndParticle ),
			             new FsmState.Exit( exitWaitEndParticle ) ),
		});

		// Run once right away, as reset does after setState, so the fire starts in its initial
		// state before any put.
		_fsm.execute();
	}

	/// <summary>
	/// 生成
	/// </summary>
	public void create( BatchRenderingEffectController effCtrl )
	{
		_effCtrl = effCtrl;
		if( _effCtrl != null )
		{
			// The handle is kept for play, pause, stop, clear and remove on this fire's effect.
			_effectHdl = _effCtrl.create();
		}
	}
	
	/// <summary>
	/// 破棄
	/// </summary>
	public void destroy()
	{
		if( _effCtrl != null && _effectHdl != null )
		{
			_effCtrl.remove( _effectHdl );
		}
		
		_effCtrl = null;
		_effectHdl = null;
	}
	
	/// <summary>
	/// リセット
	/// </summary>
	public void reset()
	{
		_fsm.setState( STATE.HIDE );
		_fsm.execute();
	}

	public void pause()
	{
		// Inactive fires have no playing effect, so pause and resume skip them.
		if( ! isActive || _effCtrl == null ) { return; }
		
		_effCtrl.pause( _effectHdl );
	}
	
	public void resume()
	{
		if( ! isActive || _effCtrl == null ) { return; }
		
		_effCtrl.resume( _effectHdl );
	}
	
	/// <summary>
	/// 更新
	/// </summary>
	public void update()
	{
		_fsm.execute();
	}

	/// <summary>
	/// 配置可能か
	/// </summary>
	public bool isPuttable()
	{
		return ! isActive;
	}

	/// <summary>
	/// 配置
	/// </summary>
	public bool put( PutInfo emitInfo )
	{
		_time = emitInfo.time + SingletonBase<TimeAdapter>.getInstance().deltaTime;

		// 設定
		_time = emitInfo.time;
		_idx = emitInfo.idx;
		_dir = emitInfo.dir;
		_invoker = emitInfo.invoker;
		_renbaku = emitInfo.renbaku;

		// 配置後の処理
		_fsm.setState( STATE.EXPLOSION );
		// Executing at once runs the EXPLOSION entry now, so the map is updated in the same call
		// as put.
		_fsm.execute();

		// Always reports success.
		return true;
	}

	private void entryHide(FsmSystem fsm)
	{
		// 状態
		isActive = false;
		_time = 0.0f;
		_idx = IntVector3.ZERO;
		_dir = IntVector3.ZERO;
		
		// エフェクト
		if( _effCtrl != null ) {
			// The effect is stopped and then cleared.
			_effCtrl.stop( _effectHdl );
			_effCtrl.clear( _effectHdl );
		}

		if( _fireCtrl != null )
		{
			_fireCtrl.onDeactivateFire();
		}
	}

	private void entryExplosion(FsmSystem fsm)
	{
		isActive = true;
		// The effect plays at the world position of the base cell.
		if( _effCtrl != null ) { _effCtrl.play( _effectHdl, MapUtility.indexToPos( _idx ) ); }
		entryToMap( _map, this, _idx, _dir, HEIGHT, false );

		if( _fireCtrl != null ) { _fireCtrl.onActivateFire(); }
	}

	private FsmSystem.ACTION executeExplosion(FsmSystem fsm)
	{
		// Countdown example: a time of 0.5 with deltaTime 0.2 goes 0.3, 0.1, -0.1, and the fire
		// moves on during the third update.
		_time -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

		// 爆発しきったら次の状態へ
		if ( _time > 0.0f )  { return FsmSystem.ACTION.END; }

		// After next() the FSM is told to continue, so it moves on within the same execute call.
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	private void exitExplosion(FsmSystem fsm)
	{
		// The fire leaves the map when the explosion ends, while its particles may still be
		// showing.
		exitFromMap( _map, this, _idx, _dir, HEIGHT );
	}

	private void entryWaitEndParticle(FsmSystem fsm) {}

	private FsmSystem.ACTION executeWaitEndParticle(FsmSystem fsm)
	{
		if( _effCtrl != null )
		{
			// Stays in this state while the effect plays; without an effect controller it goes
			// straight to HIDE.
			if( _effCtrl.isPlaying( _effectHdl ) )
			{
				return FsmSystem.ACTION.END;
			}
		}
		
		fsm.setState( STATE.HIDE );
		return FsmSystem.ACTION.CONTINUE;
	}

	private void exitWaitEndParticle(FsmSystem fsm) {}

    /// <summary>
    /// ステート
    /// </summary>
    private struct STATE
    {
        /// <summary>
        /// String identifiers under which the states are registered in the FSM.
        /// </summary>
        public const string HIDE = "hide";
        public const string EXPLOSION = "explosion";
        public const string WAIT_END_PARTICLE = "waitEndParticle";
    }

	#endregion
}
