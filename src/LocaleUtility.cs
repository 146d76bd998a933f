/*
 * Fills brace-wrapped placeholders such as {WORLD_ID} or {TIME} inside localized strings. Each
 * nested class implements ILocaleStringReplaceProc: it is built with the values one screen needs,
 * and some can be updated later through a setter. Its replace method takes a source string and a
 * LocaleDataTable and returns the string with its placeholders swapped for those values through
 * chained String.Replace calls. Some procs first look up extra text, such as a boss, product or
 * league name, either in the passed table or in the LocaleManager singleton's table.
 * StageSetupStageGoalConditionReplaceProc nests an OpenGoalConditionReplaceProc to build its
 * {GOAL_CONDITION} text.
 */
using UnityEngine;
using UnityEngine.UI;

// Locale関連のUtility
public static class LocaleUtility {
	#region Define
	// 文字列内置換用キー
	const string WORLD_ID_KEY = "{WORLD_ID}";
	/// <summary>
	/// These keys, like WORLD_ID_KEY above, are matched literally and case-sensitively by
	/// String.Replace, so the locale text must contain exactly these brace-wrapped tokens for a
	/// value to appear.
	/// </summary>
	const string STAGE_ID_KEY = "{STAGE_ID}";
	const string TIME_KEY = "{TIME}";
	const string SWITCH_KEY = "{SWITCH}";
	const string ESCORT_KEY = "{ESCORT}";
	const string COLLECTION_KEY = "{COLLECTION}";
	const string BOSS_NAME_KEY = "{BOSS_NAME}";
	const string PRODUCT_NAME_KEY = "{PRODUCT_NAME}";
	const string GOAL_CONDITION_KEY = "{GOAL_CONDITION}";
	const string EQUIPMENT_POINT_KEY = "{EQUIPMENT_POINT}";
	const string POSESSION_POINT_KEY = "{POSSESSION_POINT}";
	const string CONTINUE_GEM_KEY = "{CONTINUE_GEM}";
	const string ROOM_COUNT_KEY = "{ROOM_COUNT}";
	const string REMAINING_TIME_KEY = "{REMAINING_TIME}";
	const string LEAGUE_NAME_KEY = "{LEAGUE_NAME}";
	const string LEAGUE_GRADE_KEY = "{LEAGUE_GRADE}";
	const string LEAGUE_RANK_KEY = "{LEAGUE_RANK}";
	/// <summary>
	/// Used like the other keys even though its name lacks the _KEY suffix;
	/// LeagueWinningStreakReplaceProc replaces this token.
	/// </summary>
	const string STREAK_REMAINING = "{STREAK_REMAINING}";
	const string WIN_COUNT_KEY = "{WIN_COUNT}";
	const string DISP_VERSION_KEY = "{DISP_VERSION}";
	const string CASSETTE_KEY = "{CASSETTE_NAME}";
	const string INT_KEY = "{INT}";

	/// <summary>
	/// Factor of 1/60 used by getRemainingTimeStr; a stored goal value of 120 is multiplied by it
	/// and shown as about 2.
	/// </summary>
	const float MINUTES_TO_SECONDS = ( 1.0f / 60.0f );   // 秒を分へ変換する係数
	#endregion

	#region Method
	// ボス名セット
	static private string getBossName(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo, LocaleDataTable localeDataTable) {
		// Nullの場合ボス表示なしという扱い
		if ( storyMapInfo == null || storyMapInfo.appearBossType == StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NONE ) {
			// With no boss the result is an empty string, so {BOSS_NAME} is deleted from the text
			// instead of staying visible.
			return string.Empty;
		}

		// ボス名称取得
		string bossName = localeDataTable.getLocaleDataVal( storyMapInfo.bossNameKey );
		// The name is looked up from bossNameKey in the table the caller passed in, not in the
		// LocaleManager singleton's table.
		return bossName;
	}
	#endregion

	/********************************************************************
	// LocaleString置換用クラス
	********************************************************************/
	public interface ILocaleStringReplaceProc {
		/// <summary>
		/// Takes the raw localized text and returns it with this proc's placeholders filled; the
		/// table resolves locale keys, though several implementations ignore it and read the
		/// LocaleManager singleton instead.
		/// </summary>
		string replace(string srcStr, LocaleDataTable localeDataTable);
	}

