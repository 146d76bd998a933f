/*
 * Holds, for each character key, an array of line strings, and builds a dictionary from key to row
 * for lookup. The dictionary exists only between initTable and destroyTable, and lookups return
 * null or false outside that window. clone copies the row objects into a new table without the
 * dictionary, so the copy needs initTable of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterLinesDataTable : AbstractExcelData<CharacterLinesDataTable>
{
	[SerializeField]
	private CharacterLinesData[] _characterLinesDatas;

	private Dictionary<string, CharacterLinesData> _charKeyToDataTbl;

	[System.Serializable]
	public class CharacterLinesData
	{
		[SerializeField]
		private string _charKey = string.Empty;
		[SerializeField]
		private string[] _result;

		public CharacterLinesData()
		{
			// NOP.
		}

		public CharacterLinesData(string charKey, string[] result)
		{
			_charKey = charKey;
			_result = result;
		}

		public string charKey
		{
			get { return _charKey; }
		}
		public string[] result
		{
			get { return _result; }
		}

		/// <summary>
		/// The new row gets the same string array reference, not a copy. A change to an element
		/// made through either row's result shows up in both.
		/// </summary>
		public CharacterLinesData clone()
		{
			return new CharacterLinesData(
				  _charKey
				, _result
			);
		}
	}

	public int characterLinesDataCount
	{
		get
		{
			return _characterLinesDatas == null ? (0) : (_characterLinesDatas.Length);
		}
	}

	public bool initTable()
	{
		bool ret = true;

		if (!initCharKeyToDataTbl())
		{
			ret = false;
		}

		return ret;
	}

	public void destroyTable()
	{
		if (_charKeyToDataTbl != null)
		{
			_charKeyToDataTbl.Clear();
			_charKeyToDataTbl = null;
		}
	}

	public CharacterLinesData getCharacterLinesData(int idx)
	{
		if (_characterLinesDatas == null) { return null; }
		if (!_characterLinesDatas.isValidIndex(idx)) { return null; }

		return _characterLinesDatas[idx];
	}

	/// <summary>
	/// The clone's dictionary is null, and with zero rows its array is null too, which makes its
	/// initTable return false.
	/// </summary>
	public override CharacterLinesDataTable clone()
	{
		CharacterLinesDataTable ret = CreateInstance<CharacterLinesDataTable>();

		ret._characterLinesDatas = cloneCharacterLinesData();

		return ret;
	}

	public CharacterLinesData findByCharKey(string charKey)
	{
		// Empty keys can never match, because the builder skips rows with an empty charKey.
		if (string.IsNullOrEmpty(charKey)) { return null; }

		string key = createCharKeyToDataTblKey(charKey);
		CharacterLinesData ret = null;
		if (_charKeyToDataTbl == null || !_charKeyToDataTbl.TryGetValue(key, out ret)) { return null; }

		return ret;
	}

	public bool isExistByCharKey(string charKey)
	{
		if (string.IsNullOrEmpty(charKey)) { return false; }

		string key = createCharKeyToDataTblKey(charKey);
		return _charKeyToDataTbl != null && _charKeyToDataTbl.ContainsKey(key);
	}

	private CharacterLinesData[] cloneCharacterLinesData()
	{
		int count = characterLinesDataCount;
		if (count <= 0) { return null; }
		
		CharacterLinesData[] ret = new CharacterLinesData[count];
		for (int i = 0; i < count; i++)
		{
			CharacterLinesData val = getCharacterLinesData(i);
			if (val == null) { continue; }

			ret[i] = val.clone();
		}
		return ret;
	}

	private bool initCharKeyToDataTbl()
	{
		if (_characterLinesDatas == null) { return false; }

		if (_charKeyToDataTbl == null)
		{
			_charKeyToDataTbl = new Dictionary<string, CharacterLinesData>();
		}
		else
		{
			_charKeyToDataTbl.Clear();
		}

		for (int i = 0; i < characterLinesDataCount; i++)
		{
			CharacterLinesData val = getCharacterLinesData(i);
			if (val == null) { continue; }

			string key = createCharKeyToDataTblKey(val.charKey);
			if (string.IsNullOrEmpty(key)) { continue; }
			// Duplicate keys keep the first row in array order. Later duplicates stay reachable
			// only through getCharacterLinesData.
			if (_charKeyToDataTbl.ContainsKey(key)) { continue; }

			_charKeyToDataTbl.Add(key, val);
		}
		return true;
	}

	/// <summary>
	/// Identity mapping, except that null and empty become null. The builder and both lookups rely
	/// on it to form the same key.
	/// </summary>
	private string createCharKeyToDataTblKey(string charKey)
	{
		if (string.IsNullOrEmpty(charKey)) { return null; }

		return charKey;
	}

}
