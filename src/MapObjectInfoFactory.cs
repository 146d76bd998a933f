/// <summary>
/// MapObjectInfo のクラスファクトリー
/// </summary>
public class MapObjectInfoFactory
{
    // 生成デリゲート
	public delegate EditorMapController.AbstractMapObjectInfo CreateDelegate(IntVector3 index, MapDef.DIR dir);
    public delegate void DestroyDelegate(EditorMapController.AbstractMapObjectInfo mapObjectInfo);
	/// <summary>
	/// One slot per callId holding the create and destroy handlers; an unregistered slot keeps both
	/// null.
	/// </summary>
	private struct DelegateData
	{
		public CreateDelegate createFunc;
		public DestroyDelegate destroyFunc;
	}
	private DelegateData[] _delegates;

	/// <summary>
	/// 作成する配列を確保する
	/// </summary>
    /// <param name="funcCount">Func count.</param>
	public void init(int funcCount)
	{
		// Calling init again replaces the array and drops all earlier registrations; before init
		// every other method returns without effect.
		_delegates = new DelegateData[funcCount];
		for (int i = 0; i < _delegates.Length; ++i)
		{
			_delegates[i].createFunc = null;
			_delegates[i].destroyFunc = null;
		}
	}
    
	/// <summary>
	/// オブジェクト情報作成関数を呼び出す
    /// 関数から作成したオブジェクトを返す。
	/// </summary>
    public EditorMapController.AbstractMapObjectInfo create(int callId, IntVector3 index, MapDef.DIR dir)
	{
		// A missing array, a callId outside 0 to funcCount-1 or an empty slot yields null instead
		// of an exception.
		if (_delegates == null)
			return null;

		if (_delegates.Length <= callId)
			return null;

		if (0 > callId)
			return null;

        CreateDelegate func = _delegates[callId].createFunc;
		if (func == null)
			return null;

		return func(index, dir);
	}
    
	/// <summary>
	/// オブジェクト情報削除関数を呼び出す
	/// </summary>
	public void destroy(int callId, EditorMapController.AbstractMapObjectInfo mapObjectInfo)
	{
		if (_delegates == null)
			return;

		if (_delegates.Length <= callId)
			return;

		if (0 > callId)
			return;

		// Same guards as create; destroy on an empty or out-of-range slot does nothing.
		DestroyDelegate func = _delegates[callId].destroyFunc;
		if (func == null)
			return;

		func(mapObjectInfo);
	}
    
    /// <summary>
    /// オブジェクト情報のデリゲートを登録する
    /// </summary>
    public void registerFunc(int callId, CreateDelegate createFunc, DestroyDelegate destroyFunc)
    {
        if (_delegates == null)
            return;

        if (_delegates.Length <= callId)
            return;

        if (0 > callId)
            return;

		// Registering the same callId again overwrites both handlers; out-of-range ids are ignored
		// silently, and either handler may be null.
		_delegates[callId].createFunc = createFunc;
		_delegates[callId].destroyFunc = destroyFunc;
    }
}
