/*
 * Takes the enemy off the map while the process is active. entry runs only when
 * changeEntrustRequest is set and consumes that flag. exec only turns the model toward forward.
 * exit re-registers the enemy at whatever cell its world position is in at that moment. getStatus
 * is always RUNNING, so the process ends only when it is exited from outside.
 */
using UnityEngine;
//============================================================
/// <summary>
/// 移動に干渉
/// </summary>
//============================================================
public class EnemyProcessEntrust : IEnemyProcess {
  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    if (!enemy.changeEntrustRequest) return false;
    enemy.changeEntrustRequest = false;
    EnemyUtils.exitFromMap(enemy, enemy.idx, enemy.forward);
    return true;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exec(Enemy enemy) {
    Transform trans = enemy.go.transform;
    // A factor of 0.75 closes three quarters of the remaining rotation on each exec, so a model 80
    // degrees off is 20 degrees off after one call.
    trans.rotation = Quaternion.Lerp(trans.rotation, Quaternion.LookRotation(MapUtility.indexToPos(enemy.forward), Vector3.up), 0.75f);
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exit(Enemy enemy) {
    enemy.changeEntrustRequest = false;
    // The index is recomputed from the transform because the enemy's position may have changed
    // while it was off the map.
    enemy.idx = MapUtility.posToIndex(enemy.go.transform.position);
    EnemyUtils.entryToMap(enemy, enemy.idx, enemy.forward);
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public EnemyDef.PROCESS_STATUS getStatus(Enemy enemy) {
    return EnemyDef.PROCESS_STATUS.RUNNING;
  }
}
