/// <summary>
/// 条件式のNOTクラス: holds when the wrapped condition does not.
/// </summary>
public class NPCConditionNot : INPCCondition
{
	//--------------------------------------------------------------------------------
	// 変数
	//--------------------------------------------------------------------------------
	/// <summary> 否定するNPC条件 </summary>
	private INPCCondition _condition;

	//--------------------------------------------------------------------------------
	// 関数
	//--------------------------------------------------------------------------------
	/// <summary> コンストラクタ </summary>
	public NPCConditionNot( INPCCondition condition )
	{
		_condition = condition;
	}

	/// <summary> 条件が成立するならTrue; without a wrapped condition it is false, not true. </summary>
	public bool isEnable( NPC npc )
	{
		if( _condition == null ) {
			return false;
		}
		return !_condition.isEnable( npc );
	}
}
