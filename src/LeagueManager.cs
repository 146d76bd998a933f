/*
 * Loads league definitions from a shared data pack and offers lookups and icon sprites for two
 * league kinds, standard and grand prix. init is a coroutine that must run to completion before
 * any query. It waits for the pack, takes four tables from it and then unloads the pack. Icon
 * images load separately: call startLoad…Icon, poll isLoaded…Icon, then call get…Icon, and the
 * getters return null until loading is done. Each query returns null while its table is null.
 * resetInternal releases the icon handles, destroys the tables and clears the handle fields, so
 * the icons can be loaded again afterwards.
 */
using System.Collections;
using UnityEngine;

/// リーグ管理クラス
public class LeagueManager : SingletonBase<LeagueManager> {
  //=========================================================================
  // セットアップ/破棄
  //=========================================================================
  public GPLeagueDefData gpLeagueDef {
    get { return _gpLeagueDef; }
  }

  //-----------------------------------------------------------
  // @brief 初期化 .
  // @return nothing
  //-----------------------------------------------------------
  public IEnumerator init() {
    ResourceManager resMgr = ResourceManager.getInstance();

    // 共通データ取得
    IHandle resHdl = resMgr.load("common_data_pack");
    // Yields one frame at a time until the pack is loaded, so the caller must keep stepping the
    // coroutine, for example through a coroutine runner. If loading never finishes, init never
    // finishes.
    while (!resMgr.isLoaded(resHdl)) {
      yield return null;
    }

    // スタンダードリーグデータ取得
    _stdLeagueDataTable =
        resMgr.cloneExcelData<LeagueDataTable>(resHdl, "LeagueDataTable");

    // Read-only through the gpLeagueDef property, which returns null before init has run and after
    // a reset.
    _gpLeagueDef =
        resMgr.cloneExcelData<GPLeagueDefData>(resHdl, "GPLeagueDefData");

    // グランプリ用リーグデータ取得
    _gpLeagueDataTable =
        resMgr.cloneExcelData<GPLeagueDataTable>(resHdl, "GPLeagueDataTable");

    // Only this table gets a null check and an initTable call here. resetInternal later calls
    // destroyTable on it as the matching teardown.
    if (_gpLeagueDataTable != null) {
      _gpLeagueDataTable.initTable();
    }

    _gpLeaguePointDataTable = resMgr.cloneExcelData<GPLeagueScoreDataTable>(
        resHdl, "GPLeagueScoreDataTable");

    // Releases the pack once all four tables have been taken from it. From here on the fields are
    // the only references the manager keeps.
    resMgr.unload(resHdl);
  }

  //-----------------------------------------------------------
  // @brief スタンダード : リーグデータを スコア値で検索 .
  // @param[in] score スコア値
  // @return リーグデータ
  //-----------------------------------------------------------
  public LeagueDataTable.LeagueData findStdLeagueByScore(uint score) {
    if (_stdLeagueDataTable == null) {
      return null;
    }
    return _stdLeagueDataTable.findByLeagueScore(score);
  }

  //-----------------------------------------------------------
  // @brief スタンダード : リーグ最高ランク取得 .
  // @return リーグデータ
  //-----------------------------------------------------------
  public LeagueDataTable.LeagueData getStdTopLeague() {
    if (_stdLeagueDataTable == null) {
      return null;
    }
    // Treats the last row as the top league, so a table with 5 rows returns the row at index 4.
    return _stdLeagueDataTable.getLeagueData(
        _stdLeagueDataTable.leagueDataCount - 1);
  }

  //-----------------------------------------------------------
  // @brief スタンダード : リーグアイコン画像の読み込み開始 .
  // @return nothing
  //-----------------------------------------------------------
  public void startLoadStdLeagueIcon() {
    // A second call keeps the existing handle, so the icon images are requested only once until
    // resetInternal clears the handle.
    if (_stdLeagueIconHdl != null) {
      return;
    }
    ResourceManager resMgr = ResourceManager.getInstance();
    _stdLeagueIconHdl = resMgr.load("ui/online_league_icon");
  }

  //-----------------------------------------------------------
  // @brief スタンダード : リーグアイコン画像が読み込まれているか .
  // @return 読み込んだかどうか
  //-----------------------------------------------------------
  public bool isLoadedStdLeagueIcon() {
    if (_stdLeagueIconHdl == null) {
      return false;
    }
    ResourceManager resMgr = ResourceManager.getInstance();
    return resMgr.isLoaded(_stdLeagueIconHdl);
  }

