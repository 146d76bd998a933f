/// <summary>
/// Passes once enemy.tmpF reaches or exceeds the configured time threshold.
/// </summary>
public class EnemyConditionTime : IEnemyCondition
{
    private float _time;

    public EnemyConditionTime(float time)
    {
        _time = time;
    }

    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        return enemy.tmpF >= _time;
    }
}
