using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The short program that does the engine's part: packs data/ into bundles as the engine's build
/// would, maps each scene name to its root script, loads the first scene and runs frames, feeding
/// the input script.
/// </summary>
public static class GameHost
{
	//---------------------------------------------------------
	/// <summary>
	/// The options of one run.
	/// </summary>
	public class Options
	{
		public string scene = "Entry";
		public int frames = -1;
		public string input;
		public bool screen;
	}

	//---------------------------------------------------------
	/// <summary>
	/// Reads the command line: [--scene NAME] [--frames N] [--input FILE] [--screen].
	/// </summary>
	public static Options parse(string[] args)
	{
		var o = new Options();
		for (int i = 0; i < args.Length; ++i) {
			switch (args[i]) {
			case "--scene":		o.scene = args[++i]; break;
			case "--frames":	o.frames = int.Parse(args[++i]); break;
			case "--input":		o.input = args[++i]; break;
			case "--screen":	o.screen = true; break;
			default: throw new ArgumentException("unknown option " + args[i]);
			}
		}
		return o;
	}

	//---------------------------------------------------------
	/// <summary>
	/// The folder data/ of the checkout, found from the program's folder, the current one or the
	/// shell's upwards.
	/// </summary>
	public static string dataDir()
	{
		foreach (string start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory, Environment.GetEnvironmentVariable("PWD") ?? "/" }) {
			for (var d = new DirectoryInfo(start); d != null; d = d.Parent) {
				string p = Path.Combine(d.FullName, "data");
				if (Directory.Exists(p) && File.Exists(Path.Combine(d.FullName, "Game.sln"))) {
					return p;
				}
			}
		}
		throw new DirectoryNotFoundException("data/ not found above " + AppContext.BaseDirectory);
	}

	//---------------------------------------------------------
	/// <summary>
	/// Sets the engine's folders (unless the environment names them), packs the data and maps
	/// the scenes. Called once a process.
	/// </summary>
	public static void prepare()
	{
		string baseDir = AppContext.BaseDirectory;
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_STREAMING_PATH"))) {
			Environment.SetEnvironmentVariable("GAME_STREAMING_PATH", Path.Combine(baseDir, "StreamingAssets"));
		}
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_PERSISTENT_PATH"))) {
			Environment.SetEnvironmentVariable("GAME_PERSISTENT_PATH", Path.Combine(baseDir, "save"));
		}
		// The game's build reads InAppAssets/steam/ (manifest "steam"); its tool scenes read
		// InAppAssets/ (manifest "InAppAssets").
		string assets = Path.Combine(Environment.GetEnvironmentVariable("GAME_STREAMING_PATH"), "InAppAssets");
		packData(dataDir(), Path.Combine(assets, "steam"), "steam");
		packData(dataDir(), assets, "InAppAssets");
		registerScenes();
		// The scenes that bundles carry (a file NAME.unity) hold art alone: they load empty.
		foreach (var f in Directory.GetFiles(dataDir(), "*.unity", SearchOption.AllDirectories)) {
			EngineRuntime.registerScene(Path.GetFileNameWithoutExtension(f), null);
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// Packs each bundle folder of data/ (a folder that holds files) into a zip of its assets,
	/// encrypted with the game's own CryptoUtility under its path, and writes the manifest bundle
	/// of that name that lists them all.
	/// </summary>
	public static void packData(string dataDir, string outDir, string manifestName)
	{
		var bundles = new List<string>();
		foreach (var dir in Directory.GetDirectories(dataDir, "*", SearchOption.AllDirectories).Prepend(dataDir)) {
			if (Directory.GetFiles(dir).Length == 0 || isInsideBundle(dataDir, dir)) {
				continue;
			}
			string name = Path.GetRelativePath(dataDir, dir).Replace('\\', '/');
			bundles.Add(name);
			var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
				.ToDictionary(f => Path.GetRelativePath(dir, f).Replace('\\', '/'), File.ReadAllBytes);
			writeBundle(Path.Combine(outDir, name), files);
		}
		var manifest = new StringBuilder("{\"bundles\":{");
		manifest.Append(string.Join(",", bundles.Select(b => "\"" + b + "\":[]")));
		manifest.Append("}}");
		writeBundle(Path.Combine(outDir, manifestName), new Dictionary<string, byte[]> {
			{ "AssetBundleManifest.json", Encoding.UTF8.GetBytes(manifest.ToString()) } });
	}

	// A folder inside a bundle folder belongs to that bundle.
	static bool isInsideBundle(string dataDir, string dir)
	{
		for (var d = Directory.GetParent(dir); d != null && d.FullName.Length > dataDir.TrimEnd('/').Length; d = d.Parent) {
			if (d.GetFiles().Length > 0) {
				return true;
			}
		}
		return false;
	}

	static void writeBundle(string path, Dictionary<string, byte[]> files)
	{
		var ms = new MemoryStream();
		using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
			foreach (var kv in files) {
				using var s = zip.CreateEntry(kv.Key).Open();
				s.Write(kv.Value, 0, kv.Value.Length);
			}
		}
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, CryptoUtility.Crypto(path, ms.ToArray(), true));
	}

	//---------------------------------------------------------
	/// <summary>
	/// Maps each scene name of SceneNames to its root script (NAME + "Scene", a suffix after "_"
	/// dropped when no such script exists), and every root script's own class name to itself.
	/// </summary>
	public static void registerScenes()
	{
		var game = typeof(CryptoUtility).Assembly;
		foreach (var t in game.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType)) {
			EngineRuntime.registerScene(t.Name, t);
		}
		var sceneNames = game.GetType("SceneNames");
		if (sceneNames == null) {
			return;
		}
		foreach (var f in sceneNames.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral)) {
			string name = (string)f.GetRawConstantValue();
			Type t = game.GetType(name + "Scene") ?? game.GetType(name.Split('_')[0] + "Scene");
			if (t != null) {
				EngineRuntime.registerScene(name, t);
			}
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// Makes the event system, loads the first scene and runs frames (N, or until Application.Quit), feeding the input
	/// script: "FRAME KEY down|up" (a KeyCode or a button name), "FRAME axis NAME VALUE",
	/// "FRAME mouse X Y" (the pointer on the screen),
	/// "FRAME press LABEL" (a UI button or toggle named or labelled so, else a debug panel's button),
	/// "FRAME fill LABEL = TEXT" (a UI input field named so, which ends its edit, or the option of that text of
	/// a UI dropdown named so, else a debug panel's field; TEXT may be empty).
	/// With GAME_REALTIME=1 each frame takes at least 1/60 s of wall time, so that two processes
	/// run at the same rate; GAME_REALTIME_START (Unix time in milliseconds) is when frame 0 is due,
	/// so that processes started one after another run in step (one that starts late runs without
	/// pause until it is level). Returns the number of frames run.
	/// </summary>
	public static int run(Options o)
	{
		var script = o.input == null ? new List<(int, string[])>() : readInput(o.input);
		bool realtime = Environment.GetEnvironmentVariable("GAME_REALTIME") == "1";
		var late = long.TryParse(Environment.GetEnvironmentVariable("GAME_REALTIME_START"), out long start)
			? TimeSpan.FromMilliseconds(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - start) : TimeSpan.Zero;
		var clock = System.Diagnostics.Stopwatch.StartNew();
		// The event system that each scene of the engine holds, with the game's own input module.
		var eventSystem = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(CryptoUtility).Assembly.GetType("CustomInputModule"));
		UnityEngine.Object.DontDestroyOnLoad(eventSystem);
		SceneManager.LoadScene(o.scene);
		int frame = 0;
		for (; o.frames < 0 || frame < o.frames; ++frame) {
			foreach (var (_, a) in script.Where(s => s.Item1 == frame)) {
				apply(a);
			}
			if (!EngineRuntime.step()) {
				++frame;
				break;
			}
			if (realtime) {
				var due = TimeSpan.FromSeconds((frame + 1) / 60.0) - clock.Elapsed - late;
				if (due > TimeSpan.Zero) {
					System.Threading.Thread.Sleep(due);
				}
			}
		}
		if (o.screen) {
			Console.Out.Write(screen());
		}
		return frame;
	}

	static List<(int, string[])> readInput(string path)
	{
		var list = new List<(int, string[])>();
		foreach (var raw in File.ReadAllLines(path)) {
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#")) {
				continue;
			}
			var parts = line.Split(' ', 2);
			list.Add((int.Parse(parts[0]), parts[1].Split(' ')));
		}
		return list;
	}

	static void apply(string[] a)
	{
		switch (a[0]) {
		case "press":
			string label = string.Join(" ", a.Skip(1));
			var control = findControl<UnityEngine.UI.Selectable>(label, c => c is UnityEngine.EventSystems.ISubmitHandler);
			if (control == null) {
				GUI.pressButton(label);
			}
			else {
				UnityEngine.EventSystems.ExecuteEvents.Execute(control.gameObject, new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.submitHandler);
			}
			break;
		case "fill":
			// An empty TEXT leaves "LABEL =", the line's end trimmed.
			string fill = string.Join(" ", a.Skip(1));
			var rest = (fill.EndsWith(" =") ? fill + " " : fill).Split(" = ", 2);
			string text = rest.Length > 1 ? rest[1] : "";
			var field = findControl<UnityEngine.UI.InputField>(rest[0], c => c.name == rest[0]);
			var dropdown = field == null ? findControl<UnityEngine.UI.Dropdown>(rest[0], c => c.name == rest[0]) : null;
			if (field != null) {
				field.text = text;
				field.onEndEdit.Invoke(text);
			}
			else if (dropdown != null) {
				int index = dropdown.options.FindIndex(option => option.text == text);
				dropdown.value = index >= 0 ? index : throw new ArgumentException($"no option \"{text}\" in {rest[0]}");
			}
			else {
				GUI.fillField(rest[0], text);
			}
			break;
		case "mouse":
			Input.setMousePosition(float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(a[2], System.Globalization.CultureInfo.InvariantCulture));
			break;
		case "axis":
			Input.setAxis(a[1], float.Parse(a[2], System.Globalization.CultureInfo.InvariantCulture));
			break;
		default:
			bool held = a[1] == "down";
			if (Enum.TryParse(a[0], out KeyCode key)) {
				Input.setKey(key, held);
			}
			else {
				Input.setButton(a[0], held);
			}
			break;
		}
	}

	/// <summary>
	/// The active, interactable UI control of type T named label or labelled so by its Text, that
	/// fits; selected, as the pointer's click selects it. Null when there is none.
	/// </summary>
	static T findControl<T>(string label, Func<T, bool> fits) where T : UnityEngine.UI.Selectable
	{
		var c = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(s => s.IsInteractable() && fits(s)
			&& (s.name == label || s.GetComponentInChildren<UnityEngine.UI.Text>()?.text == label));
		if (c != null) {
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(c.gameObject);
		}
		return c;
	}

	//---------------------------------------------------------
	/// <summary>
	/// What the screen would show, in words: the text of every active Text, the sprite name of
	/// every active Image, and the labels of the debug panels drawn in the last frame.
	/// </summary>
	public static string screen()
	{
		var sb = new StringBuilder("[Screen]\n");
		foreach (var t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>()) {
			if (!string.IsNullOrEmpty(t.text)) {
				sb.Append("text: ").Append(t.text).Append('\n');
			}
		}
		foreach (var i in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>()) {
			if (i.sprite != null) {
				sb.Append("image: ").Append(i.sprite.name).Append('\n');
			}
		}
		foreach (var l in GUI.drawnLabels) {
			sb.Append("panel: ").Append(l).Append('\n');
		}
		return sb.ToString();
	}
}
