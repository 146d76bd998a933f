/*
 * Supplies the assets for this skill: one one-shot clip, with no start, loop or end clip.
 * instantiateInternal builds a copy whose effect table holds the lay effect at slot 0, followed by
 * one detonation effect per lay. The lay count is read from the skill's definition data. Callers
 * address the detonation slots through detonationEffIdStart and detonationEffIdEnd, which form a
 * half-open range over the table.
 */
using UnityEngine;

public class PlayerSkillBombSlideMineAssets : AbstractPlayerSkillAssets {

	/// <summary>
	/// The new keyword hides a base-class member of the same name. LAY is slot 0, so the detonation
	/// slots begin at 1.
	/// </summary>
	public new enum SINGLE_EFF {
		LAY		= 0,
		MAX
	}

	[SerializeField]
	private GameObject				_layEff;
	[SerializeField]
	private GameObject				_detonationEff;
	[SerializeField]
	private AnimationClip			_oneShotClip;

	/// <summary>
	/// Half-open range [start, end) of detonation ids in the effect table, filled in by
	/// instantiateInternal.
	/// </summary>
	private int						_detonationEffIdStart;
	private int						_detonationEffIdEnd;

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
	// PlayerSkillBombSlideMineAssets

	public int detonationEffIdStart {
		get {
			return _detonationEffIdStart;
		}
	}

	public int detonationEffIdEnd {
		get {
			return _detonationEffIdEnd;
		}
	}

	// ------------------------------------------------
	// AbstractPlayerSkillAssets

	public override void destroyContent() {
		// Only the clip is cleared before base.destroyContent runs; the two effect prefab fields
		// keep their references.
		_oneShotClip	= null;

		base.destroyContent();
	}

	protected override AbstractPlayerSkillAssets instantiateInternal() {
		PlayerSkillBombSlideMineAssets assets = PlayerSkillBombSlideMineAssets.CreateInstance<PlayerSkillBombSlideMineAssets>();

		assets._layEff						= this._layEff;
		assets._detonationEff				= this._detonationEff;
		assets._oneShotClip					= this._oneShotClip;

		// A missing definition gives layCount 0: start and end are both 1, the table holds only
		// the lay effect, and neither loop runs. layCount must not be negative, because the table
		// length is 1 + layCount and slot 0 is always written. Example: layCount 3 gives start 1
		// and end 4, so the table has four slots: lay, detonation, detonation, detonation.
		PlayerSkillBombSlideMineDefData def = DefineManager.getInstance().playerSkillBombSlideMineDef;
		int layCount = 0;
		if ( def != null ) {
			layCount = def.layCount;
		}
		// These two values are written on this object as well as on the copy below.
		_detonationEffIdStart				= 1;
		_detonationEffIdEnd					= _detonationEffIdStart + layCount;
		int maxEff							= _detonationEffIdEnd;
		GameObject[] effs					= new GameObject[maxEff];
		effs[(int)SINGLE_EFF.LAY]			= this._layEff;
		for ( int i = _detonationEffIdStart; i < _detonationEffIdEnd; ++i ) {
			effs[i]							= this._detonationEff;
		}

		assets._detonationEffIdStart		= _detonationEffIdStart;
		assets._detonationEffIdEnd			= _detonationEffIdEnd;
		assets.effects.create( effs );

		// 常時On系のエフェクトの登録.
		assets.effects.setIsAutoSwitchActive( (int)SINGLE_EFF.LAY, true );
		// Each detonation slot gets the same flag as the lay slot.
		for ( int i = _detonationEffIdStart; i < _detonationEffIdEnd; ++i ) {
			assets.effects.setIsAutoSwitchActive( i, true );
		}

		return assets;
	}
}
