/*
 * Grand-prix item scatter. spreadItems removes skulls and crystals from the player and records
 * where they go, then a five-state machine places them over later updates. Skulls land together on
 * random empty cells above active blocks. Crystals are thrown one by one from near the player's
 * cell, with the direction rotated each time and a wait between throws. END clears all pending
 * data and returns to INIT.
 */
using UnityEngine;

public class PlayerItemDropGP : AbstractPlayerItemDrop
{
	private const int SKULL_INDEX_BUFFER_SIZE = 4;
	
	private readonly State STATE;
	
	private Map _map;
	private BlockController _block;
	private ItemController _item;
	private PutItemCount _putItemCount = PutItemCount.create();
	/// <summary>
	/// Landing cells for the skulls of the current spread. Unused slots hold INVALID_INDEX.
	/// </summary>
	private IntVector3[] _skullPutIndices = new IntVector3[SKULL_INDEX_BUFFER_SIZE];
	private IntVector3 _putCrystalIndex = MapDef.INVALID_INDEX;
	/// <summary>
	/// MAX stands for no direction. spreadItems replaces it with AXIS_Z_PLUS.
	/// </summary>
	private MapDef.DIR _putCrystalDir = MapDef.DIR.MAX;
	private float _timer;
	/// <summary>
	/// Counts the crystals already thrown in the current spread, against _putItemCount.crystal.
	/// </summary>
	private int _putCrystalCount;
	private FsmSystem _fsm = new FsmSystem();

	protected override Map map{ get{ return _map; } }
	protected override ItemController item{ get{ return _item; } }

	public PlayerItemDropGP()
	{
		// The capacity of 5 matches the five states added below.
		_fsm.init( 5 );
		STATE.INIT = _fsm.add( new FsmState( "init", null, null, null ) );
		STATE.PUT_SKULL = _fsm.add( new FsmState( "putSkull", null, execPutSkull, null ) );
		STATE.WAIT = _fsm.add( new FsmState( "wait", entryWait, execWait, null ) );
		STATE.PUT_CRYSTALS = _fsm.add( new FsmState( "putItems", null, execPutCrystal, null ) );
		STATE.END = _fsm.add( new FsmState( "end", null, execEnd, null ) );
		_fsm.execute();
	}
	
	public override void init( Map map, BlockController block, ItemController item )
	{
		_map = map;
		_block = block;
		_item = item;
	}
	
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

		int skullNum = item.getItemCount( ItemTypedef.TYPE.SKULL );
		int crystalNum = item.getItemCount( ItemTypedef.TYPE.CRYSTAL );
		if( player.isParticipatingGame )
		{
			// A participating player drops half, rounded up: 5 becomes 3 and 4 becomes 2. Other
			// players drop all their crystals.
			crystalNum = ( crystalNum + ( crystalNum % 2 ) ) / 2;
		}

		IntVector3 playerIndex = player.idx;
		
		// スカルは上部に落とす
		int emptyCount = 0;
		// emptyCount stays 0 when there are no skulls, so the skull loop does not run and the
		// shared buffer is left untouched.
		if( skullNum > 0 )
		{
			emptyCount = AbstractPlayerItemDrop.collectEmptyIndicesRandomToBuffer( _map, _block );
		}

		int skullPutNum = 0;
		int skullPutCount = 0;
		// Bounded by both the skull count and the number of empty cells, so skulls that have no
		// cell stay with the player.
		for( int i = 0; i < skullNum && i < emptyCount; i++ )
		{
			if( ! player.subItem( ItemTypedef.TYPE.SKULL ) )
			{
				break;
			}

			_skullPutIndices[skullPutNum] = AbstractPlayerItemDrop.getEmptyIndexFromBuffer( i );
			skullPutNum++;
			skullPutCount++;
		}

		for( int i = skullPutNum; i < _skullPutIndices.Length; i++ )
		{
			_skullPutIndices[i] = MapDef.INVALID_INDEX;
		}

		// クリスタルは吹き出す
		int crsPutCount = 0;
		// Crystals are not tied to cells here. All of them are removed from the player now and
		// thrown later.
		for( int i = 0; i < crystalNum; i++ )
		{
			if( ! player.subItem( ItemTypedef.TYPE.CRYSTAL ) )
			{
				break;
			}
			crsPutCount++;
		}
		
		_putItemCount.skull = skullPutCount;
		_putItemCount.crystal = crsPutCount;
		_putCrystalIndex = playerIndex;
		_putCrystalCount = 0;
		// The first throw follows the player's facing. If no direction can be derived from it,
		// AXIS_Z_PLUS is used.
		_putCrystalDir = MapDef.getDir( player.fixForward );
		if( _putCrystalDir == MapDef.DIR.MAX )
		{
			_putCrystalDir = MapDef.DIR.AXIS_Z_PLUS;
		}

