using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs the sound and voice events of the boss's NPC (the pilot seen before the fight) through
/// its BossRobotController.
/// </summary>
public class BossRobotNpcAnimEventInvoker :
	AnimEventReceiver.ISoundEventInvoker,
	AnimEventReceiver.IVoiceEventInvoker
{
	//--------------------------------------------------------------------------------
	// 変数
	//--------------------------------------------------------------------------------
	protected BossRobotController _controller;
	/// <summary> Key: SE label, value: the sound instance playing it. </summary>
	protected Dictionary<string, int> _playingSeIds = new Dictionary<string, int>();
	private int _playingVoiceId = SoundManager.INVALID_ID;

	//--------------------------------------------------------------------------------
	// 関数
	//--------------------------------------------------------------------------------
	public void init(BossRobotController controller)
	{
		_controller = controller;
	}

	/// <summary> stringParameter: the SE label; floatParameter: the delay. </summary>
	public virtual void playSe(AnimationEvent animEvent)
	{
		if (animEvent == null || string.IsNullOrEmpty(animEvent.stringParameter) || _controller == null)
		{
			return;
		}
		_playingSeIds[animEvent.stringParameter] = _controller.playSe(animEvent.stringParameter, animEvent.floatParameter);
	}

	/// <summary> stringParameter: the SE label; floatParameter: the fade time. </summary>
	public void stopSe(AnimationEvent animEvent)
	{
		if (animEvent == null || string.IsNullOrEmpty(animEvent.stringParameter))
		{
			return;
		}
		int playingId;
		if (!_playingSeIds.TryGetValue(animEvent.stringParameter, out playingId) || playingId == SoundManager.INVALID_ID)
		{
			return;
		}
		SoundManager.getInstance().stop(playingId, animEvent.floatParameter);
		_playingSeIds[animEvent.stringParameter] = SoundManager.INVALID_ID;
	}

	/// <summary> stringParameter: the key of the boss's voice table; floatParameter: the delay. </summary>
	public void playVoice(AnimationEvent animEvent)
	{
		if (animEvent == null || _controller == null)
		{
			return;
		}
		if (_playingVoiceId != SoundManager.INVALID_ID)
		{
			SoundManager.getInstance().stop(_playingVoiceId);
		}
		_playingVoiceId = _controller.playVoice(animEvent.stringParameter, animEvent.floatParameter);
	}

	public void stopVoice(AnimationEvent animEvent)
	{
		if (_playingVoiceId == SoundManager.INVALID_ID)
		{
			return;
		}
		SoundManager.getInstance().stop(_playingVoiceId, (animEvent != null) ? animEvent.floatParameter : -1f);
		_playingVoiceId = SoundManager.INVALID_ID;
	}
}
