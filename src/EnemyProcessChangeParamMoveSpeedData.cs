/*
 * Holds a move-speed value that overrides the common enemy setting and becomes a change-parameter
 * entry when asked.
 */
using UnityEngine;

/// <summary>
/// EnemyChangeParamProcessDataの元。
/// 各Enemy共通の設定を上書きする情報を持つ
/// </summary>
/// アセットを呼び出すときは、型を指定して呼び出すこと。そうじゃないと取得できない
public class EnemyProcessChangeParamMoveSpeedData : AbstractEnemyProcessChangeParamSubProcessData {
	[SerializeField]
	float _moveSpeed;
	public override EnemyProcessChangeParam.IChangeParam getChangeParam() {
		return new EnemyProcessChangeParam.ChangeParamMoveSpeed(_moveSpeed);
	}
}
