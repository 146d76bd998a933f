/// <summary>
/// グランプリインターネット対戦バトルUIクラス
/// </summary>
public partial class GPInternetMultiBattleUI : AbstractGPNetworkMultiBattleUIBase
{
    public void setGetGpLeagueIconInterface(GPInternetResultUI.IGetGpLeagueIcon getInterface)
    {
        // Forwards the league icon provider only when _resultUI is a GPInternetResultUI; otherwise
        // nothing happens.
        GPInternetResultUI resultUI = _resultUI as GPInternetResultUI;
        if (resultUI == null)
        {
            return;
        }
        
        resultUI.setGetGpLeagueIconInterface(getInterface);
    }
}
