/*
 * Holds the fire-tolerance skill's timing, knock-back and cool time values as serialized fields
 * exposed only through getters. clone copies all six fields into a new instance from
 * CreateInstance. Any field left out of clone reads as its default on the copy.
 */
using UnityEngine;

public class PlayerSkillGrantFireToleranceDefData : AbstractExcelData<PlayerSkillGrantFireToleranceDefData> {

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
	private float			_grantTime;
	/// <summary>
	/// Kept separate from buffDuration; this class does not relate the two values.
	/// </summary>
	public float grantTime {
		get {
			return	_grantTime;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_buffDuration;
	public float buffDuration {
		get {
			return	_buffDuration;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private int				_knockBackLength;
	/// <summary>
	/// An int, while knockBackSpeed is a float; arithmetic mixing them promotes this value to
	/// float.
	/// </summary>
	public int knockBackLength {
		get {
			return	_knockBackLength;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_knockBackSpeed;
	public float knockBackSpeed {
		get {
			return	_knockBackSpeed;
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

	public PlayerSkillGrantFireToleranceDefData() {
	}

	/// <summary>
	/// Copies field by field, and each assignment is independent, so their order does not matter.
	/// </summary>
	public override PlayerSkillGrantFireToleranceDefData clone() {
		PlayerSkillGrantFireToleranceDefData instance	= PlayerSkillGrantFireToleranceDefData.CreateInstance<PlayerSkillGrantFireToleranceDefData>();

		instance._prepareTime							= this._prepareTime;
		instance._grantTime								= this._grantTime;
		instance._buffDuration							= this._buffDuration;
		instance._knockBackLength						= this._knockBackLength;
		instance._knockBackSpeed						= this._knockBackSpeed;
		instance._coolTime								= this._coolTime;

		return instance;
	}
}
