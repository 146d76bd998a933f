public partial class GPLocalNetReadyUI
{
	/// <summary>
	/// The notices of the grand prix local play's room search, each its locale id.
	/// </summary>
	public enum NOTIFICATION_MESSAGE
	{
		GP_BATTLE_ROOM_FULL = (int)LocaleDef.NETWORKREADY.DIALOG_UNABLE_ENTER,				// the room cannot be entered
		GP_BATTLE_ROOM_NOT_FOUND_BY_NAME = (int)LocaleDef.NETWORKREADY.ROOMSEARCH_NO_ROOM,	// no room has the number
	}
}
