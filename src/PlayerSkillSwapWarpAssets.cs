/*
 * Supplies the swap-warp skill's start, loop and end clips and four effects, two for the invoker
 * and two for the target. instantiateInternal copies the clips and all four effect prefabs into a
 * new instance. It then builds the effect table in EFF order and flags every slot with
 * setIsAutoSwitchActive. destroyContent clears all seven references before the base teardown.
 */
using UnityEngine;

public class PlayerSkillSwapWarpAssets : AbstractPlayerSkillAssets {

	/// <summary>
	/// Slot numbers into the effect table. The array passed to effects.create lists the prefabs in
	/// this same order, 0 to 3, and MAX equals its length of 4.
	/// </summary>
	public new enum EFF {
		INVOKER_START	= 0,
		INVOKER_END,
		TARGET_START,
		TARGET_END,
		MAX
	}

	[SerializeField]
	private AnimationClip			_startClip;
	[SerializeField]
	private AnimationClip			_warpClip;
	[SerializeField]
	private AnimationClip			_endClip;

	[SerializeField]
	private GameObject				_invokerStartEff;
	[SerializeField]
	private GameObject				_invokerEndEff;
	[SerializeField]
	private GameObject				_targetStartEff;
	[SerializeField]
	private GameObject				_targetEndEff;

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
		// Both the clips and the effect prefabs are cleared here.
		_startClip				= null;
		_warpClip				= null;
		_endClip				= null;

		_invokerStartEff		= null;
		_invokerEndEff			= null;
		_targetStartEff			= null;
		_targetEndEff			= null;

		base.destroyContent();
	}

	protected override AbstractPlayerSkillAssets instantiateInternal() {
		PlayerSkillSwapWarpAssets assets	= PlayerSkillSwapWarpAssets.CreateInstance<PlayerSkillSwapWarpAssets>();

		assets._startClip = this._startClip;
		assets._warpClip = this._warpClip;
		assets._endClip = this._endClip;

		assets._invokerStartEff = this._invokerStartEff;
		assets._invokerEndEff = this._invokerEndEff;
		assets._targetStartEff = this._targetStartEff;
		assets._targetEndEff = this._targetEndEff;

		// Reordering this array without also reordering EFF would make each id address the wrong
		// prefab.
		assets.effects.create( new GameObject[]{	_invokerStartEff,
													_invokerEndEff,
													_targetStartEff,
													_targetEndEff
												} );
		assets.effects.setIsAutoSwitchActive( (int)EFF.INVOKER_START, true );
		assets.effects.setIsAutoSwitchActive( (int)EFF.INVOKER_END, true );
		assets.effects.setIsAutoSwitchActive( (int)EFF.TARGET_START, true );
		assets.effects.setIsAutoSwitchActive( (int)EFF.TARGET_END, true );

		return assets;
	}
}
