/*
 * Enemy process that runs only when the enemy has a pending stun request. entry consumes the
 * request, marks the enemy stunned and starts the stun effect, exec counts stunTime down through
 * tmpF, and exit stops the effect and clears the stun. tmpF is the same field the wait process
 * uses.
 */
using UnityEngine;

public class EnemyProcessStun : IEnemyProcess {

	private const string EFFECT_KEY = "stun";

	public EnemyProcessStun() {
	}

	public bool entry( Enemy enemy ) {
		if ( !enemy.stunRequest ) {
			return false;
		}

		enemy.stunRequest = false;
		enemy.isStun = true;
		enemy.tmpF = enemy.stunTime;

		enemy.effect.playFromAI( EFFECT_KEY, Vector3.zero, Quaternion.identity, true );

		return true;
	}

	public void exec( Enemy enemy ) {
		if ( !enemy.isStun ) {
			return;
		}

		enemy.tmpF -= TimeAdapter.getInstance().deltaTime;
		if ( enemy.tmpF > 0 ) {
			return;
		}

		enemy.isStun = false;
	}

	public void exit( Enemy enemy ) {
		enemy.effect.stopFromAI( EFFECT_KEY, false );

		enemy.tmpF = 0;
		enemy.isStun = false;
	}

	public EnemyDef.PROCESS_STATUS getStatus( Enemy enemy ) {
		return enemy.isStun ? EnemyDef.PROCESS_STATUS.EXEC : EnemyDef.PROCESS_STATUS.SUCCESS;
	}
}
