/*
 * Watches the map cell directly above the switch and turns on or off as objects arrive or leave,
 * through a three-state machine run from update. IDLE turns on and schedules a gimmick effect when
 * a counted object appears; EFFECT turns off when none remains. Either state moves to SLEEP while
 * a block rests there, unless blocks are themselves targets, and SLEEP returns to IDLE once the
 * block is gone. Each change updates isOn, then calls the single delegate from setOnChange, and
 * derived classes set what counts and which changes are allowed through setCheckTarget and
 * setOperationPermission.
 */
using UnityEngine;
using StageObject;

/// <summary>
/// スイッチ基底クラス。
/// </summary>
public abstract class AbstractSwitch : AbstractAttachGimmick
{
    #region -- 定義 --
    /// <summary>
    /// Bit positions in _operationPermission: ON lets IDLE switch on, and OFF lets EFFECT switch
    /// off.
    /// </summary>
    public enum OPERATION_PERMISSION
    {
        ON,     // ONスイッチ。
        OFF,    // OFFスイッチ。
    }

    /// <summary>
    /// スイッチ状態が変更時に呼び出されるデリゲード。
    /// </summary>
    /// <param name="isEnable">スイッチ状態。</param>
    public delegate void OnChange(bool isEnable);

    protected struct STATE
    {
        public const string IDLE = "idle";        // 通常時。
        public const string EFFECT = "effect";      // 乗っている状態。
        /// <summary>
        /// SLEEP is entered while a block rests on the switch. It is left once isExistBlock
        /// no longer reports a block.
        /// </summary>
        public const string SLEEP = "sleep";
    }
    #endregion

    #region -- メンバ値 --
    private bool _isOn;         // ONスイッチの状態が保持されているフラグ。
    private FsmSystem _fsm = new FsmSystem(); //!< ステートマシン。
    private AbstractSwitch.OnChange _onChange;    //!< 変更を実行するデリゲード。
    /// <summary>
    /// Both directions are allowed by default, so the switch follows objects on and off.
    /// </summary>
    private Bit32 _operationPermission = new Bit32((int)OPERATION_PERMISSION.ON, (int)OPERATION_PERMISSION.OFF);//!< ON/OFFの動作の可否。
    /// <summary>
    /// Default targets are players, bombs and enemies. NON_MOVE is absent, so a block on top sends
    /// the switch to SLEEP instead of counting as an object.
    /// </summary>
    private Bit32 _checkTarget = new Bit32(new int[]{ (int)BlockDef.Property.MOVE_ONLY, (int)BlockDef.Property.MOVE_BOMB, (int)BlockDef.Property.MOVE_ENEMY });//!< 判定する対象。
    /// <summary>
    /// Set only by initSwitchState and cleared by resetIsPushStart; derived classes read it through
    /// isPushStart.
    /// </summary>
    private bool _isPushStart = false;  //!< 初期状態でスイッチ上にオブジェクトが存在していたか。
    #endregion

    #region -- プロパティ --
    public override IntVector3 targetIndex
    {
        get { return index; }
    }

    /// <summary>
    /// ONスイッチ状態。
    /// </summary>
    public bool isOn {
        get { return _isOn; }
    }

    protected bool isPushStart { get { return _isPushStart; } }
    #endregion

    #region -- イベントハンドラ --
    /// <summary>
    /// 初期化イベントハンドラ。
    /// </summary>
    /// <param name="info">ブロック情報。</param>
    /// <param name="blockProperty">ブロックプロパティ。</param>
    /// <param name="effectType">エフェクトタイプ。</param>
    /// <param name="index">インデックス。</param>
    /// <param name="controllers">コントローラ群。</param>
    public override void init(Block.BlockInfo info, Bit32 blockProperty, Block.EFFECT_TYPE effectType,
        IntVector3 index, Block.Controllers controllers)
    {
        // ステートマシンの初期化。
        _fsm.init(
            new IFsmState[] { 
                new FsmState(STATE.IDLE, entryIdle, executeIdle, exitIdle), 
                new FsmState(STATE.EFFECT, entryEffect, executeEffect, exitEffect),
                new FsmState(STATE.SLEEP, entrySleep,executeSleep,exitSleep)
            }
        );
        
        // ベースクラスの初期化。
        base.init(info, blockProperty, effectType, index, controllers);

        // upperIndex is computed here as the cell one above the top height that getTopHeihtIdxY
        // reports for this column.
        IntVector3 upIndex = index;
        upIndex.y = getTopHeihtIdxY(index.x, index.z) + 1;
        this.upperIndex = upIndex;
    }
    
    
    //フラグ初期化
    public void initSwitchState()
    {
        // Records whether a counted object already sits on the switch at this moment. With no
        // controller or no map cell, the flag is left unchanged.
        if (_blockCtrl == null)
        {
            return ;
        }

        Map.MapElement mapElem = _blockCtrl.map.getMapElement(upperIndex);
        if (mapElem == null )
        {
            return;
        }

        if (isExistObjects(mapElem))
        {
            _isPushStart = true;
        }
    }

