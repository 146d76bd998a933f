using UnityEngine;

/// <summary>
/// The grand prix internet league battle's set-up, which its scene holds: its battle UI, the same
/// as the free battle's.
/// </summary>
public partial class GPInetLeagueMultiBattleScene
{
	[SerializeField] private GPInternetMultiBattleUI _internetUI;

	//---------------------------------------------------------
	/// <summary>
	/// The abstract UI field gets no placeholder: the scene gives its own before its states are made.
	/// </summary>
	protected override void Awake()
	{
		if( _ui == null ) {
			_ui = _internetUI;
		}
		base.Awake();
	}
}
