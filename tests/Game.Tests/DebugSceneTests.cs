/*
 * Runs the game's test and debug scenes through HostRun.run, which takes a scene name, a frame
 * count and scripted input events, and checks either the screen text it returns or the state of
 * the scene's objects. Scene objects are found with FindObjectOfType and their private fields are
 * read through the field helper. Some tests go on stepping EngineRuntime by hand after the run,
 * setting keys on Input between steps. The last test runs an outside program through ConsoleCmd.
 */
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
	/// <summary>
	/// Reads a private instance field declared on the object's own type; fields declared only on a
	/// base class are not found, so GetValue is called on null and throws.
	/// </summary>
	static T field<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}

	[Fact]
	public void inputTestShowsTheHeldStickAndThePressedButtons()
	{
		// Up is held from the first frame and X goes down at frame 9, so both still count on the
		// frame the screen is printed.
		string screen = HostRun.run("--scene InputTest --frames 10 --screen", "0 UpArrow down", "9 X down");
		// The held Up arrow reads as a stick at (0, 1).
		Assert.Contains("panel:   hv : (0.0, 1.0)", screen);
		Assert.Contains("panel:   ev : BTL_PUNCH_BOMB,UI_UP,UI_CANCEL,UI_ANY,", screen);
	}

	[Fact]
	public void ono3DUITestSceneStepsBothAnimatorsOnSubmit()
	{
		// Z goes down on frame 1 of the 3, so the submit is handled before the run ends.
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
		// The field is selected only after one frame has run with it in the scene.
		EngineRuntime.step();
		EventSystem.current.SetSelectedGameObject(go);
		text.onSelected();
		// Each key is held for one step and released for one, so each counts as a single press: 9
		// steps up to 10, the second Up stays at the maxValue of 10, and Z submits.
		foreach (var key in new[] { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Z }) {
			Input.setKey(key, true);
			EngineRuntime.step();
			Input.setKey(key, false);
			EngineRuntime.step();
		}
		Assert.Equal("10", text.text);
		Assert.Equal("10", changed);
		Assert.Equal(Color.black, text.color);
		// After the submit the selection has moved from the field to its parent.
		Assert.Same(parent, EventSystem.current.currentSelectedGameObject);
	}

	[Fact]
	public void enemyTestSpawnsThePickedEnemyAndItsMenusDriveItsAnimator()
	{
		// The menus are the Reset and those of the parameters that the enemy's controller has (Dead).
		string screen = HostRun.run("--scene EnemyTest --frames 80 --screen", "30 press enemy_walk", "60 press Dead");
		// The panels print in this order: the enemy button, then Reset, then Dead.
		Assert.Contains("panel: enemy_walk\npanel: Reset\npanel: Dead\n", screen);
		var test = UnityEngine.Object.FindObjectOfType<EnemyTest>();
		Assert.NotNull(test.transform.Find("Enemy/model_enemy_walk(Clone)"));
		Assert.True(field<Enemy>(test, "_enemy").anim.GetCurrentAnimatorStateInfo(0).IsName("Death"));

		// The same run again, with Reset pressed at frame 90, after Dead has put the enemy into
		// Death.
		HostRun.run("--scene EnemyTest --frames 120", "30 press enemy_walk", "60 press Dead", "90 press Reset");
		test = UnityEngine.Object.FindObjectOfType<EnemyTest>();
		Assert.True(field<Enemy>(test, "_enemy").anim.GetCurrentAnimatorStateInfo(0).IsName("idle"));
	}

	[Fact]
	public void shakeTestShakesItsObjectOnXAndDiesDownOverEachCycle()
	{
		HostRun.run("--scene ShakeTest --frames 45");
		// Three quarters into the cycle: sin(pi / 2), less the decay's 0.5 * 0.75.
		Assert.Equal(0.625f, UnityEngine.Object.FindObjectOfType<ShakeTest>().transform.position.x, 3);
	}

	[Fact]
	public void exampleWheelControllerSpinsTheWheelWhileUpIsHeldAndShowsTheSpin()
	{
		HostRun.run("--scene ExampleWheelController --frames 30", "0 UpArrow down");
		var wheel = UnityEngine.Object.FindObjectOfType<ExampleWheelController>();
		Assert.Equal(-30f, wheel.GetComponent<Rigidbody>().angularVelocity.x, 3);
		Assert.Equal(0.25f, wheel.motionVectorRenderer.material.GetFloat("_MotionAmount"));
	}

	[Fact]
	public void indicatorTestMarksTheTargetThatTheStickSteppedTo()
	{
		// Up is held from frame 2 to 4, which moves the mark one step, from the first of the three
		// targets to the middle one.
		HostRun.run("--scene IndicatorTest --frames 6", "2 UpArrow down", "4 UpArrow up");
		var targets = field<RectTransform[]>(UnityEngine.Object.FindObjectOfType<IndicatorTest>(), "_targetObject");
		var sprites = System.Array.ConvertAll(targets, t => t.GetComponent<UnityEngine.UI.Image>().sprite.name);
		Assert.Equal(new[] { "top_starback_004", "top_star_004", "top_starback_004" }, sprites);
	}

	[Fact]
	public void playerNameTestKeepsThePlateOverTheTargetAndOnScreen()
	{
		HostRun.run("--scene PlayerNameTest --frames 10", "0 UpArrow down");
		var test = UnityEngine.Object.FindObjectOfType<PlayerNameTest>();
		var target = field<GameObject>(test, "_target").transform.position;
		Assert.Equal(2f, target.z, 3);
		// At the start the plate sits at the target's height on screen.
		Assert.Equal(Camera.main.WorldToScreenPoint(target).y, field<RectTransform>(test, "_namePlateTransform").position.y, 3);
		// Another 200 frames carry the target far ahead.
		for (int i = 0; i < 200; ++i) {
			EngineRuntime.step();
		}
		// Far ahead the target leaves the top of the view; the plate stays half its height below.
		Assert.Equal(new Vector3(960f, 1060f, field<RectTransform>(test, "_namePlateTransform").position.z), field<RectTransform>(test, "_namePlateTransform").position);
	}

	[Fact]
	public void quasi3DSoundTestPlaysTheSourceInViewOfItsCameraThatTheWheelZoomsAndTheOneOutOfViewSilent()
	{
		// The zoom axis is held at 0.1 from frame 10 to 13, which leaves the camera's targetLength
		// at 4. Both sounds are pressed on frame 20.
		HostRun.run("--scene Quasi3DSoundTest --frames 30", "10 axis TOOL_CAMERA_ZOOM 0.1", "13 axis TOOL_CAMERA_ZOOM 0", "20 press SE_btl_u", "20 press SE_btl_yuka");
		Assert.Equal(4f, field<IsometricViewCamera>(UnityEngine.Object.FindObjectOfType<Quasi3DSoundTest>(), "_iCamera").targetLength, 3);
		// Keyed by clip name, with -1 marking a source that is not playing. ToDictionary throws if
		// two sources share a clip name.
		var playing = System.Linq.Enumerable.ToDictionary(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.clip.name, s => s.isPlaying ? s.volume : -1f);
		// The loops play, the near one at the master volume, the one 40 to the side of the view at none.
		Assert.Equal(2, playing.Count);
		Assert.Equal(SoundManager.DEFAULT_MASTER_VOLUME, playing["SE_btl_u"], 3);
		Assert.Equal(0f, playing["SE_btl_yuka"], 3);
	}

	[Fact]
	public void animationEventTestSwitchesTheModelsPartsOnItsClipsEvents()
	{
		HostRun.run("--scene AnimationEventTest --frames 30");
		// The test scene's model is instantiated under it as a clone.
		var model = UnityEngine.Object.FindObjectOfType<AnimationEventTest>().transform.Find("EventTestModel(Clone)");
		Assert.False(model.Find("Weapon").gameObject.activeSelf);
		Assert.True(model.Find("HitBox").gameObject.activeSelf);
		// The next 40 frames run the clip past its events and back to Idle.
		for (int i = 0; i < 40; ++i) {
			EngineRuntime.step();
		}
		Assert.True(model.Find("Weapon").gameObject.activeSelf);
		Assert.False(model.Find("HitBox").gameObject.activeSelf);
		Assert.True(model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Idle"));
	}

	[Fact]
	public void batchRenderingEffectTestPlaysAnEffectWhereAClickHitsTheGround()
	{
		// The first click, at the screen's centre, hits the ground. The second is on frames 24 to
		// 26.
		string screen = HostRun.run("--scene BatchRenderingEffectTest --frames 30 --screen", "10 mouse 960 540", "20 Mouse0 down", "22 Mouse0 up", "24 mouse 960 1070", "24 Mouse0 down", "26 Mouse0 up");
		// The second click is above the horizon: it hits nothing.
		Assert.Contains("panel: Particles : 1 / 1000", screen);
	}

	[Fact]
	public void batchRenderingScenesFillTheirShapesAndPoints()
	{
		HostRun.run("--scene ParticleBatchRenderingTest --frames 2");
		var mesh = field<Mesh>(UnityEngine.Object.FindObjectOfType<ParticleBatchRenderingTest>(), "_mesh");
		// One vertex a point: a 255 by 255 grid, whose far corner is (254, 0, 254).
		Assert.Equal(255 * 255, mesh.vertexCount);
		Assert.Equal(new Vector3(254f, 0f, 254f), mesh.bounds.max);
		// W is pressed twice and Q once, each for one frame, and the test then finds 99 shapes,
		// the same count in the renderer and in the scene's handle list.
		HostRun.run("--scene InstancingRenderingTest --frames 10", "2 W down", "3 W up", "4 W down", "5 W up", "6 Q down", "7 Q up");
		var test = UnityEngine.Object.FindObjectOfType<InstancingRenderingTest>();
		Assert.Equal(99, field<System.Collections.Generic.List<IHandle>>(test, "_shapeIds").Count);
		Assert.Equal(99, field<int>(UnityEngine.Object.FindObjectOfType<MeshBatchingRenderer>(), "_shapeCount"));
	}

	[Fact]
	public void unconvertedEffectTestListsTheEffectsOfItsPackAndTogglesThem()
	{
		// The 25 effects of the battles' common pack.
		string screen = HostRun.run("--scene UnconvertedEffectTest --frames 10 --screen");
		// The labels drawn in that run, one for each effect; they are read before the next run.
		string[] effects = System.Linq.Enumerable.ToArray(GUI.drawnLabels);
		Assert.Equal(25, effects.Length);
		Assert.Contains("panel: eff_exp000\n", screen);
		// One press event for each effect, all on frame 10, so every toggle is selected.
		HostRun.run("--scene UnconvertedEffectTest --frames 12", System.Array.ConvertAll(effects, e => "10 press " + e));
		Assert.True(field<GUILayoutUtils.ToggleList<Effect>>(UnityEngine.Object.FindObjectOfType<UnconvertedEffectTest>(), "_effects").isSelectedAll);
	}

	[Fact]
	public void consoleCmdRunsAProgramAndReturnsWhatItPrinted()
	{
		string output;
		// echo prints its argument followed by a newline, and that newline stays in the output.
		Assert.True(ConsoleCmd.calc(out output, "/bin/echo", "hello"));
		Assert.Equal("hello\n", output);
		// An empty program name makes calc return false and leaves the output empty.
		Assert.False(ConsoleCmd.calc(out output, "", "hello"));
		Assert.Equal(string.Empty, output);
	}
}
