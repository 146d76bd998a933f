using UnityEngine.EventSystems;

/// <summary>
/// The rule panel that a rule button reports to.
/// </summary>
public interface IRuleSelect
{
	/// <summary>Plays the panel's arrow for an up or down move.</summary>
	void startArrowAnimation( MoveDirection moveDirection );

	/// <summary>Shows this caption for the selected value.</summary>
	void setCaption( string showString );

	/// <summary>Called when the button is selected.</summary>
	void onSelectCallback( RuleButton ruleButton );
}
