/*
 * Gimmick that spawns a named enemy on the cell above its column at a set interval. init builds a
 * four-state FSM and reads the interval, enemy name and facing from the block data. It looks up
 * the enemy data through the enemy controller and places the model, and update advances the FSM
 * each frame. In idle the gate counts time while the spawn cells are free, then switches to spawn.
 * Spawn plays a sound and the start effect, creates the enemy after DELAYTIME and goes back to
 * idle. pause and resume hold and restart the start effect.
 */
using UnityEngine;

/// <summary>
/// 敵を生み出すゲート
/// </summary>
public class EnemyGate : AbstractAttachGimmick
{
    // どのくらいの間隔で生み出すか
    public const float SPAWN_INTERVAL = 3.0f;
    // 生み出すまでの間
    public const float DELAYTIME = 1f;

    /// <summary>
    /// 敵の生み出し情報
    /// </summary>
    public struct SpawnInfo
    {
        public float spawnInterval; // 生み出す間隔
        public string enemyName; // 生み出す敵の名前

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="spawnInterval">生み出す間隔</param>
        /// <param name="enemyName">生み出す敵の名前</param>
        public SpawnInfo(float spawnInterval, string enemyName)
        {
            this.spawnInterval = spawnInterval;
            this.enemyName = enemyName;
        }
    }

    // ステート
    private struct STATE
    {
        public const string LOAD = "load";
        public const string CREATE_ENEMY = "createEnemy";
        public const string SPAWN = "spawn";
        public const string IDLE = "idle";
    }

    // SE
    private struct SE
    {
        public const string SPAWN = "SE_btl_gat_00";
    }

    // 敵コントローラ
    private EnemyController _enemyCtrl;
    // 生み出す敵のデータ
    private EnemyDataTable.EnemyData _enemyData;

    // 開始Effect
    private Effect _startEffect;
    // 経過時間
    private float _elapsedTime;
    // 次の生み出しまでの時間
    private float _createDelay;

    // FSM
    private FsmSystem _fsm = new FsmSystem();
    // 生み出す敵情報
    private SpawnInfo _spawnInfo = new SpawnInfo(SPAWN_INTERVAL, string.Empty);
    // 向き
    private IntVector3 _direction = IntVector3.ZERO;

    /// <summary>
    /// ギミックの種類を取得
    /// </summary>
    /// <value>ギミックの種類</value>
    public override GimmickTypedef.TYPE gimmickType { get { return GimmickTypedef.TYPE.ENEMY_GATE; } }

