using UnityEngine;

/// <summary>
/// The battle map: a grid of cells the size of the map data, indexed by IntVector3. x and z are
/// whole units, y counts half units (MapUtility.posToIndex), so a normal block fills two cells in
/// height. Each cell is a MapElement that records what stands in it; the units, blocks, bombs,
/// items and fires enter and leave the cells themselves.
/// </summary>
public class Map
{
	//--------------------------------------------------------------------------------
	// 変数
	//--------------------------------------------------------------------------------
	private MapElement[] _elements = null;
	private int _lengthX = 0;
	private int _lengthY = 0;
	private int _lengthZ = 0;
	private Vector3 _center = Vector3.zero;

	//--------------------------------------------------------------------------------
	// プロパティ
	//--------------------------------------------------------------------------------
	/// <summary>Cells along x.</summary>
	public int mapLengthX { get { return _lengthX; } }
	/// <summary>Cells along y (half units).</summary>
	public int mapLengthY { get { return _lengthY; } }
	/// <summary>Cells along z.</summary>
	public int mapLengthZ { get { return _lengthZ; } }
	/// <summary>The world position halfway between the first and the last cell.</summary>
	public Vector3 center { get { return _center; } }

	//--------------------------------------------------------------------------------
	// メソッド
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Makes an empty cell for every index of the map data's size. Without data the map has no
	/// cells, and every index is outside it.
	/// </summary>
	public void init( RuntimeMapData mapData )
	{
		IntVector3 size = ( mapData != null ) ? mapData.mapSize : IntVector3.ZERO;
		_lengthX = Mathf.Max( size.x, 0 );
		_lengthY = Mathf.Max( size.y, 0 );
		_lengthZ = Mathf.Max( size.z, 0 );

		_elements = new MapElement[ _lengthX * _lengthY * _lengthZ ];
		for( int i = 0; i < _elements.Length; ++i ) {
			_elements[i] = new MapElement();
		}

		_center = ( _elements.Length > 0 ) ? MapUtility.indexToPos( size - IntVector3.ONE ) * 0.5f : Vector3.zero;
	}

	/// <summary>Drops every cell; getMapElement then finds nothing until the next init.</summary>
	public void destroy()
	{
		_elements = null;
		_lengthX = 0;
		_lengthY = 0;
		_lengthZ = 0;
		_center = Vector3.zero;
	}

	/// <summary>Empties every cell, keeping the size, so that a new round builds the stage again.</summary>
	public void clear()
	{
		if( _elements == null ) { return; }
		for( int i = 0; i < _elements.Length; ++i ) {
			_elements[i].clear();
		}
	}

	/// <summary>Whether the index lies in the map.</summary>
	public bool isValidIndex( IntVector3 idx )
	{
		return isValidIndex( idx.x, idx.y, idx.z );
	}

	/// <summary>The cell at idx, or null outside the map.</summary>
	public MapElement getMapElement( IntVector3 idx )
	{
		return getMapElement( idx.x, idx.y, idx.z );
	}

	/// <summary>The cell at (x, y, z), or null outside the map.</summary>
	public MapElement getMapElement( int x, int y, int z )
	{
		if( _elements == null || !isValidIndex( x, y, z ) ) { return null; }
		return _elements[ ( y * _lengthZ + z ) * _lengthX + x ];
	}

	/// <summary>Whether the index (x, y, z) lies in the map.</summary>
	public bool isValidIndex( int x, int y, int z )
	{
		return x >= 0 && x < _lengthX
			&& y >= 0 && y < _lengthY
			&& z >= 0 && z < _lengthZ;
	}

	//--------------------------------------------------------------------------------
	// MapElement
	//--------------------------------------------------------------------------------
	/// <summary>
	/// One cell. It holds at most one block, one bomb and one item, and the fire that decides the
	/// cell's explosion, and keeps bits for the units and field areas in it: players (0 to 7) and
	/// escort targets (from bit 8) share one word, enemies and instants have their own.
	/// </summary>
	public class MapElement
	{
		//--------------------------------------------------
		// 定義
		//--------------------------------------------------
		/// <summary>What a cell can hold; the values serve as bit indexes in check masks.</summary>
		public enum OBJ_TYPE
		{
			BLOCK,
			PLAYER,
			ENEMIES,
			BOMB,
			EXPLOSION,
			ITEM,
		}

