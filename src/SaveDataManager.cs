using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using hxnn.account;

/// <summary>
/// セーブデータ管理.
/// Holds the system data (settings and progress shared by every mode) and the story data (the
/// story run), and reads and writes them as JSON files under Application.persistentDataPath:
/// system.json and story.json. Loads and saves run as a coroutine, one file a frame;
/// isWorking stays true until the last one is done.
/// </summary>
public class SaveDataManager : SingletonBaseWithGameObject<SaveDataManager>
{
	//=========================================================================
	// 定義
	//=========================================================================
	/// <summary>
	/// セーブデータのバージョンアップ時の初期化処理.
	/// </summary>
	public interface IInitSaveDataAtVersionUp
	{
		/// <summary>
		/// Brings data saved before this version up to it.
		/// </summary>
		void init(SystemData systemData, StoryData storyData);
	}

	/// <summary>
	/// データアクセス開始/終了の通知先.
	/// </summary>
	public interface IDataAccessListener
	{
		void onStartDataAccess();
		void onEndDataAccess();
	}

	/// <summary>
	/// PC environment setting slots of SystemData (getSteamSettingAt).
	/// </summary>
	public enum STEAM_WORK_INDEX
	{
		/// <summary>Preset (-1 when the details match no preset).</summary>
		EASY = 0,
		/// <summary>Index into OptionUI.ENV_RESOLUTION_VALUE.</summary>
		RESOLUTION,
		TEXTURE,
		ANTI_ALIASING,
		SHADOW,
		LIGHT,
		/// <summary>Frame-rate warning on (1) or off (0).</summary>
		VSYNC,
		MAX,
	}

	/// <summary>
	/// Names of the system data's environment settings.
	/// </summary>
	public static class SystemDataManager
	{
		/// <summary>
		/// Same slots as STEAM_WORK_INDEX.
		/// </summary>
		public enum STEAM_SETTING
		{
			EASY = STEAM_WORK_INDEX.EASY,
			RESOLUTION = STEAM_WORK_INDEX.RESOLUTION,
			TEXTURE = STEAM_WORK_INDEX.TEXTURE,
			ANTI_ALIASING = STEAM_WORK_INDEX.ANTI_ALIASING,
			SHADOW = STEAM_WORK_INDEX.SHADOW,
			LIGHT = STEAM_WORK_INDEX.LIGHT,
			VSYNC = STEAM_WORK_INDEX.VSYNC,
		}
	}

	//=========================================================================
	// システムデータ
	//=========================================================================
	/// <summary>
	/// システムデータ: settings, gems, league scores, unlocks and story records.
	/// </summary>
	[Serializable]
	public class SystemData
	{
		//---------------------------------------------------------
		// 定数
		//---------------------------------------------------------
		/// <summary>
		/// 各種設定 (one bit each).
		/// </summary>
		public enum VARIOUS_SETTING
		{
			VIBRATION = 0,
			MATCH_WITH_ANYONE,
			FIX_MULTI_BATTLE_CAMERA,
			SEND_LEAGUE_SCORE_TO_RANKING_SERVER,
			DURING_LEAGUE_BATTLE,
			DURING_GP_LEAGUE_BATTLE,
			ACCEPT_TERMS_AND_SERVICES,
		}

		/// <summary>
		/// 各種フラグ: one-time notices, up while still to be shown.
		/// </summary>
		public enum VARIOUS_FLAG
		{
			NEED_SHOW_GP_OPENING_MOVIE = 0,
			NEED_WORLD_ADDITION_NOTICE,
		}

		/// <summary>
		/// 最後に遊んだ情報.
		/// </summary>
		public enum LAST_PLAY_INFO
		{
			/// <summary>false: standard, true: grand prix.</summary>
			GAME_MODE = 0,
		}

