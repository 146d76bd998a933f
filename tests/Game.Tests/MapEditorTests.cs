namespace GameTests;

using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The map editor started as its own scene and played by an input script: the Resource, New, Save
/// and Load buttons and the pallets pressed by their labels, the map's size typed in, blocks (a
/// random soft block among them), the player, an enemy, an area and a camera target placed with the
/// mouse, undo (Z) and redo (Y), the eraser, the inspector's edits of the clicked object, a map
/// saved and loaded again, a statue chosen and placed, the map's shape data output, the classic
/// stage and revenge cart height overwritten, a pallet tab, the pointer over the UI, and Clear; the
/// gimmick and conveyor pallets, a move floor's route, a shaft block and an enemy gate set in the
/// inspector.
/// </summary>
public class MapEditorTests
{
	// The screen points of the top faces of cells (2,0,3), (4,0,3), (6,0,3) of a new 10x10 map, of
	// (8,0,3) from frame 43 (the camera draws back after New), and of (20,-1,20), outside it (the
	// base collider below the map).
	const string CELL_2_3 = "1122.9 654.2", CELL_4_3 = "1285.8 654.2", CELL_6_3 = "1448.7 654.2", CELL_8_3 = "1553.0 644.0", OUTSIDE = "1632.8 747.9";
	// The same cells (2,0,3), (4,0,3), (6,0,3) from frame 60, when the camera has drawn back.
	const string BACK_2_3 = "1107.5 643.5", BACK_4_3 = "1255.0 643.5", BACK_6_3 = "1402.6 643.5";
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
	public void theInspectorSetsAnItemBoxAndASoftBlockARandomSoftBlockIsPlacedAndTheMapKeepsThemAfterLoad()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_04.json");
		// the soft block, the item box and a random soft block are placed, the eraser switched on
		// and off again leaves the brush, and the soft block is clicked while the item box is selected
		string[][] input = { NEW_MAP, new[] { "15 press SOFT_BLOCK_1" }, click(16, CELL_2_3), new[] { "20 press アイテムボックス" }, click(21, CELL_4_3),
			new[] { "25 press ランダム1.0ブロック" }, click(26, CELL_6_3), new[] { "30 press _eraserToggle", "32 press _eraserToggle" }, click(34, CELL_4_3),
			new[] { "38 fill ITEM_SELECTOR = BOMB_UP" }, click(40, CELL_2_3), new[] { "44 press DISP_SCOPE_BY_RIDDEN", "44 press ITEM_EXCLUDE", "44 fill ITEM_SELECTOR = FIRE_UP", "46 press SaveButton" } };
		run(mapFile, 49, input);
		// the soft block's inspector shows its item and ITEM_EXCLUDE
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Toggle>(), t => t.name == "ITEM_EXCLUDE" && t.gameObject.activeInHierarchy && t.isOn);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Dropdown>(), d => d.name == "ITEM_SELECTOR" && d.gameObject.activeInHierarchy && d.value == 1);

		var c = run(mapFile, 15, new[] { "10 press ResourceButton", "12 press LoadButton" });
		Assert.Equal("(2,1,3)SOFT_BLOCK_A_1 (4,1,3)ITEM_BOX (6,1,3)RANDOM_SOFT_BLOCK_1", placed(c));
		Assert.Equal(ItemTypedef.TYPE.BOMB_UP, c.getMapObjectInfo(4, 1, 3).itemType);
		Assert.Equal(ItemTypedef.TYPE.FIRE_UP, c.getMapObjectInfo(2, 1, 3).itemType);
		Assert.True(c.getMapObjectInfo(2, 1, 3).mapObjParams.isDispScopeByRidden);
		Assert.True(c.getMapObjectInfo(2, 1, 3).mapObjParams.isItemExclude);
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
	public void aSoftBlockErasedAndUndoneComesBackWithItsItemAndFlag()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_02.json");
		string[][] input = { NEW_MAP, new[] { "15 press SOFT_BLOCK_1" }, click(16, CELL_2_3), new[] { "20 press _eraserToggle", "22 press _eraserToggle" },
			click(24, CELL_2_3), new[] { "28 fill ITEM_SELECTOR = FIRE_UP", "28 press ITEM_EXCLUDE", "30 press _eraserToggle" }, click(32, CELL_2_3), key(36, "Z") };
		Assert.Equal("", placed(run(mapFile, 35, input)));
		var c = run(mapFile, 40, input);
		Assert.Equal("(2,1,3)SOFT_BLOCK_A_1", placed(c));
		Assert.Equal(ItemTypedef.TYPE.FIRE_UP, c.getMapObjectInfo(2, 1, 3).itemType);
		Assert.True(c.getMapObjectInfo(2, 1, 3).mapObjParams.isItemExclude);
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
	public void aStatueChosenInItsSelectorIsPlacedSavedAndLoaded()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_05.json");
		string[][] input = { NEW_MAP, new[] { "15 fill StatueSelector0 = statue_b", "16 press STATUE_SLOT_0" }, click(17, CELL_2_3), new[] { "21 press SaveButton" } };
		Assert.Equal("(2,1,3)STATUE_0", placed(run(mapFile, 23, input)));
		Assert.Contains("\"statue_b\"", File.ReadAllText(mapFile));

		// statue_b's shape takes 5 cells; the selector shows it again
		var c = run(mapFile, 15, new[] { "10 press ResourceButton", "12 press LoadButton" });
		Assert.Equal("(2,1,3)STATUE_0", placed(c));
		Assert.Equal(105, c.getAllIndex().Length);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Dropdown>(), d => d.name == "StatueSelector0" && d.value == 1);
	}

	[Fact]
	public void theShapeDataOfAMapIsReadBackAsAStatuesShape()
	{
		string shapeFile = Path.Combine(HostRun.newSaveFolder(), "statue_c_shape.json");
		run(shapeFile, 22, NEW_MAP, new[] { "15 press HARD_A_1" }, click(16, CELL_2_3), new[] { "20 press OutputShapeDataButton" });

		// a statue of the statue data names the file as its shape, an asset of the same bundle
		var zip = new MemoryStream();
		using (var bundle = new ZipArchive(zip, ZipArchiveMode.Create, true)) {
			using (var w = new StreamWriter(bundle.CreateEntry("StatueDataTable.json").Open())) { w.Write("{\"_statueDatas\": [{\"statueName\": \"statue_c\", \"blockShapeData\": \"statue_c_shape\"}]}"); }
			bundle.CreateEntryFromFile(shapeFile, "statue_c_shape.json");
		}
		var shape = AssetBundle.LoadFromMemory(zip.ToArray()).LoadAsset<StatueDataTable>("StatueDataTable").statueDatas[0].blockShapeData.shapeDatas;
		var cells = from x in Enumerable.Range(0, shape.Length) from y in Enumerable.Range(0, shape[x].length) from z in Enumerable.Range(0, shape[x][y].length) where shape[x][y][z] select new IntVector3(x, y, z);

		// the 10x10 floor and the block's two cells
		Assert.Equal("10 3 10", $"{shape.Length} {shape[0].length} {shape[0][0].length}");
		Assert.Equal(102, cells.Count());
		Assert.Equal(new[] { new IntVector3(2, 1, 3), new IntVector3(2, 2, 3) }, cells.Where(i => i.y > 0));
	}

	[Fact]
	public void areasAndCameraTargetsArePlacedSetInTheInspectorSavedAndLoaded()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_06.json");
		// a target and two areas of a cell; the eraser switched on and off leaves the brush; the
		// target is put in the first area, the second area made an escort goal
		string[][] input = { NEW_MAP, new[] { "60 press カメラ対象" }, click(61, BACK_6_3), new[] { "65 press エリア" }, click(66, BACK_2_3), click(70, BACK_2_3),
			click(74, BACK_4_3), click(78, BACK_4_3), new[] { "82 press _eraserToggle", "84 press _eraserToggle" }, click(86, BACK_6_3),
			new[] { "90 fill CAM_TARGET_AREA_01 = フレッシュグリーン" }, click(92, BACK_4_3), new[] { "96 fill AREA_TYPE = ESCORT_TARGET_GOAL", "98 press SaveButton" } };
		run(mapFile, 101, input);

		var c = run(mapFile, 15, new[] { "10 press ResourceButton", "12 press LoadButton" });
		Assert.Equal(new IntVector3(2, 0, 3), c.getArea(0).pivot);
		Assert.Equal(new IntVector3(4, 0, 3), c.getArea(1).pivot);
		Assert.Equal(MapEditorArea.TYPE.ESCORT_TARGET_GOAL, c.getArea(1).type);
		Assert.Equal(new IntVector3(6, 0, 3), c.getCamTarget(0).mapIndex);
		Assert.Equal(0, c.getCamTarget(0).getArea(0));
	}

	[Fact]
	public void theClassicStageAndTheRevengeCartHeightSetAreOverwrittenAndLoaded()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_07.json");
		run(mapFile, 20, NEW_MAP, new[] { "15 press SaveButton", "16 press _classicStageToggle", "16 fill _revengeCartIndexY = 5", "17 press OverWriteButton" });
		var c = run(mapFile, 15, new[] { "10 press ResourceButton", "12 press LoadButton" });
		Assert.True(c.isClassic);
		Assert.Equal(5, c.revengeCartIndexY);
	}

	[Fact]
	public void aClickOverTheUIOrAfterAPalletTabPlacesNothingAndClearEmptiesTheMap()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_08.json");
		string[][] input = { NEW_MAP, new[] { "15 press HARD_A_1" }, click(16, CELL_7_0), click(20, CELL_2_3),
			new[] { "24 press UnitTab" }, click(25, CELL_4_3), new[] { "29 press ClearButton" } };
		Assert.Equal("(2,1,3)HARD_A_1", placed(run(mapFile, 29, input)));
		Assert.Empty(run(mapFile, 31, input).getAllIndex());
	}

	[Fact]
	public void gimmicksArePlacedSetInTheInspectorSavedAndLoaded()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_09.json");
		// a move floor, a shaft block, and an enemy gate put on a hard block; the move floor's first
		// route goes 3 along Z, its next 2 along X; the shaft extends; the gate sends enemy_walk every 5 s
		string[][] input = { NEW_MAP, new[] { "60 press GimmickTab", "61 press MOVE_FLOOR" }, click(62, BACK_2_3), new[] { "66 press SHAFT_BLOCK_HORIZONTAL_A" }, click(67, BACK_4_3),
			new[] { "71 press BlockTab", "72 press HARD_A_1" }, click(73, BACK_6_3), new[] { "77 press GimmickTab", "78 press ENEMY_GATE_A_0_5" }, click(79, BACK_6_3),
			new[] { "83 press _eraserToggle", "85 press _eraserToggle" }, click(87, BACK_2_3),
			new[] { "91 fill MOVE_FLOOR_ROUTE_DIR_SELECTOR = Z", "92 fill MOVE_FLOOR_ROUTE_MOVEMENT_INPUT = 3", "93 press MOVE_FLOOR_ROUTE_NEXT", "94 fill MOVE_FLOOR_ROUTE_MOVEMENT_INPUT = 2" },
			click(95, BACK_4_3), new[] { "99 press SHAFT_EXTEND" }, click(101, BACK_6_3), new[] { "105 fill ENEMY_GATE_INTERVAL = 5", "106 fill ENEMY_GATE_KIND = enemy_walk", "108 press SaveButton" } };
		run(mapFile, 110, input);
		// the pallets offer every gimmick and conveyor of the resource types (an attach gimmick by its 0.5 key)
		var shown = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Select(t => t.text);
		Assert.Empty(MapResourceData.MAP_RESOURCE_TYPE_TABLE.SkipWhile(k => k != "SLOPE").Where(k => !k.EndsWith("_1")).Except(shown));

		var c = run(mapFile, 15, new[] { "10 press ResourceButton", "12 press LoadButton" });
		Assert.Equal("(2,1,3)MOVE_FLOOR (4,1,3)SHAFT_BLOCK_HORIZONTAL_A (6,1,3)ENEMY_GATE_A", placed(c));
		Assert.Equal("Z 3, X 2", string.Join(", ", c.getMapObjectInfo(2, 1, 3).mapObjParams.moveFloorRoutes.Select(r => $"{r.dir} {r.movement}")));
		Assert.True(c.getMapObjectInfo(4, 1, 3).mapObjParams.isShaftExtend);
		var gate = c.getMapObjectInfo(6, 1, 3).mapObjParams;
		Assert.Equal("enemy_walk 5", $"{gate.enemyGateEnemyName} {gate.enemyGateSpawnInterval}");
	}

	[Fact]
	public void twoAreasErasedAndTheLastEraseUndoneAndRedoneLeaveNoArea()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_10.json");
		// two areas of a cell; the eraser takes both; the undo rebuilds the second in the first's
		// slot, and the redo takes that rebuilt area away again
		string[][] input = { NEW_MAP, new[] { "60 press エリア" }, click(61, BACK_2_3), click(65, BACK_2_3), click(69, BACK_4_3), click(73, BACK_4_3),
			new[] { "77 press _eraserToggle" }, click(78, BACK_2_3), click(82, BACK_4_3), key(86, "Z"), key(90, "Y") };
		var c = run(mapFile, 89, input);
		Assert.NotNull(c.getArea(0));
		c = run(mapFile, 93, input);
		Assert.Null(c.getArea(0));
		Assert.Null(c.getArea(1));
	}

	[Fact]
	public void aBossOnTheMapsTopRowIsRefusedAndOneARowLowerIsPlaced()
	{
		string mapFile = Path.Combine(HostRun.newSaveFolder(), "map_10.json");
		run(mapFile, 15, NEW_MAP);
		var scene = UnityEngine.Object.FindObjectOfType<MapEditorScene>();
		// the boss takes two cells upward, so on the top row its upper cell would be outside the map
		Assert.Null(scene.addMapObject(new IntVector3(2, MapDef.MAX_SIZE.y - 1, 3), MapEditorUI.PALLET_ID.BOSS));
		Assert.NotNull(scene.addMapObject(new IntVector3(2, MapDef.MAX_SIZE.y - 2, 3), MapEditorUI.PALLET_ID.BOSS));
	}
}
