using UnityEngine;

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
}
