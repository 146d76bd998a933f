/// <summary>
/// Tracks the items a player holds in acquisition order so they can be given up newest first. Items
/// whose position type is MULTI go on a stack in _multiItems. An ANY_ONE item sits in a single
/// slot, and _anyOneIndex records the stack height when it arrived so it keeps its place in that
/// order. _itemInfos holds per-type limits and counts that addItem checks and removals decrement.
/// The order is replayed by applyToPlayer and copyTo and rebuilt from save or equipment data by the
/// addFrom overloads.
/// </summary>
public class PlayerItemBase
{
	public enum POS_TYPE
	{
		MULTI,
		ANY_ONE,
		SKUL,
		MAX
	}

	public struct Info
	{
		public ItemTypedef.TYPE	itemType;
		public POS_TYPE			posType;
		public int		count;
		public int		max;

		public Info(ItemTypedef.TYPE it, POS_TYPE pt, int m)
		{
			itemType	= it;
			posType		= pt;
			max			= m;

			count = 0;
		}
	};

	const int INVALID_INFO_INDEX = -1;
	const int INVALID_ITEMS_INDEX = -1;

	delegate void AddItem(ItemTypedef.TYPE t);
	/// <summary>
	/// Indexed by POS_TYPE. SKUL has no entry; no item info uses that position type.
	/// </summary>
	readonly AddItem[] ADD_ITEM_METHODS;

	Info[]				_itemInfos;
	ItemTypedef.TYPE[]	_multiItems;
	ItemTypedef.TYPE	_anyOne;
	int					_multiIndex;
	/// <summary>
	/// After reset, -1 means no single item was recorded; subAnyOneItem leaves 0 instead.
	/// </summary>
	int					_anyOneIndex = INVALID_ITEMS_INDEX;

	protected Info[] itemInfos { get { return _itemInfos; } }

	public PlayerItemBase()
	{
		ADD_ITEM_METHODS = new AddItem[(int)POS_TYPE.MAX];
		ADD_ITEM_METHODS[(int)POS_TYPE.MULTI] = addMultiItem;
		ADD_ITEM_METHODS[(int)POS_TYPE.ANY_ONE] = addAnyOneItem;
	}

	/// <summary>
	/// Keeps the caller's Info array itself, so counts change in that array. With itemMax of zero
	/// or less no stack is made and _multiItems stays as it was.
	/// </summary>
	public void init(Info[] itemInfos, int itemMax)
	{
		_itemInfos = itemInfos;

		if (itemMax > 0)
		{
			_multiItems = new ItemTypedef.TYPE[itemMax];
		}

		reset();
	}

	public void destroy()
	{
		_multiItems	= null;
		_itemInfos	= null;
		_multiIndex	= 0;
		_anyOne	= ItemTypedef.TYPE.INVALID;
	}

	public void reset()
	{
		if (_multiItems != null)
		{
			for (int i = 0; i < _multiItems.Length; i++)
			{
				_multiItems[i] = ItemTypedef.TYPE.INVALID;
			}
		}

		_multiIndex = 0;
		_anyOne = ItemTypedef.TYPE.INVALID;
		_anyOneIndex = INVALID_ITEMS_INDEX;

		if (_itemInfos != null)
		{
			for (int i = 0; i < _itemInfos.Length; i++)
			{
				_itemInfos[i].count = 0;
			}
		}
	}

	/// <summary>
	/// Types with no Info entry or already at max are ignored; otherwise the posType's method
	/// stores the item and the count rises.
	/// </summary>
	public void addItem(ItemTypedef.TYPE t)
	{
		int index;
		if (!findInfoIndex(t, out index)) return;

		Info info = _itemInfos[index];
		if (info.count >= info.max) return;

		int i = (int)info.posType;
		if (i < 0 || ADD_ITEM_METHODS.Length <= i) return;
		ADD_ITEM_METHODS[i](t);

		_itemInfos[index].count++;
	}

	/// <summary>
	/// Removes the newest item. Adding A (MULTI), B (ANY_ONE) and C (MULTI) gives stack [A, C] with
	/// _anyOneIndex 1. Calls then return C (2 &gt; 1), then B (1 &gt; 1 fails), then A, and INVALID
	/// once the list is empty.
	/// </summary>
	public virtual ItemTypedef.TYPE subItem()
	{
		if (_itemInfos == null) return ItemTypedef.TYPE.INVALID;

		ItemTypedef.TYPE t = ItemTypedef.TYPE.INVALID;
		if (isNextSubMulti())
		{
			t = subMultiItem();
		}
		else
		{
			t = subAnyOneItem();
		}

		int index;
		if (findInfoIndex(t, out index))
		{
			_itemInfos[index].count--;
		}

		return t;
	}

