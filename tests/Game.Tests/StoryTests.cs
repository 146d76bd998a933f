namespace GameTests;

using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Story mode: the first world played by presses from the title (its two stages, the world result
/// and its reward, a lost stage), the open-goal conditions of a stage, an enemy's states driven by
/// its AI data, and the story progress kept in the save.
/// </summary>
public class StoryTests
{
	/// <summary>
	/// Title, main menu, story, from the beginning, the opening movie played out, the difficulty
	/// dialog (normal) and the world; the stage set-up's character, outfit and start; the tutorial.
	/// </summary>
	static readonly int[] TO_FIRST_BATTLE = { 300, 480, 540, 660, 780, 1200, 1300, 1500, 1560, 1620, 1680, 1740, 1800, 2300 };

	/// <summary>Title, main menu, story and, on the save-data screen, continue (selected first).</summary>
	static readonly object[] CONTINUE = { 300, "Z", 2, 480, "Z", 2, 540, "Z", 2, 660, "Z", 2, 780, "Z", 2 };

	/// <summary>The opening movie paused and skipped from its pause dialog (resume, skip).</summary>
	static readonly object[] SKIP_MOVIE = { 940, "Return", 2, 960, "DownArrow", 2, 980, "Z", 2 };

	/// <summary>
	/// Stage 1 (defeat the enemies): a bomb where the left row's enemy comes, one where the bottom
	/// row's comes, each fled; then to the goal at (7, 11).
	/// </summary>
	static readonly object[] STAGE_1 = {
		3115, "UpArrow", 70, 3190, "Z", 3, 3195, "RightArrow", 35, 3240, "DownArrow", 35,
		3375, "LeftArrow", 35, 3412, "Z", 3, 3415, "UpArrow", 52,
		3600, "UpArrow", 15, 3620, "RightArrow", 105, 3730, "UpArrow", 75,
	};

	/// <summary>
	/// The world map and set-up again for stage 2 (the goal opens after 60 seconds): waiting in
	/// the middle at (7, 5), then up to the goal; the world result and the world's clear movie.
	/// </summary>
	static readonly object[] STAGE_2 = {
		4100, "Z", 2, 4200, "Z", 2, 4400, "Z", 2, 4460, "Z", 2, 4520, "Z", 2, 4580, "Z", 2, 4640, "Z", 2, 4700, "Z", 2,
		5000, "UpArrow", 70, 5075, "RightArrow", 100, 8500, "UpArrow", 110, 10100, "Z", 2, 10300, "Z", 2,
	};

	/// <summary>On world 2's map, back to the main menu: cancel and yes.</summary>
	static readonly object[] WORLD_MAP_TO_MAIN_MENU = { 10900, "X", 2, 11000, "Z", 2 };

	/// <summary>Each key pressed at its frame and held for its frames: FRAME, KEY, HOLD, ...</summary>
	static string[] hold(params object[] keys)
	{
		var lines = new System.Collections.Generic.List<string>();
		for (int i = 0; i < keys.Length; i += 3) {
			lines.Add(keys[i] + " " + keys[i + 1] + " down");
			lines.Add(((int)keys[i] + (int)keys[i + 2]) + " " + keys[i + 1] + " up");
		}
		return lines.ToArray();
	}

	static string[] toFirstBattle()
	{
		return hold(TO_FIRST_BATTLE.SelectMany(f => new object[] { f, "Z", 2 }).ToArray());
	}

	/// <summary>Z pressed for a frame, then a second for it to take.</summary>
	static void pressZ()
	{
		Input.setKey(KeyCode.Z, true);
		EngineRuntime.step();
		Input.setKey(KeyCode.Z, false);
		for (int i = 0; i < 60; ++i) {
			EngineRuntime.step();
		}
	}

	/// <summary>
	/// A story saved at the start of this world's stage on this difficulty (0 easy, 1 normal, 2
	/// hard) with three lives: a run that continues goes to the world map at that stage.
	/// </summary>
	static void saveStoryAt(int worldId, int stageId, int difficulty)
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 300");
		var save = SaveDataManager.getInstance();
		save.storyData.setStoryFlowId(worldId, (stageId - 1) * 3);
		save.storyData.difficulty = difficulty;
		save.storyData.stock = 3;
		save.startSaveAll();
		for (int i = 0; i < 3; ++i) {
			EngineRuntime.step();
		}
	}

	/// <summary>Continued into the world map, the stage chosen and its set-up gone through to the battle.</summary>
	static readonly object[] TO_SAVED_STAGE = { 300, "Z", 2, 480, "Z", 2, 540, "Z", 2, 660, "Z", 2, 780, "Z", 2,
		1100, "Z", 2, 1200, "Z", 2, 1400, "Z", 2, 1460, "Z", 2, 1520, "Z", 2, 1580, "Z", 2 };

	static string[] scenes(string log)
	{
		return Regex.Matches(log, @"\[Scene\] load (\S+)").Select(m => m.Groups[1].Value).ToArray();
	}

	[Fact]
	public void theFirstWorldIsPlayedThroughByPresses()
	{
		HostRun.newSaveFolder();
		string log = HostRun.run("--frames 12500 --screen", toFirstBattle().Concat(hold(SKIP_MOVIE)).Concat(hold(STAGE_1)).Concat(hold(STAGE_2)).Concat(hold(WORLD_MAP_TO_MAIN_MENU)).ToArray());
		Assert.DoesNotContain("[Error]", log);
		// World 1's end leads on to world 2's map.
		Assert.Equal(new[] {
			"Entry", "Title", "MainMenu", "SaveDataSelect", "MoviePlay",
			"WorldMap", "StageSetup", "StoryBattle", "env_story_01",
			"WorldMap", "StageSetup", "StoryBattle", "env_story_01",
			"WorldResult", "MoviePlay", "WorldMap", "MainMenu" }, scenes(log));
		// The world's reward, the red character, may now be bought in the shop: the main menu
		// tells so, and its OK closes the notice.
		var red = CharacterDataManager.getInstance().getCharacterInfo(new CharacterDataManager.CharacterID { contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN, characterId = 2 });
		Assert.True(CharacterDataManager.getInstance().isBuyableCharacter(red));
		Assert.Contains("text: MAINMENU_DIALOG_BUYABLE_ITEM", log);
		pressZ();
		Assert.False(Object.FindObjectOfType<MainMenuUI>().isDispNewNotification);
		// The world result added its gems; the clear of world 1 on normal and its score are saved.
		var save = SaveDataManager.getInstance();
		uint gems = save.systemData.getGems();
		// The story saved at its end continues from the next world's start: the world map, world 2, stage 1.
		log = HostRun.run("--frames 1000", hold(CONTINUE));
		Assert.Equal("WorldMap", scenes(log).Last());
		Assert.Equal(2, SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.storyParam.worldId);
		Assert.Equal(1, SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.storyParam.stageId);
		save = SaveDataManager.getInstance();
		Assert.True(save.systemData.isCleared(1, 1));
		Assert.True(save.systemData.getWorldScore(1, 1) > 0);
		Assert.Equal(gems, save.systemData.getGems());
		Assert.True(gems > 1400);
	}

	[Fact]
	public void aClearedStageIsSavedAndTheNextRunOffersTheNextStage()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 4050", toFirstBattle().Concat(hold(STAGE_1)).ToArray());
		// The second run continues into the world map at world 1, stage 2.
		string log = HostRun.run("--frames 1000", hold(CONTINUE));
		Assert.Equal(new[] { "SaveDataSelect", "WorldMap" }, scenes(log).TakeLast(2));
		var story = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.storyParam;
		Assert.Equal(1, story.worldId);
		Assert.Equal(2, story.stageId);
	}

	[Fact]
	public void losingEveryLifeOpensTheContinueDialog()
	{
		HostRun.newSaveFolder();
		// Standing at the start, the enemies walk into the player four times.
		string log = HostRun.run("--frames 6300 --screen", toFirstBattle());
		Assert.Equal(0u, StoryManager.getInstance().playerStockNum);
		Assert.True(Object.FindObjectOfType<StoryBattleUI>().isDispContinueDialog);
		Assert.Contains("text: STORYBATTLE_DIALOG_CONTINUE", log);
		// With the gems, the dialog opens on continue: a press pays them and gives the lives back.
		uint gems = SaveDataManager.getInstance().systemData.getGems();
		pressZ();
		Assert.False(Object.FindObjectOfType<StoryBattleUI>().isDispContinueDialog);
		Assert.Equal(3u, StoryManager.getInstance().playerStockNum);
		Assert.Equal(gems - 50, SaveDataManager.getInstance().systemData.getGems());
	}

	static StoryMapInfoDataTable.StoryMapInfoData mapInfo(int stageId)
	{
		var mapId = new MapDataManager.StoryMapID { worldId = 1, stageId = (byte)stageId };
		return MapDataManager.getInstance().getStoryMapInfo(mapId);
	}

	[Fact]
	public void theOpenGoalConditionsOfTheFirstWorldOpenOnTheirOwnRule()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 400");
		var scene = new GameObject("StoryBattle").AddComponent<StoryBattleScene>();
		// Stage 1: annihilate the enemy; no enemy is alive, so the goal may open.
		var annihilate = OpenGoalConditionFactory.createOpenGoalCondition(mapInfo(1));
		Assert.IsType<OpenGoalConditionAnnihilateTheEnemy>(annihilate);
		annihilate.init(scene);
		Assert.Equal(0, annihilate.openGoalValue);
		Assert.True(annihilate.isEnable(scene));
		// Stage 2: the stage timer of 60 seconds must run out first.
		var time = OpenGoalConditionFactory.createOpenGoalCondition(mapInfo(2));
		Assert.IsType<OpenGoalConditionTime>(time);
		time.init(scene);
		Assert.Equal(60, time.openGoalValue);
		Assert.False(time.isEnable(scene));
		scene.timer.init(0f);
		Assert.True(time.isEnable(scene));
		Assert.Equal(0, time.remainingValue);
		// A time that does not parse gives no condition, and no map data none either.
		var bad = mapInfo(2);
		typeof(StoryMapInfoDataTable.StoryMapInfoData).GetField("_openGoalVal", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(bad, "soon");
		Assert.Null(OpenGoalConditionFactory.createOpenGoalCondition(bad));
		Assert.Null(OpenGoalConditionFactory.createOpenGoalCondition(null));
		// Start the switch: with no switch on the map, nothing is left to switch on.
		var sw = new OpenGoalConditionStartTheSwitch();
		sw.init(scene);
		Assert.True(sw.isEnable(scene));
	}

	[Fact]
	public void anEnemyGoesFromStateToStateByItsAiData()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 300");
		var res = ResourceManager.getInstance();
		var hdl = res.load("enemy/enemy_ai_pack");
		while (!res.isLoaded(hdl)) {
			EngineRuntime.step();
		}
		var ai = res.getAsset<EnemyAIData>(hdl, "ai_enemy_walk");
		Assert.Equal("appear", ai.appearStateName);
		Assert.Equal("wait", ai.defaultStateName);
		var enemy = new Enemy();
		typeof(Enemy).GetField("_life", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(enemy, 1);
		var fsm = new FsmSystem();
		fsm.init(ai.createStates(enemy));
		fsm.setState(ai.appearStateName);
		// The appearance waits half a second, then its process succeeds and the enemy waits.
		for (int i = 0; i < 20; ++i) {
			EngineRuntime.step();
			fsm.execute();
		}
		Assert.True(fsm.isState("appear"));
		for (int i = 0; i < 20; ++i) {
			EngineRuntime.step();
			fsm.execute();
		}
		Assert.True(fsm.isState("wait"));
		Assert.True(enemy.tmpF < 1f);
		// A hit that takes its last life sends it to its death, whatever it was doing.
		enemy.damage();
		fsm.execute();
		Assert.True(fsm.isState("death"));
	}

	/// <summary>Each frame stepped with the key held for that many frames, then released.</summary>
	static void holdKey(KeyCode key, int frames)
	{
		Input.setKey(key, true);
		for (int i = 0; i < frames; ++i) {
			EngineRuntime.step();
		}
		Input.setKey(key, false);
	}

	/// <summary>
	/// Frames stepped, at most this many, until the world map has loaded: it offers this stage of
	/// world 2 next.
	/// </summary>
	static void assertWorldMapOffers(int stageId, int frames)
	{
		for (int i = 0; i < frames && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "WorldMap"; ++i) {
			EngineRuntime.step();
		}
		Assert.Equal("WorldMap", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		var story = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.storyParam;
		Assert.Equal(2, story.worldId);
		Assert.Equal(stageId, story.stageId);
	}

	/// <summary>The story battle's goal.</summary>
	static Goal goalOf(StoryBattleScene scene)
	{
		return (Goal)typeof(StoryBattleScene).GetField("_goal", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(scene);
	}

	[Fact]
	public void theEscortTargetsLedIntoTheGoalAreaOpenTheGoal()
	{
		// World 2, stage 2 (escort): up the left side through the two targets, which line up
		// behind the player; the goal is still closed.
		saveStoryAt(2, 2, 1);
		HostRun.run("--frames 2210", hold(TO_SAVED_STAGE.Concat(new object[] { 2100, "UpArrow", 105 }).ToArray()));
		var scene = Object.FindObjectOfType<StoryBattleScene>();
		var goal = goalOf(scene);
		var targets = scene.escortTarget.escortTargets;
		Assert.Equal(2, targets.Length);
		Assert.NotNull(targets[0].trackPlayer);
		Assert.Same(targets[1], targets[0].behindEscortTarget);
		Assert.False(goal.isOpend);
		// Right into the goal area at the top right: with both targets in it, the goal opens and
		// they stay there.
		holdKey(KeyCode.RightArrow, 150);
		Assert.True(scene.escortTargetGoal.isEnable());
		Assert.True(goal.isOpend);
		Assert.All(targets, t => Assert.True(t.isEntrust && t.pos.x >= 6f && t.pos.z >= 5f));
		// Down to the goal at (9, 2): the stage is cleared and the world map offers the next one.
		holdKey(KeyCode.DownArrow, 90);
		Assert.True(goal.isGoaled);
		assertWorldMapOffers(3, 900);
	}

	/// <summary>
	/// World 2, stage 1 (start the switch), from its set-up: up the left row onto the switch set in
	/// the floor at (1, 7), where the goal opens and the enemy gate at (7, 1) sends its first enemy;
	/// then right along the top row into the goal at (7, 7), and on to the world map at stage 2.
	/// </summary>
	[Fact]
	public void theSwitchOfWorld2Stage1OpensTheGoalWhileItsEnemyGateSendsAnEnemy()
	{
		saveStoryAt(2, 1, 1);
		HostRun.run("--frames 1990", hold(TO_SAVED_STAGE).Concat(hold(1760, "UpArrow", 110)).ToArray());
		var scene = Object.FindObjectOfType<StoryBattleScene>();
		var sw = Enumerable.Range(0, scene.block.blockCnt).Select(scene.block.getBlock).OfType<OpenGoalSwitch>().Single();
		Assert.True(sw.isOn);
		Assert.Equal(1, scene.enemy.getLivingCount());
		holdKey(KeyCode.RightArrow, 110);
		assertWorldMapOffers(2, 600);
	}

	/// <summary>Stage 1 on hard: its two enemies are in the battle, with the hard table's two lives.</summary>
	[Fact]
	public void onHardTheEnemiesOfWorld1Stage1AreInBattleWithTheHardTable()
	{
		saveStoryAt(1, 1, 2);
		HostRun.run("--frames 1800", hold(TO_SAVED_STAGE));
		var enemy = Object.FindObjectOfType<StoryBattleScene>().enemy;
		Assert.Equal(2, enemy.getLivingCount());
		Assert.Equal(2, enemy.getEnemy(0).life);
	}

	/// <summary>
	/// World 2, stage 3 (the keys; no goal tile, the stage ends as the last key is taken): a bomb
	/// at the start (1, 1) breaks the soft blocks at (3, 1) and (1, 3) that hold the keys; the player
	/// waits aside at (2, 2), then goes down and right to the first key.
	/// </summary>
	static readonly object[] STAGE_2_3 = { 1705, "Z", 3, 1710, "UpArrow", 20, 1735, "RightArrow", 20, 1960, "DownArrow", 18, 1985, "RightArrow", 18 };

	[Fact]
	public void theKeysStageEndsWhenTheLastKeyIsTaken()
	{
		saveStoryAt(2, 3, 1);
		HostRun.run("--frames 2010", hold(TO_SAVED_STAGE.Concat(STAGE_2_3).ToArray()));
		var scene = Object.FindObjectOfType<StoryBattleScene>();
		var keys = (IOpenGoalCondition)typeof(StoryBattleScene).GetField("_openGoalCondition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(scene);
		Assert.IsType<OpenGoalConditionCollect>(keys);
		Assert.Equal(2, keys.openGoalValue);
		Assert.Equal(1, keys.remainingValue);
		// Up and left to the second key: the stage is cleared and the story goes on to stage 4.
		holdKey(KeyCode.UpArrow, 36);
		holdKey(KeyCode.LeftArrow, 36);
		Assert.Equal(0, keys.remainingValue);
		assertWorldMapOffers(4, 400);
	}

	/// <summary>
	/// World 2's last stage (defeat the boss robot): below the robot's route, a bomb under where it
	/// comes back after firing at the player, fled aside, and one under where it turns back, fled;
	/// then up to the goal at (5, 7) and on from the stage's clear.
	/// </summary>
	static readonly object[] BOSS_ROBOT_STAGE = {
		1900, "RightArrow", 52, 2290, "UpArrow", 18, 2335, "Z", 3, 2340, "RightArrow", 17, 2360, "DownArrow", 18,
		2545, "UpArrow", 18, 2565, "LeftArrow", 17, 2585, "Z", 3, 2590, "RightArrow", 17, 2610, "DownArrow", 18,
		2950, "UpArrow", 110, 3190, "Z", 2,
	};

	[Fact]
	public void theBombsDestroyTheBossRobotsCoreAndItsStageEndsTheSecondWorld()
	{
		saveStoryAt(2, 5, 1);
		string[] input = hold(TO_SAVED_STAGE.Concat(BOSS_ROBOT_STAGE).ToArray());
		// Stopped as the robot dies: it has come out of its demo, and the two blasts took its core.
		HostRun.run("--frames 2800", input);
		BossRobotController robot = Object.FindObjectOfType<StoryBattleScene>().bossRobot;
		Assert.True(robot.isFinishedAppear);
		Assert.Equal(0, robot.coreHp);
		Assert.False(robot.isClear);
		// Played on: the robot is cleared, the goal opens and clears the stage, the world's result follows.
		saveStoryAt(2, 5, 1);
		string log = HostRun.run("--frames 3400", input);
		Assert.DoesNotContain("[Error]", log);
		Assert.Equal(new[] {
			"Entry", "Title", "MainMenu", "SaveDataSelect", "WorldMap", "StageSetup", "StoryBattle", "env_story_01_boss",
			"WorldResult" }, scenes(log));
	}

	/// <summary>
	/// World 2, stage 4 (defeat the boss NPC): the black bomber starts at the arena's far corner
	/// (7, 7), bombs soft blocks away and, by its AI, comes down through the one opening (3, 2) into
	/// the player's row. The player walks to (3, 1) under the opening, bombs it and goes round to
	/// (1, 3): the boss, shut in the row, is defeated by the blast, the goal opens and the player
	/// walks up into it at (1, 7), which clears the stage.
	/// </summary>
	[Fact]
	public void theBossNpcDefeatedByABombOpensTheGoalOfItsStage()
	{
		saveStoryAt(2, 4, 1);
		string log = HostRun.run("--frames 2400 --screen", hold(TO_SAVED_STAGE));
		Assert.DoesNotContain("[Error]", log);
		Assert.Equal(new[] { "StageSetup", "StoryBattle", "env_story_01" }, scenes(log).TakeLast(3));
		Assert.Contains("image: icon_black_s", log);
		var scene = Object.FindObjectOfType<StoryBattleScene>();
		var goal = goalOf(scene);
		Assert.Equal(1, scene.npc.npcCount);
		NPC npc = scene.npc.getNPC(0);
		Player boss = npc.player;
		Player me = npc.playerCtrl.getPlayer(0);
		Assert.Equal(1, GameSceneManager.getInstance().param.characterParams[boss.playerIndex].characterId.characterId);
		// Its own bombs have broken some of the five soft blocks of the arena's far half.
		var soft = new[] { (3, 7), (5, 7), (7, 5), (7, 3), (5, 5) };
		Assert.True(soft.Count(c => npc.map.getMapElement(c.Item1, 2, c.Item2).block != null) < soft.Length);
		// The boss comes to the player's side of the row.
		for (int i = 0; i < 3000 && !(boss.idx.z == 1 && boss.idx.x < 3); ++i) {
			EngineRuntime.step();
		}
		Assert.Equal((1, 1), (me.idx.x, me.idx.z));
		Assert.True(boss.idx.z == 1 && boss.idx.x < 3);
		Assert.False(goal.isOpend);
		holdKey(KeyCode.RightArrow, 34);
		holdKey(KeyCode.Z, 2);
		holdKey(KeyCode.UpArrow, 40);
		holdKey(KeyCode.LeftArrow, 35);
		for (int i = 0; i < 180; ++i) {
			EngineRuntime.step();
		}
		Assert.True(boss.isDead);
		Assert.False(me.isDead);
		Assert.True(goal.isOpend);
		holdKey(KeyCode.UpArrow, 120);
		Assert.True(goal.isGoaled);
		assertWorldMapOffers(5, 600);
	}

	/// <summary>
	/// World 2, stage 1 again: a block rests on its switch for a few frames before the walk up the
	/// left row; once the block has gone, the player turns the switch on all the same.
	/// </summary>
	[Fact]
	public void theSwitchOfWorld2Stage1TurnsOnOnceABlockThatRestedOnItHasGone()
	{
		saveStoryAt(2, 1, 1);
		HostRun.run("--frames 1760", hold(TO_SAVED_STAGE));
		var scene = Object.FindObjectOfType<StoryBattleScene>();
		var blocks = Enumerable.Range(0, scene.block.blockCnt).Select(scene.block.getBlock).Where(b => b != null).ToArray();
		var sw = blocks.OfType<OpenGoalSwitch>().Single();
		var upper = (IntVector3)typeof(AbstractAttachGimmick).GetProperty("upperIndex", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(sw);
		Map.MapElement top = scene.block.map.getMapElement(upper);
		top.put(blocks.First(b => b != sw));
		for (int i = 0; i < 5; ++i) {
			EngineRuntime.step();
		}
		top.removeBlock();
		holdKey(KeyCode.UpArrow, 110);
		for (int i = 0; i < 120; ++i) {
			EngineRuntime.step();
		}
		Assert.True(sw.isOn);
	}

	/// <summary>
	/// A story saved by one player holds no character in its second slot: on the stage set-up
	/// that slot is empty, not kept as a stage before left it (an NPC stage puts its boss there as
	/// the computer).
	/// </summary>
	[Fact]
	public void aSaveSlotWithNoCharacterIsEmptyOnTheStageSetUp()
	{
		saveStoryAt(1, 2, 1);
		var save = SaveDataManager.getInstance();
		var none = CharacterDataManager.CharacterID.INVALID_ID;
		save.storyData.characterDatas[1].characterId.set((sbyte)none.contentType, none.characterId);
		save.startSaveAll();
		for (int i = 0; i < 3; ++i) {
			EngineRuntime.step();
		}
		HostRun.run("--frames 1100", hold(CONTINUE));
		var characters = GameSceneManager.getInstance().param.characterParams;
		characters[1].controlType = BattleDef.CONTROL_TYPE.COM;
		characters[1].characterId = new CharacterDataManager.CharacterID { contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN, characterId = 1 };
		// The stage chosen on the world map, on to its set-up.
		pressZ();
		pressZ();
		FsmSystem fsm = null;
		for (int i = 0; i < 600 && !(fsm != null && fsm.isState("main")); ++i) {
			EngineRuntime.step();
			var setup = Object.FindObjectOfType<StageSetupScene>();
			fsm = setup == null ? null : (FsmSystem)typeof(StageSetupScene).GetField("_fsm", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(setup);
		}
		Assert.True(fsm.isState("main"));
		Assert.Equal(BattleDef.CONTROL_TYPE.NONE, characters[1].controlType);
		Assert.Equal(CharacterDataManager.CharacterID.INVALID_ID, characters[1].characterId);
		Assert.Equal(1, GameSceneManager.getInstance().param.playerCount);
	}

	/// <summary>
	/// A counter still rolling when the world result's skip sets it again with no duration shows
	/// the end value from then on.
	/// </summary>
	[Fact]
	public void aRollingCounterSetWithNoDurationKeepsTheEndValue()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 300");
		var go = new GameObject("RollCounter");
		var text = go.AddComponent<uGUITextCustom>();
		var counter = go.AddComponent<RollCounter>();
		typeof(RollCounter).GetField("_textComponent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(counter, text);
		counter.startRoll(0, 1000, 2f);
		for (int i = 0; i < 10; ++i) {
			EngineRuntime.step();
		}
		Assert.NotEqual("1000", text.text);
		counter.startRoll(0, 1000, 0f);
		for (int i = 0; i < 10; ++i) {
			EngineRuntime.step();
		}
		Assert.Equal("1000", text.text);
		Assert.Equal(1000, counter.currentValue);
	}
}
