/*
 * Moves an enemy through a flight by running a two-state machine: the FlyState, then a "postFly"
 * state that puts the enemy back on the map. The constructor initialises FlyState with this object
 * as its callback target and the enemy's map, and sets up the FSM only if that succeeds. exec
 * drives the FSM while the enemy is movable. FlyState calls back into the methods here to read and
 * move the enemy and to judge collisions. Subclasses implement entry and exit and start a flight
 * through setState.
 */
using UnityEngine;

public abstract class AbstractEnemyProcessFly : IEnemyProcess, AbstractFlyState.IFlyable {
	private FsmSystem _fsm = new FsmSystem();

	private FlyState _flyState;
	private Enemy _enemy;
	public IntVector3 idx {
		get { return (_enemy != null) ? _enemy.idx : IntVector3.ZERO; }
	}
	public IntVector3 dir {
		get { return (_enemy != null) ? _enemy.forward : IntVector3.ZERO; }
	}
	public int height {
		get { return (_enemy != null) ? _enemy.height : 0; }
	}
	protected FlyState flyState {
		get { return _flyState; }
	}
	protected Enemy enemy {
		get { return _enemy; }
	}
	
	protected AbstractEnemyProcessFly(Enemy enemy) {
		_enemy = enemy;
		_flyState = new FlyState();
		// FlyState is created before the null check, so flyState is never null for subclasses even
		// when no FSM is set up.
		if(enemy == null) {
			return;
		}
		if(!_flyState.init(this, enemy.map)) {
			return;
		}
		_fsm.init(
			_flyState,
			new FsmState("postFly", null, execPostFly, null)
		);
	}

	public abstract bool entry(Enemy enemy);
	
	public virtual void exec(Enemy enemy) {
		_enemy = enemy;
		if(enemy == null || !enemy.movable) {
			return;
		}

		_fsm.execute();
	}

	public abstract void exit(Enemy enemy);

	public EnemyDef.PROCESS_STATUS getStatus(Enemy enemy) {
		// Status mirrors movable: whichever path clears it (a blocked move in onCenter,
		// onFailedFly or postFly) turns IN_PROCESS into SUCCESS.
		return (enemy.movable)? EnemyDef.PROCESS_STATUS.IN_PROCESS : EnemyDef.PROCESS_STATUS.SUCCESS;
	}

	public Vector3 getPos() {
		return (_enemy != null) ? _enemy.pos : Vector3.zero;
	}

	public void setPos(Vector3 pos, bool calcIndexEnable) {
		if(_enemy == null || _enemy.go == null) {
			return;
		}
		_enemy.go.transform.position = pos;
	}

	public void moveDiff(Vector3 diff) {
		if(_enemy == null || _enemy.go == null) {
			return;
		}
		_enemy.go.transform.position += diff;
	}

	public void setIndexDirect(IntVector3 idx) {
		if(_enemy == null) {
			return;
		}
		_enemy.idx = idx;
	}

	public void setDir(IntVector3 dir) {
		if(_enemy == null) {
			return;
		}
		_enemy.forward = dir;
		if(_enemy.go != null) {
			_enemy.go.transform.forward = MapUtility.indexToPos(_enemy.forward);
		}
	}

