namespace GameTests;

using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// The first commit's test and debug scenes, each run from the host by its root script's name.
/// </summary>
public class DebugSceneTests
{
	static T field<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}

	[Fact]
	public void inputTestShowsTheHeldStickAndThePressedButtons()
	{
		string screen = HostRun.run("--scene InputTest --frames 10 --screen", "0 UpArrow down", "9 X down");
		Assert.Contains("panel:   hv : (0.0, 1.0)", screen);
		Assert.Contains("panel:   ev : BTL_PUNCH_BOMB,UI_UP,UI_CANCEL,UI_ANY,", screen);
	}

	[Fact]
	public void saveDataTestWritesTheSaveDataAndReadsItBack()
	{
		HostRun.newSaveFolder();
		HostRun.run("--scene SaveDataTest --frames 10", "2 fill gems = 1234", "4 press Save");
		string screen = HostRun.run("--scene SaveDataTest --frames 10 --screen", "4 fill gems = 7", "6 press Load");
		Assert.Contains("panel: exists : True / True", screen);
		Assert.Contains("panel: gems\npanel: 1234\n", screen);
	}

	[Fact]
	public void ruleSettingPanelTestChangesARule()
	{
		string screen = HostRun.run("--scene RuleSettingPanelTest --frames 30 --screen", "20 press SKILL", "22 RightArrow down", "23 RightArrow up", "26 press Apply");
		Assert.Contains("panel: > True", screen);
		Assert.Contains("panel: USE_SKILL : True", screen);
	}

	[Fact]
	public void ono3DUITestSceneStepsBothAnimatorsOnSubmit()
	{
		HostRun.run("--scene Ono3DUITestScene --frames 3", "1 Z down");
		var scene = UnityEngine.Object.FindObjectOfType<Ono3DUITestScene>();
		Assert.True(field<Animator>(scene, "_cameraAnimator").GetBool("GoToNextState"));
		Assert.True(field<Animator>(scene, "_indicatorAnimator").GetBool("GoToNextState"));
	}

	[Fact]
	public void aDebugIntFieldStepsItsValueWithTheStickAndGivesBackTheSelectionOnSubmit()
	{
		HostRun.run("--scene InputTest --frames 1");
		var parent = new GameObject("parent");
		var go = new GameObject("field", typeof(RectTransform), typeof(DebugCustomInputField), typeof(DebugInputFieldInt));
		go.transform.SetParent(parent.transform);
		var text = go.GetComponent<DebugCustomInputField>();
		text.text = "9";
		string changed = null;
		text.registerCallback(s => changed = s);
		go.GetComponent<DebugInputFieldInt>().maxValue = 10;
		EngineRuntime.step();
		EventSystem.current.SetSelectedGameObject(go);
		text.onSelected();
		foreach (var key in new[] { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Z }) {
			Input.setKey(key, true);
			EngineRuntime.step();
			Input.setKey(key, false);
			EngineRuntime.step();
		}
		Assert.Equal("10", text.text);
		Assert.Equal("10", changed);
		Assert.Equal(Color.black, text.color);
		Assert.Same(parent, EventSystem.current.currentSelectedGameObject);
	}

	/// <summary>
	/// A scene root holding the script, with the serialized fields that its scene sets.
	/// </summary>
	static T scene<T>(GameObject go, params (string name, object value)[] fields) where T : MonoBehaviour
	{
		go.SetActive(false);
		var script = go.AddComponent<T>();
		foreach (var (name, value) in fields) {
			typeof(T).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(script, value);
		}
		go.SetActive(true);
		return script;
	}

	[Fact]
	public void shakeTestShakesItsObjectOnXOverEachCycle()
	{
		HostRun.run("--scene DebugNPC --frames 1");
		var shake = scene<ShakeTest>(new GameObject("ShakeTest"), ("_time", 1f), ("_shake", new Shake(1f, 1f, 0f)));
		for (int i = 0; i < 45; ++i) {
			EngineRuntime.step();
		}
		// A quarter of the way past the cycle's middle: sin(pi / 2).
		Assert.Equal(1f, shake.transform.position.x, 3);
	}

	[Fact]
	public void exampleWheelControllerSpinsTheWheelWhileUpIsHeld()
	{
		HostRun.run("--scene DebugNPC --frames 1");
		var go = new GameObject("Wheel", typeof(Rigidbody));
		var wheel = scene<ExampleWheelController>(go);
		wheel.acceleration = 60f;
		Input.setKey(KeyCode.UpArrow, true);
		for (int i = 0; i < 30; ++i) {
			EngineRuntime.step();
		}
		Assert.Equal(-30f, go.GetComponent<Rigidbody>().angularVelocity.x, 3);
	}

	[Fact]
	public void indicatorTestMarksTheTargetThatTheStickSteppedTo()
	{
		HostRun.run("--scene DebugNPC --frames 1");
		var targets = new RectTransform[3];
		for (int i = 0; i < targets.Length; ++i) {
			targets[i] = (RectTransform)new GameObject("target" + i, typeof(RectTransform), typeof(UnityEngine.UI.Image)).transform;
			targets[i].position = new Vector3(100f, 100f * i - 100f, 0f);
		}
		scene<IndicatorTest>(new GameObject("IndicatorTest", typeof(RectTransform)), ("_targetObject", targets));
		EngineRuntime.step();
		Input.setKey(KeyCode.UpArrow, true);
		EngineRuntime.step();
		Input.setKey(KeyCode.UpArrow, false);
		EngineRuntime.step();
		var sprites = System.Array.ConvertAll(targets, t => t.GetComponent<UnityEngine.UI.Image>().sprite.name);
		Assert.Equal(new[] { "top_starback_004", "top_star_004", "top_starback_004" }, sprites);
	}

	[Fact]
	public void unconvertedEffectTestListsTheEffectsUnderItsRootAndTogglesThem()
	{
		HostRun.run("--scene DebugNPC --frames 1");
		var root = new GameObject("effects");
		new GameObject("eff_a", typeof(Effect)).transform.SetParent(root.transform);
		new GameObject("eff_b", typeof(Effect)).transform.SetParent(root.transform);
		var test = scene<UnconvertedEffectTest>(new GameObject("UnconvertedEffectTest"), ("_effectRoot", root));
		EngineRuntime.step();
		Assert.Equal(new[] { "eff_a", "eff_b" }, GUI.drawnLabels);
		var effects = field<GUILayoutUtils.ToggleList<Effect>>(test, "_effects");
		GUI.pressButton("eff_a");
		GUI.pressButton("eff_b");
		EngineRuntime.step();
		Assert.True(effects.isSelectedAll);
	}

	[Fact]
	public void consoleCmdRunsAProgramAndReturnsWhatItPrinted()
	{
		string output;
		Assert.True(ConsoleCmd.calc(out output, "/bin/echo", "hello"));
		Assert.Equal("hello\n", output);
		Assert.False(ConsoleCmd.calc(out output, "", "hello"));
		Assert.Equal(string.Empty, output);
	}
}
