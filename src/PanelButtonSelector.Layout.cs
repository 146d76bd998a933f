using UnityEngine;

/// <summary>A set-up panel as its scene holds it: the animator controller that shows and hides the panel.</summary>
public partial class PanelButtonSelector
{
	//---------------------------------------------------------
	/// <summary>
	/// The panel's animator gets the scene's controller: hidden until the bool IsActive, then the display state
	/// that isOpenIdle waits for, and hidden again when the bool is cleared.
	/// </summary>
	private void OnEnable()
	{
		if( _animator == null || _animator.runtimeAnimatorController != null ) {
			return;
		}
		_animator.runtimeAnimatorController = new RuntimeAnimatorController( "NetworkReadyPanelHide" )
			.transition( "NetworkReadyPanelHide", "NetworkReadyPanelDisplay", UIUtility.ISACTIVE_BOOL, true )
			.transition( "NetworkReadyPanelDisplay", "NetworkReadyPanelHide", UIUtility.ISACTIVE_BOOL, false );
	}
}
