namespace GameTests;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Two game processes on this machine find each other's room and exchange packets through the
/// NetworkManager over the platform stand-in: a second host process plays one side, this process
/// the other, both paced to 60 frames a second of wall time.
/// </summary>
public class NetworkTests
{
	const int CHILD_TIMEOUT_MS = 60000;

	static readonly string[] ENV = { "GAME_REALTIME", "GAME_REALTIME_START", "GAME_STEAM_ID", "GAME_STEAM_NAME", "GAME_PERSISTENT_PATH", "GAME_STEAM_LOBBY_DIR" };

	//---------------------------------------------------------
	/// <summary>
	/// Runs the creating side here (user 1001) and the matching side (user 1002) as a second host
	/// process, as runStations does. Returns both screens.
	/// </summary>
	static (string here, string child) runPair(int frames, string[] input, int childFrames, string[] childInput, Action checkHere = null)
	{
		var (here, children) = runStations(frames, input, new[] { (childFrames, childInput) }, checkHere);
		return (here, children[0]);
	}

	/// <summary>
	/// Runs one side here (user 1001) and each other side (users 1002, 1003, ...) as a host process
	/// of its own, from scene Entry, each with a fresh save, sharing a fresh lobby folder;
	/// checkHere looks at this side as its run ended. Returns the screens, here and of each other
	/// process.
	/// </summary>
	static (string here, string[] children) runStations(int frames, string[] input, (int frames, string[] input)[] others, Action checkHere = null)
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-net-" + Guid.NewGuid().ToString("N"));
		string lobby = Path.Combine(dir, "lobby");
		Directory.CreateDirectory(lobby);
		// Frame 0 of every side is due now, however long each takes to start.
		string start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
		var infos = new List<ProcessStartInfo>();
		for (int i = 0; i < others.Length; ++i) {
			string childInputFile = Path.Combine(dir, "child-input" + i + ".txt");
			File.WriteAllLines(childInputFile, others[i].input);
			var info = new ProcessStartInfo("dotnet") {
				WorkingDirectory = Path.GetDirectoryName(GameHost.dataDir()),
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--frames", others[i].frames.ToString(), "--input", childInputFile, "--screen" }) {
				info.ArgumentList.Add(a);
			}
			info.Environment["GAME_REALTIME"] = "1";
			info.Environment["GAME_REALTIME_START"] = start;
			info.Environment["GAME_STEAM_ID"] = (1002 + i).ToString();
			info.Environment["GAME_STEAM_NAME"] = i == 0 ? "bob" : "bob" + (i + 1);
			info.Environment["GAME_PERSISTENT_PATH"] = Path.Combine(dir, "save-child" + i);
			info.Environment["GAME_STREAMING_PATH"] = Path.Combine(dir, "assets-child" + i);
			info.Environment["GAME_STEAM_LOBBY_DIR"] = lobby;
			infos.Add(info);
		}

