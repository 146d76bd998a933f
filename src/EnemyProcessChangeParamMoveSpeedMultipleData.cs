/*
 * Holds a multiplier for the final move speed and wraps it in a change-parameter entry on request.
 */
using UnityEngine;

/// <summary>
/// MoveSpeedDataの倍率に対応してくれるやつ
/// </summary>
public class EnemyProcessChangeParamMoveSpeedMultipleData : AbstractEnemyProcessChangeParamSubProcessData {
	/// <summary>
	/// 最終結果が何倍になるか
	/// </summary>
	[SerializeField]
	private float _magnification =  0.0f;
	/// <summary>
	/// The serialized default is 0.0, so an unset asset passes zero.
	/// </summary>
	public override EnemyProcessChangeParam.IChangeParam getChangeParam() {
		return new EnemyProcessChangeParam.ChangeParamMoveSpeedMultiple(_magnification);
	}
}
