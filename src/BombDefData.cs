/*
 * Holds the tuning constants for bombs: fuse times, movement speeds and distances when kicked,
 * punched, thrown or bouncing, climb and fall limits, random ranges for elastic explosions, and
 * timings for special bomb kinds. As in the other definition types, each value is a private
 * SerializeField field behind a getter-only property, so readers cannot change it. Several values
 * come as Min/Max pairs or as four directional weights; this class only stores them and draws no
 * random value itself. clone returns a new instance with every field copied.
 */
using UnityEngine;

[Category("爆弾基本定数")]
public class BombDefData : AbstractExcelData<BombDefData>
{
	/// <summary>爆弾を置いてから爆発するまでの時間</summary>
	public float putExplosionTime { get { return _putExplosionTime; } }
	/// <summary>
	/// Seconds as floats; the two fuses are independent, so the touched-bomb fuse can be set
	/// shorter or longer than the placed one.
	/// </summary>
	[SerializeField]
	[Tooltip("爆弾を置いてから爆発するまでの時間")]
	[Label("設置時爆発時間")]
	float _putExplosionTime;

	/// <summary>他人の爆弾に触れてから爆発するまでの時間</summary>
	public float causingExplosionTime { get { return _causingExplosionTime; } }
	[SerializeField]
	[Tooltip("他人の爆弾に触れてから爆発するまでの時間")]
	[Label("起爆爆発時間")]
	float _causingExplosionTime;


	// ---  移動速度  ---------------------

	/// <summary>爆弾を蹴った時の移動速度</summary>
	public float kickMoveSpeed { get { return _kickMoveSpeed; } }
	/// <summary>
	/// Movement speeds are floats while the distances below are ints, so distances are counted in
	/// whole units and speeds may be fractional.
	/// </summary>
	[SerializeField]
	[Tooltip("爆弾を蹴った時の移動速度")]
	[Label("爆弾移動速度")]
	float _kickMoveSpeed;

	/// <summary>爆弾が飛行する時の移動速度</summary>
	public float flyingMoveSpeed { get { return _flyingMoveSpeed; } }
	[SerializeField]
	[Tooltip("爆弾を蹴った時の移動速度")]
	[Label("爆弾飛行速度")]
	float _flyingMoveSpeed;

	/// <summary>バウンドする速度</summary>
	public float bounceMoveSpeed { get { return _bounceMoveSpeed; } }
	[SerializeField]
	[Tooltip("バウンドする速度")]
	[Label("バウンド速度")]
	float _bounceMoveSpeed;

	/// <summary>弾性爆発のバウンドする速度</summary>
	public float elasticityBounceMoveSpeed { get { return _elasticityBounceMoveSpeed; } }
	/// <summary>
	/// Kept separate from the plain bounce speed, so bounces caused by an elastic explosion can
	/// move at their own rate.
	/// </summary>
	[SerializeField]
	[Tooltip("弾性爆発のバウンドする速度")]
	[Label("弾性バウンド速度")]
	float _elasticityBounceMoveSpeed;

	// ---  移動距離  ---------------------

	/// <summary>爆弾の直線距離（パンチ）</summary>
	public int punchFlyingDistance { get { return _punchFlyingDistance; } }
	/// <summary>
	/// Punch and throw each have their own distance, e.g. 3 and 5 would let a thrown bomb travel
	/// two units further than a punched one.
	/// </summary>
	[SerializeField]
	[Tooltip("爆弾の直線距離（パンチ）")]
	[Label("パンチ飛距離")]
	int _punchFlyingDistance;

	/// <summary>爆弾の直線距離（投げる）</summary>
	public int throwFlyingDistance { get { return _throwFlyingDistance; } }
	[SerializeField]
	[Tooltip("爆弾の直線距離（投げる）")]
	[Label("投飛距離")]
	int _throwFlyingDistance;

	/// <summary>爆弾の直線距離ランダム値（弾性爆発用）</summary>
	public int elasticityRandFlyingDistanceMin { get { return _elasticityRandFlyingDistanceMin; } }
	/// <summary>
	/// Lower bound of the elastic-explosion distance range, read together with the maximum just
	/// below; this class does not check that the minimum is not larger than the maximum.
	/// </summary>
	[SerializeField]
	[Tooltip("爆弾の直線距離ランダム値（弾性爆発用）")]
	[Label("爆弾距離弾下限")]
	int _elasticityRandFlyingDistanceMin;

