/*
 * Builds a process that fires an animator trigger by the serialized name.
 */
using UnityEngine;

public class EnemyProcessSetAnimTriggerData : AbstractEnemyProcessData {
	[SerializeField]
	string _triggerName =string.Empty;
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessSetAnimTrigger(_triggerName);
	}
}
