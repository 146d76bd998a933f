/*
 * Moves an IFallable object down the map one cell at a time while the cell below accepts it, as a
 * state plugged into an outer FsmSystem. init registers an inner machine with WAIT,
 * FALL_DETERMINATE, FALL_MOVE and END. entry starts the inner machine at the drop check, and
 * execute steps it on each call. Once the object can fall no further, the outer machine is sent to
 * postFall. Fall speed either builds with gravity or stays constant, depending on the battle
 * definitions.
 */
using UnityEngine;

// Fallステートクラス
public class FallState : IFsmState
{
  // 落下可判定実装インターフェース
  public interface IFallable
  {
    /// <summary>
    /// idx is the object's current cell. The fall target is always the cell one step down on Y.
    /// </summary>
    IntVector3 idx { get; }

    Vector3 getPos();
    void setPos(Vector3 pos, bool calcIndexEnable);
    void entryFall(FsmSystem fsm);
    void exitFall(FsmSystem fsm);
    bool isFallable(IntVector3 dstIdx, Map.MapElement dstElem);
    void onFailedFall();
  }

  // ステートの名前リスト
  internal struct STATE
  {
    public const string FALL = STATE_NAME;
    public const string POST_FALL = NEXT_STATE_NAME;
    public const string WAIT = "wait";
    public const string FALL_DETERMINATE = "fallDeterminate";
    public const string FALL_MOVE = "fallMove";
    public const string END = "end";
  }

  // ステートの名前
  public const string STATE_NAME = "fall";
  // 次のステートの名前
  public const string NEXT_STATE_NAME = "postFall";

  // 落下実装
  private IFallable _fallable;
  // マップ
  private Map _map;
  // 内部ステート
  private FsmSystem _fsm = new FsmSystem();

  // 速度
  private Vector3 _velocity = Vector3.zero;

  // 初期化
  public bool init(IFallable fallable, Map map)
  {
    // Returns false and registers nothing when either argument is null.
    if (fallable == null || map == null) { return false; }
    _fallable = fallable;
    _map = map;
    // 内部ステートの登録
    _fsm.init(
      new FsmState(
        STATE.WAIT,
        null
      ),
      new FsmState(
        STATE.FALL_DETERMINATE,
        null,
        execFallDeterminate
      ),
      new FsmState(
        STATE.FALL_MOVE,
        null,
        execFallMove
      ),
      new FsmState(
        STATE.END,
        null,
        execEnd
      )
    );
    _fsm.execute();
    return true;
  }

  //--------------------------------------------------------------

  // ステート指定の取得
  public string name { get { return STATE_NAME; } }

  // 開始
  public void entry(FsmSystem fsm)
  {
    // The drop check runs at once, so an object that cannot fall reaches END and entryFall is not
    // called.
    _fsm.setState(STATE.FALL_DETERMINATE);
    _fsm.execute();

    // 速度をクリアする
    _velocity = Vector3.zero;
    if (_fallable == null || _fsm.isState(STATE.END)) {
      return;
    }
    _fallable.entryFall(fsm);
  }

  // 実行
  public FsmSystem.ACTION execute(FsmSystem fsm)
  {
    _fsm.execute();
    // While the inner machine is not in END, the outer state stays in fall.
    if (!_fsm.isState(STATE.END)) { return FsmSystem.ACTION.END; }
    // The inner machine is parked in WAIT before the outer machine is switched to postFall and
    // CONTINUE is returned.
    _fsm.setState(STATE.WAIT);
    _fsm.execute();
    // 次のステートへ遷移
    _fsm.execute();
    fsm.setState(NEXT_STATE_NAME);
    return FsmSystem.ACTION.CONTINUE;
  }

  // 離脱
  public void exit(FsmSystem fsm)
  {
    // forceEnd resets the inner machine before exitFall is reported, however the state is left.
    forceEnd();
    if (_fallable == null) {
      return;
    }
    _fallable.exitFall(fsm);
  }

  // 強制終了
  public void forceEnd()
  {
    _fsm.setState(STATE.WAIT);
    _fsm.execute();
    _fsm.execute();
  }

  // 速度
  public Vector3 velocity
  {
    get { return _velocity; }
    set { _velocity = value; }
  }

  //--------------------------------------------------------------

  // 落下の判定
  private FsmSystem.ACTION execFallDeterminate(FsmSystem fsm)
  {
    if (_fallable == null || _map == null) {
      return FsmSystem.ACTION.END;
    }
    IntVector3 dstIdx = _fallable.idx - IntVector3.AXIS_Y;
    Map.MapElement dstElem = _map.getMapElement(dstIdx);
    // When the cell below is outside the map, onFailedFall is called and the inner machine moves
    // to WAIT rather than END.
    if (dstElem == null) {
      // マップ外に移動した場合の対処
      _fallable.onFailedFall();
      fsm.setState(STATE.WAIT);
      return FsmSystem.ACTION.END;
    }
    if (!_fallable.isFallable(dstIdx, dstElem)) {
      // 落下不可
      // 終了
      fsm.setState(STATE.END);
      // A cell that refuses the object ends the fall. execute then hands over to postFall.
      return FsmSystem.ACTION.END;
    }
    // 落下開始
    fsm.setState(STATE.FALL_MOVE);
    return FsmSystem.ACTION.END;
  }

  // 落下移動
  private FsmSystem.ACTION execFallMove(FsmSystem fsm)
  {
    if (_fallable == null) {
      return FsmSystem.ACTION.END;
    }
    // 重力による加速度計算
    BattleDefData battleDef = SingletonBase<DefineManager>.getInstance().battleDef;
    Vector3 velocity = Vector3.zero;
    if (battleDef.usingGravityWhenFall) {
      // In gravity mode, _velocity keeps growing across cells until the next entry clears it. The
      // displacement is that velocity times deltaTime.
      _velocity += battleDef.gravity * SingletonBase<TimeAdapter>.getInstance().deltaTime;
      velocity = _velocity * SingletonBase<TimeAdapter>.getInstance().deltaTime;
    } else {
      // 均一速度を使用
      velocity = battleDef.fallMoveSpeed * SingletonBase<TimeAdapter>.getInstance().deltaTime;
    }
    // 下に移動
    Vector3 pos = _fallable.getPos();
    pos += velocity;
    // The snap happens only after pos passes below the cell directly underneath; with idx.y 5,
    // that is when pos maps to y 3 or lower. The object is then set exactly on y 4, its index is
    // recalculated, and the drop is checked again.
    if (MapUtility.posToIndex(pos).y < _fallable.idx.y - 1) {
      Vector3 dstPos = MapUtility.indexToPos(_fallable.idx - IntVector3.AXIS_Y);
      _fallable.setPos(dstPos, true);
      fsm.setState(STATE.FALL_DETERMINATE);
      return FsmSystem.ACTION.CONTINUE;
    } else {
      // Otherwise the position moves without recalculating the index, so idx stays on the starting
      // cell until the snap.
      _fallable.setPos(pos, false);
    }
    return FsmSystem.ACTION.END;
  }

  // 終了
  private FsmSystem.ACTION execEnd(FsmSystem fsm)
  {
    return FsmSystem.ACTION.END;
  }
}
