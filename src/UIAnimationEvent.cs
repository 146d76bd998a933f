using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// UIのアニメーションイベント.
/// </summary>
public class UIAnimationEvent : MonoBehaviour {
	/// <summary>
	/// UIアニメーションのイベント通知用インターフェイス.
	/// </summary>
	public interface IUIAnimationEventListener {
		void onUIAnimationEvent( string eventKey, UIAnimationEvent sender );
	}
	
	private IUIAnimationEventListener _listener;
	
	/// <summary>
	/// 入力機能を切り替える.
	/// </summary>
	public void switchEventSystemActive() {
		EventSystem eventSystem = EventSystem.current;
		if ( eventSystem == null ) {
			return;
		}

		// Reads the current input module's enabled flag and sets the opposite, so two calls in a
		// row bring the original state back.
		BaseInputModule inputModule = eventSystem.currentInputModule;
		bool enabled = inputModule != null ? inputModule.enabled : eventSystem.enabled;
		UIUtility.setInputActive( eventSystem, !enabled );
	}


	/// <summary>
	/// 入力機能を有効にする.
	/// </summary>
	public void activateEventSystem() {
		EventSystem eventSystem = EventSystem.current;
		if ( eventSystem == null ) {
			return;
		}
		UIUtility.setInputActive( eventSystem, true );
	}


	/// <summary>
	/// 入力機能を無効にする.
	/// </summary>
	public void inActivateEventSystem() {
		EventSystem eventSystem = EventSystem.current;
		if ( eventSystem == null ) {
			return;
		}
		UIUtility.setInputActive( eventSystem, false );
	}


	/// <summary>
	/// イベント通知イベント.
	/// </summary>
	/// <param name="eventKey">イベント名.</param>
	public void onCallbackEvent( string eventKey ) {
		// Events from the animation are dropped while no listener is set, for example after
		// clearListener.
		if ( _listener == null ) {
			return;
		}
		
		_listener.onUIAnimationEvent( eventKey, this );
	}



	/// <summary>
	/// イベントのリスナーを登録する.
	/// </summary>
	/// <param name="listener">リスナーのクラス.</param>
	public void setListener( IUIAnimationEventListener listener ) {
		// Only one listener is kept; a new call replaces the previous one.
		_listener = listener;
	}
	
	
	/// <summary>
	/// イベントのリスナーを解除する.
	/// </summary>
	public void clearListener() {
		_listener = null;
	}
}
