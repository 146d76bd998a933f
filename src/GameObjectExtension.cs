/*
 * Sets a layer on a game object and, depth first, on every descendant reached through its
 * transform's children; a null object is ignored.
 */
using System;
using UnityEngine;


public static class GameObjectExtension
{
	/// <summary>
	/// Sets the layer recursively.
	/// </summary>
	/// <param name="obj">Object.</param>
	public static void setLayerRecursively( this GameObject obj, int layer )
	{
		if( obj == null )
		{
			return;
		}
		obj.layer	= layer;

		foreach( Transform child in obj.transform )
		{
			if( child == null )
			{
				continue;
			}
			setLayerRecursively( child.gameObject, layer );
		}
	}
}
