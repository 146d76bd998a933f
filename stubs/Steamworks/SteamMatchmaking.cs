// Stand-in for the platform SDK's lobbies: JSON files in a directory shared by the game processes of this machine (GAME_STEAM_LOBBY_DIR, default TEMP/game-lobbies), changed under a file lock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Steamworks
{
	//---------------------------------------------------------
	/// <summary>
	/// Lobbies: create, search with filters, join, leave, data. Members entering and leaving and
	/// data changes are found by polling the files in SteamAPI.RunCallbacks.
	/// </summary>
	public static class SteamMatchmaking
	{
		// A public lobby's id: universe 1, account type chat, lobby instance flags.
		private const ulong LOBBY_ID_BASE = 0x0186000000000000UL;
		private const int RESULT_COUNT = 50;

		private static readonly List<KeyValuePair<string, string>> _stringFilters = new List<KeyValuePair<string, string>>();
		private static List<ulong> _lobbyList = new List<ulong>();
		// The lobbies that the user is in, as last seen.
		private static readonly Dictionary<ulong, LobbyRecord> _joined = new Dictionary<ulong, LobbyRecord>();

		private static ulong me { get { return SteamUser.GetSteamID().m_SteamID; } }

		//---------------------------------------------------------
		/// <summary>
		/// Creates a lobby owned by the user: LobbyCreated_t answers, then LobbyEnter_t follows.
		/// </summary>
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			var call = CallbackDispatcher.newCall();
			var lobby = new LobbyRecord { owner = me, type = (int)eLobbyType, maxMembers = cMaxMembers, created = DateTime.UtcNow.Ticks };
			lobby.members.Add(me);
			using (LobbyDirectory.lockAll()) {
				do {
					lobby.id = LOBBY_ID_BASE | (uint)Random.Shared.Next(1, int.MaxValue);
				} while (LobbyDirectory.fresh(lobby.id) != null);
				LobbyDirectory.save(lobby);
			}
			_joined[lobby.id] = lobby.copy();
			CallbackDispatcher.post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.id }, call.m_SteamAPICall);
			CallbackDispatcher.post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.id, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
			return call;
		}

		/// <summary>
		/// Enters a lobby unless it is gone or full; LobbyEnter_t answers with the response.
		/// </summary>
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
		{
			var call = CallbackDispatcher.newCall();
			ulong id = steamIDLobby.m_SteamID;
			var response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
			using (LobbyDirectory.lockAll()) {
				var lobby = LobbyDirectory.prune(LobbyDirectory.fresh(id));
				if (lobby == null) {
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
				} else if (!lobby.members.Contains(me)) {
					if (lobby.members.Count >= lobby.maxMembers) {
						response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
					} else {
						lobby.members.Add(me);
						LobbyDirectory.save(lobby);
					}
				}
				if (response == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess) {
					_joined[id] = lobby.copy();
				}
			}
			CallbackDispatcher.post(new LobbyEnter_t { m_ulSteamIDLobby = id, m_EChatRoomEnterResponse = (uint)response }, call.m_SteamAPICall);
			return call;
		}

		/// <summary>
		/// Leaves a lobby: the first remaining member becomes the owner, an empty lobby is deleted.
		/// </summary>
		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			ulong id = steamIDLobby.m_SteamID;
			// The user is read before the lock: reading it may start the platform, which takes the lock too.
			ulong self = me;
			_joined.Remove(id);
			using (LobbyDirectory.lockAll()) {
				var lobby = LobbyDirectory.fresh(id);
				if (lobby != null && lobby.members.Contains(self)) {
					LobbyDirectory.removeMember(lobby, self);
					LobbyDirectory.save(lobby);
				}
			}
		}

		//---------------------------------------------------------
		/// <summary>
		/// The next RequestLobbyList returns only lobbies whose data key equals the value.
		/// </summary>
		public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType)
		{
			_stringFilters.Add(new KeyValuePair<string, string>(pchKeyToMatch, pchValueToMatch));
		}

		/// <summary>
		/// Every lobby is on this machine, at distance zero, so every distance admits them all.
		/// </summary>
		public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter)
		{
		}

		/// <summary>
		/// Searches the public lobbies with a free slot that pass the filters added since the last
		/// search, oldest first; LobbyMatchList_t answers with the count.
		/// </summary>
		public static SteamAPICall_t RequestLobbyList()
		{
			var call = CallbackDispatcher.newCall();
			var found = new List<LobbyRecord>();
			using (LobbyDirectory.lockAll()) {
				foreach (ulong id in LobbyDirectory.lobbyIds()) {
					var lobby = LobbyDirectory.prune(LobbyDirectory.fresh(id));
					if (lobby != null && lobby.type == (int)ELobbyType.k_ELobbyTypePublic && lobby.members.Count < lobby.maxMembers
						&& _stringFilters.All(f => lobby.data.TryGetValue(f.Key, out string v) && v == f.Value)) {
						found.Add(lobby);
					}
				}
			}
			_stringFilters.Clear();
			_lobbyList = found.OrderBy(l => l.created).ThenBy(l => l.id).Take(RESULT_COUNT).Select(l => l.id).ToList();
			CallbackDispatcher.post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)_lobbyList.Count }, call.m_SteamAPICall);
			return call;
		}

		public static CSteamID GetLobbyByIndex(int iLobby)
		{
			return iLobby >= 0 && iLobby < _lobbyList.Count ? new CSteamID(_lobbyList[iLobby]) : CSteamID.Nil;
		}

		//---------------------------------------------------------
		/// <summary>
		/// LobbyDataUpdate_t follows, successful if the lobby exists.
		/// </summary>
		public static bool RequestLobbyData(CSteamID steamIDLobby)
		{
			if (steamIDLobby == CSteamID.Nil) {
				return false;
			}
			ulong id = steamIDLobby.m_SteamID;
			byte success = (byte)(LobbyDirectory.fresh(id) != null ? 1 : 0);
			CallbackDispatcher.post(new LobbyDataUpdate_t { m_ulSteamIDLobby = id, m_ulSteamIDMember = id, m_bSuccess = success });
			return true;
		}

		/// <summary>
		/// The value of a key, "" when not set.
		/// </summary>
		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			var lobby = LobbyDirectory.lobby(steamIDLobby.m_SteamID);
			return lobby != null && lobby.data.TryGetValue(pchKey, out string value) ? value : "";
		}

		/// <summary>
		/// Only the owner sets lobby data; the members hear LobbyDataUpdate_t.
		/// </summary>
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			using (LobbyDirectory.lockAll()) {
				var lobby = LobbyDirectory.fresh(steamIDLobby.m_SteamID);
				if (lobby == null || lobby.owner != me) {
					return false;
				}
				lobby.data[pchKey] = pchValue;
				LobbyDirectory.save(lobby);
				return true;
			}
		}

		public static int GetNumLobbyMembers(CSteamID steamIDLobby)
		{
			return LobbyDirectory.lobby(steamIDLobby.m_SteamID)?.members.Count ?? 0;
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
		{
			var lobby = LobbyDirectory.lobby(steamIDLobby.m_SteamID);
			return lobby != null && iMember >= 0 && iMember < lobby.members.Count ? new CSteamID(lobby.members[iMember]) : CSteamID.Nil;
		}

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
		{
			var lobby = LobbyDirectory.lobby(steamIDLobby.m_SteamID);
			return lobby != null ? new CSteamID(lobby.owner) : CSteamID.Nil;
		}

		//---------------------------------------------------------
		/// <summary>
		/// Compares each joined lobby with how it was last seen: LobbyChatUpdate_t for every member
		/// who entered or left, LobbyDataUpdate_t when its data or owner changed.
		/// </summary>
		internal static void poll()
		{
			LobbyDirectory.forgetCache();
			foreach (var pair in _joined.ToArray()) {
				ulong id = pair.Key;
				var seen = pair.Value;
				var now = LobbyDirectory.lobby(id);
				var members = now != null ? now.members : new List<ulong>();
				foreach (ulong member in members.Where(m => !seen.members.Contains(m))) {
					postChatUpdate(id, member, EChatMemberStateChange.k_EChatMemberStateChangeEntered);
				}
				foreach (ulong member in seen.members.Where(m => !members.Contains(m) && m != me)) {
					postChatUpdate(id, member, EChatMemberStateChange.k_EChatMemberStateChangeLeft);
				}
				if (now == null || !now.members.Contains(me)) {
					_joined.Remove(id);
					continue;
				}
				if (now.owner != seen.owner || now.data.Count != seen.data.Count
					|| now.data.Any(kv => !seen.data.TryGetValue(kv.Key, out string v) || v != kv.Value)) {
					CallbackDispatcher.post(new LobbyDataUpdate_t { m_ulSteamIDLobby = id, m_ulSteamIDMember = id, m_bSuccess = 1 });
				}
				_joined[id] = now;
			}
		}

		private static void postChatUpdate(ulong lobby, ulong user, EChatMemberStateChange change)
		{
			CallbackDispatcher.post(new LobbyChatUpdate_t {
				m_ulSteamIDLobby = lobby,
				m_ulSteamIDUserChanged = user,
				m_ulSteamIDMakingChange = user,
				m_rgfChatMemberStateChange = (uint)change,
			});
		}

		/// <summary>
		/// Leaves every joined lobby and forgets the search (SteamAPI.Shutdown).
		/// </summary>
		internal static void leaveAll()
		{
			foreach (ulong id in _joined.Keys.ToArray()) {
				LeaveLobby(new CSteamID(id));
			}
			_stringFilters.Clear();
			_lobbyList = new List<ulong>();
			LobbyDirectory.forgetCache();
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// One lobby's file: lobbies/ID.json.
	/// </summary>
	internal sealed class LobbyRecord
	{
		public ulong id;
		public ulong owner;
		public int type;
		public int maxMembers;
		public long created;
		public List<ulong> members = new List<ulong>();
		public SortedDictionary<string, string> data = new SortedDictionary<string, string>();

		internal LobbyRecord copy()
		{
			var that = (LobbyRecord)MemberwiseClone();
			that.members = new List<ulong>(members);
			that.data = new SortedDictionary<string, string>(data);
			return that;
		}
	}

	/// <summary>
	/// One user's file: users/ID.json, where a process says its name and P2P port.
	/// </summary>
	internal sealed class UserRecord
	{
		public ulong id;
		public string name;
		public int port;
		public int pid;
	}

	//---------------------------------------------------------
	/// <summary>
	/// The shared directory: lobbies/, users/ and the lock file. Reads are cached until the next
	/// poll; changes are made under the lock on a fresh read.
	/// </summary>
	internal static class LobbyDirectory
	{
		private static readonly Dictionary<ulong, LobbyRecord> _cache = new Dictionary<ulong, LobbyRecord>();

		private static string root { get { return SteamAPI.setting("GAME_STEAM_LOBBY_DIR") ?? Path.Combine(Path.GetTempPath(), "game-lobbies"); } }
		private static string lobbyPath(ulong id) { return Path.Combine(root, "lobbies", id + ".json"); }
		private static string userPath(ulong id) { return Path.Combine(root, "users", id + ".json"); }

		/// <summary>
		/// Holds the directory's lock until disposed.
		/// </summary>
		internal static FileStream lockAll()
		{
			Directory.CreateDirectory(root);
			for (;;) {
				try {
					return new FileStream(Path.Combine(root, "lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				} catch (IOException) {
					Thread.Sleep(1);
				}
			}
		}

		internal static LobbyRecord lobby(ulong id)
		{
			if (!_cache.TryGetValue(id, out var lobby)) {
				lobby = SteamAPI.readJson<LobbyRecord>(lobbyPath(id));
				_cache[id] = lobby;
			}
			return lobby;
		}

		internal static LobbyRecord fresh(ulong id)
		{
			_cache.Remove(id);
			return lobby(id);
		}

		internal static void forgetCache() { _cache.Clear(); }

		internal static IEnumerable<ulong> lobbyIds()
		{
			string dir = Path.GetDirectoryName(lobbyPath(0));
			if (!Directory.Exists(dir)) {
				return Enumerable.Empty<ulong>();
			}
			return Directory.GetFiles(dir, "*.json")
				.Select(f => ulong.TryParse(Path.GetFileNameWithoutExtension(f), out ulong id) ? id : 0)
				.Where(id => id != 0);
		}

		/// <summary>
		/// Writes a lobby (under the lock); one left without members is deleted.
		/// </summary>
		internal static void save(LobbyRecord lobby)
		{
			if (lobby.members.Count == 0) {
				File.Delete(lobbyPath(lobby.id));
				_cache[lobby.id] = null;
			} else {
				SteamAPI.writeJson(lobbyPath(lobby.id), lobby);
				_cache[lobby.id] = lobby;
			}
		}

		internal static void removeMember(LobbyRecord lobby, ulong user)
		{
			lobby.members.Remove(user);
			if (lobby.owner == user && lobby.members.Count > 0) {
				lobby.owner = lobby.members[0];
			}
		}

		/// <summary>
		/// Drops the members whose process has ended (under the lock); null when none is left.
		/// </summary>
		internal static LobbyRecord prune(LobbyRecord lobby)
		{
			if (lobby == null) {
				return null;
			}
			var gone = lobby.members.Where(m => !running(user(m))).ToList();
			if (gone.Count > 0) {
				gone.ForEach(m => removeMember(lobby, m));
				save(lobby);
			}
			return lobby.members.Count > 0 ? lobby : null;
		}

		private static bool running(UserRecord user)
		{
			if (user == null) {
				return false;
			}
			if (user.pid == Environment.ProcessId) {
				return true;
			}
			try {
				using (var process = Process.GetProcessById(user.pid)) {
					return !process.HasExited;
				}
			} catch (ArgumentException) {
				return false;
			} catch (InvalidOperationException) {
				return false;
			}
		}

		//---------------------------------------------------------
		internal static UserRecord user(ulong id)
		{
			return SteamAPI.readJson<UserRecord>(userPath(id));
		}

		/// <summary>
		/// Records the user's name and port; a user starting anew is in no lobby, so an earlier
		/// run's memberships go.
		/// </summary>
		internal static void registerUser(ulong id, string name, int port)
		{
			using (lockAll()) {
				SteamAPI.writeJson(userPath(id), new UserRecord { id = id, name = name, port = port, pid = Environment.ProcessId });
				foreach (ulong lobbyId in lobbyIds()) {
					var lobby = fresh(lobbyId);
					if (lobby != null && lobby.members.Contains(id)) {
						removeMember(lobby, id);
						save(lobby);
					}
				}
			}
			forgetCache();
		}

		internal static void unregisterUser(ulong id)
		{
			using (lockAll()) {
				if (user(id)?.pid == Environment.ProcessId) {
					File.Delete(userPath(id));
				}
			}
		}
	}
}
