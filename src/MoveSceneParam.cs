/// <summary>
/// シーン間パラメータ.
/// What one scene hands to the next through GameSceneManager.param: the players, the rule, the
/// map, the story position, network settings and battle results. init allocates and resets
/// everything; each part also resets on its own.
/// </summary>
public struct MoveSceneParam
{
	/// <summary>
	/// Capacity of a slot's item list.
	/// </summary>
	private const int ITEM_MAX = 128;

	//=========================================================================
	// キャラクター
	//=========================================================================
	/// <summary>
	/// One player slot: who controls it and with which character, accessory and status.
	/// </summary>
	public class CharacterParam
	{
		public BattleDef.CONTROL_TYPE controlType = BattleDef.CONTROL_TYPE.NONE;
		public CharacterDataManager.CharacterID characterId = CharacterDataManager.CharacterID.INVALID_ID;
		public CharacterDataManager.TopKnotID topKnotId = CharacterDataManager.TopKnotID.INVALID_ID;
		public int statusId = 0;

		/// <summary>
		/// Empties the slot.
		/// </summary>
		public void reset()
		{
			controlType = BattleDef.CONTROL_TYPE.NONE;
			characterId = CharacterDataManager.CharacterID.INVALID_ID;
			topKnotId = CharacterDataManager.TopKnotID.INVALID_ID;
			statusId = 0;
		}
	}

	//=========================================================================
	// ルール
	//=========================================================================
	/// <summary>
	/// Battle rule: equipment points, set count and time limit packed in one byte, and the rule
	/// flags (the same form the network room info carries).
	/// </summary>
	public struct RuleParam
	{
		/// <summary>
		/// Rule options, one bit each.
		/// </summary>
		public enum RULE_FLAG
		{
			USE_DEFAULT_START_POINT = 0,
			USE_PRESSURE_BLOCK,
			SKULL_ENABLE,
			USE_SKILL,
			REVENGE_CART,
			USE_TEAM_BATTLE,
			USE_SUPPLY_BLOCK,
		}

		private const int SET_COUNT_START_BIT = 0;
		private const int TIME_LIMIT_START_BIT = 4;
		private const int PACKED_BIT_COUNT = 4;

		public ushort equipmentItemPoint;
		/// <summary>Set count in bits 0-3, time limit (minutes) in bits 4-7.</summary>
		public byte setCountAndTimeLimit;
		public Bit8 ruleFlags;

		/// <summary>
		/// A rule with the given numbers and the listed flags on (the others off).
		/// </summary>
		public RuleParam(int equipmentItemPoint, int setCount, int timeLimit, params RULE_FLAG[] flags)
		{
			this.equipmentItemPoint = (ushort)equipmentItemPoint;
			this.setCountAndTimeLimit = 0;
			this.ruleFlags = new Bit8();
			setSetCount(setCount);
			setTimeLimit(timeLimit);
			if (flags != null) {
				for (int i = 0; i < flags.Length; ++i) {
					setRuleFlag(flags[i], true);
				}
			}
		}

		/// <summary>
		/// The defaults of the rule settings screen (RuleDef).
		/// </summary>
		public void reset()
		{
			equipmentItemPoint = (ushort)RuleDef.ItemEquipment.getDefaultValue();
			setCountAndTimeLimit = 0;
			ruleFlags = new Bit8();
			setSetCount(RuleDef.SetCount.getDefaultValue());
			setTimeLimit(RuleDef.TimeLimit.getDefaultValue());
			setRuleFlag(RULE_FLAG.USE_DEFAULT_START_POINT, RuleDef.StartPosition.getDefaultValue());
			setRuleFlag(RULE_FLAG.USE_PRESSURE_BLOCK, RuleDef.PressureBlock.getDefaultValue());
			setRuleFlag(RULE_FLAG.SKULL_ENABLE, RuleDef.Skull.getDefaultValue());
			setRuleFlag(RULE_FLAG.USE_SKILL, RuleDef.Skill.getDefaultValue());
			setRuleFlag(RULE_FLAG.REVENGE_CART, RuleDef.RevengeCart.getDefaultValue());
			setRuleFlag(RULE_FLAG.USE_TEAM_BATTLE, RuleDef.TeamBattle.getDefaultValue());
			setRuleFlag(RULE_FLAG.USE_SUPPLY_BLOCK, RuleDef.SupplyBlock.getDefaultValue());
		}

		public uint getEquipmentItemPoint()
		{
			return equipmentItemPoint;
		}

