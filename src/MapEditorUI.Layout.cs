using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map editor UI's set-up, which its scene holds.
/// </summary>
public partial class MapEditorUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The pallet prefab is a toggle with a label; the eraser toggle runs onClickEraser; the
	/// Resource, New, Save and Load buttons run their handlers.
	/// </summary>
	public void layoutScene()
	{
		if( _palletPrefab != null ) {
			if( _palletPrefab.GetComponent<Toggle>() == null ) {
				_palletPrefab.AddComponent<Toggle>();
			}
			GameObject label = SceneLayout.child( _palletPrefab.transform, "Label" ).gameObject;
			if( label.GetComponent<Text>() == null ) {
				label.AddComponent<Text>();
			}
		}
		if( _eraserToggle != null ) {
			Toggle eraser = _eraserToggle;
			eraser.onValueChanged.AddListener( _ => onClickEraser( eraser ) );
		}
		SceneLayout.button( transform, "ResourceButton", onClickResourceButton );
		SceneLayout.button( transform, "NewButton", onClickNewButton );
		SceneLayout.button( transform, "SaveButton", onClickSaveButton );
		SceneLayout.button( transform, "LoadButton", onClickLoadButton );
	}
}