		/// <summary>
		/// ストーリーカメラ操作タイプ (storyCameraOperationType); the other types fix the camera
		/// on a preset.
		/// </summary>
		public struct STORY_CAMERA_OPERATION_TYPE
		{
			/// <summary>The player moves the camera; its index is saved in StoryData.</summary>
			public const int MANUAL = 0;
		}

		/// <summary>
		/// 適用する設定. Bit 0 is the button adjustment, which is not kept in this data.
		/// </summary>
		[Flags]
		public enum APPLY_STEAM_SETTING_FLAG
		{
			/// <summary>Forced language of LocaleManager.</summary>
			LANGUAGE = 1 << 1,
			/// <summary>Master volumes of SoundManager.</summary>
			VOLUME = 1 << 2,
			/// <summary>Screen resolution.</summary>
			RESOLUTION = 1 << 3,
			/// <summary>Texture size limit.</summary>
			TEXTURE_QUALITY = 1 << 4,
			/// <summary>Anti-aliasing samples.</summary>
			ANTI_ALIASING = 1 << 5,
			/// <summary>Shadow distance.</summary>
			SHADOW = 1 << 6,
			ALL = 0xFF,
		}

		/// <summary>language value meaning "use the system language".</summary>
		private const byte LANGUAGE_SYSTEM = 0xFF;

		private const int DIFFICULTY_MAX = 3;
		private const int WORLD_MAX = 32;
		private const int TROPHY_PROGRESS_MAX = 8;
		private const int ACCESSORY_CATEGORY_MAX = 64;

		/// <summary>Default environment settings: the balanced preset at 1280x720, no warning.</summary>
		private static readonly int[] DEFAULT_STEAM_SETTINGS = new int[(int)STEAM_WORK_INDEX.MAX] { 1, 0, 1, 1, 2, 1, 0 };
		/// <summary>Anti-aliasing samples by setting.</summary>
		private static readonly int[] ANTI_ALIASING_SAMPLES = new int[] { 0, 2, 4 };
		/// <summary>masterTextureLimit in battle by setting (performance, balanced, quality).</summary>
		private static readonly int[] BATTLE_TEXTURE_LIMITS = new int[] { 2, 1, 0 };
		/// <summary>Shadow distance in battle by setting: off, following the players (from the
		/// nearest), far.</summary>
		private static readonly float[] BATTLE_SHADOW_DISTANCES = new float[] { 0.0f, 10.0f, 100.0f };
		/// <summary>Shadow distance outside battles.</summary>
		private const float MENU_SHADOW_DISTANCE = 50.0f;

		//---------------------------------------------------------
		// フィールド変数 (saved)
		//---------------------------------------------------------
		/// <summary>Number of version-up steps applied.</summary>
		[SerializeField] private uint _version = 0;

		/// <summary>LocaleManager.LANGUAGE, or LANGUAGE_SYSTEM.</summary>
		public byte language = LANGUAGE_SYSTEM;
		public float bgmVolume = SoundManager.DEFAULT_MASTER_VOLUME;
		public float seVolume = SoundManager.DEFAULT_MASTER_VOLUME;
		public float voiceVolume = SoundManager.DEFAULT_MASTER_VOLUME;

		public uint gems = 0;
		public uint leagueScore = 0;
		public uint leagueWinningStreakCount = 0;
		public long leagueDailyVictoryTime = 0;
		public uint gpLeagueScore = 0;
		public uint gpLeagueWinningStreakCount = 0;
		/// <summary>NetworkManager.RandomMatchSettings.TYPE.</summary>
		public byte networkRandomMatchingType = 0;
		/// <summary>STORY_CAMERA_OPERATION_TYPE, or 1 to 3 for the fixed presets.</summary>
		public int storyCameraOperationType = STORY_CAMERA_OPERATION_TYPE.MANUAL;
		public uint storyClearCount = 0;

		public Bit16 variousFlags = new Bit16();
		public Bit8 lastPlayInfos = new Bit8();
		public Bit32 triedWorldIdBits = new Bit32();

