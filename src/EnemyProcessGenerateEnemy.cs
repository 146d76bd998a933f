/*
 * Spawns further enemies from this enemy in a single step. entry walks the CreateInfo list and
 * asks enemy.generateEnemy for each name, with a direction relative to this enemy's facing. All
 * the work happens in entry; exec does nothing and getStatus reports SUCCESS at once.
 */
using UnityEngine;
//============================================================
/// <summary>
/// 敵生成
/// </summary>
//============================================================
public class EnemyProcessGenerateEnemy : IEnemyProcess {
  //----------------------------------------------------------
  //----------------------------------------------------------
  [System.Serializable]
  public struct CreateInfo {
    public string name;
    /// <summary>
    /// The integer value of dir is the number of rotateRight steps applied to the spawner's facing.
    /// </summary>
    public MapDef.DIR dir;
  }
  private CreateInfo[] _createInfos;

  //----------------------------------------------------------
  /// <summary>
  /// コンストラクタ
  /// </summary>
  //----------------------------------------------------------
  public EnemyProcessGenerateEnemy(CreateInfo[] createInfos) {
    _createInfos = createInfos;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    if (enemy == null || _createInfos == null) return false;
    MapDef.DIR dirOrigin = MapDef.getDir(enemy.forward);
    for (int i = 0; i < _createInfos.Length; i++) {
      MapDef.DIR dir = dirOrigin;
      int rotNum = (int)_createInfos[i].dir;
      for (int k = 0; k < rotNum; k++) {
        // For example, an entry whose dir has the integer value 2 turns the spawner's direction
        // right twice, one step at a time.
        dir = MapDef.rotateRight(dir, 1);
      }
      // The first failed spawn stops the loop and fails entry, and spawns made earlier in the loop
      // remain. An empty list returns true.
      if (!enemy.generateEnemy(_createInfos[i].name, dir)) return false;
    }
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
    return EnemyDef.PROCESS_STATUS.SUCCESS;
  }
}