		// Skulls go first, then crystals. If nothing was removed, the machine goes straight to
		// END.
		if( _putItemCount.skull > 0 )
		{
			_fsm.setState( STATE.PUT_SKULL );
		}
		else if( _putItemCount.crystal > 0 )
		{
			_fsm.setState( STATE.PUT_CRYSTALS );
		}
		else
		{
			_fsm.setState( STATE.END );
		}
	}

	/// <summary>
	/// Places all recorded skulls in one execution and clears each slot, then moves to crystals or
	/// to END.
	/// </summary>
	private FsmSystem.ACTION execPutSkull( FsmSystem fsm )
	{
		for( int i = 0; i < _putItemCount.skull; i++ )
		{
			putItem
			(
				_skullPutIndices[i],
				ItemTypedef.TYPE.SKULL
			);
			_skullPutIndices[i] = MapDef.INVALID_INDEX;
		}

		_putItemCount.skull = 0;

		if( _putItemCount.crystal > 0 )
		{
			fsm.setState( STATE.PUT_CRYSTALS );
		}
		else
		{
			fsm.setState( STATE.END );
		}
		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryWait( FsmSystem fsm )
	{
		GPBattleDefData def = DefineManager.getInstance().gpBattleDef;
		// The interval between crystal throws comes from the grand-prix definition data and is
		// re-read on each entry to WAIT.
		_timer = def.spreadItemByDeadInterval;
	}

	private FsmSystem.ACTION execWait( FsmSystem fsm )
	{
		// Counts down by the adapter's frame delta. While time remains it returns END, and once
		// time is up it calls fsm.next() to resume throwing.
		_timer -= TimeAdapter.getInstance().deltaTime;
		if( _timer > 0f )
		{
			return FsmSystem.ACTION.END;
		}

		fsm.next();
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Throws one crystal per entry. Example: 3 crystals starting at AXIS_Z_PLUS are thrown at Z+,
	/// then at Z+ rotated right once, then twice, with WAIT between throws.
	/// </summary>
	private FsmSystem.ACTION execPutCrystal( FsmSystem fsm )
	{
		if( _putCrystalCount < _putItemCount.crystal )
		{
			// The landing cell is recomputed for each throw from the stored player cell, so the
			// current blocks are taken into account.
			IntVector3 idxThrow = calcThrowItemIndex( _putCrystalIndex );
			throwItem
			(
				idxThrow,
				_putCrystalDir,
				ItemTypedef.TYPE.CRYSTAL
			);
			_putCrystalCount++;
			_putCrystalDir = MapDef.rotateRight( _putCrystalDir, 1 );
			
			SoundManager.getInstance().play( SE.PUT_CRYSTAL, -1f );
		}
		
		if( _putCrystalCount < _putItemCount.crystal )
		{
			fsm.setState( STATE.WAIT );
			return FsmSystem.ACTION.END;
		}

		fsm.setState( STATE.END );
		return FsmSystem.ACTION.CONTINUE;
	}

	private FsmSystem.ACTION execEnd( FsmSystem fsm )
	{
		_putItemCount.reset();
		for( int i = 0; i < _skullPutIndices.Length; i++ )
		{
			_skullPutIndices[i] = MapDef.INVALID_INDEX;
		}
		_putCrystalIndex = MapDef.INVALID_INDEX;
		_putCrystalCount = 0;
		fsm.setState( STATE.INIT );
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// The result of put is ignored, so a failed placement just drops that skull.
	/// </summary>
	private void putItem( IntVector3 index, ItemTypedef.TYPE itemType )
	{
		if( index == MapDef.INVALID_INDEX || itemType == ItemTypedef.TYPE.INVALID )
		{
			return;
		}

		int bufNum = -1;
		_item.put
		(
			itemType,
			index,
			out bufNum
		);
	}

	private void throwItem( IntVector3 index, MapDef.DIR dir, ItemTypedef.TYPE itemType )
	{
		if( index == MapDef.INVALID_INDEX || itemType == ItemTypedef.TYPE.INVALID )
		{
			return;
		}
		
		int bufNum = -1;
		// Uses the same lift-and-throw pattern as dropItemExcludeSkull, with stunItemDist as the
		// distance.
		if( ! _item.directLift
		   (
				itemType,
				index,
				out bufNum
		   ) )
		{
			return;
		}

		Item item = _item.getItem( bufNum );
		if( item == null )
		{
			return;
		}

		PlayerDefData playerDef = DefineManager.getInstance().playerDef;
		item.throwItem( MapDef.getVector( dir ), playerDef.stunItemDist );
	}

	/// <summary>
	/// The first loop checks the base cell and the three cells above it, and rebases on the first
	/// one that holds a block. The second loop climbs to the first existing element with no block.
	/// Example: base y=2, block at y=3, free at y=4 gives y=4. If the column is blocked to the top,
	/// the rebased index is returned.
	/// </summary>
	private IntVector3 calcThrowItemIndex( IntVector3 baseIndex )
	{
		if( _map == null )
		{
			return baseIndex;
		}
		
		// 下に ブロックが存在したら、一つ上に移動する
		IntVector3 indexDown = baseIndex;
		for( int i = 0; i < 4; i++, indexDown.y++ )
		{
			Map.MapElement el = _map.getMapElement( indexDown );
			if( el == null || ( ! el.isExistBlock ) )
			{
				continue;
			}
			
			baseIndex = indexDown;
			break;
		}
		
		// 上に一つ上にあって且つ ブロックがなかったら、そこに落とす
		int mapLength = _map.mapLengthY;
		for( IntVector3 indexUp = baseIndex; indexUp.y < mapLength; indexUp.y++ )
		{
			Map.MapElement el = _map.getMapElement( indexUp );
			if( el == null || el.isExistBlock )
			{
				continue;
			}
			
			return indexUp;
		}
		
		return baseIndex;
	}

	private struct State
	{
		public int INIT;
		public int PUT_SKULL;
		public int WAIT;
		public int PUT_CRYSTALS;
		public int END;
	}

	/// <summary>
	/// Items still to place for the current spread. The skull count is zeroed after placement, and
	/// the whole struct is cleared in END.
	/// </summary>
	private struct PutItemCount
	{
		public int skull;
		public int crystal;

		public static PutItemCount create()
		{
			PutItemCount v = new PutItemCount();
			v.reset();
			return v;
		}

		public void reset()
		{
			skull = 0;
			crystal = 0;
		}
	}

	private struct SE
	{
		public const string PUT_CRYSTAL = "SE_btl_cmn_61";
	}
}
