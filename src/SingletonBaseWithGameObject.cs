using UnityEngine;

//---------------------------------------------------------
/// <summary>
/// Singleton component: the first getInstance makes a GameObject named after T that holds the T
/// component and survives scene loads.
/// </summary>
//---------------------------------------------------------
public abstract class SingletonBaseWithGameObject<T> : MonoBehaviour where T : SingletonBaseWithGameObject<T>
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
	/// Returns the instance, creating its GameObject on the first call (or after the last one was
	/// destroyed).
	/// </summary>
	public static T getInstance()
	{
		if (_instance == null) {
			GameObject go = new GameObject(typeof(T).Name);
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<T>();
		}
		return _instance;
	}

	/// <summary>
	/// True while an instance lives, without creating one.
	/// </summary>
	public static bool isInstanceExists()
	{
		return _instance != null;
	}

	/// <summary>
	/// Lets the instance release what it holds, then destroys its GameObject; the next getInstance
	/// makes a fresh one at once.
	/// </summary>
	public static void reset()
	{
		if (_instance == null) {
			return;
		}
		T inst = _instance;
		inst.resetInternal();
		_instance = null;
		Destroy(inst.gameObject);
	}

	/// <summary>
	/// Releases what the instance holds; called by reset.
	/// </summary>
	protected virtual void resetInternal()
	{
	}

	/// <summary>
	/// Forgets the instance when it is the one destroyed (a reset may already have made a new one).
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (_instance == this) {
			_instance = null;
		}
	}
}
