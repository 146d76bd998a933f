/// <summary>
/// Passes when any listed condition passes. Conditions are checked in array order and checking
/// stops at the first true. Null entries are skipped, and a null or empty array yields false.
/// </summary>
public class EnemyConditionOr : IEnemyCondition
{
    private IEnemyCondition[] _conditions = null;

    public EnemyConditionOr(IEnemyCondition[] conditions)
    {
        _conditions = conditions;
    }

    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        if (_conditions == null)
        {
            return false;
        }

        for (int i = 0; i < _conditions.Length; ++i)
        {
            IEnemyCondition cond = _conditions[i];
            if (cond == null)
            {
                continue;
            }

            if (cond.isEnable(enemy, process))
            {
                return true;
            }
        }

        return false;
    }
}
