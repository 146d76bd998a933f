/*
 * Enemy process that finishes once the given time has passed, accumulating delta time in the
 * enemy's tmpF, which entry and exit reset. A time of zero or less succeeds at the first status
 * check.
 */
using UnityEngine;

public class EnemyProcessWaitTime : IEnemyProcess {

	private float _time;

	public EnemyProcessWaitTime( float time ) {
		_time = time;
	}

	public bool entry( Enemy enemy ) {
		enemy.tmpF = 0;
		return true;
	}

	public void exec( Enemy enemy ) {
		enemy.tmpF += TimeAdapter.getInstance().deltaTime;
	}

	public void exit( Enemy enemy ) {
		enemy.tmpF = 0;
	}

	public EnemyDef.PROCESS_STATUS getStatus( Enemy enemy ) {
		return ( enemy.tmpF < _time ) ? EnemyDef.PROCESS_STATUS.EXEC : EnemyDef.PROCESS_STATUS.SUCCESS;
	}
}
