/*
 * Holds character rows and keeps two lookup dictionaries over them: one by the string charKey and
 * one by the byte charId. initTable builds both, and each lookup returns null or false until its
 * dictionary exists. destroyTable clears both dictionaries and leaves the serialized rows. clone
 * copies the rows field by field into a new table without dictionaries, so the copy needs
 * initTable before any lookup. A row can be present in one dictionary and absent from the other,
 * because only the string index skips empty keys.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterInfoDataTable : AbstractExcelData<CharacterInfoDataTable>
{
	[SerializeField]
	private CharacterInfoData[] _characterInfoDatas;

	/// <summary>
	/// Holds rows whose charKey is non-empty; the first row wins for each key.
	/// </summary>
	private Dictionary<string, CharacterInfoData> _charKeyToDataTbl;
	/// <summary>
	/// A byte key limits this index to 256 distinct ids (0 to 255). Rows that share an id collapse
	/// to the first one, and a row with an empty charKey is still indexed here.
	/// </summary>
	private Dictionary<byte, CharacterInfoData> _charIdToDataTbl;

	[System.Serializable]
	public class CharacterInfoData
	{
		[SerializeField]
		private string _charKey = string.Empty;
		[SerializeField]
		private CharacterInfoTypedef.CONTENT_TYPE _contentType;
		[SerializeField]
		private byte _charId;
		[SerializeField]
		private int _sortOrderOfDisp;
		[SerializeField]
		private int _normalStatusId;
		[SerializeField]
		private int _uniqueStatusId;
		[SerializeField]
		private string _charName = string.Empty;
		[SerializeField]
		private string _charPack = string.Empty;
		[SerializeField]
		private string _charPrefab = string.Empty;
		[SerializeField]
		private string _smallIcon = string.Empty;
		[SerializeField]
		private string _largeIcon = string.Empty;
		[SerializeField]
		private string _resultIcon = string.Empty;
		[SerializeField]
		private string _revengeCartPrefab = string.Empty;
		[SerializeField]
		private string _revengeCartAnimator = string.Empty;
		[SerializeField]
		private string _horizontalIcon = string.Empty;
		[SerializeField]
		private bool _useCassette;
		[SerializeField]
		private string _saveReferenceKey = string.Empty;
		[SerializeField]
		private string _smallResultIcon = string.Empty;

		public CharacterInfoData()
		{
			// NOP.
		}

		/// <summary>
		/// The parameter order must match the argument order in clone. Most neighbouring parameters
		/// share a type, so a swapped pair would still compile and quietly copy values into the
		/// wrong fields.
		/// </summary>
		public CharacterInfoData(string charKey, CharacterInfoTypedef.CONTENT_TYPE contentType, byte charId, int sortOrderOfDisp, int normalStatusId, int uniqueStatusId, string charName, string charPack, string charPrefab, string smallIcon, string largeIcon, string resultIcon, string revengeCartPrefab, string revengeCartAnimator, string horizontalIcon, bool useCassette, string saveReferenceKey, string smallResultIcon)
		{
			_charKey = charKey;
			_contentType = contentType;
			_charId = charId;
			_sortOrderOfDisp = sortOrderOfDisp;
			_normalStatusId = normalStatusId;
			_uniqueStatusId = uniqueStatusId;
			_charName = charName;
			_charPack = charPack;
			_charPrefab = charPrefab;
			_smallIcon = smallIcon;
			_largeIcon = largeIcon;
			_resultIcon = resultIcon;
			_revengeCartPrefab = revengeCartPrefab;
			_revengeCartAnimator = revengeCartAnimator;
			_horizontalIcon = horizontalIcon;
			_useCassette = useCassette;
			_saveReferenceKey = saveReferenceKey;
			_smallResultIcon = smallResultIcon;
		}

		public string charKey
		{
			get
			{
				return _charKey;
			}
		}
		public CharacterInfoTypedef.CONTENT_TYPE contentType
		{
			get
			{
				return _contentType;
			}
		}
		public byte charId
		{
			get
			{
				return _charId;
			}
		}
		public int sortOrderOfDisp
		{
			get
			{
				return _sortOrderOfDisp;
			}
		}
		public int normalStatusId
		{
			get
			{
				return _normalStatusId;
			}
		}
		public int uniqueStatusId
		{
			get
			{
				return _uniqueStatusId;
			}
		}
		public string charName
		{
			get
			{
				return _charName;
			}
		}
		public string charPack
		{
			get
			{
				return _charPack;
			}
		}
		public string charPrefab
		{
			get
			{
				return _charPrefab;
			}
		}
		public string smallIcon
		{
			get
			{
				return _smallIcon;
			}
		}
		public string largeIcon
		{
			get
			{
				return _largeIcon;
			}
		}
		public string resultIcon
		{
			get
			{
				return _resultIcon;
			}
		}
		public string revengeCartPrefab
		{
			get
			{
				return _revengeCartPrefab;
			}
		}
		public string revengeCartAnimator
		{
			get
			{
				return _revengeCartAnimator;
			}
		}
		public string horizontalIcon
		{
			get
			{
				return _horizontalIcon;
			}
		}
		public bool useCassette
		{
			get
			{
				return _useCassette;
			}
		}
		public string saveReferenceKey
		{
			get
			{
				return _saveReferenceKey;
			}
		}
		public string smallResultIcon
		{
			get
			{
				return _smallResultIcon;
			}
		}

		/// <summary>
		/// Arguments follow the constructor's parameter order. A field added to the row must be
		/// added to both places, or clones will drop it.
		/// </summary>
		public CharacterInfoData clone()
		{
			return new CharacterInfoData(
				  _charKey
				, _contentType
				, _charId
				, _sortOrderOfDisp
				, _normalStatusId
				, _uniqueStatusId
				, _charName
				, _charPack
				, _charPrefab
				, _smallIcon
				, _largeIcon
				, _resultIcon
				, _revengeCartPrefab
				, _revengeCartAnimator
				, _horizontalIcon
				, _useCassette
				, _saveReferenceKey
				, _smallResultIcon
			);
		}
	}

	public int characterInfoDataCount
	{
		get
		{
			return _characterInfoDatas == null ? (0) : (_characterInfoDatas.Length);
		}
	}

	/// <summary>
	/// Both builders run even if the first one fails. The result is false if either fails, and with
	/// this code both fail only when the row array is null.
	/// </summary>
	public bool initTable()
	{
		bool ret = true;

		if (!initCharKeyToDataTbl())
		{
			ret = false;
		}
		if (!initCharIdToDataTbl())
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
		if (_charIdToDataTbl != null)
		{
			_charIdToDataTbl.Clear();
			_charIdToDataTbl = null;
		}
	}

	public CharacterInfoData getCharacterInfoData(int idx)
	{
		if (_characterInfoDatas == null) { return null; }
		if (!_characterInfoDatas.isValidIndex(idx)) { return null; }

		return _characterInfoDatas[idx];
	}

	/// <summary>
	/// Only rows are copied. The new table's two dictionaries stay null until its initTable runs,
	/// and an empty source leaves its array null, so its initTable then returns false.
	/// </summary>
	public override CharacterInfoDataTable clone()
	{
		CharacterInfoDataTable ret = CreateInstance<CharacterInfoDataTable>();

		ret._characterInfoDatas = cloneCharacterInfoData();

		return ret;
	}

	public CharacterInfoData findByCharKey(string charKey)
	{
		if (string.IsNullOrEmpty(charKey)) { return null; }

		string key = createCharKeyToDataTblKey(charKey);
		CharacterInfoData ret = null;
		if (_charKeyToDataTbl == null || !_charKeyToDataTbl.TryGetValue(key, out ret)) { return null; }

		return ret;
	}

	/// <summary>
	/// No argument check is needed, because every byte value is a valid key, including 0.
	/// </summary>
	public CharacterInfoData findByCharId(byte charId)
	{
		byte key = createCharIdToDataTblKey(charId);
		CharacterInfoData ret = null;
		if (_charIdToDataTbl == null || !_charIdToDataTbl.TryGetValue(key, out ret)) { return null; }

		return ret;
	}

	public bool isExistByCharKey(string charKey)
	{
		if (string.IsNullOrEmpty(charKey)) { return false; }

		string key = createCharKeyToDataTblKey(charKey);
		return _charKeyToDataTbl != null && _charKeyToDataTbl.ContainsKey(key);
	}

	public bool isExistByCharId(byte charId)
	{
		byte key = createCharIdToDataTblKey(charId);
		return _charIdToDataTbl != null && _charIdToDataTbl.ContainsKey(key);
	}

	private CharacterInfoData[] cloneCharacterInfoData()
	{
		int count = characterInfoDataCount;
		if (count <= 0) { return null; }
		
		CharacterInfoData[] ret = new CharacterInfoData[count];
		for (int i = 0; i < count; i++)
		{
			CharacterInfoData val = getCharacterInfoData(i);
			if (val == null) { continue; }

			ret[i] = val.clone();
		}
		return ret;
	}

	/// <summary>
	/// Rows with a null or empty charKey are skipped here. initCharIdToDataTbl still indexes them.
	/// </summary>
	private bool initCharKeyToDataTbl()
	{
		if (_characterInfoDatas == null) { return false; }

		if (_charKeyToDataTbl == null)
		{
			_charKeyToDataTbl = new Dictionary<string, CharacterInfoData>();
		}
		else
		{
			_charKeyToDataTbl.Clear();
		}

		for (int i = 0; i < characterInfoDataCount; i++)
		{
			CharacterInfoData val = getCharacterInfoData(i);
			if (val == null) { continue; }

			string key = createCharKeyToDataTblKey(val.charKey);
			if (string.IsNullOrEmpty(key)) { continue; }
			// The first row with a given key is kept. For example, if rows 2 and 5 share "x",
			// findByCharKey("x") returns row 2.
			if (_charKeyToDataTbl.ContainsKey(key)) { continue; }

			_charKeyToDataTbl.Add(key, val);
		}
		return true;
	}

	private bool initCharIdToDataTbl()
	{
		if (_characterInfoDatas == null) { return false; }

		if (_charIdToDataTbl == null)
		{
			_charIdToDataTbl = new Dictionary<byte, CharacterInfoData>();
		}
		else
		{
			_charIdToDataTbl.Clear();
		}

		for (int i = 0; i < characterInfoDataCount; i++)
		{
			CharacterInfoData val = getCharacterInfoData(i);
			if (val == null) { continue; }

			byte key = createCharIdToDataTblKey(val.charId);
			// The same first-wins rule applies to ids. For example, if rows 0 and 9 both have id
			// 3, findByCharId(3) returns row 0.
			if (_charIdToDataTbl.ContainsKey(key)) { continue; }

			_charIdToDataTbl.Add(key, val);
		}
		return true;
	}

	/// <summary>
	/// Null and empty become null so that callers and the builder treat them the same way; any
	/// other key passes through unchanged.
	/// </summary>
	private string createCharKeyToDataTblKey(string charKey)
	{
		if (string.IsNullOrEmpty(charKey)) { return null; }

		return charKey;
	}

	private byte createCharIdToDataTblKey(byte charId)
	{
		return charId;
	}

}
