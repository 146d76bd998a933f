using UnityEngine;

/// <summary>
/// The grand prix internet free battle's set-up, which its scene holds: its battle UI.
/// </summary>
public partial class GPInetFreeMultiBattleScene
{
	[SerializeField] private GPInternetMultiBattleUI _internetUI;

	//---------------------------------------------------------
	/// <summary>
	/// A field of the abstract UI type gets no placeholder, so the scene gives its own UI before
	/// the states that hold it are made.
	/// </summary>
	protected override void Awake()
	{
		if( _ui == null ) {
			_ui = _internetUI;
		}
		base.Awake();
	}
}