		public Bit32 usableCharacterIdBits = new Bit32();
		public Bit32 usablePlatformSpecificCharacterIdBits = new Bit32();
		public Bit32 permitBuyShopCharacterBits = new Bit32();
		public Bit32 showPermitBuyShopCharacterBits = new Bit32();
		public Bit32 permitBuyShopPlatformSpecificCharacterBits = new Bit32();
		public Bit32 showPermitBuyShopPlatformSpecificCharacterBits = new Bit32();
		public Bit32 permitUseAocCharacterBits = new Bit32();
		public Bit32 showPermitUseAocCharacterBits = new Bit32();

		public Bit64 permitBuyShopTopKnotBits = new Bit64();
		public Bit64 showPermitBuyShopTopKnotBits = new Bit64();
		public Bit64 permitBuyShopPlatformSpecificTopKnotBits = new Bit64();
		public Bit64 showPermitBuyShopPlatformSpecificTopKnotBits = new Bit64();
		/// <summary>Opened grades of each accessory category, one bit a grade.</summary>
		public ushort[] usableAccessoryIds2 = new ushort[ACCESSORY_CATEGORY_MAX];
		public ushort[] usablePlatformSpecificAccessoryIds = new ushort[ACCESSORY_CATEGORY_MAX];

		[SerializeField] private Bit32 _variousSettings = new Bit32();
		[SerializeField] private Bit64 _usableBuiltinMultiMapBits = new Bit64();
		/// <summary>Cleared worlds, one Bit32 a difficulty.</summary>
		[SerializeField] private Bit32[] _clearedWorldBits = new Bit32[DIFFICULTY_MAX];
		/// <summary>Best score of each world, DIFFICULTY_MAX x WORLD_MAX.</summary>
		[SerializeField] private uint[] _worldScores = new uint[DIFFICULTY_MAX * WORLD_MAX];
		[SerializeField] private int[] _trophyProgress = new int[TROPHY_PROGRESS_MAX];
		[SerializeField] private int[] _steamSettings = (int[])DEFAULT_STEAM_SETTINGS.Clone();

		//---------------------------------------------------------
		// プロパティ
		//---------------------------------------------------------
		internal uint version
		{
			get { return _version; }
			set { _version = value; }
		}

		//---------------------------------------------------------
		// 関数: ジェム
		//---------------------------------------------------------
		public uint getGems()
		{
			return gems;
		}

		/// <summary>
		/// Adds with uint wrap-around, so adding (target - current) sets the target.
		/// </summary>
		public void addGems(uint value)
		{
			gems += value;
		}

		/// <summary>
		/// Never goes below 0.
		/// </summary>
		public void subGems(uint value)
		{
			gems = (value > gems) ? 0u : gems - value;
		}

		//---------------------------------------------------------
		// 関数: 設定・フラグ
		//---------------------------------------------------------
		public bool getVariousSetting(VARIOUS_SETTING setting)
		{
			return _variousSettings.isUp((int)setting);
		}

		public void setVariousSetting(VARIOUS_SETTING setting, bool isOn)
		{
			if (isOn) { _variousSettings.up((int)setting); }
			else { _variousSettings.drop((int)setting); }
		}

		/// <summary>
		/// Raises the flag: the notice is to be shown.
		/// </summary>
		public void initVariousFlag(VARIOUS_FLAG flag)
		{
			variousFlags.up((int)flag);
		}

		public bool isUpVariousFlag(VARIOUS_FLAG flag)
		{
			return variousFlags.isUp((int)flag);
		}

		/// <summary>
		/// Drops the flag once the notice has been shown.
		/// </summary>
		public void droptVariousFlag(VARIOUS_FLAG flag)
		{
			variousFlags.drop((int)flag);
		}

		public bool getLastPlayInfo(LAST_PLAY_INFO info)
		{
			return lastPlayInfos.isUp((int)info);
		}

		public void setLastPlayInfo(LAST_PLAY_INFO info, bool isOn)
		{
			if (isOn) { lastPlayInfos.up((int)info); }
			else { lastPlayInfos.drop((int)info); }
		}

