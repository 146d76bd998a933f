using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using RuleID = RuleDef.RULE_TYPE;

/// <summary>
/// The grand prix internet set-up screen as its scene holds it: the free battle menus, the rule
/// panels and the dialogs joined to this UI's handlers.
/// </summary>
public partial class GPInternetReadyUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The shared panels; the free menu (quick match, create room, search room, invite friends),
	/// the search menu (by number, friends' rooms) and the solo menu (all players, teams), each
	/// top to bottom with its cancel; the two rule panels; the notices.
	/// </summary>
	private void Awake()
	{
		layoutBase( onSelectLeagueGP, onDecideFreeGP );
		if( _freeTopPanel != null ) {
			InternetReadyUI.menu( _freeTopPanel, onCancelFreeGP, ( "QuickMatch", onSelectQuickMatch ), ( "CreateRoom", onSelectCreateRoom ),
				( "SearchRoom", onSelectSearchRoom ), ( "InviteFriends", onSelectInviteFriends ) );
		}
		if( _findRoomTopPanel != null ) {
			InternetReadyUI.menu( _findRoomTopPanel, onCancelFindRoomTop, ( "Password", onSelectPasswordRoom ), ( "FriendRoom", onSelectFriendRoom ) );
		}
		if( _freeSoloPlayTopPanel != null ) {
			InternetReadyUI.menu( _freeSoloPlayTopPanel, onCancelFreeSoloPlay, ( "AllPlayerMatch", onSelectAllPlayerMatch ), ( "TeamPlayerMatch", onSelectTeamPlayerMatch ) );
		}
		if( _rulePanel != null ) {
			layoutRules( _rulePanel, RuleID.GP_RULE, RuleID.GP_TEAM_MEMBER_COUNT );
		}
		if( _ruleAddRoomTypePanel != null ) {
			_roomTypeRuleButton = layoutRules( _ruleAddRoomTypePanel, RuleID.GP_RULE, RuleID.GP_TEAM_MEMBER_COUNT, RuleID.ROOM_TYPE );
		}
		AbstractNetworkReadyUI.ok( _randomMatchSearchingDialog, onCancelRandomMatching );
		AbstractNetworkReadyUI.ok( _roomDissolutionDialog, onDecideRoomDissolutionMessage );
		AbstractNetworkReadyUI.ok( _returnCharacterSelectMessage, onDecideReturnCharacterSelectMessage );
		AbstractNetworkReadyUI.ok( _illigalDisconnection, _illigalDisconnection != null ? _illigalDisconnection.close : null );
	}

	/// <summary>
	/// The panel's rule buttons, one a rule, top to bottom (the panel links them when it opens):
	/// submit takes the rules, cancel goes back, selecting one shows its caption. Returns the last.
	/// </summary>
	private RuleButton layoutRules( GPOfflineRulePanel panel, params RuleID[] types )
	{
		RuleButton[] rules = new RuleButton[types.Length];
		for( int i = 0; i < types.Length; ++i ) {
			rules[i] = SceneLayout.part<RuleButton>( panel.transform, types[i].ToString() );
			rules[i].setRuleType( types[i] );
			Button b = SceneLayout.button( rules[i].gameObject, onSubmitRuleSetting );
			SceneLayout.link( rules[i], "_button", b );
			SceneLayout.on( b.gameObject, EventTriggerType.Cancel, onCancelRuleSetting );
			SceneLayout.on( b.gameObject, EventTriggerType.Select, rules[i].OnSelect );
		}
		SceneLayout.link( panel, "_selectableButtons", rules );
		SceneLayout.column( System.Array.ConvertAll( rules, r => (Selectable)r.button ) );
		panel.firstSelectedObject = rules[0].gameObject;
		return rules[types.Length - 1];
	}
}
