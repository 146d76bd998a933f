/// <summary>
/// The index that stands for none, e.g. a battle unit without a player.
/// </summary>
public enum InvalidIndex
{
	VALUE = -1,
}
