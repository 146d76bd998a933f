/*
 * Plays one sound effect through the enemy when the process starts. entry plays the sound and
 * fails on a null or empty label. exec and exit do nothing. getStatus repeats the label check,
 * returning FAILURE for a missing label and SUCCESS otherwise, so the process finishes at once.
 */
using UnityEngine;
//============================================================
/// <summary>
/// SE再生
/// </summary>
//============================================================
public class EnemyProcessPlaySe : IEnemyProcess {
  /// <summary>
  /// Holds the sound label handed to enemy.playSe, which only the constructor sets.
  /// </summary>
  private string _seLabel = string.Empty;

  //----------------------------------------------------------
  /// <summary>
  /// コンストラクタ
  /// </summary>
  //----------------------------------------------------------
  public EnemyProcessPlaySe(string seLabel) {
    _seLabel = seLabel;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    if (string.IsNullOrEmpty(_seLabel)) return false;
    enemy.playSe(_seLabel);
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
    // The status depends only on the label, not on whether entry has run.
    return (string.IsNullOrEmpty(_seLabel))? EnemyDef.PROCESS_STATUS.FAILURE : EnemyDef.PROCESS_STATUS.SUCCESS;
  }
}
