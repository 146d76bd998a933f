/*
 * When a state is entered, matches the clip playing on layer 0 against each pair's key clip and
 * fires the GotoNextState trigger on each matching animator that is active and enabled. Does
 * nothing until UIAnimatorsConnector supplies the pairs.
 */
using UnityEngine;

// <summary>
// Animationを再生したらほかのAnimationを呼び出せる機能があるScriptableObjectアタッチ用UIコンポーネント
// </summary>
public class UIAnimatorBehavior : StateMachineBehaviour 
{
	private UIAnimatorsConnector.DataPair[] _array = null;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
		if(_array == null)return;

		for(int i = 0;i < _array.Length;i++)
		{
			UIAnimatorsConnector.DataPair pair = _array[i];
			AnimatorClipInfo[] clipInfos = animator.GetCurrentAnimatorClipInfo(0);
			// Null pairs, an empty clip list and non-matching clip names are skipped; matching is
			// by clip name, not by reference.
			if(pair == null || clipInfos.Length == 0 || clipInfos[0].clip.name != pair.key.name)continue;

			Animator anima = pair.value;
			if(anima == null || !anima.isActiveAndEnabled)continue;
			
			anima.SetTrigger("GotoNextState");
		}
	}

	public void setArray(UIAnimatorsConnector.DataPair[] pairs)
	{
		_array = pairs;
	}

}
