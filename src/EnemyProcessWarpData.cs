/*
 * Builds a warp process for the given enemy from a distance and times before and after the warp.
 */
using UnityEngine;

public class EnemyProcessWarpData : AbstractEnemyProcessData {
	[SerializeField]
	int _distance;
	[SerializeField]
	float _preWarpTime;
	[SerializeField]
	float _postWarpTime;
	public override IEnemyProcess createProcess(Enemy enemy) {
		return new EnemyProcessWarp(enemy, _distance, _preWarpTime, _postWarpTime);
	}
}
