/// <summary>
/// Wraps another enemy process with temporary parameter changes. entry applies each change, which
/// first saves the field's current value, then enters the wrapped process, ignoring its result.
/// exit reverts the changes in array order and then exits the wrapped process. exec and getStatus
/// pass through, reporting SUCCESS when nothing is wrapped, and a null change array makes entry
/// return false without entering the wrapped process.
/// </summary>
public class EnemyProcessChangeParam : IEnemyProcess {
	public interface IChangeParam {
		void apply(Enemy enemy);
		void revert(Enemy enemy);
	}

	public abstract class AbstractChangeParamInt : IChangeParam {
		private int _preVal;
		private int _val;
		protected AbstractChangeParamInt(int val) {
			_val = val;
		}

		public void apply(Enemy enemy) {
			if(enemy == null) {
				return;
			}
			// Each apply overwrites _preVal, so an instance holds one saved value and must be
			// reverted before it is applied again or used for another enemy.
			_preVal = getPreVal(enemy);
			setVal(enemy, _val);
		}

		public void revert(Enemy enemy) {
			if(enemy == null) {
				return;
			}
			setVal(enemy, _preVal);
		}

		protected abstract int getPreVal(Enemy enemy);
		protected abstract void setVal(Enemy enemy, int val);
	}

	public class ChangeParamCamClimbHeight : AbstractChangeParamInt {
		/// <summary>
		/// Each subclass binds one Enemy field to the save-and-restore logic of its base.
		/// </summary>
		public ChangeParamCamClimbHeight(int canClimbHeight) : base(canClimbHeight) {
		}
		protected override int getPreVal(Enemy enemy) {
			return enemy.canClimbHeight;
		}
		protected override void setVal(Enemy enemy, int val) {
			enemy.canClimbHeight = val;
		}
	}

	public class ChangeParamCanFallHeight : AbstractChangeParamInt {
		public ChangeParamCanFallHeight(int canFallHeight) : base(canFallHeight) {
		}
		protected override int getPreVal(Enemy enemy) {
			return enemy.canFallHeight;
		}
		protected override void setVal(Enemy enemy, int val) {
			enemy.canFallHeight = val;
		}
	}

	public class ChangeParamTarget : IChangeParam {
		private IEnemyTarget _preVal;
		private IEnemyTarget _val;
		
		public ChangeParamTarget(IEnemyTarget val) {
			_val = val;
		}

		public void apply(Enemy enemy) {
			if(enemy == null) {
				return;
			}
			// The target is swapped by reference; revert restores whatever target was set at apply
			// time, including null.
			_preVal = enemy.target;
			enemy.target = _val;
		}

		public void revert(Enemy enemy) {
			if(enemy == null) {
				return;
			}
			enemy.target = _preVal;
		}
	}

	/// <summary>
	/// Splitting applyVal from revertVal lets a change be relative to the current value while
	/// revert still writes back the saved absolute value.
	/// </summary>
	public abstract class AbstractChangeParamFloat : IChangeParam {
		private float _preVal;
		private float _val;
		protected AbstractChangeParamFloat(float val) {
			_val = val;
		}

		public void apply(Enemy enemy) {
			if(enemy == null) {
				return;
			}
			_preVal = getPreVal(enemy);
			applyVal(enemy, _val);
		}

		public void revert(Enemy enemy) {
			if(enemy == null) {
				return;
			}
			revertVal(enemy, _preVal);
		}

		protected abstract float getPreVal(Enemy enemy);
		protected abstract void applyVal(Enemy enemy, float val);
		protected abstract void revertVal(Enemy enemy, float preVal);
	}

	public class ChangeParamMoveSpeed : AbstractChangeParamFloat {
		public ChangeParamMoveSpeed(float val) : base(val) {
		}
		protected override float getPreVal(Enemy enemy) {
			return enemy.moveSpeed;
		}
		protected override void applyVal(Enemy enemy, float val) {
			enemy.moveSpeed = val;
		}
		protected override void revertVal(Enemy enemy, float preVal) {
			enemy.moveSpeed = preVal;
		}
	}

	public class ChangeParamMoveSpeedMultiple : AbstractChangeParamFloat {
		public ChangeParamMoveSpeedMultiple(float val) : base(val) {
		}
		protected override float getPreVal(Enemy enemy) {
			return enemy.moveSpeed;
		}
		protected override void applyVal(Enemy enemy, float val) {
			// Example: moveSpeed 2 with val 1.5 becomes 3; revert writes back the saved 2 rather
			// than dividing by 1.5.
			enemy.moveSpeed *= val;
		}
		protected override void revertVal(Enemy enemy, float preVal) {
			enemy.moveSpeed = preVal;
		}
	}
	
	private IChangeParam[] _changeParams;
	private IEnemyProcess _process;
	
	public EnemyProcessChangeParam(IChangeParam[] changeParams, IEnemyProcess process) {
		_changeParams = changeParams;
		_process = process;
	}

	public bool entry(Enemy enemy) {
		if(_changeParams == null) {
			return false;
		}
		// Null entries in the array are skipped here and in exit.
		for(int i = 0; i < _changeParams.Length; ++i) {
			var changeTarget = _changeParams[i];
			if(changeTarget == null) {
				continue;
			}
			changeTarget.apply(enemy);
		}
		
		if(_process == null) {
			return true;
		}
		_process.entry(enemy);
		return true;
	}
	
	public void exec(Enemy enemy) {
		if(_process == null) {
			return;
		}
		_process.exec(enemy);
	}
	
	public void exit(Enemy enemy) {
		// The changes are reverted whether or not a process is wrapped.
		if(_changeParams == null) {
			return;
		}
		for(int i = 0; i < _changeParams.Length; ++i) {
			var changeTarget = _changeParams[i];
			if(changeTarget == null) {
				continue;
			}
			changeTarget.revert(enemy);
		}

		if(_process == null) {
			return;
		}
		_process.exit(enemy);
	}

	public EnemyDef.PROCESS_STATUS getStatus(Enemy enemy) {
		if(_process == null) {
			return EnemyDef.PROCESS_STATUS.SUCCESS;
		}
		return _process.getStatus(enemy);
	}
}
