/*
 * Builds an explosion process from the serialized firepower value alone.
 */
using UnityEngine;

public class EnemyProcessExplosionData : AbstractEnemyProcessData {
	[SerializeField]
	int _firepower;
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessExplosion(_firepower);
	}
}