	/********************************************************************
	// ワールド選択 or プレイリスト選択画面の表示ステージ名LocaleString置換用クラス
	********************************************************************/
	public class DispStageNameReplaceProc : ILocaleStringReplaceProc {
		/// <summary>
		/// Source of world ID, stage ID and boss data; when it is null, replace passes the text
		/// through unchanged.
		/// </summary>
		StoryMapInfoDataTable.StoryMapInfoData _storyMapInfo = null;

		// CONSTRUCTOR
		public DispStageNameReplaceProc( StoryMapInfoDataTable.StoryMapInfoData storyMapInfo ) {
			_storyMapInfo = storyMapInfo;
		}

		// 文字列置換
		public string replace( string srcStr, LocaleDataTable localeDataTable ) {
			// Without map info the text is returned with its placeholders still in it.
			if (_storyMapInfo == null) {
				return srcStr;
			}

			// Null or empty text is returned before any Replace call, because calling Replace on a
			// null string would throw.
			if ( string.IsNullOrEmpty( srcStr ) ) {
				return srcStr;
			}

			// Each Replace runs on the previous result; for example "{WORLD_ID}-{STAGE_ID}" with
			// world 2 and stage 5 becomes "2-5", and {BOSS_NAME} is filled through getBossName
			// with the passed table.
			return srcStr
				.Replace( WORLD_ID_KEY, _storyMapInfo.worldId.ToString() )
				.Replace( STAGE_ID_KEY, _storyMapInfo.stageId.ToString() )
				.Replace( BOSS_NAME_KEY, getBossName( _storyMapInfo, localeDataTable ) );
		}
	}

	// ====================================================================
	/// <summary>
	/// 開始前の目標条件の置換処理クラス
	/// </summary>
	public class OpenGoalConditionReplaceProc : ILocaleStringReplaceProc {
		/// <summary>
		/// Its openGoalType decides which one of the four goal helpers yields a number from
		/// openGoalVal.
		/// </summary>
		StoryMapInfoDataTable.StoryMapInfoData _storyMapInfo;

		// CONSTRUCTOR
		public OpenGoalConditionReplaceProc( StoryMapInfoDataTable.StoryMapInfoData storyMapInfo ) {
			_storyMapInfo = storyMapInfo;
		}

		// ================================================================
		/// <summary>
		/// 対象文字列を置き換える
		/// </summary>
		/// <param name="_srcStr">置き換え前の文字列</param>
		/// <param name="_localeDataTable">置き換えに使う辞書</param>
		/// <returns>置き換え後の文字列</returns>
		public string replace( string _srcStr, LocaleDataTable _localeDataTable ) {
			// 置き換えに使うデータが無い場合はそのまま返す
			if( _storyMapInfo == null || string.IsNullOrEmpty( _srcStr ) ) {
				// Past this guard, each of the four goal helpers returns an empty string unless
				// openGoalType is its own type, so at most one of {TIME}, {SWITCH}, {ESCORT} and
				// {COLLECTION} receives a number and the others are deleted.
				return _srcStr;
			}

			// 文字を置き換える
			return _srcStr
					.Replace( TIME_KEY, this.getRemainingTimeStr() )
					.Replace( SWITCH_KEY, this.getSwitchStr() )
					.Replace( ESCORT_KEY, this.getEscortStr() )
					.Replace( COLLECTION_KEY, this.getCollectionStr() )
					.Replace( BOSS_NAME_KEY, LocaleUtility.getBossName( _storyMapInfo, _localeDataTable ) );
		}

		// ================================================================
		/// <summary>
		/// タイム制の残り時間の文字列を取得
		/// </summary>
		private string getRemainingTimeStr() {
			// タイム制でなければ空文字
			if( _storyMapInfo == null || _storyMapInfo.openGoalType != StoryMapInfoTypedef.OPEN_GOAL_TYPE.TIME ) {
				// For any goal type other than TIME, {TIME} is replaced by nothing.
				return string.Empty;
			}

			// 数値に変換出来ない場合は空文字
			float value = 0f;
			// openGoalVal is stored as text; if it parses, it is multiplied by MINUTES_TO_SECONDS
			// and formatted with the float's default ToString, so "120" shows about 2 and "90"
			// about 1.5, while non-numeric text gives an empty string.
			if( float.TryParse( _storyMapInfo.openGoalVal, out value ) == false ) {
				return string.Empty;
			}

			// 文字列に変換して返す
			return ( value * LocaleUtility.MINUTES_TO_SECONDS ).ToString();
		}

