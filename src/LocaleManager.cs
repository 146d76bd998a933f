/*
 * Resolves the game's language code and loads the locale tables and fonts that go with it. The
 * code comes from a static forced setting if one is set, and otherwise from the Steam UI language
 * name mapped onto short codes such as "ja" or "en-us". Static helpers convert between those codes
 * and the LANGUAGE enum, falling back to US English. The init coroutine must finish before tbl,
 * font, getSystemFont or exchangeLocationNameToCountryCode are used, and resetInternal returns
 * those members to null.
 */
using UnityEngine;
using System.Collections;

//##############################################################################
//
//##############################################################################
public class LocaleManager : SingletonBase<LocaleManager>
{
//==============================================================================
// 定数
//==============================================================================
	//------------------------------------------------------
	//
	//------------------------------------------------------
	public enum LANGUAGE : byte
	{
		/// <summary>
		/// Byte-backed values run from 0 for JA up to 11 for ZH_TW. This order differs from
		/// LOCALES, where ko comes before zh-cn, so an enum value is not an index into LOCALES.
		/// </summary>
		JA = 0
		,EN_US
		,FR
		,DE
		,IT
		,ES
		,ZH_CN
		,KO
		,NL
		,PT
		,RU
		,ZH_TW
	};

	/// <summary>
	/// toLanguageDef and toLanguageCode fall back to LANGUAGE.EN_US and DEFAULT_LANG_CODE directly,
	/// so these two constants must stay in agreement.
	/// </summary>
	public const LANGUAGE	DEFAULT_LANG_DEF = LANGUAGE.EN_US;
	private const string DEFAULT_LANG_CODE = "en-us";

	//------------------------------------------------------
	//
	//------------------------------------------------------
	private static readonly Hashtable VOICE_LABEL_SUFFIXS
		= new Hashtable
		{
			{ "ja", "_J" }
		};

	/// <summary>
	/// Only "ja" has an entry in VOICE_LABEL_SUFFIXS, so every other code, mapped or not, gets this
	/// suffix; for example "fr" yields "_E".
	/// </summary>
	private const string DEFAULT_VOICE_LABEL_SUFFIX = "_E";	//※表示される英語版と声の状態を同一にする為。

	//------------------------------------------------------
	//
	//------------------------------------------------------
	private static readonly Hashtable FONT_TABLE
		= new Hashtable
		{
			{ "zh-cn", "Font/DFZongYi-GBOtf-W7" }
			,{ "zh-tw", "Font/DFZongYi-B5Otf-W7" }
			,{ "ko", "Font/DFGothicKR2-W7" }
		};

	/// <summary>
	/// All twelve codes are listed here, and ten of them share one path, which init loads only
	/// once.
	/// </summary>
	private static readonly Hashtable SYSTEM_FONT_TABLE
		= new Hashtable
		{
			{ "ja", "Font/Switch_Font_STD" }
			,{ DEFAULT_LANG_CODE, "Font/Switch_Font_STD" }
			,{ "fr", "Font/Switch_Font_STD" }
			,{ "de", "Font/Switch_Font_STD" }
			,{ "it", "Font/Switch_Font_STD" }
			,{ "es", "Font/Switch_Font_STD" }
			,{ "ko", "Font/Switch_Font_STD" }
			,{ "nl", "Font/Switch_Font_STD" }
			,{ "pt", "Font/Switch_Font_STD" }
			,{ "ru", "Font/Switch_Font_STD" }
			,{ "zh-cn", "Font/Switch_Font_CN_Simplified" }
			,{ "zh-tw", "Font/Switch_Font_CN_Traditional" }
		};

	//------------------------------------------------------
	//
	//------------------------------------------------------
	private static readonly Hashtable LANGUAGE_DEFS
		= new Hashtable
		{
			{ "ja", LANGUAGE.JA }
			,{ DEFAULT_LANG_CODE, LANGUAGE.EN_US }
			,{ "fr", LANGUAGE.FR }
			,{ "de", LANGUAGE.DE }
			,{ "it", LANGUAGE.IT }
			,{ "es", LANGUAGE.ES }
			,{ "zh-cn", LANGUAGE.ZH_CN }
			,{ "ko", LANGUAGE.KO }
			,{ "nl", LANGUAGE.NL }
			,{ "pt", LANGUAGE.PT }
			,{ "ru", LANGUAGE.RU }
			,{ "zh-tw", LANGUAGE.ZH_TW }
		};

