using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class LeagueDataTable : AbstractExcelData<LeagueDataTable>
{
	[UnityEngine.SerializeField]
	private LeagueDataTable.LeagueData[] _leagueDatas;
	private System.Collections.Generic.Dictionary<LeagueTypedef.TYPE, LeagueDataTable.LeagueData> _leagueTypeToDataTbl;
#region プロパティ
	public int leagueDataCount
	{
		get
		{
			return _leagueDatas == null ? 0 : _leagueDatas.Length;
		}
	}
#endregion

#region シーンロードごとに必要となるデータのセットアップ
	/**
	* テーブルの初期化処理群.
	*/
	public bool initTable()
	{
		bool isSucceeded = true;
		if (!initLeagueTypeToDataTbl())					{ isSucceeded = false; }
		return isSucceeded;
	}
	
	/**
	* テーブルの終了処理群.
	*/
	public void destroyTable()
	{
		if (_leagueTypeToDataTbl != null)
		{	 
			_leagueTypeToDataTbl.Clear(); 
			_leagueTypeToDataTbl = null;
		}
	}
#endregion

	/**
	* LeagueDataの取得.
	*/
	public LeagueDataTable.LeagueData getLeagueData(int idx)
	{
		if (_leagueDatas == null || !_leagueDatas.isValidIndex(idx))
		{
			return null;
		}
		return _leagueDatas[idx];
	}
  
	/**
	* クローン実装.
	*/
	public override LeagueDataTable clone()
	{
		LeagueDataTable ret = ScriptableObject.CreateInstance<LeagueDataTable>();
		ret._leagueDatas = cloneLeagueData();
		return ret;
	}
	public LeagueDataTable.LeagueData findByLeagueType(LeagueTypedef.TYPE leagueType)
	{
		LeagueTypedef.TYPE key = createLeagueTypeToDataTblKey(leagueType);
		LeagueDataTable.LeagueData result = null;
		if (_leagueTypeToDataTbl == null || !_leagueTypeToDataTbl.TryGetValue(key, out result))
		{
			return null;
		}						
		return result;
	}
	
	/**
	* 指定した位階がマスターデータ上に存在しているかのチェック.
	*/
	public bool isExistByLeagueType(LeagueTypedef.TYPE leagueType)
	{
		LeagueTypedef.TYPE key = createLeagueTypeToDataTblKey(leagueType);
		if (_leagueTypeToDataTbl == null || !_leagueTypeToDataTbl.ContainsKey(key))
		{
			return false;
		}
		return true;
	}
#region Privateメソッド
	/**
	* LeagueDataのクローンを作成して返す.
	*/
	private LeagueDataTable.LeagueData[] cloneLeagueData()
	{
		int cnt = leagueDataCount;
		if (cnt <= 0)
		{
			return null;
		}
		LeagueDataTable.LeagueData[] result = new LeagueDataTable.LeagueData[cnt];
		for (int i = 0; i < cnt; ++i)
		{
      LeagueDataTable.LeagueData data = getLeagueData(i);
			if (data == null)
			{
				continue;
			}		
			result[i] = data.clone();
		}
		return result;
	}
	/**
	* LeagueData情報(位階種別to対象LeagueDataへの参照)の初期化.
	*/
	private bool initLeagueTypeToDataTbl()
	{
		if (_leagueDatas == null)
		{
			return false;
		}					
		if (_leagueTypeToDataTbl == null)
		{	
			_leagueTypeToDataTbl = new Dictionary<LeagueTypedef.TYPE, LeagueDataTable.LeagueData>();
		}
		else
		{		
			_leagueTypeToDataTbl.Clear();
		}
		for (int i = 0; i < leagueDataCount; ++i)
		{
			LeagueDataTable.LeagueData leagueData = getLeagueData(i);
			if (leagueData == null)
			{
				continue;
			}								
			LeagueTypedef.TYPE key = createLeagueTypeToDataTblKey(leagueData.leagueType);
			if (_leagueTypeToDataTbl.ContainsKey(key))
			{
				//すでに同じ位階のデータが格納されたのなら、それ以上は追加しない
				continue;
			}
			_leagueTypeToDataTbl.Add(key, leagueData);
		}
		return true;
	}
	private LeagueTypedef.TYPE createLeagueTypeToDataTblKey(LeagueTypedef.TYPE leagueType)
	{
		return leagueType;
	}
#endregion
    
    [System.SerializableAttribute]
    public class LeagueData
    {
		[UnityEngine.SerializeField]
		private LeagueTypedef.TYPE _leagueType;    
		[UnityEngine.SerializeField]
		private uint _scoreBorder;
		[UnityEngine.SerializeField]
		private uint _necessaryScore;
		[UnityEngine.SerializeField]
		private uint _rankUpScoreBonus;
		[UnityEngine.SerializeField]
		private uint _rankDownScorePenarty;
		[UnityEngine.SerializeField]
		private uint _rankUpSoonMessageThreshold;
		[UnityEngine.SerializeField]
		private uint _victoryGemsBonus;
		[UnityEngine.SerializeField]
		private uint _boobyGemsBonus;
		[UnityEngine.SerializeField]
		private uint _notVictoryNorBoobyGemsBonus;
		[UnityEngine.SerializeField]
		private string _leagueNameKey = string.Empty;
		[UnityEngine.SerializeField]
		private string _leagueGradeKey = string.Empty;
		[UnityEngine.SerializeField]
		private string _leagueIcon = string.Empty;
		[UnityEngine.SerializeField]
		private string _leagueSmallIcon = string.Empty;
		[UnityEngine.SerializeField]
		private string _leagueFriendIcon = string.Empty;
		[UnityEngine.SerializeField]
		private int _matchScoreRandMin;
		[UnityEngine.SerializeField]
		private int _matchScoreRandMax;
#region プロパティ
		public LeagueTypedef.TYPE leagueType { get { return _leagueType; } }
		public uint scoreBorder { get { return _scoreBorder; } }
		public uint necessaryScore { get { return _necessaryScore; } }
		public uint rankUpScoreBonus { get { return _rankUpScoreBonus; } }
		public uint rankDownScorePenarty { get { return _rankDownScorePenarty; } }
		public uint rankUpSoonMessageThreshold { get { return _rankUpSoonMessageThreshold; } }
		public uint victoryGemsBonus { get { return _victoryGemsBonus; } }
		public uint boobyGemsBonus { get { return _boobyGemsBonus; } }
		public uint notVictoryNorBoobyGemsBonus { get { return _notVictoryNorBoobyGemsBonus; } }
		public string leagueNameKey { get { return _leagueNameKey; } }
		public string leagueGradeKey { get { return _leagueGradeKey; } }
		public string leagueIcon { get { return _leagueIcon; } }
		public string leagueSmallIcon { get { return _leagueSmallIcon; } }
		public string leagueFriendIcon { get { return _leagueFriendIcon; } }
		public int matchScoreRandMin { get { return _matchScoreRandMin; } }
		public int matchScoreRandMax { get { return _matchScoreRandMax; } }
#endregion
#region コンストラクタ
		public LeagueData()
		{

		}
		public LeagueData(LeagueTypedef.TYPE leagueType, 
			                uint scoreBorder,
			                uint necessaryScore,
			                uint rankUpScoreBonus,
			                uint rankDownScorePenarty,
			                uint rankUpSoonMessageThreshold,
			                uint victoryGemsBonus,
			                uint boobyGemsBonus,
			                uint notVictoryNorBoobyGemsBonus,
			                string leagueNameKey,
			                string leagueGradeKey,
			                string leagueIcon,
			                string leagueSmallIcon,
			                string leagueFriendIcon,
			                int matchScoreRandMin,
			                int matchScoreRandMax)
		{
			this._leagueType = leagueType;
			this._scoreBorder = scoreBorder;
			this._necessaryScore = necessaryScore;
			this._rankUpScoreBonus = rankUpScoreBonus;
			this._rankDownScorePenarty = rankDownScorePenarty;
			this._rankUpSoonMessageThreshold = rankUpSoonMessageThreshold;
			this._victoryGemsBonus = victoryGemsBonus;
			this._boobyGemsBonus = boobyGemsBonus;
			this._notVictoryNorBoobyGemsBonus = notVictoryNorBoobyGemsBonus;
			this._leagueNameKey = leagueNameKey;
			this._leagueGradeKey = leagueGradeKey;
			this._leagueIcon = leagueIcon;
			this._leagueSmallIcon = leagueSmallIcon;
			this._leagueFriendIcon = leagueFriendIcon;
			this._matchScoreRandMin = matchScoreRandMin;
			this._matchScoreRandMax = matchScoreRandMax;
		}
#endregion
		/**
		* クローンを返す.
		*/
		public LeagueDataTable.LeagueData clone()
		{
			return new LeagueDataTable.LeagueData(this._leagueType, 
			                      this._scoreBorder,
			                      this._necessaryScore,
			                      this._rankUpScoreBonus,
			                      this._rankDownScorePenarty,
			                      this._rankUpSoonMessageThreshold,
			                      this._victoryGemsBonus,
			                      this._boobyGemsBonus,
			                      this._notVictoryNorBoobyGemsBonus,
			                      this._leagueNameKey,
			                      this._leagueGradeKey,
			                      this._leagueIcon,
			                      this._leagueSmallIcon,                        
			                      this._leagueFriendIcon,
			                      this._matchScoreRandMin,
			                      this._matchScoreRandMax);
		}
    }
}
