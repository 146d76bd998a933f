/*
 * Describes one outgoing transition as data: the condition asset to test, the name of the target
 * state, a tag string and a state-machine action value.
 */
using UnityEngine;

public class EnemyTransitionData : ScriptableObject {
	[SerializeField]
	AbstractEnemyConditionData _conditionData;
	[SerializeField]
	string _toStateName = string.Empty;
	[SerializeField]
	string _tag = string.Empty;
	[SerializeField]
	FsmSystem.ACTION _act;
	public string toStateName {
		get {
			return _toStateName;
		}
	}
	public AbstractEnemyConditionData conditionData {
		get {
			return _conditionData;
		}
	}
	public string tag { get { return _tag; } }
	public FsmSystem.ACTION act { get { return _act; } }
}
