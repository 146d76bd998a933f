/*
 * Holds an array of per-status character records serialized by Unity and builds an int-keyed
 * dictionary over it so records can be looked up by status ID. Callers reach records either by
 * array index through getCharacterStatusData or by ID through findByStatusId and
 * isExistByStatusId. The ID lookups only succeed after initTable has filled the dictionary, and
 * they return null or false again after destroyTable. clone builds a new table with cloned records
 * but no dictionary, so initTable must be called on the copy before searching it by ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records come from the serialized _characterStatusDatas array, and _statusIdToDataTbl is a lookup
/// built from that array, not a second copy of the data.
/// </summary>
public class CharacterStatusDataTable : AbstractExcelData<CharacterStatusDataTable> {

	// =====================================================
	/*
	 * const
	 */

	// =====================================================
	/*
	 * enum & class
	 */

	[Serializable]
	public class CharacterStatusData {
		// =========================================================
		/*
		 * const
		 */


		// =========================================================
		/*
		 * private
		 */

		//ステータスID
		[SerializeField]
		private int _statusId = 0;

		//初期速度Lv.
		[SerializeField]
		private int _initSpeedLv = 0;

		//最大速度Lv.
		[SerializeField]
		private int _maxSpeedLv = 0;

		//初期火力
		[SerializeField]
		private int _initFirepower = 0;

		//最大火力
		[SerializeField]
		private int _maxFirepower = 0;

		//初期爆弾数
		[SerializeField]
		private int _initBombCount = 0;

		//最大爆弾数
		[SerializeField]
		private int _maxBombCount = 0;

		//初期キック状態
		[SerializeField]
		private bool _initKickable = false;

		//キック取得可能状態
		[SerializeField]
		private bool _gettableKick = false;

		//初期パンチ状態
		[SerializeField]
		private bool _initPunchable = false;

		//パンチ取得可能状態
		[SerializeField]
		private bool _gettablePunch = false;

		//初期スロー状態
		[SerializeField]
		private bool _initThrowable = false;

		//スロー取得可能状態
		[SerializeField]
		private bool _gettableThrow = false;

		//初期フルファイア状態
		[SerializeField]
		private bool _initFullFire = false;

		//フルファイア取得可能状態
		[SerializeField]
		private bool _gettableFullFire = false;

		//初期爆弾タイプ
		[SerializeField]
		private Bomb.TYPE _initBombType = Bomb.TYPE.NORMAL;

		//入手可能爆弾タイプ
		[SerializeField]
		private Bomb.TYPE[] _gettableBombTypes = null;

		//通常スキルタイプ
		[SerializeField]
		private Player.SKILL_TYPE _normalSkillType = Player.SKILL_TYPE.NONE;

		//特殊スキルタイプ
		[SerializeField]
		private Player.SKILL_TYPE _specialSkillType = Player.SKILL_TYPE.NONE;

		//スキルアセットパス
		[SerializeField]
		private string _skillAssetsPath = string.Empty;

		//スキルアイコンパス
		[SerializeField]
		private string _skillIconPath = string.Empty;

		//クールダウンアイコンパス
		[SerializeField]
		private string _cooldownIconPath = string.Empty;

		//スキル名
		[SerializeField]
		private string _skillName = string.Empty;

		//スキル説明
		[SerializeField]
		private string _skillDescription = string.Empty;

		//キャラクタ選択時アイコンパス
		[SerializeField]
		private string _skillIconCharaSelePath = string.Empty;

		// =========================================================
		/*
		 * public
		 */

		// construct
		public CharacterStatusData() {
		}
		/// <summary>
		/// Field-for-field constructor that clone also uses. gettableBombTypes is stored as the
		/// same array reference the caller passes, so a record and any record built from it share
		/// that array and its elements.
		/// </summary>
		public CharacterStatusData(int statusId, int initSpeedLv, int maxSpeedLv, int initFirepower, int maxFirepower,
								int initBombCount, int maxBombCount,
								bool initKickable, bool gettableKick,
								bool initPunchable, bool gettablePunch,
								bool initThrowable,  bool gettableThrow,
								bool initFullFire, bool gettableFullFire,
								Bomb.TYPE initBombType, Bomb.TYPE[] gettableBombTypes,
								Player.SKILL_TYPE normalSkillType, Player.SKILL_TYPE specialSkillType,
								string skillAssetsPath, string skillIconPath, string cooldownIconPath, string skillName,
								string skillDescription, string skillIconCharaSelePath) {
			_statusId = statusId;
			_initSpeedLv = initSpeedLv;
			_maxSpeedLv = maxSpeedLv;
			_initFirepower = initFirepower;
			_maxFirepower = maxFirepower;
			_initBombCount = initBombCount;
			_maxBombCount = maxBombCount;
			_initKickable = initKickable;
			_gettableKick = gettableKick;
			_initPunchable = initPunchable;
			_gettablePunch = gettablePunch;
			_initThrowable = initThrowable;
			_gettableThrow = gettableThrow;
			_initFullFire = initFullFire;
			_gettableFullFire = gettableFullFire;
			_initBombType = initBombType;
			_gettableBombTypes = gettableBombTypes;
			_normalSkillType = normalSkillType;
			_specialSkillType = specialSkillType;
			_skillAssetsPath = skillAssetsPath;
			_skillIconPath = skillIconPath;
			_cooldownIconPath = cooldownIconPath;
			_skillName = skillName;
			_skillDescription = skillDescription;
			_skillIconCharaSelePath = skillIconCharaSelePath;
		}

		// =========================================================
		/*
		 * 取得
		 */

		// ステータスID
		public int statusId {
			get {
				return _statusId;
			}
		}
		// 初期速度Lv.
		public int initSpeedLv {
			get {
				return _initSpeedLv;
			}
		}
		// 最大速度Lv.
		public int maxSpeedLv{
			get{
				return _maxSpeedLv;
			}
		}
		// 初期火力
		public int initFirepower{
			get{
				return _initFirepower;
			}
		}
		// 最大火力
		public int maxFirepower{
			get{
				return _maxFirepower;
			}
		}
		// 初期爆弾数
		public int initBombCount{
			get{
				return _initBombCount;
			}
		}
		// 最大爆弾数
		public int maxBombCount{
			get{
				return _maxBombCount;
			}
		}
		// 初期キック状態
		public bool initKickable{
			get{
				return _initKickable;
			}
		}
		// キック取得可能状態
		public bool gettableKick{
			get{
				return _gettableKick;
			}
		}
		// 初期パンチ状態
		public bool initPunchable{
			get{
				return _initPunchable;
			}
		}
		// パンチ取得可能状態
		public bool gettablePunch{
			get{
				return _gettablePunch;
			}
		}
		// 初期スロー状態
		public bool initThrowable {
			get {
				return _initThrowable;
			}
		}
		// スロー取得可能状態
		public bool gettableThrow {
			get {
				return _gettableThrow;
			}
		}
		// 初期フルファイア状態
		public bool initFullFire{
			get{
				return _initFullFire;
			}
		}
		// フルファイア取得可能状態
		public bool gettableFullFire{
			get{
				return _gettableFullFire;
			}
		}
		// 初期爆弾タイプ
		public Bomb.TYPE initBombType{
			get{
				return _initBombType;
			}
		}
		// 入手可能爆弾タイプ
		public Bomb.TYPE[] gettableBombTypes{
			get{
				// Returns the stored array itself, not a copy, so a caller that changes its
				// elements changes the record. It starts as null unless serialization or the
				// constructor sets it.
				return _gettableBombTypes;
			}
		}
		// 通常スキルタイプ
		public Player.SKILL_TYPE normalSkillType {
			get{
				return _normalSkillType;
			}
		}
		// 特殊スキルタイプ
		public Player.SKILL_TYPE specialSkillType {
			get{
				return _specialSkillType;
			}
		}
		// スキルアセットパス
		public string skillAssetsPath {
			get{
				return _skillAssetsPath;
			}
		}
		// スキルアイコンパス
		public string skillIconPath {
			get{
				return _skillIconPath;
			}
		}
		// クールダウンアイコンパス
		public string cooldownIconPath {
			get{
				return _cooldownIconPath;
			}
		}
		// スキル名
		public string skillName {
			get{
				return _skillName;
			}
		}
		// スキル説明
		public string skillDescription {
			get{
				return _skillDescription;
			}
		}
		// キャラクタ選択時アイコンパス
		public string skillIconCharaSelePath {
			get{
				return _skillIconCharaSelePath;
			}
		}

		// =========================================================
		/*
		 * クローン
		 */

		// クローンの生成
		public CharacterStatusData clone() {
			// Copies every value and reference into a new record. Strings cannot be changed in
			// place, so the shared gettableBombTypes array is the only thing that links the clone
			// to its source.
			return new CharacterStatusData(_statusId, _initSpeedLv, _maxSpeedLv, _initFirepower, _maxFirepower,
										_initBombCount, _maxBombCount,
										_initKickable, _gettableKick,
										_initPunchable, _gettablePunch,
										_initThrowable, _gettableThrow,
										_initFullFire, _gettableFullFire,
										_initBombType, _gettableBombTypes,
										_normalSkillType, _specialSkillType,
										_skillAssetsPath, _skillIconPath, _cooldownIconPath, _skillName,
										_skillDescription, _skillIconCharaSelePath);
		}
	}

	// =====================================================
	/*
	 * serialize_field
	 */

	[SerializeField]
	private CharacterStatusData[] _characterStatusDatas;

	// =====================================================
	/*
	 * private
	 */

	private Dictionary<int, CharacterStatusData> _statusIdToDataTbl;//ステータスID変換テーブル

	// =====================================================
	/*
	 * 取得
	 */

	//キャラクターステータスデータ数
	public int characterStatusDataCount {
		// A missing array counts as zero records, so loops bounded by this count do nothing before
		// data is loaded.
		get {
			//NOTE: レンジ-for文禁止

			return (_characterStatusDatas == null) ? 0 : _characterStatusDatas.Length;
		}
	}

	// =====================================================
	/*
	 * propatiedd/method
	 */

	//初期化
	public bool initTable() {
		// Fails only when the serialized record array is null. An empty array still succeeds and
		// leaves an empty dictionary.
		bool isSuccessful = true;

		//ステータスID変換テーブルの初期化
		if (!initStatusIdToDataTbl()) {
			isSuccessful = false;
		}

		return isSuccessful;
	}

	//変換テーブルの削除
	public void destroyTable() {
		// After this, findByStatusId returns null and isExistByStatusId returns false until
		// initTable runs again. The null check makes a second call harmless.
		if (_statusIdToDataTbl != null) {
			_statusIdToDataTbl.Clear();
			_statusIdToDataTbl = null;
		}
	}

