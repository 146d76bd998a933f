/// <summary>
/// Block resource definitions: the flags of a block resource's mapResFlgs.
/// </summary>
public static class BlockResourceData
{
	/// <summary>
	/// Bit positions in mapResFlgs, after MapResourceData.MAP_RES_FLG (bit 0 is IS_VISIBLE).
	/// </summary>
	public enum ResourceFlag : uint
	{
		ACTIVE_START_UP = 1,	// 開始時からプレハブを使う
	}
}
