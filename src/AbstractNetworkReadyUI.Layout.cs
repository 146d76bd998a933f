using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The network set-up screens' shared dialogs as their scenes hold them.
/// </summary>
public abstract partial class AbstractNetworkReadyUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The room number dialog searches or cancels; the no-room notice's and the forced-exit
	/// message's OK and the exit question's yes and no go to the screen's handlers; the error and
	/// other notices' OK close them.
	/// </summary>
	protected void layoutDialogs( UnityAction searchRoom, UnityAction cancelSearchRoom, UnityAction roomNotFound,
		UnityAction exitRoom, UnityAction stayInRoom, UnityAction exitRoomMessage )
	{
		if( _searchRoomDialog != null ) {
			_searchRoomDialog.layout( searchRoom, cancelSearchRoom );
		}
		ok( _roomNotFoundDialog, roomNotFound );
		ok( _exitRoomMessage, exitRoomMessage );
		if( _confirmExitRoomDialog != null ) {
			SceneLayout.yesNo( _confirmExitRoomDialog, exitRoom, stayInRoom );
		}
		foreach( NotificationDialog d in new[] { _errorDialog, _notification, _unableEntryDialog } ) {
			if( d != null ) {
				ok( d, d.close );
			}
		}
	}

	/// <summary>
	/// The OK button of dialog (submit or cancel on it runs onOk), selected when it opens.
	/// </summary>
	internal static void ok( Dialog dialog, UnityAction onOk )
	{
		if( dialog == null ) {
			return;
		}
		Button b = SceneLayout.button( dialog.transform, "OK", onOk );
		SceneLayout.on( b.gameObject, EventTriggerType.Cancel, onOk );
		dialog.setSelectObjects( b.gameObject );
	}
}
