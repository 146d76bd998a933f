/*
 * Supplies the temptation-field skill's single one-shot clip and one effect, returning null for
 * the start, loop and end clips. instantiateInternal copies the clip into a new instance and
 * builds a one-slot effect table from the effect prefab.
 */
using UnityEngine;

public class PlayerSkillTemptationFieldAssets : AbstractPlayerSkillAssets {

	/// <summary>
	/// TEMPTATION_FIELD matches slot 0 of the one-element table built in instantiateInternal.
	/// </summary>
	public enum EFF {
		TEMPTATION_FIELD		= 0,
		MAX
	}

	[SerializeField]
	private AnimationClip				_oneShotClip;
	[SerializeField]
	private GameObject					_temptationFieldEff;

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
		// The effect prefab field keeps its reference; only the clip is cleared.
		_oneShotClip		= null;

		base.destroyContent();
	}

	protected override AbstractPlayerSkillAssets instantiateInternal() {
		PlayerSkillTemptationFieldAssets assets	= PlayerSkillTemptationFieldAssets.CreateInstance<PlayerSkillTemptationFieldAssets>();

		assets._oneShotClip						= this._oneShotClip;

		assets.effects.create( new GameObject[]{	_temptationFieldEff	} );
		assets.effects.setIsAutoSwitchActive( (int)EFF.TEMPTATION_FIELD, true );

		return assets;
	}
}
