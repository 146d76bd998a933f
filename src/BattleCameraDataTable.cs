/*
 * Stores per-name camera settings from serialized data and offers lookup by index or by name.
 * initTable builds a name-to-entry dictionary from the array. findByName and isExistByName see
 * entries only after that has run, and return null or false before it or after destroyTable. clone
 * copies the array entry by entry but not the dictionary, so a cloned table needs its own
 * initTable call before name lookups work.
 */
using System.Collections.Generic;
using UnityEngine;


// バトルカメラエクセルデータのテーブル.
public class BattleCameraDataTable : AbstractExcelData<BattleCameraDataTable>
{
    //================
    // BattleCameraData
	// カメラの性格設定
    //================
	[System.Serializable]
	public class BattleCameraData
	{
        //-------------------------
        // COMMON
		[SerializeField]
		private string _name = string.Empty;

		/// <summary>
		/// Each field is serialized by Unity and exposed read-only below. Within this class, only
		/// the constructor assigns them.
		/// </summary>
		[SerializeField]
		private Vector3 _lookAtOffset = Vector3.zero;

		[SerializeField]
		private float _lookAtLerpBySec;
        
		[SerializeField]
		private float _approachWaitSec;
        
		[SerializeField]
		private float _startMoveSinSpd;
        
		[SerializeField]
		private float _approachLerpBySec;
        
		[SerializeField]
		private float _leaveLerpBySec;
        
		[SerializeField]
		private float _forwardLerpBySec;
        
		[SerializeField]
		private float _approachLimitLength;	//近づくことのできる最短距離
        
		[SerializeField]
		private float _leaveLimitLength;	//離れることのできる最短距離
        
		[SerializeField]
		private float _leaveFarLimitLength;	//離れることのできる<もっと>最短距離 (折れるやつだけ)
        
		[SerializeField]
		private float _startLookAtLength;	// 滑り開始の向きの長さ
        
		[SerializeField]
		private float _inViewMarginTop;

		[SerializeField]
		private float _inViewMarginBot;

		[SerializeField]
		private float _inViewMarginRight;

		[SerializeField]
		private float _inViewMarginLeft;

		[SerializeField]
		private Vector3	_rotation = Vector3.zero;			// スライダーの角度＋カメラを折る角度

		[SerializeField]
		private float _interpolationTimeFromDemoCamera;

		[SerializeField]
		private float _fov;

		[SerializeField]
		private float _fovLerpBySec;

		[SerializeField]
		private float _nearClip;

		[SerializeField]
		private float _nearClipLerpBySec;

		[SerializeField]
		private float _farClip;

		[SerializeField]
		private float _farClipLerpBySec;

        /// <summary>
        /// These are getters only, so an entry cannot be edited after construction; changing a
        /// setting means building a new entry or editing the serialized data.
        /// </summary>
        public string name                      { get { return _name; } }
        public Vector3 lookAtOffset             { get { return _lookAtOffset; } }
        public float lookAtLerpBySec            { get { return _lookAtLerpBySec; } }
        public float approachWaitSec            { get { return _approachWaitSec; } }
        public float startMoveSinSpd            { get { return _startMoveSinSpd; } }
        public float approachLerpBySec          { get { return _approachLerpBySec; } }
        public float leaveLerpBySec             { get { return _leaveLerpBySec; } }
        public float forwardLerpBySec           { get { return _forwardLerpBySec; } }
        public float approachLimitLength        { get { return _approachLimitLength; } }
        public float leaveLimitLength           { get { return _leaveLimitLength; } }
        public float leaveFarLimitLength        { get { return _leaveFarLimitLength; } }
        public float startLookAtLength          { get { return _startLookAtLength; } }
        public float inViewMarginTop            { get { return _inViewMarginTop; } }
        public float inViewMarginBot            { get { return _inViewMarginBot; } }
        public float inViewMarginRight          { get { return _inViewMarginRight; } }
        public float inViewMarginLeft           { get { return _inViewMarginLeft; } }
        public Vector3 rotation                 { get { return _rotation; } }
        public float interpolationTimeFromDemoCamera         { get { return _interpolationTimeFromDemoCamera; } }
        public float fov                        { get { return _fov; } }
        public float fovLerpBySec               { get { return _fovLerpBySec; } }
        public float nearClip                   { get { return _nearClip; } }
        public float nearClipLerpBySec          { get { return _nearClipLerpBySec; } }
        public float farClip                    { get { return _farClip; } }
        public float farClipLerpBySec           { get { return _farClipLerpBySec; } }

