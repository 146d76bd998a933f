/// <summary>
/// Battle item list whose subItem removes the newest item as the base does, lowering the count
/// through the protected subItemCount.
/// </summary>
public class PlayerItemBattle : PlayerItemBase
{
	public PlayerItemBattle()
	{
	}

	public override ItemTypedef.TYPE subItem()
	{
		if (itemInfos == null) return ItemTypedef.TYPE.INVALID;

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
			subItemCount(index);
		}

		return t;
	}
}
