using UnityEngine;

/// <summary>
/// Gives an icon sprite out of a loaded resource pack.
/// </summary>
public interface IIconSpriteController
{
	/// <summary>The sprite named assetName in the pack of hdl.</summary>
	Sprite getSprite( IHandle hdl, string assetName );
}
