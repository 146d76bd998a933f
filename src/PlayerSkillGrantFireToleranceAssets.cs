/*
 * Supplies the fire-tolerance skill's start, loop and end clips plus one start effect.
 * instantiateInternal copies the clips into a new instance and builds that instance's effect table
 * from the single effect. destroyContent clears the clips before calling the base class.
 */
using UnityEngine;


public class PlayerSkillGrantFireToleranceAssets : AbstractPlayerSkillAssets {

	/// <summary>
	/// Index into the effect table built in instantiateInternal; START must stay 0 to match the
	/// one-element array.
	/// </summary>
	public new enum EFF {
		START		= 0,
		MAX
	}

	[SerializeField]
	private GameObject				_startEff;

	[SerializeField]
	private AnimationClip			_startClip;
	[SerializeField]
	private AnimationClip			_loopClip;
	[SerializeField]
	private AnimationClip			_endClip;

	// ------------------------------------------------
	// AbstractPlayerSkillAssets

	public override AnimationClip startClip {
		get {
			return _startClip;
		}
	}

	public override AnimationClip loopClip {
		get {
			return _loopClip;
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
		_loopClip		= null;
		_endClip		= null;

		base.destroyContent();
	}

	protected override AbstractPlayerSkillAssets instantiateInternal() {
		PlayerSkillGrantFireToleranceAssets assets	= PlayerSkillGrantFireToleranceAssets.CreateInstance<PlayerSkillGrantFireToleranceAssets>();

		assets._startClip	= this._startClip;
		assets._loopClip	= this._loopClip;
		assets._endClip		= this._endClip;

		// The effect prefab goes into the table only; it is not copied into the new instance's own
		// _startEff field.
		assets.effects.create( new GameObject[]{	_startEff	} );
		assets.effects.setIsAutoSwitchActive( (int)EFF.START, true );

		return assets;
	}
}
