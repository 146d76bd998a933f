/*
 * Opens a web page through Unity's Application.OpenURL, and isWebPageOpen always returns false
 * without checking any browser state.
 */
using UnityEngine;
using lorranex.account;

public static class WebUtility
{
    public static void showWebPage(Uid uid, string urlString)
    {
        urlString += '\0';
        Application.OpenURL(urlString);
    }

    /// <summary> 設定用のブラウザが開いているか.※開くタイミング遅いとバレるのでやや重いのでInput時のみ呼ぶようにしてください. </summary>
    public static bool isWebPageOpen()
    {
        // もう使ってない
        return false;
    }
}
