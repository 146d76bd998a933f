/*
 * Teleports the enemy to a nearby random cell, driven by an internal state machine. entry fails
 * unless the cell ahead is empty. It then takes _distance random steps forward, left or right,
 * searches that column for a cell with a ridable block below and room for the enemy, and starts
 * PRE_WARP. The states wait, take the enemy off the map and move it straight to the target, wait
 * again, then put it back on the map. The enemy's movable flag is the running signal, true from
 * PRE_WARP entry until POST_WARP exit.
 */
using UnityEngine;

public class EnemyProcessWarp : IEnemyProcess {

	private struct STATE {

		public const string INIT = "init";
		public const string PRE_WARP = "preWarp";
		public const string WARP = "warp";
		public const string POST_WARP = "postWarp";
		public const string END = "end";
	}

	private Enemy _enemy;
	private float _timer;
	private IntVector3 _toIdx = MapDef.INVALID_INDEX;
	private int _distance;
	private float _preWarpWait;
	private float _postWarpWait;
	private FsmSystem _fsm = new FsmSystem();

	public EnemyProcessWarp( Enemy enemy, int distance, float preWarpWait, float postWarpWait ) {
		_enemy = enemy;
		_distance = distance;
		_preWarpWait = preWarpWait;
		_postWarpWait = postWarpWait;

		_fsm.init( new IFsmState[]{
			new FsmState( STATE.INIT,      null,                null,                                 null ),
			new FsmState( STATE.PRE_WARP,  new FsmState.Entry( entryPreWarp ), new FsmState.Execute( execWaitTime ), null ),
			new FsmState( STATE.WARP,      null,                new FsmState.Execute( execWarp ),     null ),
			new FsmState( STATE.POST_WARP, new FsmState.Entry( entryPostWarp ), new FsmState.Execute( execWaitTime ), new FsmState.Exit( exitPostWarp ) ),
			new FsmState( STATE.END,       new FsmState.Entry( entryEnd ),     null, null ),
		} );
	}

	public bool entry( Enemy enemy ) {
		// Cleared first so a failed entry leaves getStatus at SUCCESS.
		enemy.movable = false;
		Map map = enemy.map;
		if ( !EnemyUtils.isEmpty( map, enemy.idx + enemy.forward, enemy.height ) ) {
			return false;
		}

		IntVector3 toIdx = enemy.idx;
		// Crossing forward with down gives a horizontal perpendicular; it and its negation are the
		// two sideways step choices.
		IntVector3 cross = IntVector3.cross( enemy.forward, -IntVector3.AXIS_Y );
		IntVector3[] directions = new IntVector3[]{
			enemy.forward,
			cross,
			-cross
		};

		for ( int i = 0; i < _distance; i++ ) {
			int randomIndex = RandomManager.getInstance().range( 0, directions.Length );
			IntVector3 direction = directions[randomIndex];
			toIdx += direction;
		}

		// Random steps can cancel out, e.g. one left then one right; warping in place is refused.
		if ( toIdx == enemy.idx ) {
			return false;
		}

		bool isFound = false;
		// Searches upward from the walk's end height first, then downward, taking the first cell
		// with a ridable block beneath and enough empty cells for the enemy's height.
		for ( IntVector3 target = toIdx; target.y < map.mapLengthY; target.y++ ) {
			if ( !EnemyUtils.isExistRidabbleBlock( map, target.x, target.y - 1, target.z ) ) {
				continue;
			}

			if ( !EnemyUtils.isEmpty( map, target, enemy.height ) ) {
				continue;
			}

			isFound = true;
			toIdx = target;
			break;
		}

		if ( !isFound ) {
			for ( IntVector3 target = toIdx; target.y > 0; target.y-- ) {
				if ( !EnemyUtils.isExistRidabbleBlock( map, target.x, target.y - 1, target.z ) ) {
					continue;
				}

				if ( !EnemyUtils.isEmpty( map, target, enemy.height ) ) {
					continue;
				}

				isFound = true;
				toIdx = target;
				break;
			}
		}

		if ( !isFound ) {
			return false;
		}

		_toIdx = toIdx;

		// The first execute happens here rather than waiting for the next exec.
		_fsm.setState( STATE.PRE_WARP );
		_fsm.execute();

		return true;
	}

	public void exec( Enemy enemy ) {
		_fsm.execute();
	}

	public void exit( Enemy enemy ) {
		// Clears the warp animation and the movable flag and returns the machine to INIT, so an
		// interrupted warp can start over cleanly.
		_enemy.setAnimParam( Enemy.ANIM.BOOL_IS_WARP, false );
		_enemy.movable = false;
		_fsm.setState( STATE.INIT );
		_fsm.execute();
		_toIdx = MapDef.INVALID_INDEX;
	}

	public EnemyDef.PROCESS_STATUS getStatus( Enemy enemy ) {
		return enemy.movable ?
			EnemyDef.PROCESS_STATUS.EXEC :
			EnemyDef.PROCESS_STATUS.SUCCESS;
	}

	private void entryPreWarp( FsmSystem fsm ) {
		_timer = _preWarpWait;
		if ( _enemy == null ) {
			return;
		}

		_enemy.movable = true;
		_enemy.setAnimParam( Enemy.ANIM.BOOL_IS_WARP, true );
	}

	private FsmSystem.ACTION execWarp( FsmSystem fsm ) {
		if ( _enemy != null ) {
			// Taken off the map at the old cell before idx changes; exitPostWarp puts it back at
			// the new cell.
			EnemyUtils.exitFromMap( _enemy, _enemy.idx, _enemy.forward );
			// The new facing points horizontally from the old cell to the target, converted to a
			// grid vector by fixVec.
			IntVector3 direction = _toIdx - _enemy.idx;
			direction.y = 0;
			IntVector3 forward = IntVector3.fixVec( MapUtility.indexToPos( direction ) );
			_enemy.idx = _toIdx;
			_enemy.forward = forward;

			if ( _enemy.go != null ) {
				Transform tf = _enemy.go.transform;
				tf.position = MapUtility.indexToPos( _toIdx );
				tf.forward = MapUtility.indexToPos( forward );
			}
		}

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryPostWarp( FsmSystem fsm ) {
		_timer = _postWarpWait;

		if ( _enemy == null ) {
			return;
		}

		_enemy.setAnimParam( Enemy.ANIM.BOOL_IS_WARP, false );
	}

	private void exitPostWarp( FsmSystem fsm ) {
		if ( _enemy == null ) {
			return;
		}

		EnemyUtils.entryToMap( _enemy, _enemy.idx, _enemy.forward );
		_enemy.movable = false;
	}

	private void entryEnd( FsmSystem fsm ) {
		// Sends the machine back to INIT, which has no handlers.
		fsm.setState( STATE.INIT );
	}

	private FsmSystem.ACTION execWaitTime( FsmSystem fsm ) {
		_timer -= TimeAdapter.getInstance().deltaTime;
		// While time remains the state is kept; once it runs out, next advances the machine.
		if ( _timer > 0 ) {
			return FsmSystem.ACTION.END;
		}

		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}
}