		var saved = new Dictionary<string, string>();
		foreach (var name in ENV) {
			saved[name] = Environment.GetEnvironmentVariable(name);
		}
		var children = new List<(Process process, System.Threading.Tasks.Task<string> output, System.Threading.Tasks.Task<string> error)>();
		try {
			Environment.SetEnvironmentVariable("GAME_REALTIME", "1");
			Environment.SetEnvironmentVariable("GAME_REALTIME_START", start);
			Environment.SetEnvironmentVariable("GAME_STEAM_ID", "1001");
			Environment.SetEnvironmentVariable("GAME_STEAM_NAME", "alice");
			Environment.SetEnvironmentVariable("GAME_PERSISTENT_PATH", Path.Combine(dir, "save"));
			Environment.SetEnvironmentVariable("GAME_STEAM_LOBBY_DIR", lobby);
			foreach (var info in infos) {
				var child = Process.Start(info);
				children.Add((child, child.StandardOutput.ReadToEndAsync(), child.StandardError.ReadToEndAsync()));
			}
			string here = HostRun.run("--screen --frames " + frames, input);
			checkHere?.Invoke();
			var screens = new List<string>();
			foreach (var (child, output, error) in children) {
				Assert.True(child.WaitForExit(CHILD_TIMEOUT_MS), "another process did not end in time");
				screens.Add(output.Result + error.Result);
			}
			return (here, screens.ToArray());
		}
		finally {
			// This side leaves its room while the platform is up (the platform's shutdown comes
			// first in a reset), then the platform, before its lobby folder goes.
			UnityEngine.Object.DestroyImmediate(SingletonBaseWithGameObject<NetworkManager>.getInstance().gameObject);
			EngineRuntime.reset();
			foreach (var (child, _, _) in children) {
				if (!child.HasExited) {
					child.Kill(true);
					child.WaitForExit();
				}
				child.Dispose();
			}
			foreach (var kv in saved) {
				Environment.SetEnvironmentVariable(kv.Key, kv.Value);
			}
			Directory.Delete(dir, true);
		}
	}

	/// <summary>
	/// Key presses as input lines: each key down at its frame, up two frames later.
	/// </summary>
	static string[] keys(params (int frame, string key)[] presses)
	{
		var lines = new List<string>();
		foreach (var (f, k) in presses) {
			lines.Add(f + " " + k + " down");
			lines.Add((f + 2) + " " + k + " up");
		}
		return lines.ToArray();
	}

	/// <summary>
	/// From a fresh save to internet free battle's menu: the title, the main menu's multiplay,
	/// online, the policy's agree, the controller notice, then free battle.
	/// </summary>
	static readonly (int, string)[] TO_FREE_BATTLE = {
		(300, "Z"), (480, "Z"), (540, "Z"), (660, "DownArrow"), (690, "Z"), (720, "DownArrow"), (750, "DownArrow"),
		(780, "Z"), (950, "Z"), (1050, "Z"), (1150, "DownArrow"), (1180, "Z") };

	/// <summary>
	/// The room number keys typed from key 0 (left and right along the row), then OK and search.
	/// </summary>
	static (int, string)[] typeRoomNumber(int frame, string number)
	{
		var presses = new List<(int, string)>();
		int cur = 0;
		foreach (char c in number + "BO") {
			int d = c == 'B' ? 11 : c == 'O' ? -1 : c - '0';
			for (; d >= 0 && cur != d; frame += 10) {
				presses.Add((frame, d > cur ? "RightArrow" : "LeftArrow"));
				cur += d > cur ? 1 : -1;
			}
			presses.Add((frame, "Z"));
			frame += 30;
		}
		return presses.ToArray();
	}

	/// <summary>
	/// To internet free battle, then create room, room type "by number" (down twice, left), one set
	/// (down, left twice), decide, the first stage.
	/// </summary>
	static List<(int, string)> createRoomByNumber()
	{
		return new List<(int, string)>(TO_FREE_BATTLE) {
			(1240, "DownArrow"), (1270, "Z"), (1330, "DownArrow"), (1340, "DownArrow"), (1350, "LeftArrow"), (1360, "DownArrow"),
			(1370, "LeftArrow"), (1380, "LeftArrow"), (1390, "Z"), (1450, "Z") };
	}

	/// <summary>
	/// To internet free battle, then search by number, open the keys, type the number that the
	/// room gets.
	/// </summary>
	static List<(int, string)> searchRoomByNumber()
	{
		var search = new List<(int, string)>(TO_FREE_BATTLE) { (1240, "DownArrow"), (1250, "DownArrow"), (1270, "Z"), (1330, "Z") };
		search.AddRange(typeRoomNumber(1360, "299312"));
		return search;
	}

	/// <summary>
	/// In battle from this frame: to the right, a bomb, then away from it, left and up.
	/// </summary>
	static string[] bombAndGetAway(int frame)
	{
		return new[] {
			frame + " RightArrow down", (frame + 30) + " RightArrow up", (frame + 31) + " Z down", (frame + 33) + " Z up",
			(frame + 34) + " LeftArrow down", (frame + 64) + " LeftArrow up", (frame + 65) + " UpArrow down", (frame + 95) + " UpArrow up" };
	}

	//---------------------------------------------------------
	[Fact]
	public void aRoomByNumberCreatedInInternetFreeBattleIsJoinedFromTheOtherProcessAndBothPlayItToTheSameResult()
	{
		// Here: the room by number; then the character shown and the standard costume; once both
		// are fixed, to battle. In battle a bomb to the right, then away from it, left and up.
		var create = createRoomByNumber();
		create.AddRange(new[] { (2450, "Z"), (2480, "Z"), (2620, "Z") });
		var here = new List<string>(keys(create.ToArray()));
		here.AddRange(bombAndGetAway(4450));
		// There: the search by number; the notice of the room's type, the character and costume;
		// in battle a bomb where it stands.
		var search = searchRoomByNumber();
		search.AddRange(new[] { (2480, "Z"), (2510, "Z"), (2540, "Z"), (4480, "Z") });
		var (hereScreen, child) = runPair(5060, here.ToArray(), 5020, keys(search.ToArray()));
		foreach (var screen in new[] { hereScreen, child }) {
			Assert.Contains("[Scene] load InetFreeBattle", screen);
			Assert.Contains("[Scene] load InetFreeResult", screen);
			// The winner on both: the one who got away from its bomb.
			Assert.Contains("[Screen]\ntext: alice\n", screen);
		}
	}

	[Fact]
	public void aLeagueMatchOfTwoStartsAtItsTimeLimitAndBothPlayItToTheSameResult()
	{
		// Both: league, the first of the internet menu; there a little later, so that it finds the
		// room opened here. With two of four the match starts at its time limit; there a bomb where
		// it stands in each round: two sets to the one here.
		var toLeague = new List<(int, string)>(TO_FREE_BATTLE[..^2]) { (1180, "Z") };
		var there = new List<(int, string)>();
		foreach (var (f, k) in toLeague) {
			there.Add((f + 300, k));
		}
		there.AddRange(new[] { (9300, "Z"), (10100, "Z") });
		var (hereScreen, child) = runPair(10900, keys(toLeague.ToArray()), 10860, keys(there.ToArray()));
		foreach (var screen in new[] { hereScreen, child }) {
			Assert.Contains("[Scene] load InetLeagueResult", screen);
			Assert.Contains("[Screen]\ntext: alice\ntext: RESULT_RESULT_WHITE_1\n", screen);
		}
	}

	[Fact]
	public void aQuickMatchOnBothProcessesMeetsInOneSessionAndBothPlayItToTheSameResult()
	{
		// Both pick quick match, there a little later, so that it finds the session opened here;
		// the character shown, the standard costume, fixed; once both are fixed, here to battle.
		// There a bomb where it stands each second from the first set on, so in each of the three.
		var first = new List<(int, string)>(TO_FREE_BATTLE) { (1240, "Z"), (2100, "Z"), (2130, "Z"), (2160, "Z"), (2450, "Z") };
		var second = new List<(int, string)>(TO_FREE_BATTLE) { (1400, "Z"), (2100, "Z"), (2130, "Z"), (2160, "Z") };
		for (int f = 4200; f < 5700; f += 60) {
			second.Add((f, "Z"));
		}
		var (here, child) = runPair(6100, keys(first.ToArray()), 6060, keys(second.ToArray()));
		foreach (var screen in new[] { here, child }) {
			// The ready sync and each set's, each of both stations.
			Assert.Equal(4, screen.Split("syncStart stations=0x3").Length - 1);
			Assert.Contains("[Scene] load InetFreeResult", screen);
			// The winner on both: the one who stood still.
			Assert.Contains("[Screen]\ntext: alice\n", screen);
		}
	}

	[Fact]
	public void leavingTheRoomInCharacterSelectGoesBackToTheMenuAndEmptiesTheSeatOnTheOtherSide()
	{
		// Here: the room by number; once the other has joined, cancel in character select and
		// leave. There: the search by number and the notice of the room's type.
		var leave = createRoomByNumber();
		leave.AddRange(new[] { (2550, "X"), (2600, "Z") });
		var join = searchRoomByNumber();
		join.Add((2480, "Z"));
		var (_, child) = runPair(2800, keys(leave.ToArray()), 2760, keys(join.ToArray()), () => {
			Assert.False(SingletonBaseWithGameObject<NetworkManager>.getInstance().isInRoom);
			Assert.Equal("_freeTopPanel", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform.parent.name);
		});
		// There the station that left is gone and its seat empty; the room stays open for others.
		Assert.Contains("member change: joined=0x0 left=0x1", child);
		Assert.Contains("text: COMMON_PLAYER_1\ntext: bob\n", child);
	}

	[Fact]
	public void aStationThatLeftTheRoomInCharacterSelectJoinsItAgainBySearchingItsNumberAndBothPlayItToTheSameResult()
	{
		// Here: the room by number; once the other is back, the character shown and the standard
		// costume; once both are fixed, to battle. In battle a bomb to the right, then away from it.
		var create = createRoomByNumber();
		create.AddRange(new[] { (3750, "Z"), (3780, "Z"), (3920, "Z") });
		var here = new List<string>(keys(create.ToArray()));
		here.AddRange(bombAndGetAway(5750));
		// There: the search by number and the notice of the room's type; cancel in character select
		// and leave; then search by number again, the number kept. The notice shows again in the
		// room joined again; then the character and costume; in battle a bomb where it stands.
		var join = searchRoomByNumber();
		join.AddRange(new[] { (2480, "Z"), (2600, "X"), (2650, "Z"), (3000, "DownArrow"), (3010, "DownArrow"), (3030, "Z"), (3100, "DownArrow"), (3130, "Z"),
			(3780, "Z"), (3810, "Z"), (3840, "Z"), (5780, "Z") });
		var (hereScreen, child) = runPair(6360, here.ToArray(), 6320, keys(join.ToArray()));
		foreach (var screen in new[] { hereScreen, child }) {
			// Both stations start character select together twice, before the leave and after the
			// return, then the battle's frames.
			Assert.Equal(3, screen.Split("sync->synchronized").Length - 1);
			Assert.Contains("[Scene] load InetFreeBattle", screen);
			Assert.Contains("[Scene] load InetFreeResult", screen);
			// The winner on both: the one who got away from its bomb.
			Assert.Contains("[Screen]\ntext: alice\n", screen);
		}
	}

	/// <summary>
	/// From a fresh save to the grand prix internet free menu: the title's grand prix, the multiplay
	/// page, online, the policy's agree, the controller notice, then free.
	/// </summary>
	static readonly (int, string)[] TO_GP_FREE = {
		(300, "Z"), (480, "Z"), (540, "Z"), (660, "X"), (810, "Z"), (960, "DownArrow"), (990, "Z"), (1400, "Z"),
		(1430, "RightArrow"), (1460, "Z"), (1600, "Z"), (1750, "Z"), (1820, "DownArrow"), (1850, "Z") };

	[Fact]
	public void aGrandPrixRoomByNumberIsJoinedFromTheOtherProcessAndBothPlayTheMatchToTheSameResult()
	{
		// Here: create room, one controller, all players; the classic rule (right), one a team
		// (down, left twice), room type "by number" (down, left), decide, the first classic map
		// (three rounds, three lives); blue; the emblem; character, costume, head; once all are
		// fixed, to battle. At the result, past the league score to the closing choices.
		var create = new List<(int, string)>(TO_GP_FREE) {
			(1900, "DownArrow"), (1930, "Z"), (1990, "Z"), (2050, "Z"), (2100, "RightArrow"), (2110, "DownArrow"), (2120, "LeftArrow"),
			(2130, "LeftArrow"), (2140, "DownArrow"), (2150, "LeftArrow"), (2170, "Z"), (2230, "Z"), (2900, "LeftArrow"), (2920, "Z"),
			(3000, "Z"), (3100, "Z"), (3200, "Z"), (3300, "Z"), (3330, "Z"), (3450, "Z"), (3550, "Z"), (9700, "Z") };
		// There: search room, by number, the keys, the number that the room got; red; the emblem;
		// character, costume, head. In each round (from frames 4400, 6151, 7902) a bomb where it
		// stands, three times, each as soon as it is back: each round ends on its third miss.
		var search = new List<(int, string)>(TO_GP_FREE) { (1900, "DownArrow"), (1910, "DownArrow"), (1930, "Z"), (1990, "Z"), (2050, "Z") };
		search.AddRange(typeRoomNumber(2080, "299312"));
		search.AddRange(new[] { (2900, "RightArrow"), (2920, "Z"), (3100, "Z"), (3200, "Z"), (3300, "Z"), (3330, "Z"), (3450, "Z") });
		foreach (int round in new[] { 4400, 6151, 7902 }) {
			search.AddRange(new[] { (round + 30, "Z"), (round + 500, "Z"), (round + 970, "Z") });
		}
		var (hereScreen, child) = runPair(9720, keys(create.ToArray()), 9680, keys(search.ToArray()));
		foreach (var screen in new[] { hereScreen, child }) {
			Assert.Contains("[Scene] load GPInetFreeMultiBattle", screen);
			// Both stations start the battle's frames together, once a round.
			Assert.Equal(3, screen.Split("syncStart stations=0x3").Length - 1);
			// The same totals on both: blue 15 points (3 misses of red and the perfect bonus of 2,
			// a round) and no miss; red no point and 9 misses.
			Assert.Contains("text: GPBATTLE_ROUND_END\ntext: 15\ntext: 0\ntext: 0\ntext: 9\n", screen);
		}
	}

	[Fact]
	public void sixGrandPrixLeaguePlayersOfSixProcessesMeetInOneRoomAndPlayTheMatchToTheSameResult()
	{
		// Each: to the grand prix internet menu, then league, each 150 frames after the one before
		// so that no two look for a room at once: the first opens the room, the others join it.
		// The league's teams want six stations; character select runs out its time and gives each
		// a character; the drawn crystal map's two rounds run out their time.
		var stations = new List<string[]>();
		for (int i = 0; i < 6; ++i) {
			stations.Add(keys(new List<(int, string)>(TO_GP_FREE[..^2]) { (1850 + 150 * i, "Z") }.ToArray()));
		}
		var (hereScreen, children) = runStations(31000, stations[0], stations.GetRange(1, 5).ConvertAll(input => (31000, input)).ToArray());
		foreach (var screen in new List<string>(children) { hereScreen }) {
			Assert.Contains("[Scene] load GPInetLeagueMultiBattle", screen);
			// All six stations start the battle's frames together, once a round.
			Assert.Equal(2, screen.Split("syncStart stations=0x3f").Length - 1);
			// The same totals on all: no crystal and no miss on either side, a draw.
			Assert.Contains("[Screen]\ntext: GPBATTLE_ROUND_END\ntext: 0\ntext: 0\ntext: 0\ntext: 0\ntext: 0\ntext: 0\ntext: 0\ntext: GPBATTLE_CLYSTAL_TEXT\n", screen);
		}
	}

	[Fact]
	public void aGrandPrixQuickMatchOfSixProcessesFillsItsRoomAndAllPlayTheMatchToTheSameResult()
	{
		// Each: quick match, each 160 frames after the one before so that no two search at once:
		// the first opens the session, the others join it. Then the character, each one more to the
		// right than the one before, since no two of a team may fix the same; its costume and head.
		// Once all six are fixed, here to battle. The crystal map's two rounds run out their time.
		var stations = new List<string[]>();
		for (int i = 0; i < 6; ++i) {
			var presses = new List<(int, string)>(TO_GP_FREE) { (1900 + 160 * i, "Z"), (3750, "Z"), (3850, "Z"), (3950, "Z") };
			for (int r = 0; r < i; ++r) {
				presses.Add((3550 + 30 * r, "RightArrow"));
			}
			if (i == 0) {
				presses.AddRange(new[] { (4350, "Z"), (4450, "Z"), (4550, "Z") });
			}
			stations.Add(keys(presses.ToArray()));
		}
		var (hereScreen, children) = runStations(30000, stations[0], stations.GetRange(1, 5).ConvertAll(input => (30000, input)).ToArray());
		foreach (var screen in new List<string>(children) { hereScreen }) {
			Assert.Contains("[Scene] load GPInetFreeMultiBattle", screen);
			// All six stations start the battle's frames together, once a round.
			Assert.Equal(2, screen.Split("syncStart stations=0x3f").Length - 1);
			// The same totals on all: no crystal and no miss on either side, a draw.
			Assert.Contains("[Screen]\ntext: GPBATTLE_ROUND_END\ntext: 0\ntext: 0\ntext: 0\ntext: 0\ntext: 0\ntext: 0\ntext: 0\ntext: GPBATTLE_CLYSTAL_TEXT\n", screen);
		}
	}

	[Fact]
	public void aSearchByNumberWithNoRoomOpenSaysNoneWasFoundAndItsOkGoesBackToTheMenu()
	{
		string lobby = Path.Combine(Path.GetTempPath(), "game-net-" + Guid.NewGuid().ToString("N"));
		string saved = Environment.GetEnvironmentVariable("GAME_STEAM_LOBBY_DIR");
		try {
			Environment.SetEnvironmentVariable("GAME_STEAM_LOBBY_DIR", lobby);
			HostRun.newSaveFolder();
			// Before the number, the keys' OK with nothing typed gives the number field back: its Z
			// opens the keys again.
			var search = searchRoomByNumber().ConvertAll(p => p.Item1 < 1360 ? p : (p.Item1 + 200, p.Item2));
			search.AddRange(typeRoomNumber(1360, ""));
			string screen = HostRun.run("--screen --frames 2480", keys(search.ToArray()));
			// The search for the number typed opened a session of its own, found no other station in
			// it and left it.
			Assert.Contains("text: 299312\n", screen);
			Assert.Contains("text: NETWORKREADY_ROOMSEARCH_NO_ROOM\n", screen);
			var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
			Assert.Equal("_roomNotFoundDialog", selected.transform.parent.name);
			Input.setKey(KeyCode.Z, true);
			EngineRuntime.step();
			Input.setKey(KeyCode.Z, false);
			EngineRuntime.step();
			Assert.Equal("_freeTopPanel", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform.parent.name);
			UnityEngine.Object.DestroyImmediate(SingletonBaseWithGameObject<NetworkManager>.getInstance().gameObject);
			EngineRuntime.reset();
		}
		finally {
			Environment.SetEnvironmentVariable("GAME_STEAM_LOBBY_DIR", saved);
			if (Directory.Exists(lobby)) {
				Directory.Delete(lobby, true);
			}
		}
	}
}
