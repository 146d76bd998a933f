/// <summary>
/// ユーザーデータ管理. Only its UserData type is named by the scripts (as an alias); the user's
/// persistent data itself lives in SaveDataManager.
/// </summary>
public class UserDataManager
{
	/// <summary>
	/// ユーザーデータ.
	/// </summary>
	public class UserData
	{
	}
}