		/// <summary>Players take the low bits of the unit word; escort targets start above them.</summary>
		private const int PLAYER_BIT_COUNT = 8;
		private static readonly Bit32 PLAYER_BITS = new Bit32( 0, PLAYER_BIT_COUNT - 1 );

		//--------------------------------------------------
		// 変数
		//--------------------------------------------------
		private Block _block = null;
		private Bomb _bomb = null;
		private Item _item = null;
		private Fire _strongestFire = null;
		private Bit32 _unitBits = new Bit32();
		private Bit32 _enemyBits = new Bit32();
		private Bit32 _instantBits = new Bit32();
		private int _explosionCount = 0;
		private int _groundZeroCount = 0;
		private IntVector3 _threatDir = IntVector3.ZERO;
		private bool _isPressed = false;
		private bool _isScheduledFallBlock = false;
		private InfluenceMap.Node _imNode = null;

		//--------------------------------------------------
		// プロパティ
		//--------------------------------------------------
		public Block block { get { return _block; } }
		public Bomb bomb { get { return _bomb; } }
		public Item item { get { return _item; } }
		/// <summary>The fire whose explosion counts here: the one with the most time left when placed.</summary>
		public Fire strongestFire { get { return _strongestFire; } }
		public InfluenceMap.Node imNode { get { return _imNode; } }

		public bool isExistBlock { get { return _block != null; } }
		public bool isExistItem { get { return _item != null; } }
		/// <summary>An item is here and shown (items hidden in a block are not).</summary>
		public bool isDispItem { get { return _item != null && _item.isVisible; } }
		public bool isExistIMNode { get { return _imNode != null; } }

		/// <summary>The players here, bit = player index.</summary>
		public Bit32 playerBits { get { return Bit32.and( _unitBits, PLAYER_BITS ); } }
		public bool isExistPlayer { get { return playerBits.isUpAnyBit(); } }
		/// <summary>The escort targets here, at bit 8 + id (MapUtility.convToEscortTargetIndexBits shifts them down).</summary>
		public Bit32 escortTargetBits { get { Bit32 bits = _unitBits; bits.drop( PLAYER_BITS ); return bits; } }
		public bool isExistEscortTargets { get { return escortTargetBits.isUpAnyBit(); } }
		/// <summary>The enemies here, bit = enemy id.</summary>
		public Bit32 enemyBits { get { return _enemyBits; } }
		public bool isExistEnemies { get { return _enemyBits.isUpAnyBit(); } }
		/// <summary>The field areas (instants) covering this cell, bit = instant index.</summary>
		public Bit32 instantBits { get { return _instantBits; } }

		/// <summary>A fire is burning here.</summary>
		public bool isExplosion { get { return _explosionCount > 0; } }
		/// <summary>An explosion's center fire (no direction) is burning here.</summary>
		public bool isGroundZero { get { return _groundZeroCount > 0; } }
		/// <summary>Where the last enemy or fire came in with; zero when none is here or it had no direction.</summary>
		public IntVector3 threatDir { get { return _threatDir; } }

		/// <summary>A pressure block has crushed this cell; it stays so until clear.</summary>
		public bool isPressed { get { return _isPressed; } }
		/// <summary>A block above is going to fall through this cell.</summary>
		public bool isScheduledFallBlock { get { return _isScheduledFallBlock; } }

		//--------------------------------------------------
		// メソッド
		//--------------------------------------------------
		/// <summary>Back to an empty cell.</summary>
		public void clear()
		{
			_block = null;
			_bomb = null;
			_item = null;
			_strongestFire = null;
			_unitBits.clear();
			_enemyBits.clear();
			_instantBits.clear();
			_explosionCount = 0;
			_groundZeroCount = 0;
			_threatDir = IntVector3.ZERO;
			_isPressed = false;
			_isScheduledFallBlock = false;
			_imNode = null;
		}

		//--- ブロック・ボム・アイテム ---
		public void put( Block block ) { _block = block; }
		public void put( Bomb bomb ) { _bomb = bomb; }
		public void put( Item item ) { _item = item; }
		public void removeBlock() { _block = null; }
		public void removeBomb() { _bomb = null; }
		public void removeItem() { _item = null; }

