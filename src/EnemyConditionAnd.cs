/*
 * Requires every listed condition to hold. It stops at the first failure, skips null entries,
 * fails on a null array, and passes on an empty one.
 */
using UnityEngine;

public class EnemyConditionAnd : IEnemyCondition
{
	private IEnemyCondition[] _conditions = null;

	public EnemyConditionAnd(IEnemyCondition[] conditions)
	{
		_conditions = conditions;
	}
	public bool isEnable(Enemy enemy, IEnemyProcess process)
	{
		if(_conditions == null){ return false; }

		for(int i = 0; i < _conditions.Length; i++)
		{
			IEnemyCondition condition = _conditions[i];
			if(condition == null){ continue; }
			if(!condition.isEnable(enemy, process))
			{
				return false;
			}
		}
		return true;
	}
}
