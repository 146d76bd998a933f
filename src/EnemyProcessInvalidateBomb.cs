/*
 * Defuses a bomb lying in the enemy's own cell. All the work happens in entry, which fails when
 * the cell has no element or no bomb and otherwise calls unexploded(true) on the bomb. exec does
 * nothing, and getStatus reports SUCCESS at once.
 */
using UnityEngine;
//============================================================
/// <summary>
/// 爆弾を無効化
/// </summary>
//============================================================
public class EnemyProcessInvalidateBomb : IEnemyProcess {
  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    // Only the cell at enemy.idx is checked, not the cell ahead.
    Map.MapElement element = enemy.map.getMapElement(enemy.idx);
    if (element == null || !element.isExistBomb(false)) return false;
    element.bomb.unexploded(true);
    return true;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exec(Enemy enemy) {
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
    // SUCCESS is returned whether or not entry found a bomb.
    return EnemyDef.PROCESS_STATUS.SUCCESS;
  }
}
