using UnityEngine;

/// <summary>
/// The grand prix result's set-up, which its scene holds: the result animator's controller and
/// the events of its clips.
/// </summary>
public partial class AbstractGPResultUIBase
{
	/// <summary>The presentations of the match's outcome, one a state, named as their bools.</summary>
	private static readonly string[] OUTCOME_STATES = { "BlueWin", "RedWin", "Draw" };

	//---------------------------------------------------------
	/// <summary>
	/// The result animator sits on the result UI's own object, beside the input switch of its
	/// events: hidden until Start, then the slide-in and the outcome that its bool names. The
	/// outcome's clip ends by turning input back on and starting the bonus count, which ends
	/// with the closing choices.
	/// </summary>
	protected void layoutResult()
	{
		if( _resultAnimator == null || _resultAnimator.runtimeAnimatorController != null ) {
			return;
		}
		if( _resultAnimator.gameObject != gameObject ) {
			_resultAnimator = gameObject.AddComponent<Animator>();
			gameObject.AddComponent<UIAnimationEvent>();
		}
		RuntimeAnimatorController controller = new RuntimeAnimatorController( "ResultHide" )
			.transition( "ResultHide", "ResultSlideIn", "Start" );
		AnimationClip[] clips = new AnimationClip[ OUTCOME_STATES.Length ];
		for( int i = 0; i < clips.Length; ++i ) {
			controller.transition( "ResultSlideIn", OUTCOME_STATES[ i ], OUTCOME_STATES[ i ], true );
			clips[ i ] = new AnimationClip { name = OUTCOME_STATES[ i ] };
			clips[ i ].events = new AnimationEvent[] {
				new AnimationEvent { time = clips[ i ].length, functionName = "activateEventSystem" },
				new AnimationEvent { time = clips[ i ].length, functionName = "startBonusCount" },
			};
		}
		controller.animationClips = clips;
		_resultAnimator.runtimeAnimatorController = controller;
		layoutButtons();
	}
}
