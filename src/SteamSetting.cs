/// <summary>
/// Names for the PC environment settings kept in SaveDataManager.SystemData
/// (getSteamSettingAt): the slot indices and the values they hold.
/// </summary>
public static class SteamSetting
{
	/// <summary>Slots of the settings (SaveDataManager.STEAM_WORK_INDEX).</summary>
	public static class index
	{
		/// <summary>Warn when the frame rate drops (the slot the option screen keeps it in).</summary>
		public const int ENABLE_LOW_FPS_WARNING = (int)SaveDataManager.STEAM_WORK_INDEX.VSYNC;
	}

	/// <summary>Values of an on/off setting.</summary>
	public static class value
	{
		public const int DISABLE = 0;
	}
}
