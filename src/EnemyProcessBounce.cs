/// <summary>
/// Launches an enemy on a bounce flight along its facing. entry kills the enemy once bounceCnt
/// exceeds permitBounceCount; otherwise it starts the bounce through FlyState, removes the enemy
/// from its map cells, switches to "fly" and counts the bounce. With enableToUnridable false,
/// landing cells also need a ridable block beneath.
/// </summary>
public class EnemyProcessBounce : AbstractEnemyProcessFly {
	private bool _enableToUnriddable = true;
	public EnemyProcessBounce(bool enableToUnridable, Enemy enemy) : base(enemy) {
		_enableToUnriddable = enableToUnridable;
	}

	public override bool entry(Enemy enemy) {
		enemy.movable = false;
		
		if(enemy.isDead()) {
			return false;
		}

		//　まずカウントを調べ
		if(enemy.bounceCnt > SingletonBase<DefineManager>.getInstance().battleDef.permitBounceCount) {
			//　射出回数が規定数に達しているなら、殺す
			enemy.kill();
			return false;
		}

		IntVector3 soZoneDir = enemy.forward;

		//飛翔開始
		if(!flyState.initBounce(enemy.idx, enemy.forward, false, CHECK_TARGETS)) {
			return false;
		}
		enemy.movable = true;
		EnemyUtils.exitFromMap(enemy, enemy.idx, soZoneDir);

		// 方向をマスに合わせる
		if(enemy.go != null) {
			enemy.go.transform.forward = MapUtility.indexToPos(enemy.forward);
		}

		//　射出ステートへ移行
		setState("fly");	
		enemy.bounceCnt++;
		return true;
	}

	public override void exit(Enemy enemy) {
		enemy.movable = false;
	}

	public override bool isEnableToBounceIdx(IntVector3 toIdx) {
		if(!base.isEnableToBounceIdx(toIdx)) {
			return false;
		}
		
		if(_enableToUnriddable) {
			return true;
		}
		// 着地先の下に乗れるブロックがあるか
		var elem = enemy.map.getMapElement(toIdx - IntVector3.AXIS_Y);
		if(elem == null || !elem.isExistBlock || !elem.block.ridable) {
			return false;
		}
		return true;
	}

	private static readonly Bit32 CHECK_TARGETS = new Bit32(
		0,	// Blocks
		2	// Enemies
	);
}
