/*
 * Holds four speed-up skill values as read-only serialized floats. clone copies each one into a
 * fresh instance from CreateInstance, so a new field must be added to clone as well.
 */
using UnityEngine;

public class PlayerSkillSpeedUpDefData : AbstractExcelData<PlayerSkillSpeedUpDefData> {

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_startableVecThreshold;
	/// <summary>
	/// Returned exactly as serialized; any comparison against it happens in callers.
	/// </summary>
	public float startableVecThreshold {
		get {
			return	_startableVecThreshold;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_moveSpeed;
	public float moveSpeed {
		get {
			return	_moveSpeed;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_toFixForwardDot;
	public float toFixForwardDot {
		get {
			return	_toFixForwardDot;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_coolTime;
	public float coolTime {
		get {
			return	_coolTime;
		}
	}

	// ------------------------------------------------

	public PlayerSkillSpeedUpDefData() {
	}

	/// <summary>
	/// Value copy of all four floats.
	/// </summary>
	public override PlayerSkillSpeedUpDefData clone() {
		PlayerSkillSpeedUpDefData instance			= PlayerSkillSpeedUpDefData.CreateInstance<PlayerSkillSpeedUpDefData>();

		instance._startableVecThreshold				= this._startableVecThreshold;
		instance._moveSpeed							= this._moveSpeed;
		instance._toFixForwardDot					= this._toFixForwardDot;
		instance._coolTime							= this._coolTime;

		return instance;
	}
}
