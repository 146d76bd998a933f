using UnityEngine.UI;

/// <summary>
/// The local set-up screen as its scene holds it: the top menu, the rule and stage panels and the
/// dialogs joined to the scene's handlers.
/// </summary>
public partial class LocalNetReadyUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The top menu: create room, search room, top to bottom, create first; cancel leaves. The
	/// room-not-found notice's OK closes it and goes back to the top.
	/// </summary>
	private void layout( LocalNetReadyScene scene )
	{
		if( _topPanel != null ) {
			InternetReadyUI.menu( _topPanel, scene.onCancelInTop,
				( "CreateRoom", scene.onSelectCreateRoom ), ( "SearchRoom", scene.onSelectSearchRoom ) );
		}
		if( _ruleselectPanel != null ) {
			layoutRules( scene );
		}
		if( _stageSelectPanel != null ) {
			_stageSelectPanel.layout( scene.onDecideStageSelect );
		}
		layoutDialogs( scene.onDecideInputRoomName, scene.onCancelInputRoomName, () => { closeNoRoomNotification(); scene.onCancelSelectRoom(); },
			scene.onDecideExitRoom, scene.onCancelExitRoom, scene.onDecideExitRoomMessage );
	}

	/// <summary>
	/// The rule panel's buttons, each its rule, top to bottom as the internet screen's; the player
	/// max button is hidden and passed over, as Awake does by its path.
	/// </summary>
	private void layoutRules( LocalNetReadyScene scene )
	{
		RuleButton[] rules = InternetReadyUI.layoutRules( _ruleselectPanel, scene.onDecideRuleSetting, scene.onCancelRuleSetting );
		Button playerMax = rules[1].button, battleType = rules[0].button, roomType = rules[2].button;
		playerMax.gameObject.SetActive( false );
		Navigation nav = battleType.navigation;
		nav.selectOnDown = playerMax.navigation.selectOnDown;
		battleType.navigation = nav;
		nav = roomType.navigation;
		nav.selectOnUp = playerMax.navigation.selectOnUp;
		roomType.navigation = nav;
	}
}
