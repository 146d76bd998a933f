using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns a fixed pool of bombs and the models and unique effects they wear. ContentManager builds
/// it once (initBombBuffer, then create over several frames) and lends it to each battle, which
/// binds it to its map and controllers with init. Players ask for bombs through it: a put is
/// queued and takes effect at the next update, the owner hearing of it by its invoker's onPutBomb;
/// kicks, punches, lifts and attracts are tried at once.
/// </summary>
public class BombController : BattleCameraController.ITargets
{
	//--------------------------------------------------------------------------------
	// 定数
	//--------------------------------------------------------------------------------
	/// <summary>Size of the bomb pool; a put fails while every bomb is in use.</summary>
	private const int BOMB_MAX = 128;

	/// <summary>
	/// Pooled models per bomb type, indexed by Bomb.TYPE. A type whose pool is empty gets a model
	/// made on demand, destroyed again when its bomb hides.
	/// </summary>
	private static readonly int[] MODEL_CREATE_COUNTS = new int[(int)Bomb.TYPE.MAX]
	{
		64, 0, 16, 16, 8, 8, 0, 8, 8,
	};

	/// <summary>Pooled unique effects per bomb type, indexed by Bomb.TYPE.</summary>
	private const int UNIQUE_EFFECT_CREATE_COUNT = 8;

	/// <summary>Model and effect ids of the ones made on demand, not pooled.</summary>
	private const int ON_DEMAND_ID = Bomb.INVALID_ID;

	/// <summary>Creation stage of the bombs themselves; stage 1 + type builds that type's pools.</summary>
	private const int CREATE_STAGE_BOMBS = 0;
	private const int CREATE_STAGE_END = 1 + (int)Bomb.TYPE.MAX;

	//--------------------------------------------------------------------------------
	// 定義
	//--------------------------------------------------------------------------------
	/// <summary>A put asked for, taken at the next update.</summary>
	private struct PutRequest
	{
		public Bomb.ActivateInfo info;
		public Bomb.IInvoker invoker;
		public Bomb.OnPutBombCallParam param;
	}

	//--------------------------------------------------------------------------------
	// 変数
	//--------------------------------------------------------------------------------
	private Map _map;
	private Transform _root;
	private Bomb.CreateInfo _createInfo;

	private Bomb[] _bombs;
	// 未使用のモデル・固有演出 (種類ごと)
	private List<Bomb.BombModel>[] _idleModels;
	private List<Bomb.UniqueEffect>[] _idleUniEffs;

	private int _createStage = CREATE_STAGE_END;
	private int _createdCount = 0;

	private int _activeCount = 0;
	private int _lastUseBombIndex = 0;

	private List<PutRequest> _putRequests = new List<PutRequest>();
	private List<Bomb> _explosionRequests = new List<Bomb>();
	private List<Bomb> _unexplosionRequests = new List<Bomb>();

	//--------------------------------------------------------------------------------
	// プロパティ
	//--------------------------------------------------------------------------------
	/// <summary>The whole pool, active or not; null before initBombBuffer.</summary>
	public Bomb[] bombs { get { return _bombs; } }

	/// <summary>How many bombs are active now.</summary>
	public int activeCount { get { return _activeCount; } }

	/// <summary>Whether create has built the bombs and every pool.</summary>
	public bool isCreated { get { return _bombs != null && _createStage >= CREATE_STAGE_END; } }

	//--------------------------------------------------------------------------------
	// 生成・破棄
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Makes the pool's bomb objects and empty model and effect pools, under root. The bombs get
	/// their game objects in create.
	/// </summary>
	public void initBombBuffer( Bomb.CreateInfo createInfo, Transform root )
	{
		_createInfo = createInfo;
		_root = root;

		_bombs = new Bomb[BOMB_MAX];
		for( int i = 0; i < _bombs.Length; ++i ) {
			_bombs[i] = new Bomb();
		}

		int typeCount = (int)Bomb.TYPE.MAX;
		_idleModels = new List<Bomb.BombModel>[typeCount];
		_idleUniEffs = new List<Bomb.UniqueEffect>[typeCount];
		for( int t = 0; t < typeCount; ++t ) {
			_idleModels[t] = new List<Bomb.BombModel>();
			_idleUniEffs[t] = new List<Bomb.UniqueEffect>();
		}

		_createStage = CREATE_STAGE_BOMBS;
		_createdCount = 0;
		_activeCount = 0;
		_lastUseBombIndex = 0;
		clearRequests();
	}