		public int getTrophyProgressAt(int index)
		{
			return _trophyProgress.isValidIndex(index) ? _trophyProgress[index] : 0;
		}

		public void setTrophyProgressAt(int index, int value)
		{
			if (_trophyProgress.isValidIndex(index)) {
				_trophyProgress[index] = value;
			}
		}

		//---------------------------------------------------------
		// 関数: ストーリー記録
		//---------------------------------------------------------
		public bool isTriedWorld(int worldId)
		{
			return isWorldIdInRange(worldId) && triedWorldIdBits.isUp(worldId);
		}

		public void setTriedWorld(int worldId)
		{
			if (isWorldIdInRange(worldId)) {
				triedWorldIdBits.up(worldId);
			}
		}

		public bool isCleared(int difficulty, int worldId)
		{
			if (!_clearedWorldBits.isValidIndex(difficulty) || !isWorldIdInRange(worldId)) {
				return false;
			}
			return _clearedWorldBits[difficulty].isUp(worldId);
		}

		public bool isClearedAnyDifficulty(int worldId)
		{
			for (int i = 0; i < DIFFICULTY_MAX; ++i) {
				if (isCleared(i, worldId)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The best score of the world; 0 until it is cleared.
		/// </summary>
		public uint getWorldScore(int difficulty, int worldId)
		{
			int index = worldScoreIndex(difficulty, worldId);
			return _worldScores.isValidIndex(index) ? _worldScores[index] : 0u;
		}

		/// <summary>
		/// Records a clear of the world: marks it cleared and keeps the better score.
		/// </summary>
		public void setWorldScore(int difficulty, int worldId, uint score)
		{
			int index = worldScoreIndex(difficulty, worldId);
			if (!_worldScores.isValidIndex(index) || !_clearedWorldBits.isValidIndex(difficulty)) {
				return;
			}
			_clearedWorldBits[difficulty].up(worldId);
			if (score > _worldScores[index]) {
				_worldScores[index] = score;
			}
		}

		//---------------------------------------------------------
		// 関数: 解放情報
		//---------------------------------------------------------
		public bool isUsableBuiltinMultiMap(int releaseId)
		{
			return releaseId >= 0 && releaseId < 64 && _usableBuiltinMultiMapBits.isUp(releaseId);
		}

		public void openBuiltinMultiMap(int releaseId)
		{
			if (releaseId >= 0 && releaseId < 64) {
				_usableBuiltinMultiMapBits.up(releaseId);
			}
		}

		public bool isUsableAccessory(int bit, int grade)
		{
			return isGradeOpened(usableAccessoryIds2, bit, grade);
		}

		/// <summary>
		/// Grades start at 1 and are bought in order: a grade is buyable when it is not opened yet
		/// and it is grade 1 or the grade below it is opened.
		/// </summary>
		public bool isBuyableAccessory(int bit, int grade)
		{
			return isGradeBuyable(usableAccessoryIds2, bit, grade);
		}

		public void openTopKnotAccessory(int bit, int grade)
		{
			openGrade(usableAccessoryIds2, bit, grade);
		}

		public bool isUsablePlatformSpecificAccessory(int bit, int grade)
		{
			return isGradeOpened(usablePlatformSpecificAccessoryIds, bit, grade);
		}

		public bool isBuyablePlatformSpecificAccessory(int bit, int grade)
		{
			return isGradeBuyable(usablePlatformSpecificAccessoryIds, bit, grade);
		}

		public void openPlatformSpecificTopKnotAccessory(int bit, int grade)
		{
			openGrade(usablePlatformSpecificAccessoryIds, bit, grade);
		}

		//---------------------------------------------------------
		// 関数: PC環境設定
		//---------------------------------------------------------
		public int getSteamSettingAt(int index)
		{
			return _steamSettings.isValidIndex(index) ? _steamSettings[index] : 0;
		}

		public void setSteamSettingAt(int index, int value)
		{
			if (_steamSettings.isValidIndex(index)) {
				_steamSettings[index] = value;
			}
		}

		/// <summary>
		/// Anti-aliasing sample count of the saved setting.
		/// </summary>
		public int getSteamAntiAliasing()
		{
			int index = getSteamSettingAt((int)STEAM_WORK_INDEX.ANTI_ALIASING);
			return ANTI_ALIASING_SAMPLES[Mathf.Clamp(index, 0, ANTI_ALIASING_SAMPLES.Length - 1)];
		}

		/// <summary>
		/// Puts the environment settings back to their defaults; with isResetScreen the game also
		/// leaves full screen.
		/// </summary>
		public void initSteamSettings(bool isResetScreen)
		{
			_steamSettings = (int[])DEFAULT_STEAM_SETTINGS.Clone();
			if (isResetScreen) {
				Screen.fullScreen = false;
			}
		}

		/// <summary>
		/// Applies the flagged settings to the engine and managers. Texture limit and shadow
		/// distance follow the settings only in battles (isInBattle); elsewhere textures are full
		/// size and shadows reach MENU_SHADOW_DISTANCE. The master volumes are applied only once
		/// SoundManager exists; the resolution only when it fits the desktop.
		/// </summary>
		public void applySteamSettings(APPLY_STEAM_SETTING_FLAG flags, bool isInBattle)
		{
			if ((flags & APPLY_STEAM_SETTING_FLAG.LANGUAGE) != 0) {
				string code = (language == LANGUAGE_SYSTEM) ? string.Empty : LocaleManager.toLanguageCode((LocaleManager.LANGUAGE)language);
				LocaleManager.setForcedLanguageSpecification(code);
			}

			if ((flags & APPLY_STEAM_SETTING_FLAG.VOLUME) != 0 && SingletonBaseWithGameObject<SoundManager>.isInstanceExists()) {
				SoundManager snd = SingletonBaseWithGameObject<SoundManager>.getInstance();
				snd.setMasterVolume(SoundManager.MASTER_NAME.BGM, bgmVolume);
				snd.setMasterVolume(SoundManager.MASTER_NAME.SE, seVolume);
				snd.setMasterVolume(SoundManager.MASTER_NAME.VOICE, voiceVolume);
			}

			if ((flags & APPLY_STEAM_SETTING_FLAG.RESOLUTION) != 0) {
				int index = getSteamSettingAt((int)STEAM_WORK_INDEX.RESOLUTION);
				if (OptionUI.ENV_RESOLUTION_VALUE.isValidIndex(index)) {
					int[] size = OptionUI.ENV_RESOLUTION_VALUE[index];
					if (size[0] <= Screen.currentResolution.width && size[1] <= Screen.currentResolution.height) {
						Screen.SetResolution(size[0], size[1], Screen.fullScreen);
					}
				}
			}

			if ((flags & APPLY_STEAM_SETTING_FLAG.TEXTURE_QUALITY) != 0) {
				int index = getSteamSettingAt((int)STEAM_WORK_INDEX.TEXTURE);
				QualitySettings.masterTextureLimit = isInBattle ? BATTLE_TEXTURE_LIMITS[Mathf.Clamp(index, 0, BATTLE_TEXTURE_LIMITS.Length - 1)] : 0;
			}

			if ((flags & APPLY_STEAM_SETTING_FLAG.ANTI_ALIASING) != 0) {
				QualitySettings.antiAliasing = getSteamAntiAliasing();
			}

			if ((flags & APPLY_STEAM_SETTING_FLAG.SHADOW) != 0) {
				int index = getSteamSettingAt((int)STEAM_WORK_INDEX.SHADOW);
				QualitySettings.shadowDistance = isInBattle ? BATTLE_SHADOW_DISTANCES[Mathf.Clamp(index, 0, BATTLE_SHADOW_DISTANCES.Length - 1)] : MENU_SHADOW_DISTANCE;
			}
		}

		//---------------------------------------------------------
		private static bool isWorldIdInRange(int worldId)
		{
			return worldId >= 0 && worldId < WORLD_MAX;
		}

		private static int worldScoreIndex(int difficulty, int worldId)
		{
			if (difficulty < 0 || difficulty >= DIFFICULTY_MAX || !isWorldIdInRange(worldId)) {
				return -1;
			}
			return difficulty * WORLD_MAX + worldId;
		}

		private static bool isGradeOpened(ushort[] grades, int bit, int grade)
		{
			if (!grades.isValidIndex(bit) || grade < 0 || grade >= 16) {
				return false;
			}
			return (grades[bit] & (1 << grade)) != 0;
		}

		private static bool isGradeBuyable(ushort[] grades, int bit, int grade)
		{
			if (!grades.isValidIndex(bit) || grade < 0 || grade >= 16) {
				return false;
			}
			if (isGradeOpened(grades, bit, grade)) {
				return false;
			}
			return grade == 1 || isGradeOpened(grades, bit, grade - 1);
		}

		private static void openGrade(ushort[] grades, int bit, int grade)
		{
			if (!grades.isValidIndex(bit) || grade < 0 || grade >= 16) {
				return;
			}
			grades[bit] = (ushort)(grades[bit] | (1 << grade));
		}
	}

	//=========================================================================
	// ストーリーデータ
	//=========================================================================
	/// <summary>
	/// ストーリーデータ: where the story run is, and the team that plays it.
	/// </summary>
	[Serializable]
	public class StoryData
	{
		/// <summary>
		/// One story player's character, accessory and held items.
		/// </summary>
		[Serializable]
		public struct CharacterData
		{
			/// <summary>
			/// Saved form of CharacterDataManager.CharacterID.
			/// </summary>
			[Serializable]
			public struct CharacterID
			{
				public sbyte contentType;
				public byte characterId;

				public void set(sbyte contentType, byte characterId)
				{
					this.contentType = contentType;
					this.characterId = characterId;
				}
			}

			/// <summary>
			/// Saved form of CharacterDataManager.TopKnotID.
			/// </summary>
			[Serializable]
			public struct TopKnotID
			{
				public sbyte contentType;
				public ushort topKnotId;

				public void set(sbyte contentType, ushort topKnotId)
				{
					this.contentType = contentType;
					this.topKnotId = topKnotId;
				}
			}

			public CharacterID characterId;
			public TopKnotID topKnotId;
			/// <summary>ItemTypedef.TYPE values in pickup order; 0 (INVALID) ends the list.</summary>
			public byte[] items;
		}

		//---------------------------------------------------------
		// 定数
		//---------------------------------------------------------
		private const int WORLD_MAX = 32;
		private const int ITEM_MAX = 128;

		//---------------------------------------------------------
		// フィールド変数 (saved)
		//---------------------------------------------------------
		/// <summary>Current world.</summary>
		public int worldId = 1;
		/// <summary>Flow of the main story, kept apart from the world being replayed.</summary>
		public int mainStoryFlowId = 0;
		/// <summary>Difficulty table index.</summary>
		public int difficulty = 0;
		/// <summary>Remaining stock.</summary>
		public uint stock = 0;
		/// <summary>Camera preset chosen with the manual camera.</summary>
		public int cameraParamIndex = 0;
		/// <summary>Continues used in the current world.</summary>
		public int continueCount = 0;
		public CharacterData[] characterDatas = createCharacterDatas();

		/// <summary>Flow position in each world.</summary>
		[SerializeField] private int[] _storyFlowIds = new int[WORLD_MAX];
		/// <summary>Alive flag of each character, one bit each.</summary>
		[SerializeField] private Bit8 _characterAliveBits = new Bit8(0xFF);

		//---------------------------------------------------------
		// 関数
		//---------------------------------------------------------
		/// <summary>
		/// Records the flow position in the world and makes it the current world and flow.
		/// </summary>
		public void setStoryFlowId(int worldId, int storyFlowId)
		{
			this.worldId = worldId;
			mainStoryFlowId = storyFlowId;
			if (_storyFlowIds.isValidIndex(worldId)) {
				_storyFlowIds[worldId] = storyFlowId;
			}
		}

		public int getStoryFlowId(int worldId)
		{
			return _storyFlowIds.isValidIndex(worldId) ? _storyFlowIds[worldId] : 0;
		}

		public bool getCharacterAlive(int index)
		{
			return index >= 0 && index < 8 && _characterAliveBits.isUp(index);
		}

		public void setCharacterAlive(int index, bool isAlive)
		{
			if (index < 0 || index >= 8) {
				return;
			}
			if (isAlive) { _characterAliveBits.up(index); }
			else { _characterAliveBits.drop(index); }
		}

		/// <summary>
		/// Starts a fresh play of a world: no continues, no stock, no held items, everyone alive.
		/// </summary>
		public void resetStoryPlayParams()
		{
			continueCount = 0;
			stock = 0;
			_characterAliveBits = new Bit8(0xFF);
			for (int i = 0; i < characterDatas.Length; ++i) {
				characterDatas[i].items = new byte[ITEM_MAX];
			}
		}

		/// <summary>
		/// True while no continue has been used in the world.
		/// </summary>
		public bool isNoContinuePlay()
		{
			return continueCount == 0;
		}

		//---------------------------------------------------------
		private static CharacterData[] createCharacterDatas()
		{
			CharacterData[] datas = new CharacterData[BattleDef.STORY_PLAYER_MAX];
			for (int i = 0; i < datas.Length; ++i) {
				datas[i].items = new byte[ITEM_MAX];
			}
			return datas;
		}
	}

	//=========================================================================
	// 定数
	//=========================================================================
	private const string SYSTEM_FILE_NAME = "system.json";
	private const string STORY_FILE_NAME = "story.json";

	//=========================================================================
	// フィールド変数
	//=========================================================================
	private Uid _uid;
	private string _systemPath = string.Empty;
	private string _storyPath = string.Empty;
	private SystemData _systemData = new SystemData();
	private StoryData _storyData = new StoryData();
	private SortedDictionary<uint, IInitSaveDataAtVersionUp> _versionUpProcs = new SortedDictionary<uint, IInitSaveDataAtVersionUp>();
	private IDataAccessListener _listener = null;
	private bool _isWorking = false;
	private bool _isUpdatedSaveDataVersion = false;
	private bool _isRequestedLoad = false;
	private bool _isRequestedSystemSave = false;
	private bool _isRequestedStorySave = false;

	//=========================================================================
	// プロパティ
	//=========================================================================
	public SystemData systemData
	{
		get { return _systemData; }
	}

	public StoryData storyData
	{
		get { return _storyData; }
	}

	/// <summary>
	/// True while a load or save is running.
	/// </summary>
	public bool isWorking
	{
		get { return _isWorking; }
	}

	/// <summary>
	/// True when the last load brought older data up to the current version (so it should be
	/// saved again).
	/// </summary>
	public bool isUpdatedSaveDataVersion
	{
		get { return _isUpdatedSaveDataVersion; }
	}

	//=========================================================================
	// 関数
	//=========================================================================
	/// <summary>
	/// 初期化: binds the manager to the account and starts from default data.
	/// </summary>
	public void init(Uid uid)
	{
		_uid = uid;
		_systemPath = Path.Combine(Application.persistentDataPath, SYSTEM_FILE_NAME);
		_storyPath = Path.Combine(Application.persistentDataPath, STORY_FILE_NAME);
		_systemData = new SystemData();
		_storyData = new StoryData();
		_versionUpProcs.Clear();
		_isUpdatedSaveDataVersion = false;
	}

	/// <summary>
	/// Registers the step that brings data up to the given version.
	/// </summary>
	public void registerInitSaveDataVersionUpProc(uint version, IInitSaveDataAtVersionUp proc)
	{
		if (proc == null) {
			return;
		}
		_versionUpProcs[version] = proc;
	}

	public void setDataAccessListener(IDataAccessListener listener)
	{
		_listener = listener;
	}

	public bool isExistsSystemData()
	{
		return File.Exists(_systemPath);
	}

	public bool isExistsStoryData()
	{
		return File.Exists(_storyPath);
	}

	/// <summary>
	/// New data (first start): applies every version-up step to it.
	/// </summary>
	public void initBySaveDataVersion()
	{
		versionUp();
	}

	public void startLoadAll()
	{
		_isRequestedLoad = true;
		startWork();
	}

	public void startSaveAll()
	{
		_isRequestedSystemSave = true;
		_isRequestedStorySave = true;
		startWork();
	}

	public void startSystemSave()
	{
		_isRequestedSystemSave = true;
		startWork();
	}

	public void startStorySave()
	{
		_isRequestedStorySave = true;
		startWork();
	}

	//=========================================================================
	// 内部処理
	//=========================================================================
	private void startWork()
	{
		if (_isWorking) {
			return;
		}
		_isWorking = true;
		StartCoroutine(work());
	}

	/// <summary>
	/// Runs the requests, one file a frame, until none is left.
	/// </summary>
	private IEnumerator work()
	{
		if (_listener != null) {
			_listener.onStartDataAccess();
		}

		while (_isRequestedLoad || _isRequestedSystemSave || _isRequestedStorySave) {
			if (_isRequestedLoad) {
				_isRequestedLoad = false;
				_systemData = read<SystemData>(_systemPath) ?? new SystemData();
				yield return null;
				_storyData = read<StoryData>(_storyPath) ?? new StoryData();
				_isUpdatedSaveDataVersion = versionUp();
				yield return null;
				continue;
			}
			if (_isRequestedSystemSave) {
				_isRequestedSystemSave = false;
				write(_systemPath, _systemData);
				yield return null;
				continue;
			}
			if (_isRequestedStorySave) {
				_isRequestedStorySave = false;
				write(_storyPath, _storyData);
				yield return null;
			}
		}

		_isWorking = false;
		if (_listener != null) {
			_listener.onEndDataAccess();
		}
	}

	/// <summary>
	/// Applies the registered steps from the data's version on; true when any ran.
	/// </summary>
	private bool versionUp()
	{
		bool isUpdated = false;
		foreach (KeyValuePair<uint, IInitSaveDataAtVersionUp> pair in _versionUpProcs) {
			if (pair.Key < _systemData.version) {
				continue;
			}
			pair.Value.init(_systemData, _storyData);
			_systemData.version = pair.Key + 1;
			isUpdated = true;
		}
		return isUpdated;
	}

	private T read<T>(string path) where T : class
	{
		if (!File.Exists(path)) {
			return null;
		}
		try {
			return JsonUtility.FromJson<T>(File.ReadAllText(path));
		}
		catch (Exception e) {
			Debug.LogError("SaveDataManager: cannot read " + path + ": " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Writes through a temporary file, so a broken write never replaces the last good save.
	/// </summary>
	private void write(string path, object data)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		string tmpPath = path + ".tmp";
		File.WriteAllText(tmpPath, JsonUtility.ToJson(data, true));
		File.Move(tmpPath, path, true);
	}

	/// <summary>
	/// Writes the pending saves at once (the manager is going away).
	/// </summary>
	protected override void resetInternal()
	{
		base.resetInternal();
		if (_isRequestedSystemSave) {
			_isRequestedSystemSave = false;
			write(_systemPath, _systemData);
		}
		if (_isRequestedStorySave) {
			_isRequestedStorySave = false;
			write(_storyPath, _storyData);
		}
		_isRequestedLoad = false;
		_listener = null;
	}
}
