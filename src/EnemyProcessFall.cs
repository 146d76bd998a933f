/*
 * Drops an enemy down through the map by driving a FallState inside a small state machine, while
 * this class supplies the IFallable callbacks that read and move the enemy. The machine holds
 * INIT, the fall state and "postFall". entry switches to "fall" and takes the enemy off the map,
 * and exec advances the machine while movable is true. postFall sets off a bomb in the landing
 * cell and clears movable. exit resets the machine to INIT and puts the enemy back on the map at
 * the index that setPos keeps current.
 */
using UnityEngine;
//============================================================
/// <summary>
/// 落下
/// </summary>
//============================================================
public class EnemyProcessFall : IEnemyProcess, FallState.IFallable {
  private struct STATE {
    public const string INIT = "init";
  }
  private FallState _fallState;
  private Enemy _enemy;
  private FsmSystem _fsm = new FsmSystem();

  //----------------------------------------------------------
  /// <summary>
  /// コンストラクタ
  /// </summary>
  //----------------------------------------------------------
  public EnemyProcessFall(Enemy enemy) {
    _enemy = enemy;
    _fallState = new FallState();
    if (_enemy == null) return;
    // The machine is built only when there is an enemy and FallState.init accepts the enemy's map;
    // otherwise _fsm.init is never called.
    if (!_fallState.init(this, _enemy.map)) return;
		_fsm.init(
		  new FsmState(STATE.INIT, null, null, null) ,
		  _fallState,
		  new FsmState("postFall", null, execPostFall, null));
		_fsm.execute();
  }

  //----------------------------------------------------------
  //----------------------------------------------------------
  public IntVector3 idx {
    // Read by FallState through IFallable, and ZERO when no enemy is attached.
    get { return (_enemy != null)? _enemy.idx : IntVector3.ZERO; }
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    // movable is raised first so that an onFailedFall during the following execute can lower it,
    // which makes entry return false.
    enemy.movable = true;
    _fsm.setState("fall");
    _fsm.execute();
    EnemyUtils.exitFromMap(enemy, enemy.idx, enemy.forward);
    // This reads the enemy given to the constructor, not the argument.
    return _enemy.movable;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exec(Enemy enemy) {
    // Once postFall or onFailedFall has cleared movable, the machine is no longer advanced.
    if (_enemy == null || !_enemy.movable) return;
    _fsm.execute();
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exit(Enemy enemy) {
    _fsm.setState(STATE.INIT);
    _fsm.execute();
    // Re-registers the enemy at the index setPos last computed, which puts it back on the map at
    // the cell it fell to.
    EnemyUtils.entryToMap(_enemy, _enemy.idx, _enemy.forward);
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public EnemyDef.PROCESS_STATUS getStatus(Enemy enemy) {
    // movable also serves as the completion flag: RUNNING while falling, SUCCESS once postFall or
    // a failed fall clears it.
    return (enemy.movable)? EnemyDef.PROCESS_STATUS.RUNNING : EnemyDef.PROCESS_STATUS.SUCCESS;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [FallState.IFallable]
  /// </summary>
  //----------------------------------------------------------
  public Vector3 getPos() {
    if (_enemy == null) return Vector3.zero;
    return _enemy.pos;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [FallState.IFallable]
  /// </summary>
  //----------------------------------------------------------
  public void setPos(Vector3 pos, bool calcIndexEnable) {
    if (_enemy == null || _enemy.go == null) return;
    _enemy.go.transform.position = pos;
    // The grid index follows the position only when the caller passes calcIndexEnable.
    if (calcIndexEnable) _enemy.idx = MapUtility.posToIndex(pos);
  }

  //----------------------------------------------------------
  /// <summary>
  /// [FallState.IFallable]
  /// </summary>
  //----------------------------------------------------------
  public void entryFall(FsmSystem fsm) {
  }

  //----------------------------------------------------------
  /// <summary>
  /// [FallState.IFallable]
  /// </summary>
  //----------------------------------------------------------
  public void exitFall(FsmSystem fsm) {
  }

  //----------------------------------------------------------
  /// <summary>
  /// [FallState.IFallable]
  /// </summary>
  //----------------------------------------------------------
  public bool isFallable(IntVector3 dstIdx, Map.MapElement dstElem) {
    if (dstElem == null) return false;
    // A block counts as an obstacle unless that block is itself flagged to fall.
    bool block = (dstElem.isExistBlock && !dstElem.block.fallRequestFlg);
    // The fall may continue into a cell with no standing block and no enemy; a missing element
    // stops it.
    return (!block && !dstElem.isExistEnemies);
  }

  //----------------------------------------------------------
  /// <summary>
  /// [FallState.IFallable]
  /// </summary>
  //----------------------------------------------------------
  public void onFailedFall() {
    if (_enemy == null) return;
    _enemy.movable = false;
  }

  //----------------------------------------------------------
  /// <summary>
  /// 実行
  /// </summary>
  //----------------------------------------------------------
  private FsmSystem.ACTION execPostFall(FsmSystem fsm) {
    // A bomb in the landing cell is set off first; clearing movable afterwards ends the process.
    if (_enemy == null) return FsmSystem.ACTION.END;

    //-------------
    // 爆弾反応
    tryExplosionBomb();
    //-------------

    _enemy.movable = false;
    return FsmSystem.ACTION.END;
  }

  //----------------------------------------------------------
  /// <summary>
  /// 爆弾リアクション
  /// </summary>
  //----------------------------------------------------------
  private void tryExplosionBomb() {
    if (_enemy == null || _enemy.map == null) return;
    Map.MapElement mapElement = _enemy.map.getMapElement(_enemy.idx);
    // Only the cell the enemy now occupies is checked.
    if (mapElement == null || !mapElement.isExistBomb(true)) return;
    mapElement.bomb.explosion(true);
  }
}
