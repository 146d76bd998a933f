/*
 * Holds the map data the game reads at run time: per-type resource metadata, every block with its
 * grid index, direction, item and resource type, camera areas, start points for the player,
 * enemies, escort targets and the boss, the goal point and escort goal areas, item masks and
 * counts, and statue indices. Every field is serialized and has only a getter, so nothing in this
 * class changes the data once the asset is loaded. Array getters return the stored instances
 * rather than copies. Positions are IntVector3 grid indices, except the escort goal effect
 * positions and scales, which are Vector3.
 */
using UnityEngine;

/// <summary>
/// ゲーム実行時用のマップ情報データ
/// </summary>
public class RuntimeMapData : ScriptableObject
{
	//--------------------------------------------------
	/// <summary>
	/// 種類ごとの情報  
	/// </summary>
	[System.Serializable]
	public struct ResourceTypeMetaData
	{
		// リソースタイプ
		public MapResourceData.ResourceTypeHandle	resourceTypeHandle;
		
		// ソート順
		public int		sortOrder;
		
		// データ数
		public int		dataCnt;
		
		// マップリソースでののインデックス
		public int		mapResourceDataIndex;
		
		// ブロックコモンでののインデックス
		public int		blockCommonDataIndex;
	}
	//--------------------------------------------------
	/// <summary>
	/// ブロックごとの情報  
	/// index は母体のブロックアセットのindex
	/// itemType は表示内容
	/// direction は母体の向き
	/// isItemExclude はアイテムに影響をうけないかどうか
	/// </summary>
	[System.Serializable]
	public struct BlockData
	{
		public	IntVector3						index				;
		public	IntVector3[]					children			;
		public	ItemTypedef.TYPE				itemType			;
		public	MapDef.DIR						direction			;
		public	bool							isItemExclude		;
		public	bool							isDispScopeByRidden	;
		public	bool							isRandom			;
		public	bool							isDynamicUpdate		;
		/// <summary>
		/// Like any ResourceTypeHandle, a zero-initialised value has index 0 and isStatue false,
		/// which isValid accepts, so a block left at its default reads as PRESSURE rather than as
		/// invalid.
		/// </summary>
		public	MapResourceData.ResourceTypeHandle	resourceTypeHandle	;
		public float							enemyGateSpawnInterval;
		public	string							enemyGateEnemyName;
		public	bool							isShaftExtend;
		public	IntVector3[]					moveFloorRoutes;
	}
	//----------------------------------------
	/// <summary>
	/// エリアごとの情報  
	/// </summary>
	[System.Serializable]
	public struct AreaData
	{
		public	IntVector3[]					camTargets		;	// 複数　
		public	IntVector3						minIndex		;	// カメラが動く限界値はここ　
		public	IntVector3						maxIndex		;	// カメラが動く限界値はここ
	}
	//--------------------------------------------------
	/// <summary>
	/// プレイヤー開始位置情報  
	/// </summary>
	[System.Serializable]
	public struct PlayerStartPointData
	{
		public	IntVector3						index			;	// 開始位置インデックス番号
		public	MapDef.DIR						direction		;	// マップ上の向き
	}
	/// <summary>
	/// エネミー開始位置情報  
	/// </summary>
	[System.Serializable]
	public struct EnemyStartPointData
	{
		public	string							name			;	// エネミー名
		public	IntVector3						index			;	// 開始位置インデックス番号
		public	MapDef.DIR						direction		;	// マップ上の向き
	}
	/// <summary>
	/// 護送対象開始位置情報  
	/// </summary>
	[System.Serializable]
	public struct EscortTargetStartPointData
	{
		public	IntVector3						index			;	// 開始位置インデックス番号
		public	MapDef.DIR						direction		;	// マップ上の向き
	}
	/// <summary>
	/// ボス開始位置データ
	/// </summary>
	[System.Serializable]
	public struct BossStartPointData
	{
		public	IntVector3						index			;	// 開始位置インデックス番号
		public	MapDef.DIR						direction		;	// マップ上の向き
	}
	//--------------------------------------------------
	/// <summary>
	/// 護送対象ゴールエリア情報
	/// </summary>
	[System.Serializable]
	public struct EscortTargetGoalAreaData
	{
		public	IntVector3						minIndex		;	/** エリアの最小インデックス	*/
		public	IntVector3						maxIndex		;	/** エリアの最大インデックス	*/
		public	EscortTargetGoalAreaEffectData[]	effectDatas	;	/** エフェクトデータ			*/
	}
	/// <summary>
	/// 護送対象ゴールエリアエフェクトデータ
	/// </summary>
	[System.Serializable]
	public struct EscortTargetGoalAreaEffectData
	{
		public	Vector3	pos		;	/** ポジション			*/
		public	Vector3	scale	;	/** スケール			*/
	}
	/// <summary>
	/// Pairs an item type with a uint count for the absItemCounts array; being unsigned, a count
	/// cannot be negative.
	/// </summary>
	[System.Serializable]
	public class AbsItemCountPair:InspectorSerializeUtility.AbstractKeyValuePair<ItemTypedef.TYPE, uint>
	{
	}
	//--------------------------------------------------
	// フィールド変数
	//--------------------------------------------------
	[SerializeField]
	private	string							_mapResourcePackName = string.Empty;
	[SerializeField]
	private	string							_mapResourceFileName = string.Empty;	// マップ専用のBP用の名前
	[SerializeField]
	private	ResourceTypeMetaData[]			_resourceTypeMetaDatas;
	[SerializeField]
	private	BlockData[]						_blocks;
	/// <summary>
	/// Kept as its own serialized value; nothing in this class derives it from _blocks or their
	/// isDynamicUpdate flags.
	/// </summary>
	[SerializeField]
	private	int								_dynamicBlockCnt;
	
