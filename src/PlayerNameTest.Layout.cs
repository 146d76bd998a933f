using UnityEngine;

/// <summary>
/// The player name test scene's set-up, which its scene holds.
/// </summary>
public partial class PlayerNameTest
{
	//---------------------------------------------------------
	/// <summary>
	/// The scene's main camera, above and behind the target looking down on it, and the name
	/// plate's size.
	/// </summary>
	private void Awake()
	{
		GameObject camera = new GameObject( "Main Camera", typeof(Camera) );
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3( 0.0f, 10.0f, -10.0f );
		camera.transform.rotation = Quaternion.Euler( 45.0f, 0.0f, 0.0f );
		if( _namePlateTransform != null ) {
			_namePlateTransform.sizeDelta = new Vector2( 200.0f, 40.0f );
		}
	}
}
