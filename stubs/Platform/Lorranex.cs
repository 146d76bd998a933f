// Stand-in for the platform account and friends wrapper (lorranex): the ids and the friend filter that GPInetFreeReadyState and WebUtility name.
namespace lorranex.account
{
	/// <summary>
	/// A user account's id; the account manager's (hxnn) id converts to it.
	/// </summary>
	public readonly record struct Uid(ulong id)
	{
		public static implicit operator Uid(hxnn.account.Uid uid) { return new Uid(uid.id); }
	}

	/// <summary>
	/// A network service account's id.
	/// </summary>
	public readonly record struct NetworkServiceAccountId(ulong id)
	{
		public static readonly NetworkServiceAccountId Invalid = new NetworkServiceAccountId(0);
	}
}

namespace lorranex.friends
{
	public enum PresenceStatusFilter
	{
		PresenceStatusFilter_OnlineOrOnlinePlay = 3,
	}

	/// <summary>
	/// Which friends a friend list asks for; AccountManager takes it as its own (hxnn) filter.
	/// </summary>
	public class FriendFilter
	{
		public PresenceStatusFilter presenceStatus;
		public bool isFavoriteOnly;
		public bool isSameAppPresenceOnly;
		public bool isSameAppPlayedOnly;
		public bool isArbitraryAppPlayedOnly;
		public ulong presenceGroupId;

		public static implicit operator hxnn.friends.FriendFilter(FriendFilter f)
		{
			return f == null ? null : new hxnn.friends.FriendFilter {
				presenceStatus = (hxnn.friends.PresenceStatusFilter)f.presenceStatus,
				isFavoriteOnly = f.isFavoriteOnly,
				isSameAppPresenceOnly = f.isSameAppPresenceOnly,
				isSameAppPlayedOnly = f.isSameAppPlayedOnly,
				isArbitraryAppPlayedOnly = f.isArbitraryAppPlayedOnly,
				presenceGroupId = f.presenceGroupId,
			};
		}
	}
}
