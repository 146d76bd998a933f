/*
 * Serialized table of AOC entries (index, type, subtype, name, validation string) kept in a
 * ScriptableObject. It offers indexed access that returns null on bad input, and a deep copy that
 * rebuilds each entry through its full constructor.
 */
using UnityEngine;

/// <summary>
/// Base for data tables: clone must return the concrete table type T, so callers get a typed copy
/// without casting.
/// </summary>
public abstract class AbstractExcelData<T> : ScriptableObject where T : ScriptableObject
{
	public abstract T clone();
}

public class AOCInfoDataTable : AbstractExcelData<AOCInfoDataTable>
{
    //================
    // AOCInfoData
    //================
	[System.Serializable]
	public class AOCInfoData
	{ 
        // AOC用インデックス.
		[SerializeField]
        private uint _index;

        // AOC対象タイプ.
		[SerializeField]
        private AOCInfo.TYPE _type;

        // AOC対象サブタイプ.
		[SerializeField]
        private int _subType;

        // AOC名.
		[SerializeField]
        private string _name = "";

        // バリデート情報格納用文字列（最終的にはハッシュ値）.
		[SerializeField]
        private string _strToValidate = "";

        
        //--------------------------------------
        // プロパティ.
        public string name           { get { return _name; } }
        public uint index            { get { return _index; } }
        public AOCInfo.TYPE type     { get { return _type; } }
        public int subType           { get { return _subType; } }
        public string strToValidate  { get { return _strToValidate; } }


        //--------------------------------------
        // コンストラクタ.
        public AOCInfoData() {}
        /// <summary>
        /// Sets every serialized field. clone passes them back in this same order, so a new field
        /// must be added to both.
        /// </summary>
        public AOCInfoData(string name, uint index, AOCInfo.TYPE type, int subType, string strToValidate)
        {
            this._name = name;
            this._index = index;
            this._type = type;
            this._subType = subType;
            this._strToValidate = strToValidate;
        }


        //--------------------------------------
        // メソッド群.
        
        public AOCInfoData clone()
        {
            return new AOCInfoData(
                    _name,
                    _index,
                    _type,
                    _subType,
                    _strToValidate
                );
        }
    }


    //================
    // AOCInfoDataTable
    //================
    [SerializeField]
    private AOCInfoData[] _aocInfoDatas;


    //--------------------------------------
    // プロパティ.
    public int aocInfoDataCount
    {
        get
        {
            // A missing array counts as zero entries rather than throwing.
            return _aocInfoDatas == null ? 0 : _aocInfoDatas.Length;
        }
    }


    // ----------------------------------------
    // メソッド群
    // ----------------------------------------

    // 保有している AOCInfoData を返却する.
    public AOCInfoData getAOCInfoData(int idx)
    {
        // Returns null when the array is missing or isValidIndex rejects idx, so callers must
        // check the result.
        return (_aocInfoDatas != null && _aocInfoDatas.isValidIndex(idx)) ? _aocInfoDatas[idx] : null;
    }


    // 複製.
    public override AOCInfoDataTable clone()
    {
        // The new table shares no entry objects with this one; the strings are shared, but they
        // are immutable.
        AOCInfoDataTable pRetVal = CreateInstance<AOCInfoDataTable>();
        
        pRetVal._aocInfoDatas = cloneAOCInfoData();

        return pRetVal;
    }


    //-----------------------------
    // 複製.
    private AOCInfoData[] cloneAOCInfoData()
    {
        int count = aocInfoDataCount;
        // With no entries, the copy holds null instead of an empty array; aocInfoDataCount still
        // reports 0 for it.
        if (count <= 0) { return null; }

        AOCInfoData[] pRetVal = new AOCInfoData[count];

        for(int i = 0; i < count; ++i)
        {
            // Reading through getAOCInfoData keeps the bounds rules in one place. A null source
            // slot stays null in the copy at the same index.
            AOCInfoData target = getAOCInfoData(i);
            if (target == null) { continue; }       // 不正なデータが含まれていたのでスルー.

            pRetVal[i] = target.clone();
        }

        return pRetVal;
    }
}
