/*
 * Holds the killer skill's duration, move speed and cool time as read-only serialized floats.
 * clone copies all three into a fresh instance, so a new field needs a matching line there.
 */
using UnityEngine;

public class PlayerSkillKillerDefData : AbstractExcelData<PlayerSkillKillerDefData> {

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_killerTime;
	public float killerTime {
		get {
			return	_killerTime;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_killerMoveSpeed;
	/// <summary>
	/// Returned as stored with no clamping, so a zero or negative value reaches callers unchanged.
	/// </summary>
	public float killerMoveSpeed {
		get {
			return	_killerMoveSpeed;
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

	public PlayerSkillKillerDefData() {
	}

	/// <summary>
	/// All three fields are copied by value.
	/// </summary>
	public override PlayerSkillKillerDefData clone() {
		PlayerSkillKillerDefData instance	= PlayerSkillKillerDefData.CreateInstance<PlayerSkillKillerDefData>();

		instance._killerTime				= this._killerTime;
		instance._killerMoveSpeed			= this._killerMoveSpeed;
		instance._coolTime					= this._coolTime;

		return instance;
	}
}
