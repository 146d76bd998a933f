// Stand-in for the console platform's account and friends wrapper (hxnn): the ids and the friend filter that AccountManager and InetFreeReadyState name.
namespace hxnn.account
{
	/// <summary>
	/// A user account's id.
	/// </summary>
	public readonly record struct Uid(ulong id)
	{
		public static readonly Uid Invalid = new Uid(0);
	}

	/// <summary>
	/// An opened user's handle.
	/// </summary>
	public readonly record struct UserHandle(ulong id)
	{
		public static readonly UserHandle Invalid = new UserHandle(0);
	}

	/// <summary>
	/// A network service account's id.
	/// </summary>
	public readonly record struct NetworkServiceAccountId(ulong id)
	{
		public static readonly NetworkServiceAccountId Invalid = new NetworkServiceAccountId(0);
	}
}

namespace hxnn.friends
{
	public enum PresenceStatusFilter
	{
		PresenceStatusFilter_OnlineOrOnlinePlay = 3,
	}

	/// <summary>
	/// Which friends a friend list asks for.
	/// </summary>
	public class FriendFilter
	{
		public PresenceStatusFilter presenceStatus;
		public bool isFavoriteOnly;
		public bool isSameAppPresenceOnly;
		public bool isSameAppPlayedOnly;
		public bool isArbitraryAppPlayedOnly;
		public ulong presenceGroupId;
	}
}

// The scripts import these namespaces and call nothing from them; a namespace exists only through a type.
namespace hxnn.error { internal static class NamespaceAnchor { } }
namespace hxnn.sns { internal static class NamespaceAnchor { } }
namespace hxnn.system { internal static class NamespaceAnchor { } }