	public int elasticityRandFlyingDistanceMax { get { return _elasticityRandFlyingDistanceMax; } }
	[SerializeField]
	[Tooltip("爆弾の直線距離ランダム値（弾性爆発用）")]
	[Label("爆弾距離弾上限")]
	int _elasticityRandFlyingDistanceMax;

	/// <summary>爆弾が直線移動中に水平移動の高さを上げる値</summary>
	public int flyAddHeight { get { return _flyAddHeight; } }
	[SerializeField]
	[Tooltip("爆弾が直線移動中に水平移動の高さを上げる値")]
	[Label("飛追加高さ")]
	int _flyAddHeight;

	/// <summary>爆弾を蹴った時にその高さまで落下する</summary>
	public int canFallHeightInKick { get { return _canFallHeightInKick; } }
	/// <summary>
	/// The fall and climb limits for kicks are separate integers, so a kicked bomb can be allowed
	/// to drop further than it may climb, or the reverse.
	/// </summary>
	[SerializeField]
	[Tooltip("爆弾を蹴った時にその高さまで落下する\n0だと進行方向にブロックがあるかで判断")]
	[Label("蹴り落下可能高さ")]
	int _canFallHeightInKick;

	/// <summary>爆弾を蹴った時にその高さまで登る</summary>
	public int canClimbHeightInKick { get { return _canClimbHeightInKick; } }
	[SerializeField]
	[Tooltip("爆弾を蹴った時にその高さまで登る\n0だと進行方向にブロックがあるかで判断")]
	[Label("蹴り登り可能高さ")]
	int _canClimbHeightInKick;

	/// <summary>崖沿いで蹴ったら崖沿いで止まる</summary>
	public bool stopAtTheCliffWhenKicked { get { return _stopAtTheCliffWhenKicked; } }
	[SerializeField]
	[Tooltip("崖沿いで蹴ったら崖沿いで止まる")]
	[Label("崖沿い蹴りで停止")]
	bool _stopAtTheCliffWhenKicked;

	/// <summary>炎を完全に素通りしてる時間</summary>
	public bool firePassableOver { get { return _firePassableOver; } }
	[SerializeField]
	[Tooltip("炎を完全に素通りしてる時間")]
	[Label("炎素通り無限時間")]
	bool _firePassableOver;

	/// <summary>起爆爆弾（電撃の檻）が登れる高さ</summary>
	public int canBlastClimbHeight { get { return _canBlastClimbHeight; } }
	/// <summary>
	/// The electric-cage bomb has its own climb and fall limits, separate from the kick limits
	/// above, so tuning one does not change the other.
	/// </summary>
	[SerializeField]
	[Tooltip("起爆爆弾（電撃の檻）が登れる高さ")]
	[Label("起爆登り可能高さ")]
	int _canBlastClimbHeight;

	/// <summary>起爆爆弾（電撃の檻）が落下できる高さ</summary>
	public int canBlastFallHeight { get { return _canBlastFallHeight; } }
	[SerializeField]
	[Tooltip("起爆爆弾（電撃の檻）が登れる高さ")]
	[Label("起爆落下可能高さ")]
	int _canBlastFallHeight;

	// ---  移動バリエーション  ---------------

	/// <summary>
	/// 爆弾を蹴った直後に落下したらスライドを停止する
	/// TRUEで停止(FALSEだとすべるように落ちる)
	/// </summary>
	public bool stopSlideWhenFallAfterKick { get { return _stopSlideWhenFallAfterKick; } }
	/// <summary>
	/// Two independent flags, one for a fall and one for a bounce right after a kick, so the two
	/// reactions can be set differently.
	/// </summary>
	[SerializeField]
	[Tooltip("爆弾を蹴った直後に落下したらスライドを停止する\n他の際はON/OFFが連動")]
	[Label("蹴り直後スライド停止落下")]
	bool _stopSlideWhenFallAfterKick;

	/// <summary>
	/// 爆弾を蹴った直後にバウンドしたらスライドを停止する
	/// TRUEでステイ(FALSEだとすべるようにバウンド)
	/// </summary>
	public bool stopSlideWhenBounceAfterKick { get { return _stopSlideWhenBounceAfterKick; } }
	[SerializeField]
	[Tooltip("爆弾を蹴った直後にバウンドしたらスライドを停止する\n他の際はON/OFFが連動")]
	[Label("蹴り直後スライド停止バウンド")]
	bool _stopSlideWhenBounceAfterKick;

