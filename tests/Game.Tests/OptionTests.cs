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

	static T field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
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
		// The end of the screen's opening animation turns the menu input back on.
		Object.FindObjectOfType<OptionScene>().enableUIInput();
		return Object.FindObjectOfType<OptionUI>();
	}

	[Fact]
	public void aChangedVolumeAndLanguageAreSavedAndInForceOnTheNextStart()
	{
		string dir = HostRun.newSaveFolder();
		OptionUI ui = openOptions();

		// The volume slider, moved with the pad as far as it goes and past its end.
		Slider bgm = field<OptionUI.SettingsMenus>(ui, "_settingsMenus").bgmSlider;
		EventSystem.current.SetSelectedGameObject(bgm.gameObject);
		for (int i = 0; i < 4; ++i) {
			Input.setKey(KeyCode.LeftArrow, true);
			steps(2);
			Input.setKey(KeyCode.LeftArrow, false);
			steps(2);
			ui.onChangeBgmVolume(bgm);
		}
		Assert.Equal(0.5f, SoundManager.getInstance().getMasterVolume("BGM"), 3);

		// Leaving saves the volume and goes back where the screen was opened from.
		ui.movePreviousScene();
		steps(120);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
		using (var json = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "system.json")))) {
			Assert.Equal(0.5, json.RootElement.GetProperty("bgmVolume").GetDouble(), 3);
		}

		// Back in, the language chosen and confirmed: saved at once, then the game restarts.
		GameSceneManager.getInstance().moveScene("Option_Steam", SceneTransition.TransitionType.FADE);
		steps(120);
		Object.FindObjectOfType<OptionScene>().changeLanguage(LocaleManager.LANGUAGE.JA);
		steps(120);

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
}
