/*
 * A magnet gimmick that pulls bombs toward itself along the direction it faces. In idle it scans
 * forward for a bomb and asks the block controller to schedule its effect. onStartEffect then
 * takes that bomb, halts it and moves through stop-wait, attract and post-attract, which slide the
 * bomb to the cell in front of the magnet and hold it there. onUpdateEffect reports CONTINUE while
 * any of those three states is active. A fire hit or a bouncing bomb starts a rotation that turns
 * the facing one step right. A cloned effect follows the bomb during attraction.
 */
using UnityEngine;

/// <summary>
/// 吸着ギミック(磁石、類似用にマグネットとしている)
/// </summary>
public class Magnet : AbstractGimmick
{
    // ステート
    private struct STATE
    {
        public const string IDLE = "idle";
        public const string STOP_WAIT = "stopWait";
        public const string ATTRACT = "attract";
        public const string POST_ATTRACT = "postAttract";
        public const string ROTATE = "rotate";
    }

    // SE
    private struct SE
    {
        public const string ROTATE = "SE_btl_u";
        public const string ATTRACT = "SE_bss_mgn_bomb_00";
        public const string HIT = "SE_bss_mgn_bomb_01";
    }

    /// <summary>
    /// A direction that maps to the zero vector disables both scanning and attraction.
    /// </summary>
    private static readonly IntVector3 INVALID_DIRECTION_VECTOR = new IntVector3(0, 0, 0);

    /// <summary>
    /// Length in seconds of one rotateRight step; executeRotate divides elapsed time by it.
    /// </summary>
    private const float ROTATE_ANIMATION_TIME = 0.12f;
    private const float MAX_ROT = 360;

    /// <summary>
    /// Facing and scan direction; it is changed only when the rotate state is left.
    /// </summary>
    private MapDef.DIR _dir;
    /// <summary>
    /// _targetBomb is the bomb found by the latest idle scan and is cleared on every scan.
    /// _attractBomb is the bomb being pulled; it is set in onStartEffect and cleared by toIdle.
    /// </summary>
    private Bomb _targetBomb;
    private Bomb _attractBomb;
    private float _elapsedTime;

    private Effect _attractEffect;

    // 状態
    private FsmSystem _fsm = new FsmSystem();

    /// <summary>
    /// 爆発物やギミックで燃やせるかどうか
    /// </summary>
    public override bool burnable { get { return true; } }

    /// <summary>
    /// ギミックの種類を取得
    /// </summary>
    /// <value>ギミックの種類</value>
    public override GimmickTypedef.TYPE gimmickType { get { return GimmickTypedef.TYPE.MAGNET; } }

