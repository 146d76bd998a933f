/// <summary>
/// GP[ネットワーク]キャラ選択パネル: caption indices.
/// </summary>
public partial class GPNetworkCharacterSelectPanel
{
	/// <summary>Caption index (into the panel's caption keys) of each way of naming the players.</summary>
	private struct STR_PLAYER_NAME_TYPE
	{
		public const int PLAYER_NUMBER = 0;
	}
}