		// ================================================================
		/// <summary>
		/// スイッチ制の起動するスイッチの数を取得
		/// </summary>
		/// <returns>起動するスイッチの数</returns>
		private string getSwitchStr() {
			// スイッチ制でなければ空文字
			if( _storyMapInfo == null || _storyMapInfo.openGoalType != StoryMapInfoTypedef.OPEN_GOAL_TYPE.START_THE_SWITCH ) {
				// Only the START_THE_SWITCH goal type produces a switch count.
				return string.Empty;
			}

			// 数値に変換出来ない場合は空文字
			int val = 0;
			// Parsing to int and formatting again normalizes the value, so "03" becomes "3", while
			// "2.5" fails and yields an empty string.
			if( int.TryParse( _storyMapInfo.openGoalVal, out val ) == false ) {
				return string.Empty;
			}

			// 文字列に変換して返す
			return val.ToString();
		}

		// ================================================================
		/// <summary>
		/// エスコート制の救出対象の数を取得
		/// </summary>
		/// <returns>救出対象の数</returns>
		private string getEscortStr() {
			// エスコート制でなければ空文字
			if( _storyMapInfo == null || _storyMapInfo.openGoalType != StoryMapInfoTypedef.OPEN_GOAL_TYPE.ESCORT ) {
				// Only the ESCORT goal type produces a rescue target count.
				return string.Empty;
			}

			// 数値に変換出来ない場合は空文字
			int val = 0;
			// Same int round trip as getSwitchStr: non-integer text leaves {ESCORT} empty.
			if( int.TryParse( _storyMapInfo.openGoalVal, out val ) == false ) {
				return string.Empty;
			}

			// 文字列に変換して返す
			return val.ToString();
		}

		// ================================================================
		/// <summary>
		/// コレクション制のコレクションする数を取得
		/// </summary>
		/// <returns>コレクションする数</returns>
		private string getCollectionStr() {
			// コレクション制でなければ空文字
			if( _storyMapInfo == null || _storyMapInfo.openGoalType != StoryMapInfoTypedef.OPEN_GOAL_TYPE.COLLECT_ITEM ) {
				// Only the COLLECT_ITEM goal type produces a collection count.
				return string.Empty;
			}

			// 数値に変換出来ない場合は空文字
			int val = 0;
			// Same int round trip: non-integer text leaves {COLLECTION} empty.
			if( int.TryParse( _storyMapInfo.openGoalVal, out val ) == false ) {
				return string.Empty;
			}

			// 文字列に変換して返す
			return val.ToString();
		}
	}

	/********************************************************************
	// セーブデータ選択画面の表示ステージ名LocaleString置換用クラス
	********************************************************************/
	public class SaveDataStageNameReplaceProc : ILocaleStringReplaceProc {
		/// <summary>
		/// Text shown in place of a world ID of 0.
		/// </summary>
		const string INVALID_ID = "-";
		
		/// <summary>
		/// Holds the world and stage IDs, which are read again on every replace call.
		/// </summary>
		MoveSceneParam.StoryParam _storyMapParam;

		// CONSTRUCTOR
		public SaveDataStageNameReplaceProc( MoveSceneParam.StoryParam storyMapParam ) {
			_storyMapParam = storyMapParam;
		}

		// 文字列置換
		public string replace( string srcStr, LocaleDataTable localeDataTable ) {
			// Null or empty text is returned before Replace is called.
			if ( string.IsNullOrEmpty( srcStr ) ) {
				return srcStr;
			}

			// World 0 is shown as "-", so world 0 and stage 4 give "-" and "4"; the stage ID is
			// always printed as a number.
			string worldIdStr = ( _storyMapParam.worldId == 0 ) ? INVALID_ID : _storyMapParam.worldId.ToString();
			string stageIdStr = _storyMapParam.stageId.ToString();

			// Only world and stage IDs are filled here, and the locale table is not used.
			return srcStr
				.Replace( WORLD_ID_KEY, worldIdStr )
				.Replace( STAGE_ID_KEY, stageIdStr );
		}
	}

	/********************************************************************
	// ステージ編成画面の表示ステージ名LocaleString置換用クラス
	********************************************************************/
	public class StageSetupStageNameReplaceProc : ILocaleStringReplaceProc {
		/// <summary>
		/// Text shown in place of a stage ID of 0.
		/// </summary>
		const string INVALID_ID = "-";
		
		StoryMapInfoDataTable.StoryMapInfoData _storyInfo;

