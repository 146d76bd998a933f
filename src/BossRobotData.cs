/*
 * Holds one boss robot's tuning as an inspector-edited asset: model prefabs, movement and rotation
 * settings, timers, colors, weighted action lists for normal and powered-up states, parameter
 * arrays for stop, close-range and long-range actions, and per-part HP and break visuals. Each
 * action entry carries a type and an index alongside its weights. Every setting is exposed through
 * read-only properties. The array properties return the stored arrays by reference, not copies.
 */
using System;
using UnityEngine;

/// <summary>
/// ボスのロボに関するデータ
/// </summary>
public class BossRobotData : ScriptableObject
{
	/// <summary>
	/// 回転タイプ
	/// </summary>
	public enum ROTATE_TYPE
	{
		FRONT		= 0,							// 進行方向の方へ回転する
		DIRECTIONAL	= 1,							// 進行方向になるように踏ん張ってから回転する
	}

	/// <summary>
	/// 移動経路の添字
	/// </summary>
	public enum MOVE_ROUTE_INDEX
	{
		/// <summary>
		/// Index names for MoveRoute.points: BEGIN is 0 and END is 1, the same slots that begin and
		/// end use, and MAX is the count 2.
		/// </summary>
		BEGIN		= 0,							// 始点
		END			= 1,							// 終点
		MAX			= 2,							// MAX
	}

