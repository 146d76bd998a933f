/// <summary>
/// Messages that the ready screens show in their message window.
/// </summary>
public static class MessageWindow
{
	/// <summary>
	/// Local play's messages, each its locale id.
	/// </summary>
	public enum LOCAL_NET_MESSAGE
	{
		NO_ROOM_ERROR = (int)LocaleDef.NETWORKREADY.ROOMSEARCH_NO_ROOM,			// no room has the number
		SEARCH_ROOM_FAILED = (int)LocaleDef.NETWORKREADY.ROOMSEARCH_NO_ROOM,		// the retries found no room
	}
}
