using UnityEngine;

/// <summary>
/// An enemy model as its prefab holds it: the animator controller that its processes drive.
/// </summary>
public partial class EnemyComponent
{
	//---------------------------------------------------------
	/// <summary>
	/// The model idles until the trigger Dead, from any state, plays its death, which the death
	/// process waits out.
	/// </summary>
	private void Awake()
	{
		if( anim == null || anim.runtimeAnimatorController != null ) {
			return;
		}
		anim.runtimeAnimatorController = new RuntimeAnimatorController( "idle" )
			.parameter( "Dead", AnimatorControllerParameterType.Trigger )
			.transition( null, "Death", "Dead" );
	}
}
