using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using RuleID = RuleDef.RULE_TYPE;

/// <summary>
/// The internet set-up screen as its scene holds it: the top and free battle menus, the rule and
/// stage panels and the dialogs joined to this UI's handlers.
/// </summary>
public partial class InternetReadyUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The top menu: league, free battle, top to bottom, league first; cancel leaves. The free
	/// battle menu: quick match, create room, search room by number, friends' rooms, invitation,
	/// top to bottom, quick match first; cancel goes back to the top.
	/// </summary>
	private void layout()
	{
		if( _topPanel != null ) {
			menu( _topPanel, () => _scene.onCancelInTop(),
				( "League", () => _scene.toLeagueReady() ), ( "Free", () => _scene.toFreeReady() ) );
		}
		if( _freeTopPanel != null ) {
			menu( _freeTopPanel, onCancelFreeTop, ( "QuickMatch", onSelectQuickMatch ), ( "CreateRoom", onSelectCreateRoom ),
				( "Password", onSelectSearchRoom ), ( "SearchFriendRoom", onSelectFriendRoom ), ( "InviteFriends", onSelectInviteFriends ) );
		}
		if( _ruleselectPanel != null ) {
			layoutRules();
		}
		if( _stageSelectPanel != null ) {
			_stageSelectPanel.layout( onDecideStageSelect );
		}
		layoutDialogs( onDecideInputRoomNumber, onCancelInputRoomNumber, onDecideRoomNotFound,
			onDecideExitRoom, onCancelExitRoom, onDecideExitRoomMessage );
		ok( _randomMatchSearchingDialog, onCancelRandomMatching );
		ok( _roomDissolutionDialog, onDecideRoomDissolutionMsg );
		ok( _illigalDisconnection, _illigalDisconnection != null ? _illigalDisconnection.close : null );
		ok( _roomTypeNotification, _roomTypeNotification != null ? _roomTypeNotification.close : null );
		if( _searchExtendDialog != null ) {
			SceneLayout.yesNo( _searchExtendDialog, onDeicdeSearchExtend, onCancelSearchExtend );
		}
	}

	/// <summary>
	/// The panel's items top to bottom, the first on the panel's first selected object; cancel
	/// on any of them runs onCancel.
	/// </summary>
	internal static void menu( PanelButtonSelector panel, UnityEngine.Events.UnityAction onCancel, params (string name, UnityEngine.Events.UnityAction onClick)[] items )
	{
		Transform buttons = SceneLayout.child( panel.transform, "MenuButton" );
		Button[] column = new Button[items.Length];
		for( int i = 0; i < items.Length; ++i ) {
			column[i] = i == 0 && panel.firstSelectedObject != null
				? SceneLayout.button( panel.firstSelectedObject, items[i].onClick )
				: SceneLayout.button( buttons, items[i].name, items[i].onClick );
			SceneLayout.on( column[i].gameObject, EventTriggerType.Cancel, onCancel );
		}
		SceneLayout.column( column );
		panel.firstSelectedObject = column[0].gameObject;
	}

	/// <summary>
	/// The rule panel's buttons, each its rule, top to bottom: battle type, player max, room
	/// type, set count, time, start point, revenge cart, pressure block, skull, skill (the panel
	/// links the ends when it opens). Submit takes the rules, cancel goes back; selecting one
	/// shows its caption.
	/// </summary>
	private void layoutRules()
	{
		layoutRules( _ruleselectPanel, onDecideRuleSetting, onCancelRuleSetting );
	}

	/// <summary>The network rule panel's buttons, as above (the local screen's too); gives them top to bottom.</summary>
	internal static RuleButton[] layoutRules( RuleSelectPanel panel, UnityAction onSubmit, UnityAction onCancel )
	{
		string[] names = { "_battleTypeButton", "_playerMaxButton", "_roomTypeButton", "_setCountButton", "_timeLimitButton",
			"_startPointButton", "_revengeCartButton", "_pressureBlockButton", "_skullButton", "_skillButton" };
		RuleID[] types = { RuleID.TEAM_BATTLE, RuleID.PLAYER_MAX, RuleID.ROOM_TYPE, RuleID.SET_COUNT, RuleID.TIME,
			RuleID.START_POINT, RuleID.REVENGE_CART, RuleID.PRESSURE_BLOCK, RuleID.SKULL, RuleID.SKILL };
		RuleButton[] rules = new RuleButton[names.Length];
		for( int i = 0; i < names.Length; ++i ) {
			rules[i] = SceneLayout.part<RuleButton>( panel.transform, names[i] );
			SceneLayout.link( panel, names[i], rules[i] );
		}
		panel.firstSelectedObject = SceneLayout.rules( rules, types, onSubmit, onCancel );
		return rules;
	}
}
