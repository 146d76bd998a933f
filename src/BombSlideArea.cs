/*
 * A map area that sits on the cell above a block, watches that cell for a bomb, and kicks any bomb
 * it finds in a configured direction, distance and speed. While waiting, it follows the block
 * beneath it. A FsmSystem drives it: start stores the parameters and lifetime and selects WAIT,
 * and each update runs one FSM step and reports expiry once END is reached. From WAIT, a timeout
 * or a lost cell or ground block leads to DISPOSE, which notifies the listener and advances. A
 * bomb leads through DETONATION to POST_DETONATION, which returns to WAIT while lifetime remains.
 */
using System;
using UnityEngine;

/// <summary>
/// ボムスライドエリアクラス
/// </summary>
public class BombSlideArea : AbstractInstant
{
    #region private const
    // 乱択における選択肢の最大数
    private const int RANDOM_TARGET_MAX = 32;
    #endregion // private const

    /// <summary>コンストラクタ</summary>
    public BombSlideArea()
    {
        // Six states are registered in this order, and the next() calls depend on it: WAIT is
        // followed by DETONATION, DETONATION by POST_DETONATION, and DISPOSE by END.
        _fsm.init(6);
        STATE.INIT = _fsm.add(new FsmState(INIT, null, null, null));
        STATE.WAIT = _fsm.add(new FsmState(WAIT, null, execWait, null));
        STATE.DETONATION = _fsm.add(new FsmState(DETONATION, entryDetonation, execImmediateNext, null));
        STATE.POST_DETONATION = _fsm.add(new FsmState(POST_DETONATION, entryPostDetonation, null, null));
        STATE.DISPOSE = _fsm.add(new FsmState(DISPOSE, entryDispose, execImmediateNext, null));
        STATE.END = _fsm.add(new FsmState(END, null, null, null));

        // 最初の関数呼び出し
        _fsm.setState(STATE.INIT);
        // Settles the machine in INIT, which has no actions, before start is called.
        _fsm.execute();
    }

    /// <summary>開始</summary>
    /// <param name="areaParam">エリアパラメータ</param>
    /// <param name="ctrls">コントローラ</param>
    public void start(AreaParam areaParam, Controllers ctrls)
    {
        _areaParam = areaParam;
        _ctrls = ctrls;

        // The lifetime is only counted down in execWait, so frames spent in other states are not
        // deducted.
        _tmpTimer = _areaParam.duration;

        _fsm.setState(STATE.WAIT);
    }

    /// <summary>破棄</summary>
    public void dispose()
    {
        _fsm.setState(STATE.DISPOSE);
    }

    /// <summary>要素から無効にする</summary>
    public override void deactivate()
    {
        // 初期ステートに戻す
        _fsm.setState(STATE.INIT);
        // INIT has no entry or exec action, so these calls only settle the machine back in INIT
        // without running any area logic.
        _fsm.execute();
        _fsm.execute();

        // deactivateイベントを発行
        IEventListener listener = _areaParam.eventListener;
        if (listener != null)
        {
            listener.onBombSlideAreaDeactivate();
        }

        // マップから退場
        exitMap(null);

        // Parameters are cleared only after exitMap, because the overridden exitMap reads the
        // listener from _areaParam to send its event.
        _areaParam.reset();
        _ctrls.reset();

        // The base call comes last because it clears the position that exitMap and its event still
        // use.
        base.deactivate();
    }

    /// <summary>中盤更新を一時停止させる</summary>
    public override void pause() {}

    /// <summary>中盤更新を再開させる</summary>
    public override void resume() {}

    /// <summary>更新して、結果が「寿命切れ」の場合はtrue</summary>
    /// <returns>寿命切れの場合はtrue、それ以外はfalse</returns>
    public override bool update()
    {
        _fsm.execute();
        // END is reached only from DISPOSE or from POST_DETONATION once the timer has run out.
        return _fsm.isState(STATE.END);
    }

    /// <summary>マップ上での配置を設定する</summary>
    public override void setMapIndex(IntVector3 mapIndex)
    {
        base.setMapIndex(mapIndex);

        // 指定マップインデックスの1つ下のブロックをファースト足場とする
        IntVector3 blockIndex = mapIndex;
        // The ground block is the one directly below: a map index of (4,1,2) looks at (4,0,2). If
        // no element is found there, the previous ground block is kept.
        blockIndex.y -= 1; // 埋まってる前提なのでちゃんと検査しない
        Map.MapElement blockEle = getMapElement(blockIndex);
        if (blockEle != null)
        {
            _groundBlock = blockEle.block;
        }

        // ファースト足場座標との相対位置を求めておく
        if (_groundBlock != null)
        {
            // The offset from the ground block is fixed here. With the area at (4,1,2) and the
            // block at (4,0,2) it is (0,1,0), and execWait later moves the area to the block's
            // current index plus this offset.
            _relativeIndex = mapIndex - _groundBlock.index;
        }
    }