	/// <summary>
	/// Stays IntVector3.ZERO unless the asset data sets a size.
	/// </summary>
	[SerializeField]
	private	IntVector3						_mapSize = IntVector3.ZERO;
	
	[SerializeField]
	private	AreaData[]						_camTargetAreas;
	
	[SerializeField]
	private EscortTargetGoalAreaData[]		_escortGoalAreas;
	
	[SerializeField]
	private	PlayerStartPointData[]			_playerStartPointDatas;

	[SerializeField]
	private	EnemyStartPointData[]			_enemyStartPointDatas;

	[SerializeField]
	private string[]						_useEnemyList;

	/// <summary>
	/// A single value rather than an array, so a map holds at most one boss start point.
	/// </summary>
	[SerializeField]
	private	BossStartPointData				_bossStartPoint;

	/// <summary>
	/// Starts as MapDef.INVALID_INDEX, so a map whose data never sets a goal reports that value
	/// from goalPoint.
	/// </summary>
	[SerializeField]
	private	IntVector3						_goalPoint						= MapDef.INVALID_INDEX;

	[SerializeField]
	private	EscortTargetStartPointData[] 	_escortTargetStartPointDatas;

	/// <summary>
	/// Both masks start as fresh Bit32 instances rather than null.
	/// </summary>
	[SerializeField]
	private	Bit32							_itemMask						= new Bit32();

	[SerializeField]
	private	Bit32							_randomItemMask					= new Bit32();	

	[SerializeField]
	private AbsItemCountPair[]				_absItemCounts;

	/// <summary>
	/// Both bounds are unsigned and default to 0; nothing in this class keeps the minimum at or
	/// below the maximum.
	/// </summary>
	[SerializeField]
	private uint 							_randomItemMin 				= 0;

	[SerializeField]
	private uint 							_randomItemMax 				= 0;

	/// <summary>
	/// Starts as null in code rather than as an empty array.
	/// </summary>
	[SerializeField]
	private	int[]							_useStatueIndices = null;

	/// <summary>
	/// Defaults to 3 when the asset data does not set another value.
	/// </summary>
	[SerializeField]
	private int								_revengeCartIndexY				= 3;

	[SerializeField]
	private	bool							_isClassic;
	
	//--------------------------------------------------
	// プロパティ
	//--------------------------------------------------
	// マップリソースのパック名
	public string mapResourcePackName
	{
		get { return _mapResourcePackName; }
	}
	public string mapResourceFileName
	{
		get { return _mapResourceFileName; }
	}
	
	// 種類メタデータ
	public ResourceTypeMetaData[] resourceTypeMetaDatas			{ get { return _resourceTypeMetaDatas; } }
	
	// ブロックのデータ群
	public BlockData[]				blocks						{ get { return _blocks; } }
	public int						dynamicBlockCnt				{ get { return _dynamicBlockCnt; } }
	
	// マップサイズ情報
	public IntVector3				mapSize						{ get { return _mapSize; } }
	
	// カメラエリア情報
	public AreaData[]				camTargetAreas				{ get { return _camTargetAreas; } }
	
	// 護送対象ゴールエリア情報
	public EscortTargetGoalAreaData[]	escortGoalAreas			{ get { return _escortGoalAreas; } }
	
	// スタート位置情報
	public PlayerStartPointData[]	playerStartPointDatas		{ get { return _playerStartPointDatas; } }

	// スタート位置情報
	public EnemyStartPointData[]	enemyStartPointDatas		{ get { return _enemyStartPointDatas; } }

	// エネミーの名前
	public string[]					useEnemyList				{ get { return _useEnemyList; } }

	// ボス開始位置情報
	public BossStartPointData		bossStartPoint				{ get { return _bossStartPoint; } }

	// ゴール位置情報
	public IntVector3				goalPoint					{ get { return _goalPoint; } }

	// 護送開始位置情報
	public EscortTargetStartPointData[]	escortTargetStartPointDatas	{ get { return _escortTargetStartPointDatas; } }

	/// <summary>
	/// Returns the stored array itself, so a change to one of its elements changes this asset's
	/// data; the same holds for every other array getter here.
	/// </summary>
	public AbsItemCountPair[]		absItemCounts				{ get { return _absItemCounts; } }

	public Bit32					itemMask					{ get { return _itemMask; } }

	public Bit32					randomItemMask				{ get { return _randomItemMask; } }
	public uint 					randomItemMin 				{ get { return _randomItemMin; } }
	public uint 					randomItemMax 				{ get { return _randomItemMax; } }

	public int[]					useStatueIndices			{ get { return _useStatueIndices; } }

	public int 						revengeCartIndexY 			{ get { return _revengeCartIndexY; } }

	public bool						isClassic					{ get { return _isClassic; } }
}
