/*
 * Checks whether a grid position can hold a player. isRidableSpace requires a ridable block
 * directly below the position and then calls isEmptySpace. isEmptySpace scans height cells upward,
 * requiring each to exist and hold no block and no bomb.
 */
using UnityEngine;

/// <summary>
/// NPC用のユーティリティ.
/// </summary>
public static class NPCUtils
{
	public static bool isRidableSpace( Map map, IntVector3 idx, int height )
	{
		// 自身の一つ下が存在するか.
		Map.MapElement elem = map.getMapElement( idx.x, idx.y - 1, idx.z );
		if( elem == null || ! elem.isExistBlock || ! elem.block.ridable ) return false;

		return isEmptySpace( map, idx, height );
	}

	public static bool isEmptySpace( Map map, IntVector3 idx, int height )
	{
		// プレイヤーが通れる高さが用意されているか.
		for( int i = 0; i < height; i++ ){
			Map.MapElement elem = map.getMapElement( idx );
			if( elem == null || elem.isExistBlock || elem.isExistBomb( false ) ) return false;

			idx.y ++;
		}

		return true;
	}
}
