using Steamworks;
using UnityEngine;

/// <summary>
/// Steam管理.
/// Starts the platform API, pumps its callbacks every frame and answers the local user's
/// identity. When the API cannot start the application has to close; that quit waits while
/// AppQuitProhibit is set (start-up until the title logo).
/// </summary>
public class SteamManager : SingletonBaseWithGameObject<SteamManager>
{
	//---------------------------------------------------------
	// 定数
	//---------------------------------------------------------
	/// <summary>
	/// 終了要求の状態.
	/// </summary>
	public enum EAppQuitState
	{
		/// <summary>No quit pending.</summary>
		READY,
		/// <summary>A quit is pending until AppQuitProhibit is cleared.</summary>
		REQUESTED,
		/// <summary>Application.Quit has been called.</summary>
		QUITTING,
	}

	//---------------------------------------------------------
	// フィールド変数
	//---------------------------------------------------------
	private bool _isInitialized = false;
	private bool _appQuitProhibit = true;
	private EAppQuitState _appQuitState = EAppQuitState.READY;

	//---------------------------------------------------------
	// プロパティ
	//---------------------------------------------------------
	/// <summary>
	/// While true a pending quit waits.
	/// </summary>
	public bool AppQuitProhibit
	{
		get { return _appQuitProhibit; }
		set { _appQuitProhibit = value; }
	}

	/// <summary>
	/// 終了要求の状態.
	/// </summary>
	public EAppQuitState AppQuitState
	{
		get { return _appQuitState; }
	}

	//---------------------------------------------------------
	// 関数
	//---------------------------------------------------------
	/// <summary>
	/// 初期化. Starts the API once; on failure a quit is requested.
	/// </summary>
	public void init()
	{
		if (_isInitialized) {
			return;
		}
		_isInitialized = SteamAPI.Init();
		if (!_isInitialized) {
			Debug.LogError("SteamManager: SteamAPI.Init failed");
			_appQuitState = EAppQuitState.REQUESTED;
		}
	}

	/// <summary>
	/// The local user's persona name; empty before init.
	/// </summary>
	public string getPersonaName()
	{
		if (!_isInitialized) {
			return string.Empty;
		}
		return SteamFriends.GetPersonaName();
	}

	/// <summary>
	/// Another user's persona name; empty before init.
	/// </summary>
	public string getFriendPersonaName(CSteamID steamId)
	{
		if (!_isInitialized) {
			return string.Empty;
		}
		return SteamFriends.GetFriendPersonaName(steamId);
	}

	/// <summary>
	/// The local user's id; Nil before init.
	/// </summary>
	public CSteamID getSteamID()
	{
		if (!_isInitialized) {
			return CSteamID.Nil;
		}
		return SteamUser.GetSteamID();
	}

	//---------------------------------------------------------
	private void Update()
	{
		if (_isInitialized) {
			SteamAPI.RunCallbacks();
		}

		if (_appQuitState == EAppQuitState.REQUESTED && !_appQuitProhibit) {
			_appQuitState = EAppQuitState.QUITTING;
			Application.Quit();
		}
	}

	protected override void OnDestroy()
	{
		if (_isInitialized) {
			SteamAPI.Shutdown();
			_isInitialized = false;
		}
		base.OnDestroy();
	}
}