		public bool isExist( Block block ) { return block != null && _block == block; }
		public bool isExist( Bomb bomb ) { return bomb != null && _bomb == bomb; }
		public bool isExist( Item item ) { return item != null && _item == item; }
		public bool isExist( InfluenceMap.Node node ) { return node != null && _imNode == node; }

		/// <summary>
		/// Whether a bomb is here. A phantom bomb counts only when isIncludePhantom is set: the
		/// other bombs, items and players' checks pass it with false.
		/// </summary>
		public bool isExistBomb( bool isIncludePhantom = true )
		{
			if( _bomb == null ) { return false; }
			return isIncludePhantom || !_bomb.isPhantom;
		}

		/// <summary>Marks the cell crushed by a pressure block.</summary>
		public void press() { _isPressed = true; }

		public void setScheduledFallBlock( bool isScheduled ) { _isScheduledFallBlock = isScheduled; }

		public void setIMNode( InfluenceMap.Node node ) { _imNode = node; }

		//--- プレイヤー・護衛対象 ---
		/// <summary>Registers the player (index 0 to 7) in this cell.</summary>
		public void entryPlayer( int playerIndex ) { _unitBits.up( playerIndex ); }
		public void exitPlayer( int playerIndex ) { _unitBits.drop( playerIndex ); }
		/// <summary>Whether the player with this index is here.</summary>
		public bool isExist( int playerIndex ) { return playerIndex >= 0 && playerIndex < PLAYER_BIT_COUNT && _unitBits.isUp( playerIndex ); }
		/// <summary>Whether any of the given players is here.</summary>
		public bool isExist( Bit32 playerBits ) { return playerBits.isUpAnyBit( this.playerBits ); }

		public void entryEscortTarget( int escortTargetId ) { _unitBits.up( PLAYER_BIT_COUNT + escortTargetId ); }
		public void exitEscortTarget( int escortTargetId ) { _unitBits.drop( PLAYER_BIT_COUNT + escortTargetId ); }

		//--- 敵 ---
		/// <summary>Registers the enemy; its direction becomes the cell's threat direction.</summary>
		public void entryEnemy( int enemyId, IntVector3 dir )
		{
			_enemyBits.up( enemyId );
			_threatDir = dir;
		}

		public void exitEnemy( int enemyId, IntVector3 dir )
		{
			_enemyBits.drop( enemyId );
			updateThreatDir();
		}

		public bool isExistEnemy( int enemyId ) { return _enemyBits.isUp( enemyId ); }
		/// <summary>Whether any of the given enemies is here.</summary>
		public bool isExistEnemy( Bit32 enemyBits ) { return _enemyBits.isUpAnyBit( enemyBits ); }

		//--- インスタント ---
		public void entryInstant( int instantIndex ) { _instantBits.up( instantIndex ); }
		public void exitInstant( int instantIndex ) { _instantBits.drop( instantIndex ); }
		public bool isExistAnyInstant() { return _instantBits.isUpAnyBit(); }

		//--- 爆風 ---
		/// <summary>
		/// Counts one more fire burning here; a fire without direction is an explosion's center.
		/// Its direction becomes the cell's threat direction.
		/// </summary>
		public void entryExplosion( IntVector3 dir )
		{
			++_explosionCount;
			if( dir == IntVector3.ZERO ) { ++_groundZeroCount; }
			_threatDir = dir;
		}

		public void exitExplosion( IntVector3 dir )
		{
			if( _explosionCount > 0 ) { --_explosionCount; }
			if( dir == IntVector3.ZERO && _groundZeroCount > 0 ) { --_groundZeroCount; }
			updateThreatDir();
		}

		/// <summary>The fire takes the cell over unless the one there has more time left.</summary>
		public void tryPut( Fire fire )
		{
			if( fire == null ) { return; }
			if( _strongestFire == null || !_strongestFire.isActive || fire.time >= _strongestFire.time ) {
				_strongestFire = fire;
			}
		}

		public bool isExistStrongestFire( Fire fire ) { return fire != null && _strongestFire == fire; }
		public void removeStrongestFire() { _strongestFire = null; }

		// 脅威がなくなれば方向も消す
		private void updateThreatDir()
		{
			if( !isExistEnemies && !isExplosion ) {
				_threatDir = IntVector3.ZERO;
			}
		}
	}
}