		// CONSTRUCTOR
		public StageSetupStageNameReplaceProc( StoryMapInfoDataTable.StoryMapInfoData storyInfo ) {
			_storyInfo = storyInfo;
		}

		// 文字列置換
		public string replace( string srcStr, LocaleDataTable localeDataTable ) {
			if ( string.IsNullOrEmpty( srcStr ) ) {
				return srcStr;
			}
			
			// Stage 0 is shown as "-"; this proc fills only {STAGE_ID}, so a {WORLD_ID} token
			// would stay in the text.
			string stageIdStr = ( _storyInfo.stageId == 0 ) ? INVALID_ID : _storyInfo.stageId.ToString();

			return srcStr
				.Replace( STAGE_ID_KEY, stageIdStr );
		}
	}

	// ====================================================================
	/// <summary>
	// ステージ編成画面の開始前目標条件のLocaleString置換用クラス
	/// </summary>
	public class StageSetupStageGoalConditionReplaceProc : ILocaleStringReplaceProc {
		/// <summary>
		/// Map info whose dispOpenGoalType and goal values build the {GOAL_CONDITION} text.
		/// </summary>
		StoryMapInfoDataTable.StoryMapInfoData _storyInfo;

		// CONSTRUCTOR
		public StageSetupStageGoalConditionReplaceProc( StoryMapInfoDataTable.StoryMapInfoData storyInfo ) {
			_storyInfo = storyInfo;
		}

		// ================================================================
		/// <summary>
		/// 対象文字列を置き換える
		/// </summary>
		/// <param name="_srcStr">置き換え前の文字列</param>
		/// <param name="_localeDataTable">置き換えに使う辞書</param>
		/// <returns>置き換え後の文字列</returns>
		public string replace( string _srcStr, LocaleDataTable _localeDataTable ) {
			// 置き換えに使うデータが無い場合はそのまま返す
			if( string.IsNullOrEmpty( _srcStr ) ) {
				// Null or empty text is returned before any lookup or Replace.
				return _srcStr;
			}

			// 置き換え処理
			// 「開始前の目標条件」の文字列を置き換える機能を使って目標条件を置き換える
			LocaleManager localeMng = SingletonBase<LocaleManager>.getInstance();
			// dispOpenGoalType is a locale key; its text is a template that may contain {TIME},
			// {SWITCH} and the other goal placeholders.
			string goalCondition = _storyInfo.dispOpenGoalType;
			// This stays null when LocaleManager is missing; String.Replace with a null new value
			// deletes {GOAL_CONDITION} from the text.
			string goalConditionStr = null;
			if( localeMng != null ) {
				OpenGoalConditionReplaceProc openGoalConditionReplaceProc
					= new OpenGoalConditionReplaceProc( _storyInfo );

				// Reads the singleton's table, not the _localeDataTable argument, both for the
				// template and for the nested boss-name lookup.
				LocaleDataTable locale = localeMng.tbl;
				string srcStr = locale.getLocaleDataVal( goalCondition );
				// The goal template is filled by OpenGoalConditionReplaceProc first, and the
				// finished sentence is then placed into the outer text.
				goalConditionStr = openGoalConditionReplaceProc.replace( srcStr, locale );
			}

			return _srcStr.Replace( GOAL_CONDITION_KEY, goalConditionStr );
		}
	}

	/********************************************************************
	// ショップ画面の商品名LocaleString置換用クラス
	********************************************************************/
	public class ShopProductNameReplaceProc : ILocaleStringReplaceProc {
		/// <summary>
		/// Product whose nameLocaleKey supplies {PRODUCT_NAME}.
		/// </summary>
		ProductDataTable.ProductData _productData;

		// CONSTRUCTOR
		public ShopProductNameReplaceProc( ProductDataTable.ProductData productData ) {
			_productData = productData;
		}

		// 文字列置換
		public string replace( string srcStr, LocaleDataTable localeDataTable ) {
			// Without a product, the text passes through with {PRODUCT_NAME} still in it.
			if (_productData == null) {
				return srcStr;
			}

			if ( string.IsNullOrEmpty( srcStr ) ) {
				return srcStr;
			}
			
			LocaleManager localeMng = SingletonBase<LocaleManager>.getInstance();
			// The product name can only be resolved through the LocaleManager singleton, so the
			// text passes through unchanged without it.
			if( localeMng == null ) {
				return srcStr;
			}

			// Looks up the name in the singleton's table; the localeDataTable argument is not
			// used.
			string productName = localeMng.tbl.getLocaleDataVal( _productData.nameLocaleKey );


			return srcStr
				.Replace( PRODUCT_NAME_KEY, productName );
		}
	}