	/// <summary>
	/// Builds the bombs' objects, then each type's models and unique effects, in stages. Once
	/// Time.realtimeSinceStartup reaches timeLimit it returns; the next call goes on where this one
	/// stopped. Keep calling until isCreated.
	/// </summary>
	public void create( Bomb.CreateInfo createInfo, float timeLimit )
	{
		if( _bombs == null ) { return; }
		_createInfo = createInfo;

		while( _createStage < CREATE_STAGE_END ) {
			if( _createStage == CREATE_STAGE_BOMBS ) {
				for( ; _createdCount < _bombs.Length; ) {
					_bombs[_createdCount].create( createInfo, _root );
					++_createdCount;
					if( Time.realtimeSinceStartup >= timeLimit ) { return; }
				}
			}
			else {
				Bomb.TYPE type = (Bomb.TYPE)( _createStage - 1 );
				int modelCount = MODEL_CREATE_COUNTS[(int)type];
				int total = modelCount + UNIQUE_EFFECT_CREATE_COUNT;
				for( ; _createdCount < total; ) {
					if( _createdCount < modelCount ) {
						Bomb.BombModel model = createModel( type, _createdCount );
						if( model == null ) { _createdCount = modelCount; continue; }
						_idleModels[(int)type].Add( model );
					}
					else {
						Bomb.UniqueEffect uniEff = createUniqueEffect( type, _createdCount - modelCount );
						if( uniEff == null ) { break; }
						_idleUniEffs[(int)type].Add( uniEff );
					}
					++_createdCount;
					if( Time.realtimeSinceStartup >= timeLimit ) { return; }
				}
			}

			++_createStage;
			_createdCount = 0;
		}
	}

	/// <summary>Destroys the bombs, with the models they wear, and the pools; create must start over.</summary>
	public void destroy()
	{
		if( _bombs != null ) {
			for( int i = 0; i < _bombs.Length; ++i ) {
				_bombs[i].destroy();
			}
			_bombs = null;
		}

		if( _idleModels != null ) {
			for( int t = 0; t < _idleModels.Length; ++t ) {
				foreach( Bomb.BombModel model in _idleModels[t] ) { model.destroy(); }
			}
			_idleModels = null;
		}
		if( _idleUniEffs != null ) {
			for( int t = 0; t < _idleUniEffs.Length; ++t ) {
				foreach( Bomb.UniqueEffect uniEff in _idleUniEffs[t] ) { uniEff.destroy(); }
			}
			_idleUniEffs = null;
		}

		Bomb.destroyTmp();
		_map = null;
		_createStage = CREATE_STAGE_END;
		_createdCount = 0;
		_activeCount = 0;
		clearRequests();
	}

	/// <summary>Moves the pool under root: the bombs, and the models and effects not in use.</summary>
	public void setBombRoot( Transform root )
	{
		_root = root;
		if( _bombs != null ) {
			for( int i = 0; i < _bombs.Length; ++i ) {
				_bombs[i].setParent( root );
			}
		}
		if( _idleModels != null ) {
			for( int t = 0; t < _idleModels.Length; ++t ) {
				foreach( Bomb.BombModel model in _idleModels[t] ) { model.setParent( root ); }
			}
		}
		if( _idleUniEffs != null ) {
			for( int t = 0; t < _idleUniEffs.Length; ++t ) {
				foreach( Bomb.UniqueEffect uniEff in _idleUniEffs[t] ) { uniEff.setParent( root ); }
			}
		}
	}

	//--------------------------------------------------------------------------------
	// バトル
	//--------------------------------------------------------------------------------
	/// <summary>Binds every bomb to this battle's map and controllers; each starts hidden.</summary>
	public void init( bool isClassic, Map map, PlayerController player, EnemyController enemy, FireController fire, InstantController instant, BattleCameraController battleCamera )
	{
		_map = map;
		Bomb.initTmp();
		if( _bombs != null ) {
			for( int i = 0; i < _bombs.Length; ++i ) {
				_bombs[i].init( i, isClassic, this, map, player, enemy, fire, instant, battleCamera );
			}
		}
		_activeCount = 0;
		clearRequests();
	}

	/// <summary>Starts a battle (or a round) with no bomb out and nothing asked for.</summary>
	public void setupBattle()
	{
		_activeCount = 0;
		_lastUseBombIndex = 0;
		clearRequests();
	}

