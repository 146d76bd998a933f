namespace GameTests;

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

public class GpScratchTests
{
	readonly ITestOutputHelper _out;
	public GpScratchTests(ITestOutputHelper o) { _out = o; }

	static string path(GameObject g) { if (g == null) return "null"; string s = g.name; for (var t = g.transform.parent; t != null; t = t.parent) s = t.name + "/" + s; return s; }

	[Fact]
	public void explore()
	{
		HostRun.newSaveFolder();
		var lines = System.IO.File.ReadAllLines("/tmp/gpw/explore.txt");
		int frames = int.Parse(lines[0]);
		var input = lines.Skip(1).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split(' ')).ToList();
		string log = HostRun.run("--frames 1");
		var sw = new System.IO.StringWriter(); var old = Console.Out; Console.SetOut(sw);
		int disp = Animator.StringToHash("NetworkReadyPanelDisplay");
		string lastState = "";
		try {
			for (int f = 1; f < frames; ++f) {
				foreach (var a in input.Where(a => int.Parse(a[0]) == f)) { Enum.TryParse(a[1], out KeyCode k); Input.setKey(k, a[2] == "down"); }
				// EMULATION (not in repo): the panel controller's transition to the display state.
				foreach (var p in UnityEngine.Object.FindObjectsOfType<PanelButtonSelector>()) {
					var an = p.animator; if (an != null && an.isActiveAndEnabled && an.GetBool("IsActive") && an.GetCurrentAnimatorStateInfo(0).shortNameHash != disp) an.Play("NetworkReadyPanelDisplay");
				}
				EngineRuntime.step();
				var es = EventSystem.current;
				string st = "sel=" + path(es?.currentSelectedGameObject) + " in=" + es?.currentInputModule?.enabled + " panels=" + string.Join(",", UnityEngine.Object.FindObjectsOfType<PanelButtonSelector>().Where(p => p.isOpen).Select(p => p.GetType().Name + ":" + p.fsm.curStateIndex));
				if (st != lastState) { Console.WriteLine(f + " " + st); lastState = st; }
			}
		} finally { Console.SetOut(old); }
		_out.WriteLine(string.Join("\n", sw.ToString().Split('\n').Where(l => !l.Contains("[Log] [Sound]")).Take(300)));
	}
}
