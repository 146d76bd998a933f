using UnityEngine;

/// <summary>
/// The offline battle set-up screen as its scene holds it: the rule, stage and character panels
/// joined to the scene's handlers.
/// </summary>
public partial class OfflineReadyUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The rule buttons submit and cancel the rules, the stage items submit the stage, and the
	/// character panel gets its players' selection areas.
	/// </summary>
	private void Awake()
	{
		if( _rulePanel != null ) {
			_rulePanel.layout( onSubmitRuleSelect, onCancelRuleSelect );
		}
		if( _stagePanel != null ) {
			_stagePanel.layout( onSubmitStageSelect );
		}
		if( _characterPanel != null ) {
			_characterPanel.layoutPlayerInfos();
		}
	}
}
