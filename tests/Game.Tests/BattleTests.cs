namespace GameTests;

using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The offline battle: from the ready screen through LocalBattle to the result and back, and the
/// rules it rests on, each played in a running battle through the game's own controllers.
/// Two fighters stand in opposite corners of the 15 x 13 map: player 1 at (1,2,1), player 2 at
/// (13,2,11). Beside player 1, (2,2,1) is free, (3,2,1) and (4,2,1) are soft blocks and (2,2,2)
/// is a hard pillar.
/// </summary>
public class BattleTests
{
	//---------------------------------------------------------
	// the whole battle
	//---------------------------------------------------------
	[Fact]
	public void aBattleFromTheReadyScreenEndsWithItsWinnerOnTheResultScreenAndReturns()
	{
		// From a fresh save through the title and the main menu's offline battle to the ready screen.
		HostRun.newSaveFolder();
		string log = HostRun.run("--frames 800", HostRun.press(300, "Z", 480, "Z", 540, "Z", 660, "DownArrow", 690, "Z", 720, "Z"));
		Assert.Contains("[Scene] load OfflineReady", log);
		var gsm = GameSceneManager.getInstance();
		var ready = UnityEngine.Object.FindObjectOfType<OfflineReadyScene>();
		// Any key closes the controller notice; rule, stage and fighters are chosen in turn.
		tap(KeyCode.Z);
		Assert.Equal("ruleSelect", state(ready));
		// One set: down past battle type, player max and NPC type to the set count, from 3 to 1.
		foreach (var key in new[] { KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.Z }) {
			tap(key);
		}
		Assert.Equal(1, gsm.param.ruleParam.getSetCount());
		Assert.Equal("stageSelect", state(ready));
		// The first stage.
		tap(KeyCode.Z);
		Assert.Equal("characterSelect", state(ready));
		Assert.Equal(BattleDef.OFFLINE_MULTI_BATTLE_DEFAULT_MAP.mapId, gsm.param.mapParam.multiMapId.mapId);
		// Player 1 takes the character shown and the standard costume; then, for the other seats,
		// a computer and two left empty.
		foreach (var key in new[] { KeyCode.Z, KeyCode.Z, KeyCode.Z, KeyCode.RightArrow, KeyCode.Z, KeyCode.RightArrow, KeyCode.Z }) {
			tap(key);
		}
		log = framesUntil(() => battleState() == "battle", 900);
		Assert.Contains("[Scene] load LocalBattle", log);
		Assert.Equal(2, gsm.param.playerCount);
		Assert.Equal(1, gsm.param.npcCount);

		// Player 1 puts a bomb and stays in its blast: the computer wins.
		press(KeyCode.Z);
		log = framesUntil(() => UnityEngine.Object.FindObjectOfType<ResultScene>() != null, 900);
		Assert.Contains("[Scene] load Result", log);
		Assert.Equal(1, gsm.param.winnerNumber);
		frames(60);
		Assert.Contains("text: " + gsm.param.multiplayParam.playerParams[1].playerName + "\n", GameHost.screen());

		// The result's choices, top to bottom: rematch, back to the set-up, back to the top.
		tap(KeyCode.DownArrow);
		press(KeyCode.Z);
		log = frames(150);
		Assert.Contains("[Scene] load OfflineReady", log);
	}

