/*
 * Makes the enemy explode with the firepower given at construction. entry always succeeds, exec
 * passes that firepower to enemy.explosion, and getStatus reports SUCCESS from the start. The
 * caller therefore sees the process as finished at once, and the caller alone decides how many
 * exec calls happen.
 */
using UnityEngine;
//============================================================
/// <summary>
/// 爆発
/// </summary>
//============================================================
public class EnemyProcessExplosion : IEnemyProcess {
  /// <summary>
  /// Passed unchanged to enemy.explosion on every exec.
  /// </summary>
  private int _firepower;

  //----------------------------------------------------------
  /// <summary>
  /// コンストラクタ
  /// </summary>
  //----------------------------------------------------------
  public EnemyProcessExplosion(int firepower) {
    _firepower = firepower;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    return true;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exec(Enemy enemy) {
    enemy.explosion(_firepower);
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
    // This does not depend on exec: SUCCESS is reported even before exec has run.
    return EnemyDef.PROCESS_STATUS.SUCCESS;
  }
}
