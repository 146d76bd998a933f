/*
 * Builds a move process from two bit sets, tags to check for and directions, plus an optional
 * strategy for picking a direction.
 */
using UnityEngine;

public class EnemyProcessMoveData : AbstractEnemyProcessData {
	enum GET_DIR_PROC_TYPE : int {
		NONE,
		GET_TARGET,
	}
	/// <summary>
	/// Defaults to the Map, Player and Enemy tags.
	/// </summary>
	[SerializeField]
	Bit32 _existCheckTargets = new Bit32(new int[]{(int)Tag.Map, (int)Tag.Player, (int)Tag.Enemy});
	[SerializeField]
	Bit32 _dirs = new Bit32();
	[SerializeField]
	GET_DIR_PROC_TYPE _getDirProcType;
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessMove(_existCheckTargets, _dirs, getDirProc());
	}
	/// <summary>
	/// Only GET_TARGET yields a strategy; NONE and any other value give null.
	/// </summary>
	EnemyProcessMove.IGetTargetDir getDirProc() {
		switch (_getDirProcType) {
		case GET_DIR_PROC_TYPE.GET_TARGET:
			return new EnemyProcessMove.GetTargetDir();
		}
		return null;
	}
}