	/// <summary>
	/// This table is the inverse of LANGUAGE_DEFS, so a new language needs an entry in both, in
	/// LOCALES and in the Steam mapping.
	/// </summary>
	private static readonly Hashtable LANGUAGE_CODES
		= new Hashtable
		{
			{ LANGUAGE.JA, "ja" }
			,{ LANGUAGE.EN_US, DEFAULT_LANG_CODE }
			,{ LANGUAGE.FR, "fr" }
			,{ LANGUAGE.DE, "de" }
			,{ LANGUAGE.IT, "it" }
			,{ LANGUAGE.ES, "es" }
			,{ LANGUAGE.ZH_CN, "zh-cn" }
			,{ LANGUAGE.KO, "ko" }
			,{ LANGUAGE.NL, "nl" }
			,{ LANGUAGE.PT, "pt" }
			,{ LANGUAGE.RU, "ru" }
			,{ LANGUAGE.ZH_TW, "zh-tw" }
		};

//==============================================================================
// 変数（readonly）
//==============================================================================
	//------------------------------------------------------
	// PIビューアーの対応言語表示と連携する為、追加・削除・変更は関係者（ビルド・QA）に
	// 必要性を説明し、十分な理解を得る必要があります。
	//------------------------------------------------------
	public static readonly LocaleInfo[] LOCALES
		= new LocaleInfo[]
			{
				new LocaleInfo
				{
					// There are thirteen entries, and "zh-tw" appears twice with different display
					// names. Lookups keyed by code therefore see it once, and init skips the
					// second occurrence.
					lCode = "ja"
					, dispName = "日本語"
				}
				,new LocaleInfo
				{
					lCode = DEFAULT_LANG_CODE
					, dispName = "米国英語"
				}
				,new LocaleInfo
				{
					lCode = "fr"
					, dispName = "フランス語"
				}
				,new LocaleInfo
				{
					lCode = "de"
					, dispName = "ドイツ語"
				}
				,new LocaleInfo
				{
					lCode = "it"
					, dispName = "イタリア語"
				}
				,new LocaleInfo
				{
					lCode = "es"
					, dispName = "スペイン語"
				}
				,new LocaleInfo
				{
					lCode = "ko"
					, dispName = "韓国語"
				}
				,new LocaleInfo
				{
					lCode = "zh-cn"
					, dispName = "中国語（中華人民共和国）"
				}
				,new LocaleInfo
				{
					lCode = "zh-tw"
					, dispName = "中国語（台湾）"
				}
				,new LocaleInfo
				{
					lCode = "zh-tw"
					, dispName = "中国語（香港）"
				}
				,new LocaleInfo
				{
					lCode = "nl"
					, dispName = "オランダ語"
				}
				,new LocaleInfo
				{
					lCode = "pt"
					, dispName = "ポルトガル語"
				}
				,new LocaleInfo
				{
					lCode = "ru"
					, dispName = "ロシア語"
				}
			};

//==============================================================================
// 変数
//==============================================================================
	private LocaleDataTable _localeTbl	= null;

	/// <summary>
	/// Stays null when common_data_pack has no such table; exchangeLocationNameToCountryCode then
	/// returns an empty string.
	/// </summary>
	private TimeZoneToCountryCodeDataTable _countryCodeTbl = null;

	/// <summary>
	/// Set by init only for codes listed in FONT_TABLE (zh-cn, zh-tw, ko); for every other language
	/// it stays null.
	/// </summary>
	private Font _font	= null;

	/// <summary>
	/// Maps a locale code to a loaded Font. It is null until init runs and again after
	/// resetInternal.
	/// </summary>
	private Hashtable _systemFontTable	= null;

	/// <summary>
	/// Static, so it outlives resetInternal; an empty or null value means the device language is
	/// used.
	/// </summary>
	private static string _forcedLanguageSpecification = string.Empty;

//==============================================================================
// プロパティ(readonly)
//==============================================================================
	//------------------------------------------------------
	//
	//------------------------------------------------------
	public LocaleDataTable tbl
	{
		get
		{
			return _localeTbl;
		}
	}