	/// <summary>
	/// 移動経路データ
	/// </summary>
	[System.Serializable]
	public struct MoveRoute
	{
		[SerializeField]
		public Vector3[] points;
		/// <summary>
		/// begin and end read points[0] and points[1] directly, so init must have run, or the
		/// serialized array must hold at least two entries; a shorter or null array throws.
		/// </summary>
		public Vector3 begin
		{
			get{ return points[0]; }
			set{ points[0] = value; }
		}
		public Vector3 end
		{
			get{ return points[1]; }
			set{ points[1] = value; }
		}
		/// <summary>
		/// Allocates exactly two points, matching MOVE_ROUTE_INDEX.MAX, both at the origin; calling
		/// it again discards any earlier points.
		/// </summary>
		public void init()
		{
			points = new Vector3[2];
			for( int i = 0; i < points.Length; i++ ){
				points[i] = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// 行動タイプ
	/// </summary>
	public enum ACTION_TYPE
	{
		DEFAULT				= 0,
		STOP				= 1,						// 停止
		CLOSE_RANGE_ATTACK	= 2,						// 近接攻撃
		LONG_RANGE_ATTACK	= 3,						// 遠距離攻撃
	}

	/// <summary>
	/// 行動データ
	/// </summary>
	[System.Serializable]
	public struct ActionData
	{
		[SerializeField]
		public uint			weight;						// 行動の重み
		[SerializeField]
		public uint			routePointWeight;			// 行動位置が始点近くか終点近くに寄る確率の重み
		[SerializeField]
		public ACTION_TYPE	actionType;					// 行動タイプ
		[SerializeField]
		public int			actionIndex;				// 行動データ配列のインデックス
	}

	/// <summary>
	/// 停止に必要なパラメータ
	/// </summary>
	[System.Serializable]
	public struct StopParameter
	{
		[SerializeField]
		public float		stopTime;					// 停止時間
	}

	/// <summary>
	/// 向く対象
	/// </summary>
	public enum TARGET_TYPE
	{
		PLAYER		= 0,						// プレイヤー
		BOMB		= 1,						// 爆弾
		RANDOM_POINT= 2,						// ランダム地点
		BOSS		= 3,						// ボス自身
		ABSOLUTE	= 4,						// 絶対座標
	}

	/// <summary>
	/// 近接攻撃に必要なパラメータ
	/// </summary>
	[System.Serializable]
	public struct CloseRangeAttackParameter
	{
		[SerializeField]
		public string		motionTriggerName;			// モーションのトリガ名
		[SerializeField]
		public bool			isLookToTarget;				// 目標を向く必要があるか
		[SerializeField]
		public TARGET_TYPE	targetType;					// 目標の種別
		/// <summary>
		/// Given in grid cells, not world units.
		/// </summary>
		[SerializeField]
		public IntVector3	targetPos;					// 四角格子ベースの目標座標(格子単位)
		[SerializeField]
		public float		motionSpeed;				// モーション速度
	}

	/// <summary>
	/// 遠距離攻撃
	/// </summary>
	[System.Serializable]
	public struct LongRangeAttackParameter
	{
		[SerializeField]
		public string		motionTriggerName;			// モーションのトリガ名
		[SerializeField]
		public bool			isLookToTarget;				// 目標を向く必要があるか
		[SerializeField]
		public TARGET_TYPE	targetType;					// 目標の種別
		[SerializeField]
		public IntVector3	targetPos;					// 四角格子ベースの目標座標(格子単位)
		[SerializeField]
		public GameObject	targettingEffectPrefab;		// 対象を指し示すエフェクトのPrefab
		[SerializeField]
		public GameObject	impactEffectPrefab;			// 攻撃命中時のエフェクトのPrefab
		[SerializeField]
		public string		seLabelName;				// SEラベル名
		[SerializeField]
		public bool			isEnableAllCancel;			// 攻撃が始まった次のフレームから他の行動をキャンセルしていいか
		/// <summary>
		/// These delays and durations are plain floats, with no checks in this asset on their sign
		/// or on their order relative to each other.
		/// </summary>
		[SerializeField]
		public float		impactEffectDelay;			// 標的を捉えてから攻撃命中時エフェクトを発生させるまでの時間（秒）
		[SerializeField]
		public float		collisionDelay;				// 標的を捉えてから攻撃判定が発生するまでの時間（秒）
		[SerializeField]
		public float		collisionTime;				// 攻撃判定が発生してから標的を補足して攻撃を発射を行うまでの時間（秒）
		[SerializeField]
		public float		shootDelay;					// 攻撃を発射した直後の遅延
		[SerializeField]
		public float		shootInterval;				// 攻撃発射間隔（秒）
		[SerializeField]
		public float		seDelay;					// SE再生を遅らせる時間（秒）
		[SerializeField]
		public int			multipleFireCount;			// 多重砲撃の回数
		[SerializeField]
		public int			rapidFireCount;				// 1つの多重砲撃の中で放つ速射の回数
		[SerializeField]
		public float		hitRadius;					// 速射１発が当たる半径
		[SerializeField]
		public float		motionSpeed;				// モーション速度
	}

	[System.Serializable]
	public struct PartData
	{
		[SerializeField]
		public int			hp;							// HP
		/// <summary>
		/// Stored as names rather than object references, so they keep no link to the prefab's
		/// objects and do not follow a rename of those objects.
		/// </summary>
		[SerializeField]
		public string[]		colliderObjectNames;		// 判定を与えるオブジェクト名
		[SerializeField]
		public string		activateObjectNameAtBreak;		// 破壊された時に有効になるオブジェクト名
		[SerializeField]
		public string		deactivateObjectNameAtBreak;	// 破壊された時に無効になるオブジェクト名
		[SerializeField]
		public string		materialName;				// マテリアル名
		/// <summary>
		/// Unlike the name fields beside it, this is a direct asset reference.
		/// </summary>
		[SerializeField]
		public Material		materialAtBreak;			// 破壊された時のマテリアル
		[SerializeField]
		public bool			isCore;						// コアか
	}

	#region Define フィールド

	/// <summary>
	/// The prefab and animator-controller fields are asset references serialized by Unity and stay
	/// null until assigned in the inspector.
	/// </summary>
	[SerializeField]
	private GameObject				_bossRobotModelPrefab		= null;						// ロボットモデルのPrefab
	[SerializeField]
	private GameObject				_bossNpcModelPrefab			= null;						// NPCモデルのPrefab
	[SerializeField]
	private RuntimeAnimatorController	_bossNpcExitAnimation	= null;						// ボスNPCの退場時のアニメーション
	[SerializeField]
	private ROTATE_TYPE				_rotateType					= ROTATE_TYPE.FRONT;		// 回転タイプ
	[SerializeField]
	private int						_powerUpTriggerHp			= 0;						// パワーアップするために必要なHPの閾値
	[SerializeField]
	private string					_powerUpEffectName			= string.Empty;				// パワーアップエフェクトの名前
	[SerializeField]
	private string					_soundAssetBundleName		= string.Empty;				// サウンドが入っているアセットバンドル名
	/// <summary>
	/// Both default to zero, so an unedited asset describes a boss grid with no extent.
	/// </summary>
	[SerializeField]
	private Vector3					_bossSize					= Vector3.zero;				// ボス格子の形状
	[SerializeField]
	private Vector3					_bossCenter					= Vector3.zero;				// ボス格子の原点位置からのオフセット
	/// <summary>
	/// Initialized to empty arrays rather than null, so a freshly created asset exposes zero-length
	/// arrays through the properties below.
	/// </summary>
	[SerializeField]
	private MoveRoute[]				_moveRoutes					= new MoveRoute[0];			// 移動経路データ配列
	/// <summary>
	/// Vector3.back is (0,0,-1), the negative z direction.
	/// </summary>
	[SerializeField]
	private Vector3					_lookVector					= Vector3.back;				// モデル表示の向いている向き
	/// <summary>
	/// Given in degrees, while the move speeds are in metres per second and the times in seconds.
	/// </summary>
	[SerializeField]
	private float					_rotateAngleMax				= 15f;						// 最大回転角度（度）
	[SerializeField]
	private float					_normalMoveSpeed			= 1f;						// 通常時の移動速度[m/s]
	[SerializeField]
	private float					_powerUpMoveSpeed			= 1.5f;						// パワーアップ時の移動速度[m/s]
	[SerializeField]
	private float					_invincibleTime				= 1f;						// 無敵時間[s]
	[SerializeField]
	private float					_stunTime					= 10f;						// 気絶している時間[s]
	[SerializeField]
	private float					_actionCicle				= 1f;						// ボスの行動サイクル（秒）
	/// <summary>
	/// The colors default to red for damage and to black and gray for broken parts, and each can be
	/// changed per asset.
	/// </summary>
	[SerializeField]
	private Color					_damageColor				= Color.red;				// ダメージを食らった時の表現色
	[SerializeField]
	private Color					_brokenAlbedoColor			= Color.black;				// どれかのパーツが破壊された時の表現色(1)
	[SerializeField]
	private Color					_brokenEmissionColor		= Color.gray;				// どれかのパーツが破壊された時の表現色(2)
	/// <summary>
	/// Separate action lists for the normal and powered-up states, with _powerUpTriggerHp as the HP
	/// threshold between them.
	/// </summary>
	[SerializeField]
	private ActionData[]			_normalActions				= new ActionData[0];		// 通常時行動データ配列
	[SerializeField]
	private ActionData[]			_powerUpActions				= new ActionData[0];		// パワーアップ時行動データ配列
	[SerializeField]
	private StopParameter[]			_stopParameters				= new StopParameter[0];		// 停止パラメータ配列
	[SerializeField]
	private CloseRangeAttackParameter[]	_closeRangeAttackParameters	= new CloseRangeAttackParameter[0];	// 近接攻撃パラメータ配列
	[SerializeField]
	private LongRangeAttackParameter[]	_longRangeAttackParameters	= new LongRangeAttackParameter[0];	// 遠距離攻撃パラメータ配列
	[SerializeField]
	private PartData[]				_parts						= new PartData[0];			// パーツ配列

	#endregion

	#region プロパティアクセサ

	public GameObject			bossRobotModelPrefab	{get{return _bossRobotModelPrefab;}}
	public GameObject			bossNpcModelPrefab		{get{return _bossNpcModelPrefab;}}
	public RuntimeAnimatorController	bossNpcExitAnimation	{get{return _bossNpcExitAnimation;}}
	public string				soundAssetBundleName	{get{return _soundAssetBundleName;}}
	public Vector3				bossSize				{get{return _bossSize;}}
	public Vector3				bossCenter				{get{return _bossCenter;}}
	public ROTATE_TYPE			rotateType				{get{return _rotateType;}}
	public MoveRoute[]			moveRoutes				{get{return _moveRoutes;}}
	public Vector3				lookVector				{get{return _lookVector;}}
	public float				rotateAngleMax			{get{return _rotateAngleMax;}}
	public float				normalMoveSpeed			{get{return _normalMoveSpeed;}}
	public float				powerUpMoveSpeed		{get{return _powerUpMoveSpeed;}}
	public float				invincibleTime			{get{return _invincibleTime;}}
	public float				stunTime				{get{return _stunTime;}}
	public float				actionCicle				{get{return _actionCicle;}}
	public int					powerUpTriggerHp		{get{return _powerUpTriggerHp;}}
	public string				powerUpEffectName		{get{return _powerUpEffectName;}}
	public Color				damageColor				{get{return _damageColor;}}
	public Color				brokenAlbedoColor		{get{return _brokenAlbedoColor;}}
	public Color				brokenEmissionColor		{get{return _brokenEmissionColor;}}
	public ActionData[]			normalActions			{get{return _normalActions;}}
	public ActionData[]			powerUpActions			{get{return _powerUpActions;}}
	public StopParameter[]		stopParameters			{get{return _stopParameters;}}
	public CloseRangeAttackParameter[]	closeRangeAttackParameters	{get{return _closeRangeAttackParameters;}}
	public LongRangeAttackParameter[]	longRangeAttackParameters	{get{return _longRangeAttackParameters;}}
	public PartData[]			parts					{get{return _parts;}}

	#endregion
}
