using UnityEngine;

/// <summary>
/// EnemyChangeParamProcessDataの元。
/// 各Enemy共通の設定を上書きする情報を持つ
/// </summary>
/// アセットを呼び出すときは、型を指定して呼び出すこと。そうじゃないと取得できない
public abstract class AbstractEnemyProcessChangeParamSubProcessData : AbstractEnemyProcessSubProcessData {
	/// <summary>
	/// 継承先で具体的な値を返すこと。
	/// </summary>
	public abstract EnemyProcessChangeParam.IChangeParam getChangeParam();
}
