using UnityEngine;

/// <summary>
/// Gives a sprite by name out of the pack that its owner has loaded (the map thumbnails).
/// </summary>
public interface ISpriteController
{
	/// <summary>The sprite named assetName.</summary>
	Sprite getSprite( string assetName );
}
