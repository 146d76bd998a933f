using UnityEngine;

/// <summary>
/// The offline grand prix battle's set-up, which its scene holds: its battle UI.
/// </summary>
public partial class GPOfflineMultiBattleScene
{
	[SerializeField] private GPOfflineMultiBattleUI _offlineUI;

	//---------------------------------------------------------
	/// <summary>
	/// A field of the abstract UI type gets no placeholder, so the scene gives its own UI before
	/// the states that hold it are made.
	/// </summary>
	protected override void Awake()
	{
		if( _ui == null ) {
			_ui = _offlineUI;
		}
		base.Awake();
	}
}