		public int getSetCount()
		{
			return BitUtility.decompressFromBit8(setCountAndTimeLimit, SET_COUNT_START_BIT, PACKED_BIT_COUNT);
		}

		public void setSetCount(int setCount)
		{
			int timeLimit = getTimeLimit();
			setCountAndTimeLimit = (byte)(BitUtility.compressToBit8(setCount, SET_COUNT_START_BIT, PACKED_BIT_COUNT)
				| BitUtility.compressToBit8(timeLimit, TIME_LIMIT_START_BIT, PACKED_BIT_COUNT));
		}

		/// <summary>
		/// 制限時間 (minutes).
		/// </summary>
		public int getTimeLimit()
		{
			return BitUtility.decompressFromBit8(setCountAndTimeLimit, TIME_LIMIT_START_BIT, PACKED_BIT_COUNT);
		}

		public void setTimeLimit(int timeLimit)
		{
			int setCount = getSetCount();
			setCountAndTimeLimit = (byte)(BitUtility.compressToBit8(setCount, SET_COUNT_START_BIT, PACKED_BIT_COUNT)
				| BitUtility.compressToBit8(timeLimit, TIME_LIMIT_START_BIT, PACKED_BIT_COUNT));
		}

		public bool getRuleFlag(RULE_FLAG flag)
		{
			return ruleFlags.isUp((int)flag);
		}

		public void setRuleFlag(RULE_FLAG flag, bool isOn)
		{
			if (isOn) { ruleFlags.up((int)flag); }
			else { ruleFlags.drop((int)flag); }
		}
	}

	/// <summary>
	/// Grand-prix rule: the rule kind and the members of a team.
	/// </summary>
	public struct GPRuleParam
	{
		public GPMapInfoTypedef.RULE_TYPE ruleType;
		public int teamMemberCount;

		public void reset()
		{
			ruleType = RuleDef.GPRule.getDefaultValue();
			teamMemberCount = RuleDef.GPTeamMemberCount.getDefaultValue();
		}
	}

	/// <summary>
	/// Rule of the local battle: the strength of the computer players.
	/// </summary>
	public struct LocalBattleRuleParam
	{
		public enum NPC_TYPE
		{
			NONE = 0,
			WEAK,
			NORMAL,
			STRONG,
		}

		public NPC_TYPE npcType;

		public void reset()
		{
			npcType = (NPC_TYPE)RuleDef.NPCType.getDefaultValue();
		}
	}

	//=========================================================================
	// マップ
	//=========================================================================
	/// <summary>
	/// The map to play and which table it comes from.
	/// </summary>
	public struct MapParam
	{
		public enum MAP_TYPE
		{
			INVALID = -1,
			STORY = 0,
			MULTI,
			GRAND_PRIX,
		}

		public MAP_TYPE mapType;
		public MapDataManager.StoryMapID storyMapId;
		public MapDataManager.MultiMapID multiMapId;
		public MapDataManager.GPMapID gpMapId;

		public int worldId
		{
			get { return storyMapId.worldId; }
		}

		public int stageId
		{
			get { return storyMapId.stageId; }
		}

		public void reset()
		{
			mapType = MAP_TYPE.INVALID;
			storyMapId = MapDataManager.StoryMapID.INVALID_ID;
			multiMapId = MapDataManager.MultiMapID.INVALID_ID;
			gpMapId = MapDataManager.GPMapID.INVALID_ID;
		}

		/// <summary>
		/// A null row leaves the parameter unchanged.
		/// </summary>
		public void set(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
		{
			if (storyMapInfo == null) {
				return;
			}
			mapType = MAP_TYPE.STORY;
			storyMapId.set(storyMapInfo);
		}

		public void set(MultiMapInfoDataTable.MultiMapInfoData multiMapInfo)
		{
			if (multiMapInfo == null) {
				return;
			}
			mapType = MAP_TYPE.MULTI;
			multiMapId.set(multiMapInfo);
		}

		public void set(GPMapInfoDataTable.GPMapInfoData gpMapInfo)
		{
			if (gpMapInfo == null) {
				return;
			}
			mapType = MAP_TYPE.GRAND_PRIX;
			gpMapId.set(gpMapInfo);
		}
	}

	//=========================================================================
	// ストーリー
	//=========================================================================
	/// <summary>
	/// The story world and stage being played.
	/// </summary>
	public struct StoryParam
	{
		public byte worldId;
		public byte stageId;

