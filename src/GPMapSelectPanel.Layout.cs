using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// The map panel's set-up, which its scene holds: the map item shown in the middle and its
/// neighbours.
/// </summary>
public partial class GPMapSelectPanel
{
	//---------------------------------------------------------
	/// <summary>
	/// The middle map item is the panel's first selection, with a map item on each side of it, the
	/// three sliding round through the middle (left and right show the rule's previous and next
	/// map); submit on any runs submit, cancel runs cancel.
	/// </summary>
	public void layout( UnityAction submit, UnityAction cancel )
	{
		if( _firstMapSelectItem == null ) {
			return;
		}
		GameObject[] items = {
			_firstMapSelectItem.gameObject,
			SceneLayout.part<GPMapSelectItem>( _firstMapSelectItem.transform.parent, "RightMapSelectItem" ).gameObject,
			SceneLayout.part<GPMapSelectItem>( _firstMapSelectItem.transform.parent, "LeftMapSelectItem" ).gameObject,
		};
		foreach( GameObject item in items ) {
			SceneLayout.button( item, submit );
			SceneLayout.on( item, EventTriggerType.Cancel, cancel );
		}
		_mapSelectItems = SceneLayout.slides( true, items );
		firstSelectedObject = _firstMapSelectItem.gameObject;
	}
}
