/*
 * Builds an idle process; it reads no settings and ignores the enemy.
 */
using UnityEngine;

public class EnemyProcessIdleData : AbstractEnemyProcessData {
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessIdle();
	}
}
