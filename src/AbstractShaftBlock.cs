/*
 * Drives a block whose push part extends one cell outward along the negative of its reference
 * direction and retracts again, shoving whatever stands in the way and keeping the map cells of
 * its child slots in step. A toggle (switchExtendState, for example from onRunLinkEffect) checks
 * the target cells, plays a sound and enters EFFECT. Entering EFFECT pushes neighbours or clears
 * push-part cells. Executing it animates the push part over DURATION, and exiting snaps the part
 * to its final pose. update counts down a cooldown that entryEffect sets and switchExtendState
 * respects, while setInitState, run from onCreatedStage, applies the starting state from block
 * data without animation.
 */
using UnityEngine;
using StageObject;

/// <summary>
/// 伸縮付き突っ張り機能を持つブロック用基底クラス。
/// </summary>
public abstract class AbstractShaftBlock : AbstractGimmick,
         AbstractGimmickLinkGroup.ILinkTargetGimmick
{
    #region -- 定義 --
    public struct ShaftInfo
    {
        public bool isExtend;
        public ShaftInfo(bool isExtend)
        {
            this.isExtend = isExtend;
        }
    }

    /// <summary>
    /// State names registered with _fsm in init; isRunningLinkEffect reports true while the machine
    /// is in EFFECT.
    /// </summary>
    private struct STATE
    {
        public const string IDLE = "idle";        // 初回時実行。
        public const string EFFECT = "effect";    // エフェクト再生状態。
    }

    /// <summary>
    /// Sound identifiers passed to playQuasi3DSe by switchExtendState: one for a successful
    /// extension, one for a blocked extension and one for retraction.
    /// </summary>
    private struct SE
    {
        public const string EXTEND_SUCCEED = "SE_btl_shft_00";
        public const string EXTEND_FAILED = "SE_btl_shft_01";
        public const string SHRINK = "SE_btl_shft_02";
    }
    #endregion

    #region -- 定数 --
    /// <summary>
    /// putChildIndex starts writing at slot 1, so this slot 0 is never changed there.
    /// </summary>
    private const int UPPER_INDEX = 0;        // 上子要素のインデックス。
    private const int EXTEND_LOWER_INDEX = 1; // 伸縮用下子要素のインデックス。
    private const int EXTEND_UPPER_INDEX = 2; // 伸縮用上子要素のインデックス。
    /// <summary>
    /// DURATION and NORMALIZED_VALUE are reciprocal: elapsed * 10 runs from 0 to 1 over 0.1 seconds
    /// and is the animation fraction, so at 0.05 s the push part is half way.
    /// </summary>
    private const float DURATION = 0.1f;      // 移動にかける時間。
    private const float NORMALIZED_VALUE = 10f;// 1フレームあたりの移動量を算出するのに使用する値。
    /// <summary>
    /// Scales a one-cell offset, so a fully extended push part is drawn 0.9 of indexToPos(step)
    /// away from the block's own position.
    /// </summary>
    private const float MAX_EXTEND = 0.9f; // 移動する際のマス目間隔。
    /// <summary>
    /// Name of the child transform searched under the batching renderer in init to find the push
    /// part's own renderer.
    /// </summary>
    private static readonly string PUSHPART_NAME = "mg000_gimmick_shaft_push";
    /// <summary>
    /// Holds child slots 1 and 2 (the array length EXTEND_UPPER_INDEX is 2), the slots whose map
    /// cells removePushPartIndex clears.
    /// </summary>
    private static readonly int[] EXTEND_CHILDREN_NUM =
        new int[EXTEND_UPPER_INDEX] { EXTEND_LOWER_INDEX, EXTEND_UPPER_INDEX};
    #endregion

    #region -- メンバ値 --
    private FsmSystem _fsm = new FsmSystem();             // ステートマシン。
    /// <summary>
    /// Starts at ZERO and is given a value only through the public setter. Extension goes toward
    /// -_direction, and retraction records +_direction.
    /// </summary>
    private IntVector3 _direction = IntVector3.ZERO;      // 伸縮情報の基準。伸びているorに縮んでいる判定をする場合の基準ベクトル。
    private MeshBatchingRenderer _pushPartRenderer = null;// 突っ張り部分の描画クラス。
    private IHandle _pushPartShapeHandle = null;          // 突っ張り部分の描画クラスが保有する情報を示すIHandle型。
    /// <summary>
    /// Direction chosen by the last toggle: -_direction after extending and _direction after
    /// retracting. setTranslation, exitEffect and setInitState place the extended push part along
    /// it.
    /// </summary>
    private IntVector3 _moveDirection = IntVector3.ZERO;  // 移動判定をする場合の基準ベクトル。
    /// <summary>
    /// Cooldown in seconds. entryEffect sets it to shaftActivateInterval, update subtracts
    /// deltaTime every frame, and switchExtendState refuses to toggle while it is above zero. It
    /// may go below zero, which still allows toggling.
    /// </summary>
    private float _activateTime;         // 伸縮可能になるまでの時間。
    private float _elapsedTime;          // 経過時間。
    private bool _isExtend;              // Extend判定。
    /// <summary>
    /// Handle of the last sound started by switchExtendState. It is stopped before the next sound
    /// starts and reset to INVALID_ID once updateSoundSourcePos reports it can no longer be
    /// updated.
    /// </summary>
    private int _seId = SoundManager.INVALID_ID;
    /// <summary>
    /// Starting extend state from block data, applied by setInitState.
    /// </summary>
    private bool _initExtend;
    #endregion

    #region -- プロパティ --
    public override IntVector3 targetIndex
    {
        get { return index; }
    }

    public IntVector3 direction
    {
        get { return _direction; }
        set { _direction = value; }
    }

    public bool isExtend
    {
        get { return _isExtend; }
    }

    public IntVector3 moveDirection
    {
        get { return _moveDirection; }
    }
        
    public bool isActiveLinkTarget
    {
        get { return this.isActive; }
    }

    public bool isRunningLinkEffect
    {
        get { return _fsm.isState(STATE.EFFECT); }
    }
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
        base.init(info, blockProperty, effectType, index, controllers);

        // ステートマシン初期化。
        _fsm.init(
            new IFsmState[] { 
                new FsmState(STATE.IDLE, null, executeIdle, null),
                new FsmState(STATE.EFFECT, entryEffect, executeEffect, exitEffect)
            }
        );

        // 突っ張りパーツのレンダラー保持。
        if (_batchingRenderer != null)
        {
            // If the named child or its renderer is missing, _pushPartRenderer or the handle stays
            // null, and every later push-part update is skipped by its null and isValidHandle
            // checks.
            Transform transform = TransformExtension.FindChildRecursively(_batchingRenderer.transform, PUSHPART_NAME);
            if (transform != null)
            {
                _pushPartRenderer = transform.GetComponent<MeshBatchingRenderer>();
                if (_pushPartRenderer != null)
                {
                    // Registers a shape for this block's push part; destroy removes it again.
                    _pushPartShapeHandle = _pushPartRenderer.addShape();
                }
            }
        }

        // 初期伸縮状態設定。
        _initExtend = info.blockData.isShaftExtend;

        // 初期伸縮中断時間設定。
        _activateTime = 0f;
    }

    /// <summary>
    /// 終了処理イベントハンドラ。
    /// </summary>
    public override void destroy()
    {
        // ベースクラス。
        base.destroy();

        // 突っ張りパーツ関連フィールド初期化。
        if (_pushPartRenderer != null && _pushPartRenderer.isValidHandle(_pushPartShapeHandle))
        {
            _pushPartRenderer.removeShape(_pushPartShapeHandle);
        }
        // The fields are nulled after the shape is released, so later push-part code skips
        // drawing.
        _pushPartRenderer = null;
        _pushPartShapeHandle = null;
    }

    /// <summary>
    /// 初回伸縮状態設定。
    /// </summary>
    public void setInitState()
    {
        // 初期設定と現在の伸縮状態が一緒だったら早期リターン。
        if (_initExtend == _isExtend)
        {
            return;
        }

        // 状態取得。
        bool isExtend = !_isExtend;

        // 移動方向初期値設定。
        IntVector3 direction = _direction;

        // 伸びる場合
        if (isExtend)
        {
            // Extension points away from _direction. Unlike switchExtendState, this asks only
            // isPushable, not checkExtend, and plays no sound; when pushing is impossible the
            // block stays retracted.
            direction = -_direction;

            // 移動できない場合返却。
            if (isPushable(direction) == false)
            {
                return;
            }
        }

        // 伸縮状態設定。
        _isExtend = isExtend;
        _moveDirection = direction;

        // No animation happens here: the push is triggered at once and the push part is placed
        // straight at its extended spot. While _isExtend still has its initial false, reaching
        // this point means the block data asks for an extended start.
        triggerPush(_moveDirection, NORMALIZED_VALUE);

        if(_pushPartRenderer != null && _pushPartRenderer.isValidHandle(_pushPartShapeHandle)){

            Vector3 addVec = MapUtility.indexToPos(_moveDirection);

            _pushPartRenderer.setTRS(_pushPartShapeHandle, 
                                               _position + addVec * AbstractShaftBlock.MAX_EXTEND, 
                                               _rotation, Vector3.one);
        }
    }

    /// <summary>
    /// 更新イベントハンドラ。
    /// </summary>
    public override void update()
    {
        // 伸縮中断時間減算。
        _activateTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

        // 基底クラス。
        base.update();

        // ステートマシン実行。
        _fsm.execute();

        // When the sound source can no longer be updated, the stored id is dropped so that it is
        // no longer treated as playing.
        if (!updateSoundSourcePos(_seId))
        {
            this._seId = SoundManager.INVALID_ID;
        }

    }

    /// <summary>
    /// ステージ起動完了時のイベントハンドラ。
    /// ステージが起動時に実行されるイベント。
    /// </summary>
    public override void onCreatedStage()
    {
        // Applies the block data's starting extend state after the stage has been built;
        // setInitState reads neighbouring map cells and pushes their contents.
        setInitState();
    }

    /// <summary>
    /// エフェクト開始イベントハンドラ。
    /// </summary>
    public override void onStartEffect()
    {
    }

    /// <summary>
    /// エフェクト更新イベントハンドラ。
    /// </summary>
    /// <param name="currentEffectTaget">現在のエフェクト対象。</param>
    /// <returns>エフェクト実行状態(継続中 or 完了 or 強制完了)。</returns>
    public override EFFECT_STATUS onUpdateEffect(Bit32 currentEffectTaget)
    {
        // The shaft's motion runs in its own state machine, so the gimmick effect cycle finishes
        // at once.
        return EFFECT_STATUS.COMPLETE;
    }

    /// <summary>
    /// エフェクト終了イベントハンドラ。
    /// </summary>
    public override void onEndEffect()
    {
    }
    
    /// <summary>
    /// 伸縮の切り替えイベントハンドラ。
    /// </summary>
    public virtual void switchExtendState()
    {
        // 伸縮可能状態判定。
        if (isShake || isFall || _activateTime > 0f)
        {
            // No toggle happens while the block is shaking or falling, or during the cooldown set
            // by the previous toggle's entryEffect.
            return;
        }

        bool isExtend = !_isExtend;

        IntVector3 direction = _direction;

        // Any sound still playing from an earlier toggle is stopped before a new one starts.
        stopSe(_seId);

        // 伸びる場合
        if (isExtend)
        {
            direction = -_direction;

            // 移動できない場合返却
            if(checkExtend(direction) == false)
            {
                // A blocked extension plays only the failure sound and leaves _isExtend,
                // _moveDirection and the state machine untouched. Retraction has no such check.
                _seId = playQuasi3DSe(SE.EXTEND_FAILED); //!< 伸びる箇所に障害物があり、伸びない時のSE
                return;
            }

            _seId = playQuasi3DSe(SE.EXTEND_SUCCEED);    //!< 縮んでいる状態から、伸びた状態になる時のSE
        }
        else
        {
            _seId = playQuasi3DSe(SE.SHRINK);    //!< 伸びている状態から、縮んだ状態に戻る時のSE
        }

        // The flag and direction are set before entering EFFECT because entryEffect and
        // executeEffect read them to choose between pushing and clearing, and to animate.
        _isExtend = isExtend;
        _moveDirection = direction;

        _fsm.setState(STATE.EFFECT);
        // Runs the machine immediately, so the effect starts within this call rather than on the
        // next update.
        _fsm.execute();
    }

    /// <summary>
    /// 伸縮が可能判定。
    /// </summary>
    /// <param name="moveDirection">移動方向。</param>
    /// <returns>判定した結果。</returns>
    public bool checkExtend(IntVector3 moveDirection)
    {
        // 伸縮イベントのフラグ
        bool isExtend = true;

        // The cell one step from the block's own index is tested first. A null element there rules
        // extension out without any push attempt.
        IntVector3 nextIndex = index + moveDirection;

        // 移動先のチェック。
        Map.MapElement extendNextElement = getMapElement(nextIndex);
        if (extendNextElement == null)
        {
            return false;
        }

        // 前置引数で扱う情報でオブジェクトの有無を問うため。
        if (extendNextElement.isExistBlock ||
            extendNextElement.isExistBomb(false) ||
            extendNextElement.isExistEnemies ||
            extendNextElement.isExistEscortTargets ||
            extendNextElement.isExistItem ||
            extendNextElement.isExistPlayer)
        {
            isExtend = false;
        }

        // 子要素を回しチェック。
        for (int i = 0; i < childCount; i++)
        {
            IntVector3 childIndex = getChild(i);
            if (childIndex == Block.INVALID_CHILD)
            {
                continue;
            }

            IntVector3 moveIndex = childIndex + nextIndex;
            Map.MapElement childNextElement = getMapElement(moveIndex);

            // 移動先のチェック。
            if (childNextElement == null)
            {
                isExtend = false;
                break;
            }

            // 前置引数で扱う情報でオブジェクトの有無を問うため。
            if (childNextElement.isExistBlock ||
                childNextElement.isExistBomb(false) ||
                childNextElement.isExistEnemies ||
                childNextElement.isExistEscortTargets ||
                childNextElement.isExistItem ||
                childNextElement.isExistPlayer)
            {
                isExtend = false;
                break;
            }
        }

        // If all cells are free, extension is allowed outright; otherwise it succeeds only if the
        // occupants can be pushed along moveDirection.
        if (isExtend)
        {
            return true;
        }

        // 突いて移動できるか
        return isPushable(moveDirection);
    }

    public override void undispBlock()
    {
        base.undispBlock();

        // Hides the push part together with the block by drawing its shape at zero scale; the
        // handle is kept for later redraws.
        if(_pushPartRenderer != null && _pushPartRenderer.isValidHandle(_pushPartShapeHandle))
        {
            _pushPartRenderer.setTRS(_pushPartShapeHandle, _position,
                                          _rotation, Vector3.zero);
        }
    }
    /// <summary>
    /// リンクしているギミックの稼働イベントハンドラ。
    /// </summary>
    /// <param name="linkBase">リンク元のギミック。</param>
    public void onRunLinkEffect(AbstractGimmickLinkGroup.ILinkBaseGimmick linkBase)
    {
        // A link run simply toggles, subject to the same shaking, falling and cooldown guards.
        switchExtendState();
    }
    #endregion

    #region -- プライベートメソッド --
    /// <summary>
    /// Idle時の実行処理。
    /// </summary>
    /// <param name="fsm">ステートマシン。</param>
    private FsmSystem.ACTION executeIdle(FsmSystem fsm)
    {
        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Effect開始時実行メソッド
    /// </summary>
    /// <param name="fsm">遷移を管理しているクラス</param>
    protected virtual void entryEffect(FsmSystem fsm)
    {
        // 経過時間初期化。
        _activateTime = DefineManager.getInstance().gimmickDef.shaftActivateInterval;
        // The cooldown begins when the effect begins, and the elapsed time restarts so the
        // animation fraction starts at 0. Extending then pushes occupants and rebuilds child cells
        // through triggerPush, while retracting only calls changeChildIndex.
        _elapsedTime = 0f;

        // 伸縮状態で実行状況を切り替え。
        if (_isExtend)
        {
            // 伸びる処理。
            triggerPush(_moveDirection, NORMALIZED_VALUE);
        }
        else
        {
            // 縮む処理。
            changeChildIndex();
        }
    }

    /// <summary>
    /// Effect時の実行処理。
    /// </summary>
    /// <param name="fsm">ステートマシン。</param>
    private FsmSystem.ACTION executeEffect(FsmSystem fsm)
    {
        // While the block controller is in its result phase, elapsed time is not advanced, so the
        // push part holds its place.
        if(_blockCtrl != null && _blockCtrl.isResult){
            return FsmSystem.ACTION.END;
        }

        // 経過時間加算。
        _elapsedTime += SingletonBase<TimeAdapter>.getInstance().deltaTime;

        // value is the fraction done. Extending draws the part at value * 0.9 of
        // indexToPos(-_direction), and retracting draws it at (1 - value) * 0.9; at 0.03 s that is
        // 0.27 out while extending and 0.63 while retracting.
        if (_elapsedTime < AbstractShaftBlock.DURATION)
        {
            // 移動時間に合わせた値を算出。
            float value = _elapsedTime * NORMALIZED_VALUE;

            // -_direction is used in both cases because retraction also travels from the extended
            // spot back toward _position.
            Vector3 addVec = MapUtility.indexToPos(-_direction);

            if (_isExtend)
            {
                addVec = addVec * value;
            }
            else
            {
                addVec = addVec * (1f - value);
            }

            // パーツのレンダラーがあれば設定する。
            if(_pushPartRenderer != null && _pushPartRenderer.isValidHandle(_pushPartShapeHandle))
            {
                _pushPartRenderer.setTRS(_pushPartShapeHandle, 
                                               _position + addVec * AbstractShaftBlock.MAX_EXTEND,
                                               _rotation, Vector3.one);
            }

            return FsmSystem.ACTION.END;
        }
        else 
        {
            // Once DURATION has passed, the machine returns to IDLE, which leaves EFFECT and so
            // runs exitEffect. The block is asked to fall with battleDef.shakeTime, or with 0 when
            // no battle definition is loaded.
            fsm.setState(STATE.IDLE);
			BattleDefData defData = DefineManager.getInstance().battleDef;
            if(defData==null)
            	requestFall (0.0f);            
			else
				requestFall(defData.shakeTime);


            return FsmSystem.ACTION.END;
        }
    }

    /// <summary>
    /// Effect終了時に実行されるメソッド
    /// </summary>
    /// <param name="fsm">遷移を管理しているクラス</param>
    private void exitEffect(FsmSystem fsm)
    {
        // Snaps the push part to its end pose, covering fractions the animation frames skipped.
        // Extended means 0.9 along _moveDirection; retracted means the block's own position.
        if (_pushPartRenderer == null || _pushPartRenderer.isValidHandle(_pushPartShapeHandle) == false)
        {
            return;
        }

        if (_isExtend)
        {
            Vector3 addVec = MapUtility.indexToPos(_moveDirection);

            _pushPartRenderer.setTRS( _pushPartShapeHandle, 
                _position + addVec * AbstractShaftBlock.MAX_EXTEND, 
                _rotation, Vector3.one);
        }
        else
        {
            _pushPartRenderer.setTRS(_pushPartShapeHandle, _position,
                _rotation, Vector3.one);
        }
    }

    /// <summary>
    /// 突っ張り判定。
    /// </summary>
    /// <param name="direction">判定する方向。</param>
    private void triggerPush(IntVector3 direction, float moveSpeed)
    {
        // Pushes whatever occupies the cell one step along direction, and the matching shifted
        // cell of each valid child, at moveSpeed, then rebuilds child cells. A null main cell ends
        // the call before anything is done, including changeChildIndex, while null child cells are
        // skipped.
        IntVector3 nextIndex = index + direction;

        Map.MapElement nextElement = getMapElement(nextIndex);
        if (nextElement == null)
        {
            return;
        }

        requestPushNextObject(nextIndex, nextElement, direction, moveSpeed);

        for (int i = 0; i < childCount; i++)
        {
            IntVector3 childIndex = getChild(i);
            if (childIndex == Block.INVALID_CHILD)
            {
                continue;
            }

            IntVector3 moveIndex = childIndex + nextIndex;
            Map.MapElement childNextElement = getMapElement(moveIndex);
            if (childNextElement == null)
            {
                continue;
            }
            requestPushNextObject(moveIndex, childNextElement, direction, moveSpeed);
        }

        changeChildIndex();
    }

    /// <summary>
    /// 子要素のインデックス再設定。
    /// </summary>
    protected virtual void changeChildIndex()
    {
        // Virtual; the base version only clears the map cells of child slots 1 and 2 through
        // removePushPartIndex.
        removePushPartIndex();
    }

    /// <summary>
    /// Writes newChildIndex offsets into child slots from 1 upward, leaving slot 0 alone, so
    /// newChildIndex needs at least childCount entries. A slot whose setChild fails, or whose new
    /// offset is INVALID_CHILD, is not put on the map; otherwise this block is put into the cell at
    /// index plus the offset.
    /// </summary>
    protected void putChildIndex(IntVector3[] newChildIndex)
    {
        // 突っ張りパーツは登録しない。
        for (int i = AbstractShaftBlock.EXTEND_LOWER_INDEX; i < childCount; i++)
        {
            if(setChild(i, newChildIndex[i]) == false)
            {
                continue;
            }

            if (newChildIndex[i] == Block.INVALID_CHILD)
            {
                continue;
            }

            IntVector3 childIndex = newChildIndex[i] + index;
            Map.MapElement element = getMapElement(childIndex);
            if (element == null)
            {
                continue;
            }
            element.put(this);
        }
    }
        
    /// <summary>
    /// 突っ張りパーツの削除。
    /// </summary>
    protected void removePushPartIndex()
    {
        // 突っ張り部分パーツを削除。
        for (int i = 0; i < AbstractShaftBlock.EXTEND_CHILDREN_NUM.Length;i++)
        {
            // Slots 1 and 2 hold offsets relative to index, and INVALID_CHILD marks an empty slot.
            // The block is removed from the cell at index plus the offset.
            IntVector3 pushIndex = getChild(AbstractShaftBlock.EXTEND_CHILDREN_NUM[i]);
            if (pushIndex == Block.INVALID_CHILD){
                continue;
            }

            IntVector3 removeIndex = pushIndex + index;
            Map.MapElement element = getMapElement(removeIndex);
            if (element != null)
            {
                element.removeBlock();
            }

            // After a retraction, whatever stood on the upper push-part cell loses its support.
            // The first of another block, a bomb or an item found above is asked to fall with
            // battleDef.shakeTime, or 0, while this block itself above the cell is ignored.
            if (AbstractShaftBlock.EXTEND_CHILDREN_NUM[i] == AbstractShaftBlock.EXTEND_UPPER_INDEX)
            {
                if (!_isExtend)
                {
                    Map.MapElement upElem = getMapElement (removeIndex + IntVector3.AXIS_Y);
					if(upElem==null)
						continue;
					
					BattleDefData battleDef = DefineManager.getInstance().battleDef;
					float fallTime = 0.0f;
		            if (battleDef != null){
		            	fallTime = battleDef.shakeTime;
					}
	
                    if (upElem.isExistBlock)
                    {
                        Block upBlock = upElem.block;
                        if (upBlock == this)
                        {
                            continue;
                        }
                        upBlock.requestFall(fallTime);
                    } else if (upElem.isExistBomb(false))
                    {
                        Bomb upBomb = upElem.bomb;
                        upBomb.requestFall(fallTime);
                    } else if (upElem.isExistItem)
                    {
                        Item upItem = upElem.item;
                        upItem.requestFall(fallTime);
                    }
                    
                }
            }
        }
    }
    
    /// <summary>
    /// 位置設定メソッド。
    /// </summary>
    /// <param name="nextPosition">次フレームの位置。</param>
    /// <returns>設定結果。</returns>
    protected override bool setTranslation(Vector3 nextPosition)
    {
        // The base position update always runs; the return value reports only whether the push
        // part was moved along with the block.
        base.setTranslation(nextPosition);

        // パーツのレンダラーがなければ戻る。
        if (_pushPartRenderer == null || _pushPartRenderer.isValidHandle(_pushPartShapeHandle) == false)
        {
            return false;
        }

        // Keeps the push part following the block: 0.9 of a cell along _moveDirection when
        // extended, and at the block's own position when retracted.
        if (_isExtend)
        {
            Vector3 moveDiff = MapUtility.indexToPos(_moveDirection);
            _pushPartRenderer.setTRS(_pushPartShapeHandle,
                _position + moveDiff * AbstractShaftBlock.MAX_EXTEND, _rotation, 
                Vector3.one);
        }
        else
        {
            _pushPartRenderer.setTRS(_pushPartShapeHandle, _position, _rotation, Vector3.one);
        }
        
        return true;
    }
    #endregion
}
