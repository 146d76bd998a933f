/*
 * Holds the movement speeds and bomb timings used while a player is under a debuff, each in a
 * private serialized field behind a read-only property; clone returns a copy with all five values.
 */
using UnityEngine;

[Category("デバフ")]
public class DebuffDefData : AbstractExcelData<DebuffDefData>
{
	/// <summary>加速デバフに掛けられた時の移動速度</summary>
	public float fastSpeed { get { return _fastSpeed; } }
	[SerializeField]
	[Tooltip("加速デバフに掛けられた時の移動速度")]
	[Label("加速デバフ速度")]
	float _fastSpeed;

	/// <summary>はな垂れデバフに掛けられた時の移動速度</summary>
	public float slowSpeed { get { return _slowSpeed; } }
	[SerializeField]
	[Tooltip("はな垂れデバフに掛けられた時の移動速度")]
	[Label("はな垂れデバフ速度")]
	float _slowSpeed;

	/// <summary>しょんべんデバフの次弾投下のに要する時間</summary>
	public float autoPutBombInterval { get { return _autoPutBombInterval; } }
	[SerializeField]
	[Tooltip("しょんべんデバフの次弾投下のに要する時間")]
	[Label("しょんべん間隔")]
	float _autoPutBombInterval;

	/// <summary>せっかちデバフで設置された時の爆発時間</summary>
	public float impatientExplosionTime { get { return _impatientExplosionTime; } }
	/// <summary>
	/// Separate fuse times for the impatient and leisurely debuffs, so each can differ from the
	/// normal placed-bomb fuse in BombDefData.
	/// </summary>
	[SerializeField]
	[Tooltip("せっかちデバフで設置された時の爆発時間")]
	[Label("加速デバフ時爆発時間")]
	float _impatientExplosionTime;

	/// <summary>のんびりデバフで設置された時の爆発時間</summary>
	public float leisurelyExplosionTime { get { return _leisurelyExplosionTime; } }
	[SerializeField]
	[Tooltip("のんびりデバフで設置された時の爆発時間")]
	[Label("減速デバフ時爆発時間")]
	float _leisurelyExplosionTime;



	// ---------------------------------------------------

	/// <summary>
	/// コピー
	/// </summary>
	public override DebuffDefData clone()
	{
		// All fields are floats, so copying each one gives a fully independent instance.
		var info = ScriptableObject.CreateInstance<DebuffDefData>();

		info._fastSpeed = _fastSpeed;
		info._slowSpeed = _slowSpeed;
		info._autoPutBombInterval = _autoPutBombInterval;
		info._impatientExplosionTime = _impatientExplosionTime;
		info._leisurelyExplosionTime = _leisurelyExplosionTime;

		return info;
	}

}
