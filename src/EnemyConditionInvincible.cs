/*
 * Passes whenever enemy.isInvincible() reports true; the process is ignored.
 */
using UnityEngine;

public class EnemyConditionInvincible : IEnemyCondition
{
    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        return enemy.isInvincible();
    }
}
