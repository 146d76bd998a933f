/*
 * A table asset that lists character keys and exposes them by count and index. clone builds a
 * separate copy: a new table instance from CreateInstance, filled with new entry objects that are
 * copied key by key. Editing the copy's array or entries leaves the original's untouched.
 */
using System;
using UnityEngine;

public class PermitPurchaseCharacterAtApplicationStartupDataTable :AbstractExcelData<PermitPurchaseCharacterAtApplicationStartupDataTable>
{
	[Serializable]
	public class PermitPurchaseCharacterAtApplicationStartupData
	{
		[SerializeField]
		private string _charaKey = string.Empty;		// キャラクターキー

		public PermitPurchaseCharacterAtApplicationStartupData(){}

		public PermitPurchaseCharacterAtApplicationStartupData(string charaKey)
		{
			_charaKey = charaKey;
		}

		public string charaKey
		{
			get {return _charaKey;}
		}

		/// <summary>
		/// 同パラメータを返す
		/// </summary>
		public PermitPurchaseCharacterAtApplicationStartupData clone()
		{
			// Returns a new entry object carrying the same key string.
			return new PermitPurchaseCharacterAtApplicationStartupData(_charaKey);
		}
	}

	[SerializeField]
	private PermitPurchaseCharacterAtApplicationStartupData[]	_permitPurchaseCharacterAtApplicationStartupDatas;

	/// <summary>
	/// データ数を返す
	/// </summary>
	public int permitPurchaseCharacterAtApplicationStartupDataCount
	{
		// A null array counts as zero entries.
		get { return _permitPurchaseCharacterAtApplicationStartupDatas == null ? 0 : _permitPurchaseCharacterAtApplicationStartupDatas.Length; }
	}

	/// <summary>
	/// 指定インデックスのデータを返す
	/// </summary>
	/// <param name="idx">インデックス</param>
	/// <returns>データ</returns>
	public PermitPurchaseCharacterAtApplicationStartupData getPermitPurchaseCharacterAtApplicationStartupData(int idx)
	{
		// Returns null, rather than throwing, when the array is null or isValidIndex rejects idx.
		if (_permitPurchaseCharacterAtApplicationStartupDatas == null || !_permitPurchaseCharacterAtApplicationStartupDatas.isValidIndex(idx))
		{
			return null;
		}

		return _permitPurchaseCharacterAtApplicationStartupDatas[idx];
	}

	public override PermitPurchaseCharacterAtApplicationStartupDataTable clone()
	{
		// CreateInstance creates a fresh ScriptableObject instead of copying this one. The private
		// field of the new instance can be assigned here because it is the same class.
		PermitPurchaseCharacterAtApplicationStartupDataTable data = CreateInstance<PermitPurchaseCharacterAtApplicationStartupDataTable>();
		data._permitPurchaseCharacterAtApplicationStartupDatas = clonePermitPurchaseCharacterAtApplicationStartupData();
		return data;
	}

	private PermitPurchaseCharacterAtApplicationStartupData[] clonePermitPurchaseCharacterAtApplicationStartupData()
	{
		int num = permitPurchaseCharacterAtApplicationStartupDataCount;

		// A null or empty source gives the copy a null array, which the count property still
		// reports as 0.
		if (num <= 0)
		{
			return null;
		}

		PermitPurchaseCharacterAtApplicationStartupData[] datas = new PermitPurchaseCharacterAtApplicationStartupData[num];

		for (int idx = 0; idx < num; ++idx)
		{
			PermitPurchaseCharacterAtApplicationStartupData data = getPermitPurchaseCharacterAtApplicationStartupData(idx);

			// A null entry stays null at the same index in the copy.
			if (data == null)
			{
				continue;
			}

			datas[idx] = data.clone();
		}

		return datas;
	}
}
