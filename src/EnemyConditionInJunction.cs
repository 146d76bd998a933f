/// <summary>
/// Delegates to EnemyUtils.inCrossroards with the configured direction bits; the process argument
/// plays no part.
/// </summary>
public class EnemyConditionInJunction : IEnemyCondition
{
    private Bit32 _targetDirs = default(Bit32);

    public EnemyConditionInJunction(Bit32 targetDirs)
    {
        _targetDirs = targetDirs;
    }

    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        return EnemyUtils.inCrossroards(enemy, _targetDirs);
    }
}
