using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The title screen's set-up, which its scene holds: the caution dialog's OK button, the two mode
/// items, and the animation events that turn UI input on and off.
/// </summary>
public partial class TitleUI
{
	// Whether the screen shown takes UI input (the caution dialog or the mode menu).
	private bool _isInputScreen = false;

	//---------------------------------------------------------
	/// <summary>
	/// The prompt and the black back start hidden. The caution dialog's OK button closes it. The
	/// mode items are buttons, the standard one above the grand prix one; each, when selected,
	/// shows its mode.
	/// </summary>
	private void Start()
	{
		if( _pressAnyButton != null ) {
			_pressAnyButton.SetActive( false );
		}
		if( _blackBack != null ) {
			_blackBack.SetActive( false );
		}
		if( _notificationDialog != null ) {
			Button ok = SceneLayout.button( _notificationDialog.transform, "OK", onCloseNotificationDialog );
			_notificationDialog.setSelectObjects( ok.gameObject );
		}
		if( _standardMenuItem != null && _grandPrixMenuItem != null ) {
			Button standard = SceneLayout.button( _standardMenuItem, moveToNormalMode );
			Button grandPrix = SceneLayout.button( _grandPrixMenuItem, moveToGrandPrixMode );
			SceneLayout.on( _standardMenuItem, EventTriggerType.Select, onSelectNormalMode );
			SceneLayout.on( _grandPrixMenuItem, EventTriggerType.Select, onSelectGrandPrixMode );
			SceneLayout.column( standard, grandPrix );
		}
	}

	/// <summary>
	/// The caution dialog's and the mode menu's frame-in end with an event that turns UI input on
	/// (with blank animators they end at once); the caution's close turns it off again.
	/// </summary>
	private void LateUpdate()
	{
		bool isInputScreen = _fsm.isState( STATE.DISP_AUTO_SAVE_CAUTION ) || _fsm.isState( STATE.SELECT_GAME_MODE );
		if( isInputScreen == _isInputScreen ) {
			return;
		}
		_isInputScreen = isInputScreen;
		UIUtility.setInputActive( EventSystem.current, isInputScreen );
	}
}