	/// <summary>
	/// 対象Index
	/// </summary>
	/// <value>対象Index</value>
	public override IntVector3 targetIndex
    {
        // Reports the index of the bomb seen by the last scan, or INVALID_INDEX when none was
        // found.
        get
        {
            if(_targetBomb == null)
            {
                return MapDef.INVALID_INDEX;
            }
            else
            {
                return MapUtility.posToIndex(_targetBomb.pos);
            }
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="info">ブロック情報</param>
    /// <param name="blockProperty">属性値</param>
    /// <param name="effectType">エフェクトタイプ</param>
    /// <param name="index">位置Index</param>
    /// <param name="controllers">コントローラ</param>
    public override void init(Block.BlockInfo info, Bit32 blockProperty, Block.EFFECT_TYPE effectType, IntVector3 index, Block.Controllers controllers)
    {
        _fsm.init
        (
            new FsmState(STATE.IDLE, null, executeIdle, null),
            new FsmState(STATE.STOP_WAIT, null, executeStopWait, null),
            new FsmState(STATE.ATTRACT, entryAttract, executeAttract, exitAttract),
            new FsmState(STATE.POST_ATTRACT, entryPostAttract, executePostAttract, null),
            new FsmState(STATE.ROTATE, entryRotate, executeRotate, exitRotate)
        );

        // Sets the STANDARD attach bit. onUpdateEffect checks the same bit and completes at once
        // when the current effect target lacks it.
        _targetType.up((int)GimmickDefine.ATTACH_POSITION.STANDARD);

        _dir = info.blockData.direction;

        base.init(info, blockProperty, effectType, index, controllers);

        // 吸着エフェクトはブロックから
        BlockController.ResourceInfo resInfo = _blockCtrl.getResourceInfo(resourceType);
        // The attract effect is cloned from the first Effect in the block prefab's children. It is
        // placed under blocksRoot and kept inactive until entryAttract. This relies on _blockCtrl
        // being set by base.init.
        GameObject prefab = resInfo.prefab;
        if(prefab != null)
        {
            Effect attachedEffect = prefab.GetComponentInChildren<Effect>();
            if(attachedEffect != null)
            {
                GameObject attractEffectGo = (GameObject)Object.Instantiate(attachedEffect.gameObject);
                if(attractEffectGo != null)
                {
                    attractEffectGo.transform.parent = _blockCtrl.blocksRoot;
                    attractEffectGo.SetActive(false);
                    _attractEffect = attractEffectGo.GetComponent<Effect>();
                }
            }
        }
    }

    /// <summary>
    /// 削除
    /// </summary>
    public override void destroy()
    {
        // The cloned effect is not owned by the base class, so it is destroyed here.
        base.destroy();

        if(_attractEffect != null)
        {
            Object.Destroy(_attractEffect.gameObject);
            _attractEffect = null;
        }
    }

    /// <summary>
    /// 更新
    /// </summary>
    public override void update()
    {
        base.update();
        _fsm.execute();
    }

    public override Block.PROPERTY_FOR_FIRE onHitFire(IntVector3 hitIdx, IntVector3 vec, bool isSimulate)
    {
        // A simulated hit only reports STOP without turning the magnet.
        if(isSimulate == false)
        {
            _fsm.setState(STATE.ROTATE);
        }

        // Fire is stopped whether or not this is a simulation.
        return Block.PROPERTY_FOR_FIRE.STOP;
    }

	// 爆弾が跳ねた際の処理
	public override void onBounceBomb()
    {
        // A bounce always starts a rotation, even during an attraction.
        _fsm.setState(STATE.ROTATE);
    }

	/// <summary>
	/// エフェクト開始時の処理を実行
	/// </summary>
	public override void onStartEffect()
    {
        // Does nothing if the scanned bomb is gone or inactive, so onUpdateEffect then reports
        // COMPLETE from idle.
        if(_targetBomb == null || _targetBomb.isActive == false)
        {
           return;
        }

        _attractBomb = _targetBomb;

        _attractBomb.requestStopToAttract(false, MapDef.getInv(_dir));
        _fsm.setState(STATE.STOP_WAIT);
        // 強制ターン実行
        _fsm.execute();
	}

	/// <summary>
	/// エフェクト中の処理を更新
	/// </summary>
	/// <returns>エフェクトの状態</returns>
	/// <param name="currentEffectTaget">現在の対処タゲット</param>
	public override EFFECT_STATUS onUpdateEffect(Bit32 currentEffectTaget)
    {
        // Effect targets without the STANDARD bit finish immediately.
        if(currentEffectTaget.isUp((int)GimmickDefine.ATTACH_POSITION.STANDARD) == false)
        {
            return EFFECT_STATUS.COMPLETE;
        }

        if(_fsm.isState(STATE.STOP_WAIT))
        {
            return EFFECT_STATUS.CONTINUE; // まだ演出継続しているので、このギミックが終わった状態にしない
        }
        if(_fsm.isState(STATE.ATTRACT))
        {
            return EFFECT_STATUS.CONTINUE; // まだ演出継続しているので、このギミックが終わった状態にしない
        }
        if(_fsm.isState(STATE.POST_ATTRACT))
        {
            return EFFECT_STATUS.CONTINUE; // まだ演出継続しているので、このギミックが終わった状態にしない
        }

		return EFFECT_STATUS.COMPLETE;
	}

	/// <summary>
	/// エフェクト終了時の処理を実行
	/// </summary>
	public override void onEndEffect()
    {
        // Only cancels an attraction in progress; a rotation or idle is left alone.
        if(_fsm.isState(STATE.STOP_WAIT) || _fsm.isState(STATE.ATTRACT) || _fsm.isState(STATE.POST_ATTRACT))
        {
            // 外部から偶発的に終了処理が呼ばれた場合は、Idle状態に戻す
            _fsm.setState(STATE.IDLE);
            _attractBomb = null;
        }
	}

    /// <summary>
    /// 停止
    /// </summary>
    public override void pause()
    {
        base.pause();

        if(_attractEffect != null)
        {
            _attractEffect.pause();
        }
    }
    /// <summary>
    /// 再開
    /// </summary>
    public override void resume()
    {
        base.resume();

        if(_attractEffect != null)
        {
            _attractEffect.resume();
        }
    }

    /// <summary>
    /// 待機状態の実行
    /// </summary>
    /// <param name="fsm">FSM</param>
    private FsmSystem.ACTION executeIdle(FsmSystem fsm)
    {
        // Cleared first, so a scan that finds nothing leaves targetIndex invalid.
        _targetBomb = null;

        Map map = _blockCtrl.map;
        IntVector3 vec = MapDef.getVector(_dir);
        if(vec == INVALID_DIRECTION_VECTOR)
        {
            return FsmSystem.ACTION.END;
        }

        // Steps outward one cell at a time, checking each cell and the cell above it. Example: at
        // index (2,0,4) facing (1,0,0), it checks (3,0,4) and (3,1,4), then (4,0,4) and (4,1,4),
        // and so on. The scan stops at the first invalid index, null element or block, or at a
        // bomb.
        for(int i = 1;;++ i)
        {
            IntVector3 frontIdx = this.index;
            frontIdx += vec * i;
            IntVector3 frontUpperIdx = frontIdx + IntVector3.AXIS_Y;
            if(! map.isValidIndex(frontIdx)) // 前のインデックス
            {
                break;
            }
            if(! map.isValidIndex(frontUpperIdx)) // 前の上部のインデックス
            {
                break;
            }
            Map.MapElement frontElement = map.getMapElement(frontIdx);
            Map.MapElement frontUpperElement = map.getMapElement(frontUpperIdx);
            if(frontElement == null || frontUpperElement == null)
            {
                break;
            }

            // ブロック
            if(frontElement.isExistBlock)
            {
                break; // 止まる
            }
            if(frontUpperElement.isExistBlock)
            {
                break; // 止まる
            }

            // 爆弾がある
            if(frontElement.isExistBomb(true) && frontUpperElement.isExistBomb(true) && frontElement.isExist(frontUpperElement.bomb) && frontElement.bomb.isActive && frontElement.bomb.isExistInMap)
            {
                // A bomb counts only if both cells report one, the bomb in the upper cell is also
                // in the front cell, and the bomb is active and on the map.
                _targetBomb = frontElement.bomb;
                // The attraction itself starts later, when the effect reaches onStartEffect.
                _blockCtrl.scheduleGimmickEffectRequest(this);
                break; // 止まる
            }
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// 回転状態の開始処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void entryRotate(FsmSystem fsm)
    {
        // Any bomb being pulled is halted when the rotation starts.
        _elapsedTime = 0; // 経過時間初期化

        if(_attractBomb != null)
        {
            _attractBomb.requestStopToAttract(false, MapDef.getInv(_dir));
        }

        playSe(SE.ROTATE);
    }

    /// <summary>
    /// 回転状態の実行
    /// </summary>
    /// <param name="fsm">FSM</param>
    private FsmSystem.ACTION executeRotate(FsmSystem fsm)
    {
        _elapsedTime += TimeAdapter.getInstance().deltaTime;

        // r is the fraction of the turn done. Example: after 0.06 s, r = 0.5, so rot is halfway
        // from sourceAngle to destAngle.
        float r = _elapsedTime / ROTATE_ANIMATION_TIME;

        // 次の向きを取得
        MapDef.DIR nextDir = MapDef.rotateRight(_dir, 1);

        // 開始角度取得
        float sourceAngle = MapDef.getAngle(_dir);
        // 終了角度取得
        float destAngle = MAX_ROT;
        // When the next direction is AXIS_Z_PLUS, MAX_ROT is used instead of that direction's own
        // angle.
        if(nextDir != MapDef.DIR.AXIS_Z_PLUS)
        {
            destAngle = MapDef.getAngle(nextDir);
        }

        float rot = (destAngle - sourceAngle) * r;
        rot += sourceAngle;

        // Clamps the angle and ends the turn. Leaving the state then advances _dir by one step and
        // resets the timer.
        if(rot >= destAngle)
        {
            rot = destAngle;
            _fsm.setState(STATE.IDLE);
        }

        // Only the rotation is stored and pushed to the batching renderer; the position is
        // unchanged.
        _rotation = Quaternion.AngleAxis(rot, Vector3.up);
        if(_batchingRenderer != null)
        {
            _batchingRenderer.setTRS(shapeHandle, _position, _rotation, Vector3.one);
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// 回転状態の終了処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void exitRotate(FsmSystem fsm)
    {
        // 経過時間初期化
        _elapsedTime = 0;

        // 向き切替
        _dir = MapDef.rotateRight(_dir, 1);
    }

    /// <summary>
    /// 停止待機状態の実行
    /// </summary>
    /// <param name="fsm">FSM</param>
    private FsmSystem.ACTION executeStopWait(FsmSystem fsm)
    {
        // The bomb was halted in onStartEffect; this state waits for it before pulling.
        if(_attractBomb == null || _attractBomb.isActive == false)
        {
            toIdle();
            return FsmSystem.ACTION.END;
        }

        // 爆弾がギミックの直線状にいるかどうか
        IntVector3 bombIdx = MapUtility.posToIndex(_attractBomb.pos);
        // Gives up if the bomb is no longer in line with the magnet and unobstructed.
        if(! isAttractable(bombIdx))
        {
            toIdle();// 強制初期状態移行
            return FsmSystem.ACTION.END;
        }

        // 爆弾がスライド中は、吸着できないので、スライドが終わるまで待つ
        if(_attractBomb.isSlide)
        {
            return FsmSystem.ACTION.END; // 継続中なので、既に引き寄せ対象になっている
        }

        // 吸着状態へ
        _fsm.setState(STATE.ATTRACT);

        // １マス手前に止める
        IntVector3 vec = MapDef.getVector(_dir);
        // The state was already switched to ATTRACT above; an invalid direction replaces that with
        // idle.
        if(vec == INVALID_DIRECTION_VECTOR)
        {
            toIdle();// 強制初期状態移行
            return FsmSystem.ACTION.END;
        }

        BombDefData bombDef = DefineManager.getInstance().bombDef;

        // dir is the reverse of the facing vector, so the bomb slides toward the magnet at kick
        // speed.
        Bomb.AttractRequestParam param = new Bomb.AttractRequestParam()
        {
            invokerType = Bomb.AttractRequestParam.INVOKER_TYPE.BLOCK,
            dir = -vec,
            speed = bombDef.kickMoveSpeed,

            // スライドリクエスト距離を指定しない
            slideRequestDistance = -1,

            existCheckPlayers = BattleDef.ALL_PLAYER_BITS32,
        };

        _attractBomb.attract(param);

        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// 吸着状態の開始処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void entryAttract(FsmSystem fsm)
    {
        // Turns the cloned effect on only while attracting; exitAttract turns it off again.
        playSe(SE.ATTRACT);

        if(_attractEffect != null)
        {
            _attractEffect.gameObject.SetActive(true);
            _attractEffect.play();
        }
    }

    /// <summary>
    /// 吸着状態の実行
    /// </summary>
    /// <param name="fsm">FSM</param>
    private FsmSystem.ACTION executeAttract(FsmSystem fsm)
    {
        // A bomb that was destroyed or deactivated ends the attraction without a stop request.
        if(_attractBomb == null || _attractBomb.isActive == false)
        {
            toIdle();
            return FsmSystem.ACTION.END;
        }

        Vector3 v = _attractBomb.pos;

        // 吸着エフェクト更新
        if(_attractEffect != null)
        {
            // Keeps the effect on the bomb each frame.
            _attractEffect.transform.position = v;
        }

        // 爆弾の位置を確認
        IntVector3 bombIdx = _attractBomb.idx;

        // ギミックの１つ前のインデックス
        IntVector3 vec = MapDef.getVector(_dir);

        // Arrival is the cell directly in front of the magnet along _dir.
        if(bombIdx == this.index + vec)
        {
            _fsm.setState(STATE.POST_ATTRACT);
            return FsmSystem.ACTION.CONTINUE;
        }

        // 爆弾の位置が吸着処理を行うべきではない位置に到達
        if(! isAttractable(bombIdx))
        {
            // Unlike toIdle, this halts the bomb first, so it does not keep sliding after the pull
            // ends.
            endBombAttract();
            return FsmSystem.ACTION.END;
        }

        // スライドしていなかったらスライドをリクエスト
        if(! _attractBomb.isSlide)
        {
            // Asks again whenever the bomb has stopped sliding before reaching the front cell.
            BombDefData bombDef = DefineManager.getInstance().bombDef;

            Bomb.AttractRequestParam param = new Bomb.AttractRequestParam()
            {
                invokerType = Bomb.AttractRequestParam.INVOKER_TYPE.BLOCK,
                dir = -vec,
                speed = bombDef.kickMoveSpeed,

                // スライドリクエスト距離を指定しない
                slideRequestDistance = -1,

                existCheckPlayers = BattleDef.ALL_PLAYER_BITS32,
            };

            _attractBomb.attract(param);
        }
        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// 吸着状態の終了処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void exitAttract(FsmSystem fsm)
    {
        // 吸着エフェクト停止
        if(_attractEffect != null)
        {
            _attractEffect.stop();
            _attractEffect.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 爆弾が指定の位置に事後吸着状態の開始処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void entryPostAttract(FsmSystem fsm)
    {
        playSe(SE.HIT);

        if(_attractBomb != null)
        {
            // Halts the bomb on the front cell when it arrives.
            _attractBomb.requestStopToAttract(false, MapDef.getInv(_dir));
        }
    }

    /// <summary>
    /// 爆弾が指定の位置に事後吸着状態の実行
    /// </summary>
    /// <param name="fsm">FSM</param>
    private FsmSystem.ACTION executePostAttract(FsmSystem fsm)
    {
        if(_attractBomb == null || _attractBomb.isActive == false)
        {
            toIdle();
            return FsmSystem.ACTION.END;
        }

        // 爆弾の位置が吸着処理を行うべきではない位置に到達した場合は、強制終了
        IntVector3 bombIdx = _attractBomb.idx;
        // Stays in this state, so onUpdateEffect keeps reporting CONTINUE, until the bomb leaves
        // the front cell, stops being attractable or becomes inactive.
        if(bombIdx != this.index + MapDef.getVector(_dir) || (! isAttractable(bombIdx)))
        {
            toIdle();
            return FsmSystem.ACTION.END;
        }
        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// 爆弾の吸着処理を終了する
    /// </summary>
    private void endBombAttract()
    {
        if(_attractBomb != null)
        {
            _attractBomb.requestStopToAttract(false, MapDef.getInv(_dir));
        }

        toIdle();
    }

    /// <summary>
    /// Changes the state before clearing the bomb. It sends no stop request.
    /// </summary>
    private void toIdle()
    {
        _fsm.setState(STATE.IDLE);
        _attractBomb = null;
    }

    /// <summary>
    /// 吸着できるかどうか
    /// </summary>
    /// <returns><c>true</c>, if attractable was ised, <c>false</c> otherwise.</returns>
    /// <param name="bombIndex">Bomb index.</param>
    private bool isAttractable(IntVector3 bombIndex)
    {
        // 高さ確認
        if(bombIndex.y != this.index.y)
        {
            // Only a bomb on the magnet's own level can be pulled.
            return false;
        }

        // ギミックから爆弾の方向取得
        IntVector3 dirVec = IntVector3.ZERO;
        bool isValid = false;
        // For a Z facing the bomb must share the magnet's x; otherwise it must share z. The offset
        // is measured from the bomb toward the magnet.
        if(_dir == MapDef.DIR.AXIS_Z_PLUS || _dir == MapDef.DIR.AXIS_Z_MINUS)
        {
            isValid = (bombIndex.x == this.index.x);
            dirVec.z = this.index.z - bombIndex.z;
        }
        else
        {
            isValid = (bombIndex.z == this.index.z);
            dirVec.x = this.index.x - bombIndex.x;
        }
        if(! isValid)
        {
            return false;
        }

        // 方向のベクトルは１マス
        dirVec.clamp(-IntVector3.ONE, IntVector3.ONE);
        // After clamping, the offset is a single step; zero means the bomb is on the magnet's own
        // cell.
        if(dirVec == IntVector3.ZERO)
        {
            return false;
        }

        // 方向のベクトルの直線状にギミック以外にブロックや爆弾が存在しているか
        Map map = _blockCtrl.map;
        // Walks from the cell after the bomb up to the magnet, excluding both. Each cell and the
        // cell above it must be valid and non-null, and hold no block or bomb. Example: magnet at
        // x=5, bomb at x=2 gives a step of +1 and checks x=3 and x=4.
        for(IntVector3 v = bombIndex + dirVec;v != this.index;v += dirVec)
        {
            IntVector3 frontIdx = v;
            IntVector3 frontUpperIdx = frontIdx + IntVector3.AXIS_Y;

            if(! map.isValidIndex(frontIdx)) // 前のインデックス
            {
                return false;
            }

            if(! map.isValidIndex(frontUpperIdx)) // 前の上部のインデックス
            {
                return false;
            }

            Map.MapElement frontElement = map.getMapElement(frontIdx);
            Map.MapElement frontUpperElement = map.getMapElement(frontUpperIdx);
            if(frontElement == null)
            {
                return false;
            }

            if(frontElement.isExistBlock)
            {
                return false;
            }
            if(frontElement.isExistBomb(true))
            {
                return false;
            }

            if(frontUpperElement == null)
            {
                return false;
            }

            if(frontUpperElement.isExistBlock)
            {
                return false;
            }
            if(frontUpperElement.isExistBomb(true))
            {
                return false;
            }
        }

        return true;
    }
}
