/*
 * Inspects the cell directly beneath the enemy, one step down in y, and passes only if that cell
 * holds a block whose properties include _blockProperty. A null enemy, map or cell, or a cell
 * without a block, gives false.
 */
using UnityEngine;

public class EnemyConditionIsIncludeFloorBlockProperty : IEnemyCondition
{
    private Bit32 _blockProperty = default(Bit32);

    public EnemyConditionIsIncludeFloorBlockProperty(Bit32 blockProperty)
    {
        _blockProperty = blockProperty;
    }

    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        if (enemy == null || enemy.map == null)
        {
            return false;
        }

        Map.MapElement mapElement = enemy.map.getMapElement(enemy.idx - IntVector3.AXIS_Y);
        if ((mapElement == null) || (mapElement.isExistBlock == false))
        {
            return false;
        }

        return mapElement.block.isIncludeProperty(_blockProperty);
    }
}
