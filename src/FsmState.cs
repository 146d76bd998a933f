/// <summary>
/// Wraps three optional delegates as a state: the constructor stores a name with entry, execute and
/// exit callbacks, and each method passes the FsmSystem it gets to its callback.
/// </summary>
public class FsmState : IFsmState
{
	public delegate void	Entry( FsmSystem fsm );
	public delegate FsmSystem.ACTION Execute( FsmSystem fsm );
	public delegate void	Exit( FsmSystem fsm );

	public FsmState( string stateName, Entry stateEntry = null, Execute stateExecute = null, Exit stateExit = null )
	{
		_name			= stateName;
		_entry			= stateEntry;
		_execute		= stateExecute;
		_exit			= stateExit;
	}

	private Entry			_entry;
	private Execute			_execute;
	private Exit			_exit;

	private string			_name			= string.Empty;
	public string			name			{ get { return _name; } }


	public void entry( FsmSystem fsm )
	{
		if( _entry == null )
		{
			return;
		}
		_entry( fsm );
	}

	public FsmSystem.ACTION execute( FsmSystem fsm )
	{
		if( _execute != null )
		{
			return _execute( fsm );
		}
		// With no execute delegate the state reports END at once, so a state built from just a
		// name finishes on its first execute.
		return FsmSystem.ACTION.END;
	}

	public void exit( FsmSystem fsm )
	{
		if( _exit == null )
		{
			return;
		}
		_exit( fsm );
	}
}