	/// <summary>弾性爆発の際にバウンドする回数ランダム値</summary>
	public int elasticityRandBounceCountMin { get { return _elasticityRandBounceCountMin; } }
	/// <summary>
	/// Integer bounce-count range for elastic explosions, stored as a Min/Max pair with no ordering
	/// check here; e.g. 1 and 3 allow between one and three bounces depending on how the reader
	/// draws.
	/// </summary>
	[SerializeField]
	[Tooltip("弾性爆発の際にバウンドする回数ランダム値")]
	[Label("バウンド回数弾下限")]
	int _elasticityRandBounceCountMin;

	public int elasticityRandBounceCountMax { get { return _elasticityRandBounceCountMax; } }
	[SerializeField]
	[Tooltip("弾性爆発の際にバウンドする回数ランダム値")]
	[Label("バウンド回数弾上限")]
	int _elasticityRandBounceCountMax;


	/// <summary>弾性爆発の際にバウンドするベクター乱数値[前]</summary>
	public float elasticityRandBounceWeightFront { get { return _elasticityRandBounceWeightFront; } }
	/// <summary>
	/// Four independent floats, one each for front, left, right and back; this class neither
	/// normalizes them nor requires them to add up to any total.
	/// </summary>
	[SerializeField]
	[Tooltip("弾性爆発の際にバウンドするベクター乱数値[前]")]
	[Label("弾性バウンド前方向")]
	float _elasticityRandBounceWeightFront;

	/// <summary>弾性爆発の際にバウンドするベクター乱数値[左]</summary>
	public float elasticityRandBounceWeightLeft { get { return _elasticityRandBounceWeightLeft; } }
	[SerializeField]
	[Tooltip("弾性爆発の際にバウンドするベクター乱数値[左]")]
	[Label("弾性バウンド左方向")]
	float _elasticityRandBounceWeightLeft;

	/// <summary>弾性爆発の際にバウンドするベクター乱数値[右]</summary>
	public float elasticityRandBounceWeightRight { get { return _elasticityRandBounceWeightRight; } }
	[SerializeField]
	[Tooltip("弾性爆発の際にバウンドするベクター乱数値[右]")]
	[Label("弾性バウンド右方向")]
	float _elasticityRandBounceWeightRight;

	/// <summary>弾性爆発の際にバウンドするベクター乱数値[後]</summary>
	public float elasticityRandBounceWeightBack { get { return _elasticityRandBounceWeightBack; } }
	[SerializeField]
	[Tooltip("弾性爆発の際にバウンドするベクター乱数値[後]")]
	[Label("弾性バウンド後方向")]
	float _elasticityRandBounceWeightBack;

	/// <summary>この火力を境にカメラが振動する</summary>
	public int camShakeFirePower { get { return _camShakeFirePower; } }
	/// <summary>
	/// An integer boundary on fire power; the comparison against it, including whether an equal
	/// value counts, is not made in this class.
	/// </summary>
	[SerializeField]
	[Tooltip("この火力を境にカメラが振動する")]
	[Label("カメラ揺れ")]
	int _camShakeFirePower;

	// ---  色爆弾  -------------------------
	/// <summary>セクシーボムが爆発を起こす時間</summary>
	public float sexyBombExplosionTime { get { return _sexyBombExplosionTime; } }
	/// <summary>
	/// Two separate timings let the bomb's own fuse and its chained explosion be tuned apart.
	/// </summary>
	[SerializeField]
	[Tooltip("セクシーボムが爆発を起こす時間")]
	[Label("セクシー素の爆発時間")]
	float _sexyBombExplosionTime;

	/// <summary>セクシーボムが爆発範囲に他のボムを配置して爆発を起こす時間</summary>
	public float sexyBombProximityExplosionTime { get { return _sexyBombProximityExplosionTime; } }
	[SerializeField]
	[Tooltip("セクシーボムが爆発範囲に他のボムを配置して爆発を起こす時間")]
	[Label("セクシー連の爆発時間")]
	float _sexyBombProximityExplosionTime;

	/// <summary>プラズマボムが着火するのに要する時間（ランダム下限）</summary>
	public float plasmaBombExplosionTimeMin { get { return _plasmaBombExplosionTimeMin; } }
	/// <summary>
	/// Float seconds as a Min/Max pair for plasma ignition; e.g. 1.0 and 2.5 give a window 1.5
	/// seconds wide.
	/// </summary>
	[SerializeField]
	[Tooltip("プラズマボムが着火するのに要する時間（ランダム下限）")]
	[Label("プラ爆発時間弾下限")]
	float _plasmaBombExplosionTimeMin;