	//------------------------------------------------------
	//
	//------------------------------------------------------
	public Font font
	{
		get
		{
			return _font;
		}
	}

//==============================================================================
// functions
//==============================================================================
	//------------------------------------------------------
	//
	//------------------------------------------------------
	public static string getLanguageCode()
	{
		// A forced code is returned as given, even one outside LANGUAGE_DEFS; the other lookups
		// then fall back to their defaults.
		if( !string.IsNullOrEmpty( _forcedLanguageSpecification ) ) {
			return _forcedLanguageSpecification;
		}

		return getDeviceLanguageCode();
	}

	public static string getDeviceLanguageCode()
	{
		// Steam reports names like "schinese" rather than codes. "brazilian" and "portuguese" both
		// become "pt", and any unlisted name becomes "en-us".
		string steamLanguageCode = Steamworks.SteamUtils.GetSteamUILanguage();

		switch( steamLanguageCode ) {
			case "schinese" :
				return "zh-cn";
			case "tchinese" :
				return "zh-tw";

			case "dutch" :
				return "nl";
			case "english" :
				return DEFAULT_LANG_CODE;
			case "french" :
				return "fr";
			case "german" :
				return "de";
			case "italian" :
				return "it";
			case "japanese" :
				return "ja";
			case "koreana" :
				return "ko";
			case "portuguese" :
				return "pt";
			case "brazilian" :
				return "pt";
			case "russian" :
				return "ru";
			case "spanish" :
				return "es";
			default :
				break;
		}

		return DEFAULT_LANG_CODE;
	}

	//------------------------------------------------------
	// Steamの仕様上廃止。
	//------------------------------------------------------
	public static string getLocationName()
	{
		// Always returns an empty string.
		return string.Empty;
	}

	//------------------------------------------------------
	//
	//------------------------------------------------------
	public static LANGUAGE toLanguageDef( string code )
	{
		// Unknown codes fall back to EN_US, so "pt-br" gives EN_US. A null code makes
		// Hashtable.ContainsKey throw ArgumentNullException.
		if( LANGUAGE_DEFS.ContainsKey( code ) ) {
			return (LANGUAGE)LANGUAGE_DEFS[code];
		}

		return LANGUAGE.EN_US;
	}

	//------------------------------------------------------
	//
	//------------------------------------------------------
	public static string toLanguageCode( LANGUAGE def )
	{
		// A value cast from a byte outside 0 to 11 is not in the table and yields "en-us".
		if( LANGUAGE_CODES.ContainsKey( def ) ) {
			return (string)LANGUAGE_CODES[def];
		}

		return DEFAULT_LANG_CODE;
	}

	//------------------------------------------------------
	//
	//------------------------------------------------------
	public static void setForcedLanguageSpecification( string lCode )
	{
		// getLanguageCode and getVoiceLabelSuffix see this at once, but the fonts follow it only
		// if it is set before init runs.
		_forcedLanguageSpecification = lCode;
	}

