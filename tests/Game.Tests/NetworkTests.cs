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

	static readonly string[] ENV = { "GAME_REALTIME", "GAME_STEAM_ID", "GAME_STEAM_NAME", "GAME_PERSISTENT_PATH", "GAME_STEAM_LOBBY_DIR" };

	//---------------------------------------------------------
	/// <summary>
	/// Runs the creating side here (user 1001) and the matching side (user 1002) as a second host
	/// process, in NetworkTestBattle, sharing a fresh lobby folder. Returns both screens.
	/// </summary>
	static (string here, string child) runPair(int frames, string[] input, int childFrames, string[] childInput)
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-net-" + Guid.NewGuid().ToString("N"));
		string lobby = Path.Combine(dir, "lobby");
		Directory.CreateDirectory(lobby);
		string childInputFile = Path.Combine(dir, "child-input.txt");
		File.WriteAllLines(childInputFile, childInput);
		var info = new ProcessStartInfo("dotnet") {
			WorkingDirectory = Path.GetDirectoryName(GameHost.dataDir()),
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--scene", "NetworkTestBattle", "--frames", childFrames.ToString(), "--input", childInputFile, "--screen" }) {
			info.ArgumentList.Add(a);
		}
		info.Environment["GAME_REALTIME"] = "1";
		info.Environment["GAME_STEAM_ID"] = "1002";
		info.Environment["GAME_STEAM_NAME"] = "bob";
		info.Environment["GAME_PERSISTENT_PATH"] = Path.Combine(dir, "save-child");
		info.Environment["GAME_STREAMING_PATH"] = Path.Combine(dir, "assets-child");
		info.Environment["GAME_STEAM_LOBBY_DIR"] = lobby;

		var saved = new Dictionary<string, string>();
		foreach (var name in ENV) {
			saved[name] = Environment.GetEnvironmentVariable(name);
		}
		Process child = null;
		try {
			Environment.SetEnvironmentVariable("GAME_REALTIME", "1");
			Environment.SetEnvironmentVariable("GAME_STEAM_ID", "1001");
			Environment.SetEnvironmentVariable("GAME_STEAM_NAME", "alice");
			Environment.SetEnvironmentVariable("GAME_PERSISTENT_PATH", Path.Combine(dir, "save"));
			Environment.SetEnvironmentVariable("GAME_STEAM_LOBBY_DIR", lobby);
			child = Process.Start(info);
			var childOut = child.StandardOutput.ReadToEndAsync();
			var childErr = child.StandardError.ReadToEndAsync();
			string here = HostRun.run("--scene NetworkTestBattle --screen --frames " + frames, input);
			bool exited = child.WaitForExit(CHILD_TIMEOUT_MS);
			Assert.True(exited, "the second process did not end in time");
			return (here, childOut.Result + childErr.Result);
		}
		finally {
			// This side leaves its room while the platform is up (the platform's shutdown comes
			// first in a reset), then the platform, before its lobby folder goes.
			UnityEngine.Object.DestroyImmediate(SingletonBaseWithGameObject<NetworkManager>.getInstance().gameObject);
			EngineRuntime.reset();
			if (child != null) {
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

	//---------------------------------------------------------
	[Fact]
	public void aRoomCreatedHereIsJoinedByASecondProcessAndEachSidesBattleInputReachesTheOther()
	{
		var (here, child) = runPair(1200,
			new[] { "1 press Start", "10 press Create", "500 press Ready", "650 press Battle", "1000 LeftArrow down" },
			1150,
			new[] { "1 press Start", "60 press Match", "420 press Ready", "600 press Battle", "850 UpArrow down" });
		foreach (var screen in new[] { here, child }) {
			Assert.Contains("panel: stations : 2", screen);
			Assert.Contains("panel: sync : True", screen);
			Assert.Contains("panel: player 0 : 0 (-1.0, 0.0)", screen);
			Assert.Contains("panel: player 1 : 0 (0.0, 1.0)", screen);
		}
		Assert.Contains("panel: host : True", here);
		Assert.Contains("panel: host : False", child);
	}

	[Fact]
	public void whenTheOtherSideEndsTheNetworkItsStationLeavesTheRoom()
	{
		var (here, child) = runPair(780,
			new[] { "1 press Start", "10 press Create", "500 press Ready" },
			650,
			new[] { "1 press Start", "60 press Match", "420 press Ready", "600 press End" });
		Assert.Contains("member change: joined=0x2 left=0x0", here);
		Assert.Contains("member change: joined=0x0 left=0x2", here);
		Assert.Contains("panel: stations : 1", here);
		Assert.Contains("panel: in room : False", child);
	}

	[Fact]
	public void aMatchWithNoRoomOpenFindsNoneAndOpensItsOwnRoom()
	{
		string lobby = Path.Combine(Path.GetTempPath(), "game-net-" + Guid.NewGuid().ToString("N"));
		string saved = Environment.GetEnvironmentVariable("GAME_STEAM_LOBBY_DIR");
		try {
			Environment.SetEnvironmentVariable("GAME_STEAM_LOBBY_DIR", lobby);
			string screen = HostRun.run("--scene NetworkTestBattle --screen --frames 60", "1 press Start", "10 press Match");
			var network = SingletonBaseWithGameObject<NetworkManager>.getInstance();
			// The platform part of the manager (a private class) counted the rooms found.
			object steam = typeof(NetworkManager).GetField("_steamworksNetwork", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(network);
			Assert.Equal(0, steam.GetType().GetMethod("getLobbyListCount").Invoke(steam, null));
			Assert.Contains("panel: in room : True\npanel: host : True\npanel: stations : 1\n", screen);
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
