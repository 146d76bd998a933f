/*
 * Unity ScriptableObject asset that stores one map's layout. It holds a nested grid of MapObject
 * cells and the start points for players, enemies and escort targets. It also records camera
 * framing areas, escort goal areas, boss and goal positions, and resource and item settings. Each
 * field is private and serialized by Unity, and it is exposed only through a get-only property, so
 * other code reads the data without reassigning fields.
 */
using System;
using UnityEngine;

// マップデータ
public class MapData : ScriptableObject {
	#region 定数
	// マップオブジェクトの1次元配列型.
	[Serializable]
	public class MapObjectArray1D : InspectorSerializeUtility.AbstractArray<MapObject>{}

	// マップオブジェクトの2次元配列型.
	[Serializable]
	public class MapObjectArray2D : InspectorSerializeUtility.AbstractArray<MapObjectArray1D>{}

	// マップオブジェクト.
	[Serializable]
	public class MapObject {
		/// <summary>
		/// Per-cell settings edited in the inspector; an item type of NONE is the default for a
		/// cell.
		/// </summary>
		public ItemTypedef.TYPE	_itemType		= ItemTypedef.TYPE.NONE;
		public bool				_isParent		= false;
		/// <summary>
		/// Stays null unless set in the asset.
		/// </summary>
		public IntVector3[]		_families		= null;
		[SerializeField]
		private string			_resourceType;
		/// <summary>
		/// Direction stored for this cell.
		/// </summary>
		public MapDef.DIR		_direction;
		public bool				_isItemExclude	= false;
		public bool             _isDispScopeByRidden = false;               // 上に乗ると床の表示領域が始まる
		public bool             _isRandom		= false;
		public bool				_isShaftExtend	= false;
		public IntVector3[]		_moveFloorRoutes = null;                    // 挙動を考慮したものを間に階を置いて配置させる場合の配置場所のリスト

		/// <summary>
		/// Spawn interval defaults to 3.0 for each enemy gate cell, together with the name of the
		/// enemy it spawns.
		/// </summary>
		public float			_enemyGateSpawnInterval	= 3.0f;
		public string			_enemyGateEnemyName		= string.Empty;

		/// <summary>
		/// Wraps the private serialized _resourceType field.
		/// </summary>
		public string resourceType {
			get { return _resourceType; }
			set { _resourceType = value; }
		}
	};

	// 描画範囲設定型.
	// 指定した位置に立てば指定した領域がカメラの範囲に収まるように描画する
	[Serializable]
	public struct AreaData {
		/// <summary>
		/// Camera targets tied to the index box from minIndex to maxIndex.
		/// </summary>
		public IntVector3[]	camTargets;
		public IntVector3	minIndex;
		public IntVector3	maxIndex;
	}

	// エネミーの開始位置設定型.
	[Serializable]
	public struct EnemyStartPointData {
		public string		name;					// エネミーの名前.
		public IntVector3	index;					// 配置箇所.
		public MapDef.DIR	direction;				// 配置時の向き.
	}
	
	// エスコートターゲット開始位置設定型.
	[Serializable]
	public struct EscortTargetStartPointData {
		public IntVector3	index;					// 配置箇所.
		public MapDef.DIR	direction;				// 配置時の向き.
	}

	/// <summary>
	/// Goal box for escort targets from minIndex to maxIndex, with effect placements.
	/// </summary>
	[Serializable]
	public struct EscortTargetGoalAreaData {
		public IntVector3	minIndex;								// ゴールの開始位置.
		public IntVector3	maxIndex;									// ゴールの終了位置.
		public EscortTargetGoalAreaEffectData[] effectDatas;		// ゴールエリアのエフェクトデータ.
	}

	[Serializable]
	public struct EscortTargetGoalAreaEffectData {
		public Vector3		pos;										// エフェクトの座標.(IndexではWorld座標で指定する)
		public Vector3		scale;										// エフェクトのスケール.
	}

	// マップオブジェクト.
	[SerializeField]
	private MapObjectArray2D[]	_mapObjects	= null;
	/// <summary>
	/// Array of MapObjectArray2D, so cells are nested three levels deep.
	/// </summary>
	public MapObjectArray2D[] mapObjects	{ get { return _mapObjects; } }

