using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs the animation events of a boss robot's model: effects made from the event's prefab,
/// sounds and voices through the BossRobotController, pad rumble, and the attack colliders and
/// objects of the model switched on and off.
/// </summary>
public class BossRobotAnimEventInvoker : BossRobotNpcAnimEventInvoker,
	AnimEventReceiver.IEffectEventInvoker,
	AnimEventReceiver.IVibrationEventInvoker,
	AnimEventReceiver.IColliderEventInvoker,
	AnimEventReceiver.IObjectEventInvoker
{
	//--------------------------------------------------------------------------------
	// 型
	//--------------------------------------------------------------------------------
	/// <summary> An effect made by an event and the prefab it was made from. </summary>
	private struct PlayingEffect
	{
		public GameObject prefab;
		public Effect effect;
	}

	//--------------------------------------------------------------------------------
	// 変数
	//--------------------------------------------------------------------------------
	private Transform _root;
	private Transform _robotTrans;
	private List<PlayingEffect> _effects = new List<PlayingEffect>();
	/// <summary> The colliders that the clips switch, with their enabled state at init. </summary>
	private Dictionary<Collider, bool> _defaultColliderActives = new Dictionary<Collider, bool>();

	//--------------------------------------------------------------------------------
	// 関数
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Effects are made under root; bones and colliders are looked up under robotTrans. The
	/// colliders named by the animator's clip events keep their first state for resetColliderActive.
	/// </summary>
	public void init(Transform root, Transform robotTrans, Animator animator, BossRobotController controller)
	{
		_root = root;
		_robotTrans = robotTrans;
		init(controller);
		_defaultColliderActives.Clear();

		if (animator == null || animator.runtimeAnimatorController == null || robotTrans == null)
		{
			return;
		}
		AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
		if (clips == null)
		{
			return;
		}
		foreach (AnimationClip clip in clips)
		{
			if (clip == null || clip.events == null)
			{
				continue;
			}
			foreach (AnimationEvent ev in clip.events)
			{
				if (ev == null)
				{
					continue;
				}
				if (ev.functionName != AnimEventReceiver.ACTIVATE_COLLIDER_FUNC_NAME
					&& ev.functionName != AnimEventReceiver.DEACTIVATE_COLLIDER_FUNC_NAME)
				{
					continue;
				}
				foreach (Collider collider in findColliders(ev.stringParameter))
				{
					if (!_defaultColliderActives.ContainsKey(collider))
					{
						_defaultColliderActives.Add(collider, collider.enabled);
					}
				}
			}
		}
	}

	/// <summary> Drops the effects that have finished playing. </summary>
	public void update()
	{
		for (int i = _effects.Count - 1; i >= 0; --i)
		{
			Effect effect = _effects[i].effect;
			if (effect != null && (effect.isPlaying() || effect.isPausedParticles()))
			{
				continue;
			}
			if (effect != null)
			{
				Object.Destroy(effect.gameObject);
			}
			_effects.RemoveAt(i);
		}
	}

	public void pauseEffectAll()
	{
		foreach (PlayingEffect playing in _effects)
		{
			if (playing.effect != null)
			{
				playing.effect.pause();
			}
		}
	}

	public void resumeEffectAll()
	{
		foreach (PlayingEffect playing in _effects)
		{
			if (playing.effect != null)
			{
				playing.effect.resume();
			}
		}
	}

	/// <summary> Stops every effect at once; update drops them. </summary>
	public void stopEffectAll()
	{
		foreach (PlayingEffect playing in _effects)
		{
			if (playing.effect != null)
			{
				playing.effect.stop();
				playing.effect.clear();
			}
		}
	}

	/// <summary> Puts every collider that the clips switch back to its state at init. </summary>
	public void resetColliderActive()
	{
		foreach (KeyValuePair<Collider, bool> pair in _defaultColliderActives)
		{
			if (pair.Key != null)
			{
				pair.Key.enabled = pair.Value;
			}
		}
	}

	//--------------------------------------------------------------------------------
	// アニメーションイベント
	//--------------------------------------------------------------------------------
	/// <summary>
	/// objectReferenceParameter: the effect prefab; stringParameter: the bone it appears at (the
	/// model itself when empty).
	/// </summary>
	public void emitEffect(AnimationEvent animEvent)
	{
		if (animEvent == null)
		{
			return;
		}
		GameObject prefab = animEvent.objectReferenceParameter as GameObject;
		if (prefab == null)
		{
			return;
		}
		GameObject obj = GameObject.Instantiate(prefab);
		if (obj == null)
		{
			return;
		}
		Effect effect = obj.GetComponent<Effect>();
		if (effect == null)
		{
			Object.Destroy(obj);
			return;
		}
		if (_root != null)
		{
			obj.transform.SetParent(_root);
		}
		Transform at = findChild(animEvent.stringParameter);
		if (at == null)
		{
			at = _robotTrans;
		}
		if (at != null)
		{
			obj.transform.position = at.position;
			obj.transform.rotation = at.rotation;
		}
		effect.play();
		_effects.Add(new PlayingEffect { prefab = prefab, effect = effect });
	}

	/// <summary> Stops the effects made from the event's prefab. </summary>
	public void stopEffect(AnimationEvent animEvent)
	{
		if (animEvent == null || animEvent.objectReferenceParameter == null)
		{
			return;
		}
		foreach (PlayingEffect playing in _effects)
		{
			if (playing.effect != null && playing.prefab == animEvent.objectReferenceParameter)
			{
				playing.effect.stop();
			}
		}
	}

	/// <summary> stringParameter: the SE label; floatParameter: the delay. A label plays once at a time. </summary>
	public override void playSe(AnimationEvent animEvent)
	{
		if (animEvent == null || string.IsNullOrEmpty(animEvent.stringParameter) || _controller == null)
		{
			return;
		}
		string label = animEvent.stringParameter;
		int playingId;
		if (_playingSeIds.TryGetValue(label, out playingId) && playingId != SoundManager.INVALID_ID)
		{
			SoundManager.getInstance().stop(playingId);
		}
		_playingSeIds[label] = _controller.playSe(label, animEvent.floatParameter);
	}

	/// <summary> intParameter: the VibrationUtility.VIB_TYPE; floatParameter: how long. Every connected pad shakes. </summary>
	public void startVibration(AnimationEvent animEvent)
	{
		if (animEvent == null)
		{
			return;
		}
		VibrationUtility.VIB_TYPE type = (VibrationUtility.VIB_TYPE)animEvent.intParameter;
		if (!VibrationUtility.isValidVibType(type))
		{
			return;
		}
		InputAdapter input = InputAdapter.getInstance();
		if (input == null)
		{
			return;
		}
		for (int padIndex = 0; padIndex < input.getPadCount(); ++padIndex)
		{
			if (input.isConnected(padIndex))
			{
				VibrationUtility.vibration(padIndex, type, animEvent.floatParameter, 0f, 0f);
			}
		}
	}

	/// <summary> stringParameter: the object under the model whose colliders switch. </summary>
	public void changeColliderActive(AnimationEvent animEvent, bool isActive)
	{
		if (animEvent == null)
		{
			return;
		}
		foreach (Collider collider in findColliders(animEvent.stringParameter))
		{
			collider.enabled = isActive;
		}
	}

	/// <summary> stringParameter: the object under the model to show or hide. </summary>
	public void changeObjectActive(AnimationEvent animEvent, bool isActive)
	{
		if (animEvent == null)
		{
			return;
		}
		Transform target = findChild(animEvent.stringParameter);
		if (target != null)
		{
			target.gameObject.SetActive(isActive);
		}
	}

	//--------------------------------------------------------------------------------
	private Transform findChild(string name)
	{
		if (_robotTrans == null || string.IsNullOrEmpty(name))
		{
			return null;
		}
		return _robotTrans.FindChildRecursively(name);
	}

	private Collider[] findColliders(string name)
	{
		Transform target = findChild(name);
		if (target == null)
		{
			return new Collider[0];
		}
		return target.GetComponents<Collider>();
	}
}
