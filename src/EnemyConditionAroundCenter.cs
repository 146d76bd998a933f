/*
 * Holds when the enemy's world position is within a threshold of its cell center, comparing
 * squared distances. The threshold is either a fixed value or this frame's movement; for example,
 * speed 2 at deltaTime 0.05 gives 0.1. Unknown types fall back to the constant.
 */
using UnityEngine;

// 指定した閾値より中心点にあったら
public class EnemyConditionAroundCenter : IEnemyCondition
{
	public enum VAL_TYPE
	{
		CONSTANT,				// 定数値
		MOVE_SPEED,				// 敵キャラ自身の移動スピード
	}
	public const float THRESHOLD = 0.1f;

	private VAL_TYPE _valType		= VAL_TYPE.CONSTANT;
	private float _threshold		= 0f;

	public EnemyConditionAroundCenter(VAL_TYPE valType, float threshold = THRESHOLD)
	{
		_valType = valType;
		_threshold = threshold;
	}

	public bool isEnable(Enemy enemy, IEnemyProcess process)
	{
		Vector3 wldPos = enemy.go != null ? enemy.go.transform.position : Vector3.zero;

		Vector3 center = MapUtility.indexToPos(enemy.idx);
		return (wldPos - center).sqrMagnitude < Mathf.Pow(getThreshold(enemy), 2f);
	}
	private float getThreshold(Enemy enemy)
	{
		switch(_valType)
		{
			default:
			case VAL_TYPE.CONSTANT:
				return _threshold;
			case VAL_TYPE.MOVE_SPEED:
				return enemy != null ? enemy.moveSpeed * TimeAdapter.getInstance().deltaTime : _threshold;
		}
	}
}
