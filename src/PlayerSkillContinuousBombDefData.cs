/*
 * Holds the continuous-bomb skill's put interval and cool time as read-only serialized values.
 * clone copies both into a fresh instance, so any new field must be copied there too.
 */
using UnityEngine;

public class PlayerSkillContinuousBombDefData : AbstractExcelData<PlayerSkillContinuousBombDefData> {

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_putInterval;
	public float putInterval {
		get {
			return	_putInterval;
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

	public PlayerSkillContinuousBombDefData() {
	}

	/// <summary>
	/// Both fields are floats, so the copy is independent of this instance.
	/// </summary>
	public override PlayerSkillContinuousBombDefData clone() {
		PlayerSkillContinuousBombDefData instance	= PlayerSkillContinuousBombDefData.CreateInstance<PlayerSkillContinuousBombDefData>();

		instance._putInterval						= this._putInterval;
		instance._coolTime							= this._coolTime;

		return instance;
	}
}
