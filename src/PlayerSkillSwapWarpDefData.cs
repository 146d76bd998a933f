/*
 * Holds the swap-warp skill's prepare, vanishing and cool times as floats and its warpable range
 * as an int, all serialized and read-only. clone copies the four fields into a fresh instance from
 * CreateInstance.
 */
using UnityEngine;

public class PlayerSkillSwapWarpDefData : AbstractExcelData<PlayerSkillSwapWarpDefData> {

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
	private float			_vanishingTime;
	public float vanishingTime {
		get {
			return	_vanishingTime;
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

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private int				_warpableRange;
	/// <summary>
	/// An int, unlike the float timings. The field set matches PlayerSkillWarpDefData, but the two
	/// are separate types.
	/// </summary>
	public int warpableRange {
		get {
			return	_warpableRange;
		}
	}

	// ------------------------------------------------

	public PlayerSkillSwapWarpDefData() {
	}

	/// <summary>
	/// Every field is copied by value.
	/// </summary>
	public override PlayerSkillSwapWarpDefData clone() {
		PlayerSkillSwapWarpDefData instance			= PlayerSkillSwapWarpDefData.CreateInstance<PlayerSkillSwapWarpDefData>();

		instance._prepareTime						= this._prepareTime;
		instance._vanishingTime						= this._vanishingTime;
		instance._coolTime							= this._coolTime;
		instance._warpableRange						= this._warpableRange;

		return instance;
	}
}