//キャラクターステータスデータ取得
	public CharacterStatusData getCharacterStatusData(int idx) {
		// A missing array and an index rejected by isValidIndex both give null instead of an
		// exception. A null element stored in the array is also returned as null, so callers must
		// null-check either way.
		if (_characterStatusDatas == null || !_characterStatusDatas.isValidIndex(idx)) {
			return null;
		}

		return _characterStatusDatas[idx];
	}

	// ディープコピー
	public override CharacterStatusDataTable clone() {
		// The copy receives only the record array. Its _statusIdToDataTbl stays null, so ID
		// lookups on the copy find nothing until its own initTable is called.
		CharacterStatusDataTable cloneData = CharacterStatusDataTable.CreateInstance<CharacterStatusDataTable>();
		cloneData._characterStatusDatas = cloneCharacterStatusData();

		return cloneData;
	}

	// ステータスIDからデータを検索する
	public CharacterStatusData findByStatusId(int statusId) {
		// Keys are built by the same method used during registration, so lookups match what
		// initStatusIdToDataTbl stored.
		int key = createStatusIdToDataTblKey(statusId);

		CharacterStatusData result = null;

		// A table that was never initialised, or was destroyed, yields null here instead of
		// throwing.
		if (_statusIdToDataTbl == null || !_statusIdToDataTbl.TryGetValue(key, out result)) {
			return null;
		}

		return result;
	}

	// ステータスIDからデータが存在するか
	public bool isExistByStatusId(int statusId) {
		int key = createStatusIdToDataTblKey(statusId);

		return _statusIdToDataTbl != null && _statusIdToDataTbl.ContainsKey(key);
	}
	
	// ディープコピー
	CharacterStatusData[] cloneCharacterStatusData() {
		int count = characterStatusDataCount;
		// Zero records produce null rather than an empty array. For example, cloning a table whose
		// array has length 0 gives a copy whose initTable returns false, while the source's
		// initTable returns true.
		if (count <= 0) {
			return null;
		}

		CharacterStatusData[] cloneDatas = new CharacterStatusData[count];
		// Index positions are kept. A null source element leaves null at the same index in the
		// copy, so indexes used with getCharacterStatusData mean the same record on the clone.
		for (int i = 0; i < count; ++i) {
			CharacterStatusData srcData = getCharacterStatusData(i);
			if (srcData == null) {
				continue;
			}

			cloneDatas[i] = srcData.clone();
		}

		return cloneDatas;
	}

	// データ管理テーブル（ステータスID）
	private bool initStatusIdToDataTbl() {
		if (_characterStatusDatas == null) {
			return false;
		}

		// Reusing and clearing an existing dictionary lets initTable run repeatedly without
		// keeping entries from an earlier build.
		if (_statusIdToDataTbl == null) {
			_statusIdToDataTbl = new Dictionary<int, CharacterStatusData>();
		} else {
			_statusIdToDataTbl.Clear();
		}

		for (int i = 0; i < characterStatusDataCount; ++i) {
			CharacterStatusData data = getCharacterStatusData(i);
			// Null elements are skipped, so no ID maps to them.
			if (data == null) {
				continue;
			}
			int key = createStatusIdToDataTblKey(data.statusId);

			// For example, if indices 0 and 2 both have status ID 5, index 0 is registered and
			// index 2 can only be reached through getCharacterStatusData. Checking first also
			// avoids the exception Dictionary.Add throws on a duplicate key.
			if (_statusIdToDataTbl.ContainsKey(key)) {
				// キーが重複しているデータは、１つ（先頭）しか登録しない
				continue;
			}

			_statusIdToDataTbl.Add(key, data);
		}

		return true;
	}

	/// <summary>
	/// The key is the status ID unchanged. Registration and both lookups all build keys here, so
	/// they always agree.
	/// </summary>
	private int createStatusIdToDataTblKey(int statusId) {
		return statusId;
	}
}