    /// <summary>
    /// 更新イベントハンドラ。
    /// </summary>
    public override void update()
    {
        //BlockControllerから更新処理が実行される前にスイッチの更新処理が
        //実行されないと、処理の順番が狂ってしまう。
        //スイッチの上にブロック等を乗せた状態でステージの準備完了になると、
        //スイッチの更新が先に実行されてしまい問題が発生する。
        //ステージ開始処理の過程でブロック等とスイッチを行進変更したらこの問題は発生しないが、
        //仕様ではオブジェクトを乗せた状態でスイッチを表示するのが正しい気がするので
        //この処理には修正を加えない。
        base.update();

        // ステートマシン実行。
        _fsm.execute();
    }

    /// <summary>
    /// スイッチ状態変更イベントを登録。
    /// </summary>
    /// <param name="onChangeCB">変化した場合に実行するデリゲード。</param>
    public void setOnChange(AbstractSwitch.OnChange onChangeCB)
    {
        // Replaces any earlier delegate, so only one is kept.
        _onChange = onChangeCB;
    }
    #endregion

    #region -- プライベートメソッド --
    /// <summary>
    /// Idle開始時に呼び出される処理。
    /// </summary>
    /// <param name="fsm">遷移を管理しているクラス。</param>
    protected virtual void entryIdle(FsmSystem fsm)
    {
    }

    /// <summary>
    /// Idle状態時の実行処理。
    /// </summary>
    /// <param name="fsm">遷移を管理しているクラス。</param>
    /// <returns>継続判定フラグ。</returns>
    protected virtual FsmSystem.ACTION executeIdle(FsmSystem fsm)
    {
        if (_blockCtrl == null)
        {
            return FsmSystem.ACTION.END;
        }

        Map.MapElement mapElem = _blockCtrl.map.getMapElement(upperIndex);
        if (mapElem == null)
        {
            return FsmSystem.ACTION.END;
        }

        // Turning on requires the ON bit. isOn and the delegate change first, then the controller
        // is asked to schedule this gimmick's effect, and then the state moves to EFFECT.
        if (_operationPermission.isUp((int)OPERATION_PERMISSION.ON) && isExistObjects(mapElem))
        {
            onChange(true);

            _blockCtrl.scheduleGimmickEffectRequest(this);

            fsm.setState(STATE.EFFECT);
        }

        // ターゲットのタイプが付いておらず、ブロックが接地していれば
        if (!_checkTarget.isUp((int)BlockDef.Property.NON_MOVE)
            && isExistBlock(mapElem))
        {
            // This check comes after the ON check, so when both match in one frame SLEEP is the
            // last state requested.
            fsm.setState(STATE.SLEEP);
        }

        return FsmSystem.ACTION.END;
    }
    
    /// <summary>
    /// Idle終了時に呼び出される処理。
    /// </summary>
    /// <param name="fsm">遷移を管理しているクラス。</param>
    protected virtual void exitIdle(FsmSystem fsm)
    {
    }

    /// <summary>
    /// Effect開始時に呼び出される処理。
    /// </summary>
    /// <param name="fsm">遷移を管理しているクラス。</param>
    protected virtual void entryEffect(FsmSystem fsm)
    {
        // Entering EFFECT fires the animator's Move trigger when an animator exists.
        setAnimatorTrigger();
    }

