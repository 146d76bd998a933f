/*
 * Holds only the source-of-sick skill's cool time as a read-only serialized float. clone copies it
 * into a fresh instance from CreateInstance.
 */
using UnityEngine;

public class PlayerSkillSourceOfSickDefData : AbstractExcelData<PlayerSkillSourceOfSickDefData> {

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_coolTime;
	public float coolTime {
		get {
			return	_coolTime;
		}
	}

	// ------------------------------------------------

	public PlayerSkillSourceOfSickDefData() {
	}

	/// <summary>
	/// The one field copied here is the whole state of the class.
	/// </summary>
	public override PlayerSkillSourceOfSickDefData clone() {
		PlayerSkillSourceOfSickDefData instance		= PlayerSkillSourceOfSickDefData.CreateInstance<PlayerSkillSourceOfSickDefData>();

		instance._coolTime							= this._coolTime;

		return instance;
	}
}
