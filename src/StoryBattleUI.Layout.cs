using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The story battle screen's set-up, which its scene holds: the animator controllers of its texts
/// and the continue dialog's buttons.
/// </summary>
public partial class StoryBattleUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The stage, goal, dead and time-up texts wait hidden until started (the trigger GotoNextState),
	/// appear, and stay displayed once their appearance has played through; a reset hides them again.
	/// The continue dialog's continue button continues, the give-up below it goes to the world map
	/// (the dialog opens on give-up when the gems fall short); its animator turns input on and off.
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
		Transform continueButton = _continueDialog == null ? null : _continueDialog.transform.Find( "_continueButton" );
		if( continueButton != null && _continueDialog.transform.Find( "GiveUp" ) == null ) {
			Button cont = SceneLayout.button( continueButton.gameObject, toContinue );
			Button giveUp = SceneLayout.button( _continueDialog.transform, "GiveUp", toWorldMap );
			SceneLayout.column( cont, giveUp );
			_continueDialog.setSelectObjects( cont.gameObject, giveUp.gameObject );
			// Its detail dialog is one of its own (a blank reference would be the dialog itself).
			SceneLayout.link( _continueDialog, "_confirmationDialog", SceneLayout.part<Dialog>( _continueDialog.transform, "_confirmationDialog" ) );
			Transform dialogAnimator = _continueDialog.transform.Find( "_dialogAnimator" );
			if( dialogAnimator != null ) {
				layoutDialogAnimator( dialogAnimator.GetComponent<Animator>() );
			}
		}
	}

	/// <summary>
	/// A dialog's animator: hidden until IsActive, its frame-in ending with the event that turns
	/// UI input on, its frame-out starting with the one that turns it off.
	/// </summary>
	private static void layoutDialogAnimator( Animator animator )
	{
		animator.gameObject.AddComponent<UIAnimationEvent>();
		AnimationClip display = new AnimationClip { name = "DisplayState" };
		display.events = new[] { new AnimationEvent { time = display.length, functionName = "activateEventSystem" } };
		AnimationClip hide = new AnimationClip { name = "HideState" };
		hide.events = new[] { new AnimationEvent { time = 0f, functionName = "inActivateEventSystem" } };
		RuntimeAnimatorController controller = new RuntimeAnimatorController( "EntryState" )
			.transition( null, "DisplayState", UIUtility.ISACTIVE_BOOL, true )
			.transition( "DisplayState", "HideState", UIUtility.ISACTIVE_BOOL, false );
		controller.animationClips = new[] { display, hide };
		animator.runtimeAnimatorController = controller;
	}
}
