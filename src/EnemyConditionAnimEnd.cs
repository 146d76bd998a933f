/*
 * Holds once the base layer is in the named state and its normalized time has reached 1, meaning
 * one full play has finished; it fails without an animator or controller.
 */
using UnityEngine;

public class EnemyConditionAnimEnd : IEnemyCondition
{
	private string _animName = string.Empty;
	public EnemyConditionAnimEnd(string animName)
	{
		_animName = animName;
	}
	public bool isEnable(Enemy enemy, IEnemyProcess process)
	{
		Animator anim = enemy.anim;
		if(anim == null || anim.runtimeAnimatorController == null){ return false; }

		AnimatorStateInfo animStateInfo = anim.GetCurrentAnimatorStateInfo(0);

		if(!animStateInfo.IsName(_animName) ||
		   animStateInfo.normalizedTime < 1.0f){ return false; }
		
		return true;
	}
}
