using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The grand prix network set-up screens' shared panels and dialogs as their scenes hold them.
/// </summary>
public abstract partial class AbstractGPNetworkReadyUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The top menu (league, free, top to bottom; cancel goes back to the main menu); the station
	/// panel's pages, one controller then several, left to right; the map panel; six team slots,
	/// two emblem slots and six character slots, as offline (each panel reads its own input); the room number
	/// dialog, the notices and the exit question going to this UI's handlers.
	/// </summary>
	protected void layoutBase( UnityAction league, UnityAction free )
	{
		if( _topPanel != null ) {
			InternetReadyUI.menu( _topPanel, onBackToMainMenu, ( "League", league ), ( "Free", free ) );
		}
		if( _stationConnectPanel != null ) {
			Button one = SceneLayout.button( _stationConnectPanel.transform, "OneController", onDecideStationConnectSettingOneController );
			Button multi = SceneLayout.button( _stationConnectPanel.transform, "MultiController", onDecideStationConnectSettingMultiController );
			OnMoveMenuItem[] pages = { one.gameObject.AddComponent<OnMoveMenuItem>(), multi.gameObject.AddComponent<OnMoveMenuItem>() };
			SceneLayout.link( pages[0], "_navigation", new OnMoveMenuItem.Navigation { selectOnRight = multi.gameObject } );
			SceneLayout.link( pages[1], "_navigation", new OnMoveMenuItem.Navigation { selectOnLeft = one.gameObject } );
			SceneLayout.link( _stationConnectPanel, "_mapSelectItems", pages );
			SceneLayout.on( one.gameObject, EventTriggerType.Cancel, onCancelStationConnectSetting );
			SceneLayout.on( multi.gameObject, EventTriggerType.Cancel, onCancelStationConnectSetting );
			_stationConnectPanel.firstSelectedObject = one.gameObject;
		}
		if( _mapPanel != null ) {
			_mapPanel.layout( onSubmitStageSelect, onCancelStageSelect );
		}
		if( _teamPanel != null ) {
			GPNetworkTeamSelector[] selectors = new GPNetworkTeamSelector[BattleDef.GP_PLAYER_MAX];
			for( int i = 0; i < selectors.Length; ++i ) {
				selectors[i] = SceneLayout.part<GPNetworkTeamSelector>( _teamPanel.transform, "TeamSelector" + i );
			}
			SceneLayout.link( _teamPanel, "_teamSelectors", selectors );
		}
		if( _emblemPanel != null ) {
			SceneLayout.link( _emblemPanel, "_emblemSelectors", GPEmblemSelectPanel.selectors<GPNetworkEmblemSelector>( _emblemPanel.transform ) );
		}
		if( _characterPanel != null ) {
			GPOfflineReadyUI.layoutCharacterPanel<GPNetworkCharacterSelectInfo>( _characterPanel );
		}
		if( _searchRoomDialog != null ) {
			_searchRoomDialog.layout( onDecideInputRoomNumber, onCancelInputRoomNumber );
		}
		AbstractNetworkReadyUI.ok( _roomNotFoundDialog, onDecideRoomNotFound );
		AbstractNetworkReadyUI.ok( _exitRoomMessage, onDecideExitRoomMessage );
		AbstractNetworkReadyUI.ok( _returnTeamSelectMessage, onDecideReturnTeamSelectMessage );
		if( _confirmExitRoomDialog != null ) {
			SceneLayout.yesNo( _confirmExitRoomDialog, onDecideExitRoom, () => closeExitRoomDialog( false ) );
		}
		foreach( NotificationDialog d in new[] { _errorDialog, _notification, _unableEntryDialog } ) {
			AbstractNetworkReadyUI.ok( d, d != null ? d.close : null );
		}
	}
}
