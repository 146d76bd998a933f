using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The main menus' set-up, which their scenes hold: the UI and the menu's controls, made before
/// the states start.
/// </summary>
public abstract partial class AbstractMainMenuScene
{
	//---------------------------------------------------------
	/// <summary>
	/// A field of the abstract UI type gets no placeholder, so the subclass gives its own UI.
	/// </summary>
	private void layoutScene()
	{
		if( _ui == null ) {
			_ui = layoutUI( _firstSelectedObj );
		}
	}

	/// <summary>
	/// Makes the menu's controls, the first selected one on firstSelected, and returns the
	/// scene's UI (none by default).
	/// </summary>
	protected virtual AbstractMainMenuUI layoutUI( GameObject firstSelected )
	{
		return null;
	}

	/// <summary>
	/// The multiplay button on multiPlay, which opens the selection of items at its first; cancel
	/// on an item closes it again, back to the button. The selection's animation ends with the
	/// event that turns UI input on (at once with a blank animator).
	/// </summary>
	protected static Button layoutMultiPlay( AbstractMainMenuUI ui, GameObject multiPlay, params Button[] items )
	{
		UIAnimationEvent selectionEvent = ui.gameObject.AddComponent<UIAnimationEvent>();
		Button multi = SceneLayout.button( multiPlay, () => {
			ui.triggerMultiPlayAnimator( items[0].gameObject );
			selectionEvent.activateEventSystem();
		} );
		foreach( Button b in items ) {
			SceneLayout.on( b.gameObject, EventTriggerType.Cancel, () => {
				ui.triggerMultiPlayAnimator( multi.gameObject );
				selectionEvent.activateEventSystem();
			} );
		}
		return multi;
	}
}
