/// <summary>
/// Passes once enemy.movedCount exceeds the given distance; the default of 0 passes after any move.
/// </summary>
public class EnemyConditionMoved : IEnemyCondition
{
    private int _distance = 0;

    public EnemyConditionMoved(int distance = 0)
    {
        _distance = distance;
    }

    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        return enemy.movedCount > _distance;
    }
}
