using UnityEngine;

/// <summary>
/// The instancing test scene's set-up, which its scene holds.
/// </summary>
public partial class InstancingRenderingTest
{
	//---------------------------------------------------------
	/// <summary>
	/// The renderer's mesh (a unit quad lying on the ground) and material, and the main camera that
	/// it draws for, which the camera controls move.
	/// </summary>
	private void Awake()
	{
		Mesh quad = new Mesh();
		quad.name = "Quad";
		quad.vertices = new Vector3[] {
			new Vector3( -0.5f, 0.0f, -0.5f ), new Vector3( -0.5f, 0.0f, 0.5f ),
			new Vector3( 0.5f, 0.0f, 0.5f ), new Vector3( 0.5f, 0.0f, -0.5f ),
		};
		quad.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		SceneLayout.link( _batchingRenderer, "_baseMesh", quad );
		SceneLayout.link( _batchingRenderer, "_baseMaterials", new Material[] { new Material( Shader.Find( "Standard" ) ) } );
		Camera camera = _iCamera.GetComponent<Camera>();
		if( camera == null ) {
			camera = _iCamera.gameObject.AddComponent<Camera>();
		}
		_iCamera.gameObject.tag = "MainCamera";
		SceneLayout.link( _batchingRenderer, "_cameras", new Camera[] { camera } );
	}
}
