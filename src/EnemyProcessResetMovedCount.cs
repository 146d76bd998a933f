/// <summary>
/// One-shot enemy process that sets the enemy's movedCount to zero on its exec and reports success
/// at once.
/// </summary>
public class EnemyProcessResetMovedCount : IEnemyProcess {

	public EnemyProcessResetMovedCount() {
	}

	public bool entry( Enemy enemy ) {
		return true;
	}

	public void exec( Enemy enemy ) {
		enemy.movedCount = 0;
	}

	public void exit( Enemy enemy ) {

	}

	public EnemyDef.PROCESS_STATUS getStatus( Enemy enemy ) {
		return EnemyDef.PROCESS_STATUS.SUCCESS;
	}
}
