using UnityEngine;

/// <summary>
/// The batch rendering effect test scene's set-up, which its scene holds.
/// </summary>
public partial class BatchRenderingEffectTest
{
	//---------------------------------------------------------
	/// <summary>
	/// The main camera, above and behind the origin looking down on it, that the effects are drawn
	/// for, the ground that a click picks (a box whose top is y = 0), and the effect whose
	/// parameters are copied: one particle system.
	/// </summary>
	private void Awake()
	{
		GameObject camera = new GameObject( "Main Camera", typeof(Camera) );
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3( 0.0f, 10.0f, -10.0f );
		camera.transform.rotation = Quaternion.Euler( 45.0f, 0.0f, 0.0f );
		_cameras = new Camera[] { camera.GetComponent<Camera>() };
		BoxCollider ground = new GameObject( "Ground", typeof(BoxCollider) ).GetComponent<BoxCollider>();
		ground.transform.position = new Vector3( 0.0f, -0.5f, 0.0f );
		ground.size = new Vector3( 50.0f, 1.0f, 50.0f );

		GameObject effect = new GameObject( "Effect" );
		effect.SetActive( false );
		effect.transform.SetParent( transform, false );
		GameObject particles = new GameObject( "Particles", typeof(ParticleSystem), typeof(ParticleSystemRenderer) );
		particles.transform.SetParent( effect.transform, false );
		Effect e = effect.AddComponent<Effect>();
		SceneLayout.link( e, "_particles", new ParticleSystem[] { particles.GetComponent<ParticleSystem>() } );
		effect.SetActive( true );
		if( _effect != null ) {
			Destroy( _effect.gameObject );
		}
		_effect = e;
	}
}
