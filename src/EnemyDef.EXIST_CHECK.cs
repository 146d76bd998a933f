public static partial class EnemyDef
{
	/// <summary>
	/// What a moving enemy checks the next cell for: bit numbers of its exist-check mask, as
	/// EnemyUtils.isEmpty reads them (Tag names the same bits).
	/// </summary>
	public enum EXIST_CHECK : int
	{
		BLOCK = 0,
		ENEMY = 2,
		BOMB = 3,
	}
}
