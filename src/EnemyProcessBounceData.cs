/*
 * Builds a bounce process from its flag, defaulting to true, and the given enemy.
 */
using UnityEngine;

public class EnemyProcessBounceData : AbstractEnemyProcessData {
	[SerializeField]
	private bool _enableToUnridable = true;
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessBounce(_enableToUnridable, enemy);
	}
}
