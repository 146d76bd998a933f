using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// エクセルデータテーブル -> ストーリー報酬情報.
/// </summary>
public class StoryInfoDataTable : AbstractExcelData<StoryInfoDataTable> {
	/// <summary>
	/// Serialized rows, one per world; array order is what getStoryInfoData indexes.
	/// </summary>
	[SerializeField] private StoryInfoData[] _storyInfoDatas = null;
	/// <summary>
	/// Keyed by worldId, built by initTable and not copied by clone.
	/// </summary>
	private Dictionary<uint, StoryInfoData> _worldIdToDataTbl = null;

	/// <summary>
	/// ストーリー報酬情報データの数を返す.
	/// </summary>
	public int storyInfoDataCount {	
		get {
			return (_storyInfoDatas == null)? 0 : _storyInfoDatas.Length;
		}
	}

	/// <summary>
	/// テーブルの初期化処理.
	/// </summary>
	/// <returns><c>true</c> if テーブルの初期化処理 の場合 is inited; otherwise, <c>false</c>.</returns>
	public bool initTable() {
		bool ret = true;
		// Fails only when the row array is missing.
		if(!this.initWorldIdToDataTbl()) {
			ret = false;
		}
		return ret;
	}

	/// <summary>
	/// テーブルの削除処理.
	/// </summary>
	public void destroyTable() {
		// Releases only the lookup; the rows remain.
		if(_worldIdToDataTbl != null) {
			_worldIdToDataTbl.Clear();
			_worldIdToDataTbl = null;
		}
	}

	/// <summary>
	/// ストーリー報酬情報データの取得.
	/// </summary>
	/// <returns>ストーリー報酬情報データ.</returns>
	/// <param name="idx">the index.</param>
	public StoryInfoData getStoryInfoData(int idx) {
		return (_storyInfoDatas == null || !_storyInfoDatas.isValidIndex(idx))? null : _storyInfoDatas[idx];
	}

	/// <summary>
	/// EXCELデータを複製して取得する.
	/// </summary>
	public override StoryInfoDataTable clone() {
		// The clone's rows are new objects, but each one shares its _gemThresholds array with the
		// source row.
		StoryInfoDataTable ret = ScriptableObject.CreateInstance<StoryInfoDataTable>();
		ret._storyInfoDatas = this.cloneStoryInfoData();
		return ret;
	}

	/// <summary>
	/// ワールドIDからストーリー報酬情報データを取得する.
	/// </summary>
	/// <returns>ストーリー報酬情報データ.</returns>
	/// <param name="worldId">ワールドID.</param>
	public StoryInfoData findByWorldId(uint worldId) {
		uint key = this.createWorldIdToDataTblKey(worldId);
		StoryInfoData ret = null;
		if(_worldIdToDataTbl == null || !_worldIdToDataTbl.TryGetValue(key, out ret)) {
			// 該当無し.
			return null;
		}
		// 変数retに値設定済み.
		return ret;
	}

	/// <summary>
	/// ワールドIDにてストーリー報酬情報データが存在するかどうか.
	/// </summary>
	/// <returns><c>true</c> if ワールドIDにてストーリー報酬情報データが存在 the specified worldId; otherwise, <c>false</c>.</returns>
	/// <param name="worldId">ワールドID.</param>
	public bool isExistByWorldId(uint worldId) {
		uint key = this.createWorldIdToDataTblKey(worldId);
		return (_worldIdToDataTbl != null && _worldIdToDataTbl.ContainsKey(key));
	}
	
	/// <summary>
	/// ストーリー報酬情報データを複製して取得する.
	/// </summary>
	private StoryInfoData[] cloneStoryInfoData() {
		int storyInfoDataCount = this.storyInfoDataCount;
		// Empty or missing data clones to null.
		if(storyInfoDataCount <= 0) {
			return null;
		}
		StoryInfoData[] storyInfoDatas = new StoryInfoData[storyInfoDataCount];
		for(int i = 0; i < storyInfoDataCount; i++) {
			StoryInfoData storyInfoData = this.getStoryInfoData(i);
			// Null slots stay null so indexes line up with the source.
			if(storyInfoData == null) {
				continue;
			}
			storyInfoDatas[i] = storyInfoData.clone();
		}
		return storyInfoDatas;
	}

	/// <summary>
	/// ワールドIDとストーリー報酬情報データのテーブルの初期化処理.
	/// </summary>
	/// <returns><c>true</c> if  the inited; otherwise, <c>false</c>.</returns>
	private bool initWorldIdToDataTbl() {
		if(_storyInfoDatas == null) {
			return false;
		}
		if(_worldIdToDataTbl == null) {
			_worldIdToDataTbl = new Dictionary<uint, StoryInfoData>();
		}
		else {
			_worldIdToDataTbl.Clear();
		}
		for(int i = 0; i < this.storyInfoDataCount; i++) {
			StoryInfoData storyInfoData = this.getStoryInfoData(i);
			if(storyInfoData == null) {
				continue;
			}
			uint key = this.createWorldIdToDataTblKey(storyInfoData.worldId);
			// One entry per world: a repeated worldId keeps the first row in array order.
			if(_worldIdToDataTbl.ContainsKey(key)) {
				continue;
			}
			_worldIdToDataTbl.Add(key, storyInfoData);
		}
		return true;
	}

