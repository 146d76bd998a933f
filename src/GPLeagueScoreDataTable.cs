/*
 * Stores league score rows, each pairing an average difference with a victory bonus and a defeat
 * penalty, in a serialized array read only by index. Searching by difference is done outside the
 * class, in GPLeagueScoreDataTableExtension, through gpLeagueScoreDataCount and
 * getGPLeagueScoreData. clone builds a new ScriptableObject and copies each row with the row's own
 * clone.
 */
using System;
using UnityEngine;

/** 
 * ゲーム内で使用することになるデータテーブルクラス.
 * エクセルから抽出したデータから、このゲームで必要なデータを抽出して構築する.
 */
public class GPLeagueScoreDataTable : AbstractExcelData<GPLeagueScoreDataTable> {
	#region Opened classes
	[Serializable]
	public class GPLeagueScoreData {
		#region SerializeField Variables
		[SerializeField]
		private int _averageDiff = 0;
		[SerializeField]
		private uint _victoryScoreBonus = 0;
		[SerializeField]
		private uint _defeatScorePenarty = 0;
		#endregion	// SerializeField Variables

		#region Functions
		public GPLeagueScoreData() {}
		public GPLeagueScoreData(
			int averageDiff,
			uint victoryScoreBonus,
			uint defeatScorePenarty
		) {
			_averageDiff = averageDiff;
			_victoryScoreBonus = victoryScoreBonus;
			_defeatScorePenarty = defeatScorePenarty;
		}
		public GPLeagueScoreData clone() {
			return new GPLeagueScoreData(
				_averageDiff,
				_victoryScoreBonus,
				_defeatScorePenarty
			);
		}
		#endregion	// Functions


		#region Properties
		public int averageDiff { get { return _averageDiff; } }
		public uint victoryScoreBonus { get { return _victoryScoreBonus; } }
		public uint defeatScorePenarty { get { return _defeatScorePenarty; } }
		#endregion	// Properties
	}
	#endregion	// Opened classes
	
	
	#region SerializeField Variables
	/// <summary>
	/// Array order matters, because findByLeaguePointAverageDiff returns the first row that
	/// matches.
	/// </summary>
	[SerializeField]
	private GPLeagueScoreData[] _gpLeagueScoreDatas = null;
	#endregion  // SerializeField Variables

	
	#region Functions
	public override GPLeagueScoreDataTable clone() {
		GPLeagueScoreDataTable instance = ScriptableObject.CreateInstance<GPLeagueScoreDataTable>();
		instance._gpLeagueScoreDatas = this.cloneGPLeagueScoreData();
		return instance;
	}

	/// <summary>
	/// Returns null for an empty source array; null slots stay null at the same index in the copy.
	/// </summary>
	private GPLeagueScoreData[] cloneGPLeagueScoreData() {
		int size = this.gpLeagueScoreDataCount;
		if(size <= 0) {
			return null;
		}

		GPLeagueScoreData[] datas = new GPLeagueScoreData[size];
		for(int i=0; i<size; i++) {
			GPLeagueScoreData data = this.getGPLeagueScoreData(i);
			if(data == null) {
				continue;
			}
			datas[i] = data.clone();
		}
		return datas;
	}
	#endregion  // Functions

	
	#region Properties
	public int gpLeagueScoreDataCount {
		get { return (_gpLeagueScoreDatas == null) ? 0 : _gpLeagueScoreDatas.Length; }
	}
	/// <summary>
	/// Returns null instead of throwing when the array is null or isValidIndex rejects idx.
	/// </summary>
	public GPLeagueScoreData getGPLeagueScoreData(int idx) {
		if(_gpLeagueScoreDatas == null || !_gpLeagueScoreDatas.isValidIndex(idx)) {
			return null;
		}
		return _gpLeagueScoreDatas[idx];
	}
	#endregion	// Properties
}
