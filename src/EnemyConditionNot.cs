/*
 * Inverts another enemy condition, reporting enabled exactly when the wrapped condition is not.
 */
using UnityEngine;

public class EnemyConditionNot : IEnemyCondition {

	private IEnemyCondition _condition;

	public EnemyConditionNot(IEnemyCondition condition) {
		_condition = condition;
	}

	public bool isEnable(Enemy enemy, IEnemyProcess process) {
		// With no wrapped condition the result is false, not true.
		if (_condition == null) {
			return false;
		}
		return !_condition.isEnable(enemy, process);
	}
}