	/// <summary>
	/// Removes one item of the given type wherever it sits; returns false when the type has no Info
	/// or none is held.
	/// </summary>
	public bool subItem(ItemTypedef.TYPE itemType)
	{
		if (_itemInfos == null)
		{
			return false;
		}

		int index = 0;
		if (!findInfoIndex(itemType, out index))
		{
			return false;
		}

		if (_itemInfos[index].count <= 0)
		{
			return false;
		}

		_itemInfos[index].count--;

		// 単一のアイテムが対象の場合
		if (_anyOne == itemType)
		{
			_anyOne = ItemTypedef.TYPE.INVALID;
			_anyOneIndex = INVALID_ITEMS_INDEX;
			return true;
		}

		// 後ろから走査して該当アイテムを取得
		int itemIndex = _multiIndex - 1;
		for (; itemIndex >= 0; itemIndex--)
		{
			if (_multiItems[itemIndex] == itemType)
			{
				break;
			}
		}
		if (itemIndex < 0)
		{
			return true;
		}

		// 参照位置を1つ下げる
		if (_anyOneIndex != INVALID_ITEMS_INDEX && itemIndex < _anyOneIndex)
		{
			_anyOneIndex--;
		}

		// アイテムの破棄位置より後ろにあるアイテムを詰める
		for (int moveIndex = itemIndex; moveIndex < _multiIndex; moveIndex++)
		{
			if (moveIndex == (_multiItems.Length - 1))
				break;
			_multiItems[moveIndex]	= _multiItems[moveIndex + 1];
		}

		// アイテムを破棄
		_multiItems[_multiItems.Length - 1] = ItemTypedef.TYPE.INVALID;
		_multiIndex--;

		return true;
	}

	/// <summary>
	/// Pops in subItem order until a non-SKULL item or INVALID comes out. Each popped skull then
	/// goes back through addItem, which puts it where addItem places new items.
	/// </summary>
	public virtual ItemTypedef.TYPE subItemExcludeSkull()
	{
		if (_itemInfos == null) return ItemTypedef.TYPE.INVALID;
		// ドクロ以外のアイテムが見つかるまで
		ItemTypedef.TYPE t = ItemTypedef.TYPE.INVALID;
		int skullCount = 0;
		do
		{
			if ( isNextSubMulti() )
			{
				t = subMultiItem();
			}
			else
			{
				t = subAnyOneItem();
			}


			int index;
			if ( findInfoIndex( t, out index ) )
			{
				_itemInfos[index].count--;
			}

			if( t != ItemTypedef.TYPE.SKULL )
			{
				break;
			}
			++skullCount;
		} while( t == ItemTypedef.TYPE.SKULL );

		// ドクロだったら戻す
		for( int i = 0; i < skullCount; ++i )
		{
			addItem( ItemTypedef.TYPE.SKULL );
		}

		return t;
	}

	public virtual int getDetachableCount()
	{
		int count = _multiIndex;
		if (_anyOne != ItemTypedef.TYPE.INVALID) count++;

		return count;
	}

	public ItemTypedef.TYPE getNextDetachItemType()
	{
		return isNextSubMulti() ? getLastMultiItemType() : _anyOne;
	}

	/// <summary>
	/// Peeks in subItem's order without removing anything. For i from the stack height down to 0,
	/// it checks stack slot i when i is below the height, then the single item if it was recorded
	/// at i. It returns the first of these that is not SKULL.
	/// </summary>
	public ItemTypedef.TYPE getNextDetachItemTypeExcludeSkull()
	{
		if ( _itemInfos == null ) return ItemTypedef.TYPE.INVALID;

		for( int i = _multiIndex; i >= 0; --i )
		{
			ItemTypedef.TYPE t = ItemTypedef.TYPE.INVALID;
			if ( i < _multiIndex )
			{
				t = _multiItems[i];
				if( t != ItemTypedef.TYPE.SKULL )
				{
					return t;
				}
			}

			if ( i == _anyOneIndex )
			{
				t = _anyOne;
				if( t != ItemTypedef.TYPE.INVALID && t != ItemTypedef.TYPE.SKULL )
				{
					return t;
				}
			}
		}
		return ItemTypedef.TYPE.INVALID;
	}

	/// <summary>
	/// Adds held items to playerStatus in acquisition order, putting the single item before the
	/// stack slot at its recorded height, and stops at the first INVALID slot. Without a stack
	/// array nothing is added.
	/// </summary>
	public void applyToPlayer(Player.Status playerStatus)
	{
		if (playerStatus == null || _multiItems == null) return;

		int index = 0;
		ItemTypedef.TYPE t;
		do
		{
			if (_anyOneIndex == index)
			{
				if (_anyOne != ItemTypedef.TYPE.INVALID)
				{
					playerStatus.addItem(_anyOne, Player.StatusEffectOption.INVALID);
				}
			}

			if (index >= _multiItems.Length) break;
			t = _multiItems[index];
			if (t == ItemTypedef.TYPE.INVALID) break;

			playerStatus.addItem(t, Player.StatusEffectOption.INVALID);

			index++;
		} while (index <= _multiIndex);
	}

