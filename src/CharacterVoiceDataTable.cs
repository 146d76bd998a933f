/*
 * Holds an array of per-character voice records serialized by Unity. Each record carries a
 * character key, a multilingual flag and one string array per game situation. A string-keyed
 * dictionary is built over the array so records can be found by character key. initTable must run
 * before findByCharKey or isExistByCharKey can succeed, and destroyTable undoes it. Null or empty
 * keys are rejected at every step: lookups return null or false for them, and records carrying
 * them are never registered. clone copies the record array only, leaving the copy's dictionary to
 * be built by its own initTable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterVoiceDataTable : AbstractExcelData<CharacterVoiceDataTable> {

	// =====================================================
	/*
	 * const
	 */

	// =====================================================
	/*
	 * enum & class
	 */

	[Serializable]
	public class CharacterVoiceData {
		// =========================================================
		/*
		 * const
		 */


		// =========================================================
		/*
		 * private
		 */

		// キャラクタ名キー
		[SerializeField]
		private string _charKey = string.Empty;

		//!! 多言語可否
		[SerializeField]
		private bool _isMultilingualSupportRequired = false;

		//!! 起動後キャラクタからの声
		[SerializeField]
		private string[] _select = null;

		//!! 対戦開始
		[SerializeField]
		private string[] _startBattle = null;

		//!! 怯え
		[SerializeField]
		private string[] _fear = null;

		//!! ノックバック
		[SerializeField]
		private string[] _knockBack = null;

		//!! ボム投げ
		[SerializeField]
		private string[] _bombThrow = null;

		//!! アイドル
		[SerializeField]
		private string[] _idle = null;

		//!! 死亡
		[SerializeField]
		private string[] _dead = null;

		//!! 自爆死
		[SerializeField]
		private string[] _explosiveDeath = null;

		//!! リスポーン挑発
		[SerializeField]
		private string[] _resurrectionFromOutside = null;

		//!! サドンデス死亡
		[SerializeField]
		private string[] _suddenDeath = null;

		//!! 追い詰められ死亡
		[SerializeField]
		private string[] _pressureDeath = null;

		//!! ドクロ取得
		[SerializeField]
		private string[] _getSkullItem = null;

		//!! 対戦勝利リザルト
		[SerializeField]
		private string[] _battleWin = null;

		//!! マッチ勝利リザルト
		[SerializeField]
		private string[] _matchWin = null;

		//!! 引き分け
		[SerializeField]
		private string[] _draw = null;

		//!! ゴール時の声
		[SerializeField]
		private string[] _goal = null;

		//!! ジャンプ
		[SerializeField]
		private string[] _jump = null;

		//!! 汎用アクション
		[SerializeField]
		private string[] _genericAction = null;

		//!! 音量チェック
		[SerializeField]
		private string[] _volumeCheck = null;

		//!! SP IDLE SE
		[SerializeField]
		private string[] _spIdleSe = null;

		// =========================================================
		/*
		 * public
		 */

		// construct
		public CharacterVoiceData() {
		}
		/// <summary>
		/// Stores each array as the reference passed in. A record built here, including one made by
		/// clone, shares its string arrays with the caller.
		/// </summary>
		public CharacterVoiceData(	string charKey,
									bool isMultilingualSupportRequired, //!! 多言語可否
									string[] select,
									string[] startBattle,
									string[] fear,
									string[] knockBack,
									string[] bombThrow,
									string[] idle,
									string[] dead,
									string[] explosiveDeath,
									string[] resurrectionFromOutside,
									string[] suddenDeath,
									string[] pressureDeath,
									string[] getSkullItem,
									string[] battleWin,
									string[] matchWin,
									string[] draw,
									string[] goal,
									string[] jump,
									string[] genericAction,
									string[] volumeCheck,
									string[] spIdleSe) {

			_charKey = charKey;
			_isMultilingualSupportRequired = isMultilingualSupportRequired;//!! 多言語可否
			_select = select;
			_startBattle = startBattle;
			_fear = fear;
			_knockBack = knockBack;
			_bombThrow = bombThrow;
			_idle = idle;
			_dead = dead;
			_explosiveDeath = explosiveDeath;
			_resurrectionFromOutside = resurrectionFromOutside;
			_suddenDeath = suddenDeath;
			_pressureDeath = pressureDeath;
			_getSkullItem = getSkullItem;
			_battleWin = battleWin;
			_matchWin = matchWin;
			_draw = draw;
			_goal = goal;
			_jump = jump;
			_genericAction = genericAction;
			_volumeCheck = volumeCheck;
			_spIdleSe = spIdleSe;
		}

		// =========================================================
		/*
		 * 取得
		 */

		// キャラクタ名キー
		public string charKey {
			get {
				return _charKey;
			}
		}

		//!! 多言語可否
		public bool isMultilingualSupportRequired{
			get{
				return _isMultilingualSupportRequired;
			}
		}

		//!! 起動後キャラクタからの声
		public string[] select{
			get{
				// This and the other situation getters return the stored array itself, so changing
				// its elements alters the record. The array starts as null unless serialization or
				// the constructor sets it.
				return _select;
			}
		}

		//!! 対戦開始
		public string[] startBattle{
			get{
				return _startBattle;
			}
		}

		//!! 怯え
		public string[] fear{
			get{
				return _fear;
			}
		}

		//!! ノックバック
		public string[] knockBack {
			get {
				return _knockBack;
			}
		}

		//!! ボム投げ
		public string[] bombThrow{
			get{
				return _bombThrow;
			}
		}

		//!! アイドル
		public string[] idle{
			get{
				return _idle;
			}
		}

		//!! 死亡
		public string[] dead{
			get{
				return _dead;
			}
		}

		//!! 自爆死
		public string[] explosiveDeath{
			get{
				return _explosiveDeath;
			}
		}

		//!! リスポーン挑発
		public string[] resurrectionFromOutside{
			get{
				return _resurrectionFromOutside;
			}
		}

		//!! サドンデス死亡
		public string[] suddenDeath{
			get{
				return _suddenDeath;
			}
		}

		//!! 追い詰められ死亡
		public string[] pressureDeath{
			get{
				return _pressureDeath;
			}
		}

		//!! ドクロ取得
		public string[] getSkullItem{
			get{
				return _getSkullItem;
			}
		}

		//!! 対戦勝利リザルト
		public string[] battleWin{
			get{
				return _battleWin;
			}
		}

		//!! マッチ勝利リザルト
		public string[] matchWin{
			get{
				return _matchWin;
			}
		}

		//!! 引き分け
		public string[] draw{
			get{
				return _draw;
			}
		}

		//!! ゴール時の声
		public string[] goal{
			get{
				return _goal;
			}
		}

		//!! ジャンプ
		public string[] jump{
			get{
				return _jump;
			}
		}

		//!! 汎用アクション
		public string[] genericAction{
			get{
				return _genericAction;
			}
		}

		//!! 音量チェック
		public string[] volumeCheck{
			get{
				return _volumeCheck;
			}
		}

		//!! SP IDLE SE
		public string[] spIdleSe{
			get{
				return _spIdleSe;
			}
		}

		// =========================================================
		/*
		 * クローン
		 */

		// クローンの生成
		public CharacterVoiceData clone() {
			// All twenty situation arrays are passed by reference, so the clone and its source
			// share them; only the record object itself is new.
			return new CharacterVoiceData(	_charKey,
											_isMultilingualSupportRequired,//!! 多言語可否
											_select,
											_startBattle,
											_fear,
											_knockBack,
											_bombThrow,
											_idle,
											_dead,
											_explosiveDeath,
											_resurrectionFromOutside,
											_suddenDeath,
											_pressureDeath,
											_getSkullItem,
											_battleWin,
											_matchWin,
											_draw,
											_goal,
											_jump,
											_genericAction,
											_volumeCheck,
											_spIdleSe);
		}
	}

	// =====================================================
	/*
	 * serialize_field
	 */

	[SerializeField]
	private CharacterVoiceData[] _characterVoiceDatas;

	// =====================================================
	/*
	 * private
	 */

	private Dictionary<string, CharacterVoiceData> _charKeyToDataTbl;//キャラクタ名キー変換テーブル

	// =====================================================
	/*
	 * 取得
	 */

	//キャラクターボイスデータ数
	public int characterVoiceDataCount {
		// A missing array counts as zero records, so the registration and clone loops do nothing
		// in that case.
		get {
			//NOTE: レンジ-for文禁止

			return (_characterVoiceDatas == null) ? 0 : _characterVoiceDatas.Length;
		}
	}

	// =====================================================
	/*
	 * propatiedd/method
	 */

	//初期化
	public bool initTable() {
		// Fails only when the record array is null. An empty array, or one whose records all have
		// empty keys, succeeds with an empty dictionary.
		bool isSuccessful = true;

		//キャラクタ名キー変換テーブルの初期化
		if (!initCharKeyToDataTbl()) {
			isSuccessful = false;
		}

		return isSuccessful;
	}

	//変換テーブルの削除
	public void destroyTable() {
		// Afterwards findByCharKey returns null and isExistByCharKey returns false until initTable
		// rebuilds the dictionary. Repeated calls are harmless.
		if (_charKeyToDataTbl != null) {
			_charKeyToDataTbl.Clear();
			_charKeyToDataTbl = null;
		}
	}
	