	/********************************************************************
	// 「同行者・装備表示の上限値を超えると表示されなくなります」LocaleString置換用クラス
	********************************************************************/
	public class RuleSelectEquipmentPointReplaceProc : ILocaleStringReplaceProc {
		/// <summary>
		/// Upper limit inserted as {EQUIPMENT_POINT}; 0 or less selects the OFF text.
		/// </summary>
		int _equipmentMax;

		// CONSTRUCTOR
		public RuleSelectEquipmentPointReplaceProc( int equipmentMax ) {
			_equipmentMax = equipmentMax;
		}

		// 文字列置換
		public string replace( string srcStr, LocaleDataTable localeDataTable ) {
			LocaleManager localeMng = SingletonBase<LocaleManager>.getInstance();
			// Without LocaleManager neither the OFF text nor a number can be produced, so the text
			// passes through unchanged.
			if ( localeMng == null ) {
				return srcStr;
			}

            // A limit of 0 or less returns the common OFF text in place of the whole template; 5
            // would turn "{EQUIPMENT_POINT}" into "5".
            if (_equipmentMax <= 0) {
                return localeMng.tbl.getLocaleDataVal( LocaleDef.COMMON.OFF );
            }

            return srcStr
                .Replace(EQUIPMENT_POINT_KEY, _equipmentMax.ToString());
        }
	}

    /********************************************************************
	// キャラ選択画面の設定可能な装備ポイント「L」を指定するLocaleString置換用クラス
	********************************************************************/
    public class CharacterSelectEquipmentPointReplaceProc : ILocaleStringReplaceProc {
        /// <summary>
        /// Unsigned count shown as {POSSESSION_POINT}.
        /// </summary>
        uint _possessionPoint;

        // CONSTRUCTOR
        public CharacterSelectEquipmentPointReplaceProc( uint possessionPoint ) {
            _possessionPoint = possessionPoint;
        }

        /// <summary>
        /// 所持ポイントを設定
        /// </summary>
        /// <param name="possessionPoint">所持ポイント</param>
        public void setPossessionPoint( uint possessionPoint ) {
            // Lets one instance be reused as the count changes.
            _possessionPoint = possessionPoint;
        }

        // 文字列置換
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            LocaleManager localeMng = SingletonBase<LocaleManager>.getInstance();
            if( localeMng == null ) {
                return srcStr;
            }

            // Being unsigned, this matches only 0, which returns the OFF text in place of the
            // whole template.
            if( _possessionPoint <= 0 ) {
                return localeMng.tbl.getLocaleDataVal( LocaleDef.COMMON.OFF );
            }

