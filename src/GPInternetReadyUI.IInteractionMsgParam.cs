public partial class GPInternetReadyUI
{
	/// <summary>
	/// The extra data of an interaction message; the receiver casts it to the message's own
	/// param class.
	/// </summary>
	public interface IInteractionMsgParam
	{
	}
}
