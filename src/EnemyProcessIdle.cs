/*
 * Keeps an enemy waiting in place: entry zeroes tmpF and bounceCnt, and exec adds elapsed time to
 * tmpF while easing the model toward its forward direction. exit zeroes tmpF again. getStatus is
 * always RUNNING, so idling ends only when something outside exits it.
 */
using UnityEngine;
//============================================================
/// <summary>
/// 待機
/// </summary>
//============================================================
public class EnemyProcessIdle : IEnemyProcess {
  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    enemy.tmpF = 0.0f;
    enemy.bounceCnt = 0;
    return true;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exec(Enemy enemy) {
    enemy.tmpF += SingletonBase<TimeAdapter>.getInstance().deltaTime;
    // Each exec closes a quarter of the gap between the current and target forward vectors, so a
    // gap of 1.0 on one axis shrinks to 0.75.
    enemy.go.transform.forward += (MapUtility.indexToPos(enemy.forward) - enemy.go.transform.forward) * 0.25f;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exit(Enemy enemy) {
    enemy.tmpF = 0.0f;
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
