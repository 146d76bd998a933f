using UnityEngine;

/// <summary>
/// Map conversions as methods of a grid index or vector (the gimmick blocks call them so).
/// </summary>
public static class IntVector3Extension
{
	/// <summary>The world position of a map index (MapUtility.indexToPos).</summary>
	public static Vector3 indexToPos( this IntVector3 index )
	{
		return MapUtility.indexToPos( index );
	}

	/// <summary>The direction of a unit grid vector (MapDef.getDir); MAX when it is none.</summary>
	public static MapDef.DIR getDir( this IntVector3 vec )
	{
		return MapDef.getDir( vec );
	}
}
