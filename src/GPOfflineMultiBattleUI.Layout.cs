using UnityEngine;

/// <summary>
/// The offline grand prix battle UI's set-up, which its scene holds: its result UI.
/// </summary>
public partial class GPOfflineMultiBattleUI
{
	[SerializeField] private GPResultUI _gpResultUI;

	//---------------------------------------------------------
	/// <summary>
	/// The result UI field's placeholder is of its declared base type, so the UI gives its own.
	/// </summary>
	protected override void Awake()
	{
		if( _gpResultUI != null ) {
			_resultUI = _gpResultUI;
		}
		base.Awake();
	}
}