	/// <summary>
	/// Clone copies the Info structs by value, so later count changes here do not touch src.
	/// </summary>
	public void copyFrom(PlayerItemBase src)
	{
		if (src == null) return;

		_itemInfos = (Info[])src._itemInfos.Clone();
		_multiItems = (ItemTypedef.TYPE[])src._multiItems.Clone();
		_anyOne = src._anyOne;
		_multiIndex = src._multiIndex;
		_anyOneIndex = src._anyOneIndex;
	}

	/// <summary>
	/// Reads bytes as item types up to the first INVALID; each goes through addItem, so max and
	/// posType limits apply.
	/// </summary>
	public void addFrom(SaveDataManager.StoryData.CharacterData src)
	{
		for (int i = 0; i < src.items.Length; i++)
		{
			ItemTypedef.TYPE type = (ItemTypedef.TYPE)src.items[i];
			if (type == ItemTypedef.TYPE.INVALID)
				break;
			addItem(type);
		}
	}

	/// <summary>
	/// Makes one addItem call per up-item count, one per enabled ability, and one for a REMOTE,
	/// PENETRATION or ELASTICITY bomb type; other bomb types add nothing. The multi-battle overload
	/// maps the same way.
	/// </summary>
	public void addFrom(BossNPCEquipmentItemDataTable.BossNPCEquipmentItemData src)
	{
		if (src == null) { return; }
		for (int i = 0; i < src.speedUpItemCount; ++i)
		{
			addItem(ItemTypedef.TYPE.SPEED_UP);
		}
		for (int i = 0; i < src.fireUpItemCount; ++i)
		{
			addItem(ItemTypedef.TYPE.FIRE_UP);
		}
		for (int i = 0; i < src.bombUpItemCount; ++i)
		{
			addItem(ItemTypedef.TYPE.BOMB_UP);
		}

		if (src.kickable)
		{
			addItem(ItemTypedef.TYPE.KICK);
		}
		if (src.punchable)
		{
			addItem(ItemTypedef.TYPE.PUNCH);
		}
		if (src.throwable)
		{
			addItem(ItemTypedef.TYPE.POWER_GLOVE);
		}
		if (src.fullFire)
		{
			addItem(ItemTypedef.TYPE.FIRE_FULL);
		}
		switch (src.bombType)
		{
		case Bomb.TYPE.REMOTE:
			addItem(ItemTypedef.TYPE.REMOTE);
			break;
		case Bomb.TYPE.PENETRATION:
			addItem(ItemTypedef.TYPE.PENETRATION);
			break;
		case Bomb.TYPE.ELASTICITY:
			addItem(ItemTypedef.TYPE.ELASTICITY);
			break;
		}
	}

	public void addFrom(MultiBattleEquipmentItemDataTable.MultiBattleEquipmentItemData src)
	{
		if (src == null) { return; }
		for (int i = 0; i < src.speedUpItemCount; ++i)
		{
			addItem(ItemTypedef.TYPE.SPEED_UP);
		}
		for (int i = 0; i < src.fireUpItemCount; ++i)
		{
			addItem(ItemTypedef.TYPE.FIRE_UP);
		}
		for (int i = 0; i < src.bombUpItemCount; ++i)
		{
			addItem(ItemTypedef.TYPE.BOMB_UP);
		}

		if (src.kickable)
		{
			addItem(ItemTypedef.TYPE.KICK);
		}
		if (src.punchable)
		{
			addItem(ItemTypedef.TYPE.PUNCH);
		}
		if (src.throwable)
		{
			addItem(ItemTypedef.TYPE.POWER_GLOVE);
		}
		if (src.fullFire)
		{
			addItem(ItemTypedef.TYPE.FIRE_FULL);
		}
		switch (src.bombType)
		{
		case Bomb.TYPE.REMOTE:
			addItem(ItemTypedef.TYPE.REMOTE);
			break;
		case Bomb.TYPE.PENETRATION:
			addItem(ItemTypedef.TYPE.PENETRATION);
			break;
		case Bomb.TYPE.ELASTICITY:
			addItem(ItemTypedef.TYPE.ELASTICITY);
			break;
		}
	}

