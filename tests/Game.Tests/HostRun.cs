[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GameTests;

using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Runs the program as the host does, in this process: a fresh engine, its own save folder, and
/// what it printed.
/// </summary>
public static class HostRun
{
	static bool _prepared;
	/// <summary>The game's static fields and their values before the first run.</summary>
	static System.Collections.Generic.List<(System.Reflection.FieldInfo field, object value)> _statics;

	/// <summary>
	/// The game's managers start anew, as in a new process.
	/// </summary>
	static void resetSingletons()
	{
		foreach (var t in typeof(CryptoUtility).Assembly.GetTypes()) {
			var b = t.BaseType;
			if (b != null && b.IsGenericType && !t.IsGenericType
				&& (b.GetGenericTypeDefinition() == typeof(SingletonBase<>) || b.GetGenericTypeDefinition() == typeof(SingletonBaseWithGameObject<>))) {
				b.GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			}
		}
	}

	/// <summary>
	/// The game's static fields back to their values before the first run (an array as a copy of
	/// it), as in a new process: a buffer or a shuffled table that a run left is not the next one's.
	/// </summary>
	static void resetStatics()
	{
		if (_statics == null) {
			_statics = new();
			foreach (var t in typeof(CryptoUtility).Assembly.GetTypes()) {
				if (t.ContainsGenericParameters) {
					continue;
				}
				foreach (var f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly)) {
					if (!f.IsLiteral && !f.IsInitOnly) {
						_statics.Add((f, (f.GetValue(null) as Array)?.Clone() ?? f.GetValue(null)));
					}
				}
			}
			return;
		}
		foreach (var (field, value) in _statics) {
			field.SetValue(null, (value as Array)?.Clone() ?? value);
		}
	}

	/// <summary>
	/// A new save folder for the next runs.
	/// </summary>
	public static string newSaveFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_PATH", dir);
		return dir;
	}

	/// <summary>An input script of a press and release (2 frames later) of each key at its frame: FRAME, KEY, ...</summary>
	public static string[] press(params object[] frameKeys)
	{
		var lines = new System.Collections.Generic.List<string>();
		for (int i = 0; i < frameKeys.Length; i += 2) {
			lines.Add((int)frameKeys[i] + " " + frameKeys[i + 1] + " down");
			lines.Add(((int)frameKeys[i] + 2) + " " + frameKeys[i + 1] + " up");
		}
		return lines.ToArray();
	}

	/// <summary>
	/// Runs the host with these arguments from a fresh engine (keeping the save folder) and
	/// returns what it printed. An input script is given as its lines.
	/// </summary>
	public static string run(string args, params string[] input)
	{
		if (!_prepared) {
			if (Environment.GetEnvironmentVariable("GAME_PERSISTENT_PATH") == null) {
				newSaveFolder();
			}
			GameHost.prepare();
			_prepared = true;
		}
		EngineRuntime.reset();
		resetSingletons();
		resetStatics();
		var argv = new System.Collections.Generic.List<string>(args.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		if (input.Length > 0) {
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, input);
			argv.Add("--input");
			argv.Add(file);
		}
		var old = Console.Out;
		var sw = new StringWriter();
		Console.SetOut(sw);
		try {
			GameHost.run(GameHost.parse(argv.ToArray()));
		}
		finally {
			Console.SetOut(old);
		}
		return sw.ToString();
	}
}
