// Stand-in for the platform SDK's ids, enums and callback structs: the ones that the scripts name, with the SDK's values.
namespace Steamworks
{
	//---------------------------------------------------------
	/// <summary>
	/// A 64-bit id of a user or a lobby.
	/// </summary>
	public struct CSteamID : System.IEquatable<CSteamID>
	{
		public static readonly CSteamID Nil = new CSteamID();

		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }

		public static explicit operator CSteamID(ulong value) { return new CSteamID(value); }
		public static explicit operator ulong(CSteamID that) { return that.m_SteamID; }
		public static bool operator ==(CSteamID x, CSteamID y) { return x.m_SteamID == y.m_SteamID; }
		public static bool operator !=(CSteamID x, CSteamID y) { return x.m_SteamID != y.m_SteamID; }
		public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
		public override bool Equals(object other) { return other is CSteamID id && Equals(id); }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	/// <summary>
	/// The id of an application or an add-on content.
	/// </summary>
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }
	}

	/// <summary>
	/// The handle of an asynchronous call, answered by a CallResult.
	/// </summary>
	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
	}

	//---------------------------------------------------------
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultNoConnection = 3,
	}

	public enum ELobbyType
	{
		k_ELobbyTypePublic = 2,
	}

	public enum ELobbyComparison
	{
		k_ELobbyComparisonEqual = 0,
	}

	public enum ELobbyDistanceFilter
	{
		k_ELobbyDistanceFilterClose,
		k_ELobbyDistanceFilterDefault,
		k_ELobbyDistanceFilterFar,
		k_ELobbyDistanceFilterWorldwide,
	}

	public enum EP2PSend
	{
		k_EP2PSendUnreliable = 0,
		k_EP2PSendReliable = 2,
	}

	[System.Flags]
	public enum EChatMemberStateChange
	{
		k_EChatMemberStateChangeEntered = 0x0001,
		k_EChatMemberStateChangeLeft = 0x0002,
	}

	public enum EChatRoomEnterResponse
	{
		k_EChatRoomEnterResponseSuccess = 1,
		k_EChatRoomEnterResponseDoesntExist = 2,
		k_EChatRoomEnterResponseNotAllowed = 3,
		k_EChatRoomEnterResponseFull = 4,
		k_EChatRoomEnterResponseError = 5,
		k_EChatRoomEnterResponseBanned = 6,
		k_EChatRoomEnterResponseLimited = 7,
		k_EChatRoomEnterResponseClanDisabled = 8,
		k_EChatRoomEnterResponseCommunityBan = 9,
		k_EChatRoomEnterResponseMemberBlockedYou = 10,
		k_EChatRoomEnterResponseYouBlockedMember = 11,
		k_EChatRoomEnterResponseRatelimitExceeded = 15,
	}

	[System.Flags]
	public enum EFriendFlags
	{
		k_EFriendFlagImmediate = 0x04,
	}

	//---------------------------------------------------------
	// Callback structs: posted by the calls and the polling, delivered by SteamAPI.RunCallbacks.

	/// <summary>The answer to CreateLobby.</summary>
	public struct LobbyCreated_t
	{
		public EResult m_eResult;
		public ulong m_ulSteamIDLobby;
	}

	/// <summary>The local user entered a lobby (or was refused: see the response).</summary>
	public struct LobbyEnter_t
	{
		public ulong m_ulSteamIDLobby;
		public uint m_EChatRoomEnterResponse;
	}

	/// <summary>The answer to RequestLobbyList.</summary>
	public struct LobbyMatchList_t
	{
		public uint m_nLobbiesMatching;
	}

	/// <summary>A lobby's data changed, or the data that RequestLobbyData asked for is there.</summary>
	public struct LobbyDataUpdate_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDMember;
		public byte m_bSuccess;
	}

	/// <summary>A user entered or left a lobby that the local user is in.</summary>
	public struct LobbyChatUpdate_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDUserChanged;
		public ulong m_ulSteamIDMakingChange;
		public uint m_rgfChatMemberStateChange;
	}

	/// <summary>An invitation from a friend; with no friends, never posted.</summary>
	public struct LobbyInvite_t
	{
	}

	/// <summary>The first packet came from a user with no session open.</summary>
	public struct P2PSessionRequest_t
	{
		public CSteamID m_steamIDRemote;
	}

	/// <summary>A packet could not be sent: the user is not on this machine.</summary>
	public struct P2PSessionConnectFail_t
	{
		public CSteamID m_steamIDRemote;
	}
}