	// 中心の壁に衝突した
	public AbstractFlyState.ACTION onCenter(IntVector3 idx, AbstractFlyState.MOVE_DIR moveDir) {
		if(_enemy == null) {
			return AbstractFlyState.ACTION.CONTINUE;
		}

		// Ground directly below the hit cell is never an obstacle. Otherwise the column of
		// enemy.height cells in front of the enemy is scanned upward, starting one level higher
		// for UP and one lower for DOWN. The first blocking cell stops the enemy and returns END,
		// while an off-map cell returns CONTINUE.
		var map = _enemy.map;
		var lower = map.getMapElement(idx - IntVector3.AXIS_Y);
		if(lower != null && lower.isExistBlock) {
			return AbstractFlyState.ACTION.CONTINUE;	// 地面は障害物扱いとしない
		}

		//　正面方向をとる
		var targetIdx = _enemy.idx + _enemy.forward;

		switch(moveDir) {
		case AbstractFlyState.MOVE_DIR.UP:
			//　上方向についている場合は一段上げる
			targetIdx += MapDef.UPPER_BLOCK_INDEX_OFFSET_1;
			break;
		case AbstractFlyState.MOVE_DIR.DOWN:
			//　下方向についている場合は一段下げる
			targetIdx -= MapDef.UPPER_BLOCK_INDEX_OFFSET_1;
			break;
		}
		
		switch(moveDir) {
		case AbstractFlyState.MOVE_DIR.UP:
		case AbstractFlyState.MOVE_DIR.SIDE:
			// キャラクタの高さ分進む
			for(int i = 0; i < _enemy.height; i++) {
				var elem = map.getMapElement(targetIdx);
				if(elem == null) {
					return AbstractFlyState.ACTION.CONTINUE;	// エラー
				}

				//ブロック、爆弾、敵で停止する
				if(elem.isExistBlock || elem.isExistBomb(false) || (elem.isExistEnemies && idx.isInEqual(_enemy.idx, _enemy.idx + new IntVector3(0, _enemy.height, 0)))) {
					// 移動中止
					_enemy.movable = false;
					return AbstractFlyState.ACTION.END;	// ここで移動終了
				}

				targetIdx.y += 1;
			}
			break;
		case AbstractFlyState.MOVE_DIR.DOWN:
			// キャラクタの高さ分進む
			for(int i = 0; i < _enemy.height; i++) {
				var elem = map.getMapElement(targetIdx);
				if(elem == null) {
					return AbstractFlyState.ACTION.CONTINUE;	// エラー
				}

				//ブロックで停止する
				if(elem.isExistBlock) {
					// 移動中止
					_enemy.movable = false;
					return AbstractFlyState.ACTION.END;	// ここで移動終了
				}

				targetIdx.y += 1;
			}
			break;
		}

		// 次マスへ進む
		return AbstractFlyState.ACTION.CONTINUE;
	}

	public void entryFly(FsmSystem fsm) {
	}
	public void exitFly(FsmSystem fsm) {
	}

	public bool isExistMine(IntVector3 idx, Map.MapElement elem) {
		return (elem != null && elem.isExistEnemies && _enemy != null && idx.isInEqual(_enemy.idx, _enemy.idx + new IntVector3(0, _enemy.height, 0)));
	}
	public bool canRideable(Map.MapElement elem) {
		// 上に乗れる設置ならtrue
		return (elem != null && elem.isExistBlock && elem.block.ridable);
	}

	public float getFlyingMoveSpeed() {
		return (_enemy != null) ? _enemy.moveSpeed : 1f;
	}

	public float getBounceMoveSpeed() {
		return SingletonBase<DefineManager>.getInstance().bombDef.bounceMoveSpeed;
	}

	/// <summary>
	/// Drops from toIdx down to y 0 and answers from the first block met. For example, a
	/// non-ridable block at y 1 gives false even if a ridable one lies at y 0, and no block at all
	/// gives false.
	/// </summary>
	public bool isEnableToIdx(IntVector3 toIdx) {
		if(_enemy == null || _enemy.map == null) {
			return false;
		}
		var map = _enemy.map;

		// 地面に見つかるまで下げる
		for(; toIdx.y >= 0; toIdx.y--) {
		
			var elem = map.getMapElement(toIdx);
			if(elem == null || !elem.isExistBlock) {
				continue;
			}
			return elem.block.ridable;
		}
		return false;
	}

	public virtual bool isEnableToBounceIdx(IntVector3 toIdx) {
		return true;
	}

	public void onFailedFly() {
		if(_enemy == null) {
			return;
		}
		_enemy.movable = false;
	}

	protected void setState(string stateName) {
		_fsm.setState(stateName);
	}

	/// <summary>
	/// Runs once after the flight: it registers the enemy in its column of map cells at the final
	/// idx and forward, detonates a bomb in the landing cell, and clears movable.
	/// </summary>
	private FsmSystem.ACTION execPostFly(FsmSystem fsm) {
		if(_enemy == null) {
			return FsmSystem.ACTION.END;
		}

		EnemyUtils.entryToMap(_enemy, _enemy.idx, _enemy.forward);
		var elem = _enemy.map.getMapElement(_enemy.idx);
		if(elem != null && elem.isExistBomb(false)) {
			elem.bomb.explosion(true);
		}
		_enemy.movable = false;	// 移動終了

		return FsmSystem.ACTION.END;
	}
}
