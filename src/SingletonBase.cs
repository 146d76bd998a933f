//---------------------------------------------------------
/// <summary>
/// Plain singleton: the first getInstance creates the one T, reset drops it.
/// </summary>
//---------------------------------------------------------
public abstract class SingletonBase<T> where T : SingletonBase<T>, new()
{
	//---------------------------------------------------------
	// フィールド変数
	//---------------------------------------------------------
	private static T _instance = null;

	//---------------------------------------------------------
	// プロパティ
	//---------------------------------------------------------
	/// <summary>
	/// The one instance, created on first use.
	/// </summary>
	public static T instance
	{
		get { return getInstance(); }
	}

	//---------------------------------------------------------
	// 関数
	//---------------------------------------------------------
	/// <summary>
	/// Returns the instance, creating it on the first call.
	/// </summary>
	public static T getInstance()
	{
		if (_instance == null) {
			_instance = new T();
		}
		return _instance;
	}

	/// <summary>
	/// Lets the instance release what it holds, then forgets it; the next getInstance makes a
	/// fresh one.
	/// </summary>
	public static void reset()
	{
		if (_instance == null) {
			return;
		}
		T inst = _instance;
		inst.resetInternal();
		_instance = null;
	}

	/// <summary>
	/// Releases what the instance holds; called by reset.
	/// </summary>
	protected virtual void resetInternal()
	{
	}
}