            return srcStr
                .Replace( POSESSION_POINT_KEY, _possessionPoint.ToString() );
        }
    }

    /********************************************************************
	// コンティニュー選択画面で使用する必要ジェムLocaleString置換用クラス
	********************************************************************/
    public class StoryContinueGemReplaceProc : ILocaleStringReplaceProc {
        /// <summary>
        /// Gem count inserted as {CONTINUE_GEM}.
        /// </summary>
        uint _continueGem;

        // CONSTRUCTOR
        public StoryContinueGemReplaceProc( uint continueGem ) {
            _continueGem = continueGem;
        }

        /// <summary>
        /// コンティニューに必要なジェム数をセット.
        /// </summary>
        /// <param name="continueGem">コンティニューに必要なジェム数.</param>
        public void setContinueGem( uint continueGem ) {
            // Lets one instance be reused when the required gem count changes.
            _continueGem = continueGem;
        }

        // 文字列置換
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            LocaleManager localeMng = SingletonBase<LocaleManager>.getInstance();
            if( localeMng == null ) {
                return srcStr;
            }

            if( _continueGem < 0 ) {
                return localeMng.tbl.getLocaleDataVal( LocaleDef.COMMON.OFF );
            }

            // The count is formatted as a plain unsigned integer.
            return srcStr
                .Replace( CONTINUE_GEM_KEY, _continueGem.ToString() );
        }
    }

    /********************************************************************
	// 「ショップで新しい{PRODUCT_NAME}を探せるよ」通知の置き換え処理
	********************************************************************/
    public class BuyableNortificationReplaceProc : ILocaleStringReplaceProc {
        /// <summary>
        /// Holds a locale key, not display text; it is resolved on each replace call.
        /// </summary>
        string _itemName = string.Empty;

        public BuyableNortificationReplaceProc(string itemName ) {
            _itemName = itemName;
        }

        /// <summary>
        /// アイテム名のキーをセット.
        /// </summary>
        /// <param name="itemName">アイテム名のキー.</param>
        public void setItemName( string itemName ) {
            _itemName = itemName;
        }

        // 文字列置換
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            LocaleManager localeMng = SingletonBase<LocaleManager>.getInstance();
            if( localeMng == null ) {
                return srcStr;
            }
            // The key is resolved through the singleton's table, so a setItemName call affects the
            // next replace.
            string itemName = localeMng.tbl.getLocaleDataVal( _itemName );

            return srcStr.Replace( PRODUCT_NAME_KEY, itemName );
        }
    }

    /********************************************************************
	// 「{ROOM_COUNT}個の部屋を調査しました」LocaleString置換用クラス
	********************************************************************/
    public class SearchedRoomCountReplaceProc : ILocaleStringReplaceProc {
        /// <summary>
        /// Number inserted as {ROOM_COUNT}.
        /// </summary>
        int _roomCount;

        // CONSTRUCTOR
        public SearchedRoomCountReplaceProc( int roomCount) {
            _roomCount = roomCount;
        }

        // 文字列置換
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            LocaleManager localeMng = SingletonBase<LocaleManager>.getInstance();
            // The text passes through unchanged without LocaleManager, even though the room count
            // needs no lookup.
            if ( localeMng == null ) {
                return srcStr;
            }

            return srcStr.Replace( ROOM_COUNT_KEY, _roomCount.ToString() );
        }
    }

    /********************************************************************
	// 「残り{REMAINING_TIME}分」LocaleString置換用クラス
	********************************************************************/
    public class CountDownTimerReplaceProc : ILocaleStringReplaceProc {
        /// <summary>
        /// Value inserted as {REMAINING_TIME}; it is formatted with the float's default ToString,
        /// so 2.5 shows as "2.5" with no rounding here.
        /// </summary>
        float _remainingTime;

        // CONSTRUCTOR
        public CountDownTimerReplaceProc( float remainingTime) {
            _remainingTime = remainingTime;
        }

        /// <summary>
        /// 残り時間セット
        /// </summary>
        /// <param name="remainingTime">残り時間</param>
        public void setRemainingTime( float remainingTime) {
            _remainingTime = remainingTime;
        }

        // 文字列置換
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            LocaleManager localeMng = SingletonBase<LocaleManager>.getInstance();
            // Without LocaleManager the text is returned with {REMAINING_TIME} still in it.
            if ( localeMng == null ) {
                return srcStr;
            }
            return srcStr.Replace( REMAINING_TIME_KEY, _remainingTime.ToString() );
        }
    }

    // ====================================================================
    /// <summary>
    /// 「Lv.{LEAGUE_GRADE}{LEAGUE_NAME}」LocaleString置換用クラス
    /// </summary>
	public class LeagueNameReplaceProc : ILocaleStringReplaceProc {
        /// <summary>現在のリーグのlocalKey</summary>
        string _leagueNameKey = string.Empty;

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        /// <param name="leagueNameKey">現在のリーグのkey</param>
        public LeagueNameReplaceProc( string leagueNameKey ) {
            _leagueNameKey = leagueNameKey;
        }

        // ================================================================
        /// <summary>
        /// 現在のリーグを入れ替える
        /// </summary>
        /// <param name="leagueNameKey">現在のリーグのkey</param>
        public void setLeague( string leagueNameKey ) {
            // Swaps the league key so the same instance can render another league.
            _leagueNameKey = leagueNameKey;
        }

        // ================================================================
        /// <summary>
        /// 文字列を置き換える処理
        /// </summary>
        /// <param name="srcStr">置き換える対象の文字列</param>
        /// <param name="localeDataTable">置き換えの為の情報を含むテーブル</param>
        /// <returns>「Lv.{LEAGUE_GRADE}{LEAGUE_NAME}」を置き換えた文字列</returns>
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            // Two-step fill: the common LEAGUE_GRADE text is itself a template containing
            // {LEAGUE_NAME}, which receives the league name, and that result then replaces
            // {LEAGUE_GRADE} in srcStr. Both lookups use the passed table.
            string temp = localeDataTable.getLocaleDataVal( LocaleDef.COMMON.LEAGUE_GRADE );
            string leagueName = localeDataTable.getLocaleDataVal( _leagueNameKey );
            string prefix = temp.Replace( LEAGUE_NAME_KEY, leagueName );
            return srcStr.Replace( LEAGUE_GRADE_KEY, prefix );
        }
    }

    // ====================================================================
    /// <summary>
    /// 「{LEAGUE_NAME}」LocaleString置換用クラス
    /// </summary>
    public class ResultLeagueNameReplaceProc : ILocaleStringReplaceProc {
        /// <summary>現在のリーグのlocalKey</summary>
        string _leagueNameKey = string.Empty;

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        /// <param name="leagueNameKey">現在のリーグのkey</param>
        public ResultLeagueNameReplaceProc( string leagueNameKey ) {
            _leagueNameKey = leagueNameKey;
        }

        // ================================================================
        /// <summary>
        /// 現在のリーグを入れ替える
        /// </summary>
        /// <param name="leagueNameKey">現在のリーグのkey</param>
        public void setLeague( string leagueNameKey ) {
            _leagueNameKey = leagueNameKey;
        }

        // ================================================================
        /// <summary>
        /// 文字列を置き換える処理
        /// </summary>
        /// <param name="srcStr">置き換える対象の文字列</param>
        /// <param name="localeDataTable">置き換えの為の情報を含むテーブル</param>
        /// <returns>「{LEAGUE_NAME}」を置き換えた文字列</returns>
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            // The name is resolved through the passed table, so the caller must supply one.
            string leagueName = localeDataTable.getLocaleDataVal( _leagueNameKey );
            return srcStr.Replace( LEAGUE_NAME_KEY, leagueName );

        }
    }

    // ====================================================================
    /// <summary>
    /// {STREAK_REMAINING}LocaleString置換用クラス
    /// </summary>
    public class LeagueWinningStreakReplaceProc : ILocaleStringReplaceProc {
        /// <summary>{STREAK_REMAINING}</summary>
        int _remaining;

        // ================================================================
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        /// <param name="remaining">{STREAK_REMAINING}</param>
        public LeagueWinningStreakReplaceProc( int remaining ) {
            // Number inserted as {STREAK_REMAINING}.
            _remaining = remaining;
        }

        // ================================================================
        /// <summary>
        /// 指定された値に内容を変更
        /// </summary>
        /// <param name="remaining">{STREAK_REMAINING}</param>
        public void setRemaining( int remaining ) {
            _remaining = remaining;
        }

        // ================================================================
        /// <summary>
        /// 文字列を置き換える
        /// </summary>
        /// <param name="srcStr">置き換える対象の文字列</param>
        /// <param name="localeDataTable">置き換えの為の情報を含むテーブル</param>
        /// <returns>{STREAK_REMAINING}を置き換えた文字列</returns>
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            // Fills only the streak token; the table is unused.
            return srcStr.Replace(STREAK_REMAINING, _remaining.ToString() );
        }
    }

    // ====================================================================
    /// <summary>
    /// {LEAGUE_RANK}LocaleString置換用クラス
    /// </summary>
    public class LeagueRankReplaceProc : ILocaleStringReplaceProc {
        /// <summary>{LEAGUE_RANK}</summary>
        int _leagueRank;

        // ================================================================
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        /// <param name="leagueRank">{LEAGUE_RANK}</param>
        public LeagueRankReplaceProc( int leagueRank ) {
            // Number inserted as {LEAGUE_RANK}.
            _leagueRank = leagueRank;
        }

        // ================================================================
        /// <summary>
        /// 指定された値に内容を変更
        /// </summary>
        /// <param name="leagueRank">{LEAGUE_RANK}</param>
        public void setLeagueRank( int leagueRank ) {
            _leagueRank = leagueRank;
        }

        // ================================================================
        /// <summary>
        /// 文字列を置き換える
        /// </summary>
        /// <param name="srcStr">置き換える対象の文字列</param>
        /// <param name="localeDataTable">置き換えの為の情報を含むテーブル</param>
        /// <returns>{LEAGUE_RANK}を置き換えた文字列</returns>
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            // Plain integer formatting; the table is unused.
            return srcStr.Replace( LEAGUE_RANK_KEY, _leagueRank.ToString() );
        }
    }

    // ====================================================================
    /// <summary>
    /// {WIN_COUNT}LocaleString置換用クラス
    /// </summary>
    public class ResultWinCountReplaceProc : ILocaleStringReplaceProc {
        /// <summary>{WIN_COUNT}</summary>
        int _winCount;

        // ================================================================
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        /// <param name="winCount">{WIN_COUNT}</param>
        public ResultWinCountReplaceProc( int winCount ) {
            // Number inserted as {WIN_COUNT}; it has no setter, so a new instance is needed for a
            // new value.
            _winCount = winCount;
        }

        // ================================================================
        /// <summary>
        /// 文字列を置き換える
        /// </summary>
        /// <param name="srcStr">置き換える対象の文字列</param>
        /// <param name="localeDataTable">置き換えの為の情報を含むテーブル</param>
        /// <returns>{WIN_COUNT}を置き換えた文字列</returns>
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            // Plain integer formatting; the table is unused.
            return srcStr.Replace( WIN_COUNT_KEY, _winCount.ToString() );
        }
    }

    /********************************************************************
	// アプリバージョンLocaleString置換用クラス
	********************************************************************/
    public class AppDispVersionReplaceProc : ILocaleStringReplaceProc {
        /// <summary>
        /// Version text inserted as is, without any locale lookup.
        /// </summary>
        string _dispVersion = string.Empty;

        public AppDispVersionReplaceProc( string dispVersion ) {
            _dispVersion = dispVersion;
        }

        // 文字列置換
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            LocaleManager localeMng = SingletonBase<LocaleManager>.getInstance();
            // Without LocaleManager the text is returned with {DISP_VERSION} still in it.
            if ( localeMng == null ) {
                return srcStr;
            }

            return srcStr.Replace( DISP_VERSION_KEY, _dispVersion );
        }
    }

    // ====================================================================
    /// <summary>
    /// {CASSETTE_NAME}LocaleString置換用クラス
    /// {CASSETTE_NAME}のlocale文を_xxxで指定するとカセットの名前が反映される
    /// </summary>
    public class CassetteReplaceProc : ILocaleStringReplaceProc {
        /// <summary>
        /// Locale key of the cassette name, described in the remarks as starting with "_".
        /// </summary>
        string _text = string.Empty;

        // ================================================================
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        /// <remarks>
        ///  _　で始まる{CASSETTE_NAME}の辞書内の名前をセットする。
        /// </remarks>
        /// <param name="text">_　で始まる{CASSETTE_NAME}の辞書内の名前</param>
        public CassetteReplaceProc( string text ) {
            _text = text;
        }

        // ================================================================
        /// <summary>
        /// 設定し直す
        /// </summary>
        /// <remarks>
        ///  _　で始まる{CASSETTE_NAME}の辞書内の名前をセットする。
        /// </remarks>
        /// <param name="text">_　で始まる{CASSETTE_NAME}の辞書内の名前</param>
        public void setText( string text ) {
            _text = text;
        }

        // ================================================================
        /// <summary>
        /// 文字列を置き換える
        /// </summary>
        /// <param name="srcStr">置き換える対象の文字列</param>
        /// <param name="localeDataTable">置き換えの為の情報を含むテーブル</param>
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            // Resolved through UIUtility.getLocaleString with the LocaleManager singleton rather
            // than the passed table.
            string str = UIUtility.getLocaleString( _text, SingletonBase<LocaleManager>.getInstance() );
            return srcStr.Replace( CASSETTE_KEY, str );
        }
    }

    // ====================================================================
    /// <summary>
    /// {INT}LocaleString置換用クラス
    /// {INT}の部分に数値を埋め込む
    /// </summary>
    public class IntReplaceProc : ILocaleStringReplaceProc {
        /// <summary>
        /// Number inserted as {INT}.
        /// </summary>
        int _number;

        // ================================================================
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        /// <param name="number">{INT}に当てはめる数値</param>
        public IntReplaceProc( int number ) {
            _number = number;
        }

        // ================================================================
        /// <summary>
        /// 内容を設定し直す
        /// </summary>
        /// <param name="number">{INT}に当てはめる数値</param>
        public void setNumber( int number ) {
            _number = number;
        }

        // ================================================================
        /// <summary>
        /// 文字列を置き換える
        /// </summary>
        /// <param name="srcStr">置き換える対象の文字列</param>
        /// <param name="localeDataTable">置き換えの為の情報を含むテーブル</param>
        public string replace( string srcStr, LocaleDataTable localeDataTable ) {
            // Every {INT} occurrence receives the same number.
            return srcStr.Replace( INT_KEY, _number.ToString() );
        }
    }
}
