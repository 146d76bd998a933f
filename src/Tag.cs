/// <summary>
/// The kinds of things that can stand in a map cell, as bit numbers of an enemy's exist-check
/// mask (EnemyProcessMoveData): the same bits as EnemyDef.EXIST_CHECK.
/// </summary>
public enum Tag : int
{
	/// <summary>A block of the map.</summary>
	Map = 0,
	Player = 1,
	Enemy = 2,
}