	/// <summary>プラズマボムが着火するのに要する時間（ランダム上限）</summary>
	public float plasmaBombExplosionTimeMax { get { return _plasmaBombExplosionTimeMax; } }
	[SerializeField]
	[Tooltip("プラズマボムが着火するのに要する時間（ランダム上限）")]
	[Label("プラ爆発時間弾上限")]
	float _plasmaBombExplosionTimeMax;


	/// <summary>復讐ボムが飛行するマス数</summary>
	public int throwFlyingDistanceWhenRevengeCart { get { return _throwFlyingDistanceWhenRevengeCart; } }
	/// <summary>
	/// Integer count of grid cells; classic mode has its own value below, so changing one mode's
	/// distance leaves the other unchanged.
	/// </summary>
	[SerializeField]
	[Tooltip("復讐ボムが飛行するマス数")]
	[Label("復讐飛行距離")]
	int _throwFlyingDistanceWhenRevengeCart;

	/// <summary>復讐ボムが飛行するマス数(クラシックモード用）</summary>
	public int throwFlyingDistanceWhenRevengeCartClassic { get { return _throwFlyingDistanceWhenRevengeCartClassic; } }
	[SerializeField]
	[Tooltip("復讐ボムが飛行するマス数(クラシックモード用）")]
	[Label("クラシック復讐飛行距離")]
	int _throwFlyingDistanceWhenRevengeCartClassic;

	// ---------------------------------------------------
	/// <summary>
	/// コピー
	/// </summary>
	public override BombDefData clone()
	{
		// A new instance starts with default field values, which each line below then overwrites.
		var info = ScriptableObject.CreateInstance<BombDefData>();

		// Every serialized field is copied; all are value types, so the clone is fully detached.
		// Any field added to the class needs a matching line here.
		info._putExplosionTime = _putExplosionTime;
		info._causingExplosionTime = _causingExplosionTime;
		info._kickMoveSpeed = _kickMoveSpeed;
		info._flyingMoveSpeed = _flyingMoveSpeed;
		info._bounceMoveSpeed = _bounceMoveSpeed;
		info._elasticityBounceMoveSpeed = _elasticityBounceMoveSpeed;
		info._punchFlyingDistance = _punchFlyingDistance;
		info._throwFlyingDistance = _throwFlyingDistance;
		info._elasticityRandFlyingDistanceMin = _elasticityRandFlyingDistanceMin;
		info._elasticityRandFlyingDistanceMax = _elasticityRandFlyingDistanceMax;
		info._flyAddHeight = _flyAddHeight;
		info._canFallHeightInKick = _canFallHeightInKick;
		info._canClimbHeightInKick = _canClimbHeightInKick;
		info._stopAtTheCliffWhenKicked = _stopAtTheCliffWhenKicked;
		info._firePassableOver = _firePassableOver;
		info._canBlastClimbHeight = _canBlastClimbHeight;
		info._canBlastFallHeight = _canBlastFallHeight;
		info._stopSlideWhenFallAfterKick = _stopSlideWhenFallAfterKick;
		info._stopSlideWhenBounceAfterKick = _stopSlideWhenBounceAfterKick;
		info._elasticityRandBounceCountMin = _elasticityRandBounceCountMin;
		info._elasticityRandBounceCountMax = _elasticityRandBounceCountMax;
		info._elasticityRandBounceWeightFront = _elasticityRandBounceWeightFront;
		info._elasticityRandBounceWeightLeft = _elasticityRandBounceWeightLeft;
		info._elasticityRandBounceWeightRight = _elasticityRandBounceWeightRight;
		info._elasticityRandBounceWeightBack = _elasticityRandBounceWeightBack;
		info._camShakeFirePower = _camShakeFirePower;
		info._sexyBombExplosionTime = _sexyBombExplosionTime;
		info._sexyBombProximityExplosionTime = _sexyBombProximityExplosionTime;
		info._plasmaBombExplosionTimeMin = _plasmaBombExplosionTimeMin;
		info._plasmaBombExplosionTimeMax = _plasmaBombExplosionTimeMax;
		info._throwFlyingDistanceWhenRevengeCart = _throwFlyingDistanceWhenRevengeCart;
		info._throwFlyingDistanceWhenRevengeCartClassic = _throwFlyingDistanceWhenRevengeCartClassic;

		return info;
	}
}
