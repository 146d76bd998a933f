/*
 * Mirrors Enemy.changeEntrustRequest, which is raised only inside startEntrust and endEntrust.
 */
using UnityEngine;

// 委譲リクエストがあったら
public class EnemyConditionChangeEntrustRequest : IEnemyCondition
{
	public EnemyConditionChangeEntrustRequest()
	{
	}

	public bool isEnable(Enemy enemy, IEnemyProcess process)
	{
		return enemy.changeEntrustRequest;
	}
}
