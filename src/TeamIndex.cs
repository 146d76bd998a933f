/// <summary>
/// Team numbers of a team battle (MoveSceneParam's player team, the TeamInfoTypedef.TEAM_TYPE
/// colours 0 to 6); Num is how many teams there can be.
/// </summary>
public enum TeamIndex
{
	Num = BattleDef.TEAM_MAX,
}
