/*
 * Holds the slide-mine skill's tuning values as serialized private fields behind read-only
 * getters, so nothing outside the class can change them after load. layCount is also read by
 * PlayerSkillBombSlideMineAssets to size its detonation effect range. clone copies every field
 * into a fresh instance from CreateInstance. A field added here must also be copied in clone, or
 * the copy will keep its default.
 */
using UnityEngine;

public class PlayerSkillBombSlideMineDefData : AbstractExcelData<PlayerSkillBombSlideMineDefData> {

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private int				_layCount;
	/// <summary>
	/// Number of detonation slots the asset copy reserves; 0 reserves none.
	/// </summary>
	public int layCount {
		get {
			return	_layCount;
		}
	}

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
	private float			_areaDuration;
	public float areaDuration {
		get {
			return	_areaDuration;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private int				_slideLength;
	/// <summary>
	/// Stored as an int, unlike the float slideSpeed beside it.
	/// </summary>
	public int slideLength {
		get {
			return	_slideLength;
		}
	}

	//--------------------------------------------------------------------------------------
	[SerializeField]
	private float			_slideSpeed;
	public float slideSpeed {
		get {
			return	_slideSpeed;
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

	public PlayerSkillBombSlideMineDefData() {
	}

	/// <summary>
	/// A field-by-field copy in which every field is a value type, so the copy shares nothing with
	/// this instance.
	/// </summary>
	public override PlayerSkillBombSlideMineDefData clone() {
		PlayerSkillBombSlideMineDefData instance	= PlayerSkillBombSlideMineDefData.CreateInstance<PlayerSkillBombSlideMineDefData>();

		instance._layCount							= this._layCount;
		instance._prepareTime						= this._prepareTime;
		instance._areaDuration						= this._areaDuration;
		instance._slideLength						= this._slideLength;
		instance._slideSpeed						= this._slideSpeed;
		instance._coolTime							= this._coolTime;

		return instance;
	}
}
