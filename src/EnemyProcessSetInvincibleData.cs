/*
 * Builds a process that sets invincibility on or off from one flag.
 */
using UnityEngine;

public class EnemyProcessSetInvincibleData : AbstractEnemyProcessData {
	[SerializeField]
	bool _isInvincible;
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessSetInvincible(_isInvincible);
	}
}
