using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// The map panel's set-up, which its scene holds: the map item shown in the middle.
/// </summary>
public partial class GPMapSelectPanel
{
	//---------------------------------------------------------
	/// <summary>
	/// The middle map item is the panel's first selection; submit on it runs submit, cancel runs
	/// cancel.
	/// </summary>
	public void layout( UnityAction submit, UnityAction cancel )
	{
		if( _firstMapSelectItem == null ) {
			return;
		}
		SceneLayout.button( _firstMapSelectItem.gameObject, submit );
		SceneLayout.on( _firstMapSelectItem.gameObject, EventTriggerType.Cancel, cancel );
		firstSelectedObject = _firstMapSelectItem.gameObject;
	}
}
