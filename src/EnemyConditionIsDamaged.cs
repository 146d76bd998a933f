/*
 * Passes only for a non-null enemy whose isDamaged flag is set.
 */
using UnityEngine;

public class EnemyConditionIsDamaged : IEnemyCondition
{
    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        return ((enemy != null) && enemy.isDamaged);
    }
}
