/*
 * Translates between the GAME_MODE enum and one boolean kept in save data under the last-play-info
 * GAME_MODE slot, so the last chosen mode can be stored and read back. Two static tables hold the
 * mapping in each direction: false means STANDARD and true means GRAND_PRIX. setGameMode maps a
 * mode to its flag and writes it through SaveDataManager's systemData. getGameMode reads the flag
 * back and maps it to a mode.
 */
using System.Collections.Generic;
using GamePlayInfoDef;

/// 最終プレイ情報アダプタクラス
public class LastPlayInfoAdapter : SingletonBase<LastPlayInfoAdapter> {
  //=========================================================================
  // 定数/static定数/enum宣言
  //=========================================================================
  /// スタンダードフラグ
  private const bool GAME_MODE_STANDARD_FLAG = false;
  /// グランプリフラグ
  private const bool GAME_MODE_GRAND_PRIX_FLAG = true;

  /// GameMode → SaveData用フラグ 変換テーブル
  private static readonly Dictionary<GAME_MODE, bool>
      GAME_MODE_TO_SAVE_DATA_FLAGS = new Dictionary<GAME_MODE, bool>(2) {
      { GAME_MODE.STANDARD, GAME_MODE_STANDARD_FLAG },
      { GAME_MODE.GRAND_PRIX, GAME_MODE_GRAND_PRIX_FLAG }
  };

  /// SaveData用フラグ → GameMode 変換テーブル
  private static readonly Dictionary<bool, GAME_MODE>
      SAVE_DATA_FLAG_TO_GAME_MODE = new Dictionary<bool, GAME_MODE>(2) {
      { GAME_MODE_STANDARD_FLAG, GAME_MODE.STANDARD },
      { GAME_MODE_GRAND_PRIX_FLAG, GAME_MODE.GRAND_PRIX }
  };

  //=========================================================================
  // コンストラクタ
  //=========================================================================
  //-----------------------------------------------------------
  // @brief コンストラクタ
  //-----------------------------------------------------------
  public LastPlayInfoAdapter() {
  }

  //=========================================================================
  // セットアップ/破棄
  //=========================================================================
  //-----------------------------------------------------------
  // @brief ゲームモードを設定する .
  // @param[in] gameMode ゲームモード
  // @return nothing
  //-----------------------------------------------------------
  public void setGameMode(GAME_MODE gameMode) {
    bool saveDataFlag = false;
    // Only STANDARD and GRAND_PRIX have entries, so any other mode, such as INVALID, returns here
    // and leaves the saved flag unchanged.
    if (!GAME_MODE_TO_SAVE_DATA_FLAGS.TryGetValue(gameMode, out saveDataFlag)) {
      return;
    }
    SaveDataManager saveDataMgr = SaveDataManager.getInstance();
    // Writes to the same GAME_MODE slot that getGameMode reads, so a mode set here is the mode
    // returned there.
    saveDataMgr.systemData.setLastPlayInfo(
        SaveDataManager.SystemData.LAST_PLAY_INFO.GAME_MODE, saveDataFlag);
  }


  //=========================================================================
  // クエリー
  //=========================================================================
  //-----------------------------------------------------------
  // @brief ゲームモードを取得する .
  // @return ゲームモード
  //-----------------------------------------------------------
  public GAME_MODE getGameMode() {
    SaveDataManager saveDataMgr = SaveDataManager.getInstance();
    // Both false and true are keys in the reverse table, so the lookup below finds every possible
    // flag and the INVALID return is only a guard.
    bool saveDataFlag = saveDataMgr.systemData.getLastPlayInfo(
        SaveDataManager.SystemData.LAST_PLAY_INFO.GAME_MODE);

    // TryGetValue always assigns its out value, so this start value only matters for readability.
    GAME_MODE gameMode = GAME_MODE.INVALID;
    if (!SAVE_DATA_FLAG_TO_GAME_MODE.TryGetValue(saveDataFlag, out gameMode)) {
      return GAME_MODE.INVALID;
    }
    return gameMode;
  }
}
