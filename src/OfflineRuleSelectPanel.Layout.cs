using UnityEngine.Events;

using RuleID = RuleDef.RULE_TYPE;

/// <summary>
/// The offline rule list's set-up, which its scene holds.
/// </summary>
public partial class OfflineRuleSelectPanel
{
	//---------------------------------------------------------
	/// <summary>
	/// The rule buttons, top to bottom: battle type, player max, NPC type, set count, time,
	/// start point, revenge cart, pressure block, skull, skill.
	/// </summary>
	public void layout( UnityAction onSubmit, UnityAction onCancel )
	{
		RuleButton[] rules = { _battleTypeButton, _playerMaxButton, _npcTypeButton, _setCountButton, _timeLimitButton,
			_startPointButton, _revengeCartButton, _pressureBlockButton, _skullButton, _skillButton };
		RuleID[] types = { RuleID.TEAM_BATTLE, RuleID.PLAYER_MAX, RuleID.NPC_TYPE, RuleID.SET_COUNT, RuleID.TIME,
			RuleID.START_POINT, RuleID.REVENGE_CART, RuleID.PRESSURE_BLOCK, RuleID.SKULL, RuleID.SKILL };
		firstSelectedObject = SceneLayout.rules( rules, types, onSubmit, onCancel );
	}
}
