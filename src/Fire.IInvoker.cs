public partial class Fire
{
	/// <summary>
	/// Who set off a fire (the player who put the bomb, an enemy...). The fire only carries it, so
	/// that whatever the fire hits can tell who to blame, e.g. `invoker as Player`.
	/// </summary>
	public interface IInvoker
	{
	}
}
