/// <summary>
/// Passes while enemy.stunRequest is set; the process argument is unused.
/// </summary>
public class EnemyConditionStunRequest : IEnemyCondition
{
    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        return enemy.stunRequest;
    }
}
