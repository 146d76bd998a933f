/*
 * Holds a cart's move speed, bomb reload time, go-out time and go-out speed as serialized floats
 * behind getters. Unlike the player skill definitions, it has no cool time. clone copies all four
 * into a fresh instance from CreateInstance.
 */
using UnityEngine;

public class RevengeCartDefData : AbstractExcelData<RevengeCartDefData> {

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
	private float			_bombReloadTime;
	/// <summary>
	/// Returned as stored; this class applies no lower bound.
	/// </summary>
	public float bombReloadTime {
		get {
			return	_bombReloadTime;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_goOutTime;
	public float goOutTime {
		get {
			return	_goOutTime;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_goOutSpeed;
	public float goOutSpeed {
		get {
			return	_goOutSpeed;
		}
	}

	// ------------------------------------------------

	public RevengeCartDefData() {
	}

	/// <summary>
	/// Each float is copied by value. A field added later must also be added here, or the clone
	/// keeps its default.
	/// </summary>
	public override RevengeCartDefData clone() {
		RevengeCartDefData instance			= RevengeCartDefData.CreateInstance<RevengeCartDefData>();

		instance._moveSpeed					= this._moveSpeed;
		instance._bombReloadTime			= this._bombReloadTime;
		instance._goOutTime					= this._goOutTime;
		instance._goOutSpeed				= this._goOutSpeed;

		return instance;
	}
}
