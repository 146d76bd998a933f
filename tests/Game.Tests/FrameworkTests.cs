/*
 * Tests the order in which FsmSystem runs its states' entry, exec and exit callbacks, using states
 * that write each call into a shared log.
 */
namespace GameTests;

using System.Collections.Generic;
using Xunit;

/// <summary>
/// The state machine that scenes and units run.
/// </summary>
public class FrameworkTests
{
	/// <summary>
	/// Each callback logs the state's name and its phase; exec returns the given action, END by
	/// default.
	/// </summary>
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
		// next() only requests the change: the state stays "a" until the following execute exits
		// it and enters "b".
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
		// State "a" passes null entry and exit callbacks and logs nothing, so only "b" appears.
		fsm.init(new FsmState("a", null, f => { f.next(); return FsmSystem.ACTION.CONTINUE; }), state("b", log));
		fsm.execute();
		Assert.Equal(new[] { "b.entry", "b.exec" }, log);
	}
}
