namespace GameTests;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The map editor started as its own scene: blocks and units placed with the mouse, undo and redo,
/// the eraser, and a map saved and loaded again. The scene's wiring that the scene file holds in
/// the real program (the main camera, the pallet prefab, the menu buttons) is the game's own
/// (MapEditorScene.Layout.cs, MapEditorUI.Layout.cs).
/// </summary>
public class MapEditorTests
{
	const BindingFlags F = BindingFlags.NonPublic | BindingFlags.Instance;
	static object get(object o, string f) { return o.GetType().GetField(f, F).GetValue(o); }

	//--------------------------------------------------
	// helpers
	//--------------------------------------------------
	static void steps(int n) { for (int i = 0; i < n; ++i) { EngineRuntime.step(); } }
	static void press(KeyCode k) { Input.setKey(k, true); EngineRuntime.step(); Input.setKey(k, false); EngineRuntime.step(); }

	/// <summary>Selects the control and presses the pad's A button (submit).</summary>
	static void submit(Component c) { EventSystem.current.SetSelectedGameObject(c.gameObject); press(KeyCode.Joystick1Button0); }

	/// <summary>A left click at the screen point of the middle of a cell's top face.</summary>
	static void click(int x, int y, int z)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(MapUtility.indexToPos(new IntVector3(x, y + 1, z)));
		Input.setMousePosition(p.x, p.y);
		press(KeyCode.Mouse0);
	}

	static Toggle pallet(MapEditorUI ui, string group, string name)
	{
		return ((ToggleGroup)get(ui, group)).GetComponentsInChildren<Toggle>().First(t => t.GetComponentInChildren<Text>().text == name);
	}

	/// <summary>The placed objects above the floor: cell and pallet id.</summary>
	static string placed(EditorMapController c)
	{
		return string.Join(" ", c.getAllIndex().Where(i => i.y > 0 && c.getMapObjectInfo(i).isParent).Select(i => $"({i.x},{i.y},{i.z}){c.getMapObjectInfo(i).palletId}"));
	}

	/// <summary>
	/// Runs the scene with a map file and the editor's resource file set (the scene wires itself)
	/// and presses the resource button; returns the scene, the UI and the New, Save and Load buttons.
	/// </summary>
	static (MapEditorScene, MapEditorUI, Button[]) start(string mapFile)
	{
		string root = Directory.GetParent(GameHost.dataDir()).FullName;
		Directory.SetCurrentDirectory(root);
		Environment.SetEnvironmentVariable("GAME_MAP_EDITOR_FILE", mapFile);
		Environment.SetEnvironmentVariable("GAME_MAP_EDITOR_RESOURCE_FILE", "data/map_editor/map_res_editor_01.json");
		HostRun.run("--scene MapEditorScene --frames 1");
		var scene = UnityEngine.Object.FindObjectOfType<MapEditorScene>();
		var ui = (MapEditorUI)get(scene, "_mapEditorUI");
		Button[] buttons = new[] { "ResourceButton", "NewButton", "SaveButton", "LoadButton" }.Select(n => ui.transform.Find(n).GetComponent<Button>()).ToArray();
		steps(10);
		submit(buttons[0]);
		return (scene, ui, buttons.Skip(1).ToArray());
	}

	//--------------------------------------------------
	// tests
	//--------------------------------------------------
	[Fact]
	public void blocksAndAUnitArePlacedWithTheMouseUndoneRedoneSavedAndLoaded()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_01.json");
		var (scene, ui, buttons) = start(mapFile);
		((InputField)get(ui, "_xSize")).text = "10";
		((InputField)get(ui, "_zSize")).text = "10";
		submit(buttons[0]);
		var c = scene.mapController;
		Assert.Equal(100, c.getAllIndex().Length);

		submit(pallet(ui, "_palletToggleGroup", "HARD_A_1"));
		click(2, 0, 3);
		click(4, 0, 3);
		submit(pallet(ui, "_unitToggleGroup", (string)typeof(MapEditorUI).GetField("PLAYER_PALLET_NAME", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)));
		click(6, 0, 3);
		string all = "(2,1,3)HARD_A_1 (4,1,3)HARD_A_1 (6,1,3)PLAYER";
		Assert.Equal(all, placed(c));

		press(KeyCode.Z);
		Assert.Equal("(2,1,3)HARD_A_1 (4,1,3)HARD_A_1", placed(c));
		press(KeyCode.Y);
		Assert.Equal(all, placed(c));

		// the eraser on a cell with no floor hits only the base collider below the map
		int count = c.getAllIndex().Length;
		submit((Toggle)get(ui, "_eraserToggle"));
		click(20, -1, 20);
		Assert.Equal(count, c.getAllIndex().Length);

		submit(buttons[1]);
		Assert.True(File.Exists(mapFile));

		(scene, ui, buttons) = start(mapFile);
		submit(buttons[2]);
		Assert.Equal(all, placed(scene.mapController));
		Assert.Equal(count, scene.mapController.getAllIndex().Length);
	}

	[Fact]
	public void theEraserRemovesTheClickedBlockAndUndoPutsItBack()
	{
		var (scene, ui, buttons) = start(Path.Combine(HostRun.newSaveFolder(), "map_02.json"));
		((InputField)get(ui, "_xSize")).text = "4";
		((InputField)get(ui, "_zSize")).text = "4";
		submit(buttons[0]);
		var c = scene.mapController;
		submit((Toggle)get(ui, "_eraserToggle"));
		click(1, 0, 1);
		Assert.Equal(15, c.getAllIndex().Length);
		Assert.False(c.isExistIndex(1, 0, 1));
		press(KeyCode.Z);
		Assert.Equal(16, c.getAllIndex().Length);
	}

	[Fact]
	public void loadWithoutAMapFileKeepsTheEditorEmpty()
	{
		var (scene, ui, buttons) = start(Path.Combine(HostRun.newSaveFolder(), "none.json"));
		submit(buttons[2]);
		Assert.Empty(scene.mapController.getAllIndex());
	}
}
