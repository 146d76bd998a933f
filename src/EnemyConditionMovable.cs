/// <summary>
/// Passes while enemy.movable is true; the process argument is unused.
/// </summary>
public class EnemyConditionMovable : IEnemyCondition
{
    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        return enemy.movable;
    }
}
