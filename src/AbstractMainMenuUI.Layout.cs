using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The main menus' dialogs as their scenes set them up.
/// </summary>
public abstract partial class AbstractMainMenuUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The notice's OK closes it. The user policy's Agree goes on to online battle, its cancel
	/// drops it; so do the connection dialog's OK and cancel.
	/// </summary>
	public void layoutDialogs()
	{
		if( _notificationDialog != null ) {
			Button ok = SceneLayout.button( _notificationDialog.transform, "OK", closeNortificationDialog );
			_notificationDialog.setSelectObjects( ok.gameObject );
		}
		if( _userPolicyDialog != null ) {
			Button agree = SceneLayout.button( _userPolicyDialog.transform, "Agree", () => _scene.moveToOnlineBattle() );
			SceneLayout.on( agree.gameObject, EventTriggerType.Cancel, () => _scene.onCancelUserPolicy() );
			_userPolicyDialog.setSelectObjects( agree.gameObject );
		}
		if( _netConnectionDialog != null ) {
			Button ok = SceneLayout.button( _netConnectionDialog.transform, "OK", () => _scene.moveToOnlineBattle() );
			SceneLayout.on( ok.gameObject, EventTriggerType.Cancel, () => _scene.onCancelNetworkConnection() );
			_netConnectionDialog.setSelectObjects( ok.gameObject );
		}
	}
}
