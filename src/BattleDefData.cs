/*
 * Holds the fixed numbers that tune a battle, each kept in a private serialized field and exposed
 * only through a read-only property, so gameplay code can read a value but cannot change it
 * through this type. The values are grouped into player count, UI and audio timing, falling and
 * gravity, screen shake, block placement and bounce, and per-mode result timing. Since clone calls
 * ScriptableObject.CreateInstance for this type, it is a ScriptableObject, and Unity fills the
 * fields through SerializeField rather than through code here. clone, the one method declared
 * here, builds a detached copy field by field.
 */
using UnityEngine;

[Category("戦闘基本定数")]
public class BattleDefData : AbstractExcelData<BattleDefData>
{
	/// <summary>プレイヤーの数上限</summary>
	public int playerMax { get { return _playerMax; } }
	/// <summary>
	/// Every value below follows this same pattern: a private field marked SerializeField so Unity
	/// can write it, and a getter-only property above it, so no caller can assign a new value after
	/// loading.
	/// </summary>
	[SerializeField]
	[Tooltip("プレイヤーの数上限")]
	[Label("プレイヤー最大数")]
	int _playerMax;

	// --- UI ------------------------------------------
	/// <summary>
	/// UIのReady表示開始開始時間[秒]
	/// </summary>
	public float uiReadyStartSec { get { return _uiReadyStartSec; } }
	[SerializeField]
	[Tooltip("UIのReady表示開始開始時間[秒]")]
	[Label("Ready表示開始時間")]
	float _uiReadyStartSec;

	/// <summary>
	/// UIのReady待機時間[秒]
	/// </summary>
	public float uiReadyWaitSec { get { return _uiReadyWaitSec; } }
	/// <summary>
	/// Float seconds, so fractional waits such as 1.5 are allowed; no range check is made here, so
	/// a negative value would be stored as entered.
	/// </summary>
	[SerializeField]
	[Tooltip("UIのReady待機時間[秒]")]
	[Label("Ready待機時間")]
	float _uiReadyWaitSec;

	/// <summary>
	/// UIのチュートリアル時のReady待機時間[秒]
	/// </summary>
	public float uiReadyWaitSecWhenTutorial { get { return _uiReadyWaitSecWhenTutorial; } }
	/// <summary>
	/// Kept apart from the normal Ready wait so tutorial pacing can be tuned without changing
	/// regular battles.
	/// </summary>
	[SerializeField]
	[Tooltip("UIのチュートリアル時のReady待機時間[秒]")]
	[Label("チュートリアル時のReady待機時間")]
	float _uiReadyWaitSecWhenTutorial;

	/// <summary>BGMクロスフェード時間[秒]</summary>
	public float bgmCrossFadeSec { get { return _bgmCrossFadeSec; } }
	[SerializeField]
	[Tooltip("BGMクロスフェード時間[秒]")]
	[Label("BGMクロスフェード時間")]
	float _bgmCrossFadeSec;

	// --- プレイヤー ------------------------------------------
	/// <summary>重力有効フラグ</summary>
	public bool usingGravityWhenFall { get { return _usingGravityWhenFall; } }
	/// <summary>
	/// Only a flag: the fall speed, gravity and pressure vectors below are stored whatever its
	/// value, and this class does not decide which of them applies.
	/// </summary>
	[SerializeField]
	[Tooltip("重力有効フラグ")]
	[Label("重力有効")]
	bool _usingGravityWhenFall;

	/// <summary>落下時の移動速度</summary>
	public Vector3 fallMoveSpeed { get { return _fallMoveSpeed; } }
	/// <summary>
	/// Starts at Vector3.zero, so a new instance, including the one clone begins from, has no fall
	/// motion until a value is assigned.
	/// </summary>
	[SerializeField]
	[Tooltip("落下時の移動速度")]
	[Label("落下移動速度")]
	Vector3 _fallMoveSpeed = Vector3.zero;

	/// <summary>重力</summary>
	public Vector3 gravity { get { return _gravity; } }
	[SerializeField]
	[Tooltip("重力")]
	[Label("重力")]
	Vector3 _gravity = Vector3.zero;

	/// <summary>圧力重力</summary>
	public Vector3 pressureG { get { return _pressureG; } }
	[SerializeField]
	[Tooltip("圧力重力")]
	[Label("圧力重力")]
	Vector3 _pressureG = Vector3.zero;


	// --- バトル ------------------------------------------
	/// <summary>振動の時間[秒]</summary>
	public float shakeTime { get { return _shakeTime; } }
	/// <summary>
	/// The five shake values are stored independently; nothing here links duration, re-shake
	/// interval, amplitude, frequency and decay.
	/// </summary>
	[SerializeField]
	[Label("振動の時間[秒]")]
	float _shakeTime;

