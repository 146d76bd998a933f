namespace GameTests;

using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using static GameTests.HostRun;

using TEAM = MoveSceneParam.GPTeamParam.TEAM_TYPE;

/// <summary>
/// Grand prix offline: a team left empty refused on the ready screen; a match of each rule set up
/// by presses from the title and played against the computer to its result; then the rules'
/// scoring and win decision on the game's own rule tables. Two teams of two: players 0 and
/// 1 blue, 2 and 3 red; player 0 is the one at the controller.
/// </summary>
public class GrandPrixTests
{
	const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

	//---------------------------------------------------------
	// the ready screen, by presses
	//---------------------------------------------------------
	/// <summary>Presses from the start to the grand prix menu (after its opening movie).</summary>
	static readonly string[] TO_MENU = press(300, "Z", 480, "Z", 540, "Z", 660, "X", 810, "Z", 960, "DownArrow", 990, "Z");
	/// <summary>Then its multiplay page, Offline, and the controller notice closed.</summary>
	static readonly string[] TO_READY = TO_MENU.Concat(press(1400, "Z", 1430, "Z", 1800, "Z")).ToArray();

	[Fact]
	public void theMenusPageToTheRightPlaysThePrologueWhichComesBackToTheMenu()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 1430", TO_MENU.Concat(press(1400, "RightArrow")).ToArray());
		Assert.Equal("Prologue", EventSystem.current.currentSelectedGameObject.name);
		pressWithPanels("Z");
		framesUntil(() => SceneManager.GetActiveScene().name == "CommonMoviePlay", 600);
		Assert.Equal(GPMainMenuScene.GP_PROLOGUE_MOVIE_KEY, GameSceneManager.getInstance().param.commonMoviePlaySceneParam.movieParam.movieKey);
		framesUntil(() => SceneManager.GetActiveScene().name == "GPMainMenu", 3000);
	}

	[Fact]
	public void aThirdPlayerForATeamOfTwoIsRefusedSoNoTeamIsLeftEmpty()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 1830", TO_READY);
		var ui = UnityEngine.Object.FindObjectOfType<GPOfflineReadyUI>();
		pressWithPanels("RightArrow", "DownArrow", "LeftArrow", "Z", "Z");
		var selectors = (GPTeamSelector[])field(panel<GPTeamSelectPanel>(ui), typeof(GPTeamSelectPanel), "_teamSelectors");

		// Two blue, then a third blue: refused, the slot stays open and the panel stays.
		pressWithPanels("LeftArrow", "Z", "LeftArrow", "Z", "LeftArrow", "Z", "Z");
		Assert.True(selectors[0].isFix && selectors[1].isFix);
		Assert.False(selectors[2].isFix);
		Assert.True(panel<GPTeamSelectPanel>(ui).isOpen);
		Assert.False(panel<GPEmblemSelectPanel>(ui).isOpen);

		// Red is taken.
		pressWithPanels("RightArrow", "Z");
		Assert.True(selectors[2].isFix);
		Assert.Equal((int)TEAM.RED, selectors[2].getTeamIndex());
	}

	/// <summary>Right on the map step shows the rule's second map, which the match is played on.</summary>
	[Theory]
	[InlineData(GPMapInfoTypedef.RULE_TYPE.CRYSTAL, 1)]
	[InlineData(GPMapInfoTypedef.RULE_TYPE.CLASSIC, 3)]
	public void theMapStepChoosesTheRulesSecondMapAndTheMatchIsPlayedOnIt(GPMapInfoTypedef.RULE_TYPE ruleType, int mapId)
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 1830", TO_READY);
		var ui = UnityEngine.Object.FindObjectOfType<GPOfflineReadyUI>();
		pressWithPanels(ruleType == GPMapInfoTypedef.RULE_TYPE.CLASSIC ? new[] { "RightArrow", "DownArrow", "LeftArrow", "Z" } : new[] { "DownArrow", "LeftArrow", "Z" });
		pressWithPanels("RightArrow");
		Assert.True(panel<GPMapSelectPanel>(ui).isOpen);
		Assert.Equal("RightMapSelectItem", EventSystem.current.currentSelectedGameObject.name);
		pressWithPanels("Z");
		Assert.Equal(gpMap((byte)mapId), SingletonBase<MapDataManager>.getInstance().getGpMapInfo(GameSceneManager.getInstance().param.mapParam.gpMapId));
		toBattle(ui, 2, "RightArrow");
		Assert.Equal(mapId, GameSceneManager.getInstance().param.mapParam.gpMapId.mapId);
	}

	/// <summary>
	/// Player 1 on the first character, or on the third (the sorted fourth: the third is not yet
	/// bought), in a team of two and of three: the computers' draws end on characters that their
	/// teammates don't hold, and the match starts.
	/// </summary>
	[Theory]
	[InlineData(GPMapInfoTypedef.RULE_TYPE.CRYSTAL, 2, 0)]
	[InlineData(GPMapInfoTypedef.RULE_TYPE.CLASSIC, 3, 3, "RightArrow", "RightArrow")]
	public void aMatchStartsWithPlayer1OnTheFirstOrTheThirdCharacter(GPMapInfoTypedef.RULE_TYPE ruleType, int members, int sorted, params string[] character)
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 1830", TO_READY);
		var ui = UnityEngine.Object.FindObjectOfType<GPOfflineReadyUI>();
		// Classic to the right of crystal; three a team as it stands, two to the left of it.
		pressWithPanels(((ruleType == GPMapInfoTypedef.RULE_TYPE.CLASSIC ? "RightArrow " : "") + (members == 2 ? "DownArrow LeftArrow " : "") + "Z Z").Split(' '));
		toBattle(ui, members, character);
		var p = GameSceneManager.getInstance().param;
		Assert.Equal(members * 2, p.playerCount);
		Assert.Equal(CharacterDataManager.getCharacterId(CharacterDataManager.getInstance().getCharacterInfoFromSorted(sorted)), p.characterParams[0].characterId);
		foreach (var team in Enumerable.Range(0, p.playerCount).GroupBy(i => p.multiplayParam.playerParams[i].team)) {
			Assert.Equal(members, team.Select(i => p.characterParams[i].characterId).Distinct().Count());
		}
	}

	//---------------------------------------------------------
	// a whole match
	//---------------------------------------------------------
	/// <summary>
	/// The player at the controller stands still: in the classic match no one bombs him, in the
	/// crystal match he is bombed more than once, which the maps' gem condition asks (dead_by_other_1).
	/// </summary>
	[Theory]
	[InlineData(GPMapInfoTypedef.RULE_TYPE.CLASSIC, 0, "GPOfflineReady")]
	[InlineData(GPMapInfoTypedef.RULE_TYPE.CRYSTAL, 10, "GPMainMenu")]
	public void aMatchSetUpByPressesIsPlayedAgainstTheComputerAndTheResultShowsTheTeamWithMorePoints(GPMapInfoTypedef.RULE_TYPE ruleType, int gems, string back)
	{
		HostRun.newSaveFolder();
		string log = HostRun.run("--frames 1830", TO_READY);
		Assert.Equal(new[] { "Entry", "Title", "MainMenu", "Title", "CommonMoviePlay", "GPMainMenu", "GPOfflineReady" },
			Regex.Matches(log, @"\[Scene\] load (\S+)").Select(m => m.Groups[1].Value).ToArray());
		var ui = UnityEngine.Object.FindObjectOfType<GPOfflineReadyUI>();
		Assert.Equal("GPRule", EventSystem.current.currentSelectedGameObject.name);
		var save = SaveDataManager.getInstance().systemData;
		uint gemsBefore = save.getGems();
		// The rule (classic to the right of crystal), two a team (down, left); the map; teams
		// blue, blue, red, red; the blue emblem two to the right, the red as it stands.
		if (ruleType == GPMapInfoTypedef.RULE_TYPE.CLASSIC) {
			pressWithPanels("RightArrow");
		}
		// Player 1 takes the next character with its standard costume; each computer's is drawn
		// at a press, drawn again (after the clash notice) while a teammate has it; then to battle.
		pressWithPanels("DownArrow", "LeftArrow", "Z", "Z");
		var scene = toBattle(ui, 2, "RightArrow");
		var p = GameSceneManager.getInstance().param;
		Assert.Equal((ruleType, 2, 4), (p.gpRuleParam.ruleType, p.gpRuleParam.teamMemberCount, p.multiplayParam.maxPlayer));
		Assert.Equal(ruleType, SingletonBase<MapDataManager>.getInstance().getGpMapInfo(p.mapParam.gpMapId).ruleType);
		Assert.Equal(new[] { TEAM.BLUE, TEAM.BLUE, TEAM.RED, TEAM.RED }, p.multiplayParam.playerParams.Take(4).Select(pp => (TEAM)pp.team).ToArray());
		Assert.Equal((2, 1), ((int)p.gpTeamParams[0].emblemId.emblemId, (int)p.gpTeamParams[1].emblemId.emblemId));
		Assert.Equal((4, 3), (p.playerCount, p.npcCount));
		Assert.Equal(BattleDef.CONTROL_TYPE.PLAYER, p.characterParams[0].controlType);
		Assert.Equal(CharacterDataManager.getCharacterId(CharacterDataManager.getInstance().getCharacterInfoFromSorted(1)), p.characterParams[0].characterId);
		framesUntil(() => stateName(field(scene, typeof(AbstractGPBattleSceneBase), "_fsm")) == "matchResult/resultSlideIn", 45000);
		var rule = (AbstractGPRule)field(scene, typeof(AbstractGPBattleSceneBase), "_rule");

		// Every round was played; the computers scored.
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
		// The result screen shows that team's win.
		var resultUI = field(UnityEngine.Object.FindObjectOfType<GPOfflineMultiBattleUI>(), typeof(AbstractGPMultiBattleUIBase), "_resultUI");
		var resultAnimator = (Animator)field(resultUI, typeof(AbstractGPResultUIBase), "_resultAnimator");
		Assert.Equal(winner == TEAM.BLUE, resultAnimator.GetBool("BlueWin"));
		Assert.Equal(winner == TEAM.RED, resultAnimator.GetBool("RedWin"));

		// The winner's presentation ends by turning input on and starting the count of the gems
		// for taking part, saved at once; a press ends the count (none: no count) and the closing
		// choices come up.
		var resultFsm = field(resultUI, typeof(AbstractResultUIBase), "_fsm");
		framesUntil(() => stateName(resultFsm) is "waitForDispReturn" or "retrunSelect", 600);
		Assert.Equal(winner == TEAM.BLUE ? "BlueWin" : "RedWin", resultAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.name);
		Assert.Equal(gemsBefore + (uint)gems, save.getGems());
		// Offline the league score is only noted, never changed.
		Assert.Equal((0u, 0u), (p.multiBattleScoreParam.beforeGpLeagueScore, save.gpLeagueScore));
		if (gems > 0) {
			Assert.Equal("waitForDispReturn", stateName(resultFsm));
			pressWithPanels("Z");
		}
		Assert.Equal("retrunSelect", stateName(resultFsm));
		Assert.Equal("_firstSelectedButton", EventSystem.current.currentSelectedGameObject.name);
		// Rematch, back to the set-up, back to the top.
		pressWithPanels(back == "GPOfflineReady" ? new[] { "DownArrow", "Z" } : new[] { "DownArrow", "DownArrow", "Z" });
		framesUntil(() => SceneManager.GetActiveScene().name == back, 600);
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

	[Fact]
	public void inCharacterSelectPlayer1sViewerShowsTheIconOfItsPadStyle()
	{
		HostRun.newSaveFolder();
		HostRun.run("--frames 1830", TO_READY);
		var ui = UnityEngine.Object.FindObjectOfType<GPOfflineReadyUI>();
		pressWithPanels("DownArrow", "LeftArrow", "Z", "Z");
		foreach (string team in new[] { "LeftArrow", "LeftArrow", "RightArrow", "RightArrow" }) {
			pressWithPanels(team, "Z");
		}
		pressWithPanels("Z", "RightArrow", "RightArrow", "Z", "Z", "Z");
		var characters = panel<GPOfflineCharacterselectPanel>(ui);
		Assert.True(characters.isOpen);
		var viewer = ((GPCharacterSelectViewer[])field(characters, typeof(AbstractGPCharacterSelectPanel), "_characterViewers"))[0];
		object icons = field(viewer, typeof(GPCharacterSelectViewer), "_padStyleIcons");
		Assert.Contains(new[] { "fullKey", "handheld", "joyDual", "joyLeft", "joyRight" },
			name => ((GameObject)icons.GetType().GetField(name).GetValue(icons)).activeSelf);
	}

	//---------------------------------------------------------
	// helpers
	//---------------------------------------------------------


	/// <summary>
	/// Presses each key for 2 frames, 30 frames apart (10 frames into each 30).
	/// </summary>
	static void pressWithPanels(params string[] keys)
	{
		foreach (string key in keys) {
			var code = Enum.Parse<KeyCode>(key);
			for (int f = 0; f < 30; ++f) {
				if (f == 10 || f == 12) {
					Input.setKey(code, f == 10);
				}
				EngineRuntime.step();
			}
		}
	}

	/// <summary>
	/// From the map step: the teams, blue ones first, of members each; the emblems; player 1 takes
	/// the character that the presses show, the computers theirs; the battle scene is loaded.
	/// </summary>
	static GPOfflineMultiBattleScene toBattle(GPOfflineReadyUI ui, int members, params string[] character)
	{
		foreach (string team in new[] { "LeftArrow", "RightArrow" }) {
			for (int i = 0; i < members; ++i) {
				pressWithPanels(team, "Z");
			}
		}
		pressWithPanels("Z");
		pressWithPanels("RightArrow", "RightArrow", "Z", "Z", "Z");
		var characters = panel<GPOfflineCharacterselectPanel>(ui);
		Assert.True(characters.isOpen);
		pressWithPanels(character.Concat(new[] { "Z", "Z" }).ToArray());
		for (int i = 0; i < 30 && stateName(field(characters, typeof(PanelButtonSelector), "_fsm")) != "allFix"; ++i) {
			pressWithPanels("Z");
		}
		pressWithPanels("Z");
		return framesUntil(() => UnityEngine.Object.FindObjectOfType<GPOfflineMultiBattleScene>(), 600);
	}

	static T panel<T>(GPOfflineReadyUI ui) where T : PanelButtonSelector
	{
		return ui.GetComponentsInChildren<T>(true).Single();
	}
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
