namespace GameTests;

using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;

using TEAM = MoveSceneParam.GPTeamParam.TEAM_TYPE;

/// <summary>
/// Grand prix offline: a match of each rule played against the computer to its result, then the
/// rules' scoring and win decision on the game's own rule tables. Two teams of two: players 0 and
/// 1 blue, 2 and 3 red; player 0 is the one at the controller.
/// </summary>
public class GrandPrixTests
{
	const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

	//---------------------------------------------------------
	// a whole match
	//---------------------------------------------------------
	[Theory]
	[InlineData(2, GPMapInfoTypedef.RULE_TYPE.CLASSIC)]
	[InlineData(0, GPMapInfoTypedef.RULE_TYPE.CRYSTAL)]
	public void aMatchAgainstTheComputerPlaysEveryRoundAndTheResultShowsTheTeamWithMorePoints(byte mapId, GPMapInfoTypedef.RULE_TYPE ruleType)
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 200");
		var gsm = GameSceneManager.getInstance();
		var map = SingletonBase<MapDataManager>.getInstance().getGpMapInfo(new MapDataManager.GPMapID { mapContentType = GPMapInfoTypedef.CONTENT_TYPE.BUILTIN, mapId = mapId });
		Assert.Equal(ruleType, map.ruleType);
		// As the ready screen leaves the settings: rule, map, teams, fighters.
		gsm.param.mapParam.set(map);
		gsm.param.gpRuleParam.ruleType = ruleType;
		gsm.param.gpRuleParam.teamMemberCount = 2;
		gsm.param.multiplayParam.maxPlayer = 4;
		gsm.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE, true);
		var chara = CharacterDataManager.getInstance();
		for (int i = 0; i < 4; ++i) {
			var info = chara.getCharacterInfoFromSorted(i % 3);
			gsm.param.characterParams[i].controlType = i == 0 ? BattleDef.CONTROL_TYPE.PLAYER : BattleDef.CONTROL_TYPE.COM;
			gsm.param.characterParams[i].characterId = new CharacterDataManager.CharacterID { characterId = info.charId, contentType = info.contentType };
			gsm.param.multiplayParam.playerParams[i].team = i < 2 ? (int)TEAM.BLUE : (int)TEAM.RED;
		}
		gsm.param.playerCount = 4;
		gsm.param.npcCount = 3;
		gsm.param.gpTeamParams[0].leaderIndex = 0;
		gsm.moveScene("GPOfflineMultiBattle");

		var scene = framesUntil(() => UnityEngine.Object.FindObjectOfType<GPOfflineMultiBattleScene>(), 300);
		framesUntil(() => stateName(field(scene, typeof(AbstractGPBattleSceneBase), "_fsm")) == "matchResult/resultSlideIn", 45000);
		var rule = (AbstractGPRule)field(scene, typeof(AbstractGPBattleSceneBase), "_rule");

		// Every round was played; the computers scored on both sides.
		Assert.Equal(3, rule.currentSetCount);
		int blue = rule.getTeamPoint(TEAM.BLUE), red = rule.getTeamPoint(TEAM.RED);
		Assert.True(blue + red > 0);
		Assert.NotEqual(blue, red);
		TEAM winner = blue > red ? TEAM.BLUE : TEAM.RED;
		// The match result is started with that team as the winner, settled on points.
		var matchResult = field(scene, typeof(AbstractGPBattleSceneBase), "_matchResultState");
		var param = field(matchResult, matchResult.GetType().BaseType, "_matchResultParam");
		Assert.Equal(winner, field(param, param.GetType(), "matchWinnerTeamType"));
		Assert.Equal(AbstractGPRule.CAUSE_OF_SETTLEMENT.TOTAL_POINT, field(param, param.GetType(), "causeOfSettlement"));
	}

	//---------------------------------------------------------
	// the rules
	//---------------------------------------------------------
	[Fact]
	public void classicScoresEachDeathForTheOtherTeamAndAWipedOutTeamEndsTheRoundWithAPerfectBonus()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 200");
		// classic_01: 3 lives each, 1 point a dead opponent, 2 for a perfect, 3 rounds.
		var info = SingletonBase<MapDataManager>.getInstance().findGpBattleRuleClassicInfo(gpMap(2));
		var rule = new GPRuleClassic();
		rule.init(new GPRuleClassic.InitInfo { playerTeamTypes = TEAMS, playerCtrl = new PlayerController(), setCount = info.roundCount, ruleInfo = info });
		rule.startBattle();
		TEAM winner, perfect;

		die(rule, 2, TEAM.RED);
		Assert.Equal(1, rule.getTeamPoint(TEAM.BLUE));
		Assert.False(rule.judgeBattle(out winner, out perfect));
		Assert.Equal(TEAM.BLUE, winner);

		// Red loses its last lives: the round ends, blue is perfect.
		for (int i = 0; i < 2; ++i) {
			die(rule, 2, TEAM.RED);
		}
		die(rule, 0, TEAM.BLUE);
		for (int i = 0; i < 3; ++i) {
			die(rule, 3, TEAM.RED);
		}
		Assert.True(rule.judgeBattle(out winner, out perfect));
		Assert.Equal(TEAM.BLUE, perfect);
		Assert.Equal(6 + 2, rule.getTeamPoint(TEAM.BLUE));
		Assert.Equal(1, rule.getTeamPoint(TEAM.RED));
		Assert.Equal(6, rule.getTeamMemberTotalDeathCount(TEAM.RED));

		// The match is decided only after the last round, on the total points.
		AbstractGPRule.CAUSE_OF_SETTLEMENT cause;
		Assert.False(rule.judgeMatch(out winner, out cause));
		rule.startBattle();
		rule.startBattle();
		Assert.True(rule.judgeMatch(out winner, out cause));
		Assert.Equal(TEAM.BLUE, winner);
		Assert.Equal(AbstractGPRule.CAUSE_OF_SETTLEMENT.TOTAL_POINT, cause);
		Assert.Equal(8, rule.getTeamPoint(TEAM.BLUE));

		// Equal totals are a draw.
		var even = new GPRuleClassic();
		even.init(new GPRuleClassic.InitInfo { playerTeamTypes = TEAMS, playerCtrl = new PlayerController(), setCount = 1, ruleInfo = info });
		even.startBattle();
		die(even, 0, TEAM.BLUE);
		die(even, 3, TEAM.RED);
		Assert.True(even.judgeMatch(out winner, out cause));
		Assert.Equal(TEAM.INVALID, winner);
	}

	[Fact]
	public void crystalScoresCrystalsHeldAndKillsAndATieGoesToTheTeamThatDiedLess()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 200");
		// crystal_01: 1 point a crystal, 3 a dead opponent, a tie settled by deaths, 3 rounds.
		var info = SingletonBase<MapDataManager>.getInstance().findGpBattleRuleCrystalInfo(gpMap(0));
		var rule = new GPRuleCrystal();
		rule.init(new GPRuleCrystal.InitInfo { playerTeamTypes = TEAMS, setCount = info.roundCount, ruleInfo = info });
		rule.startBattle();
		TEAM winner;
		AbstractGPRule.CAUSE_OF_SETTLEMENT cause;

		// Red picks up four crystals and drops one; blue picks up two and kills a red player.
		for (int i = 0; i < 4; ++i) {
			rule.onGetItem(2, TEAM.RED, ItemTypedef.TYPE.CRYSTAL, true);
		}
		rule.onDropItem(2, TEAM.RED, ItemTypedef.TYPE.CRYSTAL);
		rule.onGetItem(3, TEAM.RED, ItemTypedef.TYPE.BOMB_UP, true);
		rule.onGetItem(0, TEAM.BLUE, ItemTypedef.TYPE.CRYSTAL, true);
		rule.onGetItem(1, TEAM.BLUE, ItemTypedef.TYPE.CRYSTAL, true);
		rule.onPreDyingPlayer(2, TEAM.RED, default(Player.COD), 0, TEAM.BLUE, new IntVector3());
		Assert.Equal(3, rule.getTeamPoint(TEAM.RED));
		Assert.Equal(2 + 3, rule.getTeamPoint(TEAM.BLUE));
		Assert.Equal(3, rule.getMemberPoint(TEAM.RED, 0));

		Assert.False(rule.judgeMatch(out winner, out cause));
		rule.startBattle();
		rule.startBattle();
		Assert.True(rule.judgeMatch(out winner, out cause));
		Assert.Equal(TEAM.BLUE, winner);
		Assert.Equal(AbstractGPRule.CAUSE_OF_SETTLEMENT.TOTAL_POINT, cause);

		// Two more red crystals even the points: red died once, blue never, so blue wins on deaths.
		rule.onGetItem(3, TEAM.RED, ItemTypedef.TYPE.CRYSTAL, true);
		rule.onGetItem(3, TEAM.RED, ItemTypedef.TYPE.CRYSTAL, true);
		Assert.Equal(rule.getTeamPoint(TEAM.BLUE), rule.getTeamPoint(TEAM.RED));
		Assert.True(rule.judgeMatch(out winner, out cause));
		Assert.Equal(TEAM.BLUE, winner);
		Assert.Equal(AbstractGPRule.CAUSE_OF_SETTLEMENT.DEATH_COUNT, cause);
	}

	//---------------------------------------------------------
	// helpers
	//---------------------------------------------------------
	static readonly TEAM[] TEAMS = { TEAM.BLUE, TEAM.BLUE, TEAM.RED, TEAM.RED };

	static GPMapInfoDataTable.GPMapInfoData gpMap(byte mapId)
	{
		return SingletonBase<MapDataManager>.getInstance().getGpMapInfo(new MapDataManager.GPMapID { mapContentType = GPMapInfoTypedef.CONTENT_TYPE.BUILTIN, mapId = mapId });
	}

	static void die(GPRuleClassic rule, int playerIndex, TEAM team)
	{
		rule.onPreDyingPlayer(playerIndex, team, default(Player.COD), -1, TEAM.INVALID, new IntVector3());
	}

	static object field(object o, Type declaring, string name)
	{
		return declaring.GetField(name, ANY).GetValue(o);
	}

	/// <summary>A state machine's current state, with the inner machine of a composite state ("battle/ready").</summary>
	static string stateName(object fsm)
	{
		int index = ((FsmSystem)fsm).curStateIndex;
		var states = (IList)typeof(FsmSystem).GetField("_states", ANY).GetValue(fsm);
		if (index < 0 || index >= states.Count) {
			return "";
		}
		var state = (IFsmState)states[index];
		for (var t = state.GetType(); t != null && !(state is FsmState); t = t.BaseType) {
			var inner = t.GetField("_fsm", ANY | BindingFlags.DeclaredOnly);
			if (inner != null) {
				return state.name + "/" + stateName(inner.GetValue(state));
			}
		}
		return state.name;
	}

	static T framesUntil<T>(Func<T> get, int max)
	{
		for (int i = 0; i < max; ++i) {
			T v = get();
			if (v is bool b ? b : v != null && !(v is UnityEngine.Object o && o == null)) {
				return v;
			}
			EngineRuntime.step();
		}
		throw new Exception("not reached in " + max + " frames");
	}
}