	/// <summary>振動の再振動間隔[秒]</summary>
	public float shakeTimeInterval { get { return _shakeTimeInterval; } }
	[SerializeField]
	[Label("振動の再振動間隔[秒]")]
	float _shakeTimeInterval;

	/// <summary>振動の振幅</summary>
	public float shakeAmptitude { get { return _shakeAmptitude; } }
	[SerializeField]
	[Label("振動の振幅")]
	float _shakeAmptitude;

	/// <summary>振動の周波数[Hz]</summary>
	public float shakeHz { get { return _shakeHz; } }
	/// <summary>
	/// In hertz, cycles per second: a value of 10 gives ten oscillations each second, one cycle
	/// every 0.1 seconds.
	/// </summary>
	[SerializeField]
	[Label("振動の周波数[Hz]")]
	float _shakeHz;

	/// <summary>振動の減衰率</summary>
	public float shakeDecay { get { return _shakeDecay; } }
	[SerializeField]
	[Label("振動の減衰率")]
	float _shakeDecay;

	/// <summary>ブロックが配置されたマスに新たに配置する確率</summary>
	public int randomBlockPlacementRate { get { return _randomBlockPlacementRate; } }
	/// <summary>
	/// An integer percentage, so 25 means 25 percent, not 0.25; values outside 0 to 100 are not
	/// rejected here.
	/// </summary>
	[SerializeField]
	[Label("ブロックの配置確率[%]")]
	int _randomBlockPlacementRate;

	/// <summary>爆破跳ね返り回数</summary>
	public int permitBounceCount { get { return _permitBounceCount; } }
	[SerializeField]
	[Label("爆破跳ね返り回数")]
	int _permitBounceCount;

	// ---  リザルト ------------------------------------------

	/// <summary>ストーリー・ストーリーHARD リザルトウェイト時間[秒]</summary>
	public float storyResultWaitTime { get { return _storyResultWaitTime; } }
	/// <summary>
	/// Story, multi-win and multi-draw each repeat the same three values (wait, character animation
	/// delay, rotation lerp seconds), so every result type can be timed on its own.
	/// </summary>
	[SerializeField]
	[Tooltip("ストーリー・ストーリーHARD リザルトウェイト時間[秒]")]
	[Label("Storyリザルトウェイト時間")]
	float _storyResultWaitTime;

	/// <summary>ストーリー・ストーリーHARD リザルト時のキャラクターアニメーションディレイ時間</summary>
	public float storyResultStartPlayerAnimDelay { get { return _storyResultStartPlayerAnimDelay; } }
	[SerializeField]
	[Tooltip("ストーリー・ストーリーHARD リザルト時のキャラクターアニメーションディレイ時間")]
	[Label("Storyリザルトアニメーションディレイ")]
	float _storyResultStartPlayerAnimDelay;

	/// <summary>ストーリー・ストーリーHARD リザルト時のキャラクター回転Lerpを掛ける秒数</summary>
	public float storyResultRotLerpBySec { get { return _storyResultRotLerpBySec; } }
	[SerializeField]
	[Tooltip("ストーリー・ストーリーHARD リザルト時のキャラクター回転Lerpを掛ける秒数")]
	[Label("Storyリザルト回転Lerp")]
	float _storyResultRotLerpBySec;


	/// <summary>マルチ 勝利 リザルトウェイト時間[秒]</summary>
	public float multiWinResultWaitTime { get { return _multiWinResultWaitTime; } }
	[SerializeField]
	[Tooltip("マルチ 勝利 リザルトウェイト時間[秒]")]
	[Label("Multi-Winリザルトウェイト時間")]
	float _multiWinResultWaitTime;

	/// <summary>マルチ 勝利 リザルト時のキャラクターアニメーションディレイ時間</summary>
	public float multiWinResultStartPlayerAnimDelay { get { return _multiWinResultStartPlayerAnimDelay; } }
	[SerializeField]
	[Tooltip("マルチ 勝利 リザルト時のキャラクターアニメーションディレイ時間")]
	[Label("Multi-Winリザルトアニメーションディレイ")]
	float _multiWinResultStartPlayerAnimDelay;

	/// <summary>マルチ 勝利 リザルト時のキャラクター回転Lerpを掛ける秒数</summary>
	public float multiWinResultRotLerpBySec { get { return _multiWinResultRotLerpBySec; } }
	[SerializeField]
	[Tooltip("マルチ 勝利 リザルト時のキャラクター回転Lerpを掛ける秒数")]
	[Label("Multi-Winリザルト回転Lerp")]
	float _multiWinResultRotLerpBySec;