    /// <summary>指定オフセットのマップ配置から退場する</summary>
    /// <param name="offsets"></param>
    public override void exitMap(IntVector3[] offsets = null)
    {
        // The listener gets the cell being left. The event is also sent when the base call did
        // nothing because the area was not registered in the map.
        IntVector3 orgIndex = mapIdx;
        base.exitMap(offsets);

        // exitMapイベントを発行
        IEventListener listener = _areaParam.eventListener;
        if (listener != null)
        {
            listener.onBombSlideAreaExitMap(orgIndex);
        }
    }

    #region Fsm Action
    /// <summary>待機中</summary>
    private FsmSystem.ACTION execWait(FsmSystem fsm)
    {
        // 時間の減算
        _tmpTimer -= TimeAdapter.getInstance().deltaTime;

        // The cell the area currently occupies; its bomb decides whether a kick happens.
        Map.MapElement ele = getMapElement(mapIdx);

        // タイムアウト・足場ブロックが無効 => 破棄
        if (_tmpTimer <= 0f || ele == null || _groundBlock == null || !_groundBlock.isActive)
        {
            // Waiting ends on any of these: the lifetime has elapsed, there is no element at the
            // position, or the ground block is missing or inactive.
            fsm.setState(STATE.DISPOSE);
            return FsmSystem.ACTION.CONTINUE;
        }

        // 起爆条件達成したら次ステートへ
        bool detonation = checkDetonation(
                ele.playerBits,
                ele.enemyBits,
                ele.bomb);
        // checkDetonation fires for a bomb that is not sliding, or for a sliding bomb that differs
        // from the one seen last step. A bomb kicked from this cell that is still sliding over it
        // is therefore ignored.
        if (detonation)
        {
            // スライドし始めの判定回避用の記憶
            _prevBomb = ele.bomb;

            fsm.next();
            return FsmSystem.ACTION.CONTINUE;
        }
        // スライドし始めの判定回避用の記憶
        _prevBomb = ele.bomb;

        // スライド範囲ブロック上を追尾
        move(_groundBlock.index + _relativeIndex);

        // The area follows its block only when no kick happened this step. move does nothing if
        // the position has not changed.
        return FsmSystem.ACTION.END;
    }

    /// <summary>起爆イベント</summary>
    private void entryDetonation(FsmSystem fsm)
    {
        Map.MapElement ele = getMapElement(mapIdx);
        if (ele == null) { return; }

        Bomb bomb = ele.bomb;
        if (bomb != null)
        {
            // If the bomb refuses the slide, the detonation event is skipped, but the FSM still
            // advances to POST_DETONATION. When the cell holds no bomb, the event is still sent.
            if (!bomb.slide(new Bomb.SlideRequestParam
                    {
                        invokerType = Bomb.SlideRequestParam.INVOKER_TYPE.PLAYER,
                        dir = MapDef.getVector(_areaParam.slideDir),
                        slideRequestDistance = _areaParam.slideLen,
                        speed = _areaParam.slideSpd,
                        isKicked = true
                    }))
            {
                return;
            }
        }

        // 発動時イベントを発行
        IEventListener listener = _areaParam.eventListener;
        if (listener != null)
        {
            listener.onBombSlideAreaDetonation();
        }
    }

    /// <summary>起爆後の解放前</summary>
    private void entryPostDetonation(FsmSystem fsm)
    {
        // The remaining lifetime decides what happens next: with 0.5 seconds left the area goes
        // back to WAIT and can kick again, and at zero or below it ends.
        if (_tmpTimer <= 0f)
        {
            _fsm.setState(STATE.END);
        }
        else
        {
            _fsm.setState(STATE.WAIT);
        }
    }

    /// <summary>外部から破棄</summary>
    private void entryDispose(FsmSystem fsm)
    {
        IEventListener listener = _areaParam.eventListener;
        if (listener != null)
        {
            listener.onBombSlideAreaShouldDispose();
        }
    }

    /// <summary>即次ステートへ</summary>
    private FsmSystem.ACTION execImmediateNext(FsmSystem fsm)
    {
        fsm.next();
        return FsmSystem.ACTION.CONTINUE;
    }
    #endregion // Fsm Action