    /// <summary>
    /// Effect状態時の実行処理。
    /// </summary>
    /// <param name="fsm">遷移を管理しているクラス。</param>
    /// <returns>継続判定フラグ。</returns>
    protected virtual FsmSystem.ACTION executeEffect(FsmSystem fsm)
    {
        if (_blockCtrl == null)
        {
            return FsmSystem.ACTION.END;
        }

        Map.MapElement mapElem = _blockCtrl.map.getMapElement(upperIndex);
        if (mapElem == null)
        {
            return FsmSystem.ACTION.END;
        }
        
        // Without the OFF bit, EFFECT never calls onChange(false), so isOn stays true.
        if (_operationPermission.isUp((int)OPERATION_PERMISSION.OFF)
            && isExistObjects(mapElem) == false)
        {
            onChange(false);

            fsm.setState(STATE.IDLE);
        }

        // ターゲットのタイプが付いておらず、ブロックが接地していれば
        if (!_checkTarget.isUp((int)BlockDef.Property.NON_MOVE)
            && isExistBlock(mapElem))
        {
            fsm.setState(STATE.SLEEP);
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Effect終了時に呼び出される処理。
    /// </summary>
    /// <param name="fsm">遷移を管理しているクラス。</param>
    protected virtual void exitEffect(FsmSystem fsm)
    {
    }
    protected virtual void entrySleep(FsmSystem fsm)
    {
    }
    protected virtual FsmSystem.ACTION executeSleep(FsmSystem fsm)
    {
        if (_blockCtrl == null)
        {
            return FsmSystem.ACTION.END;
        }

        Map.MapElement mapElem = _blockCtrl.map.getMapElement(upperIndex);
        // While MapElement reports a block, the switch keeps sleeping. The wake check below uses
        // isExistBlock.
        if (mapElem == null || mapElem.isExistBlock)
        {
            return FsmSystem.ACTION.END;
        }

        // ターゲットのタイプが付いておらず、ブロックが存在していなければ
        if (!_checkTarget.isUp((int)BlockDef.Property.NON_MOVE)
            && !isExistBlock(mapElem))
        {
            // SLEEP always returns to IDLE, not EFFECT, and isOn keeps its last value until IDLE
            // calls onChange again.
            fsm.setState(STATE.IDLE);
        }
        return FsmSystem.ACTION.END;
    }
    protected virtual void exitSleep(FsmSystem fsm)
    {
    }

    /// <summary>
    /// スイッチ上にオブジェクトが存在しているか。
    /// </summary>
    /// <param name="mapElement">判定を行うマップ要素。</param>
    /// <returns>true:オブジェクトが存在している false:オブジェクトがいない</returns>
    protected virtual bool isExistObjects(Map.MapElement mapElement)
    {
        // ターゲットのタイプが付いており、爆弾が存在していれば
        if (_checkTarget.isUp((int)BlockDef.Property.MOVE_BOMB) && mapElement.isExistBomb(false)
            || _checkTarget.isUp((int)BlockDef.Property.MOVE_ENEMY) && mapElement.isExistEnemies
            || _checkTarget.isUp((int)BlockDef.Property.NON_MOVE) && mapElement.isExistBlock)
        {
            return true;           
        }
        // ターゲットのタイプが付いており、プレイヤーが存在していれば
        if (_checkTarget.isUp((int)BlockDef.Property.MOVE_ONLY) && mapElement.isExistPlayer)
        {
            // 存在しているプレイヤーを取得。
            PlayerController playerCtrl = _blockCtrl.player;
            // Player slots from 0 to playerMax are tested against the cell with isExist; null
            // players are skipped.
            for (int i = 0; i < playerCtrl.playerMax; i++)
            {
                // 存在しているプレイヤーならば処理を継続する
                if (mapElement.isExist(i))
                {
                    // プレイヤー情報の取得。
                    Player player = playerCtrl.getPlayer(i);
                    if (player == null || player.isDead || player.isInfulenceTheFloor() == false)
                    {
                        continue;
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// スイッチの上にいるのがブロックかどうか。
    /// isExistBlockでブロック以外が[true]になる場合に使う。
    /// ブロックが存在しているか。
    /// </summary>
    /// <param name="mapElement">判定を行うマップ要素。</param>
    /// <returns>true:ブロックが存在している false:ブロックがいない</returns>
    protected virtual bool isExistBlock(Map.MapElement mapElement)
    {
		// Virtual so derived classes can narrow what counts as a block; the base simply mirrors
		// mapElement.isExistBlock.
		if (mapElement.isExistBlock)
        {
            return true;           
        }

        return false;
    }
    
    /// <summary>
    /// スイッチ状態を変更。
    /// </summary>
    /// <param name="isEnable">スイッチ状態。</param>
    private void onChange(bool isEnable)
    {
        // isOn is updated before the delegate runs, so the callback already sees the new state.
        _isOn = isEnable;

        if (_onChange == null)
        {
            return;
        }

        _onChange(isEnable);
    }

    /// <summary>
    /// 作動承認状態を設定する。
    /// </summary>
    /// <param name="operationPermission">作動承認状態。</param>
    protected void setOperationPermission(Bit32 operationPermission)
    {
        // Replaces the whole bit set, so leaving out a bit disables that direction of change.
        _operationPermission = operationPermission;
    }

    /// <summary>
    /// 判定対象の設定。
    /// </summary>
    /// <param name="checkTarget">判定対象。</param>
    protected void setCheckTarget(Bit32 checkTarget)
    {
        // Adding NON_MOVE makes blocks count as objects and disables the SLEEP transitions, all of
        // which require NON_MOVE to be absent.
        _checkTarget = checkTarget;
    }
    
    /// <summary>
    /// 動作再生
    /// </summary>
    protected void setAnimatorTrigger()
    {
        if (animator == null)
        {
            return;
        }
        animator.SetTrigger("Move");
    }

    /// <summary>
    /// フラグを元に戻す
    /// </summary>
    protected void resetIsPushStart()
    {
        _isPushStart = false;
    }
    #endregion
}