	/// <summary>
	/// Writes items as bytes in the order applyToPlayer uses, stops when dst.items is full, and
	/// sets the remaining entries to 0.
	/// </summary>
	public void copyTo(ref SaveDataManager.StoryData.CharacterData dst)
	{
		int srcItemsIndex = 0, dstItemsIndex = 0;
		ItemTypedef.TYPE t;
		do
		{
			if (_anyOneIndex == srcItemsIndex)
			{
				if (_anyOne != ItemTypedef.TYPE.INVALID)
				{
					dst.items[dstItemsIndex] = (byte)_anyOne;
					dstItemsIndex++;
				}
			}

			if (srcItemsIndex >= _multiItems.Length) break;
			if (dstItemsIndex >= dst.items.Length) break;

			t = _multiItems[srcItemsIndex];
			if (t == ItemTypedef.TYPE.INVALID) break;

			dst.items[dstItemsIndex] = (byte)t;

			srcItemsIndex++;
			dstItemsIndex++;
		} while (srcItemsIndex <= _multiIndex && dstItemsIndex < dst.items.Length);

		for (; dstItemsIndex < dst.items.Length; dstItemsIndex++)
		{
			dst.items[dstItemsIndex] = 0;
		}
	}

	public int getItemCount(ItemTypedef.TYPE type)
	{
		if (_multiItems == null) return 0;

		int index;
		if (findInfoIndex(type, out index))
		{
			return _itemInfos[index].count;
		}

		return 0;
	}

	/// <summary>
	/// The highest REMOTE, PENETRATION or ELASTICITY item in the stack decides. The single slot is
	/// not checked, and NORMAL is the fallback.
	/// </summary>
	public Bomb.TYPE getBombType()
	{
		if (_multiItems == null) return Bomb.TYPE.NORMAL;

		for (int i = _multiItems.Length - 1; i >= 0; i--)
		{
			ItemTypedef.TYPE t = _multiItems[i];
			if (t == ItemTypedef.TYPE.INVALID) continue;

			switch (t)
			{
			case ItemTypedef.TYPE.ELASTICITY:return Bomb.TYPE.ELASTICITY;
			case ItemTypedef.TYPE.PENETRATION: return Bomb.TYPE.PENETRATION;
			case ItemTypedef.TYPE.REMOTE: return Bomb.TYPE.REMOTE;
			}
		}

		return Bomb.TYPE.NORMAL;
	}

	protected bool findInfoIndex(ItemTypedef.TYPE t, out int index)
	{
		index = INVALID_INFO_INDEX;

		if (_itemInfos == null) return false;

		for (int i = 0; i < _itemInfos.Length; i++)
		{
			Info info = _itemInfos[i];
			if (info.itemType == t)
			{
				index = i;

				return true;
			}
		}

		return false;
	}

	protected void subItemCount(int infoIndex)
	{
		if (_itemInfos == null) return;
		_itemInfos[infoIndex].count--;
	}

	protected void addMultiItem(ItemTypedef.TYPE t)
	{
		if (_multiItems == null || 
			_multiIndex < 0 || 
			_multiItems.Length <= _multiIndex)
				return;

		_multiItems[_multiIndex] = t;
		_multiIndex++;
	}

	/// <summary>
	/// Overwrites any single item already held and records the current stack height as its place.
	/// </summary>
	protected void addAnyOneItem(ItemTypedef.TYPE t)
	{
		_anyOne = t;
		_anyOneIndex = _multiIndex;
	}

	protected ItemTypedef.TYPE subMultiItem()
	{
		if (_multiItems == null) return ItemTypedef.TYPE.INVALID;

		// 配列内のインデックスを指定しているから-1
		int multiIndex = _multiIndex - 1;
		if (multiIndex < 0 || _multiItems.Length <= multiIndex)
			return ItemTypedef.TYPE.INVALID;

		ItemTypedef.TYPE t = _multiItems[multiIndex];
		_multiItems[multiIndex] = ItemTypedef.TYPE.INVALID;
		_multiIndex = multiIndex;

		return t;
	}

	/// <summary>
	/// Sets the index to 0, so the stack is preferred while it holds anything; once the stack is
	/// empty this method runs again and returns INVALID.
	/// </summary>
	protected ItemTypedef.TYPE subAnyOneItem()
	{
		ItemTypedef.TYPE t = _anyOne;
		_anyOne = ItemTypedef.TYPE.INVALID;
		_anyOneIndex = 0;

		return t;
	}

	ItemTypedef.TYPE getLastMultiItemType()
	{
		if (_multiItems == null) return ItemTypedef.TYPE.INVALID;

		// 配列内のインデックスを指定しているから-1
		int multiIndex = _multiIndex - 1;

		return ArrayExtension.isValidIndex(_multiItems, multiIndex) ? _multiItems[multiIndex] : ItemTypedef.TYPE.INVALID;
	}

	/// <summary>
	/// True when the stack has grown past the single item's recorded height, so the top stacked
	/// item is newer. It is also true for an empty stack with index -1, where subMultiItem gives
	/// INVALID.
	/// </summary>
	protected bool isNextSubMulti()
	{
		return _multiIndex > _anyOneIndex;
	}
}
