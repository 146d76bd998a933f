namespace GameTests;

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The state machine that scenes and units run, and the input module that drives the menus.
/// </summary>
public class FrameworkTests
{
	static FsmState state(string name, List<string> log, FsmSystem.ACTION action = FsmSystem.ACTION.END)
	{
		return new FsmState(name, f => log.Add(name + ".entry"), f => { log.Add(name + ".exec"); return action; }, f => log.Add(name + ".exit"));
	}

	[Fact]
	public void theStateMachineEntersOnceExecutesEachFrameAndExitsOnChange()
	{
		var log = new List<string>();
		var fsm = new FsmSystem();
		fsm.init(state("a", log), state("b", log), state("c", log));
		fsm.execute();
		fsm.execute();
		fsm.next();
		Assert.True(fsm.isState("a"));
		fsm.execute();
		fsm.setState("a");
		fsm.execute();
		Assert.Equal(new[] { "a.entry", "a.exec", "a.exec", "a.exit", "b.entry", "b.exec", "b.exit", "a.entry", "a.exec" }, log);
		Assert.True(fsm.isState("a"));
	}

	[Fact]
	public void continueRunsTheNewStateInTheSameCall()
	{
		var log = new List<string>();
		var fsm = new FsmSystem();
		fsm.init(new FsmState("a", null, f => { f.next(); return FsmSystem.ACTION.CONTINUE; }), state("b", log));
		fsm.execute();
		Assert.Equal(new[] { "b.entry", "b.exec" }, log);
	}

	[Fact]
	public void aHeldKeyMovesTheSelectionOnceAndAPressSubmitsOnce()
	{
		HostRun.run("--scene PlayerNameTest --frames 1");
		var upper = new GameObject("upper", typeof(RectTransform), typeof(Button));
		var lower = new GameObject("lower", typeof(RectTransform), typeof(Button));
		lower.transform.position = new Vector3(0, -100, 0);
		int clicks = 0;
		lower.GetComponent<Button>().onClick.AddListener(() => ++clicks);
		EventSystem.current.SetSelectedGameObject(upper);
		Input.setKey(KeyCode.DownArrow, true);
		for (int i = 0; i < 20; ++i) {
			EngineRuntime.step();
		}
		Input.setKey(KeyCode.DownArrow, false);
		EngineRuntime.step();
		Assert.Same(lower, EventSystem.current.currentSelectedGameObject);
		Input.setKey(KeyCode.Z, true);
		for (int i = 0; i < 10; ++i) {
			EngineRuntime.step();
		}
		Assert.Equal(1, clicks);
	}
}
