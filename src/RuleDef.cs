/*
 * Maps each local-battle rule kind to a shared descriptor object that turns the rule's selectable
 * option values into display text. The static constructor fills a lookup table with one instance
 * per enum member, and getRuleInfo hands that instance out. Each descriptor subclass keeps
 * parallel static arrays: the option values, a label locale key per option and a caption locale
 * key per option. Its static constructor builds a value-to-label-key Hashtable from the first two.
 * UI code can ask a descriptor for the option index to preselect from the current scene
 * parameters, then read labels, captions and values by index, or label text by value.
 */
using System;
using System.Collections;

//	ローカル対戦ルール表示用の定義郡

public static class RuleDef
{
	/*	ルール種類定義	*/
	public enum RULE_TYPE
	{
		/// <summary>
		/// Every member has exactly one entry in CREATE_TABLE. A member added here without a
		/// matching table.Add makes getRuleInfo return null for it.
		/// </summary>
		SET_COUNT,
		TIME,
		START_POINT,
		REVENGE_CART,
		PRESSURE_BLOCK,
		SKULL,
		ITEM_EQUEIPMENT,
		GP_RULE,
		SKILL,
		ROOM_ID,
		PLAYER_MAX,
		ROOM_TYPE,
		NPC_TYPE,
		TEAM_BATTLE,			//!< チーム戦
		SUPPLY_BLOCK,			//!< ブロック回復
		GP_TEAM_MEMBER_COUNT,
		GP_PRIVATE_ROOM_TYPE,	//!< 部屋属性
	};

	/*	処理用テーブル	*/
	private static readonly Hashtable CREATE_TABLE;

	/** ルールクラスの取得 */
	public static AbstractRuleInfo getRuleInfo( RuleDef.RULE_TYPE ruleType )
	{
		// A value with no entry, such as an integer cast to the enum outside its members, yields
		// null rather than throwing, so callers must null-check. The same instance is returned on
		// every call; descriptors keep all their data in static fields, so sharing one instance
		// carries no per-caller state.
		if( false == CREATE_TABLE.ContainsKey( ruleType ) ) return null;
		return CREATE_TABLE[ruleType] as AbstractRuleInfo;
	}
	/// <summary>
	/// Runs once before RuleDef is first used. Creating each descriptor here also runs that
	/// descriptor's own static constructor, so its label table exists before any lookup.
	/// Hashtable.Add throws on a repeated key, so registering one enum member twice would make the
	/// type initializer fail.
	/// </summary>
	static RuleDef()
	{
		Hashtable table = new Hashtable();

		table.Add( RULE_TYPE.SET_COUNT, new SetCount() );
		table.Add( RULE_TYPE.TIME, new TimeLimit() );
		table.Add( RULE_TYPE.START_POINT, new StartPosition() );
		table.Add( RULE_TYPE.REVENGE_CART, new RevengeCart() );
		table.Add( RULE_TYPE.PRESSURE_BLOCK, new PressureBlock() );
		table.Add( RULE_TYPE.SKULL, new Skull() );
		table.Add( RULE_TYPE.ITEM_EQUEIPMENT, new ItemEquipment() );
		table.Add( RULE_TYPE.GP_RULE, new GPRule() );
		table.Add( RULE_TYPE.SKILL, new Skill() );
		table.Add( RULE_TYPE.ROOM_ID, new RoomId() );
		table.Add( RULE_TYPE.PLAYER_MAX, new PlayerMax() );
		table.Add( RULE_TYPE.ROOM_TYPE, new RoomType() );
		table.Add( RULE_TYPE.NPC_TYPE, new NPCType() );
		table.Add( RULE_TYPE.TEAM_BATTLE, new TeamBattle() );
		table.Add( RULE_TYPE.SUPPLY_BLOCK, new SupplyBlock() );
		table.Add( RULE_TYPE.GP_TEAM_MEMBER_COUNT, new GPTeamMemberCount() );
		table.Add( RULE_TYPE.GP_PRIVATE_ROOM_TYPE, new PrivateRoomType() );

		CREATE_TABLE = table;
	}

