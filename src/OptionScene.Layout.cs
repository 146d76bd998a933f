/// <summary>
/// The option screen's opening, as its scene holds it.
/// </summary>
public partial class OptionScene
{
	// Whether the opening has turned UI input on.
	private bool _isUIInputOn = false;

	//---------------------------------------------------------
	/// <summary>
	/// The screen's opening animation ends with the event that turns UI input on (at once with
	/// a blank animator), once the fade-in is over and the scene idles.
	/// </summary>
	private void LateUpdate()
	{
		if( _isUIInputOn || !_fsm.isState( STATE.IDLE ) ) {
			return;
		}
		_isUIInputOn = true;
		enableUIInput();
	}
}
