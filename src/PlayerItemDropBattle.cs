/*
 * Battle-mode item scatter. spreadItems takes detachable items from the player, pairs each with a
 * random empty cell above an active block, and arms a three-state machine. On the next update,
 * PUT_ITEMS places all pending items in one step. END then clears the pending list and returns the
 * machine to INIT.
 */
using UnityEngine;

public class PlayerItemDropBattle : AbstractPlayerItemDrop
{
	protected const int INVALID_BUFFER_INDEX = -1;
	
	/// <summary>
	/// Holds the state ids returned by _fsm.add in the constructor. The id fields are assigned once
	/// there.
	/// </summary>
	private readonly State STATE;
	
	private Map _map;
	private BlockController _block;
	private ItemController _item;
	private int _putItemCount;
	private FsmSystem _fsm = new FsmSystem();
	/// <summary>
	/// Pending drops from the latest spreadItems. Only the first _putItemCount entries are valid,
	/// and the rest are cleared to invalid.
	/// </summary>
	private PutItemPoint[] _tmpPutItemPoints = new PutItemPoint[128];

	protected override Map map{ get{ return _map; } }
	protected override ItemController item{ get{ return _item; } }

	public PlayerItemDropBattle()
	{
		// The capacity of 3 matches the three states added below.
		_fsm.init( 3 );
		STATE.INIT = _fsm.add( new FsmState( "init", null, null, null ) );
		STATE.PUT_ITEMS = _fsm.add( new FsmState( "putItems", null, execPutItems, null ) );
		STATE.END = _fsm.add( new FsmState( "end", null, execEnd, null ) );
		_fsm.execute();
	}

	public override void init( Map map, BlockController block, ItemController item )
	{
		_map = map;
		_block = block;
		_item = item;
	}

	/// <summary>
	/// Forces END, whose handler clears every pending point and sets INIT, so a spread that has not
	/// been placed yet is discarded.
	/// </summary>
	public override void reset()
	{
		_fsm.setState( STATE.END );
		_fsm.execute();
		_fsm.execute();
	}

	public override void update()
	{
		_fsm.execute();
	}

	public override void spreadItems( Player player )
	{
		if( player == null )
		{
			return;
		}
		
		PlayerItemBase item = player.myItem;
		if( item == null )
		{
			return;
		}

		int count = item.getDetachableCount();
		if( count <= 0 )
		{
			return;
		}

		int emptyCount = AbstractPlayerItemDrop.collectEmptyIndicesRandomToBuffer( _map, _block );
		// Example: 5 detachable items and 3 empty cells give 3 drops. The other 2 items stay with
		// the player.
		emptyCount = Mathf.Min( emptyCount, count );
		if( emptyCount <= 0 )
		{
			return;
		}

		ItemTypedef.TYPE type = item.getNextDetachItemType();
		int i = 0;
		// Stops early if no further type is reported or subItem fails, so _putItemCount is the
		// number of items actually removed.
		while( i < emptyCount && type != ItemTypedef.TYPE.INVALID )
		{
			if( ! player.subItem( type ) )
			{
				break;
			}
			_tmpPutItemPoints[i].index = AbstractPlayerItemDrop.getEmptyIndexFromBuffer( i );
			_tmpPutItemPoints[i].itemType = type;

			i++;
			type = item.getNextDetachItemType();
		}

		_putItemCount = i;

		// Clearing the unused tail lets execPutItems stop at the first invalid entry.
		for( int i2 = i; i2 < _tmpPutItemPoints.Length; i2++ )
		{
			_tmpPutItemPoints[i2].index = MapDef.INVALID_INDEX;
			_tmpPutItemPoints[i2].itemType = ItemTypedef.TYPE.INVALID;
		}

		_fsm.setState( STATE.PUT_ITEMS );
	}

	/// <summary>
	/// Places every pending item in a single execution, then calls fsm.next() to leave the state.
	/// </summary>
	private FsmSystem.ACTION execPutItems( FsmSystem fsm )
	{
		for( int i = 0; i < _putItemCount && i < _tmpPutItemPoints.Length; i++ )
		{
			PutItemPoint p = _tmpPutItemPoints[i];
			if( p.index == MapDef.INVALID_INDEX || p.itemType == ItemTypedef.TYPE.INVALID )
			{
				break;
			}
			putItem( p.index, p.itemType );
		}
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	private FsmSystem.ACTION execEnd( FsmSystem fsm )
	{
		for( int i = 0; i < _tmpPutItemPoints.Length; i++ )
		{
			_tmpPutItemPoints[i].index = MapDef.INVALID_INDEX;
			_tmpPutItemPoints[i].itemType = ItemTypedef.TYPE.INVALID;
		}
		
		_putItemCount = 0;
		fsm.setState( STATE.INIT );
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// Returns false only when there is no item controller. A failed put still returns true.
	/// </summary>
	private bool putItem( IntVector3 index, ItemTypedef.TYPE itemType )
	{
		if( _item == null )
		{
			return false;
		}

		int bufNum = INVALID_BUFFER_INDEX;
		if( ! _item.put( itemType, index, out bufNum ) )
		{
			return true;
		}

		return true;
	}

	private struct State
	{
		public int INIT;
		public int PUT_ITEMS;
		public int END;
	}

	protected struct PutItemPoint
	{
		public IntVector3 index;
		public ItemTypedef.TYPE itemType;

		public bool isValid()
		{
			return index != MapDef.INVALID_INDEX && itemType != ItemTypedef.TYPE.INVALID;
		}
	}
}
