using UnityEngine;

/// <summary>
/// The quasi-3D sound test scene's set-up, which its scene holds.
/// </summary>
public partial class Quasi3DSoundTest
{
	/// <summary> The scene's sound sources: a looping sound at the camera's focus and one far off to its side. </summary>
	private static readonly (string label, Vector3 position)[] SOURCES = {
		( "SE_btl_u", new Vector3( 0.0f, 0.0f, 0.0f ) ),
		( "SE_btl_yuka", new Vector3( 40.0f, 0.0f, 0.0f ) ),
	};

	//---------------------------------------------------------
	/// <summary>
	/// The sound view camera is the main camera that the isometric controls move, the sound
	/// sources stand around its focus, and the pack that holds their sounds is loaded.
	/// </summary>
	private void Awake()
	{
		_soundPacks.Add( "sound/snd_se_btl_cmn_pack" );
		Camera camera = _iCamera.GetComponent<Camera>();
		if( camera == null ) {
			camera = _iCamera.gameObject.AddComponent<Camera>();
		}
		_iCamera.gameObject.tag = "MainCamera";
		if( _camera != null && _camera != camera ) {
			Destroy( _camera.gameObject );
		}
		_camera = camera;
		foreach( var source in SOURCES ) {
			Quasi3DSoundSourceTest s = SceneLayout.part<Quasi3DSoundSourceTest>( transform, "Source " + source.label );
			SceneLayout.link( s, "_label", source.label );
			s.transform.position = source.position;
		}
	}
}
