/*
 * Moves players and bombs standing on the cell above the conveyor along its current direction. In
 * IDLE, each update asks the block controller to schedule a gimmick effect whenever a player or
 * bomb is on top. The effect cycle then sets TRANSMIT_MOVE, a state with no handlers, and
 * onUpdateEffect pushes occupants each frame until none remain; onEndEffect then returns to IDLE.
 * Link runs rotate the belt alternately left and right by a step count given to the constructor.
 */
using UnityEngine;

/// <summary>
/// ベルトコンベア。
/// </summary>
public class BeltConveyor : AbstractGimmick,
    AbstractGimmickLinkGroup.ILinkTargetGimmick
{
    #region -- 定義 --
    private struct STATE
    {
        public const string IDLE = "idle";
        public const string TRANSMIT_MOVE = "transmitMove";
    }
    #endregion

    #region -- メンバ値 --
    /// <summary>
    /// 現在の方向。
    /// </summary>
    private MapDef.DIR _dir;
    /// <summary>
    /// Flips on each link run to alternate the rotation; false means the next run rotates left.
    /// </summary>
    private bool _isChangedDir;
    /// <summary>
    /// 方向変更量。
    /// </summary>
    private int _chageDirCount;
    private FsmSystem _fsm = new FsmSystem();
    #endregion

    #region -- プロパティ --
    public override GimmickTypedef.TYPE gimmickType
    {
        get { return GimmickTypedef.TYPE.BELT_CONVEYOR; }
    }
    
    /// <summary>
    /// ギミックを稼働するブロックがあるインデックス。
    /// </summary>
    public override IntVector3 targetIndex
    {
        // Occupants are looked up one cell above the conveyor.
        get { return index + IntVector3.AXIS_Y; }
    }
    #endregion
    
    #region -- ILinkTargetGimmickの実装 --
    public bool isActiveLinkTarget
    {
        get { return this.isActive; }
    }

    public bool isRunningLinkEffect
    {
        // The rotation in onRunLinkEffect finishes within the call, so no link effect is ever
        // reported as running.
        get { return false; }
    }
    #endregion

    #region -- パブリックメソッド --
    public BeltConveyor(int changeDirCount)
    {
        _chageDirCount = changeDirCount;
    }
    #endregion

    #region -- スタティック メソッド --
    /// <summary>
    /// レンダラーデータ初期化時の処理。
    /// </summary>
    /// <param name="resourceType">リソースタイプ。</param>
    /// <param name="rendererData">レンダラーデータ。</param>
    public static void onInitRendererData(string resourceType, BlockController.RendererData rendererData)
    {
        BatchingRendererUVAnimation uvAnim = rendererData.uvAnim;
        if (uvAnim == null)
        {
            return;
        }
        GimmickDefData gimmickDef = SingletonBase<DefineManager>.getInstance().gimmickDef;
        // Scales the belt texture's UV scrolling by the same beltConveyorSpeed that onUpdateEffect
        // uses for movement.
        uvAnim.animSpeedCoefficient = gimmickDef.beltConveyorSpeed;
    }
    #endregion

    #region --イベントハンドラ --
    /// <summary>
    /// 初期化。
    /// </summary>
    /// <param name="info">初期化情報。</param>
    /// <param name="blockProperty">ギミックのプロパティ。</param>
    /// <param name="effectType">エフェクト情報。</param>
    /// <param name="index">インデックス。</param>
    /// <param name="controllers">ブロックが所属しているコントローラ群。</param>
    public override void init(Block.BlockInfo info, Bit32 blockProperty, Block.EFFECT_TYPE effectType,
        IntVector3 index, Block.Controllers controllers)
    {
        base.init(info, blockProperty, effectType, index, controllers);

        // ステートマシンの初期化。
        _fsm.init(
            new IFsmState[] { 
                new FsmState(STATE.IDLE, null, executeIdle, null),
				new FsmState(STATE.TRANSMIT_MOVE, null, null, null)
            }
        );
        
        _dir = info.blockData.direction;
        
        // These are the bit positions onUpdateEffect tests in currentEffectTaget: NON_MOVE for
        // moving players and MOVE_BOMB for sliding bombs.
        _targetType.up((int)BlockDef.Property.NON_MOVE);
        _targetType.up((int)BlockDef.Property.MOVE_BOMB);
    }

    /// <summary>
    /// 更新イベントハンドラ。
    /// </summary>
    public override void update()
    {
        // 親の処理を呼ぶ。
        base.update();

        // ステートマシンを更新。
        _fsm.execute();
    }

    /// <summary>
    /// エフェクト開始イベントハンドラ。
    /// </summary>
    public override void onStartEffect()
    {
        _fsm.setState(STATE.TRANSMIT_MOVE);
        _fsm.execute();
    }

    /// <summary>
    /// エフェクト更新イベントハンドラ。
    /// </summary>
    /// <param name="currentEffectTaget">現在のエフェクト対象。</param>
    /// <returns>エフェクト実行状態</returns>
    public override EFFECT_STATUS onUpdateEffect(Bit32 currentEffectTaget)
    {
        // ギミックを稼働する対象のブロック取得。
        Map.MapElement runTarget = getMapElement(targetIndex);
        // The effect completes when the cell is missing, holds neither a player nor a bomb, or has
        // no effect target bit set.
        if (runTarget == null
            || (runTarget.isExistPlayer == false && runTarget.isExistBomb(true) == false)
            || currentEffectTaget.isUpAnyBit() == false)
        {
            return EFFECT_STATUS.COMPLETE;
        }

        // During the result phase, the effect stays alive but nothing is moved.
        if(_blockCtrl != null && _blockCtrl.isResult){
            return EFFECT_STATUS.CONTINUE;
        }

        // データ取得。
        GimmickDefData def = SingletonBase<DefineManager>.getInstance().gimmickDef;
        float speed = def.beltConveyorSpeed;
        IntVector3 dir = MapDef.getVector(_dir);

        // 稼働対象がプレイヤーならば。
        if (currentEffectTaget.isUp((int)BlockDef.Property.NON_MOVE) && runTarget.isExistPlayer)
        {
            // 移動量の算出。
            Vector3 addPos = MapUtility.indexToPos(dir) * speed * SingletonBase<TimeAdapter>.getInstance().deltaTime;

            // Each frame, each living player on the cell gets indexToPos(dir) * speed * deltaTime;
            // with speed 2 and deltaTime 0.02, that is 0.04 of a one-cell step.
            PlayerController playerCtrl = _blockCtrl.player;
            if (playerCtrl != null)
            {
                for (int i = 0; i < playerCtrl.playerMax; i++)
                {
                    // 存在しているプレイヤーならば。
                    if (runTarget.isExist(i) == false || playerCtrl.isPlayerDead(i))
                    {
                        continue;
                    }

                    // プレイヤーの取得。
                    Player player = playerCtrl.getPlayer(i);
                    if (player == null)
                    {
                        continue;
                    }

                    player.setForceMoveDiff(addPos);
                }
            }
        }

        // 爆弾を動かす。
        if (currentEffectTaget.isUp((int)BlockDef.Property.MOVE_BOMB) && runTarget.isExistBomb(true))
        {
            // The bomb is asked to slide one cell in the belt direction at belt speed, as a
            // block-caused, non-kick slide. The request is repeated every frame while the bomb is
            // on the cell.
            Bomb.SlideRequestParam param = new Bomb.SlideRequestParam
            {
                invokerType = Bomb.SlideRequestParam.INVOKER_TYPE.BLOCK,
                dir = dir,
                slideRequestDistance = 1,
                speed = speed,
                isKicked = false,
            };

            runTarget.bomb.slide(param);
        }

        return EFFECT_STATUS.CONTINUE;
    }

    /// <summary>
    /// エフェクト終了イベントハンドラ。
    /// </summary>
    public override void onEndEffect()
    {
        _fsm.setState(STATE.IDLE);
    }

    /// <summary>
    /// リンクしているギミックの稼働イベントハンドラ。
    /// </summary>
    /// <param name="linkBase">リンク元のギミック。</param>
    public void onRunLinkEffect(AbstractGimmickLinkGroup.ILinkBaseGimmick linkBase)
    {
        if (_isChangedDir)
        {
            // Alternates direction: with a count of 1, the first run turns one step left and the
            // second turns one step right, back to the start. The rotation and drawn shape update
            // at once.
            _dir = MapDef.rotateRight(_dir, _chageDirCount);
        }
        else
        {
            _dir = MapDef.rotateLeft(_dir, _chageDirCount);
        }

        _rotation = Quaternion.Euler(0f, MapDef.getAngle(_dir), 0f);

        _batchingRenderer.setTRS(this.shapeHandle, this._position, this._rotation, Vector3.one);

        _isChangedDir = !_isChangedDir;
    }

    /// <summary>
    /// 床との接触を無効化するかどうか。
    /// </summary>
    /// <param name="dir">床に接触してきた方向。</param>
    /// <returns>[true]無効化する、[false]無効化しない。</returns>
    public override bool enableJumpingOff(MapDef.DIR dir)
    {
        // Returns true, ignoring the contact, only when the contact comes from the direction the
        // belt currently faces.
        return _dir == dir;
    }
    #endregion

    #region -- プライベート メソッド
    /// <summary>
    /// Idle実行時の処理。
    /// </summary>
    /// <param name="fsm">ステートマシン。</param>
    /// <returns>実行結果。</returns>
    private FsmSystem.ACTION executeIdle(FsmSystem fsm)
    {
        // 何か乗っていたらエフェクトを要請するのみ。
        Map.MapElement target = getMapElement(targetIndex);
        // A null cell also triggers a request, and onUpdateEffect then completes immediately for
        // it.
        if (target == null || target.isExistPlayer || target.isExistBomb(true))
        {
            _blockCtrl.scheduleGimmickEffectRequest(this);
        }
        return FsmSystem.ACTION.END;
    }
    #endregion
}
