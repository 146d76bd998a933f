/*
 * Holds a serialized array of story list entries, each a locale key and a file name postfix, read
 * only by position through getStoryListData, with no lookup table to build or clear. clone builds
 * a new ScriptableObject whose array holds fresh copies of each entry made by StoryListData.clone.
 */
using System;
using UnityEngine;

/// <summary>
/// エクセルデータテーブル -> ストーリーリスト情報.
/// </summary>
public class StoryListDataTable : AbstractExcelData<StoryListDataTable> {
	[SerializeField] private StoryListData[] _storyListDatas = null;

	/// <summary>
	/// ストーリーリスト情報データの数を返す.
	/// </summary>
	public int storyListDataCount {	
		get {
			return (_storyListDatas == null)? 0 : _storyListDatas.Length;
		}
	}

	/// <summary>
	/// ストーリーリスト情報データの取得.
	/// </summary>
	/// <returns>ストーリーリスト情報データ.</returns>
	/// <param name="idx">the index.</param>
	public StoryListData getStoryListData(int idx) {
		// Returns null when the array is missing or the index fails isValidIndex, so callers must
		// null-check the result.
		return (_storyListDatas == null || !_storyListDatas.isValidIndex(idx))? null : _storyListDatas[idx];
	}
	
	/// <summary>
	/// EXCELデータを複製して取得する.
	/// </summary>
	public override StoryListDataTable clone() {
		StoryListDataTable ret = ScriptableObject.CreateInstance<StoryListDataTable>();
		ret._storyListDatas = this.cloneStoryListData();
		return ret;
	}

	/// <summary>
	/// ストーリーリスト情報データを複製して取得する.
	/// </summary>
	private StoryListData[] cloneStoryListData() {
		int storyListDataCount = this.storyListDataCount;
		// A null or empty source array clones to null rather than to an empty array, so
		// storyListDataCount on the copy is 0 either way.
		if(storyListDataCount <= 0) {
			return null;
		}
		StoryListData[] storyListDatas = new StoryListData[storyListDataCount];
		for(int i = 0; i < storyListDataCount; i++) {
			StoryListData storyListData = this.getStoryListData(i);
			if(storyListData == null) {
				// A null entry is left null at the same index, keeping the copy's positions
				// aligned with the source.
				continue;
			}
			storyListDatas[i] = storyListData.clone();
		}
		return storyListDatas;
	}

	/// <summary>
	/// ストーリーリスト情報データのデータを持つだけのクラス.
	/// </summary>
	[Serializable]
	public class StoryListData {
		[SerializeField] private string _localeKey = string.Empty;
		[SerializeField] private string _fileNamePostfix = string.Empty;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public StoryListData() {
		}

		public StoryListData(	string localeKey, string fileNamePostfix ) {
			_localeKey = localeKey;
			_fileNamePostfix = fileNamePostfix;
		}

		/// <summary>
		/// ローカライズキーを取得する.
		/// </summary>
		/// <value>ローカライズキー.</value>
		public string localeKey {
			get {
				return _localeKey;
			}
		}

		/// <summary>
		/// ファイル名の末尾設定を取得.
		/// </summary>
		/// <value>ファイル名の末尾設定.</value>
		public string fileNamePostfix {
			get {
				return _fileNamePostfix;
			}
		}

		/// <summary>
		/// ストーリーリスト情報データを複製して取得する.
		/// </summary>
		/// <returns>The clone story list data.</returns>
		public StoryListData clone() {
			return new StoryListData(_localeKey, _fileNamePostfix );
		}
	}
}
