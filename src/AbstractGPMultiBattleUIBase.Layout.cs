/// <summary>
/// The grand prix battle UIs' set-up, which their scenes hold: the events of the respawn-change
/// slide's animations.
/// </summary>
public abstract partial class AbstractGPMultiBattleUIBase
{
	// Whether the slide-in has closed the screen and its change effect is still to end.
	private bool _isRespawnChangeEffect = false;

	//---------------------------------------------------------
	/// <summary>
	/// The slide-in animation sends the events that close the screen, then (a frame on, at once
	/// with a blank animator) the one that ends the change effect; the slide-out sends those that
	/// open it again. Each trigger is taken as its animation starts.
	/// </summary>
	private void LateUpdate()
	{
		if( _respawnChangeAnimator == null || _respawnChangeUI == null ) {
			return;
		}
		if( _isRespawnChangeEffect ) {
			_isRespawnChangeEffect = false;
			_respawnChangeUI.onCallbackEvent( EVENT_SET_RESPAWN_CHANGE_CHANGE_EFFECT_END );
		}
		if( _respawnChangeAnimator.GetBool( SLIDE_IN_TRIGGER ) ) {
			_respawnChangeAnimator.ResetTrigger( SLIDE_IN_TRIGGER );
			_respawnChangeUI.onCallbackEvent( EVENT_SET_RESPAWN_CHANGE_CLOSING );
			_respawnChangeUI.onCallbackEvent( EVENT_SET_RESPAWN_CHANGE_CLOSED );
			_isRespawnChangeEffect = true;
		}
		if( _respawnChangeAnimator.GetBool( SLIDE_OUT_TRIGGER ) ) {
			_respawnChangeAnimator.ResetTrigger( SLIDE_OUT_TRIGGER );
			_respawnChangeUI.onCallbackEvent( EVENT_SET_RESPAWN_CHANGE_OPENING );
			_respawnChangeUI.onCallbackEvent( EVENT_SET_RESPAWN_CHANGE_OPEND );
		}
	}
}
