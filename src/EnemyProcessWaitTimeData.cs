/*
 * Builds a wait process from the serialized time alone.
 */
using UnityEngine;

public class EnemyProcessWaitTimeData : AbstractEnemyProcessData {
	[SerializeField]
	float _time;
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessWaitTime(_time);
	}
}