		/// <summary>
		/// Leaves every field at its initializer: an empty name, zero vectors and zero floats.
		/// </summary>
		public BattleCameraData(){}

         /// <summary>
         /// Takes all 24 settings by position. Most are floats, so swapping two arguments compiles
         /// without error. clone calls it in field order, so any new field must go into the
         /// parameter list, the assignments and clone together.
         /// </summary>
         public BattleCameraData(
             string name,
			 Vector3 lookAtOffset,
             float lookAtLerpBySec,
             float approachWaitSec,
             float startMoveSinSpd,
             float approachLerpBySec,
             float leaveLerpBySec,
             float forwardLerpBySec,
             float approachLimitLength,
             float leaveLimitLength,
             float leaveFarLimitLength,
             float startLookAtLength,
             float inViewMarginTop,
             float inViewMarginBot,
             float inViewMarginRight,
             float inViewMarginLeft,
             Vector3 rotation,
             float interpolationTimeFromDemoCamera,
             float fov,
             float fovLerpBySec,
             float nearClip,
             float nearClipLerpBySec,
             float farClip,
             float farClipLerpBySec
        )
        {
            // These are plain copies: no value is checked or clamped, so zero or negative times
            // and distances pass through as given.
            _name = name;
            _lookAtOffset = lookAtOffset;
            _lookAtLerpBySec = lookAtLerpBySec;
            _approachWaitSec = approachWaitSec;
            _startMoveSinSpd = startMoveSinSpd;
            _approachLerpBySec = approachLerpBySec;
            _leaveLerpBySec = leaveLerpBySec;
            _forwardLerpBySec = forwardLerpBySec;
            _approachLimitLength = approachLimitLength;
            _leaveLimitLength = leaveLimitLength;
            _leaveFarLimitLength = leaveFarLimitLength;
            _startLookAtLength = startLookAtLength;
            _inViewMarginTop = inViewMarginTop;
            _inViewMarginBot = inViewMarginBot;
            _inViewMarginRight = inViewMarginRight;
            _inViewMarginLeft = inViewMarginLeft;
            _rotation = rotation;
            _interpolationTimeFromDemoCamera = interpolationTimeFromDemoCamera;
            _fov = fov;
            _fovLerpBySec = fovLerpBySec;
            _nearClip = nearClip;
            _nearClipLerpBySec = nearClipLerpBySec;
            _farClip = farClip;
            _farClipLerpBySec = farClipLerpBySec;
        }

        /// <summary>
        /// Vector3 is a struct and string is immutable, so the copy shares no mutable state with
        /// this entry.
        /// </summary>
        public BattleCameraData clone()
        {
            return new BattleCameraData(
                _name,
                _lookAtOffset,
                _lookAtLerpBySec,
                _approachWaitSec,
                _startMoveSinSpd,
                _approachLerpBySec,
                _leaveLerpBySec,
                _forwardLerpBySec,
                _approachLimitLength,
                _leaveLimitLength,
                _leaveFarLimitLength,
                _startLookAtLength,
                _inViewMarginTop,
                _inViewMarginBot,
                _inViewMarginRight,
                _inViewMarginLeft,
                _rotation,
                _interpolationTimeFromDemoCamera,
                _fov,
                _fovLerpBySec,
                _nearClip,
                _nearClipLerpBySec,
                _farClip,
                _farClipLerpBySec
            );
        }
    }


    //================
    // BattleCameraDataTable
    //================
	[SerializeField]
    private BattleCameraData[] _battleCameraDatas;	// バトルカメラエクセルデータ群

	/// <summary>
	/// Name index built by initTable. Unity does not serialize it, and it is null until initTable
	/// runs and again after destroyTable.
	/// </summary>
	private Dictionary<string, BattleCameraData> _nameToDataTbl;


    //--------------------------------------
    // プロパティ.
    public int battleCameraDataCount
	{ 
		get
		{
    		// A null array reads as 0, so loops bounded by this count do nothing.
    		return _battleCameraDatas == null ? 0 : _battleCameraDatas.Length;
		}
	}

    //--------------------------------------
    // メソッド群.

    // テーブル生成.
    public bool initTable()
    {
        // There is only one build step, so the result is initNameToDataTbl's: false when the entry
        // array is missing.
        bool isSucceeded = true;

        if (!initNameToDataTbl())	{ isSucceeded = false; }

        return isSucceeded;
    }

