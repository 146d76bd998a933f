/*
 * Supplies the shield skill's start, loop and end clips, two effects and one sound label.
 * instantiateInternal copies the clips, builds a two-slot effect table in EFF order and stores the
 * label array. getSeLabel then turns an SE value into the label at that index. destroyContent
 * clears only the clips before the base teardown.
 */
using UnityEngine;

public class PlayerSkillShieldAssets : AbstractPlayerSkillAssets {

	/// <summary>
	/// Order must match the array in instantiateInternal: SHIELD is slot 0 and POST is slot 1.
	/// </summary>
	public new enum EFF {
		SHIELD		= 0,
		POST,
		MAX
	}

	/// <summary>
	/// INVOKE is index 0 of the one-entry label array set in instantiateInternal.
	/// </summary>
	public enum SE {
		INVOKE = 0,
	}

	[SerializeField]
	private AnimationClip			_startClip;
	[SerializeField]
	private AnimationClip			_shieldClip;
	[SerializeField]
	private AnimationClip			_endClip;

	[SerializeField]
	private GameObject				_shieldEff;
	[SerializeField]
	private GameObject				_postEff;

	[SerializeField]
	private string					_shieldSe;

	// ------------------------------------------------
	// AbstractPlayerSkillAssets

	public override AnimationClip startClip {
		get {
			return _startClip;
		}
	}

	/// <summary>
	/// The loop clip is the serialized _shieldClip.
	/// </summary>
	public override AnimationClip loopClip {
		get {
			return _shieldClip;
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
		_shieldClip		= null;
		_endClip		= null;

		base.destroyContent();
	}

	/// <summary>
	/// Casts the enum to the index used by getSeLabelInternal, so each SE value must have a
	/// matching entry in the label array.
	/// </summary>
	public string getSeLabel( SE se ) {
		return getSeLabelInternal( (int)se );
	}

	protected override AbstractPlayerSkillAssets instantiateInternal() {
		PlayerSkillShieldAssets assets	= PlayerSkillShieldAssets.CreateInstance<PlayerSkillShieldAssets>();

		assets._startClip	= this._startClip;
		assets._shieldClip	= this._shieldClip;
		assets._endClip		= this._endClip;

		assets.effects.create( new GameObject[]{	_shieldEff, _postEff	} );
		assets.effects.setIsAutoSwitchActive( (int)EFF.SHIELD, true );
		assets.effects.setIsAutoSwitchActive( (int)EFF.POST, true );

		// One label, matching the single SE value.
		assets.setSeLabelsInternal( new string[]{ _shieldSe } );

		return assets;
	}
}
