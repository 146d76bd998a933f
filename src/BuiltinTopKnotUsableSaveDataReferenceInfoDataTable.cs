/*
 * Holds rows that pair a reference key with a type and a bit number, stored in a serialized array,
 * and builds a string-keyed dictionary over them for lookup by key. Callers must run initTable
 * before findByReferenceKey or isExistByReferenceKey, because both return null or false while the
 * dictionary is unset. destroyTable drops only the dictionary and keeps the array, so initTable
 * can rebuild it later. clone copies the rows into a new table but not the dictionary, so the copy
 * needs its own initTable call.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuiltinTopKnotUsableSaveDataReferenceInfoDataTable : AbstractExcelData<BuiltinTopKnotUsableSaveDataReferenceInfoDataTable>
{
	[SerializeField]
	private BuiltinTopKnotUsableSaveDataReferenceInfoData[] _builtinTopKnotUsableSaveDataReferenceInfoDatas;

	/// <summary>
	/// Built by initReferenceKeyToDataTbl and set to null by destroyTable; it points at the same
	/// row objects as the array, not at copies.
	/// </summary>
	private Dictionary<string, BuiltinTopKnotUsableSaveDataReferenceInfoData> _referenceKeyToDataTbl;

	[System.Serializable]
	public class BuiltinTopKnotUsableSaveDataReferenceInfoData
	{
		[SerializeField]
		private string _referenceKey = string.Empty;
		[SerializeField]
		private BuiltinTopKnotUsableSaveDataReferenceInfoTypedef.TYPE _type;
		[SerializeField]
		private int _referenceBit;

		public BuiltinTopKnotUsableSaveDataReferenceInfoData()
		{
			// NOP.
		}

		public BuiltinTopKnotUsableSaveDataReferenceInfoData(string referenceKey, BuiltinTopKnotUsableSaveDataReferenceInfoTypedef.TYPE type, int referenceBit)
		{
			_referenceKey = referenceKey;
			_type = type;
			_referenceBit = referenceBit;
		}

		public string referenceKey
		{
			get
			{
				return _referenceKey;
			}
		}
		public BuiltinTopKnotUsableSaveDataReferenceInfoTypedef.TYPE type
		{
			get
			{
				return _type;
			}
		}
		public int referenceBit
		{
			get
			{
				return _referenceBit;
			}
		}

		public BuiltinTopKnotUsableSaveDataReferenceInfoData clone()
		{
			return new BuiltinTopKnotUsableSaveDataReferenceInfoData(
				  _referenceKey
				, _type
				, _referenceBit
			);
		}
	}

	public int builtinTopKnotUsableSaveDataReferenceInfoDataCount
	{
		get
		{
			return _builtinTopKnotUsableSaveDataReferenceInfoDatas == null ? (0) : (_builtinTopKnotUsableSaveDataReferenceInfoDatas.Length);
		}
	}

	/// <summary>
	/// Returns false only when the serialized array is null. A non-null empty array still succeeds
	/// and leaves an empty dictionary.
	/// </summary>
	public bool initTable()
	{
		bool ret = true;

		if (!initReferenceKeyToDataTbl())
		{
			ret = false;
		}

		return ret;
	}

	public void destroyTable()
	{
		if (_referenceKeyToDataTbl != null)
		{
			_referenceKeyToDataTbl.Clear();
			_referenceKeyToDataTbl = null;
		}
	}

	public BuiltinTopKnotUsableSaveDataReferenceInfoData getBuiltinTopKnotUsableSaveDataReferenceInfoData(int idx)
	{
		if (_builtinTopKnotUsableSaveDataReferenceInfoDatas == null) { return null; }
		if (!_builtinTopKnotUsableSaveDataReferenceInfoDatas.isValidIndex(idx)) { return null; }

		return _builtinTopKnotUsableSaveDataReferenceInfoDatas[idx];
	}

	/// <summary>
	/// Only the row array is copied, so the new instance cannot be looked up by key until initTable
	/// runs on it. With zero rows the clone's array is null, and its initTable then returns false.
	/// </summary>
	public override BuiltinTopKnotUsableSaveDataReferenceInfoDataTable clone()
	{
		BuiltinTopKnotUsableSaveDataReferenceInfoDataTable ret = CreateInstance<BuiltinTopKnotUsableSaveDataReferenceInfoDataTable>();

		ret._builtinTopKnotUsableSaveDataReferenceInfoDatas = cloneBuiltinTopKnotUsableSaveDataReferenceInfoData();

		return ret;
	}

	public BuiltinTopKnotUsableSaveDataReferenceInfoData findByReferenceKey(string referenceKey)
	{
		// Null or empty keys are turned away before the lookup, which matches the builder: it
		// never stores an empty key.
		if (string.IsNullOrEmpty(referenceKey)) { return null; }

		string key = createReferenceKeyToDataTblKey(referenceKey);
		BuiltinTopKnotUsableSaveDataReferenceInfoData ret = null;
		if (_referenceKeyToDataTbl == null || !_referenceKeyToDataTbl.TryGetValue(key, out ret)) { return null; }

		return ret;
	}

	public bool isExistByReferenceKey(string referenceKey)
	{
		if (string.IsNullOrEmpty(referenceKey)) { return false; }

		string key = createReferenceKeyToDataTblKey(referenceKey);
		return _referenceKeyToDataTbl != null && _referenceKeyToDataTbl.ContainsKey(key);
	}

	private BuiltinTopKnotUsableSaveDataReferenceInfoData[] cloneBuiltinTopKnotUsableSaveDataReferenceInfoData()
	{
		int count = builtinTopKnotUsableSaveDataReferenceInfoDataCount;
		// An absent or empty source gives null rather than a zero-length array.
		if (count <= 0) { return null; }
		
		BuiltinTopKnotUsableSaveDataReferenceInfoData[] ret = new BuiltinTopKnotUsableSaveDataReferenceInfoData[count];
		for (int i = 0; i < count; i++)
		{
			BuiltinTopKnotUsableSaveDataReferenceInfoData val = getBuiltinTopKnotUsableSaveDataReferenceInfoData(i);
			// A null slot stays null at the same index in the copy, so indexes match between the
			// original and the clone.
			if (val == null) { continue; }

			ret[i] = val.clone();
		}
		return ret;
	}

	private bool initReferenceKeyToDataTbl()
	{
		if (_builtinTopKnotUsableSaveDataReferenceInfoDatas == null) { return false; }

		if (_referenceKeyToDataTbl == null)
		{
			_referenceKeyToDataTbl = new Dictionary<string, BuiltinTopKnotUsableSaveDataReferenceInfoData>();
		}
		else
		{
			_referenceKeyToDataTbl.Clear();
		}

		for (int i = 0; i < builtinTopKnotUsableSaveDataReferenceInfoDataCount; i++)
		{
			BuiltinTopKnotUsableSaveDataReferenceInfoData val = getBuiltinTopKnotUsableSaveDataReferenceInfoData(i);
			if (val == null) { continue; }

			string key = createReferenceKeyToDataTblKey(val.referenceKey);
			if (string.IsNullOrEmpty(key)) { continue; }
			// When two rows share a key, the first in array order wins. For example, if rows 0 and
			// 3 are both keyed "a", then "a" maps to row 0, and row 3 can be reached only by
			// index.
			if (_referenceKeyToDataTbl.ContainsKey(key)) { continue; }

			_referenceKeyToDataTbl.Add(key, val);
		}
		return true;
	}

	/// <summary>
	/// Passes the key through unchanged, except that null and empty become null. The builder and
	/// both lookups route keys through here so they agree on the form.
	/// </summary>
	private string createReferenceKeyToDataTblKey(string referenceKey)
	{
		if (string.IsNullOrEmpty(referenceKey)) { return null; }

		return referenceKey;
	}

}
