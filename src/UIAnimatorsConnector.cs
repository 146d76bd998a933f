/*
 * Hands its inspector-set clip and animator pairs to the UIAnimatorBehavior in its own Animator's
 * controller at Start, so state entries trigger the paired animators.
 */
using System;
using UnityEngine;

public class UIAnimatorsConnector : MonoBehaviour 
{
	[Serializable]
	public class DataPair	:	InspectorSerializeUtility.AbstractKeyValuePair<AnimationClip,Animator>{};

	[SerializeField]
	private DataPair[] _array = null;
	void Start()
	{
		Animator anima = GetComponent<Animator>();
		if(anima == null)return;

		// GetBehaviour returns only the first behaviour of this type, so only that one receives
		// the pairs.
		UIAnimatorBehavior behavior = anima.GetBehaviour<UIAnimatorBehavior>();
		if(behavior == null)return;
		
		behavior.setArray(_array);
	}

}
