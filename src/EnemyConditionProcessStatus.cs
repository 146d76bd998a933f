/// <summary>
/// Passes when the process reports the configured status for this enemy; a null process fails.
/// RUNNING, EXEC and IN_PROCESS count as the same status.
/// </summary>
public class EnemyConditionProcessStatus : IEnemyCondition
{
    private EnemyDef.PROCESS_STATUS _processStatus;

    public EnemyConditionProcessStatus(EnemyDef.PROCESS_STATUS processStatus)
    {
        _processStatus = processStatus;
    }

    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        if (process == null)
        {
            return false;
        }

        EnemyDef.PROCESS_STATUS status = process.getStatus(enemy);
        return (status == _processStatus);
    }
}
