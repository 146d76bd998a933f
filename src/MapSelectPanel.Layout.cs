using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The stage list's set-up, which its scene holds.
/// </summary>
public partial class MapSelectPanel
{
	//---------------------------------------------------------
	/// <summary>
	/// Every page of the list holds its items (a thumbnail each). An item is a button that submits
	/// the stage; selecting one shows its stage, and a move from it goes through the list (which
	/// turns the pages), not through the buttons' own neighbours.
	/// </summary>
	public void layout( UnityAction onSubmit )
	{
		if( _maplistController == null ) {
			return;
		}
		foreach( MapSelectList list in _maplistController.GetComponentsInChildren<MapSelectList>( true ) ) {
			EngineRuntime.fillPlaceholders( list );
			for( int i = 0; i < MapSelectList.DISP_MAP_NUM; ++i ) {
				MapListItem item = list.getMapItem( i );
				if( item == null ) {
					continue;
				}
				int index = i;
				Button button = SceneLayout.button( item.gameObject, onSubmit );
				button.navigation = new Navigation { mode = Navigation.Mode.None };
				SceneLayout.on( item.gameObject, EventTriggerType.Select, () => _maplistController.onSelected( index ) );
				SceneLayout.on( item.gameObject, EventTriggerType.Move, () => _maplistController.onMove( index ) );
			}
		}
	}
}
