using UnityEngine;

/// <summary>
/// The wheel sample scene's set-up, which its scene holds.
/// </summary>
public partial class ExampleWheelController
{
	//---------------------------------------------------------
	/// <summary>
	/// The wheel's body, the scene's acceleration (radians a second, each second the key is held)
	/// and the motion vector material of the renderer that shows the spin.
	/// </summary>
	private void Awake()
	{
		if( GetComponent<Rigidbody>() == null ) {
			gameObject.AddComponent<Rigidbody>();
		}
		acceleration = 60.0f;
		if( motionVectorRenderer != null && motionVectorRenderer.sharedMaterial == null ) {
			motionVectorRenderer.sharedMaterial = new Material( Shader.Find( "Hidden/MotionVectors" ) );
		}
	}
}
