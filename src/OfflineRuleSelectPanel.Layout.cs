using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using RuleID = RuleDef.RULE_TYPE;

/// <summary>
/// The offline rule list's set-up, which its scene holds.
/// </summary>
public partial class OfflineRuleSelectPanel
{
	//---------------------------------------------------------
	/// <summary>
	/// Each rule button shows its own rule and is a button on its own object (left and right
	/// change its value), top to bottom: battle type, player max, NPC type, set count, time,
	/// start point, revenge cart, pressure block, skull, skill; the first is selected when the
	/// panel opens. Submit on any of them goes on, cancel goes back; selecting one shows its
	/// caption.
	/// </summary>
	public void layout( UnityAction onSubmit, UnityAction onCancel )
	{
		RuleButton[] rules = { _battleTypeButton, _playerMaxButton, _npcTypeButton, _setCountButton, _timeLimitButton,
			_startPointButton, _revengeCartButton, _pressureBlockButton, _skullButton, _skillButton };
		RuleID[] types = { RuleID.TEAM_BATTLE, RuleID.PLAYER_MAX, RuleID.NPC_TYPE, RuleID.SET_COUNT, RuleID.TIME,
			RuleID.START_POINT, RuleID.REVENGE_CART, RuleID.PRESSURE_BLOCK, RuleID.SKULL, RuleID.SKILL };
		Selectable[] buttons = new Selectable[rules.Length];
		for( int i = 0; i < rules.Length; ++i ) {
			RuleButton rule = rules[i];
			rule.setRuleType( types[i] );
			buttons[i] = SceneLayout.button( rule.gameObject, onSubmit );
			SceneLayout.link( rule, "_button", buttons[i] );
			SceneLayout.on( rule.gameObject, EventTriggerType.Cancel, onCancel );
			SceneLayout.on( rule.gameObject, EventTriggerType.Select, rule.OnSelect );
		}
		SceneLayout.column( buttons );
		firstSelectedObject = buttons[0].gameObject;
	}
}
