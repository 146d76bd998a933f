/// <summary>
/// One step of an enemy's AI (idle, move, jump, stun...). An EnemyState runs its process: entry
/// once when the state begins, exec each frame, exit when the state is left; the state's
/// transitions read getStatus to know whether the step is running, has succeeded or failed.
/// The EnemyProcess*Data classes create them.
/// </summary>
public interface IEnemyProcess
{
	/// <summary>Starts the step; false when it cannot run for this enemy.</summary>
	bool entry(Enemy enemy);

	/// <summary>Advances the step by one frame.</summary>
	void exec(Enemy enemy);

	/// <summary>Ends the step, undoing what it changed on the enemy.</summary>
	void exit(Enemy enemy);

	/// <summary>Where the step stands now.</summary>
	EnemyDef.PROCESS_STATUS getStatus(Enemy enemy);
}