		/// <summary>
		/// A null row leaves the parameter unchanged.
		/// </summary>
		public void set(StoryFlowDataTable.StoryFlowData storyFlowInfo)
		{
			if (storyFlowInfo == null) {
				return;
			}
			worldId = storyFlowInfo.worldId;
			stageId = storyFlowInfo.stageId;
		}

		public void set(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
		{
			if (storyMapInfo == null) {
				return;
			}
			worldId = storyMapInfo.worldId;
			stageId = storyMapInfo.stageId;
		}
	}

	/// <summary>
	/// The movie to play: its key in the movie table and the file index within it.
	/// </summary>
	public struct MovieParam
	{
		public string movieKey;
		public int movieIndex;

		public void setKey(string key)
		{
			movieKey = key;
		}

		public void setIndex(int index)
		{
			movieIndex = index;
		}

		public void reset()
		{
			movieKey = string.Empty;
			movieIndex = 0;
		}
	}

	/// <summary>
	/// A movie played outside the story, and the scene to return to after it.
	/// </summary>
	public struct CommonMoviePlaySceneParam
	{
		public MovieParam movieParam;
		public string returnSceneName;

		public void setReturnSceneName(string sceneName)
		{
			returnSceneName = sceneName;
		}

		/// <summary>
		/// True when a movie and the scene to return to are both set.
		/// </summary>
		public bool isValid()
		{
			return !string.IsNullOrEmpty(movieParam.movieKey)
				&& movieParam.movieIndex >= 0
				&& !string.IsNullOrEmpty(returnSceneName);
		}

		public void reset()
		{
			movieParam.reset();
			returnSceneName = string.Empty;
		}
	}

	//=========================================================================
	// マルチプレイ
	//=========================================================================
	/// <summary>
	/// Players of a multi battle: name, wins and team of each slot, and the room size.
	/// </summary>
	public struct MultiplayParam
	{
		/// <summary>
		/// One player's name, wins and team (-1: none).
		/// </summary>
		public struct PlayerParam
		{
			public string playerName;
			public LocaleManager.LANGUAGE playerNameLang;
			public int winCount;
			public int team;

			public static PlayerParam create()
			{
				return new PlayerParam()
				{
					playerName = string.Empty,
					playerNameLang = LocaleManager.DEFAULT_LANG_DEF,
					winCount = 0,
					team = -1,
				};
			}
		}

		public PlayerParam[] playerParams;
		public int maxPlayer;

		public static MultiplayParam create()
		{
			MultiplayParam param = new MultiplayParam();
			param.playerParams = new PlayerParam[BattleDef.PLAYER_MAX];
			param.reset();
			param.resetMaxPlayer();
			return param;
		}

		/// <summary>
		/// Empties every player.
		/// </summary>
		public void reset()
		{
			for (int i = 0; i < playerParams.Length; ++i) {
				playerParams[i] = PlayerParam.create();
			}
		}

		public void resetMaxPlayer()
		{
			maxPlayer = RuleDef.PlayerMax.getDefaultValue();
		}

		/// <summary>
		/// Splits the grand-prix players into the two teams: the first half blue, the rest red.
		/// </summary>
		public void setDefaultGPTeam()
		{
			for (int i = 0; i < playerParams.Length; ++i) {
				if (i >= BattleDef.GP_PLAYER_MAX) {
					playerParams[i].team = (int)GPTeamParam.TEAM_TYPE.INVALID;
				}
				else if (i < BattleDef.GP_TEAM_MEMBER_MAX) {
					playerParams[i].team = (int)GPTeamParam.TEAM_TYPE.BLUE;
				}
				else {
					playerParams[i].team = (int)GPTeamParam.TEAM_TYPE.RED;
				}
			}
		}
	}

	/// <summary>
	/// One grand-prix team: its leader slot and emblem.
	/// </summary>
	public struct GPTeamParam
	{
		public enum TEAM_TYPE
		{
			INVALID = -1,
			BLUE = 0,
			RED = 1,
			/// <summary>The second team (red).</summary>
			TEAM_01 = RED,
		}

		public int leaderIndex;
		public EmblemDataManager.EmblemID emblemId;

		public void reset()
		{
			leaderIndex = -1;
			emblemId = EmblemDataManager.EmblemID.INVALID_ID;
		}
	}

	/// <summary>
	/// Teams of a standard team battle.
	/// </summary>
	public struct TeamBattleParam
	{
		public struct TeamParam
		{
			public int winCount;
		}

