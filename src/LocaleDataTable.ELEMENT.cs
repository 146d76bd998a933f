public partial class LocaleDataTable
{
	/// <summary>
	/// Rows of the league result's score lines: bonuses 1 to 4 and 8, penalties 5 to 7.
	/// </summary>
	public struct ELEMENT
	{
		public const int LR__SCORE_BONUS_1 = (int)LocaleDef.NETRESULT.BONUS_WIN_X_LEAGUE;	// won in the league {name}
		public const int LR__SCORE_BONUS_2 = (int)LocaleDef.NETRESULT.BONUS_DAY_FIRST_WIN;
		public const int LR__SCORE_BONUS_3 = (int)LocaleDef.NETRESULT.BONUS_3_PEAT;
		public const int LR__SCORE_BONUS_4 = (int)LocaleDef.NETRESULT.BONUS_DEFEAT_STRONGER;
		public const int LR__SCORE_BONUS_5 = (int)LocaleDef.NETRESULT.MINUS_LAST_PLACE;
		public const int LR__SCORE_BONUS_6 = (int)LocaleDef.NETRESULT.MINUS_NO_STAR;
		public const int LR__SCORE_BONUS_7 = (int)LocaleDef.NETRESULT.MINUS_LOSE_BY_UPSET;
		public const int LR__SCORE_BONUS_8 = (int)LocaleDef.NETRESULT.BONUS_FOR_FREE;		// {WIN_COUNT} round wins in free play
	}
}
