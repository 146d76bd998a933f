/*
 * Mirrors enemy.isAttacking, but returns false instead of failing when the enemy is null.
 */
using UnityEngine;

public class EnemyConditionIsAttacking : IEnemyCondition
{
    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        if (enemy == null)
        {
            return false;
        }

        return enemy.isAttacking;
    }
}