	/// <summary>Hides every bomb and forgets the requests.</summary>
	public void resetAll()
	{
		if( _bombs != null ) {
			for( int i = 0; i < _bombs.Length; ++i ) {
				_bombs[i].reset();
			}
		}
		_activeCount = 0;
		_lastUseBombIndex = 0;
		clearRequests();
	}

	/// <summary>Gives every bomb what the boss robot's attacks hit.</summary>
	public void setupBossRobotBattle( PlayerController player, BossRobotDefData bossRobotDef )
	{
		if( _bombs == null ) { return; }
		for( int i = 0; i < _bombs.Length; ++i ) {
			_bombs[i].setupBossRobotBattle( bossRobotDef );
		}
	}

	public void resetBossRobotBattle()
	{
		if( _bombs == null ) { return; }
		for( int i = 0; i < _bombs.Length; ++i ) {
			_bombs[i].resetBossRobotBattle();
		}
	}

	/// <summary>Takes the queued puts, then the queued detonations and duds, then runs the active bombs.</summary>
	public void update()
	{
		if( _bombs == null ) { return; }

		for( int i = 0; i < _putRequests.Count; ++i ) {
			put( _putRequests[i] );
		}
		_putRequests.Clear();

		for( int i = 0; i < _explosionRequests.Count; ++i ) {
			Bomb bomb = _explosionRequests[i];
			if( bomb != null && bomb.isActive ) { bomb.explosion( false ); }
		}
		_explosionRequests.Clear();

		for( int i = 0; i < _unexplosionRequests.Count; ++i ) {
			Bomb bomb = _unexplosionRequests[i];
			if( bomb != null && bomb.isActive ) { bomb.unexploded( false ); }
		}
		_unexplosionRequests.Clear();

		for( int i = 0; i < _bombs.Length; ++i ) {
			Bomb bomb = _bombs[i];
			if( bomb.isActive ) { bomb.update(); }
		}
	}

	public void pause()
	{
		if( _bombs == null ) { return; }
		for( int i = 0; i < _bombs.Length; ++i ) {
			_bombs[i].pause();
		}
	}

	public void resume()
	{
		if( _bombs == null ) { return; }
		for( int i = 0; i < _bombs.Length; ++i ) {
			_bombs[i].resume();
		}
	}

	/// <summary>
	/// BattleCameraController.ITargets: writes the positions of the bombs in the map from
	/// startIndex on, until targets is full, and returns how many it wrote.
	/// </summary>
	public int getCameraTargets( ref Vector3[] targets, int startIndex )
	{
		if( _bombs == null || targets == null ) { return 0; }
		int count = 0;
		for( int i = 0; i < _bombs.Length; ++i ) {
			Bomb bomb = _bombs[i];
			if( !bomb.isExistInMap ) { continue; }
			int targetIndex = startIndex + count;
			if( !targets.isValidIndex( targetIndex ) ) { break; }
			targets[targetIndex] = bomb.pos;
			++count;
		}
		return count;
	}

	/// <summary>The bomb with this id (its pool index), or null.</summary>
	public Bomb getBomb( int id )
	{
		if( _bombs == null || !_bombs.isValidIndex( id ) ) { return null; }
		return _bombs[id];
	}

	//--------------------------------------------------------------------------------
	// 要求
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Asks for a bomb at info.idx. At the next update it is put if a bomb is free and the cell is
	/// in the map with no block and no bomb; then invoker.onPutBomb tells its id. A refused put
	/// tells nothing.
	/// </summary>
	public void putBombRequest( Bomb.ActivateInfo info, Bomb.IInvoker invoker, Bomb.OnPutBombCallParam param )
	{
		_putRequests.Add( new PutRequest() { info = info, invoker = invoker, param = param } );
	}

	/// <summary>Asks the bomb to go off at the next update.</summary>
	public void explosionRequest( Bomb bomb )
	{
		if( bomb == null ) { return; }
		_explosionRequests.Add( bomb );
	}

	/// <summary>Asks the bomb to fizzle out (a dud) at the next update.</summary>
	public void unexplosionRequest( Bomb bomb )
	{
		if( bomb == null ) { return; }
		_unexplosionRequests.Add( bomb );
	}

	/// <summary>Kicks the bomb along dir; on success the kicker hears onKickBomb.</summary>
	public bool kickBombRequest( Bomb bomb, IntVector3 dir, Bomb.IBombOperator op, Player.SKILL_TYPE skillType )
	{
		if( bomb == null || !bomb.isActive ) { return false; }
		if( !bomb.kick( dir, getPlayerIndex( op ), skillType ) ) { return false; }
		if( op != null ) { op.onKickBomb(); }
		return true;
	}

