// Stand-in for the platform SDK's client: one local user from settings (GAME_STEAM_ID, GAME_STEAM_NAME), no friends, stats in a file, add-on content not owned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Steamworks
{
	//---------------------------------------------------------
	/// <summary>
	/// Start, stop and the callback pump. Every other call starts the client too if Init was not
	/// called yet.
	/// </summary>
	public static class SteamAPI
	{
		private const ulong DEFAULT_STEAM_ID = 76561190000000001UL;

		private static bool _up;

		internal static CSteamID userId { get; private set; }
		internal static string personaName { get; private set; }

		/// <summary>
		/// Reads the settings, opens the P2P socket and records the user in the lobby directory.
		/// </summary>
		public static bool Init()
		{
			if (_up) {
				return true;
			}
			_up = true;
			userId = new CSteamID(ulong.TryParse(setting("GAME_STEAM_ID"), out ulong id) && id != 0 ? id : DEFAULT_STEAM_ID);
			personaName = setting("GAME_STEAM_NAME") ?? "Player";
			int port = SteamNetworking.open();
			LobbyDirectory.registerUser(userId.m_SteamID, personaName, port);
			return true;
		}

		/// <summary>
		/// Leaves every lobby, closes the socket, and forgets the handlers and everything queued.
		/// </summary>
		public static void Shutdown()
		{
			if (!_up) {
				return;
			}
			SteamMatchmaking.leaveAll();
			LobbyDirectory.unregisterUser(userId.m_SteamID);
			SteamNetworking.close();
			SteamUserStats.forget();
			CallbackDispatcher.clear();
			_up = false;
		}

		/// <summary>
		/// Polls the lobbies and the socket, then delivers the queued callbacks on this thread.
		/// </summary>
		public static void RunCallbacks()
		{
			Init();
			SteamMatchmaking.poll();
			SteamNetworking.receive();
			CallbackDispatcher.run();
		}

		internal static string setting(string name)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? null : value;
		}

		//---------------------------------------------------------
		private static readonly JsonSerializerOptions _json = new JsonSerializerOptions { IncludeFields = true };

		/// <summary>
		/// Reads a JSON file; null when there is none.
		/// </summary>
		internal static T readJson<T>(string path) where T : class
		{
			try {
				return JsonSerializer.Deserialize<T>(File.ReadAllText(path), _json);
			} catch (FileNotFoundException) {
				return null;
			} catch (DirectoryNotFoundException) {
				return null;
			}
		}

		/// <summary>
		/// Writes a JSON file whole: a temporary file renamed over it, so readers see the old or the new.
		/// </summary>
		internal static void writeJson(string path, object value)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			string tmp = path + "." + Environment.ProcessId + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(value, value.GetType(), _json));
			File.Move(tmp, path, true);
		}
	}

	//---------------------------------------------------------
	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			SteamAPI.Init();
			return SteamAPI.userId;
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// The user's persona, and no friends.
	/// </summary>
	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			SteamAPI.Init();
			return SteamAPI.personaName;
		}

		/// <summary>
		/// The name that a user of this machine runs under, "[unknown]" for anyone else.
		/// </summary>
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			SteamAPI.Init();
			return LobbyDirectory.user(steamIDFriend.m_SteamID)?.name ?? "[unknown]";
		}

		public static int GetFriendCount(EFriendFlags iFriendFlags) { return 0; }

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { return CSteamID.Nil; }
	}

	//---------------------------------------------------------
	public static class SteamUtils
	{
		/// <summary>
		/// The UI language from GAME_STEAM_LANGUAGE, "english" by default.
		/// </summary>
		public static string GetSteamUILanguage()
		{
			return SteamAPI.setting("GAME_STEAM_LANGUAGE") ?? "english";
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// Add-on content: the application's DLC list is the ids that a test has named, in the order
	/// first named; none is owned unless the test's own call says so.
	/// </summary>
	public static class SteamApps
	{
		private static readonly List<uint> _dlc = new List<uint>();
		private static readonly HashSet<uint> _ownedDlc = new HashSet<uint>();

		/// <summary>
		/// For tests only: the one way to make an add-on content owned (or not again).
		/// </summary>
		public static void setDlcOwnedForTest(uint appId, bool owned)
		{
			if (!_dlc.Contains(appId)) {
				_dlc.Add(appId);
			}
			if (owned) {
				_ownedDlc.Add(appId);
			} else {
				_ownedDlc.Remove(appId);
			}
		}

		public static int GetDLCCount() { return _dlc.Count; }

		/// <summary>
		/// The DLC at an index: its id, available, and its id as its name.
		/// </summary>
		public static bool BGetDLCDataByIndex(int iDLC, out AppId_t pAppID, out bool pbAvailable, out string pchName, int cchNameBufferSize)
		{
			bool valid = iDLC >= 0 && iDLC < _dlc.Count;
			pAppID = new AppId_t(valid ? _dlc[iDLC] : 0);
			pbAvailable = valid;
			pchName = valid ? _dlc[iDLC].ToString() : "";
			if (pchName.Length >= cchNameBufferSize) {
				pchName = pchName.Substring(0, Math.Max(0, cchNameBufferSize - 1));
			}
			return valid;
		}

		public static bool BIsDlcInstalled(AppId_t appID) { return _ownedDlc.Contains(appID.m_AppId); }
	}

	//---------------------------------------------------------
	/// <summary>
	/// Stats and achievements, kept in GAME_PERSISTENT_PATH (default ./save) as
	/// user_stats_ID.json; StoreStats writes them.
	/// </summary>
	public static class SteamUserStats
	{
		private sealed class StatsFile
		{
			public SortedDictionary<string, int> stats = new SortedDictionary<string, int>();
			public SortedSet<string> achievements = new SortedSet<string>();
		}

		private static StatsFile _file;

		private static string path()
		{
			return Path.Combine(SteamAPI.setting("GAME_PERSISTENT_PATH") ?? "save", "user_stats_" + SteamUser.GetSteamID() + ".json");
		}

		private static StatsFile file()
		{
			return _file ??= SteamAPI.readJson<StatsFile>(path()) ?? new StatsFile();
		}

		public static bool SetStat(string pchName, int nData)
		{
			file().stats[pchName] = nData;
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			file().achievements.Add(pchName);
			return true;
		}

		public static bool StoreStats()
		{
			SteamAPI.writeJson(path(), file());
			return true;
		}

		internal static void forget() { _file = null; }
	}
}
