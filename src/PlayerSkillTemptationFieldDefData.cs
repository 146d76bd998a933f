/*
 * Holds the temptation-field skill's prepare time, post-wait time, temptation time and cool time
 * as serialized floats exposed only through getters. clone copies all four into a fresh instance
 * from CreateInstance, so any new field must be added there.
 */
using UnityEngine;

public class PlayerSkillTemptationFieldDefData : AbstractExcelData<PlayerSkillTemptationFieldDefData> {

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
	private float			_postWaitTime;
	public float postWaitTime {
		get {
			return	_postWaitTime;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_temptationTime;
	/// <summary>
	/// Returned as stored with no clamping, so zero or negative data passes straight to callers.
	/// </summary>
	public float temptationTime {
		get {
			return	_temptationTime;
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

	public PlayerSkillTemptationFieldDefData() {
	}

	/// <summary>
	/// A plain value copy; the new instance shares nothing with this one.
	/// </summary>
	public override PlayerSkillTemptationFieldDefData clone() {
		PlayerSkillTemptationFieldDefData instance	= PlayerSkillTemptationFieldDefData.CreateInstance<PlayerSkillTemptationFieldDefData>();

		instance._prepareTime								= this._prepareTime;
		instance._postWaitTime								= this._postWaitTime;
		instance._temptationTime							= this._temptationTime;
		instance._coolTime									= this._coolTime;

		return instance;
	}
}