//キャラクターボイスデータ取得
	public CharacterVoiceData getCharacterVoiceData(int idx) {
		// Gives null both when the array is missing and when isValidIndex rejects idx, and also
		// returns null elements as they are.
		if (_characterVoiceDatas == null || !_characterVoiceDatas.isValidIndex(idx)) {
			return null;
		}

		return _characterVoiceDatas[idx];
	}

	// ディープコピー
	public override CharacterVoiceDataTable clone() {
		// Only the record array is copied. The copy's _charKeyToDataTbl stays null, so key lookups
		// on it fail until its initTable is called.
		CharacterVoiceDataTable cloneData = CharacterVoiceDataTable.CreateInstance<CharacterVoiceDataTable>();
		cloneData._characterVoiceDatas = cloneCharacterVoiceData();

		return cloneData;
	}

	// キャラクタ名キーからデータを検索する
	public CharacterVoiceData findByCharKey(string charKey) {
		// Rejecting null and empty keys here keeps a null key away from TryGetValue, which throws
		// ArgumentNullException on null.
		if (string.IsNullOrEmpty(charKey)) {
			return null;
		}

		string key = createCharKeyToDataTblKey(charKey);

		CharacterVoiceData result = null;

		// A dictionary that was never built, or was destroyed, gives null instead of an exception.
		if (_charKeyToDataTbl == null || !_charKeyToDataTbl.TryGetValue(key, out result)) {
			return null;
		}

		return result;
	}

	// キャラクタ名キーからデータが存在するか
	public bool isExistByCharKey(string charKey) {
		// Same guard as findByCharKey, so a null key returns false instead of reaching
		// ContainsKey.
		if (string.IsNullOrEmpty(charKey)) {
			return false;
		}

		string key = createCharKeyToDataTblKey(charKey);

		return _charKeyToDataTbl != null && _charKeyToDataTbl.ContainsKey(key);
	}
	
	// ディープコピー
	CharacterVoiceData[] cloneCharacterVoiceData() {
		int count = characterVoiceDataCount;
		// Zero records yield null, not an empty array, so a clone of an empty table has a null
		// array and its initTable returns false.
		if (count <= 0) {
			return null;
		}

		CharacterVoiceData[] cloneDatas = new CharacterVoiceData[count];
		// Positions are preserved: a null source element stays null at the same index, so
		// index-based access means the same record on the clone.
		for (int i = 0; i < count; ++i) {
			CharacterVoiceData srcData = getCharacterVoiceData(i);
			if (srcData == null) {
				continue;
			}

			cloneDatas[i] = srcData.clone();
		}

		return cloneDatas;
	}

	// データ管理テーブル（キャラクタ名キー）
	private bool initCharKeyToDataTbl() {
		if (_characterVoiceDatas == null) {
			return false;
		}

		// Clearing and reusing an existing dictionary lets initTable be called again without
		// entries left over from the previous build.
		if (_charKeyToDataTbl == null) {
			_charKeyToDataTbl = new Dictionary<string, CharacterVoiceData>();
		} else {
			_charKeyToDataTbl.Clear();
		}

		for (int i = 0; i < characterVoiceDataCount; ++i) {
			CharacterVoiceData data = getCharacterVoiceData(i);
			if (data == null) {
				continue;
			}
			string key = createCharKeyToDataTblKey(data.charKey);

			// This check must come before ContainsKey. createCharKeyToDataTblKey returns null for
			// a null or empty charKey, and Dictionary throws on a null key. Such records stay
			// reachable by index only.
			if (string.IsNullOrEmpty(key)) {
				continue;
			}

			// The dictionary uses the default string comparer, which is ordinal and
			// case-sensitive, so "abc" and "ABC" register as separate entries. For an exact
			// repeat, only the earliest index is kept.
			if (_charKeyToDataTbl.ContainsKey(key)) {
				// キーが重複しているデータは、１つ（先頭）しか登録しない
				continue;
			}

			_charKeyToDataTbl.Add(key, data);
		}

		return true;
	}

	/// <summary>
	/// Maps both null and empty input to null so callers have one value to test. Any other key is
	/// used unchanged.
	/// </summary>
	private string createCharKeyToDataTblKey(string charKey) {
		if (string.IsNullOrEmpty(charKey)) {
			return null;
		}

		return charKey;
	}
}