	/// <summary>Punches the bomb away along dir; on success the puncher hears onPunchBomb.</summary>
	public bool punchBombRequest( Bomb bomb, IntVector3 dir, Bomb.IBombOperator op, Player.SKILL_TYPE skillType )
	{
		if( bomb == null || !bomb.isActive ) { return false; }
		if( !bomb.punch( dir, getPlayerIndex( op ), skillType ) ) { return false; }
		if( op != null ) { op.onPunchBomb(); }
		return true;
	}

	/// <summary>
	/// Lifts the bomb onto parent (only its owner can); on success the lifter hears onLiftBomb
	/// with it. When the lift ends the bomb comes back under the pool's root (onEndLift).
	/// </summary>
	public bool liftBombRequest( Bomb bomb, Transform parent, Bomb.IBombOperator op, Player.SKILL_TYPE skillType )
	{
		if( bomb == null || !bomb.isActive ) { return false; }
		if( !bomb.lift( getPlayerIndex( op ), parent, skillType ) ) { return false; }
		if( op != null ) { op.onLiftBomb( bomb ); }
		return true;
	}

	/// <summary>Pulls the bomb as param says; on success the puller, if any, hears onAttractBomb.</summary>
	public bool attractBombRequest( Bomb bomb, Bomb.AttractRequestParam param, Bomb.IBombOperator op )
	{
		if( bomb == null || !bomb.isActive ) { return false; }
		if( !bomb.attract( param ) ) { return false; }
		if( op != null ) { op.onAttractBomb(); }
		return true;
	}

	/// <summary>
	/// Activates a free bomb straight into a hold on parent (a revenge cart's load), with no map
	/// cell. invoker.onDirectLiftBomb tells its id. Returns the bomb, or null.
	/// </summary>
	public Bomb directLiftBomb( Bomb.ActivateInfo info, Bomb.IInvoker invoker, Transform parent )
	{
		Bomb bomb = findFreeBomb();
		if( bomb == null || !Bomb.isValidBombType( info.type ) ) { return null; }

		Bomb.BombModel model = lendModel( info.dispType );
		Bomb.UniqueEffect uniEff = lendUniqueEffect( info.type );
		if( !bomb.directLift( info, invoker, model, uniEff, parent ) ) {
			onHideBomb( model, uniEff );
			return null;
		}
		if( invoker != null ) { invoker.onDirectLiftBomb( bomb.id ); }
		return bomb;
	}

	//--------------------------------------------------------------------------------
	// Bombからの通知
	//--------------------------------------------------------------------------------
	public void onActivateBomb()
	{
		++_activeCount;
	}

	/// <summary>Every hide reports here, also of bombs that were not active, so the count stops at zero.</summary>
	public void onDeactivateBomb()
	{
		if( _activeCount > 0 ) { --_activeCount; }
	}

	/// <summary>A lifted bomb is let go (thrown, dropped...): it comes back under the pool's root, where it is.</summary>
	public void onEndLift( Bomb bomb )
	{
		if( bomb == null ) { return; }
		bomb.setParent( _root );
	}

	/// <summary>A hidden bomb gives back what it wore: pooled ones go back to the pool, the others are destroyed.</summary>
	public void onHideBomb( Bomb.BombModel model, Bomb.UniqueEffect uniEff )
	{
		if( model != null ) {
			if( model.id == ON_DEMAND_ID || _idleModels == null || !_idleModels.isValidIndex( (int)model.type ) ) {
				model.destroy();
			}
			else {
				model.setActive( false );
				model.setParent( _root );
				_idleModels[(int)model.type].Add( model );
			}
		}
		if( uniEff != null ) {
			if( uniEff.id == ON_DEMAND_ID || _idleUniEffs == null || !_idleUniEffs.isValidIndex( (int)uniEff.type ) ) {
				uniEff.destroy();
			}
			else {
				uniEff.stop();
				uniEff.setActive( false );
				uniEff.setParent( _root );
				_idleUniEffs[(int)uniEff.type].Add( uniEff );
			}
		}
	}

