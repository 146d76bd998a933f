using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The offline grand prix ready screen's set-up, which its scene holds: the rule buttons, the map
/// item, the team, emblem and character slots, each panel's submit and cancel going to this UI.
/// </summary>
public partial class GPOfflineReadyUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The rule panel holds two changeable rules, the rule and the team size, top to bottom, the
	/// rule first; submit on either takes the rules, cancel goes back to the menu. The map panel's
	/// item submits the map or goes back to the rules; the team and emblem panels read their own
	/// input.
	/// </summary>
	private void Awake()
	{
		if( _rulePanel != null ) {
			RuleButton rule = ruleButton( _rulePanel.transform, "GPRule", RuleDef.RULE_TYPE.GP_RULE );
			RuleButton count = ruleButton( _rulePanel.transform, "GPTeamMemberCount", RuleDef.RULE_TYPE.GP_TEAM_MEMBER_COUNT );
			SceneLayout.link( _rulePanel, "_selectableButtons", new[] { rule, count } );
			SceneLayout.column( rule.button, count.button );
			_rulePanel.firstSelectedObject = rule.gameObject;
		}
		if( _mapPanel != null ) {
			_mapPanel.layout( onSubmitStageSelect, onCancelStageSelect );
		}
		if( _teamPanel != null ) {
			_teamPanel.layout();
		}
		if( _emblemPanel != null ) {
			_emblemPanel.layout();
		}
		if( _characterPanel != null ) {
			layoutCharacterPanel<GPOfflineCharacterSelectInfo>( _characterPanel );
		}
	}

	/// <summary>
	/// The character panel holds six slots in display order (blue 0, 2, 4; red 1, 3, 5), each its
	/// selection area (of type T) and its character viewer showing the team's emblem.
	/// </summary>
	internal static void layoutCharacterPanel<T>( AbstractGPCharacterSelectPanel characterPanel ) where T : AbstractGPCharacterSelectInfo
	{
		Transform panel = characterPanel.transform;
		var infos = new AbstractGPCharacterSelectInfo[BattleDef.GP_PLAYER_MAX];
		var viewers = new GPCharacterSelectViewer[infos.Length];
		var emblems = new Image[infos.Length];
		for( int i = 0; i < infos.Length; ++i ) {
			infos[i] = SceneLayout.part<T>( panel, "PlayerInfo" + i );
			viewers[i] = SceneLayout.part<GPCharacterSelectViewer>( panel, "CharacterViewer" + i );
			emblems[i] = SceneLayout.part<Image>( viewers[i].transform, "Emblem" );
		}
		SceneLayout.link( characterPanel, "_playerInfos", infos );
		SceneLayout.link( characterPanel, "_characterViewers", viewers );
		SceneLayout.link( characterPanel, "_emblems", emblems );
	}

	/// <summary>
	/// A button of the rule panel for the rule type: a move left or right changes its value,
	/// selecting it shows its caption, submit and cancel leave the panel.
	/// </summary>
	private RuleButton ruleButton( Transform panel, string name, RuleDef.RULE_TYPE type )
	{
		Button button = SceneLayout.button( panel, name, onSubmitRuleSelect );
		RuleButton rule = button.gameObject.AddComponent<RuleButton>();
		SceneLayout.link( rule, "_button", button );
		SceneLayout.link( rule, "_rule", type );
		SceneLayout.on( button.gameObject, EventTriggerType.Select, rule.OnSelect );
		SceneLayout.on( button.gameObject, EventTriggerType.Cancel, onCancelRuleSelect );
		return rule;
	}
}
