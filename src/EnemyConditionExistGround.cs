/*
 * Holds when the cell directly below the enemy has a block it can stand on.
 */
using UnityEngine;

// 足場があるか
public class EnemyConditionExistGround : IEnemyCondition
{
	public EnemyConditionExistGround ()
	{
	}
	public bool isEnable(Enemy enemy, IEnemyProcess process)
	{
		return EnemyUtils.isExistRidabbleBlock(
			enemy.map, enemy.idx.x, enemy.idx.y - 1, enemy.idx.z);
	}
}