	[Fact]
	public void aBoughtMapIsOnTheSpecialTabAndPlayedWithABoughtCharacter()
	{
		// A save in which the shop's red character and special stage map were bought.
		HostRun.newSaveFolder();
		HostRun.run("--frames 400");
		var characters = CharacterDataManager.getInstance();
		var maps = MapDataManager.getInstance();
		characters.toUsableCharacter(characters.getCharacterInfo(new CharacterDataManager.CharacterID { contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN, characterId = 2 }));
		maps.toUsableMultiMap(maps.getMultiMapInfo(new MapDataManager.MultiMapID { mapContentType = MultiMapInfoTypedef.CONTENT_TYPE.BUILTIN, mapId = 2 }));
		SaveDataManager.getInstance().startSystemSave();
		frames(5);
		HostRun.run("--frames 800", HostRun.press(300, "Z", 480, "Z", 540, "Z", 660, "DownArrow", 690, "Z", 720, "Z"));
		var gsm = GameSceneManager.getInstance();
		// The notice, the rules as they are; at the stage list, tab right (W) to the special tab.
		tap(KeyCode.Z);
		tap(KeyCode.Z);
		tap(KeyCode.W);
		Assert.Contains("text: MULTIPLAY_MAP_SP_VS4_01\n", GameHost.screen());
		tap(KeyCode.Z);
		Assert.Equal(2, gsm.param.mapParam.multiMapId.mapId);
		// Player 1 steps right twice to the red character and takes it; the other seats as in
		// the battle above.
		foreach (var key in new[] { KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.Z, KeyCode.Z, KeyCode.Z, KeyCode.RightArrow, KeyCode.Z, KeyCode.RightArrow, KeyCode.Z }) {
			tap(key);
		}
		string log = framesUntil(() => battleState() == "battle", 900);
		Assert.Contains("[Scene] load env_multi_02", log);
		Assert.Equal(2, gsm.param.characterParams[0].characterId.characterId);
	}

	//---------------------------------------------------------
	// the rules
	//---------------------------------------------------------
	[Fact]
	public void fireReachesAsFarAsTheFirepowerAndStopsAtTheFirstBlock()
	{
		startBattle();
		var map = get<Map>(scene(), "map");
		Assert.Equal(2, player(0).status.firepower);
		// A bomb at (2,2,1); player 1 hides at (1,2,2), out of its lines.
		hold(KeyCode.RightArrow, 30);
		press(KeyCode.Z);
		hold(KeyCode.LeftArrow, 30);
		hold(KeyCode.UpArrow, 30);
		frames(240);
		// The soft block in reach breaks; the one behind it and the pillar stand.
		Assert.False(map.getMapElement(3, 2, 1).isExistBlock);
		Assert.True(map.getMapElement(4, 2, 1).isExistBlock);
		Assert.True(map.getMapElement(2, 2, 2).isExistBlock);
		Assert.False(player(0).isDead);
	}

	[Fact]
	public void aBombPastTheBombLimitIsNotPut()
	{
		startBattle();
		var map = get<Map>(scene(), "map");
		Player p = player(0);
		int max = p.status.bombMax;
		// One bomb a cell along the free cells (1,2,2), (1,2,1), (2,2,1); the walls end each walk.
		var walks = new[] { KeyCode.DownArrow, KeyCode.RightArrow };
		Assert.InRange(max, 1, walks.Length);
		hold(KeyCode.UpArrow, 30);
		for (int i = 0; i < max; ++i) {
			press(KeyCode.Z);
			hold(walks[i], 30);
		}
		Assert.Equal(max, p.status.bombCount);
		IntVector3 at = get<IntVector3>(p, "_curIndex");
		press(KeyCode.Z);
		Assert.Equal(max, p.status.bombCount);
		Assert.Null(map.getMapElement(at).bomb);
	}

	[Fact]
	public void anItemPickedUpRaisesThePlayersStatus()
	{
		startBattle();
		Player p = player(0);
		var items = get<ItemController>(scene(), "item");
		Assert.True(items.put(ItemTypedef.TYPE.FIRE_UP, new IntVector3(2, 2, 1), out _));
		Assert.True(items.put(ItemTypedef.TYPE.BOMB_UP, new IntVector3(1, 2, 2), out _));
		int fire = p.status.firepower, bombs = p.status.bombMax;
		hold(KeyCode.RightArrow, 30);
		hold(KeyCode.LeftArrow, 30);
		hold(KeyCode.UpArrow, 30);
		frames(10);
		Assert.Equal(fire + 1, p.status.firepower);
		Assert.Equal(bombs + 1, p.status.bombMax);
		Assert.Null(get<Map>(scene(), "map").getMapElement(2, 2, 1).item);
	}

	[Fact]
	public void aPlayerInTheFireDies()
	{
		startBattle();
		press(KeyCode.Z);
		frames(150);
		Assert.False(player(0).isDead);
		frames(60);
		Assert.True(player(0).isDead);
		Assert.False(player(1).isDead);
	}

