/*
 * Runs an enemy's death: entry takes the enemy off the map and fires the animator's "Dead"
 * trigger. exec watches layer 0 until the "Death" state has played through, and only then calls
 * enemy.dead(). getStatus reads the same animator state. Without an animator or controller, entry
 * returns false and getStatus reports FAILURE.
 */
using UnityEngine;
//============================================================
/// <summary>
/// 死
/// </summary>
//============================================================
public class EnemyProcessDeath : IEnemyProcess {
  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    // The enemy is removed from the map before the animator check, so it leaves the map even when
    // entry returns false.
    EnemyUtils.exitFromMap(enemy, enemy.idx, enemy.forward);

    Animator anim = enemy.anim;
    if (anim == null || anim.runtimeAnimatorController == null) return false;
    anim.SetTrigger("Dead");
    return true;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exec(Enemy enemy) {
    Animator anim = enemy.anim;
    if (anim == null || anim.runtimeAnimatorController == null) return;
    AnimatorStateInfo animStatus = anim.GetCurrentAnimatorStateInfo(0);
    if (!animStatus.IsName("Death")) return;
    // normalizedTime reaches 1.0 at the end of the state's first play, and values below that mean
    // the clip is still running.
    if (animStatus.normalizedTime < 1.0f) return;
    enemy.dead();
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exit(Enemy enemy) {}

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public EnemyDef.PROCESS_STATUS getStatus(Enemy enemy) {
    Animator anim = enemy.anim;
    if (anim == null || anim.runtimeAnimatorController == null) return EnemyDef.PROCESS_STATUS.FAILURE;
    AnimatorStateInfo animStatus = anim.GetCurrentAnimatorStateInfo(0);
    // Until the animator has entered "Death", for instance on frames right after the trigger, this
    // reports FAILURE rather than RUNNING.
    if (!animStatus.IsName("Death")) return EnemyDef.PROCESS_STATUS.FAILURE;
    return (animStatus.normalizedTime < 1.0f)? EnemyDef.PROCESS_STATUS.RUNNING : EnemyDef.PROCESS_STATUS.SUCCESS;
  }
}
