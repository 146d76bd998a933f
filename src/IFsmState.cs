/// <summary>
/// One state of an FsmSystem: its name, and what it does on entry, each frame and on exit.
/// </summary>
public interface IFsmState
{
	/// <summary>The name that setState and isState look the state up by.</summary>
	string name { get; }

	/// <summary>Called once when the machine enters this state.</summary>
	void entry( FsmSystem fsm );

	/// <summary>Called each execute while this state is current.</summary>
	FsmSystem.ACTION execute( FsmSystem fsm );

	/// <summary>Called once when the machine leaves this state.</summary>
	void exit( FsmSystem fsm );
}
