/*
 * Passes while enemy.isStun is set; the process argument is unused.
 */
using UnityEngine;

public class EnemyConditionIsStun : IEnemyCondition
{
    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        return enemy.isStun;
    }
}
