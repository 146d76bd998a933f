/*
 * Base asset type whose subclasses build an enemy process for a given enemy.
 */
using UnityEngine;

public abstract class AbstractEnemyProcessData : ScriptableObject {
	/// <summary>
	/// 引数に渡されたEnemyに対して処理する処理を作成する
	/// </summary>
	public abstract IEnemyProcess createProcess(Enemy enemy);
}
