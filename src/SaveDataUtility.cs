/*
 * Builds a table of per-version save-data initializers and registers them with a SaveDataManager,
 * using each entry's array index as its version number. Each initializer writes default values
 * into the SystemData and StoryData it is given. Some initializers also read or set state on
 * singleton managers. Entry order in the table therefore decides which version each initializer
 * belongs to.
 */
using UnityEngine;

/**
 * セーブデータに配置するデータのバージョンアップ共通処理定義クラス
 * /brief  セーブデータデータのバージョンアップ共通処理定義クラス
 * /date   2014/06/29
 */
public static class SaveDataUtility
{
		/**
	 * セーブデータのバージョンアップで初期化する処理を登録する
	 * /param  sdMgr   セーブデータマネージャー
		 */
		public static void registerInitSaveDataProcToSaveDataManager (SaveDataManager sdMgr)
		{
				// With no manager, nothing is registered.
				if (sdMgr == null) {
						return;
				}

				// The index is the version number: InitSaveDataVersion0 registers as 0 and
				// InitSaveDataVersion5 as 5. Inserting an entry mid-table would renumber every
				// later one.
				for(int idx = 0; idx < INIT_SAVE_DATA_AT_VERSION_UPS.Length; ++idx) {
						SaveDataManager.IInitSaveDataAtVersionUp iprc = INIT_SAVE_DATA_AT_VERSION_UPS[idx];
						// A null slot is skipped, which leaves that version number without an
						// initializer.
						if(iprc == null) {
								continue;
						}
						sdMgr.registerInitSaveDataVersionUpProc((uint)idx, iprc);
				}
		}

		// セーブデータのバージョンアップで初期化する処理のテーブル.
		// このテーブルを拡張することで初期化処理を追加できる.
		private static readonly SaveDataManager.IInitSaveDataAtVersionUp[] INIT_SAVE_DATA_AT_VERSION_UPS = new SaveDataManager.IInitSaveDataAtVersionUp[] {
				new InitSaveDataVersion0(),
				new InitSaveDataVersion1(),
				new InitSaveDataVersion2(),
				new InitSaveDataVersion3(),
				new InitSaveDataVersion4(),
				new InitSaveDataVersion5(),
		};

		/// <summary>
		/// The version 0 initializer fills first-time system settings: volumes, starting gems,
		/// language and input options.
		/// </summary>
		private class InitSaveDataVersion0 : SaveDataManager.IInitSaveDataAtVersionUp
		{
				public void init(SaveDataManager.SystemData systemData, SaveDataManager.StoryData storyData)
				{
						// If either data object is null, nothing is written.
						if (systemData == null || storyData == null) {
								return;
						}

						// SoundManager の音量を初期値に.
						SoundManager snd = SingletonBaseWithGameObject<SoundManager>.getInstance();
						// Volumes are copied from the SoundManager master volumes at the moment
						// init runs, so the saved defaults follow the sound setup then in effect.
						systemData.bgmVolume = snd.getMasterVolume("BGM");
						systemData.seVolume = snd.getMasterVolume("SE");
						systemData.voiceVolume = snd.getMasterVolume("VOICE");

						// 初期値をつっこむ.
						systemData.gems = 1400;
						systemData.language = 0xff;	// システム言語を使う.

						// Input の振動設定をデフォルトに合わせる.
						InputAdapter inAdapter = SingletonBaseWithGameObject<InputAdapter>.getInstance();
						// Vibration starts enabled only if the input adapter reports that
						// vibration is possible.
						systemData.setVariousSetting(
								SaveDataManager.SystemData.VARIOUS_SETTING.VIBRATION,
								inAdapter.isVibratable
					);

						// ランダムマッチングで対戦者を選ばない.
						systemData.setVariousSetting(
								SaveDataManager.SystemData.VARIOUS_SETTING.MATCH_WITH_ANYONE,
								true // デフォルトONにする
					);

				}
		}

		/// <summary>
		/// The version 1 initializer resets league progress and the league-related settings.
		/// </summary>
		private class InitSaveDataVersion1 : SaveDataManager.IInitSaveDataAtVersionUp
		{
				public void init(SaveDataManager.SystemData systemData, SaveDataManager.StoryData storyData)
				{
						if (systemData == null || storyData == null) {
								return;
						}

						// システム言語を使う.
						systemData.language = 0xff;

						// リーグ関連の初期化
						systemData.leagueDailyVictoryTime = 0;
						systemData.leagueWinningStreakCount = 0;
						systemData.leagueScore = 0;
						systemData.setVariousSetting(
								SaveDataManager.SystemData.VARIOUS_SETTING.FIX_MULTI_BATTLE_CAMERA,
								false
					);
						systemData.setVariousSetting(
								SaveDataManager.SystemData.VARIOUS_SETTING.SEND_LEAGUE_SCORE_TO_RANKING_SERVER,
								true
					);
						systemData.setVariousSetting(
								SaveDataManager.SystemData.VARIOUS_SETTING.DURING_LEAGUE_BATTLE,
								false
					);
						systemData.networkRandomMatchingType = 2; // マッチングなし.

				}
		}