	//--------------------------------------------------------------------------------
	// 内部
	//--------------------------------------------------------------------------------
	private void put( PutRequest req )
	{
		if( !Bomb.isValidBombType( req.info.type ) || !isPuttable( req.info.idx ) ) { return; }
		Bomb bomb = findFreeBomb();
		if( bomb == null ) { return; }

		Bomb.BombModel model = lendModel( req.info.dispType );
		Bomb.UniqueEffect uniEff = lendUniqueEffect( req.info.type );
		if( !bomb.put( req.info, req.invoker, model, uniEff ) ) {
			onHideBomb( model, uniEff );
			return;
		}
		if( req.invoker != null ) { req.invoker.onPutBomb( bomb.id, req.param ); }
	}

	// 置く場所: 高さ分のマスがマップ内で、ブロックもボムもないこと
	private bool isPuttable( IntVector3 idx )
	{
		if( _map == null ) { return false; }
		for( int i = 0; i < Bomb.HEIGHT; ++i, ++idx.y ) {
			Map.MapElement elem = _map.getMapElement( idx );
			if( elem == null || elem.isExistBlock || elem.isExistBomb( true ) ) { return false; }
		}
		return true;
	}

	// 使われていないボムを前回の続きから探す
	private Bomb findFreeBomb()
	{
		if( _bombs == null ) { return null; }
		for( int i = 0; i < _bombs.Length; ++i ) {
			int index = ( _lastUseBombIndex + i ) % _bombs.Length;
			if( _bombs[index].isActive ) { continue; }
			_lastUseBombIndex = ( index + 1 ) % _bombs.Length;
			return _bombs[index];
		}
		return null;
	}

	private Bomb.BombModel lendModel( Bomb.TYPE type )
	{
		if( _idleModels == null || !_idleModels.isValidIndex( (int)type ) ) { return null; }
		List<Bomb.BombModel> pool = _idleModels[(int)type];
		Bomb.BombModel model = null;
		if( pool.Count > 0 ) {
			model = pool[pool.Count - 1];
			pool.RemoveAt( pool.Count - 1 );
		}
		else {
			model = createModel( type, ON_DEMAND_ID );
		}
		if( model != null ) { model.setActive( true ); }
		return model;
	}

	private Bomb.UniqueEffect lendUniqueEffect( Bomb.TYPE type )
	{
		if( _idleUniEffs == null || !_idleUniEffs.isValidIndex( (int)type ) ) { return null; }
		List<Bomb.UniqueEffect> pool = _idleUniEffs[(int)type];
		if( pool.Count > 0 ) {
			Bomb.UniqueEffect uniEff = pool[pool.Count - 1];
			pool.RemoveAt( pool.Count - 1 );
			return uniEff;
		}
		return createUniqueEffect( type, ON_DEMAND_ID );
	}

	// 種類のモデルを作る (プレハブがなければnull)
	private Bomb.BombModel createModel( Bomb.TYPE type, int id )
	{
		GameObject prefab = getPrefabs( type ).modelPrefab;
		if( prefab == null ) { return null; }
		GameObject go = Object.Instantiate( prefab );
		Bomb.BombModel model = new Bomb.BombModel( type, id, go );
		model.setParent( _root );
		model.setActive( false );
		return model;
	}

	// 種類の固有演出を作る (プレハブがなければnull)
	private Bomb.UniqueEffect createUniqueEffect( Bomb.TYPE type, int id )
	{
		Bomb.CreateInfo.Prefabs prefabs = getPrefabs( type );
		if( prefabs.effPrefab == null ) { return null; }
		GameObject go = Object.Instantiate( prefabs.effPrefab );
		Effect eff = go.GetComponent<Effect>();
		if( eff == null ) {
			Object.Destroy( go );
			return null;
		}
		Bomb.UniqueEffect uniEff = new Bomb.UniqueEffect( type, id, eff, prefabs.isTrackingEff );
		uniEff.setParent( _root );
		uniEff.stop();
		uniEff.setActive( false );
		return uniEff;
	}

	private Bomb.CreateInfo.Prefabs getPrefabs( Bomb.TYPE type )
	{
		if( _createInfo.prefabs == null || !_createInfo.prefabs.isValidIndex( (int)type ) ) {
			return new Bomb.CreateInfo.Prefabs();
		}
		return _createInfo.prefabs[(int)type];
	}

	private static int getPlayerIndex( Bomb.IBombOperator op )
	{
		return ( op != null ) ? op.playerIndex : Bomb.INVALID_ID;
	}

	private void clearRequests()
	{
		_putRequests.Clear();
		_explosionRequests.Clear();
		_unexplosionRequests.Clear();
	}
}
