/*
 * Walks an enemy from cell to cell along the map grid. entry picks a free direction from a fixed
 * direction mask or an IGetTargetDir strategy, then re-registers the enemy under that facing. exec
 * moves the transform in bounded time slices and checks the next cell for obstacles and ground.
 * When the enemy crosses into a new cell, exec registers it there, and once it is past that cell's
 * centre, picks the next cell straight ahead. The cell being left is unregistered only at the
 * start of the following exec or in exit. getStatus reports RUNNING while movable is true.
 */
using UnityEngine;
//============================================================
/// <summary>
/// 移動
/// </summary>
//============================================================
public class EnemyProcessMove : IEnemyProcess {
  //----------------------------------------------------------
  //----------------------------------------------------------
  public interface IGetTargetDir {
    Bit32 getDir(Enemy enemy);
  }
  //----------------------------------------------------------
  //----------------------------------------------------------
  public class GetTargetDir : IGetTargetDir {
    /// <summary>
    /// Turns the target's offset into one relative direction bit. A positive dot product of forward
    /// and the offset gives FORWARD, and a negative one gives BACKWARD. At zero, the sign of the
    /// cross product's y picks RIGHT or LEFT. Having no target gives an empty mask.
    /// </summary>
    public Bit32 getDir(Enemy enemy) {
      Bit32 bit = new Bit32();
      if (enemy.target == null) return bit;
      IntVector3 vf = enemy.forward;
      IntVector3 vt = enemy.target.idx - enemy.idx;
      int dot = IntVector3.dot(vf, vt);
      EnemyDef.DIR dir = EnemyDef.DIR.FORWARD;
      if (dot == 0) {
        if (IntVector3.cross(vf, vt).y > 0) dir = EnemyDef.DIR.RIGHT;
        else                                dir = EnemyDef.DIR.LEFT;
      }
      else if (dot < 0) {
        dir = EnemyDef.DIR.BACKWARD;
      }
      bit.up((int)dir);
      return bit;
    }
  }
  //----------------------------------------------------------
  //----------------------------------------------------------
  private const float MOVE_STEP_DT_MAX = 2.0f / 60.0f;
  private const float ROTATION_LERP_PER_SEC = 15.0f;
  private IGetTargetDir _getTargetDir;
  private Bit32 _existCheckTargets = new Bit32();
  private Bit32 _targetDir = new Bit32();
  private IntVector3 _nextIdx = MapDef.INVALID_INDEX;
  /// <summary>
  /// Holds the cell the enemy has just left and the facing it was registered with there;
  /// INVALID_INDEX means no cell is waiting to be released.
  /// </summary>
  private IntVector3 _leavingIdx = MapDef.INVALID_INDEX;
  private IntVector3 _leavingForward = IntVector3.ZERO;

