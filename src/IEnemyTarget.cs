/// <summary>
/// Something an enemy can aim at (a player, a bomb); the enemy moves and turns toward its cell.
/// </summary>
public interface IEnemyTarget
{
	/// <summary>The map cell the target is in.</summary>
	IntVector3 idx { get; }
}
