using UnityEngine;

/// <summary>
/// The enemy test scene's set-up, which its scene holds.
/// </summary>
public partial class EnemyTest
{
	//---------------------------------------------------------
	/// <summary>
	/// The scene's dummy AI: one state, "idle", that stands the enemy where it appears, with no way
	/// out, so that only the menus move its animator.
	/// </summary>
	private void Awake()
	{
		EnemyStateData idle = ScriptableObject.CreateInstance<EnemyStateData>();
		SceneLayout.link( idle, "_stateName", "idle" );
		SceneLayout.link( idle, "_processData", ScriptableObject.CreateInstance<EnemyProcessIdleData>() );
		SceneLayout.link( idle, "_transitionDatas", new EnemyTransitionData[0] );
		_dummyAiData = ScriptableObject.CreateInstance<EnemyAIData>();
		SceneLayout.link( _dummyAiData, "_stateDatas", new EnemyStateData[] { idle } );
		SceneLayout.link( _dummyAiData, "_appearStateData", idle );
		SceneLayout.link( _dummyAiData, "_defaultStateData", idle );
	}
}