  //-----------------------------------------------------------
  // @brief スタンダード : リーグアイコン画像を取得 .
  // @param[in] leagueData リーグデータ
  // @return リーグアイコン
  //-----------------------------------------------------------
  public Sprite getStdLeagueIcon(LeagueDataTable.LeagueData leagueData) {
    // Returns null if loading has not been started, is still in progress, or no league was given.
    // Otherwise the sprite is looked up by the league's leagueIcon name.
    if (!isLoadedStdLeagueIcon()
        || _stdLeagueIconHdl == null
        || leagueData == null) {
      return null;
    }
    ResourceManager resMgr = ResourceManager.getInstance();
    return resMgr.getAsset<Sprite>(
        _stdLeagueIconHdl, leagueData.leagueIcon);
  }

  //-----------------------------------------------------------
  // @brief スタンダード : 小さいサイズのリーグアイコン画像を取得 .
  // @param[in] leagueData リーグデータ
  // @return リーグアイコン
  //-----------------------------------------------------------
  public Sprite getStdLeagueSmallIcon(LeagueDataTable.LeagueData leagueData) {
    if (!isLoadedStdLeagueIcon()
        || _stdLeagueIconHdl == null
        || leagueData == null) {
      return null;
    }
    ResourceManager resMgr = ResourceManager.getInstance();
    // Same guards as getStdLeagueIcon. Only the asset name differs, taken from leagueSmallIcon.
    return resMgr.getAsset<Sprite>(
        _stdLeagueIconHdl, leagueData.leagueSmallIcon);
  }

  //-----------------------------------------------------------
  // @brief グランプリ : リーグデータを種類で検索 .
  // @param[in] type リーグ種類
  // @return リーグデータ
  //-----------------------------------------------------------
  public GPLeagueDataTable.GPLeagueData findGpLeagueByType(
      GPLeagueTypedef.TYPE type) {
    if (_gpLeagueDataTable == null) {
      return null;
    }
    return _gpLeagueDataTable.findByType(type);
  }

  //-----------------------------------------------------------
  // @brief グランプリ : リーグデータを スコア値で検索 .
  // @param[in] score スコア値
  // @return リーグデータ
  //-----------------------------------------------------------
  public GPLeagueDataTable.GPLeagueData findGpLeagueByScore(uint score) {
    if (_gpLeagueDataTable == null) {
      return null;
    }
    return _gpLeagueDataTable.findByLeagueScore(score);
  }

  //-----------------------------------------------------------
  // @brief グランプリ : リーグ最高ランク取得 .
  // @return リーグデータ
  //-----------------------------------------------------------
  public GPLeagueDataTable.GPLeagueData getGpTopLeague() {
    if (_gpLeagueDataTable == null) {
      return null;
    }
    // Same rule as the standard table: the last row counts as the top grand prix league.
    return _gpLeagueDataTable.getGPLeagueData(
        _gpLeagueDataTable.gpLeagueDataCount - 1);
  }

  //-----------------------------------------------------------
  // @brief グランプリ : リーグ勝ち負け 変化
  // @param[in] gpLeaguePointAverageDiff スコア差
  // @return リーグスコアデータ
  //-----------------------------------------------------------
  public GPLeagueScoreDataTable.GPLeagueScoreData
      findGpLeagueScoreByPointAverageDiff(int gpLeaguePointAverageDiff) {
    if (_gpLeaguePointDataTable == null) {
      return null;
    }
    // Takes a signed difference, so negative values are passed on to the score table as they are.
    return _gpLeaguePointDataTable.findByLeaguePointAverageDiff(
        gpLeaguePointAverageDiff);
  }

  //-----------------------------------------------------------
  // @brief グランプリ : リーグアイコン画像の読み込み開始 .
  // @return nothing
  //-----------------------------------------------------------
  public void startLoadGpLeagueIcon() {
    if (_gpLeagueIconHdl != null) {
      return;
    }
    ResourceManager resMgr = ResourceManager.getInstance();
    // Uses its own handle and resource path, separate from the standard icons, so the two sets
    // load and unload on their own.
    _gpLeagueIconHdl = resMgr.load("ui/online_gp_league_icon");
  }

