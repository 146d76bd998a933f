/// <summary>
/// One condition for winning gems after a multi battle (time, bombs put, distance moved...).
/// MultiBattleGemsAcquisitionCondition counts how many of them hold.
/// </summary>
public interface IMultiBattleGemsAcquisitionCondition
{
	/// <summary>Whether the battle's log meets the condition.</summary>
	bool isEnable( BattleLog battleLog );
}