	//------------------------------------------------------
	//
	//------------------------------------------------------
	public IEnumerator init()
	{
		// This is an iterator, so nothing happens until the caller drives it, for example as a
		// Unity coroutine.
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

		IHandle localeResHdl = resMgr.load( "locale_pack" );
		// Polls once per yielded frame until the resource pack is ready.
		while( resMgr.isLoaded( localeResHdl ) == false ) {
			yield return null;
		}

		// The table is cloned before the handle is unloaded on the next step, so _localeTbl keeps
		// its data after the pack is released.
		_localeTbl = resMgr.cloneExcelData<LocaleDataTable>( localeResHdl, "LocaleDataTable_pf04" );

		resMgr.unload( localeResHdl );
		localeResHdl = null;

		IHandle commonDataResHdl = resMgr.load( "common_data_pack" );
		while( resMgr.isLoaded( commonDataResHdl ) == false ) {
			yield return null;
		}

		_countryCodeTbl = resMgr.cloneExcelData<TimeZoneToCountryCodeDataTable>( commonDataResHdl, "TimeZoneToCountryCodeDataTable" );
		// initTable is called only when the clone succeeded.
		if( _countryCodeTbl != null ) {
			_countryCodeTbl.initTable();
		}

		resMgr.unload( commonDataResHdl );
		commonDataResHdl = null;

		//------------------------------------
		// Set fonts
		//------------------------------------
		string lc = getLanguageCode();

		// The language is read once here, so a later change of the forced code does not swap
		// _font.
		if( FONT_TABLE.ContainsKey( lc ) ) {
			var path = FONT_TABLE[lc] as string;

			if( string.IsNullOrEmpty(path) == false ) {
				_font = Resources.Load<Font>(path);
			}
		}

		//------------------------------------
		// Initialize system fonts.
		//------------------------------------
		_systemFontTable = new Hashtable();
		// A cache from path to Font within this call. In LOCALES order, "ja" loads
		// "Font/Switch_Font_STD" and the next nine codes reuse that object, while zh-cn and zh-tw
		// load their own fonts, giving three Resources.Load calls in total.
		Hashtable fontTable = new Hashtable();

		for( int i = 0; i < LOCALES.Length; ++ i ) {
			string key = LOCALES[i].lCode;

			if( ! SYSTEM_FONT_TABLE.ContainsKey( key ) ) {
				continue;
			}

			// Skips a code already added; the second "zh-tw" entry in LOCALES reaches this check.
			if( _systemFontTable.ContainsKey( key ) ) {
				continue;
			}

			var path = SYSTEM_FONT_TABLE[key] as string;

			if( string.IsNullOrEmpty(path) ) {
				continue;
			}

			// Reuses a font loaded for an earlier code with the same path rather than loading it
			// again.
			if( fontTable.ContainsKey( path ) ) {
				_systemFontTable.Add( key, fontTable[path] );
			}
			else {
				var loadedFont = Resources.Load<Font>(path);

				_systemFontTable.Add( key, loadedFont );
				fontTable.Add( path, loadedFont );
			}
		}
	}

	//------------------------------------------------------
	//
	//------------------------------------------------------
	public string getVoiceLabelSuffix()
	{
		// The code is read on each call, so a forced language applies to voice labels without
		// re-running init.
		string lc = getLanguageCode();

		if( ! VOICE_LABEL_SUFFIXS.ContainsKey( lc ) ) {
			return DEFAULT_VOICE_LABEL_SUFFIX;
		}

		string suffix = VOICE_LABEL_SUFFIXS[lc] as string;

		if( string.IsNullOrEmpty(suffix) ) {
			return DEFAULT_VOICE_LABEL_SUFFIX;
		}

		return suffix;
	}

	//------------------------------------------------------
	//
	//------------------------------------------------------
	public Font getSystemFont( string localeKey )
	{
		// Returns null for an unlisted key; before init, _systemFontTable is itself null.
		if( ! _systemFontTable.ContainsKey( localeKey ) ) {
			return null;
		}

		return _systemFontTable[localeKey] as Font;
	}

	//------------------------------------------------------
	//
	//------------------------------------------------------
	public string exchangeLocationNameToCountryCode( string locationName )
	{
		// Both a missing table and an unmatched time zone yield an empty string, not null.
		if( _countryCodeTbl == null ) {
			return string.Empty;
		}

		var data = _countryCodeTbl.findByTimeZone( locationName );

		if( data == null ) {
			return string.Empty;
		}

		return data.countryCode;
	}

	//------------------------------------------------------
	//
	//------------------------------------------------------
	protected override void resetInternal()
	{
		// Only instance state is cleared; the static _forcedLanguageSpecification keeps its value.
		ResetUtility.destroy<LocaleDataTable>( ref _localeTbl );
		ResetUtility.destroy<TimeZoneToCountryCodeDataTable>( ref _countryCodeTbl );

		_font = null;

		if( _systemFontTable != null ) {
			_systemFontTable.Clear();
			_systemFontTable = null;
		}
	}

//==============================================================================
// structures
//==============================================================================
	public struct LocaleInfo
	{
		/// <summary>
		/// A short code such as "zh-tw", used as the key for LANGUAGE_DEFS, SYSTEM_FONT_TABLE and
		/// _systemFontTable.
		/// </summary>
		public string	lCode;
		public string	dispName;
	}
}
