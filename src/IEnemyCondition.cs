/// <summary>
/// A test on an enemy and its running process that an EnemyTransition checks before it switches
/// the enemy's state (EnemyConditionAnd, EnemyConditionTime, EnemyConditionIsDead...). The
/// EnemyMsmScenarioData classes create them.
/// </summary>
public interface IEnemyCondition
{
	/// <summary>Whether the condition holds now for the enemy running the process.</summary>
	bool isEnable(Enemy enemy, IEnemyProcess process);
}
