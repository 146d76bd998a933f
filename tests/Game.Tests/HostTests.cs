namespace GameTests;

using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The host runs a first-commit script as its scene, through the frame loop, fed by the input script.
/// </summary>
public class HostTests
{
	[Fact]
	public void aSceneScriptRunsFramesDrivenByTheInputScript()
	{
		string log = HostRun.run("--scene PlayerNameTest --frames 30", "0 UpArrow down", "10 UpArrow up");
		Assert.Contains("[Scene] load PlayerNameTest", log);
		var scene = Object.FindObjectOfType<PlayerNameTest>();
		var target = (GameObject)typeof(PlayerNameTest).GetField("_target", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene);
		// Held for frames 0 to 9: ten steps of 0.2 forward, then it stands.
		Assert.Equal(2.0f, target.transform.position.z, 3);
	}
}
