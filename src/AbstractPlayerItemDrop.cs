/*
 * Base class for the per-mode handlers that scatter a dead or stunned player's items, plus two
 * drop routines shared by every mode. dropSkull takes one skull from the player and hands it to
 * the item controller at the player's cell and facing. dropItemExcludeSkull finds the first open
 * cell at or above the player, removes one non-skull item from the player, lifts it there and
 * throws it in a random direction. Subclasses supply map and item and pick landing cells by
 * calling collectEmptyIndicesRandomToBuffer, then getEmptyIndexFromBuffer. The buffer is static
 * and shared by all instances, so a caller must read its results before any other collect call.
 */
using UnityEngine;

public abstract class AbstractPlayerItemDrop
{
	/// <summary>
	/// Capacity comes from the map's largest x and z extent; the collect loop also stops when the
	/// buffer is full.
	/// </summary>
	private static readonly int EMPTY_INDEX_BUFFER_SIZE = MapDef.MAX_SIZE.x * MapDef.MAX_SIZE.z * 4;
	private static IntVector3[] _tmpEmptyIndices = new IntVector3[EMPTY_INDEX_BUFFER_SIZE];

	protected abstract Map map{ get; }
	protected abstract ItemController item{ get; }

	public abstract void init( Map map, BlockController block, ItemController item );
	public abstract void reset();
	public abstract void update();
	public abstract void spreadItems( Player player );

	public bool dropSkull( Player player )
	{
		ItemController ic = item;
		if( player == null || ic == null )
		{
			return false;
		}

		PlayerItemBase playerItem = player.myItem;
		if( playerItem == null )
		{
			return false;
		}

		int skullCount = playerItem.getItemCount( ItemTypedef.TYPE.SKULL );
		// The count is checked first so subItem only runs when a skull exists. If subItem fails,
		// nothing is dropped.
		if( skullCount <= 0 || ! player.subItem( ItemTypedef.TYPE.SKULL ) )
		{
			return false;
		}

		return ic.dropSkull( player.idx, player.fixForward );
	}

	public void dropItemExcludeSkull( Player player )
	{
		ItemController ic = item;
		if( player == null || ic == null )
		{
			return;
		}
		
		IntVector3 dropItemIndex = MapDef.INVALID_INDEX;
		// The landing cell is found before anything is taken from the player, so a player with no
		// open cell above loses nothing.
		if( !correctDropItemByStunIndex( player.idx, out dropItemIndex ) )
		{
			return;
		}

		PlayerItemBase playerItem = player.myItem;
		if( playerItem == null )
		{
			return;
		}
		
		ItemTypedef.TYPE dropItemType = playerItem.getNextDetachItemTypeExcludeSkull();
		if( dropItemType == ItemTypedef.TYPE.INVALID )
		{
			return;
		}
		
		if( !player.subItem( dropItemType ) )
		{
			return;
		}

		int index = -1;
		if( !ic.directLift( dropItemType, dropItemIndex, out index ) )
		{
			return;
		}

		Item droppedItem = ic.getItem( index );
		PlayerDefData def = DefineManager.getInstance().playerDef;
		// Picks one of MapDef.DIRS at random as the throw direction.
		MapDef.DIR dir = MapDef.DIRS[ RandomManager.getInstance().range( 0, MapDef.DIRS.Length ) ];
		droppedItem.throwItem( MapDef.getVector( dir ), def.stunItemDist );
	}

	protected static int collectEmptyIndicesRandomToBuffer( Map map, BlockController block )
	{
		if( map == null || block == null )
		{
			return 0;
		}
		
		int emptyIndex = 0;
		Block[] blocks = block.objRidableBlocks;
		int blockCount = block.objRidableBlockCount;
		// Clamps the reported count to the array length, so a count larger than the array cannot
		// index past it.
		blockCount = ( blockCount < blocks.Length ) ? blockCount : blocks.Length;
		for( int iBlock = 0; iBlock < blockCount && emptyIndex < _tmpEmptyIndices.Length; iBlock++ )
		{
			Block blk = blocks[iBlock];
			if( blk == null || ( ! blk.isActive ) )
			{
				continue;
			}
			
			for( int iIndex = 0; iIndex < blk.indexCount; iIndex++ )
			{
				IntVector3 blockIndex = blk.getContainIndex( iIndex );
				if( blockIndex == MapDef.INVALID_INDEX )
				{
					continue;
				}
				
				// The candidate is the cell one above each cell the block contains. It is kept
				// only if MapUtility.isEmpty accepts it.
				blockIndex.y += 1;
				if( ! MapUtility.isEmpty( map, blockIndex, 2 ) )
				{
					continue;
				}
				
				_tmpEmptyIndices[emptyIndex] = blockIndex;
				emptyIndex++;
			}
		}
		
		RandomManager rm = RandomManager.getInstance();
		// Swaps each slot with a randomly chosen filled slot, so callers reading from slot 0
		// upward get the cells in random order.
		for( int i = 0; i < emptyIndex; i++ )
		{
			int idxTgt = rm.range( 0, emptyIndex );
			IntVector3 tmp = _tmpEmptyIndices[i];
			_tmpEmptyIndices[i] = _tmpEmptyIndices[idxTgt];
			_tmpEmptyIndices[idxTgt] = tmp;
		}
		
		return emptyIndex;
	}

	protected static IntVector3 getEmptyIndexFromBuffer( int emptyIndex )
	{
		// Checks array bounds only, not the last collected count. Callers keep the index below the
		// count that collect returned.
		if( !_tmpEmptyIndices.isValidIndex( emptyIndex ) )
		{
			return MapDef.INVALID_INDEX;
		}
		return _tmpEmptyIndices[emptyIndex];
	}

	/// <summary>
	/// Walks up the player's column to the first map element that exists and holds no block. Null
	/// elements are skipped. Returns false if the column is blocked up to mapLengthY.
	/// </summary>
	private bool correctDropItemByStunIndex( IntVector3 playerIndex, out IntVector3 dropItemIndex )
	{
		dropItemIndex = MapDef.INVALID_INDEX;
		
		Map map = this.map;
		if( map == null )
		{
			return false;
		}
		
		int mapLengthY = map.mapLengthY;
		for( IntVector3 index = playerIndex; index.y < mapLengthY; index.y++ )
		{
			Map.MapElement el = map.getMapElement( index );
			if( el == null || el.isExistBlock )
			{
				continue;
			}
			
			dropItemIndex = index;
			return true;
		}

		return false;
	}
}
