/*
 * Runs several enemy processes side by side: entry, exec and exit are passed to each non-null
 * child in array order. The combined status stays RUNNING while any child is still running. A null
 * array makes entry fail and counts as finished.
 */
using UnityEngine;
//============================================================
/// <summary>
/// 並列実行
/// </summary>
//============================================================
public class EnemyProcessParallel : IEnemyProcess {
  private IEnemyProcess[] _processes;

  //----------------------------------------------------------
  /// <summary>
  /// コンストラクタ
  /// </summary>
  //----------------------------------------------------------
  public EnemyProcessParallel(IEnemyProcess[] processes) {
    _processes = processes;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    if (_processes == null) return false;
    for (int i = 0; i < _processes.Length; i++) {
      IEnemyProcess process = _processes[i];
      if (process == null) continue;
      // The children's entry results are ignored, and entry succeeds as long as the array exists,
      // even if every child refused to start.
      process.entry(enemy);
    }
    return true;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exec(Enemy enemy) {
    if (_processes == null) return;
    for (int i = 0; i < _processes.Length; i++) {
      IEnemyProcess process = _processes[i];
      if (process == null) continue;
      // Each call reaches every child, including children that have already finished.
      process.exec(enemy);
    }
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exit(Enemy enemy) {
    if (_processes == null) return;
    for (int i = 0; i < _processes.Length; i++) {
      IEnemyProcess process = _processes[i];
      if (process == null) continue;
      process.exit(enemy);
    }
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public EnemyDef.PROCESS_STATUS getStatus(Enemy enemy) {
    if (_processes == null) return EnemyDef.PROCESS_STATUS.SUCCESS;
    int cnt = 0;
    for (int i = 0; i < _processes.Length; i++) {
      IEnemyProcess process = _processes[i];
      if (process == null) continue;
      EnemyDef.PROCESS_STATUS status = process.getStatus(enemy);
      // Only RUNNING keeps the group going, and any other status counts as done. For example,
      // SUCCESS and RUNNING give RUNNING, while SUCCESS and FAILURE give SUCCESS.
      if (status != EnemyDef.PROCESS_STATUS.RUNNING) continue; 
      ++cnt;
    }
    return (cnt > 0)? EnemyDef.PROCESS_STATUS.RUNNING : EnemyDef.PROCESS_STATUS.SUCCESS;
  }
}
