/// <summary>
/// The game's shared definitions.
/// </summary>
public static class PG
{
	/// <summary>Input definitions.</summary>
	public static class Input
	{
		/// <summary>
		/// The map directions of the stick (up is +z), as Bit8 masks: the bit of each MapDef.DIR
		/// value, which KeepOutArea's entry bits test; directions combine with |.
		/// </summary>
		public static class MAP_DIR
		{
			public const byte FRONT = 1 << (int)MapDef.DIR.AXIS_Z_PLUS;
			public const byte RIGHT = 1 << (int)MapDef.DIR.AXIS_X_PLUS;
			public const byte BACK  = 1 << (int)MapDef.DIR.AXIS_Z_MINUS;
			public const byte LEFT  = 1 << (int)MapDef.DIR.AXIS_X_MINUS;
		}
	}
}