	[Fact]
	public void theLastOneStandingWinsTheRoundAndATimeOutWithBothStandingIsADraw()
	{
		// Set count 2: a won round counts one win and the match goes on to the next round.
		startBattle(setCount: 2);
		press(KeyCode.Z);
		framesUntil(() => battleState() == "result", 600);
		var units = get<object[]>(scene(), "_battleUnits");
		Assert.Equal(1, get<int>(get<object>(scene(), "_winner"), "unitIndex"));
		Assert.Equal(0, get<int>(units[0], "winCount"));
		Assert.Equal(1, get<int>(units[1], "winCount"));

		// The next round runs out its minute with both standing: no winner, nobody's count moves,
		// and a new round starts.
		framesUntil(() => battleState() == "battle", 1500);
		framesUntil(() => battleState() == "result", 60 * 75);
		Assert.Null(get<object>(scene(), "_winner"));
		Assert.False(player(0).isDead);
		Assert.False(player(1).isDead);
		framesUntil(() => battleState() == "preStartReBattle", 600);
		Assert.Equal(0, get<int>(units[0], "winCount"));
		Assert.Equal(1, get<int>(units[1], "winCount"));
		Assert.Null(UnityEngine.Object.FindObjectOfType<ResultScene>());
	}

	//---------------------------------------------------------
	// the gimmick map
	//---------------------------------------------------------
	/// <summary>
	/// The gimmick map's front row (z = 1), from player 1's start (1,2,1) to the right: a belt
	/// running to +x (x 2 to 4), a pit (x 6 to 9) that a move floor crosses back and forth on its
	/// route (6,0,1) to (9,0,1), and a trampoline (10,0,1) before a soft block (11,2,1). In the
	/// back half, player 2 starts at (13,2,11) beside the shaft switch set in the floor at
	/// (12,0,11). Its shaft blocks: the horizontal one at (11,2,11), facing +x, reaches out into
	/// (10,2,11); the vertical one at (13,2,9) reaches up to (13,5,9).
	/// </summary>
	[Fact]
	public void onTheGimmickMapABeltAndAMoveFloorCarryThePlayerATrampolineThrowsItAndAShaftSwitchTurnsItsBlocksAndTheBelt()
	{
		startBattle(map: GIMMICK_MAP);
		Player p = player(0);
		var map = get<Map>(scene(), "map");
		// A step onto the belt; with no key held, it carries the player off its end.
		hold(KeyCode.RightArrow, 20);
		frames(120);
		Assert.Equal(new IntVector3(5, 2, 1), p.idx);

		// Boarded at its start, the move floor carries the player across the pit to its route's end.
		MoveFloor floor = null;
		for (int x = 6; x <= 9 && floor == null; ++x) {
			floor = map.getMapElement(x, 0, 1).block as MoveFloor;
		}
		framesUntil(() => floor.index.x != 6, 600);
		framesUntil(() => floor.index.x == 6 && !floor.moveRequestFlg, 600);
		hold(KeyCode.RightArrow, 30);
		Assert.Equal(new IntVector3(6, 2, 1), p.idx);
		framesUntil(() => floor.index.x == 9 && !floor.moveRequestFlg, 600);
		Assert.Equal(new IntVector3(9, 2, 1), p.idx);

		// A step onto the trampoline throws the player high and onto the soft block ahead.
		float top = 0;
		hold(KeyCode.RightArrow, 15);
		framesUntil(() => { top = Math.Max(top, p.pos.y); return p.idx.y > 2; }, 120);
		Assert.Equal(new IntVector3(11, 4, 1), p.idx);
		Assert.True(top > MapUtility.indexToPos(new IntVector3(11, 8, 1)).y);

		// Player 2 and the shaft switch in the back half.
		Func<int, int, int, bool> block = (x, y, z) => map.getMapElement(x, y, z).isExistBlock;
		Assert.False(block(10, 2, 11) || block(10, 3, 11) || block(13, 4, 9) || block(13, 5, 9));
		// The switch is of the belt's kind.
		Func<MapDef.DIR> beltDir = () => get<MapDef.DIR>(map.getMapElement(3, 1, 1).block, "_dir");
		Assert.Equal(MapDef.DIR.AXIS_X_PLUS, beltDir());
		// Player 2 steps left onto the switch: both shaft blocks reach out and the belt turns round.
		stick(1, -1f, 0f, () => player(1).pos.x <= 12f);
		frames(30);
		Assert.True(block(10, 2, 11) && block(10, 3, 11) && block(13, 4, 9) && block(13, 5, 9));
		Assert.Equal(MapDef.DIR.AXIS_X_MINUS, beltDir());
		// Off the switch, and on again once its interval has passed: both draw back in and the belt
		// turns back.
		stick(1, 1f, 0f, () => player(1).pos.x >= 13f);
		frames(200);
		stick(1, -1f, 0f, () => player(1).pos.x <= 12f);
		frames(30);
		Assert.False(block(10, 2, 11) || block(10, 3, 11) || block(13, 4, 9) || block(13, 5, 9));
		Assert.True(block(11, 2, 11) && block(11, 3, 11) && block(13, 2, 9) && block(13, 3, 9));
		Assert.Equal(MapDef.DIR.AXIS_X_PLUS, beltDir());
	}

