/*
 * Builds a fall process bound to the enemy it is created for.
 */
using UnityEngine;

public class EnemyProcessFallData : AbstractEnemyProcessData {
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessFall(enemy);
	}
}