    // テーブル破棄.
    public void destroyTable()
    {
		// Only the dictionary is released. The entry array stays, so initTable can rebuild the
		// index later.
		if (_nameToDataTbl != null)
		{
			_nameToDataTbl.Clear();
			_nameToDataTbl = null;
		}
    }

    // _battleCameraDatasのゲッター.
    public BattleCameraData getBattleCameraData(int idx)
    {
        // Out-of-range input or a missing array yields null instead of an exception.
        if (_battleCameraDatas == null || !_battleCameraDatas.isValidIndex(idx)) { return null; }
        return _battleCameraDatas[idx];
    }

    //--------------------------------------
    // メソッド群.
    public override BattleCameraDataTable clone()
    {
        // The clone gets copied entries but no name index; call initTable on it before findByName.
        BattleCameraDataTable retVal = CreateInstance<BattleCameraDataTable>();
        
        retVal._battleCameraDatas = cloneBattleCameraData();

        return retVal;
    }

	// 指定した名前の情報を取得.
	public BattleCameraData findByName(string name)
	{
		// Null or empty names are rejected here, matching initNameToDataTbl, which never indexes
		// them.
		if (string.IsNullOrEmpty(name)) { return null; }

		string nameToDataTblKey = createNameToDataTblKey(name);

		BattleCameraData retVal = null;
		// Returns null both for an unknown name and for a table whose index was never built, so
		// callers cannot tell these cases apart.
		if (_nameToDataTbl == null || !_nameToDataTbl.TryGetValue(nameToDataTblKey, out retVal))	{ return null; }
        return retVal;
	}

	// 指定した名前の情報があるか？.
	public bool isExistByName
	(
		string name
	)
	{
		// An empty name is never a key, so the answer is false without touching the index.
		if (string.IsNullOrEmpty(name)) { return false; }

		string nameToDataTblKey = createNameToDataTblKey(name);

		// Same key rules as findByName, and null entries are never indexed, so true here means
		// findByName returns a non-null entry.
		return _nameToDataTbl != null && _nameToDataTbl.ContainsKey(nameToDataTblKey);
	}

    // 複製.
    private BattleCameraData[] cloneBattleCameraData()
    {
        int count = battleCameraDataCount;
        // With no entries, the clone gets a null array rather than an empty one.
        if (count <= 0) { return null; }

        BattleCameraData[] pRetVal = new BattleCameraData[count];

        for(int i = 0; i < count; ++i)
        {
            // A null source slot stays null at the same index, keeping indices aligned with the
            // source.
            BattleCameraData target = getBattleCameraData(i);
            if (target == null) { continue; }       // 不正なデータが含まれていたのでスルー.

            pRetVal[i] = target.clone();
        }

        return pRetVal;
    }

	// 名前でバトルカメラ情報を検索するためのテーブル生成
	private bool initNameToDataTbl()
	{
        // 生成可能条件を満たしていない.
		if (_battleCameraDatas == null) { return false; }

		// Clearing the reused dictionary on a second initTable call drops stale names before
		// refilling.
		if (_nameToDataTbl == null)	{ _nameToDataTbl = new Dictionary<string, BattleCameraData>(); }
		else { _nameToDataTbl.Clear(); }

		// データの数だけ生成を試みる.
        for (int i = 0; i < battleCameraDataCount; ++i)
        {
            // Reads through getBattleCameraData, so the same null and bounds rules as public
            // access apply.
            BattleCameraData targetData = getBattleCameraData(i);
            if (targetData == null) { continue; }

            string nameToDataTblKey = createNameToDataTblKey(targetData.name);
            if (string.IsNullOrEmpty(nameToDataTblKey)) { continue; }
            // When two entries share a name, the first in array order wins and later ones are
            // reachable only by index. For example, if entries 0 and 3 are both named "A", then
            // "A" maps to entry 0.
            if (_nameToDataTbl.ContainsKey(nameToDataTblKey)) { continue; }

			_nameToDataTbl.Add(nameToDataTblKey, targetData);
        }

		// Returns true even when nothing was indexed, such as for an empty array or when every
		// name is empty.
		return true;
	}

	// キーの生成.
	private string createNameToDataTblKey(string name)
	{
		// Keys are the names unchanged; an empty name becomes null so callers can skip it with one
		// check.
		if (string.IsNullOrEmpty(name)) { return null; }
		return name;
	}
}
