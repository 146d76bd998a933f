/// <summary>
/// A condition on an NPC's situation that its AI processes and desires check before they act.
/// The conditions themselves are in INPCCondition.cs (NPCConditionAnd, NPCConditionOr...) and
/// NPCConditionNot.cs.
/// </summary>
public interface INPCCondition
{
	/// <summary>Whether the condition holds for the NPC now.</summary>
	bool isEnable( NPC npc );
}
