using UnityEngine;

/// <summary>
/// The story battle screen's set-up, which its scene holds: the animator controllers of its texts.
/// </summary>
public partial class StoryBattleUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The stage, goal, dead and time-up texts wait hidden until started (the trigger GotoNextState),
	/// appear, and stay displayed once their appearance has played through; a reset hides them again.
	/// </summary>
	private void OnEnable()
	{
		foreach( Animator animator in new[] { _openingObjectsAnimator, _goalTextAnimator, _deadTextAnimator, _timeupTextAnimator } ) {
			if( animator == null || animator.runtimeAnimatorController != null ) {
				continue;
			}
			animator.runtimeAnimatorController = new RuntimeAnimatorController( "EntryState" )
				.transition( "EntryState", "AppearState", UIUtility.GOTO_TRIGGER )
				.transition( "AppearState", "DisplayState", exitTime: true )
				.transition( null, "EntryState", UIUtility.RESET_TRIGGER );
		}
	}
}
