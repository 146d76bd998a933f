using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The result screen's closing choices as its scene holds them.
/// </summary>
public abstract partial class AbstractResultUIBase
{
	//---------------------------------------------------------
	/// <summary>
	/// Rematch (selected first), back to the set-up and back to the top, top to bottom, in the
	/// button panel, which stays hidden until the choices open.
	/// </summary>
	protected void layoutButtons()
	{
		if( _buttonPanel == null || _firstSelectedButton == null ) {
			return;
		}
		Button rematchButton = SceneLayout.button( _firstSelectedButton, rematch );
		Button setupButton = SceneLayout.button( _buttonPanel.transform, "BackToSetup", backToSetup );
		Button topButton = SceneLayout.button( _buttonPanel.transform, "BackToTop", backToTop );
		SceneLayout.column( rematchButton, setupButton, topButton );
		_buttonPanel.SetActive( false );
	}
}