		public TeamParam[] teamParams;

		public static TeamBattleParam create()
		{
			TeamBattleParam param = new TeamBattleParam();
			param.teamParams = new TeamParam[BattleDef.TEAM_MAX];
			return param;
		}

		public void reset()
		{
			for (int i = 0; i < teamParams.Length; ++i) {
				teamParams[i].winCount = 0;
			}
		}
	}

	//=========================================================================
	// ネットワーク
	//=========================================================================
	/// <summary>
	/// Network battle settings handed to the battle scene.
	/// </summary>
	public struct NetBattleParam
	{
		public int myPlayerIndex;
		/// <summary>Input delay in frames.</summary>
		public uint inputDelay;
	}

	/// <summary>
	/// Who may join the network room.
	/// </summary>
	public struct NetBattleRoomSetting
	{
		public enum ROOM_TYPE : byte
		{
			OPEN = 0,
			FRIEND = 1,
			NUMBER = 2,
			TEAM_FRIEND = 3,
			TEAM_NUMBER = 4,
			/// <summary>Joined through an invitation.</summary>
			INVITEE = 5,
			INVALID = 0xFF,
		}

		public const ROOM_TYPE ROOMTYPE_OPEN = ROOM_TYPE.OPEN;
		public const ROOM_TYPE ROOMTYPE_JOIN_FRIEND = ROOM_TYPE.FRIEND;
		public const ROOM_TYPE ROOMTYPE_JOIN_NUMBER = ROOM_TYPE.NUMBER;
		public const ROOM_TYPE ROOMTYPE_JOIN_TEAM_FRIEND = ROOM_TYPE.TEAM_FRIEND;
		public const ROOM_TYPE ROOMTYPE_JOIN_TEAM_NUMBER = ROOM_TYPE.TEAM_NUMBER;

		/// <summary>
		/// A setting with no room type.
		/// </summary>
		public static readonly NetBattleRoomSetting INVALID = new NetBattleRoomSetting() { roomType = ROOM_TYPE.INVALID };

		public ROOM_TYPE roomType;

		public byte getRoomType()
		{
			return (byte)roomType;
		}

		public void setRoomType(byte type)
		{
			roomType = (ROOM_TYPE)type;
		}

		public void reset()
		{
			roomType = (ROOM_TYPE)RuleDef.RoomType.getDefaultValue();
		}
	}

	/// <summary>
	/// Whether the controller advice was already shown in each mode this session.
	/// </summary>
	public struct RecommendControllerParam
	{
		public bool isOpenOffline;
		public bool isOpenLocal;
		public bool isOpenOnline;
	}

	//=========================================================================
	// 戦績
	//=========================================================================
	/// <summary>
	/// Scores around a multi battle: the values before it, the bonuses and penalties it gave, and
	/// the opponents' league scores.
	/// </summary>
	public struct MultiBattleScoreParam
	{
		/// <summary>
		/// Gems earned, by reason.
		/// </summary>
		public struct GemsBonus
		{
			public uint participateInMultiBattleBonus;
			public uint victoryBonus;
			public uint dailyVictoryBonus;
			public uint winningStreakBonus;
			public uint boobyBonus;
			public uint notVictoryNorBoobyBonus;
			public uint defeatBonus;

			public static GemsBonus create()
			{
				return new GemsBonus();
			}

			public void reset()
			{
				this = new GemsBonus();
			}

			public void add(GemsBonus other)
			{
				participateInMultiBattleBonus += other.participateInMultiBattleBonus;
				victoryBonus += other.victoryBonus;
				dailyVictoryBonus += other.dailyVictoryBonus;
				winningStreakBonus += other.winningStreakBonus;
				boobyBonus += other.boobyBonus;
				notVictoryNorBoobyBonus += other.notVictoryNorBoobyBonus;
				defeatBonus += other.defeatBonus;
			}

			public uint getSum()
			{
				return participateInMultiBattleBonus + victoryBonus + dailyVictoryBonus + winningStreakBonus
					+ boobyBonus + notVictoryNorBoobyBonus + defeatBonus;
			}
		}

		/// <summary>
		/// League score gained in a standard league battle, by reason.
		/// </summary>
		public struct LeagueScoreBonus
		{
			public uint victoryBonus;
			public uint dailyVictoryBonus;
			public uint winningStreakBonus;
			public uint giantKillingBonus;
			public uint roundWinCountBonus;
			public uint rankUpBonus;

