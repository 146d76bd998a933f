using UnityEngine;

/// <summary>
/// The grand prix internet battle UI's set-up, which its scene holds: its result UI.
/// </summary>
public partial class GPInternetMultiBattleUI
{
	[SerializeField] private GPInternetResultUI _gpInternetResultUI;

	//---------------------------------------------------------
	/// <summary>
	/// The result UI field's placeholder is of its declared base type, so the UI gives its own.
	/// </summary>
	protected override void Awake()
	{
		if( _gpInternetResultUI != null ) {
			_resultUI = _gpInternetResultUI;
		}
		base.Awake();
	}
}
