/*
 * Fires an attack that grows cell by cell in front of the enemy and then retracts, driven by a
 * state machine. extend waits _stepTime, then generate asks the FireController for one more cell
 * beyond the last one reached and places fire and an effect there. This repeats until there are
 * _range cells or a stop result. wait holds for _waitTime, then shrink and delete remove the cells
 * newest first, one per _stepTime. end clears isAttacking and removes anything left before
 * returning to init. entry starts the machine at extend, exec steps it, and getStatus reports
 * isAttacking.
 */
using UnityEngine;
//============================================================
/// <summary>
/// 放射攻撃
/// </summary>
//============================================================
public class EnemyProcessRadiation : IEnemyProcess {
  /// <summary>
  /// Holds the ids that _fsm.add returns, so the code refers to states by the id the machine
  /// assigned.
  /// </summary>
  private struct State {
    public int INIT;
    public int EXTEND;
    public int GENERATE;
    public int WAIT;
    public int SHRINK;
    public int DELETE;
    public int END;
  }
  private readonly State STATE;
  private Enemy _enemy;
  private int _range;
  private int _height;
  private bool _isPenetration;
  private int _canClimbHeight;
  private int _canFallHeight;
  private float _stepTime;
  private float _waitTime;
  private int _rangeCnt;
  private float _tmpTimer;
  private string _startEffectKey = string.Empty;
  private string _loopEffectKey = string.Empty;
  private string _endEffectKey = string.Empty;
  /// <summary>
  /// A one-slot buffer reused for every simulateEmitXZ call, which asks for one step at a time.
  /// </summary>
  private FireController.ExplosionResult[] _tmpResult = new FireController.ExplosionResult[1];
  /// <summary>
  /// Holds the cells placed so far, in order; _rangeCnt counts how many are live, and removal takes
  /// them from the end.
  /// </summary>
  private IntVector3[] _targetIndices;
  private FsmSystem _fsm = new FsmSystem();
  /// <summary>
  /// Holds the cell the next step is simulated from; it starts at the enemy's cell and moves to
  /// each cell reached.
  /// </summary>
  private IntVector3 _attackStartIdx = MapDef.INVALID_INDEX;

