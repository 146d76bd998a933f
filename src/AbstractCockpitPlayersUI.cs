using UnityEngine;
using UnityEngine.UI;

/**
 * プレイヤー情報UI基底クラス
 */
public abstract class AbstractCockpitPlayersUI : MonoBehaviour
{
    /**
     * 初期化
     * @param   playerIndices   表示するプレイヤーリスト
     * @param   winNum          1試合の勝利数
     * @param   comHdl          通信クラス
     * @param   comUIHdl        コネクション情報UI
     */
    public abstract void init(int[] playerIndices, int winNum, IHandle comHdl, IHandle comUIHdl);

    /**
     * プレイヤー名変更
     * @param   playerIndex     プレイヤーインデックス
     * @param   playerName      プレイヤー名
     */
    public abstract void setPlayerName(int playerIndex, string playerName);

    /**
     * プレイヤー名変更
     * @param   playerIndex     プレイヤーインデックス
     * @param   playerName      プレイヤー名
     * @param   localeKey       プレイヤー名のロケールキー
    */
    public abstract void setPlayerName(int playerIndex, string playerName, string localeKey);

    /**
     * 死亡時のUI表示を実行
     * @param   playerIndex   プレイヤーインデックス
     */
    public abstract void dispDeathUI(int playerIndex);

    /**
     * UI表示をリセット
     * @param   playerIndex     プレイヤーインデックス
     */
    public abstract void resetDeathUI(int playerIndex);

    /**
     * 全キャラクターの死亡UIをリセット
     */
    public abstract void resetAllDeathUIs();

    /**
     * キャラクターのアイコン画像を変更
     * @param   playerIndex     プレイヤーインデックス
     * @param   icon            通常アイコン
     * @param   deadIcon        死亡時のアイコン
     */
    public abstract void setCharacterIcon(int playerIndex, Sprite icon, Sprite deadIcon);

    /**
     * プレイヤー勝利数変更(※2on2以上の試合で使用するものなので、処理を持たない)
     * @param   playerIndex     プレイヤーインデックス
     * @param   value           設定値
     */
    public virtual void setWinUI(int playerIndex, int value)
    {
    }
}
