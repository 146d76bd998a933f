/*
 * Builds a jump process for the given enemy from a distance, a bit set of allowed directions and
 * invincible times before and after.
 */
using UnityEngine;

public class EnemyProcessJumpData : AbstractEnemyProcessData {
	[SerializeField]
	int _distance;
	[SerializeField]
	Bit32 _targetDirs = new Bit32();
	[SerializeField]
	float _preInvincibleTime;
	[SerializeField]
	float _postInvincibleTime;
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessJump(enemy, _distance, _targetDirs, _preInvincibleTime, _postInvincibleTime);
	}
}