  //----------------------------------------------------------
  /// <summary>
  /// コンストラクタ
  /// </summary>
  //----------------------------------------------------------
  public EnemyProcessMove(Bit32 existCheckTargets, Bit32 targetDir, IGetTargetDir getTargetDir = null) {
    _existCheckTargets = existCheckTargets;
    _targetDir = targetDir;
    _getTargetDir = getTargetDir;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    IntVector3 nextForward = IntVector3.ZERO;
    Vector3 tmpVec = Vector3.zero;

    if (_getTargetDir != null) {
      // When a strategy is given, its mask overwrites _targetDir on every entry.
      _targetDir = _getTargetDir.getDir(enemy);
    }

    enemy.stopRequest = false;
    enemy.movable = EnemyUtils.getRandEmptyDir(enemy, _targetDir, _existCheckTargets,
        out nextForward, out tmpVec, out _nextIdx);
    if (!enemy.movable) return false;

    enemy.forward = nextForward;
    enemy.tmpVec = tmpVec;
    enemy.moveDecided = true;
    _leavingIdx = MapDef.INVALID_INDEX;
    _leavingForward = IntVector3.ZERO;
    // Leaving and re-entering the same cell updates the registration to the new facing.
    EnemyUtils.exitFromMap(enemy, enemy.idx, enemy.forward);
    EnemyUtils.entryToMap(enemy, enemy.idx, enemy.forward);

    return true;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exec(Enemy enemy) {
    if (enemy.go == null) return;
    // The cell left during the previous exec is released before anything else, so the enemy is
    // registered in both cells for one frame.
    tryExitFromMap(enemy);
    if (!enemy.movable) return;

    Map map = enemy.map;
    InstantController instant = enemy.instant;
    MapDef.DIR dir = MapDef.getDir(enemy.forward);
    Transform transMine = enemy.go.transform;

    //// 移動先がブロックか他敵があるかを、判定
    Map.MapElement elemNext = enemy.map.getMapElement(_nextIdx);
    bool error = ((elemNext != null) &&
      ((_existCheckTargets.isUp((int)EnemyDef.EXIST_CHECK.BOMB) && elemNext.isExistBomb(false)) ||
       (_existCheckTargets.isUp((int)EnemyDef.EXIST_CHECK.ENEMY) && elemNext.isExistEnemies && !elemNext.isExistEnemy(enemy.id)) ||
       (_existCheckTargets.isUp((int)EnemyDef.EXIST_CHECK.BLOCK) && elemNext.isExistBlock)));
    // Staying in the same cell skips the entry check; otherwise the next cell must accept entry
    // from this direction.
    error = error || (!(enemy.idx == _nextIdx || EnemyUtils.isEnableEntry(map, instant, _nextIdx, dir)));
    //// 移動先が足場かどうかの判定
    IntVector3 downGroundIndex = _nextIdx - IntVector3.AXIS_Y;
    Map.MapElement elemDwon = map.getMapElement(downGroundIndex);
    int diffHeight = enemy.idx.y - downGroundIndex.y;
    // Walking needs a block under the next cell that can be ridden and entered from this
    // direction and from the enemy's height above it.
    bool ground = ((elemDwon != null) && elemDwon.isExistBlock &&
      elemDwon.block.ridableUnit(dir) &&
      elemDwon.block.enableEntryUnit(dir, diffHeight));
    if (error || !ground) {
      Vector3 vCenter = MapUtility.indexToPos(enemy.idx);
      Vector3 v = (vCenter - transMine.position);
      // A positive dot means the cell centre is still ahead, so the enemy keeps walking and stops
      // at the centre; once it is past the centre, movement stops at once.
      if (Vector3.Dot(v, enemy.tmpVec) > 0.0f) {
        enemy.stopRequest = true;
      }
      else {
        enemy.movable = false;
        return;
      }
    }

    float dt = SingletonBase<TimeAdapter>.getInstance().deltaTime;
    while (dt > 0.0f && enemy.movable) {
      float dt2 = Mathf.Min(MOVE_STEP_DT_MAX, dt);
      dt -= MOVE_STEP_DT_MAX;
      float step = enemy.moveSpeed * dt2;
      Vector3 v = enemy.tmpVec * step;
      transMine.position += v;
      transMine.rotation = Quaternion.Lerp(transMine.rotation,
          Quaternion.LookRotation(v, Vector3.up), ROTATION_LERP_PER_SEC * dt2);

      IntVector3 curIndex = MapUtility.posToIndex(transMine.position);
      curIndex.y = enemy.idx.y;
      if (curIndex != enemy.idx) {
        _leavingIdx = enemy.idx;
        _leavingForward = enemy.forward;

        enemy.idx = curIndex;
        if (enemy.tmpVec.y > 0.0f) enemy.idx += IntVector3.AXIS_Y;
        else if (enemy.tmpVec.y < 0.0f) enemy.idx -= IntVector3.AXIS_Y;
        // getCurIdx drops the index onto the first block below, so walking off a ledge lands the
        // enemy on the floor beneath.
        enemy.idx = getCurIdx(enemy);
        // The new cell is registered now, while the old one, saved in _leavingIdx, is released on
        // the next exec.
        EnemyUtils.entryToMap(enemy, enemy.idx, enemy.forward);
        ++enemy.movedCount;
        enemy.moveDecided = false;
      }
      Vector3 vCenter = MapUtility.indexToPos(enemy.idx);
      Vector3 vCur = transMine.position - vCenter;
      if (!enemy.moveDecided && Vector3.Dot(vCur, enemy.tmpVec) >= 0.0f) {
        enemy.moveDecided = true;
        // A stop requested by the obstacle check completes here, at the centre of the cell.
        if (enemy.stopRequest) {
          enemy.stopRequest = false;
          enemy.movable = false;
          return;
        }

        // The floor must allow leaving in the direction dir, which was taken from forward before
        // the loop started.
        enemy.movable = EnemyUtils.isExistEnableExitFloor(enemy.map, enemy.idx, dir);
        if (!enemy.movable) { enemy.setAnimParam(Enemy.ANIM.FLOAT_SPEED, 0.0f); return; }

        Bit32 targetDir = new Bit32();
        // Only straight ahead is allowed once the walk has started; the enemy turns only in entry.
        targetDir.up((int)EnemyDef.DIR.FORWARD);
        IntVector3 nextForward2 = IntVector3.ZERO;
        Vector3 tmpVec2 = Vector3.zero;
        IntVector3 nextIdx2 = MapDef.INVALID_INDEX;
        bool enable = EnemyUtils.getRandEmptyDir(enemy, targetDir, _existCheckTargets,
            out nextForward2, out tmpVec2, out nextIdx2);
        if (enable) {
          _nextIdx = nextIdx2;
          enemy.forward = nextForward2;
          enemy.tmpVec = tmpVec2;
        }
        else {
          enemy.movable = false;
          enemy.setAnimParam(Enemy.ANIM.FLOAT_SPEED, 0.0f);
          return;
        }
      }
    }

    // Execution reaches this line only when every slice of the frame ended with the enemy still
    // moving.
    enemy.setAnimParam(Enemy.ANIM.FLOAT_SPEED, enemy.moveSpeed);
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exit(Enemy enemy) {
    tryExitFromMap(enemy);
    enemy.setAnimParam(Enemy.ANIM.FLOAT_SPEED, 0.0f);
    enemy.movable = false;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public EnemyDef.PROCESS_STATUS getStatus(Enemy enemy) {
    return (enemy.movable)? EnemyDef.PROCESS_STATUS.RUNNING : EnemyDef.PROCESS_STATUS.SUCCESS;
  }

  //----------------------------------------------------------
  /// <summary>
  /// 現在のインデックス
  /// </summary>
  //----------------------------------------------------------
  private IntVector3 getCurIdx(Enemy enemy) {
    if (enemy == null) return IntVector3.ZERO;
    // For example, starting from y 3 with y 2 empty and a block at y 1, the result is y 2; with no
    // block down to y 0, the index is returned unchanged.
    for (IntVector3 i = enemy.idx; i.y >= 0; --i.y) {
      Map.MapElement elem = enemy.map.getMapElement(i);
      if (elem == null || !elem.isExistBlock) continue;
      return i + IntVector3.AXIS_Y;
    }
    return enemy.idx;
  }

  //----------------------------------------------------------
  /// <summary>
  /// 脱出マップ処理を実行
  /// </summary>
  //----------------------------------------------------------
  private void tryExitFromMap(Enemy enemy) {
    // This does nothing unless a left cell is pending, and clearing the cell afterwards means each
    // one is released once.
    if (enemy == null || enemy.map == null || _leavingIdx == MapDef.INVALID_INDEX) return;
    EnemyUtils.exitFromMap(enemy, _leavingIdx, _leavingForward);
    _leavingIdx = MapDef.INVALID_INDEX;
    _leavingForward = IntVector3.ZERO;
  }
}
