/// <summary>
/// The grand prix internet result's set-up, which its scene holds.
/// </summary>
public partial class GPInternetResultUI
{
	//---------------------------------------------------------
	/// <summary>
	/// The result animator's controller and the closing choices.
	/// </summary>
	private void Start()
	{
		layoutResult();
	}
}
