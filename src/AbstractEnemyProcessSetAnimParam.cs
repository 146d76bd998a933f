/*
 * Sets one Animator parameter and completes at once: the name is hashed once in the constructor,
 * entry passes the enemy's Animator and that hash to the subclass's setAnimParam, and getStatus
 * always reports SUCCESS.
 */
using UnityEngine;

public abstract class AbstractEnemyProcessSetAnimParam : IEnemyProcess {
	private int _animParamNameHash;

	protected AbstractEnemyProcessSetAnimParam(string paramName) {
		_animParamNameHash = Animator.StringToHash(paramName);
	}
	public bool entry(Enemy enemy) {
		if(enemy == null || enemy.anim == null) {
			return false;
		}
		setAnimParam(enemy.anim, _animParamNameHash);
		return true;
	}

	public void exec(Enemy enemy) {
	}

	public void exit(Enemy enemy) {
	}

	public EnemyDef.PROCESS_STATUS getStatus(Enemy enemy) {
		return EnemyDef.PROCESS_STATUS.SUCCESS;
	}

	protected abstract void setAnimParam(Animator anim, int animParamNameHash);
}
