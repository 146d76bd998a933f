/*
 * Routes Unity animation events, which call methods on this object by function name, to handler
 * objects registered per category: effect, sound, voice, vibration, collider and object. Each
 * private receiver forwards the AnimationEvent to its handler and does nothing while none is
 * registered, so clips may fire events before setup. Registering again replaces the earlier
 * handler, and passing null turns that category off.
 */
using UnityEngine;

/** 
 *	@brief
 *	Animationのイベントに関するレシーバ
 */
[RequireComponent(typeof(Animator))]
public class AnimEventReceiver : MonoBehaviour
{
	/// <summary>
	/// Clips store the function name, so these strings must match the private method names below
	/// exactly. Renaming a method silently stops every event that still uses the old name.
	/// </summary>
	public const string EMIT_EFFECT_FUNC_NAME			= "emitEffect";
	public const string PLAY_SE_FUNC_NAME				= "playSe";
	public const string ACTIVATE_COLLIDER_FUNC_NAME		= "activateCollider";
	public const string DEACTIVATE_COLLIDER_FUNC_NAME	= "deactivateCollider";
	public const string ACTIVATE_OBJECT_FUNC_NAME		= "activateObject";
	public const string DEACTIVATE_OBJECT_FUNC_NAME		= "deactivateObject";

	// Effect.
	public interface IEffectEventInvoker
	{
		// AnimationEventで指定した情報に従ってエフェクトを生成する.
		void emitEffect(AnimationEvent animEvent);

		// AnimationEventで指定したID情報(INT型)が指し示すエフェクトを問答無用で停止させる.
		void stopEffect(AnimationEvent animEvent);
	}
	// Effectイベント呼び出しインターフェース.
	private IEffectEventInvoker	_effectEventInvoker;


	// Sound.
	public interface ISoundEventInvoker
	{
		// AnimationEventで指定した情報（IntにcueIDを指定）に従ってサウンドを再生する.
		void playSe(AnimationEvent animEvent);

		// AnimationEventで指定した情報に従ってサウンドの再生を停止させる.
		void stopSe(AnimationEvent animEvent);
	}
	// Soundイベント呼び出しインターフェース.
	private ISoundEventInvoker	_soundEventInvoker;


	// Voice.
	public interface IVoiceEventInvoker
	{
		// AnimationEventで指定した情報（IntにcueIDを指定）に従ってボイスを再生する.
		void playVoice(AnimationEvent animEvent);

		// AnimationEventで指定した情報に従ってボイスの再生を停止させる.
		void stopVoice(AnimationEvent animEvent);
	}
	// Voiceイベント呼び出しインターフェース.
	private IVoiceEventInvoker	_voiceEventInvoker;


	// Vibration.
	public interface IVibrationEventInvoker
	{
		// AnimationEventで指定した情報に従ってバイブレーションを再生する.
		void startVibration(AnimationEvent animEvent);
	}
	// Vibrationイベント呼び出しインターフェース.
	private IVibrationEventInvoker	_vibrationEventInvoker;



	/// <summary>
	/// One handler serves both activateCollider and deactivateCollider; isActive tells it which one
	/// fired.
	/// </summary>
	public interface IColliderEventInvoker
	{
		void changeColliderActive(AnimationEvent animEvent, bool isActive);
	}
	// コライダーイベント呼び出しインターフェース.
	private IColliderEventInvoker	_colliderEventInvoker;


	
	/// <summary>
	/// Same pattern as colliders: activateObject and deactivateObject share changeObjectActive and
	/// differ only in isActive.
	/// </summary>
	public interface IObjectEventInvoker
	{
		void changeObjectActive(AnimationEvent animEvent, bool isActive);
	}
	// オブジェクトイベント呼び出しインターフェース.
	private IObjectEventInvoker	_objectEventInvoker;


	
	/// <summary>
	/// Only one handler per category is kept; a later call overwrites this one.
	/// </summary>
	public void registerEffectEventInvoker(IEffectEventInvoker effectEventInvoker)
	{
		_effectEventInvoker = effectEventInvoker;
	}

	public void registerSoundEventInvoker(ISoundEventInvoker soundEventInvoker)
	{
		_soundEventInvoker = soundEventInvoker;
	}

	public void registerVoiceEventInvoker(IVoiceEventInvoker voiceEventInvoker)
	{
		_voiceEventInvoker = voiceEventInvoker;
	}

	public void registerVibrationEventInvoker(IVibrationEventInvoker vibrationEventInvoker)
	{
		_vibrationEventInvoker = vibrationEventInvoker;
	}

	public void registerColliderEventInvoker(IColliderEventInvoker colliderEventInvoker)
	{
		_colliderEventInvoker = colliderEventInvoker;
	}

	public void registerObjectEventInvoker(IObjectEventInvoker objectEventInvoker)
	{
		_objectEventInvoker = objectEventInvoker;
	}


	/// <summary>
	/// Private is enough, because animation events reach methods by name and need no caller in
	/// code.
	/// </summary>
	private void emitEffect(AnimationEvent animEvent)
	{
		if (_effectEventInvoker == null) { return; }
		_effectEventInvoker.emitEffect(animEvent);
	}

	/// <summary>
	/// stopEffect, stopSe, playVoice, stopVoice and startVibration have no name constant above;
	/// clips reach them by the method name alone.
	/// </summary>
	private void stopEffect(AnimationEvent animEvent)
	{
		if (_effectEventInvoker == null) { return; }
		_effectEventInvoker.stopEffect(animEvent);
	}

	private void playSe(AnimationEvent animEvent)
	{
		if (_soundEventInvoker == null) { return; }
		_soundEventInvoker.playSe(animEvent);
	}

	private void stopSe(AnimationEvent animEvent)
	{
		if (_soundEventInvoker == null) { return; }
		_soundEventInvoker.stopSe(animEvent);
	}

	private void playVoice(AnimationEvent animEvent)
	{
		if (_voiceEventInvoker == null) { return; }
		_voiceEventInvoker.playVoice(animEvent);
	}

	private void stopVoice(AnimationEvent animEvent)
	{
		if (_voiceEventInvoker == null) { return; }
		_voiceEventInvoker.stopVoice(animEvent);
	}

	/// <summary>
	/// Vibration has only a start call, since its interface offers no stop.
	/// </summary>
	private void startVibration(AnimationEvent animEvent)
	{
		if (_vibrationEventInvoker == null) { return; }
		_vibrationEventInvoker.startVibration(animEvent);
	}

	/// <summary>
	/// The collider pair differs only in the flag passed: true here, false in deactivateCollider.
	/// </summary>
	private void activateCollider(AnimationEvent animEvent)
	{
		if (_colliderEventInvoker == null) { return; }
		_colliderEventInvoker.changeColliderActive(animEvent, true);
	}
	
	private void deactivateCollider(AnimationEvent animEvent)
	{
		if (_colliderEventInvoker == null) { return; }
		_colliderEventInvoker.changeColliderActive(animEvent, false);
	}

	private void activateObject(AnimationEvent animEvent)
	{
		if (_objectEventInvoker == null) { return; }
		_objectEventInvoker.changeObjectActive(animEvent, true);
	}
	
	private void deactivateObject(AnimationEvent animEvent)
	{
		if (_objectEventInvoker == null) { return; }
		_objectEventInvoker.changeObjectActive(animEvent, false);
	}
}