	// リソースパック名.
	[SerializeField]
	private string				_mapResourcePackName = string.Empty;
	public string mapResourcePackName		{ get { return _mapResourcePackName; } }

	// リソースファイル名.
	[SerializeField]
	private string				_mapResourceFileName = string.Empty;
	public string mapResourceFileName		{ get { return _mapResourceFileName; } }

	// 描画範囲設定.
	[SerializeField]
	private AreaData[]			_camTargetAreas	= null;
	public AreaData[] camTargetAreas		{ get { return _camTargetAreas; } }

	// エスコートターゲットのゴール位置範囲設定
	[SerializeField]
	private EscortTargetGoalAreaData[]			_escortGoalAreas = null;
	public EscortTargetGoalAreaData[] escortGoalAreas { get { return _escortGoalAreas; } }

	// プレイヤーの開始位置の一覧.
	[SerializeField]
	private IntVector3[]		_startPoints	= null;
	/// <summary>
	/// Paired by index with startDirections.
	/// </summary>
	public IntVector3[] startPoints			{ get { return _startPoints; } }

	// プレイヤーの開始位置が対応する開始向きの一覧.
	[SerializeField]
	private MapDef.DIR[]		_startDirections = null;
	public MapDef.DIR[] startDirections		{ get { return _startDirections; } }

	// エネミーの開始位置.
	[SerializeField]
	private EnemyStartPointData[]	_enemyStartPointDatas	= null;
	public EnemyStartPointData[] enemyStartPointDatas		{ get { return _enemyStartPointDatas; } }

	// エスコートターゲットの開始位置.
	[SerializeField]
	private EscortTargetStartPointData[]	_escortTargetStartPointDatas	= null;
	public EscortTargetStartPointData[] escortTargetStartPointDatas		{ get { return _escortTargetStartPointDatas; } }

	// エネミーリスト.
	[SerializeField]
	private string[]			_useEnemyList	= null;
	public string[] useEnemyList			{ get { return _useEnemyList; } }
	
	// ボスルームの座標.
	[SerializeField]
	private IntVector3 		_bossPoint		= MapDef.INVALID_INDEX;
	/// <summary>
	/// Defaults to MapDef.INVALID_INDEX when no boss room is placed.
	/// </summary>
	public IntVector3 bossPoint				{ get { return _bossPoint; } }

	// ボスルームの向き.
	[SerializeField]
	private MapDef.DIR		_bossDirection	= MapDef.DIR.AXIS_Z_MINUS;
	public MapDef.DIR bossDirection			{ get { return _bossDirection; } }

	// ゴールの座標.
	[SerializeField]
	private IntVector3 		_goalPoint		= MapDef.INVALID_INDEX;
	/// <summary>
	/// Defaults to MapDef.INVALID_INDEX when no goal is placed.
	/// </summary>
	public IntVector3 goalPoint				{ get { return _goalPoint; } }

	// アイテムの出現を禁止するタイルの設定.
	[SerializeField]
	private Bit32			_itemMask		= new Bit32();
	/// <summary>
	/// Bit flags of tiles where items must not appear.
	/// </summary>
	public Bit32 itemMask					{ get { return _itemMask; } }
	
	// マップのアイテム関係データID.
	[SerializeField]
	private string			_mapItemDataId	= string.Empty;
	public string mapItemDataId				{ get { return _mapItemDataId; } }
	
	// 使用する像種別.
	[SerializeField]
	private string[]		_useStatueNames	= new string[StatueDataTable.STATUE_RESOURCE_TYPE_TABLE.Length];
	/// <summary>
	/// Sized to the length of StatueDataTable.STATUE_RESOURCE_TYPE_TABLE when the object is
	/// created.
	/// </summary>
	public string[] useStatueNames			{ get { return _useStatueNames; } }

	// リベンジにおいて車が配置されるy座標.
	[SerializeField]
	private int _revengeCartIndexY = 3;
	/// <summary>
	/// Defaults to 3 when the asset does not set it.
	/// </summary>
	public int revengeCartIndexY { get { return _revengeCartIndexY; } }

    // クラシックマップ.
    [SerializeField]
    private bool _isClassic = false;
    /// <summary>
    /// Defaults to false.
    /// </summary>
    public bool isClassic { get { return _isClassic; } }

    #endregion
}
