/// <summary>
/// Gives the order in which the players' slots are shown, sorted by team.
/// </summary>
public interface IGetPlayerIndexTeamSort
{
	PlayerIndexTeamSort playerIndexTeamSort { get; }
}
