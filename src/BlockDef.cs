/// <summary>
/// Block definitions that the gimmicks and the unit moves share: what a gimmick block acts on,
/// and what stops a unit besides blocks. The values are bit indexes in Bit32 masks.
/// </summary>
public static class BlockDef
{
	/// <summary>What a gimmick (switch, belt conveyor) acts on.</summary>
	public enum Property
	{
		NON_MOVE,	// ブロック (動かないもの)
		MOVE_ONLY,	// プレイヤー
		MOVE_BOMB,	// ボム
		MOVE_ENEMY,	// 敵
	}

	/// <summary>What else a unit's move checks against.</summary>
	public enum CheckType
	{
		XYBOMB,		// 横方向のボム
	}
}
