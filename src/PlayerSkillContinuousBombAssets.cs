/*
 * Supplies the start, loop and end clips for a skill that has no one-shot clip, no effects and no
 * sound labels. instantiateInternal copies the three clip references into a new instance.
 * destroyContent clears them before handing off to the base class.
 */
using UnityEngine;


public class PlayerSkillContinuousBombAssets : AbstractPlayerSkillAssets {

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
	
	/// <summary>
	/// Returns null because this skill uses only the start, loop and end sequence.
	/// </summary>
	public override AnimationClip oneShotClip {
		get {
			return null;
		}
	}

	// ------------------------------------------------
	// AbstractPlayerSkillAssets

	public override void destroyContent() {
		_startClip	= null;
		_loopClip	= null;
		_endClip	= null;

		base.destroyContent();
	}

	/// <summary>
	/// No effect table is built here, so this method never calls create on the copy's effects.
	/// </summary>
	protected override AbstractPlayerSkillAssets instantiateInternal() {
		PlayerSkillContinuousBombAssets assets	= PlayerSkillContinuousBombAssets.CreateInstance<PlayerSkillContinuousBombAssets>();

		assets._startClip	= this._startClip;
		assets._loopClip	= this._loopClip;
		assets._endClip		= this._endClip;

		return assets;
	}
}