	/** ルール抽象クラス */
	public abstract class AbstractRuleInfo
	{
		/** 各プロパティ */
		protected abstract Array values { get; }
		/// <summary>
		/// Parallel to values: entry i is the locale key of the label for option i. Null means the
		/// subclass supplies labels another way, as ItemEquipment does.
		/// </summary>
		protected abstract int[] ruleLocaleKeys { get; }
		/// <summary>
		/// Also parallel to values. Several subclasses repeat one key for every option, so all
		/// their options show the same caption.
		/// </summary>
		protected abstract int[] captionLocaleKeys { get; }
		protected abstract Hashtable ruleValToLocaleKey { get; }	//!< 可能性が高いものからローカライズキーが未取得なものを除外しているのでオプションに存在するか否かの判定に使ってはいけない

		/** 初期選択項番を取得 */
		public abstract int getInitIndex( GameSceneManager gsMgr );
		
		/** 指定インデックスに対応する表示文字列を取得 */
		public virtual string getDisplayStringByIndex( int idx )
		{
			// 変数の設定が不正な場合は処理せず終了
			if( ruleLocaleKeys == null || false == ruleLocaleKeys.isValidIndex(idx) ) return string.Empty;
			// The index picks the label key directly; for example, on SetCount idx 2 gives key 42,
			// whose localized text is returned.
			return getLocaleString( ruleLocaleKeys[idx] );
		}
		/// <summary>
		/// Same pattern as the label lookup but over captionLocaleKeys. A null array or a rejected
		/// index gives an empty string instead of an exception.
		/// </summary>
		public string getCaptionStringByIndex( int idx )
		{
			// 変数の設定が不正な場合は処理せず終了
			if( captionLocaleKeys == null || false == captionLocaleKeys.isValidIndex( idx ) ) return string.Empty;
			return getLocaleString( captionLocaleKeys[idx] );
		}

		/** 適用データに対応する表示文字列を取得 */
		public virtual string getDisplayStringByData<T>( T data )
		{
			// The keys are the boxed elements of values, and a boxed value matches a key only when
			// its type is the same, so data must be passed as the element type. RoomType stores
			// bytes: passing the int 1 finds nothing and returns empty, while (byte)1 finds key
			// 183 and returns its text.
			if( ruleValToLocaleKey == null || false == ruleValToLocaleKey.ContainsKey( data ) ) return string.Empty;
			var localeKey = ruleValToLocaleKey[data];
			// The stored entry comes back as object; anything other than a boxed int falls back to
			// empty text instead of failing on the cast.
			if( false == ( localeKey is int ) ) return string.Empty;
			return getLocaleString( (int)localeKey );
		}

		/** 指定インデックスに対応するオプションパラメータを取得 */
		public virtual T getData<T>( int idx )
		{
			// 変数の設定が不正な場合は処理せず終了
			if( values == null || false == values.isValidIndex( idx ) ) return default(T);
			// GetValue boxes the element, and the is-T test then needs T to match the element
			// type. getData<int> on a byte or bool table therefore yields 0 rather than
			// converting. A rejected index also yields default(T), so the result alone does not
			// distinguish it from an option whose value is the default, such as ItemEquipment's 0
			// or false in the bool tables.
			var val = values.GetValue(idx);
			if( false == (val is T) ) return default(T);
			return (T)val;
		}

		/** 選択肢項番数を返す */
		public virtual int getSelectionLength()
		{
			// The option count comes from values alone. The label and caption getters check their
			// own arrays, so an index valid here but beyond those arrays gives empty text.
			if( values == null ) return 0;
			return values.Length;
		}

		/** ローカライズ文字列取得 */
		protected string getLocaleString( int idx )
		{
			// Starts from an empty string and replaces it only when both the LocaleManager
			// singleton and a locale entry for the key exist, so a missing key shows as blank
			// text. The parameter is a locale key, not an option index.
			var localeStr = string.Empty;
			var localeMgr = SingletonBase<LocaleManager>.getInstance();
			if(      localeMgr != null )
			{
				var localeTbl = localeMgr.tbl;
				var localeData = localeTbl.getLocaleData(idx);
				if( localeData != null ) localeStr = localeData.val;
			}
			return localeStr;
		}

