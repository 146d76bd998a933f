/*
 * One-shot enemy process that sets the enemy's invincibility to the flag given at construction and
 * reports success immediately.
 */
using UnityEngine;

public class EnemyProcessSetInvincible : IEnemyProcess {

	private bool _isInvincible;

	public EnemyProcessSetInvincible( bool isInvincible ) {
		_isInvincible = isInvincible;
	}

	public bool entry( Enemy enemy ) {
		return true;
	}

	public void exec( Enemy enemy ) {
		enemy.setInvincible( _isInvincible );
	}

	public void exit( Enemy enemy ) {

	}

	public EnemyDef.PROCESS_STATUS getStatus( Enemy enemy ) {
		return EnemyDef.PROCESS_STATUS.SUCCESS;
	}
}