	//---------------------------------------------------------
	// helpers
	//---------------------------------------------------------
	/// <summary>From Entry to the title, in a new save folder.</summary>
	static void boot()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 200");
	}

	/// <summary>The built-in map that holds one of each stage gimmick.</summary>
	static readonly MapDataManager.MultiMapID GIMMICK_MAP = new MapDataManager.MultiMapID { mapContentType = MultiMapInfoTypedef.CONTENT_TYPE.BUILTIN, mapId = 3 };

	/// <summary>
	/// A one-minute battle of two players that only this test moves (player 1 on the keyboard,
	/// player 2 on the second pad), on the default map or the one given, without the revenge cart
	/// and the pressure blocks; runs until "GO".
	/// </summary>
	static void startBattle(int setCount = 1, MapDataManager.MultiMapID? map = null)
	{
		boot();
		var gsm = GameSceneManager.getInstance();
		gsm.param.mapParam.set(SingletonBase<MapDataManager>.getInstance().getMultiMapInfo(map ?? BattleDef.OFFLINE_MULTI_BATTLE_DEFAULT_MAP));
		gsm.param.ruleParam.setSetCount(setCount);
		gsm.param.ruleParam.setTimeLimit(1);
		gsm.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.REVENGE_CART, false);
		gsm.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_PRESSURE_BLOCK, false);
		setFighters(BattleDef.CONTROL_TYPE.PLAYER, BattleDef.CONTROL_TYPE.PLAYER);
		gsm.moveScene("LocalBattle");
		framesUntil(() => battleState() == "battle", 900);
		Assert.Equal("battle", battleState());
	}

	/// <summary>
	/// The fighters as the ready screen's character panel writes them (its setPlayerInfo): the
	/// first characters in order, each with its normal status, named by its slot.
	/// </summary>
	static void setFighters(params BattleDef.CONTROL_TYPE[] types)
	{
		ref MoveSceneParam p = ref GameSceneManager.getInstance().param;
		var characters = SingletonBase<CharacterDataManager>.getInstance();
		var locale = SingletonBase<LocaleManager>.getInstance();
		p.resetCharacterParams();
		p.multiplayParam.reset();
		p.multiplayParam.maxPlayer = 4;
		for (int i = 0; i < types.Length; ++i) {
			var info = characters.getCharacterInfoFromSorted(i);
			p.characterParams[i].controlType = types[i];
			p.characterParams[i].characterId = CharacterDataManager.getCharacterId(info);
			p.characterParams[i].statusId = info.normalStatusId;
			p.multiplayParam.playerParams[i].playerName = locale.tbl.getLocaleDataVal(BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS[i]);
		}
		p.playerCount = types.Length;
		p.npcCount = Array.FindAll(types, t => t == BattleDef.CONTROL_TYPE.COM).Length;
	}

	static LocalBattleScene scene() { return UnityEngine.Object.FindObjectOfType<LocalBattleScene>(); }

	static Player player(int index) { return get<PlayerController>(scene(), "player").getPlayer(index); }

	static string battleState() { return scene() == null ? null : state(scene()); }

	/// <summary>The name of the current state of the object's own _fsm.</summary>
	static string state(object o)
	{
		var fsm = get<FsmSystem>(o, "_fsm");
		var states = get<System.Collections.IList>(fsm, "_states");
		return ((IFsmState)states[fsm.curStateIndex]).name;
	}

	/// <summary>A field or property of the object or its base classes, public or not.</summary>
	static T get<T>(object o, string name)
	{
		const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = o.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(name, ALL);
			if (f != null) { return (T)f.GetValue(o); }
			PropertyInfo p = t.GetProperty(name, ALL);
			if (p != null) { return (T)p.GetValue(o); }
		}
		throw new MissingMemberException(o.GetType().Name, name);
	}

	/// <summary>Runs frames and returns what they printed.</summary>
	static string frames(int count)
	{
		return framesUntil(() => false, count);
	}

	/// <summary>Runs frames until the condition holds (at most max) and returns what they printed.</summary>
	static string framesUntil(Func<bool> done, int max)
	{
		var old = Console.Out;
		var sw = new StringWriter();
		Console.SetOut(sw);
		try {
			for (int i = 0; i < max && !done(); ++i) {
				EngineRuntime.step();
			}
		}
		finally {
			Console.SetOut(old);
		}
		return sw.ToString();
	}

	/// <summary>Holds the key for that many frames, then lets it go for one.</summary>
	static void hold(KeyCode key, int count)
	{
		Input.setKey(key, true);
		frames(count);
		Input.setKey(key, false);
		frames(1);
	}

	static void press(KeyCode key) { hold(key, 1); }

	/// <summary>Holds the stick of the pad (0 the first) that way until the condition holds (at most 2 s), then lets it go for a frame.</summary>
	static void stick(int pad, float x, float y, Func<bool> done)
	{
		string joystick = "Joystick" + (pad + 1);
		Input.setAxis(joystick + "X", x);
		Input.setAxis(joystick + "Y", y);
		framesUntil(done, 120);
		Input.setAxis(joystick + "X", 0f);
		Input.setAxis(joystick + "Y", 0f);
		frames(1);
	}

	/// <summary>A press on a menu, then the frames it takes to settle.</summary>
	static void tap(KeyCode key)
	{
		press(key);
		frames(30);
	}

	[Fact]
	public void aChangedTopKnotReplacesTheLastCopyAndKeepsTheModelsOwnKnotAndRod()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 1");
		// As in the characters' model prefabs: knot_root holds the model's own top_knot and top_rod.
		var prefab = new GameObject("model");
		var knotRoot = new GameObject("knot_root");
		knotRoot.transform.SetParent(prefab.transform, false);
		new GameObject("top_knot").transform.SetParent(knotRoot.transform, false);
		new GameObject("top_rod").transform.SetParent(knotRoot.transform, false);
		var model = new Player.CharacterModel(new CharacterDataManager.CharacterID());
		model.create(prefab);
		Transform root = model.model.transform.Find("knot_root");
		var hair = new GameObject("hair");
		model.changeTopKnot(hair, true);
		frames(1);
		model.changeTopKnot(hair, true);
		frames(1);
		Assert.Equal(3, root.childCount);
		Assert.False(root.Find("top_knot").gameObject.activeSelf);
		Assert.True(root.Find("top_rod").gameObject.activeSelf);
		model.defaultTopKnot();
		frames(1);
		Assert.Equal(2, root.childCount);
		Assert.True(root.Find("top_knot").gameObject.activeSelf);
	}

	[Fact]
	public void theItemDroppedNextIsTheLastOneTakenWhetherOnTheStackOrTheRemoteSlot()
	{
		var items = new PlayerItemBattle();
		items.init(PlayerController.createPlayerItem(PlayerController.SCENE_TYPE.BATTLE), 128);
		// A remote bomb, then a fire up: the fire up comes off first, then the remote.
		items.addItem(ItemTypedef.TYPE.REMOTE);
		items.addItem(ItemTypedef.TYPE.FIRE_UP);
		Assert.Equal(ItemTypedef.TYPE.FIRE_UP, items.getNextDetachItemTypeExcludeSkull());
		Assert.True(items.subItem(ItemTypedef.TYPE.FIRE_UP));
		Assert.Equal(ItemTypedef.TYPE.REMOTE, items.getNextDetachItemTypeExcludeSkull());
	}
}