			public static LeagueScoreBonus create()
			{
				return new LeagueScoreBonus();
			}

			public uint getSum()
			{
				return victoryBonus + dailyVictoryBonus + winningStreakBonus + giantKillingBonus + roundWinCountBonus + rankUpBonus;
			}
		}

		/// <summary>
		/// League score lost in a standard league battle, by reason.
		/// </summary>
		public struct LeagueScorePenarty
		{
			public uint boobyPenarty;
			public uint giantKillingPenarty;
			public uint defeatPenartyOfAllRound;
			public uint rankDownPenarty;

			public static LeagueScorePenarty create()
			{
				return new LeagueScorePenarty();
			}

			public uint getSum()
			{
				return boobyPenarty + giantKillingPenarty + defeatPenartyOfAllRound + rankDownPenarty;
			}
		}

		/// <summary>
		/// Grand-prix league score gained, by reason.
		/// </summary>
		public struct GPLeagueScoreBonus
		{
			public uint victoryBonus;
			public uint winningStreakBonus;
			public uint rankUpBonus;

			public static GPLeagueScoreBonus create()
			{
				return new GPLeagueScoreBonus();
			}

			public void add(GPLeagueScoreBonus other)
			{
				victoryBonus += other.victoryBonus;
				winningStreakBonus += other.winningStreakBonus;
				rankUpBonus += other.rankUpBonus;
			}

			public uint calcSum()
			{
				return victoryBonus + winningStreakBonus + rankUpBonus;
			}
		}

		/// <summary>
		/// Grand-prix league score lost, by reason.
		/// </summary>
		public struct GPLeagueScorePenarty
		{
			public uint defeatPenarty;
			public uint disconnectPenarty;
			public uint rankDownPenarty;

			public static GPLeagueScorePenarty create()
			{
				return new GPLeagueScorePenarty();
			}

			public void add(GPLeagueScorePenarty other)
			{
				defeatPenarty += other.defeatPenarty;
				disconnectPenarty += other.disconnectPenarty;
				rankDownPenarty += other.rankDownPenarty;
			}

			public uint calcSum()
			{
				return defeatPenarty + disconnectPenarty + rankDownPenarty;
			}
		}

		public uint beforeGems;
		public uint beforeLeagueScore;
		public uint beforeGpLeagueScore;
		public GemsBonus gemsBonus;
		public LeagueScoreBonus leagueScoreBonus;
		public LeagueScorePenarty leagueScorePenarty;
		public GPLeagueScoreBonus gpLeagueScoreBonus;
		public GPLeagueScorePenarty gpLeagueScorePenarty;
		/// <summary>League score of each player slot.</summary>
		public uint[] playerLeagueScores;

		public static MultiBattleScoreParam create()
		{
			MultiBattleScoreParam param = new MultiBattleScoreParam();
			param.playerLeagueScores = new uint[BattleDef.PLAYER_MAX];
			return param;
		}

		/// <summary>
		/// Clears everything but the opponents' scores.
		/// </summary>
		public void reset()
		{
			beforeGems = 0;
			beforeLeagueScore = 0;
			beforeGpLeagueScore = 0;
			resetGemsBonus();
			resetScoreBonusAndPenarty();
			resetGpScoreBonusAndPenarty();
		}

		public void resetGemsBonus()
		{
			gemsBonus = GemsBonus.create();
		}

		public void resetScoreBonusAndPenarty()
		{
			leagueScoreBonus = LeagueScoreBonus.create();
			leagueScorePenarty = LeagueScorePenarty.create();
		}

		public void resetGpScoreBonusAndPenarty()
		{
			gpLeagueScoreBonus = GPLeagueScoreBonus.create();
			gpLeagueScorePenarty = GPLeagueScorePenarty.create();
		}

		public void resetPlayerLeagueScores()
		{
			for (int i = 0; i < playerLeagueScores.Length; ++i) {
				playerLeagueScores[i] = 0;
			}
		}
	}

	//=========================================================================
	// フィールド変数
	//=========================================================================
	public CharacterParam[] characterParams;
	/// <summary>Character slots chosen in a network room.</summary>
	public CharacterParam[] networkCharacterParams;
	/// <summary>Items each player slot starts the battle with.</summary>
	public PlayerItemBase[] items;
	public int playerCount;
	public int npcCount;