	/// <summary>
	/// ワールドIDとストーリー報酬情報データのテーブルに使用するキーを作成する.
	/// </summary>
	/// <returns>The world identifier to data table key.</returns>
	/// <param name="worldId">ワールドID.</param>
	private uint createWorldIdToDataTblKey(uint worldId) {
		// Identity mapping; world ID 0 is a valid key.
		return worldId;
	}

	/// <summary>
	/// ストーリー報酬情報データのデータを持つだけのクラス.
	/// </summary>
	[Serializable]
	public class StoryInfoData {
		[SerializeField] private uint _worldId = 0;
		[SerializeField] private uint _playerStockNum = 0;
		[SerializeField] private uint _stockBaseGem = 0;
		[SerializeField] private uint _countItemBaseGem = 0;
		[SerializeField] private uint _specialItemBaseGem = 0;
		/// <summary>
		/// May be null when not set; callers must check before indexing it.
		/// </summary>
		[SerializeField] private uint[] _gemThresholds = null;
		[SerializeField] private uint _continueGem = 0;
		[SerializeField] private uint _noContinueGem = 0;
		/// <summary>
		/// Signed, unlike the other counts in this row.
		/// </summary>
		[SerializeField] private int _noGemContinueNum = 0;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public StoryInfoData() {
		}

		public StoryInfoData(	uint worldId, uint playerStockNum, uint stockBaseGem, uint countItemBaseGem, uint specialItemBaseGem, uint[] gemThresholds
							  , uint continueGem, uint noContinueGem, int noGemContinueNum ) {
			_worldId = worldId;
			_playerStockNum = playerStockNum;
			_stockBaseGem = stockBaseGem;
			_countItemBaseGem = countItemBaseGem;
			_specialItemBaseGem = specialItemBaseGem;
			// The array reference is stored as given, not copied, so a clone and its source share
			// it.
			_gemThresholds = gemThresholds;
			_continueGem = continueGem;
			_noContinueGem = noContinueGem;
			_noGemContinueNum = noGemContinueNum;
		}

		/// <summary>
		/// ワールドIDを取得する.
		/// </summary>
		/// <value>ワールドID.</value>
		public uint worldId {
			get {
				return _worldId;
			}
		}

		/// <summary>
		/// プレイヤーストック数を取得.
		/// </summary>
		/// <value>プレイヤーストック数.</value>
		public uint playerStockNum {
			get {
				return _playerStockNum;
			}
		}

		/// <summary>
		/// ストックの基礎配布個数を取得.
		/// </summary>
		/// <value>ストックの基礎配布個数.</value>
		public uint stockBaseGem {
			get {
				return _stockBaseGem;
			}
		}

		/// <summary>
		/// 基礎ジェムよりカウントアイテムの配布個数を取得.
		/// </summary>
		/// <value>カウントアイテムの配布個数.</value>
		public uint countItemBaseGem {
			get {
				return _countItemBaseGem;
			}
		}

		/// <summary>
		/// 基礎ジェムより特別アイテムの配布個数を取得.
		/// </summary>
		/// <value>特別アイテムの配布個数.</value>
		public uint specialItemBaseGem {
			get {
				return _specialItemBaseGem;
			}
		}

		/// <summary>
		/// ジェムの閾値を取得.
		/// </summary>
		/// <value>ジェムの閾値.</value>
		public uint[] gemThresholds {
			get {
				return _gemThresholds;
			}
		}

		/// <summary>
		/// コンティニューを使った時の配布ジェムを取得.
		/// </summary>
		/// <value>コンティニューを使った時の配布ジェム.</value>
		public uint continueGem {	
			get {
				return _continueGem;
			}
		}

		/// <summary>
		/// ステージをノーコンテニューでクリアした場合の配布ジェムを取得.
		/// </summary>
		/// <value>ノーコンティニュー時の配布ジェム.</value>
		public uint noContinueGem {	
			get {
				return _noContinueGem;
			}
		}

		/// <summary>
		/// ジェムの配布がなくなるまでの許容コンティニュー数を取得.
		/// </summary>
		/// <value>ジェムの配布がなくなるまでの許容コンティニュー数.</value>
		public int noGemContinueNum {	
			get {
				return _noGemContinueNum;
			}
		}

		/// <summary>
		/// ストーリー報酬情報データを複製して取得する.
		/// </summary>
		/// <returns>The clone story information data.</returns>
		public StoryInfoData clone() {
			// Copies the reference to _gemThresholds, not its elements.
			return new StoryInfoData(_worldId, _playerStockNum, _stockBaseGem, _countItemBaseGem, _specialItemBaseGem, _gemThresholds
									, _continueGem, _noContinueGem, _noGemContinueNum );
		}
	}
}
