/*
 * Builds a process that sets an animator bool parameter, by name, to the serialized value.
 */
using UnityEngine;

public class EnemyProcessSetAnimBoolData : AbstractEnemyProcessData {
	[SerializeField]
	bool _val;
	[SerializeField]
	string _paramName = string.Empty;
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessSetAnimBool(_paramName, _val);
	}
}
