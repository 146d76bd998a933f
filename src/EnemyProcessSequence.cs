/// <summary>
/// Runs child processes one after another, advancing by at most one step per exec. A child's entry
/// runs on the first exec it gets; if entry fails the child is skipped with no exec or exit. A
/// child whose status is SUCCESS is exited and the next starts on the following exec. Status stays
/// EXEC until the index passes the end, and exit closes only a child already entered.
/// </summary>
public class EnemyProcessSequence : IEnemyProcess {

	private IEnemyProcess[] _processes;
	private int _curIdx;
	private bool _isEntry;

	public EnemyProcessSequence( IEnemyProcess[] processes ) {
		_processes = processes;
	}

	public bool entry( Enemy enemy ) {
		_curIdx = 0;
		_isEntry = false;
		return true;
	}

	public void exec( Enemy enemy ) {
		IEnemyProcess process = getProcess( _curIdx );
		if ( process == null ) {
			return;
		}

		if ( !_isEntry ) {
			if ( process.entry( enemy ) ) {
				_isEntry = true;
			}
			else {
				_curIdx++;
				return;
			}
		}

		process.exec( enemy );

		if ( process.getStatus( enemy ) == EnemyDef.PROCESS_STATUS.SUCCESS ) {
			process.exit( enemy );
			_curIdx++;
			_isEntry = false;
		}
	}

	public void exit( Enemy enemy ) {
		IEnemyProcess process = getProcess( _curIdx );
		if ( process != null && _isEntry ) {
			process.exit( enemy );
			_isEntry = false;
		}
	}

	public EnemyDef.PROCESS_STATUS getStatus( Enemy enemy ) {
		IEnemyProcess process = getProcess( _curIdx );
		return ( process != null ) ? EnemyDef.PROCESS_STATUS.EXEC : EnemyDef.PROCESS_STATUS.SUCCESS;
	}

	private IEnemyProcess getProcess( int id ) {
		if ( _processes != null && id >= 0 && id < _processes.Length ) {
			return _processes[id];
		}

		return null;
	}
}
