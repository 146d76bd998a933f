using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The save-data screen's set-up, which its scene holds.
/// </summary>
public partial class SaveDataSelectUI
{
	//---------------------------------------------------------
	/// <summary>
	/// Continue above from-the-beginning, each showing its caption when selected; cancel on
	/// either goes back, and continue is selected first (an empty slot's init hides it and selects
	/// from-the-beginning). The confirmation dialog's OK starts over, its cancel closes it.
	/// </summary>
	private void Start()
	{
		if( _continueButton == null || _beginningButton == null ) {
			return;
		}
		SceneLayout.button( _continueButton.gameObject, fromContinuation );
		SceneLayout.button( _beginningButton.gameObject, fromBeginning );
		SceneLayout.on( _continueButton.gameObject, EventTriggerType.Select, setContinuationCaption );
		SceneLayout.on( _beginningButton.gameObject, EventTriggerType.Select, setRestartCaption );
		SceneLayout.on( _continueButton.gameObject, EventTriggerType.Cancel, onCancel );
		SceneLayout.on( _beginningButton.gameObject, EventTriggerType.Cancel, onCancel );
		SceneLayout.column( _continueButton, _beginningButton );
		if( _continueButton.gameObject.activeInHierarchy ) {
			EventSystem.current.SetSelectedGameObject( _continueButton.gameObject );
		}

		if( _confirmationDialog != null ) {
			Button ok = SceneLayout.button( _confirmationDialog.transform, "OK", forceFromBeginning );
			SceneLayout.on( ok.gameObject, EventTriggerType.Cancel, () => {
				_confirmationDialog.close();
				EventSystem.current.SetSelectedGameObject( _beginningButton.gameObject );
			} );
			_confirmationDialog.setSelectObjects( ok.gameObject );
		}
	}
}
