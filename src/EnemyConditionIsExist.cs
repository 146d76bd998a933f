/*
 * Looks at the map cell at the enemy position plus a fixed offset and passes if MapDef.isExistsObj
 * finds any of the _checkTargets objects there. A null enemy, a null map, or a cell the map
 * returns as null all give false.
 */
using UnityEngine;

public class EnemyConditionIsExist : IEnemyCondition
{
    private Bit32 _checkTargets = default(Bit32);
    private IntVector3 _offset = IntVector3.ZERO;

    public EnemyConditionIsExist(Bit32 checkTargets, IntVector3 offset)
    {
        _checkTargets = checkTargets;
        _offset = offset;
    }

    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        if (enemy == null || enemy.map == null)
        {
            return false;
        }

        Map.MapElement mapElement = enemy.map.getMapElement(enemy.idx + _offset);
        if (mapElement == null)
        {
            return false;
        }

        return MapDef.isExistsObj(mapElement, _checkTargets);
    }
}
