/*
 * Produces a target-change entry that always carries null as its target.
 */
using UnityEngine;

public class EnemyProcessChangeParamTargetData : AbstractEnemyProcessChangeParamSubProcessData {
	public override EnemyProcessChangeParam.IChangeParam getChangeParam() {
		return new EnemyProcessChangeParam.ChangeParamTarget(null);
	}
}
