/*
 * Supplies one trace effect and no animation clips; every clip getter returns null.
 * instantiateInternal copies the effect prefab into a new instance and builds a one-slot effect
 * table from it.
 */
using UnityEngine;


public class PlayerSkillTraceAssets : AbstractPlayerSkillAssets {

	public new enum EFF {
		TRACE		= 0,
		MAX
	}

	[SerializeField]
	private GameObject				_traceEff;

	// ------------------------------------------------
	// AbstractPlayerSkillAssets

	public override AnimationClip startClip {
		get {
			return null;
		}
	}

	public override AnimationClip loopClip {
		get {
			return null;
		}
	}

	public override AnimationClip endClip {
		get {
			return null;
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
		// The effect prefab is the only serialized reference this class owns, so it is the one
		// cleared.
		_traceEff		= null;

		base.destroyContent();
	}

	protected override AbstractPlayerSkillAssets instantiateInternal() {
		PlayerSkillTraceAssets assets	= PlayerSkillTraceAssets.CreateInstance<PlayerSkillTraceAssets>();

		assets._traceEff				= this._traceEff;

		// TRACE is slot 0 of this one-element table.
		assets.effects.create( new GameObject[]{	_traceEff	} );
		assets.effects.setIsAutoSwitchActive( (int)EFF.TRACE, true );

		return assets;
	}
}
