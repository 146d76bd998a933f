using UnityEngine;

public static class TransformExtension
{
	/// <summary>
	/// Find the child with the specified name recursively.
	/// There is already Transform.Find, but it doesn't support recursive search.
	/// </summary>
	public static Transform FindChildRecursively( this Transform transform, string name )
	{
		// check direct children
		var self			= transform.Find( name );
		if( self != null )
		{
			return self;
		}

		// iteration to children
		foreach( Transform child in transform )
		{
			var ret			= FindChildRecursively( child, name );
			if( ret != null )
			{
				return ret;
			}
		}
		return null;
	}
}
