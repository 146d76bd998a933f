/*
 * Plays the enemy's damage reaction: entry runs only for an enemy whose isDamaged is set and
 * raises the IsDamage animator flag, the process stays IN_PROCESS while isInvincible() holds, and
 * exit lowers the flag.
 */
using UnityEngine;

	/*!
	 * @brief ダメージ演出中の処理
	 */
	public class EnemyProcessDamage : IEnemyProcess {
		private static readonly int	ANIM_DAMAGE		= Animator.StringToHash("IsDamage");

		public EnemyProcessDamage() {
		}
		
		public bool entry(Enemy enemy) {
			if(enemy == null || !enemy.isDamaged) {
				return false;
			}
			
			enemy.setAnimParam(ANIM_DAMAGE, true);
			return true;
		}
		
		public void exec(Enemy enemy) {
		}
		
		public void exit(Enemy enemy) {
			enemy.setAnimParam(ANIM_DAMAGE, false);
		}

		public EnemyDef.PROCESS_STATUS getStatus(Enemy enemy) {
			return (enemy != null && enemy.isInvincible())? EnemyDef.PROCESS_STATUS.IN_PROCESS : EnemyDef.PROCESS_STATUS.SUCCESS;
		}
	}