    #region Detonation Check
    // 起爆判定
    private bool checkDetonation(Bit32 curPlayerBits, Bit32 curEnemyBits, Bomb curBomb)
    {
        // キック後のスライフ開始直後にエリアを踏まれると起爆扱いしてしまうため無視する
        return (curBomb != null) &&
            (!curBomb.isSlide || (curBomb != _prevBomb))
            ;
    }

    #endregion // Detonation Check

    #region Tools
    // 位置更新
    private void move(IntVector3 newIndex)
    {
        if (mapIdx == newIndex) { return; }

        // The area leaves, is re-placed and re-enters in that order, so the old cell is
        // unregistered before the index changes. Each move also sends the exit event, and
        // setMapIndex re-reads the block below the new position.
        exitMap(null);
        setMapIndex(newIndex);
        entryMap(null);
    }
    #endregion // Tools

    #region STRUCT
    /// <summary>
    /// エリアパラメータ
    /// </summary>
    public struct AreaParam
    {
        /// <summary>生成</summary>
        public static AreaParam create()
        {
            // Through reset, a created parameter has no listener, zero duration and length, and a
            // slide toward AXIS_Z_PLUS.
            AreaParam areaParam = new AreaParam();
            areaParam.reset();
            return areaParam;
        }

        /// <summary>リセット</summary>
        public void reset()
        {
            eventListener = null;
            duration = 0;
            slideDir = MapDef.DIR.AXIS_Z_PLUS;
            slideLen = 0;
            slideSpd = 0;
        }

        public IEventListener eventListener; //!< イベントリスナー
        public float duration;  //!< 持続時間
        public MapDef.DIR slideDir;
        public int slideLen;
        public float slideSpd;
    }

    /// <summary>
    /// コントローラ
    /// </summary>
    public struct Controllers
    {
        /// <summary>生成</summary>
        public static Controllers create()
        {
            Controllers work = new Controllers
            {
                player = null,
                enemy = null,
                bomb = null,
            };
            return work;
        }

        /// <summary>リセット</summary>
        public void reset()
        {
            player = null;
            enemy = null;
            bomb = null;
        }

        public PlayerController player;     //<! プレイヤーIF
        public EnemyController enemy;       //<! エネミーIF
        public BombController bomb;         //<! ボムIF
    }

    /// <summary>
    /// リスナー
    /// </summary>
    public interface IEventListener
    {
        /// <summary>起爆時</summary>
        void onBombSlideAreaDetonation();
        /// <summary>無効化時</summary>
        void onBombSlideAreaDeactivate();
        /// <summary>外部から破棄</summary>
        void onBombSlideAreaShouldDispose();
        /// <summary>マスから退場</summary>
        void onBombSlideAreaExitMap(IntVector3 from);
    }

    /// <summary>
    /// ステートです。
    /// </summary>
    private struct State
    {
        /** @brief 「初期化」 */
        public int INIT;
        /** @brief 「起爆判定待ち」 */
        public int WAIT;
        /** @brief 「起爆」 */
        public int DETONATION;
        /** @brief 「起爆終了」 */
        public int POST_DETONATION;
        /** @brief 「外部から破棄」 */
        public int DISPOSE;
        /** @brief 「終了」 */
        public int END;
    }
    #endregion // STRUCT

    #region private const
    private const string INIT = "init";
    private const string WAIT = "wait";
    private const string DETONATION = "detonation";
    private const string POST_DETONATION = "postDetonation";
    private const string DISPOSE = "dispose";
    private const string END = "end";
    #endregion // private const

    #region private fields
    private FsmSystem _fsm = new FsmSystem();      // ステート管理

    private AreaParam _areaParam = AreaParam.create();                // エリアパラメータ
    private Controllers _ctrls = Controllers.create();                // コントローラ

    /// <summary>
    /// Remaining lifetime, reduced by deltaTime on each WAIT step.
    /// </summary>
    private float _tmpTimer = 0;       //!< エリア寿命

    private Block _groundBlock;                // スライドの基準
    private IntVector3 _relativeIndex = IntVector3.ZERO;    // スライドの基準から見たマス位置
    /// <summary>
    /// Filled in the constructor with the ids returned by _fsm.add. Because it is readonly, it can
    /// only be set there.
    /// </summary>
    private readonly State STATE;               // ステート情報
    /// <summary>
    /// The bomb seen on the cell during the previous WAIT step, which checkDetonation compares
    /// against.
    /// </summary>
    private Bomb _prevBomb = null;
    #endregion // private fields
}