		/// <summary>
		/// Version 2 resets camera operation state. It is the only initializer here that writes to
		/// storyData.
		/// </summary>
		private class InitSaveDataVersion2 : SaveDataManager.IInitSaveDataAtVersionUp
		{
				public void init(SaveDataManager.SystemData systemData, SaveDataManager.StoryData storyData)
				{
						if (systemData == null || storyData == null) {
								return;
						}

						// ストーリーカメラ操作タイプ初期化
						systemData.storyCameraOperationType = 0;
						storyData.cameraParamIndex = 0;

				}
		}

		/// <summary>
		/// This initializer is registered so version 3 has an entry, but it changes nothing.
		/// </summary>
		private class InitSaveDataVersion3 : SaveDataManager.IInitSaveDataAtVersionUp
		{
				public void init(SaveDataManager.SystemData systemData, SaveDataManager.StoryData storyData)
				{
				}
		}

		/// <summary>
		/// The version 4 initializer clears the bit sets and flags and resets GP league state. It
		/// then rebuilds the tried-world bits from clear records.
		/// </summary>
		private class InitSaveDataVersion4 : SaveDataManager.IInitSaveDataAtVersionUp
		{
				public void init(SaveDataManager.SystemData systemData, SaveDataManager.StoryData storyData)
				{
						systemData.variousFlags.clear();
						systemData.lastPlayInfos.clear();
						systemData.permitBuyShopTopKnotBits.clear();
						systemData.showPermitBuyShopTopKnotBits.clear();
						systemData.permitUseAocCharacterBits.clear();
						systemData.showPermitUseAocCharacterBits.clear();
						systemData.triedWorldIdBits.clear();

						systemData.gpLeagueScore = 0;
						systemData.gpLeagueWinningStreakCount = 0;
						systemData.setVariousSetting(
								SaveDataManager.SystemData.VARIOUS_SETTING.DURING_GP_LEAGUE_BATTLE,
								false
					);

						systemData.setVariousSetting(
								SaveDataManager.SystemData.VARIOUS_SETTING.ACCEPT_TERMS_AND_SERVICES,
								false
					);

						systemData.initVariousFlag(
								SaveDataManager.SystemData.VARIOUS_FLAG.NEED_SHOW_GP_OPENING_MOVIE
					);

						systemData.initVariousFlag(
								SaveDataManager.SystemData.VARIOUS_FLAG.NEED_WORLD_ADDITION_NOTICE
					);

						// This writes to the LastPlayInfoAdapter singleton rather than to the
						// passed data.
						SingletonBase<LastPlayInfoAdapter>.getInstance ().setGameMode (GamePlayInfoDef.GAME_MODE.STANDARD);

						// triedWorldIdBits was cleared above, so after this loop only worlds 1 to
						// 31 that were cleared on some difficulty are marked. For example, a
						// cleared world 3 leads to setTriedWorld(3). Index 0 is never marked.
						for (int idx = 0; idx < 32; ++idx) {
								if (idx == 0 || !systemData.isClearedAnyDifficulty (idx)) {
										continue;
								}

								systemData.setTriedWorld(idx);
						}

				}
		}

		/// <summary>
		/// The version 5 initializer zeroes the accessory id arrays and clears the
		/// platform-specific shop and usable bits.
		/// </summary>
		private class InitSaveDataVersion5 : SaveDataManager.IInitSaveDataAtVersionUp
		{
				public void init(SaveDataManager.SystemData systemData, SaveDataManager.StoryData storyData)
				{
						// The loop follows the array's own length, so every slot is zeroed
						// whatever its size.
						for (int idx = 0; idx < systemData.usableAccessoryIds2.Length; ++idx) {
								systemData.usableAccessoryIds2[idx] = 0;
						}

						systemData.permitBuyShopPlatformSpecificTopKnotBits.clear();
						systemData.showPermitBuyShopPlatformSpecificTopKnotBits.clear();
						for (int idx = 0; idx < systemData.usablePlatformSpecificAccessoryIds.Length; ++idx) {
								systemData.usablePlatformSpecificAccessoryIds[idx] = 0;
						}

						systemData.permitBuyShopPlatformSpecificCharacterBits.clear();
						systemData.showPermitBuyShopPlatformSpecificCharacterBits.clear();
						systemData.usablePlatformSpecificCharacterIdBits.clear();
				}
		}
}
