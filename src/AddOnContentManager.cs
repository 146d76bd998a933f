using System.Collections.Generic;
using Steamworks;

/// <summary>
/// 追加コンテンツ管理.
/// Add-on content rights come from the platform: init lists the application's DLCs in the
/// platform's order, and a right at an add-on index is held only when that DLC is installed for
/// the user.
/// </summary>
public class AddOnContentManager : SingletonBase<AddOnContentManager>
{
	//---------------------------------------------------------
	// 定数
	//---------------------------------------------------------
	private const int DLC_NAME_BUFFER_SIZE = 128;

	//---------------------------------------------------------
	// フィールド変数
	//---------------------------------------------------------
	/// <summary>
	/// The DLC app ids, indexed by add-on index.
	/// </summary>
	private List<AppId_t> _dlcAppIds = new List<AppId_t>();

	//---------------------------------------------------------
	// 関数
	//---------------------------------------------------------
	/// <summary>
	/// 初期化. Reads the DLC list from the platform (starting the platform API first if it is not
	/// running yet).
	/// </summary>
	public void init()
	{
		SingletonBaseWithGameObject<SteamManager>.getInstance().init();
		_dlcAppIds.Clear();
		int count = SteamApps.GetDLCCount();
		for (int i = 0; i < count; ++i) {
			AppId_t appId;
			bool isAvailable;
			string name;
			if (SteamApps.BGetDLCDataByIndex(i, out appId, out isAvailable, out name, DLC_NAME_BUFFER_SIZE)) {
				_dlcAppIds.Add(appId);
			}
		}
	}

	/// <summary>
	/// キャラクターの権利を所持しているか.
	/// True only when the DLC at aocIndex is installed; an unknown index or an empty validation
	/// string holds no right.
	/// </summary>
	public bool isExistsCharacterRight(int aocIndex, string strToValidate)
	{
		if (string.IsNullOrEmpty(strToValidate)) {
			return false;
		}
		if (aocIndex < 0 || aocIndex >= _dlcAppIds.Count) {
			return false;
		}
		return SteamApps.BIsDlcInstalled(_dlcAppIds[aocIndex]);
	}

	//---------------------------------------------------------
	protected override void resetInternal()
	{
		_dlcAppIds.Clear();
	}
}
