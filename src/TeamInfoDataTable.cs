/*
 * Keeps team display settings converted from a spreadsheet (name, frames, plates, icon and name
 * color per team) as a serialized array read by position. clone builds a new ScriptableObject
 * whose rows are field-by-field copies, so the copy can be edited without touching this table.
 * Unlike the boss tables, this one has no key lookup; callers walk indexes up to
 * teamInfoDataCount.
 */
using System;
using UnityEngine;

/// <summary>
/// エクセルから変換されるチーム情報データのScriptableObject
/// </summary>
public class TeamInfoDataTable : AbstractExcelData<TeamInfoDataTable>
{
	[Serializable]
	public class TeamInfoData
	{
		[SerializeField]
		private TeamInfoTypedef.TEAM_TYPE	_team;			// チーム
		[SerializeField]
		private string						_teamName	= string.Empty;			// チーム名
		[SerializeField]
		private string						_leftBpFrame	= string.Empty;			// ユーザー情報枠
		[SerializeField]
		private string						_rightBpFrame	= string.Empty;			// ユーザー情報枠
		[SerializeField]
		private string						_namePlate	= string.Empty;			// 名前プレート
		[SerializeField]
		private string						_namePlateArrow	= string.Empty;			// カーテン名札矢印
		/// <summary>
		/// Defaults to fully transparent black, with all channels 0, until a value is loaded.
		/// </summary>
		[SerializeField]
		private Color32						_nameColor	= new Color32(0, 0, 0, 0);	// ネームカラー
		[SerializeField]
		private string						_teamIcon	= string.Empty;			// チームアイコン
		public TeamInfoData()
		{
		}
		/// <summary>
		/// The arguments follow field order, and clone passes them in the same order, so adding a
		/// field means extending both.
		/// </summary>
		public TeamInfoData(
		    TeamInfoTypedef.TEAM_TYPE	team,
		    string						teamName,
		    string						leftBpFrame,
		    string						rightBpFrame,
		    string						namePlate,
		    string						namePlateArrow,
		    Color32						nameColor,
		    string						teamIcon
		)
		{
			_team		= team;
			_teamName	= teamName;
			_leftBpFrame		= leftBpFrame;
			_rightBpFrame		= rightBpFrame;
			_namePlate	= namePlate;
			_namePlateArrow	= namePlateArrow;
			_nameColor	= nameColor;
			_teamIcon	= teamIcon;
		}

		public TeamInfoTypedef.TEAM_TYPE team
		{
			get{ return _team; }
		}
		public string teamName
		{
			get{ return _teamName; }
		}
		public string leftBpFrame
		{
			get{ return _leftBpFrame; }
		}
		public string rightBpFrame
		{
			get{ return _rightBpFrame; }
		}
		public string namePlate
		{
			get{ return _namePlate; }
		}
		public string namePlateArrow
		{
			get{ return _namePlateArrow; }
		}
		public Color32 nameColor
		{
			get{ return _nameColor; }
		}
		public string teamIcon
		{
			get{ return _teamIcon; }
		}

		public TeamInfoData clone()
		{
			return new TeamInfoData(
			    _team,
			    _teamName,
			    _leftBpFrame,
			    _rightBpFrame,
			    _namePlate,
			    _namePlateArrow,
			    _nameColor,
			    _teamIcon
			);
		}
	}

	#region Define フィールド

	[SerializeField]
	private TeamInfoData[] _teamInfoDatas	= null;		// チーム情報のデータ配列

	#endregion

	#region method

	public TeamInfoDataTable()
	{
	}

	public int teamInfoDataCount{
		// A missing array counts as zero rows.
		get{ return (_teamInfoDatas == null) ? 0 : _teamInfoDatas.Length; }
	}

	/// <summary>
	/// チーム情報データを取得
	/// </summary>
	/// <param name="idx">配列内のインデックス</param>
	/// <returns>チーム情報データ</returns>
	public TeamInfoData getTeamInfoData(int idx)
	{
		// Null for a null array or any index that isValidIndex rejects, never an exception.
		if( _teamInfoDatas == null		||
			!_teamInfoDatas.isValidIndex(idx)
		  ){
			return null;
		}
		return _teamInfoDatas[idx];
	}

	public override TeamInfoDataTable clone()
	{
		// Objects of this type come from CreateInstance; the new table starts with only the copied
		// rows.
		TeamInfoDataTable newTbl = ScriptableObject.CreateInstance<TeamInfoDataTable>();
		newTbl._teamInfoDatas	= cloneTeamInfoData();
		return newTbl;
	}

	/// <summary>
	/// チーム情報データ配列のクローンを生成
	/// </summary>
	/// <returns>クローン</returns>
	private TeamInfoData[] cloneTeamInfoData()
	{
		int newTableCount = teamInfoDataCount;
		// Zero rows produce a null array rather than an empty one.
		if( newTableCount <= 0 ){
			return null;
		}
		TeamInfoData[] result = new TeamInfoData[newTableCount];
		for( int i = 0; i < newTableCount; i++ ){
			TeamInfoData tbl = getTeamInfoData(i);
			// A null source row is left null at the same index, so indexes in the copy line up
			// with the original.
			if( tbl == null ){
				continue;
			}
			result[i] = tbl.clone();
		}
		return result;
	}

	#endregion // method
}

//EOF
