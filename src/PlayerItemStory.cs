/// <summary>
/// Story item list that gives nothing up: the untyped removals return INVALID and the detachable
/// count is 0.
/// </summary>
public class PlayerItemStory : PlayerItemBase
{
	public PlayerItemStory()
	{
	}

	public override ItemTypedef.TYPE subItem()
	{
		return ItemTypedef.TYPE.INVALID;
	}

	public override ItemTypedef.TYPE subItemExcludeSkull()
	{
		return ItemTypedef.TYPE.INVALID;
	}

	public override int getDetachableCount()
	{
		return 0;
	}
}
