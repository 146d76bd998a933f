/*
 * Supplies a single one-shot clip for the killer skill and reports null for the start, loop and
 * end clips. instantiateInternal copies only that clip into a new instance; no effect table or
 * sound labels are set up.
 */
using UnityEngine;


public class PlayerSkillKillerAssets : AbstractPlayerSkillAssets {

	[SerializeField]
	private AnimationClip				_oneShotClip;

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
			return _oneShotClip;
		}
	}

	// ------------------------------------------------
	// AbstractPlayerSkillAssets

	public override void destroyContent() {
		// Clearing the field drops this object's reference to the clip before the base teardown
		// runs.
		_oneShotClip		= null;

		base.destroyContent();
	}

	protected override AbstractPlayerSkillAssets instantiateInternal() {
		PlayerSkillKillerAssets assets	= PlayerSkillKillerAssets.CreateInstance<PlayerSkillKillerAssets>();

		assets._oneShotClip				= this._oneShotClip;

		return assets;
	}
}
