using UnityEngine;

/// <summary>
/// The map editor scene's set-up, which its scene holds.
/// </summary>
public partial class MapEditorScene
{
	//---------------------------------------------------------
	/// <summary>
	/// The editor's view camera is the main camera; the UI's own wiring follows.
	/// </summary>
	private void layoutScene()
	{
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
}
