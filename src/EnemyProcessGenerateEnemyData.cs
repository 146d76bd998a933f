/*
 * Builds an enemy-generating process from the serialized list of creation entries.
 */
using UnityEngine;

public class EnemyProcessGenerateEnemyData : AbstractEnemyProcessData {
	[SerializeField]
	EnemyProcessGenerateEnemy.CreateInfo[] _createInfos;

	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessGenerateEnemy(_createInfos);
	}
}
