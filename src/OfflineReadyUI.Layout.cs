using UnityEngine;

/// <summary>
/// The offline battle set-up screen as its scene holds it: the rule, stage and character panels
/// joined to the scene's handlers, and the panels' animators.
/// </summary>
public partial class OfflineReadyUI
{
	/// <summary>The state that a panel's animator enters once the panel is shown (PanelButtonSelector waits for it).</summary>
	private const string PANEL_DISPLAY_STATE = "NetworkReadyPanelDisplay";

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

	/// <summary>
	/// A panel's animator goes to its display state when the panel turns it active, as its
	/// controller's transition does (the animator stand-in has no transitions).
	/// </summary>
	private void LateUpdate()
	{
		foreach( PanelButtonSelector panel in new PanelButtonSelector[] { _rulePanel, _stagePanel, _characterPanel } ) {
			Animator animator = panel != null ? panel.animator : null;
			if( animator != null && animator.isActiveAndEnabled && animator.GetBool( UIUtility.ISACTIVE_BOOL ) ) {
				animator.Play( PANEL_DISPLAY_STATE );
			}
		}
	}
}