	/// <summary>マルチ 引き分け リザルトウェイト時間[秒]</summary>
	public float multiDrawResultWaitTime { get { return _multiDrawResultWaitTime; } }
	[SerializeField]
	[Tooltip("マルチ 引き分け リザルトウェイト時間[秒]")]
	[Label("Multi-Drawリザルトウェイト時間")]
	float _multiDrawResultWaitTime;

	/// <summary>マルチ 引き分け リザルト時のキャラクターアニメーションディレイ時間</summary>
	public float multiDrawResultStartPlayerAnimDelay { get { return _multiDrawResultStartPlayerAnimDelay; } }
	[SerializeField]
	[Tooltip("マルチ 引き分け リザルト時のキャラクターアニメーションディレイ時間")]
	[Label("Multi-Drawリザルトアニメーションディレイ")]
	float _multiDrawResultStartPlayerAnimDelay;

	/// <summary>マルチ 引き分け リザルト時のキャラクター回転Lerpを掛ける秒数</summary>
	public float multiDrawResultRotLerpBySec { get { return _multiDrawResultRotLerpBySec; } }
	[SerializeField]
	[Tooltip("マルチ 引き分け リザルト時のキャラクター回転Lerpを掛ける秒数")]
	[Label("Multi-Drawリザルト回転Lerp")]
	float _multiDrawResultRotLerpBySec;

	/// <summary>最小ロールオフ減衰距離割合</summary>
	public float minRolloffRangeRate { get { return _minRolloffRangeRate; } }
	[SerializeField]
	[Tooltip("最小ロールオフ減衰距離割合")]
	[Label("最小ロールオフ減衰距離割合")]
	float _minRolloffRangeRate;

	/// <summary>軸固定ドット値</summary>
	public float axisFixDot { get { return _axisFixDot; } }
	[SerializeField]
	[Tooltip("軸固定ドット値")]
	[Label("軸固定ドット値")]
	float _axisFixDot;

	// ---------------------------------------------------

	/// <summary>
	/// コピー
	/// </summary>
	public override BattleDefData clone()
	{
		// CreateInstance runs the field initializers, so any field not copied below would keep its
		// default: 0, false, or Vector3.zero for the three vectors.
		var info = ScriptableObject.CreateInstance<BattleDefData>();

		// Each serialized field is copied once; all are value types (int, float, bool, Vector3),
		// so the copy shares no state with the source and changing one leaves the other as it was.
		// A field added to the class must be added here too, or clones silently lose its value.
		info._playerMax = _playerMax;
		info._uiReadyStartSec = _uiReadyStartSec;
		info._uiReadyWaitSec = _uiReadyWaitSec;
		info._uiReadyWaitSecWhenTutorial = _uiReadyWaitSecWhenTutorial;
		info._bgmCrossFadeSec = _bgmCrossFadeSec;
		info._usingGravityWhenFall = _usingGravityWhenFall;
		info._fallMoveSpeed = _fallMoveSpeed;
		info._gravity = _gravity;
		info._pressureG = _pressureG;
		info._shakeTime = _shakeTime;
		info._shakeTimeInterval = _shakeTimeInterval;
		info._shakeAmptitude = _shakeAmptitude;
		info._shakeHz = _shakeHz;
		info._shakeDecay = _shakeDecay;
		info._randomBlockPlacementRate = _randomBlockPlacementRate;
		info._permitBounceCount = _permitBounceCount;
		info._storyResultWaitTime = _storyResultWaitTime;
		info._storyResultStartPlayerAnimDelay = _storyResultStartPlayerAnimDelay;
		info._storyResultRotLerpBySec = _storyResultRotLerpBySec;
		info._multiWinResultWaitTime = _multiWinResultWaitTime;
		info._multiWinResultStartPlayerAnimDelay = _multiWinResultStartPlayerAnimDelay;
		info._multiWinResultRotLerpBySec = _multiWinResultRotLerpBySec;
		info._multiDrawResultWaitTime = _multiDrawResultWaitTime;
		info._multiDrawResultStartPlayerAnimDelay = _multiDrawResultStartPlayerAnimDelay;
		info._multiDrawResultRotLerpBySec = _multiDrawResultRotLerpBySec;
		info._minRolloffRangeRate = _minRolloffRangeRate;
		info._axisFixDot = _axisFixDot;

		// A fresh object is returned on every call, so repeated cloning produces repeated
		// instances rather than sharing one.
		return info;
	}
}
