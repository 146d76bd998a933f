namespace GameTests;

using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The option screen: its controls change the kept settings, leaving saves them, and the next
/// start has them in force.
/// </summary>
public class OptionTests
{
	static void steps(int n)
	{
		for (int i = 0; i < n; ++i) {
			EngineRuntime.step();
		}
	}

	/// <summary>
	/// From Entry to the title, then the move that the main menu's option button makes.
	/// </summary>
	static OptionUI openOptions()
	{
		HostRun.run("--frames 400");
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
		GameSceneManager.getInstance().moveScene("Option_Steam", SceneTransition.TransitionType.FADE);
		steps(120);
		Assert.Equal("Option_Steam", SceneManager.GetActiveScene().name);
		return Object.FindObjectOfType<OptionUI>();
	}

	/// <summary>
	/// Each key pressed at its frame and let go two frames later.
	/// </summary>
	static string[] presses(params (int frame, string key)[] keys)
	{
		var lines = new System.Collections.Generic.List<string>();
		foreach (var (frame, key) in keys) {
			lines.Add(frame + " " + key + " down");
			lines.Add((frame + 2) + " " + key + " up");
		}
		return lines.ToArray();
	}

	[Fact]
	public void aChangedVolumeAndLanguageAreSavedAndInForceOnTheNextStart()
	{
		string dir = HostRun.newSaveFolder();
		string log = HostRun.run("--frames 1700", presses(
			// To the main menu, then its option button.
			(300, "Z"), (480, "Z"), (540, "Z"), (660, "DownArrow"), (690, "DownArrow"), (720, "DownArrow"), (750, "Z"),
			// The settings; the music volume (0.9) moved past its top end, where it stays, then
			// five steps down; its dialog closed and the screen left, which saves the volume.
			(900, "Z"), (910, "RightArrow"), (920, "RightArrow"), (930, "RightArrow"),
			(940, "LeftArrow"), (950, "LeftArrow"), (960, "LeftArrow"), (970, "LeftArrow"), (980, "LeftArrow"),
			(990, "X"), (1020, "X"),
			// Back in from the main menu: the language, one to the left of English, confirmed.
			// It is saved at once, then the game restarts.
			(1180, "DownArrow"), (1210, "DownArrow"), (1240, "DownArrow"), (1270, "Z"),
			(1420, "DownArrow"), (1450, "Z"), (1480, "LeftArrow"), (1510, "Z"), (1540, "Z")));
		Assert.Contains("[Scene] load Option_Steam\n[Log] [Scene] load MainMenu\n[Log] [Scene] load Option_Steam\n[Log] [Scene] load Reset", log.Replace("\r", ""));
		using (var json = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "system.json")))) {
			Assert.Equal(0.5, json.RootElement.GetProperty("bgmVolume").GetDouble(), 3);
			Assert.Equal((int)LocaleManager.LANGUAGE.JA, json.RootElement.GetProperty("language").GetInt32());
		}

		// The next start reads both back from the save file.
		HostRun.run("--frames 400");
		Assert.Equal((byte)LocaleManager.LANGUAGE.JA, SaveDataManager.getInstance().systemData.language);
		Assert.Equal("ja", LocaleManager.getLanguageCode());
		Assert.Equal(0.5f, SoundManager.getInstance().getMasterVolume("BGM"), 3);
	}

	[Fact]
	public void aStepSliderStopsAtItsEnds()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 1");
		var go = new GameObject("step", typeof(Slider), typeof(OptionStepSlider));
		var step = go.GetComponent<OptionStepSlider>();
		typeof(OptionStepSlider).GetField("_target", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(step, go.GetComponent<Slider>());
		var right = new AxisEventData(null) { moveDir = MoveDirection.Right };
		var left = new AxisEventData(null) { moveDir = MoveDirection.Left };
		// Six steps, starting at step 3: two moves reach the end, the third stays there.
		for (int i = 0; i < 3; ++i) {
			step.OnMove(right);
		}
		Assert.Equal(5, step.currentStep);
		Assert.Equal(1f, step.currentValue, 3);
		for (int i = 0; i < 7; ++i) {
			step.OnMove(left);
		}
		Assert.Equal(0, step.currentStep);
		Assert.Equal(0f, step.currentValue, 3);
	}

	[Fact]
	public void unchangedSettingsLeaveWithoutSaving()
	{
		string dir = HostRun.newSaveFolder();
		OptionUI ui = openOptions();
		File.Delete(Path.Combine(dir, "system.json"));
		ui.movePreviousScene();
		steps(120);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
		Assert.False(File.Exists(Path.Combine(dir, "system.json")));
	}

	[Fact]
	public void aChangedResolutionAloneIsSaved()
	{
		string dir = HostRun.newSaveFolder();
		OptionUI ui = openOptions();
		File.Delete(Path.Combine(dir, "system.json"));
		// The 1920x1080 screen is entry 2; 1600x900 is entry 1.
		Object.FindObjectOfType<OptionScene>().envResolutionSetting = 1;
		ui.movePreviousScene();
		steps(120);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
		Assert.True(File.Exists(Path.Combine(dir, "system.json")));
		Assert.Equal(1, SaveDataManager.getInstance().systemData.getSteamSettingAt(1));
	}
}
