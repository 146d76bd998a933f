using UnityEngine;

/// <summary>
/// The quasi-3D sound source test scene's set-up, which its scene holds.
/// </summary>
public partial class Quasi3DSoundSourceTest
{
	//---------------------------------------------------------
	/// <summary>
	/// A source alone in its scene: the main camera that places its buttons, looking at it from
	/// ten units back, and the looping sound that it plays.
	/// </summary>
	private void Awake()
	{
		if( Camera.main == null ) {
			GameObject camera = new GameObject( "Main Camera", typeof(Camera) );
			camera.tag = "MainCamera";
			camera.transform.position = transform.position - new Vector3( 0.0f, 0.0f, 10.0f );
		}
		if( string.IsNullOrEmpty( _label ) ) {
			_label = "SE_btl_u";
		}
	}
}
