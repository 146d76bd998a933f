/*
 * Holds cassette rows, each with a status id, an id, a name and a save reference key, and indexes
 * them by status id in an int-keyed dictionary. Lookups return null or false until initTable has
 * built that dictionary. destroyTable discards it and keeps the rows. clone copies only the rows,
 * so a cloned table needs initTable before it is searched.
 */
using UnityEngine;
using System.Collections.Generic;

public class CassetteInfoDataTable : AbstractExcelData<CassetteInfoDataTable>
{
	[SerializeField]
	private CassetteInfoData[] _cassetteInfoDatas;

	/// <summary>
	/// Keyed by statusId with no filtering, so 0 and negative ids are stored like any other value.
	/// </summary>
	private Dictionary<int, CassetteInfoData> _statusIdToDataTbl;

	[System.Serializable]
	public class CassetteInfoData
	{
		[SerializeField]
		private int _statusId;
		[SerializeField]
		private int _id;
		[SerializeField]
		private string _name = string.Empty;
		[SerializeField]
		private string _saveRefereceKey = string.Empty;

		public CassetteInfoData()
		{
			// NOP.
		}

		public CassetteInfoData(int statusId, int id, string name, string saveRefereceKey)
		{
			_statusId = statusId;
			_id = id;
			_name = name;
			_saveRefereceKey = saveRefereceKey;
		}

		public int statusId
		{
			get { return _statusId; }
		}
		public int id
		{
			get { return _id; }
		}
		public string name
		{
			get { return _name; }
		}
		public string saveRefereceKey
		{
			get { return _saveRefereceKey; }
		}

		/// <summary>
		/// Makes a separate row object so the cloned table does not share rows with this one.
		/// </summary>
		public CassetteInfoData clone()
		{
			return new CassetteInfoData(
				  _statusId
				, _id
				, _name
				, _saveRefereceKey
			);
		}
	}

	public int cassetteInfoDataCount
	{
		get
		{
			return _cassetteInfoDatas == null ? (0) : (_cassetteInfoDatas.Length);
		}
	}

	public bool initTable()
	{
		bool ret = true;

		if (!initStatusIdToDataTbl())
		{
			ret = false;
		}

		return ret;
	}

	public void destroyTable()
	{
		if (_statusIdToDataTbl != null)
		{
			_statusIdToDataTbl.Clear();
			_statusIdToDataTbl = null;
		}
	}

	public CassetteInfoData getCassetteInfoData(int idx)
	{
		if (_cassetteInfoDatas == null) { return null; }
		if (!_cassetteInfoDatas.isValidIndex(idx)) { return null; }

		return _cassetteInfoDatas[idx];
	}

	/// <summary>
	/// The clone has no dictionary; with zero rows its array is also null, and its initTable then
	/// returns false.
	/// </summary>
	public override CassetteInfoDataTable clone()
	{
		CassetteInfoDataTable ret = CreateInstance<CassetteInfoDataTable>();

		ret._cassetteInfoDatas = cloneCassetteInfoData();

		return ret;
	}

	/// <summary>
	/// Unlike the string-keyed tables, this has no argument check, because every int is a possible
	/// key.
	/// </summary>
	public CassetteInfoData findByStatusId(int statusId)
	{
		int key = createStatusIdToDataTblKey(statusId);
		CassetteInfoData ret = null;
		if (_statusIdToDataTbl == null || !_statusIdToDataTbl.TryGetValue(key, out ret)) { return null; }

		return ret;
	}

	public bool isExistByStatusId(int statusId)
	{
		int key = createStatusIdToDataTblKey(statusId);
		return _statusIdToDataTbl != null && _statusIdToDataTbl.ContainsKey(key);
	}

	private CassetteInfoData[] cloneCassetteInfoData()
	{
		int count = cassetteInfoDataCount;
		if (count <= 0) { return null; }
		
		CassetteInfoData[] ret = new CassetteInfoData[count];
		for (int i = 0; i < count; i++)
		{
			CassetteInfoData val = getCassetteInfoData(i);
			if (val == null) { continue; }

			ret[i] = val.clone();
		}
		return ret;
	}

	private bool initStatusIdToDataTbl()
	{
		if (_cassetteInfoDatas == null) { return false; }

		if (_statusIdToDataTbl == null)
		{
			_statusIdToDataTbl = new Dictionary<int, CassetteInfoData>();
		}
		else
		{
			_statusIdToDataTbl.Clear();
		}

		for (int i = 0; i < cassetteInfoDataCount; i++)
		{
			CassetteInfoData val = getCassetteInfoData(i);
			if (val == null) { continue; }

			int key = createStatusIdToDataTblKey(val.statusId);
			// If two rows share a statusId, the first row in array order is kept. For example,
			// rows 1 and 4 with statusId 7 make findByStatusId(7) return row 1.
			if (_statusIdToDataTbl.ContainsKey(key)) { continue; }

			_statusIdToDataTbl.Add(key, val);
		}
		return true;
	}

	/// <summary>
	/// An identity mapping, kept so the builder and the lookups derive keys in one place.
	/// </summary>
	private int createStatusIdToDataTblKey(int statusId)
	{
		return statusId;
	}

}