	/// <summary>
	/// 対象Index
	/// </summary>
	/// <value>対象Index</value>
	public override IntVector3 targetIndex { get { return MapDef.INVALID_INDEX; } }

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
            new FsmState(STATE.LOAD, null, executeLoad, null),
            new FsmState(STATE.CREATE_ENEMY, null, executeCreateEnemy, null),
            new FsmState(STATE.SPAWN, entrySpawn, executeSpawn, exitSpawn),
            new FsmState(STATE.IDLE, entryIdle, executeIdle, null)
        );

        // Taken from the block data, so each gate can have its own interval and enemy.
        _spawnInfo = new SpawnInfo(info.blockData.enemyGateSpawnInterval, info.blockData.enemyGateEnemyName);
        _direction = MapDef.getVector(info.blockData.direction);

        // Without an enemy controller, _enemyCtrl and _enemyData stay null; canCreate then always
        // returns false and the gate never spawns.
        if(controllers.enemy != null)
        {
            _enemyCtrl = controllers.enemy;
            _enemyData = _enemyCtrl.getEnemyData(_spawnInfo.enemyName);
        }

        base.init(info, blockProperty, effectType, index, controllers);

        IntVector3 indexUp = index;
        // upperIndex is one cell above the highest filled cell at this x/z. The model is placed
        // there, canCreate checks upward from it, and enemies are created there.
        indexUp.y = getTopHeihtIdxY(index.x, index.z) + 1;
        upperIndex = indexUp;

        Vector3 v3 = MapUtility.indexToPos(upperIndex);
        createModel(v3);

        // _startEffect may stay null; every later use checks it.
        if(attachModel != null)
        {
            _startEffect = attachModel.GetComponentInChildren<Effect>();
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

	/// <summary>
	/// エフェクト開始時の処理を実行
	/// </summary>
	public override void onStartEffect()
    {
	}

	/// <summary>
	/// エフェクト中の処理を更新
	/// </summary>
	/// <returns>エフェクトの状態</returns>
	/// <param name="currentEffectTaget">現在の対処タゲット</param>
	public override EFFECT_STATUS onUpdateEffect(Bit32 currentEffectTaget)
    {
        // 何もしないので、即処理完了する
        return EFFECT_STATUS.COMPLETE;
	}

	/// <summary>
	/// エフェクト終了時の処理を実行
	/// </summary>
	public override void onEndEffect()
    {
	}

    /// <summary>
    /// 停止
    /// </summary>
    public override void pause()
    {
        if(isActive == false)
        {
            return;
        }

        base.pause();

        // In idle the start effect has already been stopped by exitSpawn, so only a running effect
        // is paused.
        if((_startEffect != null) && (_fsm.isState(STATE.IDLE) == false))
        {
            _startEffect.pause();
        }
    }

    /// <summary>
    /// 再開
    /// </summary>
    public override void resume()
    {
        if(isActive == false)
        {
            return;
        }

        base.resume();

        // Checks isPausedParticles, so an effect that was stopped rather than paused is not
        // started again.
        if((_startEffect != null) && _startEffect.isPausedParticles())
        {
            _startEffect.resume();
        }
    }

    /// <summary>
    /// ファイルの読み込み終了まで待つ
    /// </summary>
    /// <param name="fsm">FSM</param>
    private FsmSystem.ACTION executeLoad(FsmSystem fsm)
    {
        fsm.next();

        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// 敵生み出し
    /// </summary>
    /// <param name="fsm">FSM</param>
    private FsmSystem.ACTION executeCreateEnemy(FsmSystem fsm)
    {
        fsm.setState(STATE.IDLE);

        return FsmSystem.ACTION.CONTINUE;
    }

    /// <summary>
    /// 生み出し状態の開始処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void entrySpawn(FsmSystem fsm)
    {
        playSe(SE.SPAWN);

        // Restarted on each entry, so every spawn waits the full DELAYTIME from this point.
        _createDelay = 0f;

        if(_startEffect == null)
        {
            return;
        }
        _startEffect.play();
    }

    /// <summary>
    /// 生み出し状態の実行
    /// </summary>
    /// <param name="fsm">FSM</param>
    private FsmSystem.ACTION executeSpawn(FsmSystem fsm)
    {
        // 生み出し可能かチェック
        if (canCreate() == false)
        {
            // If the spawn cells fill up during the delay, no enemy is created. Idle entry then
            // resets the interval timer.
            _fsm.setState(STATE.IDLE);
            return FsmSystem.ACTION.END;
        }

        // 生み出す
        _createDelay += TimeAdapter.getInstance().deltaTime;
        // A strict comparison, so the enemy is created on the first frame where the delay exceeds
        // DELAYTIME.
        if(_createDelay > DELAYTIME)
        {
            _enemyCtrl.create(_spawnInfo.enemyName, upperIndex, _direction);
            _fsm.setState(STATE.IDLE);
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// 生み出し状態の終了処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void exitSpawn(FsmSystem fsm)
    {
        // Runs on every way out of spawn, whether an enemy was created or the spawn was aborted.
        if(_startEffect != null)
        {
            _startEffect.stop();
        }
    }

    /// <summary>
    /// 待機状態の開始処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void entryIdle(FsmSystem fsm)
    {
        // 経過時間初期化
        _elapsedTime = 0;
    }

    /// <summary>
    /// 待機状態の実行
    /// </summary>
    /// <param name="fsm">FSM</param>
    private FsmSystem.ACTION executeIdle(FsmSystem fsm)
    {
        // ブロックコントローラーがない状態
        if(_blockCtrl == null)
        {
            // Without a block controller the timer neither advances nor resets.
            return FsmSystem.ACTION.END;
        }

        // ブロックが存在するかどうか確認
        Map.MapElement element = _blockCtrl.map.getMapElement(upperIndex);
        // When a block sits on the spawn cell, this returns without touching _elapsedTime, so the
        // timer keeps its value until the block is gone.
        if(element == null || element.isExistBlock)
        {
            return FsmSystem.ACTION.END;
        }

        // スポーン可能かどうか確認
        if(canCreate() == false)
        {
            // Unlike the block check above, anything that blocks spawning here restarts the whole
            // interval.
            _elapsedTime = 0f;
            return FsmSystem.ACTION.END;
        }

        // 経過時間加算
        _elapsedTime += TimeAdapter.getInstance().deltaTime;

        // 生み出しタイミングかどうか確認
        if(_elapsedTime > _spawnInfo.spawnInterval - DELAYTIME && _enemyCtrl != null && _enemyCtrl.getLivingCount() < 32)
        {
            // Switches once the elapsed time passes the interval minus DELAYTIME, but only while
            // fewer than 32 enemies are alive; at the cap the timer keeps growing, and spawn
            // starts as soon as the count drops.
            fsm.setState(STATE.SPAWN);
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// Mapに何か格納されているかどうか
    /// </summary>
    /// <param name="mapElement"></param>
    /// <returns></returns>
    private bool isExistAny(Map.MapElement mapElement)
    {
        // The cell is taken if it holds a block, bomb, enemy or player.
        if ( mapElement.isExistBlock   || 
             mapElement.isExistBomb(false)  || 
             mapElement.isExistEnemies || 
             mapElement.isExistPlayer    )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 生み出し可能かどうか
    /// ゲート頭上から生み出す敵の高さ分にブロック・プレイヤー・敵がいるかをチェック
    /// </summary>
    /// <returns>生み出し可能かどうか</returns>
    private bool canCreate()
    {
        // Without enemy data or a block controller, spawning is impossible.
        if(_enemyData == null || _blockCtrl == null)
        {
            return false;
        }

        for(int i = 0; i < _enemyData.height; ++i)
        {
            // Walks upward for the enemy's height. Example: a height of 2 checks upperIndex and
            // the cell above it; every cell must be a valid index with a non-null, empty element.
            IntVector3 idx = upperIndex + IntVector3.AXIS_Y * i;
            Map.MapElement element = _blockCtrl.map.getMapElement(idx);

            if(_blockCtrl.map.isValidIndex(idx) == false ||
               element == null ||
               isExistAny(element))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// プレハブからEffectコンポーネントを取得
    /// </summary>
    /// <param name="prefab">プレハブ</param>
    /// <returns>プレハブに設定されているEffectコンポーネント</returns>
    private Effect getEffectComponent(GameObject prefab)
    {
        // Creates an instance of the prefab at the spawn cell, puts it under blocksRoot when a
        // block controller exists, and returns its Effect. It returns null for a null prefab, and
        // logs a warning when the component is missing.
        if(prefab == null)
        {
            return null;
        }

        GameObject go = (GameObject)Object.Instantiate(prefab, MapUtility.indexToPos(upperIndex), Quaternion.identity);
        Effect effect = go.GetComponent<Effect>();
        if(effect == null)
        {
            Debug.LogWarning(prefab.name.ToString() + " does not have the effect component.");
        }

        if(_blockCtrl == null)
        {
            Debug.LogWarning("BlockController is null.");
        }
        else
        {
            go.transform.parent = _blockCtrl.blocksRoot.transform;
        }

        return effect;
    }
}
