namespace GameTests;

using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static GameTests.HostRun;

/// <summary>
/// Local play by input, its set-up screen reached by name from the main menu: the top menu, rules
/// and stage, and the room's creation and search, which this build's network answers with its error state.
/// </summary>
public class LocalNetTests
{
	/// <summary>
	/// To the main menu; then local play by its scene name, as the main menu's multiplay selection
	/// no longer offers it; then any key on the recommended-controller notice. What was printed.
	/// </summary>
	static string toLocalTop()
	{
		HostRun.newSaveFolder();
		string log = HostRun.run("--frames 650", press(300, "Z", 480, "Z", 540, "Z"));
		Object.FindObjectOfType<MainMenuScene>().moveToLocalBattle();
		log += untilSceneLoads(300);
		keys(150, KeyCode.Z);
		return log;
	}

	/// <summary>Each key pressed for 2 frames after that many frames.</summary>
	static void keys(int frames, params KeyCode[] keys)
	{
		foreach (KeyCode key in keys) {
			for (int i = 0; i < frames; ++i) {
				EngineRuntime.step();
			}
			Input.setKey(key, true);
			EngineRuntime.step();
			EngineRuntime.step();
			Input.setKey(key, false);
		}
	}

	static string[] scenes(string log)
	{
		return Regex.Matches(log, @"\[Scene\] load (\S+)").Select(m => m.Groups[1].Value).ToArray();
	}

	/// <summary>The name of the current state of the scene's _fsm.</summary>
	static string sceneState()
	{
		object fsm = typeof(LocalNetReadyScene).GetField("_fsm", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Object.FindObjectOfType<LocalNetReadyScene>());
		var states = (System.Collections.IList)typeof(FsmSystem).GetField("_states", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fsm);
		return ((IFsmState)states[((FsmSystem)fsm).curStateIndex]).name;
	}

	static string[] openDialogs()
	{
		return Object.FindObjectsOfType<Dialog>().Where(d => d.isOpen).Select(d => d.name).OrderBy(n => n).ToArray();
	}

	/// <summary>Runs frames until the next scene has loaded; returns what they printed.</summary>
	static string untilSceneLoads(int max)
	{
		var old = System.Console.Out;
		var sw = new System.IO.StringWriter();
		System.Console.SetOut(sw);
		try {
			for (int i = 0; i < max && !sw.ToString().Contains("[Scene] load"); ++i) {
				EngineRuntime.step();
			}
		}
		finally {
			System.Console.SetOut(old);
		}
		return sw.ToString();
	}

	/// <summary>A press and release, then the frames it takes to settle.</summary>
	static void tap(KeyCode key)
	{
		Input.setKey(key, true);
		EngineRuntime.step();
		EngineRuntime.step();
		Input.setKey(key, false);
		for (int i = 0; i < 15; ++i) {
			EngineRuntime.step();
		}
	}

	//---------------------------------------------------------
	[Fact]
	public void creatingARoomShowsTheConnectingDialogThenTheNetworkErrorLeadsBackToTheMainMenu()
	{
		// Create room, the rules as they are, the first stage.
		string log = toLocalTop();
		keys(58, KeyCode.Z, KeyCode.Z, KeyCode.Z);
		Assert.Equal(new[] { "Entry", "Title", "MainMenu", "LocalNetReady" }, scenes(log));
		// The error has no type to show: no error notice, only the connecting dialog stays up.
		Assert.Equal("error", sceneState());
		Assert.Equal(NetworkManager.ERROR_TYPE.NONE, SingletonBaseWithGameObject<NetworkManager>.getInstance().showErrorApplet());
		Assert.Equal(new[] { "_connectingDialog" }, openDialogs());
		// And the scene ends the network and fades back to the main menu.
		Assert.Contains("[Scene] load MainMenu", untilSceneLoads(120));
		Assert.True(SingletonBaseWithGameObject<NetworkManager>.getInstance().isInit);
	}

	[Fact]
	public void searchingWithNoNumberSaysNoRoomAndOkGoesToTheTopWithANumberTheErrorLeadsBackToTheMainMenu()
	{
		// Search room, search with the number left empty.
		toLocalTop();
		keys(58, KeyCode.DownArrow);
		keys(18, KeyCode.Z);
		keys(28, KeyCode.DownArrow);
		keys(18, KeyCode.Z);
		Assert.Equal(new[] { "_roomNotFoundDialog" }, openDialogs());
		Assert.Equal("OK", EventSystem.current.currentSelectedGameObject.name);

		// OK: back on the top menu. Then search room, the number 0 from the keys, search.
		tap(KeyCode.Z);
		Assert.Equal("localTop", sceneState());
		Assert.Empty(openDialogs());
		foreach (KeyCode k in new[] { KeyCode.DownArrow, KeyCode.Z, KeyCode.Z, KeyCode.Z, KeyCode.X, KeyCode.Z }) {
			tap(k);
		}
		Assert.Equal(new[] { "_processingDialog" }, openDialogs());
		Assert.Contains("[Scene] load MainMenu", untilSceneLoads(120));
	}
}
