using UnityEngine;

/// <summary>
/// The map editor scene's set-up, which its scene holds.
/// </summary>
public partial class MapEditorScene
{
	//---------------------------------------------------------
	/// <summary>
	/// The editor's view camera is the main camera; the editor's prefabs and the UI's own wiring
	/// follow.
	/// </summary>
	private void layoutScene()
	{
		layoutEditorPrefabs();
		if( _camera != null ) {
			if( _camera.GetComponent<Camera>() == null ) {
				_camera.gameObject.AddComponent<Camera>();
			}
			_camera.gameObject.tag = "MainCamera";
		}
		if( _mapEditorUI != null ) {
			_mapEditorUI.layoutScene();
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// The area and camera target prefabs (kept under an inactive holder, as an asset is out of the
	/// scene). An area is a box standing on the floor (its scale is the zone's size) whose material
	/// takes the area's tint; a camera target is a sphere with its animator. The editor reads a
	/// clicked object's cell from its collider's centre: an area's reads as cell (0,0,0), valid in
	/// any map, and a camera target's, half a block up as a block's, as its own cell.
	/// </summary>
	private void layoutEditorPrefabs()
	{
		Transform holder = SceneLayout.child( transform, "EditorPrefabs" );
		holder.gameObject.SetActive( false );

		_editorPrefabs.area = new GameObject( "Area", typeof(BoxCollider), typeof(MeshRenderer), typeof(MapEditorArea) );
		_editorPrefabs.area.transform.SetParent( holder, false );
		_editorPrefabs.area.GetComponent<BoxCollider>().center = new Vector3( 0.0f, 0.5f, 0.0f );
		_editorPrefabs.area.GetComponent<MeshRenderer>().sharedMaterial = new Material();

		_editorPrefabs.camTarget = new GameObject( "CamTarget", typeof(SphereCollider), typeof(Animator), typeof(MapEditorCameraTarget) );
		_editorPrefabs.camTarget.transform.SetParent( holder, false );
		_editorPrefabs.camTarget.GetComponent<SphereCollider>().center = EditorMapController.objectPosToColliderCenter( Vector3.zero );
	}
}