  //-----------------------------------------------------------
  // @brief グランプリ : リーグアイコン画像が読み込まれているか .
  // @return 読み込んだかどうか
  //-----------------------------------------------------------
  public bool isLoadedGpLeagueIcon() {
    if (_gpLeagueIconHdl == null) {
      return false;
    }
    ResourceManager resMgr = ResourceManager.getInstance();
    return resMgr.isLoaded(_gpLeagueIconHdl);
  }

  //-----------------------------------------------------------
  // @brief グランプリ : リーグアイコン画像を取得 .
  // @param[in] gpLeagueData リーグデータ
  // @return リーグアイコン
  //-----------------------------------------------------------
  public Sprite getGpLeagueIcon(
      GPLeagueDataTable.GPLeagueData gpLeagueData) {
    // Returns null if the grand prix icons are not loaded or no league was given. Otherwise the
    // sprite is looked up by largeIconName.
    if (!isLoadedGpLeagueIcon()
        || _gpLeagueIconHdl == null
        || gpLeagueData == null) {
      return null;
    }
    ResourceManager resMgr = ResourceManager.getInstance();
    return resMgr.getAsset<Sprite>(
        _gpLeagueIconHdl, gpLeagueData.largeIconName);
  }

  //-----------------------------------------------------------
  // @brief グランプリ : 小さいサイズのリーグアイコン画像を取得 .
  // @param[in] gpLeagueData リーグデータ
  // @return リーグアイコン
  //-----------------------------------------------------------
  public Sprite getGpLeagueSmallIcon(
      GPLeagueDataTable.GPLeagueData gpLeagueData) {
    // Same guards as getGpLeagueIcon, with the sprite looked up by smallIconName.
    if (!isLoadedGpLeagueIcon()
        || _gpLeagueIconHdl == null
        || gpLeagueData == null) {
      return null;
    }
    ResourceManager resMgr = ResourceManager.getInstance();
    return resMgr.getAsset<Sprite>(
        _gpLeagueIconHdl, gpLeagueData.smallIconName);
  }

  //-----------------------------------------------------------
  // @brief リセット .
  // @return nothing
  //-----------------------------------------------------------
  protected override void resetInternal() {
    // Base reset runs first, before this class releases its own resources.
    base.resetInternal();

    // ハンドル開放
    ResourceManager resMgr
        = SingletonBaseWithGameObject<ResourceManager>.getInstance();
    // The resource manager is fetched through SingletonBaseWithGameObject and checked for null. If
    // it is missing, the handles are not unloaded, but they are still cleared below.
    if (resMgr != null) {
      if (_stdLeagueIconHdl != null) {
        resMgr.unload(_stdLeagueIconHdl);
      }
      if (_gpLeagueIconHdl != null) {
        resMgr.unload(_gpLeagueIconHdl);
      }
    }
    // Clearing both handles lets startLoadStdLeagueIcon and startLoadGpLeagueIcon issue new loads
    // after a reset, instead of returning early.
    _stdLeagueIconHdl = null;
    _gpLeagueIconHdl = null;

    // destroyTable is called on the two tables that have one, before their fields are handed to
    // ResetUtility.
    if (_stdLeagueDataTable != null) {
      _stdLeagueDataTable.destroyTable();
    }
    if (_gpLeagueDataTable != null) {
      _gpLeagueDataTable.destroyTable();
    }

    // Each field is passed by ref, so ResetUtility can release the object and reassign the field
    // itself.
    ResetUtility.destroy(ref _stdLeagueDataTable);
    ResetUtility.destroy(ref _gpLeagueDef);
    ResetUtility.destroy(ref _gpLeagueDataTable);
    ResetUtility.destroy(ref _gpLeaguePointDataTable);
  }

  //=========================================================================
  // フィールド
  //=========================================================================
  // スタンダード
  /// データテーブル : リーグ
  private LeagueDataTable _stdLeagueDataTable;
  /// リソースハンドル : リーグアイコン
  private IHandle _stdLeagueIconHdl;

  // グランプリ
  private GPLeagueDefData _gpLeagueDef;
  /// データテーブル : リーグ
  private GPLeagueDataTable _gpLeagueDataTable;
  /// データテーブル : スコア
  private GPLeagueScoreDataTable _gpLeaguePointDataTable;
  /// リソースハンドル : リーグアイコン
  private IHandle _gpLeagueIconHdl;
}
