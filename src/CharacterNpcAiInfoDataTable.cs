/*
 * Maps a character key to four AI path strings: player and revenge-cart paths, each for individual
 * and team play. Rows sit in a serialized array, and initTable builds a dictionary from charaKey
 * to row. findByCharaKey and isExistByCharaKey answer null or false until that dictionary exists
 * or after destroyTable drops it. clone copies each row into a new table but not the dictionary,
 * so initTable must be called on the copy before lookups.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterNpcAiInfoDataTable : AbstractExcelData<CharacterNpcAiInfoDataTable>
{
	[SerializeField]
	private CharacterNpcAiInfoData[] _characterNpcAiInfoDatas;

	/// <summary>
	/// Holds only rows with a non-empty charaKey, with the first row winning for each key. Row
	/// objects are shared with the array, not copied.
	/// </summary>
	private Dictionary<string, CharacterNpcAiInfoData> _charaKeyToDataTbl;

	[System.Serializable]
	public class CharacterNpcAiInfoData
	{
		[SerializeField]
		private string _charaKey = string.Empty;
		[SerializeField]
		private string _individualPlayerAiPath = string.Empty;
		[SerializeField]
		private string _individualRevengeCartAiPath = string.Empty;
		[SerializeField]
		private string _teamPlayerAiPath = string.Empty;
		[SerializeField]
		private string _teamRevengeCartAiPath = string.Empty;

		public CharacterNpcAiInfoData()
		{
			// NOP.
		}

		/// <summary>
		/// The four path strings share a type, so their argument order must match the parameter
		/// order here, both at each call site and in clone.
		/// </summary>
		public CharacterNpcAiInfoData(string charaKey, string individualPlayerAiPath, string individualRevengeCartAiPath, string teamPlayerAiPath, string teamRevengeCartAiPath)
		{
			_charaKey = charaKey;
			_individualPlayerAiPath = individualPlayerAiPath;
			_individualRevengeCartAiPath = individualRevengeCartAiPath;
			_teamPlayerAiPath = teamPlayerAiPath;
			_teamRevengeCartAiPath = teamRevengeCartAiPath;
		}

		public string charaKey
		{
			get
			{
				return _charaKey;
			}
		}
		public string individualPlayerAiPath
		{
			get
			{
				return _individualPlayerAiPath;
			}
		}
		public string individualRevengeCartAiPath
		{
			get
			{
				return _individualRevengeCartAiPath;
			}
		}
		public string teamPlayerAiPath
		{
			get
			{
				return _teamPlayerAiPath;
			}
		}
		public string teamRevengeCartAiPath
		{
			get
			{
				return _teamRevengeCartAiPath;
			}
		}

		public CharacterNpcAiInfoData clone()
		{
			return new CharacterNpcAiInfoData(
				  _charaKey
				, _individualPlayerAiPath
				, _individualRevengeCartAiPath
				, _teamPlayerAiPath
				, _teamRevengeCartAiPath
			);
		}
	}

	public int characterNpcAiInfoDataCount
	{
		get
		{
			return _characterNpcAiInfoDatas == null ? (0) : (_characterNpcAiInfoDatas.Length);
		}
	}

	/// <summary>
	/// Returns false only when the serialized array is null. An empty array gives an empty
	/// dictionary and true.
	/// </summary>
	public bool initTable()
	{
		bool ret = true;

		if (!initCharaKeyToDataTbl())
		{
			ret = false;
		}

		return ret;
	}

	public void destroyTable()
	{
		if (_charaKeyToDataTbl != null)
		{
			_charaKeyToDataTbl.Clear();
			_charaKeyToDataTbl = null;
		}
	}

	public CharacterNpcAiInfoData getCharacterNpcAiInfoData(int idx)
	{
		if (_characterNpcAiInfoDatas == null) { return null; }
		if (!_characterNpcAiInfoDatas.isValidIndex(idx)) { return null; }

		return _characterNpcAiInfoDatas[idx];
	}

	/// <summary>
	/// Only the rows carry over. The copy's dictionary is null until initTable, and a source with
	/// no rows leaves the copy's array null.
	/// </summary>
	public override CharacterNpcAiInfoDataTable clone()
	{
		CharacterNpcAiInfoDataTable ret = CreateInstance<CharacterNpcAiInfoDataTable>();

		ret._characterNpcAiInfoDatas = cloneCharacterNpcAiInfoData();

		return ret;
	}

	public CharacterNpcAiInfoData findByCharaKey(string charaKey)
	{
		// Rejecting null or empty here keeps the lookup from reaching the dictionary with a null
		// key.
		if (string.IsNullOrEmpty(charaKey)) { return null; }

		string key = createCharaKeyToDataTblKey(charaKey);
		CharacterNpcAiInfoData ret = null;
		if (_charaKeyToDataTbl == null || !_charaKeyToDataTbl.TryGetValue(key, out ret)) { return null; }

		return ret;
	}

	public bool isExistByCharaKey(string charaKey)
	{
		if (string.IsNullOrEmpty(charaKey)) { return false; }

		string key = createCharaKeyToDataTblKey(charaKey);
		return _charaKeyToDataTbl != null && _charaKeyToDataTbl.ContainsKey(key);
	}

	private CharacterNpcAiInfoData[] cloneCharacterNpcAiInfoData()
	{
		int count = characterNpcAiInfoDataCount;
		if (count <= 0) { return null; }
		
		CharacterNpcAiInfoData[] ret = new CharacterNpcAiInfoData[count];
		for (int i = 0; i < count; i++)
		{
			CharacterNpcAiInfoData val = getCharacterNpcAiInfoData(i);
			// A null row is left as null at the same index, so the clone keeps the source's length
			// and positions.
			if (val == null) { continue; }

			ret[i] = val.clone();
		}
		return ret;
	}

	private bool initCharaKeyToDataTbl()
	{
		if (_characterNpcAiInfoDatas == null) { return false; }

		// A repeated initTable reuses the dictionary after clearing it, so no entries survive from
		// an earlier build.
		if (_charaKeyToDataTbl == null)
		{
			_charaKeyToDataTbl = new Dictionary<string, CharacterNpcAiInfoData>();
		}
		else
		{
			_charaKeyToDataTbl.Clear();
		}

		for (int i = 0; i < characterNpcAiInfoDataCount; i++)
		{
			CharacterNpcAiInfoData val = getCharacterNpcAiInfoData(i);
			if (val == null) { continue; }

			string key = createCharaKeyToDataTblKey(val.charaKey);
			if (string.IsNullOrEmpty(key)) { continue; }
			// If two rows share a charaKey, the first in array order is kept. For example, rows 0
			// and 2 both keyed "k" make findByCharaKey("k") return row 0.
			if (_charaKeyToDataTbl.ContainsKey(key)) { continue; }

			_charaKeyToDataTbl.Add(key, val);
		}
		return true;
	}

	/// <summary>
	/// Passes the key through, except that null and empty become null. Key handling stays in one
	/// place for the builder and both lookups.
	/// </summary>
	private string createCharaKeyToDataTblKey(string charaKey)
	{
		if (string.IsNullOrEmpty(charaKey)) { return null; }

		return charaKey;
	}

}
