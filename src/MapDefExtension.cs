/// <summary>
/// MapDef's direction helpers as methods of the direction (the gimmick blocks call them so).
/// </summary>
public static class MapDefExtension
{
	/// <summary>The opposite direction (MapDef.getInv).</summary>
	public static MapDef.DIR getInv( this MapDef.DIR dir )
	{
		return MapDef.getInv( dir );
	}

	/// <summary>The unit grid vector of the direction (MapDef.getVector); zero for MAX.</summary>
	public static IntVector3 getVector( this MapDef.DIR dir )
	{
		return MapDef.getVector( dir );
	}
}
