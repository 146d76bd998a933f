using UnityEngine;

/// <summary>
/// The particle batch rendering test scene's set-up, which its scene holds.
/// </summary>
public partial class ParticleBatchRenderingTest
{
	//---------------------------------------------------------
	/// <summary>
	/// The main camera, above the grid's corner looking over it, that the points are drawn for.
	/// </summary>
	private void Awake()
	{
		GameObject camera = new GameObject( "Main Camera", typeof(Camera) );
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3( -20.0f, 50.0f, -20.0f );
		camera.transform.LookAt( new Vector3( 127.0f, 0.0f, 127.0f ) );
		_cameras = new Camera[] { camera.GetComponent<Camera>() };
	}
}