		/** 処理用テーブルの構築 */
		protected static void initTable( Array values, int[] localeKeys, Hashtable table )
		{
			// 値が不足しているので処理しない
			if( values == null ) return;
			if( localeKeys == null ) return;
			// Mismatched lengths leave the table empty, after which every label-by-value lookup on
			// that subclass returns an empty string.
			if( values.Length != localeKeys.Length ) return;

			for( int index = 0; index < values.Length; ++index )
			{
				var val = values.GetValue(index);
				// When a value appears twice, the first occurrence keeps its key and later ones
				// are skipped, since Hashtable.Add would throw on a repeated key.
				if( table.ContainsKey( val ) ) continue;
				table.Add( val, localeKeys[index] );
			}
		}
	}

	/// <summary>
	/// セット数
	/// </summary>
	public class SetCount : AbstractRuleInfo
	{
		/// <summary>
		/// An index into VALUES, not a set count: index 2 holds the value 3.
		/// </summary>
		public const int DEFAULT_VALUE_INDEX = 2;	//!< デフォルトセット数の項番

		/** 各データ */
		private static readonly int[] VALUES				= new int[]{ 1, 2, 3, 4, 5 };
		/// <summary>
		/// Label keys line up one to one with VALUES, so value 1 maps to key 40 and value 5 to key
		/// 44.
		/// </summary>
		private static readonly int[] RULE_LOCALE_KEY		= new int[]{ 40, 41, 42, 43, 44 };
		private static readonly int[] CAPTION_LOCALE_KEYS	= new int[]{ 351, 351, 351, 351, 351 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;	//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		/// <summary>
		/// The field initializers above run before this body, so VALUES and RULE_LOCALE_KEY are
		/// already filled when initTable copies them. Each subclass below relies on the same
		/// ordering.
		/// </summary>
		static SetCount()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルトセット数を返す
		public static int getDefaultValue()
		{
			// With the default index in range this returns VALUES[2], the value 3. The first
			// branch falls back to the first option.
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Linear search for the current set count in VALUES; the position found is the option
			// to preselect. A stored count of 4 returns 3. A count outside 1 to 5, such as 7,
			// falls through to DEFAULT_VALUE_INDEX, so the picker starts on 3 sets.
			var setCount = gsMgr.param.ruleParam.getSetCount();
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != setCount ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// 時間制限
	/// </summary>
	public class TimeLimit : AbstractRuleInfo
	{
		/// <summary>
		/// Index 2 holds the value 3.
		/// </summary>
		public const int DEFAULT_VALUE_INDEX = 2;	//!< デフォルト制限時間の項番

		/** 各データ */
		private static readonly int[] VALUES				= new int[]{ 1, 2, 3, 4, 5, 6, 7, 8, 9 };
		/// <summary>
		/// One label key per value, starting from the same keys as SetCount and running on through
		/// 48 for the nine options.
		/// </summary>
		private static readonly int[] RULE_LOCALE_KEY		= new int[]{ 40, 41, 42, 43, 44, 45, 46, 47, 48 };
		private static readonly int[] CAPTION_LOCALE_KEYS	= new int[]{ 353, 353, 353, 353, 353, 353, 353, 353, 353 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;	   //!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static TimeLimit()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルト制限時間を返す
		public static int getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Same search as SetCount over nine values: a limit of 9 returns index 8, and a limit
			// of 0 falls back to index 2.
			var timeLimit = gsMgr.param.ruleParam.getTimeLimit();
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != timeLimit ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// 開始位置
	/// </summary>
	public class StartPosition : AbstractRuleInfo
	{
		/// <summary>
		/// Index 0 holds true, so by default the default start point flag is on.
		/// </summary>
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルト開始位置の項番

		/** 各データ */
		private static readonly bool[] VALUES               = new bool[]{ true, false };
		private static readonly int[]  RULE_LOCALE_KEY      = new int[]{ 356, 355 };
		/// <summary>
		/// Unlike most on/off rules here, each option has its own caption key: 357 for true and 358
		/// for false.
		/// </summary>
		private static readonly int[]  CAPTION_LOCALE_KEYS  = new int[]{ 357, 358 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;		//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static StartPosition()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルト開始位置を返す
		public static bool getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// The flag is matched against a table that holds both true and false, so true always
			// returns 0 and false returns 1. The default return is not reached while both values
			// are present.
			var useDefaultStartPoint = gsMgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_DEFAULT_START_POINT);
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != useDefaultStartPoint ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// 復讐カート
	/// </summary>
	public class RevengeCart : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルト復讐カートの項番

		/** 各データ */
		private static readonly bool[] VALUES                  = new bool[]{ true, false };
		/// <summary>
		/// Label keys 4 and 5 are shared by several on/off rules, so true and false get the same
		/// label text across them.
		/// </summary>
		private static readonly int[]  RULE_LOCALE_KEY         = new int[]{ 4, 5 };
		private static readonly int[]  CAPTION_LOCALE_KEYS     = new int[]{ 360, 360 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;		//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static RevengeCart()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルト復讐カートを返す
		public static bool getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Reads the revenge cart flag; true returns 0 and false returns 1.
			var enable = gsMgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.REVENGE_CART);
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != enable ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// 重圧ブロック
	/// </summary>
	public class PressureBlock : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルト重圧ブロックの項番

		/** 各データ */
		private static readonly bool[] VALUES              = new bool[]{ true, false };
		private static readonly int[]  RULE_LOCALE_KEY     = new int[]{ 4, 5 };
		/// <summary>
		/// One caption key for both options.
		/// </summary>
		private static readonly int[]  CAPTION_LOCALE_KEYS = new int[]{ 362, 362 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;		//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static PressureBlock()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルト重圧ブロックを返す
		public static bool getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Same two-way match on the pressure block flag: true returns 0 and false returns 1.
			var enable = gsMgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_PRESSURE_BLOCK);
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != enable ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// ドクロ
	/// </summary>
	public class Skull : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルトドクロの項番

		/** 各データ */
		private static readonly bool[] VALUES              = new bool[]{ true, false };
		private static readonly int[]  RULE_LOCALE_KEY     = new int[]{ 4, 5 };
		/// <summary>
		/// One caption key for both options.
		/// </summary>
		private static readonly int[]  CAPTION_LOCALE_KEYS = new int[]{ 364, 364 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;		//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static Skull()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルトドクロを返す
		public static bool getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Matches the skull flag; true returns 0 and false returns 1.
			var useSkull = gsMgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.SKULL_ENABLE);
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != useSkull ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// 装備アイテム
	/// </summary>
	public class ItemEquipment : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルト装備アイテムの項番

		/** 各データ */
		private static readonly int[]  VALUES              = new int[]{ 0, 500, 1000 };
		/// <summary>
		/// One caption shared by all three point options.
		/// </summary>
		private static readonly int[]  CAPTION_LOCALE_KEYS = new int[]{ 368, 368, 368 };
		/// <summary>
		/// A single label key whose text is filled in with the point amount. It serves every
		/// option, so no per-option label array exists.
		/// </summary>
		private const int MAX_LOCALE_KEY = 378;
		
		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		/// <summary>
		/// Null label keys and a null value table would make the base display methods return empty,
		/// which is why both display methods are overridden below.
		/// </summary>
		protected override int[]    ruleLocaleKeys		{ get { return null; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return null; } }

		/** 指定インデックスに対応する表示文字列を取得 */
		public override string getDisplayStringByIndex( int idx )
		{
			// 変数の設定が不正な場合は処理せず終了
			if( VALUES == null || false == VALUES.isValidIndex( idx ) ) return string.Empty;
			// Routes through the value, so idx 1 shows the template with 500 filled in.
			return getDisplayStringByData( VALUES[idx] );
		}
		/** 適用データに対応する表示文字列を取得 */
		public override string getDisplayStringByData<T>( T data )
		{
			// 変数の設定が不正な場合は処理せず終了
			if( data == null ) return string.Empty;
			// The point must arrive as an int. A byte or long holding the same number yields empty
			// text because the is-int test fails on the boxed value.
			if( false == (data is int) ) return string.Empty;
			// Casting through object is needed because a generic T cannot be cast to int directly.
			var equipmentItemPoint = (int)(object)data;
			var localeStr = getLocaleString(MAX_LOCALE_KEY);
			var replaceProc = new LocaleUtility.RuleSelectEquipmentPointReplaceProc( equipmentItemPoint );
			// The replace proc rewrites the template using the point it was built with, together
			// with the locale table.
			localeStr = replaceProc.replace( localeStr, SingletonBase<LocaleManager>.getInstance().tbl );
			return localeStr;
		}

		/// デフォルト装備アイテムを取得
		public static int getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// A stored point of 1000 returns 2. A point not in the list, such as 750, preselects
			// index 0, the 0-point option.
			var point = gsMgr.param.ruleParam.getEquipmentItemPoint();
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != point ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// GPルール
	/// </summary>
	public class GPRule : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルトGPルールの項番

		/** 各データ */
		private static readonly GPMapInfoTypedef.RULE_TYPE[] VALUES = new GPMapInfoTypedef.RULE_TYPE[]{ GPMapInfoTypedef.RULE_TYPE.CRYSTAL, GPMapInfoTypedef.RULE_TYPE.CLASSIC };
		private static readonly int[] RULE_LOCALE_KEY				= new int[]{ 1324, 1325 };
		/// <summary>
		/// Each GP rule option has its own caption key, in the same order as VALUES.
		/// </summary>
		private static readonly int[] CAPTION_LOCALE_KEYS			= new int[]{ 1328, 1329 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;			//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static GPRule()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルトGPルールを返す
		public static GPMapInfoTypedef.RULE_TYPE getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Reads the rule type from the GP parameters rather than ruleParam and matches by enum
			// value. CRYSTAL gives 0, CLASSIC gives 1, and any other rule type preselects CRYSTAL.
			var ruleType = gsMgr.param.gpRuleParam.ruleType;
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != ruleType ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// スキル
	/// </summary>
	public class Skill : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルトスキルの項番

		/* 各データ */
		private static readonly bool[] VALUES              = new bool[]{ true, false };
		private static readonly int[]  RULE_LOCALE_KEY     = new int[]{ 4, 5 };
		/// <summary>
		/// One caption key for both options.
		/// </summary>
		private static readonly int[]  CAPTION_LOCALE_KEYS = new int[]{ 366, 366 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;	//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static Skill()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルトスキルを返す
		public static bool getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Matches the skill flag; true returns 0 and false returns 1.
			var useSkill = gsMgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_SKILL);
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != useSkill ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// ルーム番号
	/// </summary>
	public class RoomId : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルトルーム番号の項番

		/** 各データ */
		private static readonly bool[] VALUES              = new bool[]{ true, false };
		private static readonly int[]  RULE_LOCALE_KEY     = new int[]{ 4, 5 };
		/// <summary>
		/// Caption keys differ per option, while the labels use the shared on/off keys.
		/// </summary>
		private static readonly int[]  CAPTION_LOCALE_KEYS = new int[]{ 188, 194 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;	//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static RoomId()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルトルーム番号を返す
		public static bool getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Ignores the scene parameters and always preselects index 0, the true option.
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// 最大人数
	/// </summary>
	public class PlayerMax : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルト最大人数の項番

		/** 各データ */
		private static readonly int[] VALUES               = new int[]{ 4, 8 };
		private static readonly int[] RULE_LOCALE_KEY      = new int[]{ 293, 294 };
		private static readonly int[] CAPTION_LOCALE_KEYS  = new int[]{ 349, 349 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;	//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static PlayerMax()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルト最大人数を返す
		public static int getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Reads the multiplayer maximum. A value of 8 returns 1, and any count other than 4 or
			// 8 preselects the 4-player option.
			var maxPlayer = gsMgr.param.multiplayParam.maxPlayer;
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != maxPlayer ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// 部屋属性
	/// </summary>
	public class RoomType : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルト部屋属性の項番

		/** 各データ */
		private static readonly byte[] VALUES				= new byte[]{ 0, 1, 2 };
		/// <summary>
		/// Alternate room-type codes that share a position with VALUES: code 3 shares index 1 with
		/// code 1, code 4 shares index 2 with code 2, and 0 sits at index 0 in both.
		/// </summary>
		private static readonly byte[] ONE_MORE_VALUES		= new byte[]{ 0, 3, 4 };
		private static readonly int[]  RULE_LOCALE_KEY		= new int[]{ 214, 183, 187 };
		private static readonly int[]  CAPTION_LOCALE_KEYS	= new int[]{ 215, 184, 216 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;			//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static RoomType()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルト部屋属性を返す
		public static int getDefaultValue()
		{
			// The byte element widens to int on return, giving 0.
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Searches VALUES first, then ONE_MORE_VALUES. A room type of 3 misses the first loop
			// and returns 1 from the second, preselecting the same option as room type 1. A code
			// found in neither, such as 5, falls back to index 0.
			var roomType = gsMgr.param.netBattleRoomSetting.getRoomType();
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != roomType ) continue;
				return idx;
			}

			for( var idx = 0; idx < ONE_MORE_VALUES.Length; ++idx )
			{
				if( ONE_MORE_VALUES[idx] != roomType ) continue;
				return idx;
			}
			
			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// 部屋属性：GP用
	/// </summary>
	public class PrivateRoomType : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルト部屋属性の項番

		/** 各データ */
		private static readonly byte[] VALUES          = new byte[]{ 3, 4 };
		/// <summary>
		/// Mirror of RoomType's extra table: codes 1 and 2 share indices 0 and 1 with codes 3 and
		/// 4.
		/// </summary>
		private static readonly byte[] ONE_MORE_VALUES = new byte[]{ 1, 2 };
		/// <summary>
		/// The same label keys as RoomType's second and third options, so both room-type rules show
		/// matching text for matching codes.
		/// </summary>
		private static readonly int[]  RULE_LOCALE_KEY = new int[]{ 183, 187 };
		private static readonly int[]  CAPTION_LOCALE_KEYS = new int[]{ 184, 216 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;		//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static PrivateRoomType()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルト部屋属性を返す
		public static int getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			// Returns the byte 3, widened to int.
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Same two-stage search as RoomType with the tables swapped. Room type 1 returns 0 and
			// 4 returns 1, while any other code, including 0, returns 0.
			var roomType = gsMgr.param.netBattleRoomSetting.getRoomType();
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != roomType ) continue;
				return idx;
			}

			for( var idx = 0; idx < ONE_MORE_VALUES.Length; ++idx )
			{
				if( ONE_MORE_VALUES[idx] != roomType ) continue;
				return idx;
			}
			
			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// NPCタイプ：GP用
	/// </summary>
	public class NPCType : AbstractRuleInfo
	{
		/// <summary>
		/// Index 2 holds NORMAL.
		/// </summary>
		public const int DEFAULT_VALUE_INDEX = 2;	//!< デフォルトNPCタイプの項番

		/* 各データ */
		private static readonly MoveSceneParam.LocalBattleRuleParam.NPC_TYPE[] VALUES =  new MoveSceneParam.LocalBattleRuleParam.NPC_TYPE[]{ MoveSceneParam.LocalBattleRuleParam.NPC_TYPE.NONE, MoveSceneParam.LocalBattleRuleParam.NPC_TYPE.WEAK, MoveSceneParam.LocalBattleRuleParam.NPC_TYPE.NORMAL, MoveSceneParam.LocalBattleRuleParam.NPC_TYPE.STRONG };
		/// <summary>
		/// Labels follow VALUES order, one key per NPC type from NONE through STRONG, while all
		/// four share caption key 384.
		/// </summary>
		private static readonly int[] RULE_LOCALE_KEY          = new int[]{ 383, 380, 381, 382 };
		private static readonly int[] CAPTION_LOCALE_KEYS      = new int[]{ 384, 384, 384, 384 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;	//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static NPCType()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルトのNPCタイプを返す
		public static int getDefaultValue()
		{
			// Returns the enum cast to int, the numeric value of NORMAL, not the index 2. Callers
			// comparing it with an option index would be mixing the two.
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return (int)VALUES[0];
			return (int)VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Matches the local battle NPC type; a type not among the four listed falls back to
			// NORMAL's index.
			var npcType = gsMgr.param.localBattleRuleParam.npcType;
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != npcType ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// チーム戦
	/// </summary>
	public class TeamBattle : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルトチーム戦の項番

		/* 各データ */
		private static readonly bool[] VALUES = new bool[]{ false, true };
		/// <summary>
		/// The order here is false then true, the reverse of the other on/off rules, so index 0
		/// means off and the default is no team battle. Labels and captions follow the same order.
		/// </summary>
		private static readonly int[] RULE_LOCALE_KEY				= new int[]{ 385, 386 };
		private static readonly int[] CAPTION_LOCALE_KEYS			= new int[]{ 387, 388 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;		//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static TeamBattle()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルトチーム戦の有無を返す
		public static bool getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// false returns 0 and true returns 1, following the reversed table.
			var teamBattle = gsMgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != teamBattle ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// ブロック回復
	/// </summary>
	public class SupplyBlock : AbstractRuleInfo
	{
		public const int DEFAULT_VALUE_INDEX = 0;	//!< デフォルトブロック回復の項番

		/** 各データ */
		private static readonly bool[] VALUES              = new bool[]{ true, false };
		private static readonly int[]  RULE_LOCALE_KEY     = new int[]{ 4, 5 };
		/// <summary>
		/// The caption key is the same one Skill uses.
		/// </summary>
		private static readonly int[]  CAPTION_LOCALE_KEYS = new int[]{ 366, 366 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;	//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static SupplyBlock()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルトブロック回復を返す
		public static bool getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// true returns 0 and false returns 1, the same layout as the other on/off rules.
			var supplyBlock = gsMgr.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_SUPPLY_BLOCK);
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != supplyBlock ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}

	/// <summary>
	/// チーム人数：GP用
	/// </summary>
	public class GPTeamMemberCount : AbstractRuleInfo
	{
		/// <summary>
		/// Index 2 holds 3 members.
		/// </summary>
		public const int DEFAULT_VALUE_INDEX = 2;	//!< デフォルトチーム人数の項番

		/** 各データ */
		private static readonly int[] VALUES               = new int[]{ 1, 2, 3 };
		private static readonly int[] RULE_LOCALE_KEY      = new int[]{ 1333, 1334, 1335 };
		/// <summary>
		/// One caption key for all three team sizes.
		/// </summary>
		private static readonly int[] CAPTION_LOCALE_KEYS  = new int[]{ 1336, 1336, 1336 };
		private static readonly Hashtable RULE_VAL_TO_LOCALE_KEY;		//!< 対応表示文字列取得用テーブル

		/** 各プロパティオーバーライド */
		protected override Array values					{ get { return VALUES; } }
		protected override int[]    ruleLocaleKeys		{ get { return RULE_LOCALE_KEY; } }
		protected override int[]    captionLocaleKeys	{ get { return CAPTION_LOCALE_KEYS; } }
		protected override Hashtable ruleValToLocaleKey	{ get { return RULE_VAL_TO_LOCALE_KEY; } }

		static GPTeamMemberCount()
		{
			RULE_VAL_TO_LOCALE_KEY = new Hashtable();
			initTable( VALUES, RULE_LOCALE_KEY, RULE_VAL_TO_LOCALE_KEY );
		}

		/// デフォルトチーム人数を返す
		public static int getDefaultValue()
		{
			if( VALUES == null || false == VALUES.isValidIndex(DEFAULT_VALUE_INDEX) ) return VALUES[0];
			return VALUES[DEFAULT_VALUE_INDEX];
		}

		/// ルール表示に使用するインデックスを返す
		public override int getInitIndex( GameSceneManager gsMgr )
		{
			// Reads the GP team size. A size of 2 returns 1, and a size outside 1 to 3 preselects
			// 3 members.
			var teamMemberCount = gsMgr.param.gpRuleParam.teamMemberCount;
			for( var idx = 0; idx < VALUES.Length; ++idx )
			{
				if( VALUES[idx] != teamMemberCount ) continue;
				return idx;
			}

			// デフォルト項番を返す
			return DEFAULT_VALUE_INDEX;
		}
	}
}
