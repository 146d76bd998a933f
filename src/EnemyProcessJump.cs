/*
 * Jumps an enemy a set distance in a random allowed direction, using the flight handling of
 * AbstractEnemyProcessFly. entry shuffles the four relative directions and takes the first one
 * that _targetDirs allows and for which flyState.initFlyUp succeeds. It then turns the enemy that
 * way, takes it off the map and starts the "fly" state. It also turns the pre- and
 * post-invincibility times into fractions of the flight, which exec compares with flyState.t to
 * make the enemy invincible mid-jump. exit clears invincibility, the jump animation flag and
 * movable.
 */
using UnityEngine;
//============================================================
/// <summary>
/// ジャンプ
/// </summary>
//============================================================
public class EnemyProcessJump : AbstractEnemyProcessFly, AbstractFlyState.IFlyable {
  private int _distance;
  private float _preInvincibleTime;
  private float _postInvincibleTime;
  private float _invPreInvincibleTime;
  private float _invPostInvincibleTime;
  private Bit32 _targetDirs = new Bit32();
  /// <summary>
  /// This array is shared by every instance and reshuffled in place on each entry, so its order
  /// carries over between jumps.
  /// </summary>
  private static EnemyDef.DIR[] _tmpRandDirs = new EnemyDef.DIR[]{
      EnemyDef.DIR.FORWARD, EnemyDef.DIR.LEFT, EnemyDef.DIR.RIGHT, EnemyDef.DIR.BACKWARD,
  };

  //----------------------------------------------------------
  /// <summary>
  /// コンストラクタ
  /// </summary>
  //----------------------------------------------------------
  public EnemyProcessJump(Enemy enemy, int distance, Bit32 targetDirs, float preInvincibleTime, float postInvincibleTime) : base(enemy) {
    _distance = distance;
    _targetDirs = targetDirs;
    _preInvincibleTime = preInvincibleTime;
    _postInvincibleTime = postInvincibleTime;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public override bool entry(Enemy enemy) {
    // movable starts false and is raised only when a direction is found, so it also records
    // whether the search succeeded.
    enemy.movable = false;
    if (enemy.isDead()) return false;

    //--------------
    // シャッフル
    for (int i = 0; i < _tmpRandDirs.Length; ++i) {
      EnemyDef.DIR tmp = _tmpRandDirs[i];
      int rnd = SingletonBase<RandomManager>.getInstance().range(0, _tmpRandDirs.Length);
      _tmpRandDirs[i] = _tmpRandDirs[rnd];
      _tmpRandDirs[rnd] = tmp;
    }
    //--------------
    IntVector3 preNextFowward = enemy.forward;
    for (int i = 0; i < _tmpRandDirs.Length; ++i) {
      EnemyDef.DIR dir = _tmpRandDirs[i];
      if (!_targetDirs.isUp((int)dir)) continue;
      IntVector3 nextForward = EnemyDef.getVector(enemy, dir);
      if (!flyState.initFlyUp(enemy.pos, enemy.idx, nextForward, _distance, false)) continue;
      enemy.movable = true;
      enemy.forward = nextForward;
      break;
    }
    if (!enemy.movable) return false;

    // This uses the facing from before the turn, which is the one the enemy was registered with.
    EnemyUtils.exitFromMap(enemy, enemy.idx, preNextFowward);
    if (enemy.go != null) {
      enemy.go.transform.forward = MapUtility.indexToPos(enemy.forward);
    }
    setState("fly");

    enemy.setAnimParam(Enemy.ANIM.BOOL_IS_JUMP, true);

    //--------------
    // 無敵率の計算
    float dt = flyState.velocity;
    // For example, velocity 0.5, pre time 0.4, post time 0.2 and moveSpeed 2 give preInv 0.1 and
    // postInv 0.05, so the enemy is invincible while t is between 0.1 and 0.95.
    float preInv = _preInvincibleTime * dt;
    float postInv = _postInvincibleTime * dt;
    // A speed of zero or below skips the division and leaves the scaled times as they are.
    if (enemy.moveSpeed > 0.0f) {
      float invMoveSpeed = 1.0f / enemy.moveSpeed;
      preInv *= invMoveSpeed;
      postInv *= invMoveSpeed;
    }
    _invPreInvincibleTime = preInv;
    _invPostInvincibleTime = 1.0f - postInv;
    //--------------
    return true;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public override void exec(Enemy enemy) {
    base.exec(enemy);
    enemy.setInvincible((flyState.t >= _invPreInvincibleTime && flyState.t <= _invPostInvincibleTime));
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public override void exit(Enemy enemy) {
    enemy.setInvincible(false);
    enemy.setAnimParam(Enemy.ANIM.BOOL_IS_JUMP, false);
    enemy.movable = false;
  }
}
