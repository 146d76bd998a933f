using UnityEngine;

/// <summary>
/// The animation event test scene's set-up, which its scene holds.
/// </summary>
public partial class AnimationEventTest
{
	//---------------------------------------------------------
	/// <summary>
	/// The test prefab (kept under an inactive holder, as an asset is out of the scene): a model
	/// whose animator plays "Attack" once, then "Idle". The attack's clip hides the weapon a
	/// quarter of the way in and shows it again halfway, and halfway it turns the hit box off a
	/// quarter second later; its receiver passes the events on.
	/// </summary>
	private void Awake()
	{
		GameObject holder = new GameObject( "Prefabs" );
		holder.SetActive( false );
		holder.transform.SetParent( transform, false );
		_testPrefab.name = "EventTestModel";
		_testPrefab.transform.SetParent( holder.transform, false );
		SceneLayout.child( _testPrefab.transform, "Weapon" );
		SceneLayout.child( _testPrefab.transform, "HitBox" ).gameObject.AddComponent<BoxCollider>();

		AnimationClip attack = new AnimationClip();
		attack.name = "Attack";
		attack.events = new AnimationEvent[] {
			new AnimationEvent { time = 0.25f, functionName = AnimEventReceiver.DEACTIVATE_OBJECT_FUNC_NAME, stringParameter = "Weapon" },
			new AnimationEvent { time = 0.5f, functionName = AnimEventReceiver.ACTIVATE_OBJECT_FUNC_NAME, stringParameter = "Weapon" },
			new AnimationEvent { time = 0.5f, functionName = AnimEventReceiver.DEACTIVATE_COLLIDER_FUNC_NAME, stringParameter = "HitBox", floatParameter = 0.25f },
		};
		RuntimeAnimatorController controller = new RuntimeAnimatorController( "Attack" )
			.transition( "Attack", "Idle", exitTime: true );
		controller.animationClips = new AnimationClip[] { attack };
		_testPrefab.AddComponent<Animator>().runtimeAnimatorController = controller;
		_testPrefab.AddComponent<AnimEventReceiver>();
	}
}
