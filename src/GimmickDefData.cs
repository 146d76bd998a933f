/*
 * Holds timing and speed values for stage gimmicks such as launch shafts, trampolines, moving
 * floors and conveyor belts; each is a private serialized float exposed read-only, and clone
 * copies all five.
 */
using UnityEngine;

[Category("ギミック")]
public class GimmickDefData : AbstractExcelData<GimmickDefData>
{
	/// <summary>発射口の切り替わる時間[秒]</summary>
	public float shaftActivateInterval { get { return _shaftActivateInterval; } }
	[SerializeField]
	[Tooltip("発射口の切り替わる時間[秒]")]
	[Label("発射口切替時間")]
	float _shaftActivateInterval;

	/// <summary>トランポリンの切り替わる時間[秒]</summary>
	public float trampolineActivateInterval { get { return _trampolineActivateInterval; } }
	[SerializeField]
	[Tooltip("トランポリンの切り替わる時間[秒]")]
	[Label("トランポリン切替時間")]
	float _trampolineActivateInterval;


	/// <summary>動く床の動く処理の間に停止する時間</summary>
	public float moveFloorStopTime { get { return _moveFloorStopTime; } }
	/// <summary>
	/// The moving floor has separate stop time and speed, so the pause between moves can be changed
	/// without altering how fast it travels.
	/// </summary>
	[SerializeField]
	[Tooltip("動く床の動く処理の間に停止する時間")]
	[Label("動く床停止時間")]
	float _moveFloorStopTime;

	/// <summary>動く床の動く速度</summary>
	public float moveFloorSpeed { get { return _moveFloorSpeed; } }
	[SerializeField]
	[Tooltip("動く床の動く速度")]
	[Label("動く床の動く速度")]
	float _moveFloorSpeed;


	/// <summary>ベルトコンベアの速度</summary>
	public float beltConveyorSpeed { get { return _beltConveyorSpeed; } }
	[SerializeField]
	[Tooltip("動く床の動く速度")]
	[Label("ベルコン速度")]
	float _beltConveyorSpeed;


	// ---------------------------------------------------

	/// <summary>
	/// コピー
	/// </summary>
	public override GimmickDefData clone()
	{
		// A new instance starts with zeroed floats before each field below is copied in.
		var info = ScriptableObject.CreateInstance<GimmickDefData>();

		info._shaftActivateInterval = _shaftActivateInterval;
		info._trampolineActivateInterval = _trampolineActivateInterval;
		info._moveFloorStopTime = _moveFloorStopTime;
		info._moveFloorSpeed = _moveFloorSpeed;
		info._beltConveyorSpeed = _beltConveyorSpeed;

		return info;
	}
}
