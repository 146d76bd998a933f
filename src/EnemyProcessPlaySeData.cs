/*
 * Builds a sound-effect process from the serialized label, empty by default.
 */
using UnityEngine;

public class EnemyProcessPlaySeData : AbstractEnemyProcessData {
	[SerializeField]
	string _seLabel = string.Empty;
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessPlaySe(_seLabel);
	}
}
