using UnityEngine;

/// <summary>
/// The offline grand prix battle UI's set-up, which its scene holds: its result UI.
/// </summary>
public partial class GPOfflineMultiBattleUI
{
	[SerializeField] private GPResultUI _gpResultUI;

	//---------------------------------------------------------
	/// <summary>
	/// A field of the abstract result UI type gets no placeholder, so the UI gives its own.
	/// </summary>
	protected override void Awake()
	{
		if( _resultUI == null ) {
			_resultUI = _gpResultUI;
		}
		base.Awake();
	}
}
