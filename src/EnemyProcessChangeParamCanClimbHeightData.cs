/*
 * Holds a climb-height value that overrides the common enemy setting and turns it into a
 * change-parameter entry when asked.
 */
using UnityEngine;

/// <summary>
/// EnemyChangeParamProcessDataの元。
/// 各Enemy共通の設定を上書きする情報を持つ
/// </summary>
/// アセットを呼び出すときは、型を指定して呼び出すこと。そうじゃないと取得できない
public class EnemyProcessChangeParamCanClimbHeightData : AbstractEnemyProcessChangeParamSubProcessData {
	[SerializeField]
	int _canClimbHeight;
	public override EnemyProcessChangeParam.IChangeParam getChangeParam() {
		// Each call makes a new entry carrying the serialized height.
		return new EnemyProcessChangeParam.ChangeParamCamClimbHeight(_canClimbHeight);
	}
}
