/*
 * Supplies the speed-up skill's start, loop and end clips, one effect and one sound label.
 * instantiateInternal copies the clips into a new instance, builds its one-slot effect table and
 * stores the label. getSeLabel later reads that label back by SE index. destroyContent clears only
 * the clips.
 */
using UnityEngine;

public class PlayerSkillSpeedUpAssets : AbstractPlayerSkillAssets {

	/// <summary>
	/// SPEED_UP is slot 0 of the one-element table built in instantiateInternal.
	/// </summary>
	public new enum EFF {
		SPEED_UP	= 0,
		MAX
	}

	public enum SE {
		SKILL_SPEED_UP	= 0,
	}

	[SerializeField]
	private AnimationClip			_startClip;
	[SerializeField]
	private AnimationClip			_speedUpClip;
	[SerializeField]
	private AnimationClip			_endClip;

	[SerializeField]
	private GameObject				_speedUpEff;

	[SerializeField]
	private string					_speedUpSe;

	// ------------------------------------------------
	// AbstractPlayerSkillAssets

	public override AnimationClip startClip {
		get {
			return _startClip;
		}
	}

	/// <summary>
	/// The loop clip is the serialized _speedUpClip.
	/// </summary>
	public override AnimationClip loopClip {
		get {
			return _speedUpClip;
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
		_speedUpClip	= null;
		_endClip		= null;

		base.destroyContent();
	}

	/// <summary>
	/// SE.SKILL_SPEED_UP casts to 0, the only entry set by setSeLabelsInternal.
	/// </summary>
	public string getSeLabel( SE se ) {
		return getSeLabelInternal( (int)se );
	}

	protected override AbstractPlayerSkillAssets instantiateInternal() {
		PlayerSkillSpeedUpAssets assets	= PlayerSkillSpeedUpAssets.CreateInstance<PlayerSkillSpeedUpAssets>();

		assets._startClip		= this._startClip;
		assets._speedUpClip		= this._speedUpClip;
		assets._endClip			= this._endClip;

		// The effect and label are read from this object, because the copy's own effect and label
		// fields are never set.
		assets.effects.create( new GameObject[]{	_speedUpEff	} );
		assets.effects.setIsAutoSwitchActive( (int)EFF.SPEED_UP, true );

		assets.setSeLabelsInternal( new string[]{ _speedUpSe } );

		return assets;
	}
}
