//------------------------------------------------------
// Definitions of the last played game mode.
namespace GamePlayInfoDef
{
	/// <summary>
	/// Game mode; save data keeps it as one flag (false standard, true grand prix).
	/// </summary>
	public enum GAME_MODE
	{
		INVALID		= -1,
		STANDARD	= 0,
		GRAND_PRIX	= 1,
	}
}
