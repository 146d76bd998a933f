/// <summary>
/// Base of the states that run an inner state machine (the battle's create states): the names
/// of the inner machine's first and last states.
/// </summary>
public abstract class AbstractFsmState
{
	public const string INIT_STATE_NAME = "init";
	public const string END_STATE_NAME = "end";
}
