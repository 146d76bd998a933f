using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The room number dialog as its scene holds it, with its number keys.
/// </summary>
public partial class SearchRoomDialog
{
	//---------------------------------------------------------
	/// <summary>
	/// The number field (selected first) opens the keys, the search button searches; cancel on
	/// either cancels. The keys 0 to 9, delete and OK lie left to right, 0 first; OK takes the
	/// number, cancel on a key closes them.
	/// </summary>
	public void layout( UnityAction onSearch, UnityAction onCancel )
	{
		Button field = SceneLayout.button( transform, "RoomNumber", openInputField );
		Button search = SceneLayout.button( _searchButton != null ? _searchButton : SceneLayout.child( transform, "Search" ).gameObject, onSearch );
		_searchButton = search.gameObject;
		SceneLayout.column( field, search );
		SceneLayout.on( field.gameObject, EventTriggerType.Cancel, onCancel );
		SceneLayout.on( search.gameObject, EventTriggerType.Cancel, onCancel );
		setSelectObjects( field.gameObject );
		if( _softwareKeyboardDialog == null ) {
			return;
		}
		SoftwareKeyboardDialog keys = _softwareKeyboardDialog;
		Selectable[] row = new Selectable[12];
		for( int i = 0; i < 10; ++i ) {
			string digit = i.ToString();
			row[i] = SceneLayout.button( keys.transform, digit, () => keys.inputText( digit ) );
		}
		row[10] = SceneLayout.button( keys.transform, "Delete", keys.deleteText );
		row[11] = SceneLayout.button( keys.transform, "OK", closeInputField );
		SceneLayout.row( row );
		foreach( Selectable s in row ) {
			SceneLayout.on( s.gameObject, EventTriggerType.Cancel, closeInputField );
		}
		keys.setSelectObjects( row[0].gameObject );
	}
}
