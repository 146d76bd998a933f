/// <summary>
/// The result screen's set-up, which its scene holds: the closing choices, and the animation
/// events that open the score board and start the gem count.
/// </summary>
public partial class ResultUI
{
	// Whether the winner's presentation has run its events.
	private bool _isPresented = false;

	//---------------------------------------------------------
	/// <summary>
	/// The closing choices are buttons.
	/// </summary>
	private void Start()
	{
		layoutButtons();
	}

	/// <summary>
	/// Once the screen has opened on the winner, the winner's animation ends with the event that
	/// opens the score board, and the board's with the one that starts the gem count (with blank
	/// animators both end at once).
	/// </summary>
	private void LateUpdate()
	{
		if( _isPresented || _scene == null || !SingletonBaseWithGameObject<GameSceneManager>.getInstance().isWait ) {
			return;
		}
		_isPresented = true;
		openScoreBoard();
		startBonusCount();
	}
}
