/// <summary>
/// Gimmick definitions. ATTACH_POSITION values are bit indexes of a gimmick's target bits
/// (AbstractGimmick.targetType): where on a block a gimmick acts.
/// </summary>
public static class GimmickDefine
{
	public enum ATTACH_POSITION
	{
		STANDARD,	// ブロックの上
	}
}
