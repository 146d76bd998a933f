namespace GameTests;

using UnityEngine;
using Xunit;

/// <summary>
/// Story mode: the open-goal conditions of a stage, an enemy's states driven by its AI data, and
/// the story progress kept in the save.
/// </summary>
public class StoryTests
{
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
	}

	[Fact]
	public void theStoryProgressSavedIsReadBackOnTheNextRun()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 300");
		var save = SaveDataManager.getInstance();
		Assert.False(save.isExistsStoryData());
		// A stage clear records the flow reached in the world and saves (with the system data,
		// which the start-up reads first).
		save.storyData.setStoryFlowId(1, 4);
		save.startSaveAll();
		while (save.isWorking) {
			EngineRuntime.step();
		}
		HostRun.run("--frames 300");
		save = SaveDataManager.getInstance();
		Assert.True(save.isExistsStoryData());
		Assert.Equal(1, save.storyData.worldId);
		Assert.Equal(4, save.storyData.getStoryFlowId(1));
	}
}