	public RuleParam ruleParam;
	public GPRuleParam gpRuleParam;
	public LocalBattleRuleParam localBattleRuleParam;
	public MapParam mapParam;
	/// <summary>Map chosen in a network room.</summary>
	public MapParam networkMapParam;
	public StoryParam storyParam;
	public MovieParam movieParam;
	public CommonMoviePlaySceneParam commonMoviePlaySceneParam;

	public MultiplayParam multiplayParam;
	/// <summary>Players of a network room.</summary>
	public MultiplayParam networkMultiPlayParam;
	public GPTeamParam[] gpTeamParams;
	public TeamBattleParam teamBattleParam;
	/// <summary>Player slot (or team) that won the last battle.</summary>
	public int winnerNumber;

	public NetBattleParam netBattleParam;
	public NetBattleRoomSetting netBattleRoomSetting;
	public InternetReadyScene.START_TYPE internetReadyStartType;
	public GPInternetReadyScene.START_TYPE gpInternetReadyStartType;
	public LocalNetReadyScene.START_TYPE localNetReadyStartType;
	public GPLocalNetReadyScene.START_TYPE gpLocalNetReadyStartType;
	/// <summary>Grand-prix network members in this station.</summary>
	public int gpNetMemberInStation;
	/// <summary>Most grand-prix network members any station has.</summary>
	public int gpNetMemberMaxInAllStation;
	public EmblemDataManager.EmblemID gpNetworkMyEmblemId;

	public MultiBattleScoreParam multiBattleScoreParam;
	public RecommendControllerParam recommendController;
	public RecommendControllerParam recommendGPController;
	/// <summary>The terms of use were opened this session.</summary>
	public bool isOpenUserPolicy;

	//=========================================================================
	// 関数
	//=========================================================================
	/// <summary>
	/// 初期化: allocates every part and puts it in its starting state.
	/// </summary>
	public void init()
	{
		characterParams = new CharacterParam[BattleDef.PLAYER_MAX];
		networkCharacterParams = new CharacterParam[BattleDef.PLAYER_MAX];
		items = new PlayerItemBase[BattleDef.PLAYER_MAX];
		resetCharacterParams();
		resetNetworkCharacterParams();
		resetItems();
		playerCount = 0;
		npcCount = 0;

		ruleParam = new RuleParam();
		ruleParam.reset();
		gpRuleParam.reset();
		localBattleRuleParam.reset();
		mapParam.reset();
		networkMapParam.reset();
		storyParam = new StoryParam();
		movieParam.reset();
		commonMoviePlaySceneParam.reset();

		multiplayParam = MultiplayParam.create();
		networkMultiPlayParam = MultiplayParam.create();
		gpTeamParams = new GPTeamParam[BattleDef.GP_TEAM_MAX];
		resetGPTeamParams();
		teamBattleParam = TeamBattleParam.create();
		winnerNumber = -1;

		netBattleParam = new NetBattleParam();
		netBattleRoomSetting.reset();
		internetReadyStartType = default(InternetReadyScene.START_TYPE);
		gpInternetReadyStartType = default(GPInternetReadyScene.START_TYPE);
		localNetReadyStartType = default(LocalNetReadyScene.START_TYPE);
		gpLocalNetReadyStartType = default(GPLocalNetReadyScene.START_TYPE);
		gpNetMemberInStation = 0;
		gpNetMemberMaxInAllStation = 0;
		gpNetworkMyEmblemId = EmblemDataManager.EmblemID.INVALID_ID;

		multiBattleScoreParam = MultiBattleScoreParam.create();
		multiBattleScoreParam.reset();
		recommendController = new RecommendControllerParam();
		recommendGPController = new RecommendControllerParam();
		isOpenUserPolicy = false;
	}

	public void resetCharacterParams()
	{
		for (int i = 0; i < characterParams.Length; ++i) {
			characterParams[i] = new CharacterParam();
		}
	}

	public void resetNetworkCharacterParams()
	{
		for (int i = 0; i < networkCharacterParams.Length; ++i) {
			networkCharacterParams[i] = new CharacterParam();
		}
	}

	/// <summary>
	/// Every slot starts with an empty battle item set.
	/// </summary>
	public void resetItems()
	{
		for (int i = 0; i < items.Length; ++i) {
			PlayerItemBase item = new PlayerItemBase();
			item.init(PlayerController.createPlayerItem(PlayerController.SCENE_TYPE.BATTLE), ITEM_MAX);
			items[i] = item;
		}
	}

	public void resetGPTeamParams()
	{
		for (int i = 0; i < gpTeamParams.Length; ++i) {
			gpTeamParams[i].reset();
		}
	}
}
