/*
 * Builds a turn-toward-target process from the serialized turn-around time alone.
 */
using UnityEngine;

public class EnemyProcessRotationToTargetData : AbstractEnemyProcessData {
	[SerializeField]
	float _turnAroundTime;

	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessRotationToTarget(_turnAroundTime);
	}
}
