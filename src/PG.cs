/// <summary>
/// The game's shared definitions.
/// </summary>
public static class PG
{
	/// <summary>Input definitions.</summary>
	public static class Input
	{
		/// <summary>
		/// The map directions of the stick (up is +z), as bit indexes: the MapDef.DIR values, which
		/// KeepOutArea's entry bits use.
		/// </summary>
		public static class MAP_DIR
		{
			public const int FRONT = (int)MapDef.DIR.AXIS_Z_PLUS;
			public const int RIGHT = (int)MapDef.DIR.AXIS_X_PLUS;
			public const int BACK  = (int)MapDef.DIR.AXIS_Z_MINUS;
			public const int LEFT  = (int)MapDef.DIR.AXIS_X_MINUS;
		}
	}
}
