/// <summary>
/// The offline grand prix result's set-up, which its scene holds.
/// </summary>
public partial class GPResultUI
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
