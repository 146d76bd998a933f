/*
 * Supplies the warp skill's start, loop and end clips plus a start and an end effect.
 * instantiateInternal copies all five references into a new instance, then builds a two-slot
 * effect table in EFF order and flags both slots. destroyContent clears all five before the base
 * teardown.
 */
using UnityEngine;


public class PlayerSkillWarpAssets : AbstractPlayerSkillAssets {

	/// <summary>
	/// START is slot 0 and END is slot 1, matching the order of the array in instantiateInternal.
	/// </summary>
	public new enum EFF {
		START		= 0,
		END,
		MAX
	}

	[SerializeField]
	private AnimationClip			_startClip;
	[SerializeField]
	private AnimationClip			_warpClip;
	[SerializeField]
	private AnimationClip			_endClip;

	[SerializeField]
	private GameObject				_startEff;
	[SerializeField]
	private GameObject				_endEff;

	// ------------------------------------------------
	// AbstractPlayerSkillAssets

	public override AnimationClip startClip {
		get {
			return _startClip;
		}
	}

	/// <summary>
	/// The loop clip is the serialized _warpClip.
	/// </summary>
	public override AnimationClip loopClip {
		get {
			return _warpClip;
		}
	}

	public override AnimationClip endClip {
		get {
			return _endClip;
		}
	}

	public override AnimationClip oneShotClip {
		get {
			return null;
		}
	}

	// ------------------------------------------------
	// AbstractPlayerSkillAssets

	public override void destroyContent() {
		_startClip		= null;
		_warpClip		= null;
		_endClip		= null;

		_startEff		= null;
		_endEff			= null;

		base.destroyContent();
	}

	protected override AbstractPlayerSkillAssets instantiateInternal() {
		PlayerSkillWarpAssets assets	= PlayerSkillWarpAssets.CreateInstance<PlayerSkillWarpAssets>();

		assets._startClip	= this._startClip;
		assets._warpClip	= this._warpClip;
		assets._endClip		= this._endClip;

		assets._startEff	= this._startEff;
		assets._endEff		= this._endEff;

		// Built from this object's prefabs, which were just copied to the new instance, so both
		// hold the same references.
		assets.effects.create( new GameObject[]{	_startEff, _endEff	} );
		assets.effects.setIsAutoSwitchActive( (int)EFF.START, true );
		assets.effects.setIsAutoSwitchActive( (int)EFF.END, true );

		return assets;
	}
}
