/// <summary>
/// シーンの名前を登録したクラス.
/// </summary>
public static class SceneNames {
    // 各シーンの名前を登録しています.
    public const string ENTRY = "Entry";
    /// <summary>
    /// These are compile-time constants, so their values are copied into each call site and
    /// changing one needs a rebuild of code that uses it. Each value must equal the scene name
    /// exactly, because isValidName compares with case-sensitive string equality.
    /// </summary>
    public const string TITLE = "Title";
    public const string MAIN_MENU = "MainMenu";
    /// <summary>
    /// The stored scene name does not match this constant's name, so callers should load this scene
    /// through the constant rather than by spelling a name themselves.
    /// </summary>
    public const string OPTION = "Option_Steam";
    public const string OFFLINE_READY = "OfflineReady";
    public const string LOCAL_BATTLE = "LocalBattle";
    public const string RESULT = "Result";
    public const string SAVE_DATA_SELECT = "SaveDataSelect";
    public const string WORLD_MAP = "WorldMap";
    public const string MOVIE_PLAY = "MoviePlay";
    public const string COMMON_MOVIE_PLAY = "CommonMoviePlay";
    public const string STAGE_SETUP = "StageSetup";
    public const string STORY_BATTLE = "StoryBattle";
    public const string WORLD_RESULT = "WorldResult";
    public const string LOCAL_NET_READY = "LocalNetReady";
    public const string INTERNET_READY = "InternetReady";
    public const string SHOP = "Shop";
    public const string RESET = "Reset";
    public const string LOCAL_NET_BATTLE = "LocalNetBattle";
    public const string LOCAL_NET_RESULT = "LocalNetResult";
    public const string INET_FREE_BATTLE = "InetFreeBattle";
    public const string INET_LEAGUE_BATTLE = "InetLeagueBattle";
    public const string INET_FREE_RESULT = "InetFreeResult";
    public const string INET_LEAGUE_RESULT = "InetLeagueResult";

    // デバッグ用のシーンです.
    public const string GP_INET_FREE_MULTI_BATTLE = "GPInetFreeMultiBattle";
    /// <summary>
    /// isValidName accepts these debug names through its second comparison group, so they pass
    /// validation alongside the regular scenes.
    /// </summary>
    public const string GP_INTERNET_READY = "GPInternetReady";
    public const string GP_INET_LEAGUE_MULTI_BATTLE = "GPInetLeagueMultiBattle";
    public const string GP_LOCAL_NET_MULTI_BATTLE = "GPLocalNetMultiBattle";
    public const string GP_LOCAL_NET_READY = "GPLocalNetReady";
    public const string GP_MAIN_MENU = "GPMainMenu";
    public const string GP_OFFLINE_MULTI_BATTLE = "GPOfflineMultiBattle";
    public const string GP_OFFLINE_READY = "GPOfflineReady";

    /// <summary>
    /// ムービーファイルに対応したムービー再生シーンを取得.
    /// </summary>
    /// <param name="movieFile">ムービーファイル名.</param>
    /// <returns>ムービーシーン.</returns>
    public static string GetMovieScene(string movieFile) {
        // Whatever file name is given, including null, the result is MOVIE_PLAY, so every movie
        // file maps to the same playback scene.
        return MOVIE_PLAY;
    }

    /// <summary>
    /// ムービー再生シーンの時に呼ばれたらムービーシーンの名前を返す.
    /// </summary>
    /// <returns>ムービーシーン.</returns>
    public static string MoviePlayScene() {
        // Reads the current movie request from the shared scene parameters. movieKey picks the
        // movie entry from StoryManager, and movieIndex picks one file from that entry's
        // movieFiles.
        GameSceneManager gameSceneMgr = GameSceneManager.getInstance();
        StoryManager storyMgr = StoryManager.getInstance();
        MovieDataTable.MovieData movieData = storyMgr.getMovieData(gameSceneMgr.param.movieParam.movieKey);
        // If movieIndex is outside movieFiles, this line throws instead of returning a name; for
        // example, index 2 on a two-file entry fails. It also throws if getMovieData gives null.
        return GetMovieScene(movieData.movieFiles[gameSceneMgr.param.movieParam.movieIndex]);
    }

    /// <summary>
    /// その名前のシーンが存在するか.
    /// </summary>
    /// <param name="sceneName">シーン名.</param>
    /// <returns>存在するならtrue.</returns>
    public static bool isValidName(string sceneName) {
        // Starts false and ORs in two groups of comparisons, regular scenes first and then debug
        // scenes, so a name that matches either group returns true.
        bool isSuccess = false;
        // String == compares contents, so null input or a differently cased name such as "title"
        // yields false rather than throwing.
        isSuccess |= sceneName == ENTRY ||
            sceneName == TITLE ||
            sceneName == MAIN_MENU ||
            sceneName == OPTION ||
            sceneName == OFFLINE_READY ||
            sceneName == LOCAL_BATTLE ||
            sceneName == RESULT ||
            sceneName == SAVE_DATA_SELECT ||
            sceneName == WORLD_MAP ||
            sceneName == MOVIE_PLAY ||
            sceneName == COMMON_MOVIE_PLAY ||
            sceneName == STAGE_SETUP ||
            sceneName == STORY_BATTLE ||
            sceneName == WORLD_RESULT ||
            sceneName == INTERNET_READY ||
            sceneName == SHOP ||
            sceneName == RESET ||
            sceneName == INET_FREE_BATTLE ||
            sceneName == INET_LEAGUE_BATTLE ||
            sceneName == INET_FREE_RESULT ||
            sceneName == INET_LEAGUE_RESULT;
        isSuccess |= sceneName == GP_INET_FREE_MULTI_BATTLE ||
            sceneName == GP_INTERNET_READY ||
            sceneName == GP_INET_LEAGUE_MULTI_BATTLE ||
            sceneName == GP_LOCAL_NET_MULTI_BATTLE ||
            sceneName == GP_LOCAL_NET_READY ||
            sceneName == GP_MAIN_MENU ||
            sceneName == GP_OFFLINE_MULTI_BATTLE ||
            sceneName == GP_OFFLINE_READY;
        return isSuccess;
    }
}
