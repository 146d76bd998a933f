namespace GameTests;

using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The map editor started as its own scene and played by an input script: the Resource, New, Save
/// and Load buttons and the pallets pressed by their labels, the map's size typed in, blocks, the
/// player and an enemy placed with the mouse, undo (Z) and redo (Y), the eraser, a map saved and
/// loaded again, the classic stage and revenge cart height overwritten, a pallet tab, the pointer over
/// the UI, and Clear.
/// </summary>
public class MapEditorTests
{
	// The screen points of the top faces of cells (2,0,3), (4,0,3), (6,0,3) of a new 10x10 map, of
	// (8,0,3) from frame 43 (the camera draws back after New), and of (20,-1,20), outside it (the
	// base collider below the map).
	const string CELL_2_3 = "1122.9 654.2", CELL_4_3 = "1285.8 654.2", CELL_6_3 = "1448.7 654.2", CELL_8_3 = "1553.0 644.0", OUTSIDE = "1632.8 747.9";
	// The screen point of the top face of cell (7,0,0), under the UI panel (the screen's right column).
	const string CELL_7_0 = "1827.1 591.5";
	static readonly string[] NEW_MAP = { "10 press ResourceButton", "12 fill _xSize = 10", "12 fill _zSize = 10", "13 press NewButton" };

	//--------------------------------------------------
	// helpers
	//--------------------------------------------------
	/// <summary>A left click at a screen point.</summary>
	static string[] click(int frame, string point) { return new[] { $"{frame} mouse {point}", $"{frame} Mouse0 down", $"{frame + 2} Mouse0 up" }; }

	/// <summary>A key pressed and let go.</summary>
	static string[] key(int frame, string k) { return new[] { $"{frame} {k} down", $"{frame + 2} {k} up" }; }

	/// <summary>Runs the scene for some frames with the map file and the editor's resource file set; returns its map.</summary>
	static EditorMapController run(string mapFile, int frames, params string[][] input)
	{
		Directory.SetCurrentDirectory(Directory.GetParent(GameHost.dataDir()).FullName);
		Environment.SetEnvironmentVariable("GAME_MAP_EDITOR_FILE", mapFile);
		Environment.SetEnvironmentVariable("GAME_MAP_EDITOR_RESOURCE_FILE", "data/map_editor/map_res_editor_01.json");
		HostRun.run("--scene MapEditorScene --frames " + frames, input.SelectMany(l => l).ToArray());
		return UnityEngine.Object.FindObjectOfType<MapEditorScene>().mapController;
	}

	/// <summary>The placed objects above the floor: cell and pallet id.</summary>
	static string placed(EditorMapController c)
	{
		return string.Join(" ", c.getAllIndex().Where(i => i.y > 0 && c.getMapObjectInfo(i).isParent).Select(i => $"({i.x},{i.y},{i.z}){c.getMapObjectInfo(i).palletId}"));
	}

	//--------------------------------------------------
	// tests
	//--------------------------------------------------
	[Fact]
	public void blocksThePlayerAndAnEnemyArePlacedUndoneRedoneSavedAndLoaded()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_01.json");
		string[][] input = { NEW_MAP, new[] { "15 press HARD_A_1" }, click(16, CELL_2_3), click(20, CELL_4_3),
			new[] { "24 press プレイヤー" }, click(25, CELL_6_3), key(29, "Z"), key(33, "Y"),
			new[] { "37 press _eraserToggle" }, click(38, OUTSIDE), new[] { "42 press エネミー" }, click(43, CELL_8_3), new[] { "47 press SaveButton" } };
		string all = "(2,1,3)HARD_A_1 (4,1,3)HARD_A_1 (6,1,3)PLAYER (8,1,3)ENEMY";

		Assert.Equal("(2,1,3)HARD_A_1 (4,1,3)HARD_A_1", placed(run(mapFile, 32, input)));
		// the eraser outside the map took nothing: the floor's 100 cells and the 8 that the four take
		var c = run(mapFile, 50, input);
		Assert.Equal(all, placed(c));
		Assert.Equal(108, c.getAllIndex().Length);
		Assert.Contains("\"enemy_walk\"", File.ReadAllText(mapFile));

		c = run(mapFile, 15, new[] { "10 press ResourceButton", "12 press LoadButton" });
		Assert.Equal(all, placed(c));
		Assert.Equal(108, c.getAllIndex().Length);
	}

	[Fact]
	public void theEraserRemovesTheClickedBlockAndUndoPutsItBack()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_02.json");
		string[][] input = { NEW_MAP, new[] { "15 press _eraserToggle" }, click(16, CELL_2_3), key(20, "Z") };
		var c = run(mapFile, 19, input);
		Assert.Equal(99, c.getAllIndex().Length);
		Assert.False(c.isExistIndex(2, 0, 3));
		Assert.Equal(100, run(mapFile, 23, input).getAllIndex().Length);
	}

	[Fact]
	public void aNewMapOfASizeTypedEmptyTakesTheFloorAway()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_03.json");
		string[][] input = { NEW_MAP, new[] { "15 fill _zSize = ", "16 press NewButton" } };
		Assert.Equal(100, run(mapFile, 15, input).getAllIndex().Length);
		Assert.Empty(run(mapFile, 18, input).getAllIndex());
	}

	[Fact]
	public void theClassicStageAndTheRevengeCartHeightSetAreOverwrittenAndLoaded()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_04.json");
		run(mapFile, 20, NEW_MAP, new[] { "15 press SaveButton", "16 press _classicStageToggle", "16 fill _revengeCartIndexY = 5", "17 press OverWriteButton" });
		var c = run(mapFile, 15, new[] { "10 press ResourceButton", "12 press LoadButton" });
		Assert.True(c.isClassic);
		Assert.Equal(5, c.revengeCartIndexY);
	}

	[Fact]
	public void aClickOverTheUIOrAfterAPalletTabPlacesNothingAndClearEmptiesTheMap()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_05.json");
		string[][] input = { NEW_MAP, new[] { "15 press HARD_A_1" }, click(16, CELL_7_0), click(20, CELL_2_3),
			new[] { "24 press UnitTab" }, click(25, CELL_4_3), new[] { "29 press ClearButton" } };
		Assert.Equal("(2,1,3)HARD_A_1", placed(run(mapFile, 29, input)));
		Assert.Empty(run(mapFile, 31, input).getAllIndex());
	}
}
