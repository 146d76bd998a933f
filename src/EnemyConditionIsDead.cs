/*
 * Passes when enemy.isDead() reports true; the process is ignored.
 */
using UnityEngine;

public class EnemyConditionIsDead : IEnemyCondition
{
    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        return enemy.isDead();
    }
}
