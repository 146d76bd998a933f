using UnityEngine;

public class MultipleAnimatorController : MonoBehaviour
{
	[SerializeField]
	private Animator[] _animators;

	/// <summary>
	/// Inactive animators are skipped, since triggering an Animator on an inactive object has no
	/// effect.
	/// </summary>
	public void setTrigger( int id )
	{
		// 配列を保持していないことが原因で配列外参照例外が起きることもありえるので例外は握りつぶす
		if (null == _animators) return;

		for (int i = 0; i < _animators.Length; ++i) {
			Animator animator = _animators [i];
			if (null == animator || !animator.gameObject.activeInHierarchy)
				continue;

			animator.SetTrigger (id);
		}
	}

	public void setTime( double time, double precedenceOffsetTime )
	{
		// 配列を保持していないことが原因で配列外参照例外が起きることもありえるので例外は握りつぶす
		if (null == _animators)
			return;

		int loopCount = _animators.Length;
		for (int i = 0; i < loopCount; ++i) {
			Animator animator = _animators [i];
			if (null == animator || !animator.gameObject.activeInHierarchy)
				continue;
			
			// The first animator gets the largest offset. With 3 animators and an offset of 0.1,
			// they are advanced to time + 0.2, + 0.1 and + 0, with each one's current state
			// time in seconds subtracted.
			int offsetNum = loopCount - 1 - i;
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo( 0 );
			animator.Update( ( float )( time + precedenceOffsetTime * offsetNum ) - stateInfo.normalizedTime * stateInfo.length );
		}
	}
}
