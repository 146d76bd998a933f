//------------------------------------------------------
/// <summary>
/// Item definitions.
/// </summary>
public static class ItemTypedef
{
	/// <summary>
	/// Item kind. The value is the byte kept in save data and the index of the per-kind tables
	/// (ItemEffect, NPC, ItemController pools), 17 kinds from 0 to 16.
	/// </summary>
	public enum TYPE
	{
		INVALID		= 0,
		NONE		= INVALID,	//!< a map cell or table row with no item
		FIRE_UP		= 1,
		FIRE_DOWN	= 2,
		FIRE_FULL	= 3,
		BOMB_UP		= 4,
		BOMB_DOWN	= 5,
		SPEED_UP	= 6,
		SPEED_DOWN	= 7,
		PUNCH		= 8,
		POWER_GLOVE	= 9,
		KICK		= 10,
		REMOTE		= 11,
		PENETRATION	= 12,
		SKULL		= 13,
		ELASTICITY	= 14,
		KEY			= 15,
		CRYSTAL		= 16,
	}
}