  //----------------------------------------------------------
  /// <summary>
  /// コンストラクタ
  /// </summary>
  //----------------------------------------------------------
  public EnemyProcessRadiation(Enemy enemy, int range, int height, bool isPenetration,
      int canClimbHeight, int canFallHeight,
      float stepTime, float waitTime,
      string startEffectKey, string loopEffectKey, string endEffectKey) {
    _enemy = enemy;
    _range = range;
    _height = height;
    _isPenetration = isPenetration;
    _canClimbHeight = canClimbHeight;
    _canFallHeight = canFallHeight;
    _stepTime = stepTime;
    _waitTime = waitTime;
    _startEffectKey = startEffectKey;
    _loopEffectKey = loopEffectKey;
    _endEffectKey = endEffectKey;
    _targetIndices = new IntVector3[_range];

		_fsm.init(7);
		STATE.INIT = _fsm.add(new FsmState("init", null, null, null));
		STATE.EXTEND = _fsm.add(new FsmState("extend", entryExtend, execExtend, null));
		STATE.GENERATE = _fsm.add(new FsmState("generate", null, execGenerate, null));
		STATE.WAIT = _fsm.add(new FsmState("wait", entryWait, execWait, null));
		STATE.SHRINK = _fsm.add(new FsmState("shrink", entryShrink, execShrink, null));
		STATE.DELETE = _fsm.add(new FsmState("delete", null, execDelete, null));
		STATE.END = _fsm.add(new FsmState("end", null, execEnd, null));
		// init has no callbacks, so running it does nothing until entry selects extend.
		_fsm.execute();
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public bool entry(Enemy enemy) {
    if (_targetIndices == null || enemy == null || enemy.fire == null) return false;
    _rangeCnt = 0;
    _attackStartIdx = enemy.idx;
    enemy.isAttacking = true;
    enemy.forward = IntVector3.fixVec(MapUtility.indexToPos(enemy.forward));
    _fsm.setState(STATE.EXTEND);
    return true;
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exec(Enemy enemy) {
    _fsm.execute();
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public void exit(Enemy enemy) {
    // There is nothing to clean up when the attack has already ended and returned to init.
    if (_fsm.isState(STATE.INIT)) return;
    _fsm.setState(STATE.END);
    // After forcing end, the machine is run twice; execEnd is what clears isAttacking and removes
    // every remaining cell.
    _fsm.execute();
    _fsm.execute();
  }

  //----------------------------------------------------------
  /// <summary>
  /// [IEnemyProcess]
  /// </summary>
  //----------------------------------------------------------
  public EnemyDef.PROCESS_STATUS getStatus(Enemy enemy) {
    // Reports on the enemy given to the constructor, and INVALID when there is none.
    if (_enemy == null) return EnemyDef.PROCESS_STATUS.INVALID;
    return (_enemy.isAttacking)? EnemyDef.PROCESS_STATUS.RUNNING : EnemyDef.PROCESS_STATUS.SUCCESS;
  }

  //----------------------------------------------------------
  //----------------------------------------------------------
  private void entryExtend(FsmSystem fsm) {
    _tmpTimer = _stepTime;
  }

  //----------------------------------------------------------
  //----------------------------------------------------------
  private FsmSystem.ACTION execExtend(FsmSystem fsm) {
    _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
    // END keeps the machine in extend until the step time has run out; CONTINUE then hands over to
    // generate.
    if (_tmpTimer > 0.0f) return FsmSystem.ACTION.END;
    fsm.setState(STATE.GENERATE);
    return FsmSystem.ACTION.CONTINUE;
  }

  //----------------------------------------------------------
  //----------------------------------------------------------
  private FsmSystem.ACTION execGenerate(FsmSystem fsm) {
    if (_enemy == null || _enemy.map == null) {
      fsm.setState(STATE.END);
      return FsmSystem.ACTION.CONTINUE;
    }
    _tmpResult[0].reset();
    FireController fire = _enemy.fire;
    IntVector3 forward = _enemy.forward;
    // Simulates one cell along the enemy's facing from the last cell reached, using the
    // penetration flag and the climb and fall heights.
    int simulateCnt = fire.simulateEmitXZ(_attackStartIdx, MapDef.getDir(forward), 1,
        _isPenetration, _canClimbHeight, _canFallHeight, _tmpResult);
    FireController.ExplosionResult res = _tmpResult[0];
    // When no step is possible or no target cell comes back, the attack stops growing and goes to
    // wait with the cells placed so far.
    if (simulateCnt <= 0 || res.result == FireController.ExplosionResult.RESULT.NONE ||
        res.idx == MapDef.INVALID_INDEX) {
      _fsm.setState(STATE.WAIT);
      return FsmSystem.ACTION.END;
    }
    // A NOTICE_ONLY result is reported through execFireArrivalNotice but places no fire, and
    // growth stops.
    if (res.result == FireController.ExplosionResult.RESULT.NOTICE_ONLY &&
        res.idx != MapDef.INVALID_INDEX) {
      fire.execFireArrivalNotice(res, forward);
      _fsm.setState(STATE.WAIT);
      return FsmSystem.ACTION.END;
    }
    // The reached cell becomes the start of the next step, so the attack advances one cell per
    // generate.
    _attackStartIdx = res.idx;
    Fire.entryToMap(_enemy.map, null, res.idx, _enemy.forward, _height, false);
    _targetIndices[_rangeCnt] = res.idx;
    EnemyEffect enemyEffect = _enemy.effect;
    if (enemyEffect != null) {
      // The effect's direction and offset are computed relative to the enemy and then mapped onto
      // its facing axes by convertToLocal.
      Vector3 v = convertToLocal(getVector(_rangeCnt));
      Vector3 pos = convertToLocal(getOffset(_rangeCnt));
      string key = getEffectKey(_rangeCnt);
      enemyEffect.playFromAI(key, pos, Quaternion.LookRotation(v, Vector3.up), true);
    }
    ++_rangeCnt;
    // _rangeCnt stops at _range, the size of _targetIndices; with _range 3, the third placed cell
    // sends the machine to wait.
    if (_rangeCnt >= _range) fsm.setState(STATE.WAIT);
    else fsm.setState(STATE.EXTEND);
    return FsmSystem.ACTION.END;
  }

  //----------------------------------------------------------
  //----------------------------------------------------------
  private void entryWait(FsmSystem fsm) {
    _tmpTimer = _waitTime;
  }

  //----------------------------------------------------------
  //----------------------------------------------------------
  private FsmSystem.ACTION execWait(FsmSystem fsm) {
    _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
    if (_tmpTimer > 0.0f) return FsmSystem.ACTION.END;
    // If nothing was placed, shrinking is skipped and the attack goes straight to end.
    if (_rangeCnt > 0) fsm.setState(STATE.SHRINK);
    else fsm.setState(STATE.END);
    return FsmSystem.ACTION.CONTINUE;
  }

  //----------------------------------------------------------
  //----------------------------------------------------------
  private void entryShrink(FsmSystem fsm) {
    _tmpTimer = _stepTime;
  }

  //----------------------------------------------------------
  //----------------------------------------------------------
  private FsmSystem.ACTION execShrink(FsmSystem fsm) {
    _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
    if (_tmpTimer > 0.0f) return FsmSystem.ACTION.END;
    fsm.setState(STATE.DELETE);
    return FsmSystem.ACTION.CONTINUE;
  }

  //----------------------------------------------------------
  //----------------------------------------------------------
  private FsmSystem.ACTION execDelete(FsmSystem fsm) {
    if (_enemy == null || _enemy.map == null) {
      fsm.setState(STATE.END);
      return FsmSystem.ACTION.CONTINUE;
    }
    delete();
    if (_rangeCnt <= 0) {
      fsm.setState(STATE.END);
      return FsmSystem.ACTION.CONTINUE;
    }
    fsm.setState(STATE.SHRINK);
    // The machine goes back to shrink so the next cell waits another _stepTime, while the last
    // removal goes to end instead.
    return FsmSystem.ACTION.END;
  }

  //----------------------------------------------------------
  //----------------------------------------------------------
  private FsmSystem.ACTION execEnd(FsmSystem fsm) {
    if (_enemy == null) return FsmSystem.ACTION.END;
    _enemy.isAttacking = false;
    while (_rangeCnt > 0) delete();
    fsm.setState(STATE.INIT);
    return FsmSystem.ACTION.CONTINUE;
  }

  //----------------------------------------------------------
  /// <summary>
  /// 範囲削除
  /// </summary>
  //----------------------------------------------------------
  private void delete() {
    if (_rangeCnt <= 0) return;
    // Cells are removed in reverse order of placement.
    --_rangeCnt;
    if (!_targetIndices.isValidIndex(_rangeCnt)) return;
    Fire.exitFromMap(_enemy.map, null, _targetIndices[_rangeCnt], _enemy.forward, _height);
    if (_enemy.effect != null) {
      _enemy.effect.stopFromAI(getEffectKey(_rangeCnt), false);
    }
  }

  //----------------------------------------------------------
  /// <summary>
  /// EffectKey取得
  /// </summary>
  //----------------------------------------------------------
  private string getEffectKey(int curRange) {
    if (curRange == 0) return _startEffectKey;
    // For example, with _range 4, index 0 gets the start key, 1 and 2 the loop key, and 3 the end
    // key; with _range 1, the start key wins.
    if (curRange == (_range - 1)) return _endEffectKey;
    return _loopEffectKey;
  }

  //----------------------------------------------------------
  /// <summary>
  /// オフセット座標を取得
  /// </summary>
  //----------------------------------------------------------
  private Vector3 getOffset(int curRange) {
    if (curRange == 0) return Vector3.zero;
    // For later cells, the offset is measured from the cell directly in front of the enemy, while
    // cell 0 gets zero.
    return MapUtility.indexToPos(_targetIndices[curRange] - _enemy.idx - _enemy.forward);
  }

  //----------------------------------------------------------
  /// <summary>
  /// ベクトルを取得
  /// </summary>
  //----------------------------------------------------------
  /// <param name="curRange">現在位置</param>
  private Vector3 getVector(int curRange) {
    if (curRange == 0) return MapUtility.indexToPos(_targetIndices[0]) - _enemy.pos;
    // The first segment runs from the enemy's world position to the first cell, and each later one
    // from the previous cell to this one.
    return MapUtility.indexToPos(_targetIndices[curRange] - _targetIndices[curRange - 1]);
  }

  //----------------------------------------------------------
  /// <summary>
  /// ローカル系に変換
  /// </summary>
  //----------------------------------------------------------
  private Vector3 convertToLocal(Vector3 vec) {
    if (_enemy == null) return vec;
    Vector3 axisZ = MapUtility.indexToPos(_enemy.forward);
    axisZ.y = 0.0f;
    // For an axisZ of (0,0,1), Vector3.Cross gives axisX (-1,0,0), so a positive local x points to
    // world -X.
    Vector3 axisX = Vector3.Cross(axisZ, Vector3.up);
    Vector3 outVec = axisZ * vec.z + axisX * vec.x;
    outVec.y += vec.y; // ※発射先の高さを反映
    return outVec;
  }
}
