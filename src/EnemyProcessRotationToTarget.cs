/*
 * Turns the enemy horizontally toward its target over time. entry picks the start and end facing
 * and a rate, exec slerps the transform by scaled delta time, and exit writes the end facing into
 * the enemy's grid forward. It finishes at once when the target is straight ahead, in the same x-z
 * column, or the turn time is not positive.
 */
using UnityEngine;

public class EnemyProcessRotationToTarget : IEnemyProcess {

	private Vector3 _beforeVec = Vector3.zero;
	private Vector3 _afterVec = Vector3.zero;
	private float _turnAroundTime;
	private float _t;
	private float _add;

	public EnemyProcessRotationToTarget( float turnAroundTime ) {
		_turnAroundTime = turnAroundTime;
	}

	public bool entry( Enemy enemy ) {
		if ( enemy == null || enemy.target == null ) {
			return false;
		}

		IntVector3 direction = enemy.target.idx - enemy.idx;
		direction.y = 0;
		// The squared-dot test holds only when direction is a positive multiple of forward, so the
		// target is already straight ahead.
		if (
			_turnAroundTime <= 0
			|| direction == IntVector3.ZERO
			|| (
				IntVector3.dot( direction, enemy.forward ) > 0
				&& IntVector3.dot( direction, enemy.forward ) * IntVector3.dot( direction, enemy.forward )
					== IntVector3.dot( direction, direction ) * IntVector3.dot( enemy.forward, enemy.forward )
			)
		) {
			_t = 1;
			_add = 0;
			_afterVec = MapUtility.indexToPos( enemy.forward );
			return true;
		}

		_beforeVec = MapUtility.indexToPos( enemy.forward );
		_afterVec = MapUtility.indexToPos( direction ).normalized;

		// Maps the turn to 0 for none, 0.5 for a right angle and 1 for a full reversal.
		float dot = Vector3.Dot( _beforeVec, _afterVec ) * -0.5f + 0.5f;
		if ( dot <= 0 ) {
			_t = 1;
			_add = 1;
		}
		else {
			_t = 0;
			// Rate of t per second; e.g. turnAroundTime 2 and a right-angle turn (dot 0.5) gives
			// 1, so about 1 s.
			_add = 1 / ( _turnAroundTime * dot );
		}

		return true;
	}

	public void exec( Enemy enemy ) {
		if ( _t >= 1 ) {
			return;
		}

		_t = Mathf.Min( _t + _add * TimeAdapter.getInstance().deltaTime, 1 );
		enemy.go.transform.forward = Vector3.Slerp( _beforeVec, _afterVec, _t );
	}

	public void exit( Enemy enemy ) {
		enemy.forward = MapUtility.posToIndex( _afterVec );
		enemy.go.transform.forward = _afterVec;
	}

	public EnemyDef.PROCESS_STATUS getStatus( Enemy enemy ) {
		return ( _t < 1 ) ? EnemyDef.PROCESS_STATUS.EXEC : EnemyDef.PROCESS_STATUS.SUCCESS;
	}
}
