/*
 * Holds the shield skill's prepare time, minimum and maximum shield time, post-wait time and
 * cool-down time as serialized floats behind getters. clone copies all five into a new instance
 * from CreateInstance.
 */
using UnityEngine;

public class PlayerSkillShieldDefData : AbstractExcelData<PlayerSkillShieldDefData> {

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_prepareTime;
	public float prepareTime {
		get {
			return	_prepareTime;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_shieldTimeMin;
	/// <summary>
	/// Min and max are separate stored values and are not compared with each other here.
	/// </summary>
	public float shieldTimeMin {
		get {
			return	_shieldTimeMin;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_shieldTimeMax;
	public float shieldTimeMax {
		get {
			return	_shieldTimeMax;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_postWaitTime;
	public float postWaitTime {
		get {
			return	_postWaitTime;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_coolDownTime;
	/// <summary>
	/// Named coolDownTime rather than coolTime as in the other skill definitions, so code reading
	/// it must use this getter.
	/// </summary>
	public float coolDownTime {
		get {
			return	_coolDownTime;
		}
	}

	// ------------------------------------------------

	public PlayerSkillShieldDefData() {
	}

	/// <summary>
	/// All five fields are floats, so the copy shares no state with this instance.
	/// </summary>
	public override PlayerSkillShieldDefData clone() {
		PlayerSkillShieldDefData instance			= PlayerSkillShieldDefData.CreateInstance<PlayerSkillShieldDefData>();

		instance._prepareTime						= this._prepareTime;
		instance._shieldTimeMin						= this._shieldTimeMin;
		instance._shieldTimeMax						= this._shieldTimeMax;
		instance._postWaitTime						= this._postWaitTime;
		instance._coolDownTime						= this._coolDownTime;

		return instance;
	}
}
