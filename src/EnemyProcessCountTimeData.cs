/*
 * Builds a time-counting process around a condition created from the assigned condition asset.
 */
using UnityEngine;

public class EnemyProcessCountTimeData : AbstractEnemyProcessData {
	[SerializeField]
	AbstractEnemyConditionData _conditionData;
	public override IEnemyProcess createProcess(Enemy enemy) {
		// An unassigned condition asset passes null.
		return new EnemyProcessCountTime(_conditionData == null ? null : _conditionData.createCondition());
	}
}
