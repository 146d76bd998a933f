using Steamworks;

/**
  ネットワークのMonoBehavioerをシングルトンで実装しているシングルトン　
 */
public partial class NetworkManager : SingletonBaseWithGameObject<NetworkManager> {
    // サーバ部分で使う定義
    public const int STATION_INDEX_INVALID = -1; // 無効なステーション番号
    public const int STATION_ID_INVALID = -1; // 無効なステーションID
    public const int SETUP_RETRY_COUNT = 3; // セットアップの再試行回数
    public const float SETUP_TIMEOUT = 2.0F; // セットアップのタイムアウト
    public const int MAX_CONNECTIONS = 64; // 最大コネクション
    public const int UDPP2P_PORT = 25002; // ポート番号
    public const int STATION_MAX = 6; // クライアントの個数
    public const int PLAYER_MAX_IN_STATION = 3; //ステーション毎の最大プレイヤ数
    public const int PLAYER_NUM = 8; // players in a room
    public const int STATION_NUM = 4; // stations in a local room
    public const int CTRL_ENABLE_NUM = 2; // controllers in a station (main and sub)
    public const int INVALID_PLAYER_INDEX = -1; // 無効なプレイヤー番号
    public const uint INVALID_ROOM_ID = 0; // 無効なルームID
    private const int DEFAULT_ROOM_ID_MIN = 1; // デフォルトのルーム番号の最小値
    private const int DEFAULT_ROOM_ID_MAX = 10000; // デフォルトのルーム番号の最大値
    private const int INET_ROOM_ID_MIN = 1; // インターネットのルーム番号の最小値
    private const int INET_ROOM_ID_MAX = 1000000; // インターネットのルーム番号の最大値
    private const int ROOM_DATA_MAX = 128; // ルームのデータサイズ
    private const ulong LOCAL_COM_ID = 0x0000000000000000UL; // ローカルの共通ID
    private const string WIRELESS_CRYPTO_KEY = "YOUR_WIRELESS_CRYPTO_KEY"; // 暗号キー

    // 尺度
    private const uint KB = 1024;
    private const uint MB = 1048576;
    /**
      同期のパケットの設定
     */
    // レディ中の開始時のディレイ数
    private const int START_SYNC_ARG_READY_DELAY = 8;
    // レディ中のパケット送信の間隔
    private const int START_SYNC_ARG_READY_SEND_PERIOD = 1;
    // バトル中のパケット送信の間隔
    private const int START_SYNC_ARG_BATTLE_SEND_PERIOD = 2;
    /**
      クローンのパケットの設定
     */
    // レディ中のパケット送信の間隔
    private const int START_CLONE_ARG_READY_SEND_PERIOD = 2;

    // 共同プレイ中のステート
    // JointState stands again in NetworkManager.SyncStateAndTypes.cs as the struct the code uses; that copy is built.
#if DUPLICATE_DEFINITION
    private enum JointState : uint {
        INVALID, // ステートが無効
        ONLY_HOST_IS_IN_ROOM = 1U << 0, // ルームにホストが居る状態
        ONLY_LOCAL_IS_IN_ROOM = 1U << 1, // ルームにローカルが居る状態
        ALL_IS_IN_ROOM = 1U << 2,
        UPDATE_ROOM_INFO_FOR_JOIN_STARTED = 1U << 3, // 参加者用にルーム情報の更新を開始した状態
        UPDATE_ROOM_INFO_FOR_JOIN_ENDED = 1U << 4, // 参加者用にルーム情報の更新を終了した状態
        REQUEST_ROOM_INFO_FOR_JOIN_STARTED = 1U << 5, // 参加者用にルーム情報の取得を開始した状態
        REQUEST_ROOM_INFO_FOR_JOIN_ENDED = 1U << 6, // 参加者用にルーム情報の取得を終了した状態
    } // ネットワークマネージャの共同プレイのステート
#endif
    JointState JOINT_STATE;
    const uint SYNC_INPUT_DELAY_MIN = 1;
    const uint SYNC_INPUT_DELAY_MAX = 12;
    // 通信経路
    private ITransportState _curTransportState = null;

    private bool _enable = false; // 有効フラグ
    private bool _inBattle = false; // バトル中フラグ

    // 一時的に使用する結果
    private PiaPlugin.Result _tmpResult = default(PiaPlugin.Result);
    // 一時的に使用結果
    private SteamworksNetwork.Result _tmpResultSteam = SteamworksNetwork.Result.NONE;
    // 結果を取得する際に決定した参加者の数
    private int _jointMemberCount = 0;
    // 受信者のメンバー数の送信待ち
    private bool _jointGuestMemberCountSend = false;
    // 一時的に使用するセッション番号
    private int _tmpJointSessionIndex = 0;
    // 一時的に使用するルーム番号
    private uint _tmpRoomId = INVALID_ROOM_ID;
    // OSに殺された場合に呼ばれる
    private OnDisconnectByOS _onDisconnectByOS = null;
    // エラーの種類
    private ERROR_TYPE _error = ERROR_TYPE.INVALID;
    // ルームの切り替えの処理中かどうか
    private bool _roomMigrating = false;
    // ルーム内かどうか
    private bool _roomJointed = false;
    // タイムアウトする時間
    private float _disconnectWaitTime = 0f;

    // メンバー番号テーブルを通知する間隔
    const float MEMBER_ID_TABLE_ADVATISE_INTERVAL = 1f;
    // ネットワーク受信バッファサイズ
    const int PACKET_BUFFER_SIZE = 1536;
    // メンバー番号テーブルを通知するタイマー
    float _memberIdTableAdvatiseTimer = 0f;

    CSteamID _jointCreateLobbyId = CSteamID.Nil;
    bool _jointCreateLobbyIdWait = false;
    int _jointGuestMemberCount = 0;
    bool _jointGuestMemberCountWait = false;

    private FsmSystem _fsm = new FsmSystem();
    private FsmSystem _fsmSub = new FsmSystem();
    private FsmSystem _fsmJoint = new FsmSystem();
    private StartParam _startParam = default(StartParam);
    private CloneState _stateClone = new CloneState();
    private SyncState _stateSync = new SyncState();

    private ErrorResult _errResult = new ErrorResult();
    // Steamwork経由でアクセスするネットワーク
    private SteamworksNetwork _steamworksNetwork = new SteamworksNetwork();
    // ルーム
    private CSteamID _jointLobbyId = CSteamID.Nil;
    // セッション作成用の設定
    private CreateSessionSetting _tmpCreateSessionArg = new CreateSessionSetting();
    // 参加用のセッション作成用の設定
    private  CreateSessionSetting _tmpJointSessionArg = new CreateSessionSetting();
    // 一時的に使用するプレイヤ操作の有無
    private bool[] _tmpCtrlEnables = new bool[PLAYER_MAX_IN_STATION];
    // OSフック情報
    private OSHookInfo _osHookInfo = OSHookInfo.DEFAULT;
    // ルーム内容
    private Member[] _members = new Member[STATION_MAX];
    private Member[] _orderedMembers = new Member[STATION_MAX];
    // 参加者のIDリスト
    private CSteamID[] _jointMemberIdList = new CSteamID[STATION_MAX];
    // プレイヤのID表
    private CSteamID[] _memberIdTable = new CSteamID[STATION_MAX];

    /// <summary>ネットワークの種類</summary>
    public NET_TYPE netType {
        get { return _startParam.netType; }
    }
    /// <summary>初期化時</summary>
    public bool isInit {
        get { return _fsm.isState("init"); }
    }
    /// <summary>スタート時</summary>
    public bool isStarting {
        get { return _fsm.isState("start"); }
    }
    /// <summary>スタートが完了したとき</summary>
    public bool isStarted {
        get { return _fsm.isState("started"); }
    }
    /// <summary>セッションの受信が完了したとき</summary>
    public bool isSearched {
        get { return _fsm.isState("searched"); }
    }
    /// <summary>切断時</summary>
    public bool isDisconnect {
        get { return _fsm.isState("leaveJoint") || _fsm.isState("disconnect"); }
    }
    /// <summary>エラー発生時</summary>
    public bool isError {
        get { return _fsm.isState("error"); }
    }
    /// <summary>ホストか</summary>
    public bool isHost {
        get { return _curTransportState.isHost; }
    }
    /// <summary>ルームのリーダーか</summary>
    public bool isLocalHost {
        get { return _curTransportState.isLocalHost; }
    }
    /// <summary>ルームに入っているか</summary>
    public bool isInRoom {
        get { return _curTransportState.isInRoom; }
    }
    /// <summary>ルームのマイグレーション中か</summary>
    public bool isRoomMigrating {
        get { return _roomMigrating; }
    }
    /// <summary>ルームに既に入っているか</summary>
    public bool isRoomJointed {
        get { return !isRoomMigrating && _roomJointed; }
    }
    /// <summary>準備が完了しているか</summary>
    public bool isReady {
        get { return _curTransportState.isReady && _curTransportState.isExistsHost; }
    }
    /// <summary>準備が完了しているか</summary>
    public bool getReady {
        get { return _curTransportState.isReady; }
    }
    /// <summary>準備が完了しているか</summary>
    public bool getExistsHost {
        get { return _curTransportState.isExistsHost; }
    }
    /// <summary>同期が開始しているか</summary>
    public bool isClone {
        get { return _stateClone.isClone; }
    }
    /// <summary>フレーム送信が開始しているか</summary>
    public bool isSync {
        get { return _stateSync.isSync; }
    }
    public bool hasPendingInvitation {
        get { return false; }
    }
    /// <summary>バトル中かどうか</summary>
    public bool isInBattle {
        get { return _inBattle; }
    }
    /// <summary>はインビテーション型かどうか</summary>
    public bool isGPInvitation {
        get { return false; }
    }
    /// <summary>シンクロナイザ</summary>
    public Synchronizer synchronizer {
        get { return _stateSync.synchronizer; }
    }
    /**
      標準LOCAL ラグからディレイフレームに変換
     */
    public static byte convStdLocalRttToInputDelay(int rtt) {
        // Walks the table in order and returns the first entry whose rtt is at least the given
        // lag, so entries must be sorted by ascending rtt; a lag above every entry falls through
        // to the last entry's delay.
        var tbl = STD_LOCAL_RTT_TO_INPUT_DELAY_TBL;
        // 見当たらないなら最後の設定
        for (int i = 0; i < tbl.Length; i++) {
            var data = tbl[i];
            if (data.rtt >= rtt) {
                return data.delay;
            }
        }
        // Reached only when the lag exceeds every threshold; an empty table would throw here, so
        // the table must hold at least one entry.
        return tbl[tbl.Length - 1].delay;
    }
    /**
      標準INET ラグからディレイフレームに変換
     */
    public static byte convStdInetRttToInputDelay(int rtt) {
        // Same first-match lookup as the LOCAL version, so this table must also be sorted by
        // ascending rtt and hold at least one entry.
        var tbl = STD_INET_RTT_TO_INPUT_DELAY_TBL;
        // 見当たらないなら最後の設定
        for (int i = 0; i < tbl.Length; i++) {
            var data = tbl[i];
            if (data.rtt >= rtt) {
                return data.delay;
            }
        }
        return tbl[tbl.Length - 1].delay;
    }
    /**
      GP LOCAL ラグからディレイフレームに変換
     */
    public static byte convGpLocalRttToInputDelays(int rtt) {
        // Returns the packed delay byte from getDelays rather than a single delay;
        // startSyncInGpBattle later unpacks it into a start and a maximum delay.
        var tbl = GP_LOCAL_RTT_TO_INPUT_DELAY_TBL;
        // 見当たらないなら最後の設定
        for (byte i = 0; i < tbl.Length; i++) {
            var data = tbl[i];
            if (data.rtt >= rtt) {
                return data.getDelays();
            }
        }
        return tbl[tbl.Length - 1].getDelays();
    }
    /**
      GP INET ラグからディレイフレームに変換
     */
    public static byte convGpInetRttToInputDelays(int rtt) {
        var tbl = GP_INET_RTT_TO_INPUT_DELAY_TBL;
        // 見当たらないなら最後の設定
        for (byte i = 0; i < tbl.Length; i++) {
            var data = tbl[i];
            if (data.rtt >= rtt) {
                return data.getDelays();
            }
        }
        return tbl[tbl.Length - 1].getDelays();
    }
    // ラグから品質に変換
    static NetworkManager.QUALITY convRttToQuality(int rtt) {
        // Thresholds must ascend here as well; any lag beyond the last threshold gets the last
        // quality.
        for (int i = 0; i < RTT_TO_QUALITY_TBL.Length; i++) {
            var data = RTT_TO_QUALITY_TBL[i];
            if (data.rtt >= rtt) {
                return data.quality;
            }
        }
        return RTT_TO_QUALITY_TBL[RTT_TO_QUALITY_TBL.Length - 1].quality;
    }
    // サブ番号つきのプレイヤ名から作成する
    static string createPlayerNameWithSubIndex(string baseName, int subIndex) {
        _tmpNameBuilder.clear();
        // The suffix digit is '1' plus subIndex, so subIndex 0 gives "Name (1)" and 2 gives "Name
        // (3)"; a subIndex of 9 or more would produce characters past '9'.
        _tmpNameBuilder.Append(baseName).Append(" (").Append((char)('1' + subIndex)).Append(")");
        return _tmpNameBuilder.ToString();
    }
    /**
      ネットワークを起動する
     */
    public void start(StartParam param) {
        // バックグラウンドモードに変更しておく
        MessageReciever.setMode(MessageReciever.MODE.BACK_GROUND);
        // OSコールバック設定
        MessageReciever.setOnFocusBGCB(new MessageReciever.OnFocusBG(onFocusOut));
        // The background-focus callback also goes to onFocusOut, so going to the background is
        // handled like losing focus.
        MessageReciever.setOnFocusOutCB(new MessageReciever.OnFocusOut(onFocusOut));
        MessageReciever.setOnFocusInCB(new MessageReciever.OnFocusIn(onFocusIn));
        // These callbacks are registered before the init-state check, so they are replaced even
        // when start returns early without starting.
        MessageReciever.setOnQuitCB(new MessageReciever.OnQuit(onDisconnectByOS));

        // 初期化状態じゃないと開始しない
        if (!_fsm.isState("init")) {
            return;
        }
        _startParam = param;
        // The state machine carries on from Steamworks initialisation, and the other states follow
        // from there.
        _fsm.setState("steamworksNetworkInit");
        _enable = true;
        _inBattle = false;
    }
    /**
      ネットワークを終了する
     */
    public void end() {
        // 無効にしておく
        _enable = false;
        _inBattle = false;
        // OSコールバック設定解除
        MessageReciever.setOnFocusBGCB(null);
        MessageReciever.setOnFocusOutCB(null);
        MessageReciever.setOnFocusInCB(null);
        MessageReciever.setOnQuitCB(null);
        // 終了しておく
        MessageReciever.setMode(MessageReciever.MODE.NOMAL);
        // 手持ちのネットワークを破棄する
        destroy();
        _fsm.setState("init");
        // 一度目の初期化(リセットを1回進める)
        _fsmSub.setState("inFocus");
        _fsmSub.execute();
        _fsm.execute();
        // 二度目の初期化(リセットを2回進める)
        _fsmSub.execute();
        _fsm.execute();
    }
    /**
      ネットワーク全体のランダムマッチのセッション作成をスタートする
    */
    public void startStdQuickMatch(
        ref RoomGameInfo roomInfo,
        RandomMatchSettings randomSettings
    ) {
        // Match requests are accepted only after start has finished, either idle or just after a
        // search.
        if (!_fsm.isState("started") && !_fsm.isState("searched")) {
            // 各ネットワークの接続状態がスタート状態かチェックを行う
            return;
        }
        // Only internet play is supported; in any other mode the request is ignored without
        // setting an error.
        if (_startParam.netType != NET_TYPE.INET) {
            return;
        }
        // Every match start writes _tmpCreateSessionArg and the player maximum before moving to
        // the next state, and that state reads those values.
        uint mode = (uint)getStdFreeGameMode();
        roomInfo.roomType = RoomGameInfo.ROOM_TYPE.STD_PUBLIC;
        getRandMatchArg(ref _tmpCreateSessionArg, ref roomInfo, randomSettings, mode);
        setPlayerMax(roomInfo.playerMax);
        _fsm.setState("randomMatch");
    }
    /**
      ネットワーク全体のランダムマッチのセッション作成をスタートする
    */
    public void startGpQuickMatch(
        ref RoomGameInfo roomInfo,
        RandomMatchSettings randomSettings
    ) {
        if (!_fsm.isState("started") && !_fsm.isState("searched")) {
            // 各ネットワークの接続状態がスタート状態かチェックを行う
            return;
        }
        if (_startParam.netType != NET_TYPE.INET) {
            return;
        }
        uint mode = (uint)getGpFreeGameMode();
        roomInfo.roomType = RoomGameInfo.ROOM_TYPE.GP_PUBLIC;
        getRandMatchArg(ref _tmpCreateSessionArg, ref roomInfo, randomSettings, mode);
        setPlayerMax(roomInfo.playerMax);
        _fsm.setState("randomMatch");
    }
    /**
      ネットワーク全体のランダムマッチのセッション作成をスタートする
    */
    public void startStdRandomMatchByRoomId(
        ref RoomGameInfo roomInfo,
        RandomMatchSettings randomSettings
    ) {
        if (!_fsm.isState("started") && !_fsm.isState("searched")) {
            // 各ネットワークの接続状態がスタート状態かチェックを行う
            return;
        }
        if (_startParam.netType != NET_TYPE.INET) {
            return;
        }
        // A room-number match needs a real room id, and 0 is the invalid value.
        if (roomInfo.roomId == INVALID_ROOM_ID) {
            return;
        }
        uint mode = (uint)GAME_MODE.STD_NUMBER;
        roomInfo.roomType = RoomGameInfo.ROOM_TYPE.STD_ROOM_NUMBER;
        getRoomIdMatchArg(ref _tmpCreateSessionArg, ref roomInfo, randomSettings, mode);
        setPlayerMax(roomInfo.playerMax);
        _fsm.setState("randomMatch");
    }
    /**
      ネットワーク全体のランダムマッチのセッション作成をスタートする
    */
    public void startGpRandomMatchByRoomId(
        ref RoomGameInfo roomInfo,
        RandomMatchSettings randomSettings
    ) {
        if (!_fsm.isState("started") && !_fsm.isState("searched")) {
            // 各ネットワークの接続状態がスタート状態かチェックを行う
            return;
        }
        if (_startParam.netType != NET_TYPE.INET) {
            return;
        }
        if (roomInfo.roomId == INVALID_ROOM_ID) {
            return;
        }
        uint mode = (uint)GAME_MODE.GP_NUMBER;
        roomInfo.roomType = RoomGameInfo.ROOM_TYPE.GP_ROOM_NUMBER;
        getRoomIdMatchArg(ref _tmpCreateSessionArg, ref roomInfo, randomSettings, mode);
        setPlayerMax(roomInfo.playerMax);
        _fsm.setState("randomMatch");
    }
    /**
      ネットワーク全体のリーグマッチのセッション作成をスタートする
    */
    public void startStdLeagueMatch(
        ref RoomGameInfo roomInfo,
        RandomMatchSettings randomSettings
    ) {
        if (!_fsm.isState("started") && !_fsm.isState("searched")) {
            // 各ネットワークの接続状態がスタート状態かチェックを行う
            return;
        }
        if (_startParam.netType != NET_TYPE.INET) {
            return;
        }
        uint mode = (uint)getStdLeagueGameMode();
        // League rooms are marked SYSTEM instead of public or room-number.
        roomInfo.roomType = RoomGameInfo.ROOM_TYPE.SYSTEM;
        getRandMatchArg(ref _tmpCreateSessionArg, ref roomInfo, randomSettings, mode);
        setPlayerMax(roomInfo.playerMax);
        _fsm.setState("randomMatch");
    }
    /**
      ネットワーク全体のリーグマッチのセッション作成をスタートする
    */
    public void startGpLeagueMatch(
        ref RoomGameInfo roomInfo,
        RandomMatchSettings randomSettings
    ) {
        if (!_fsm.isState("started") && !_fsm.isState("searched")) {
            // 各ネットワークの接続状態がスタート状態かチェックを行う
            return;
        }
        if (_startParam.netType != NET_TYPE.INET) {
            return;
        }
        uint mode = (uint)getGpLeagueGameMode();
        roomInfo.roomType = RoomGameInfo.ROOM_TYPE.SYSTEM;
        getRandMatchArg(ref _tmpCreateSessionArg, ref roomInfo, randomSettings, mode);
        setPlayerMax(roomInfo.playerMax);
        _fsm.setState("randomMatch");
    }
    /**
      ネットワーク全体のセッションの受信をスタートする
     */
    public void searchStdLocal(uint searchRoomId, ushort stationMax) {
        // Local search is not supported here; calling it drops the network into the error state.
        _fsm.setState("error");
    }
    /**
      ネットワーク全体のセッションの受信をスタートする
     */
    public void searchGpLocal(uint searchRoomId, ushort stationMax) {
        _fsm.setState("error");
    }
    /**
      ネットワーク全体のセッションの受信をスタートする
     */
    public void search(ulong[] principalIds, int length) {
        if (!_fsm.isState("started") && !_fsm.isState("searched")) {
            // 各環境用ネットワークの初期状態以前の場合
            return;
        }
        if (_startParam.netType != NET_TYPE.INET) {
            return;
        }
        // Whatever game mode was last stored in _tmpCreateSessionArg is used, so the friend
        // variants set it before calling this. principalIds and length are not used.
        _steamworksNetwork.initFriendSearch(_tmpCreateSessionArg);
        _fsm.setState("searchSessionByPrincipalId");
    }
    /**
      フレンド限定マッチのネットワーク全体のセッションの受信をスタートする
     */
    public void searchFriendStd(
        ulong[] principalIds,
        int length
    ) {
        // Set the mode before search, because search reads _tmpCreateSessionArg. If search returns
        // early, the mode stays changed.
        _tmpCreateSessionArg.setGameMode(GAME_MODE.STD_FRIEND);
        search(principalIds, length);
    }
    /**
      フレンド限定マッチのネットワーク全体のセッションの受信をスタートする
     */
    public void searchFriendGp(
        ulong[] principalIds,
        int length
    ) {
        _tmpCreateSessionArg.setGameMode(GAME_MODE.GP_FRIEND);
        search(principalIds, length);
    }
    /**
      ネットワーク全体のセッションの受信完了後にスタートに戻る
     */
    public void searchedToStarted() {
        if (!_fsm.isState("searched")) {
            return;
        }
        _fsm.setState("started");
    }
    /**
      ネットワークのセッション数を取得
     */
    public uint getSessionCount() {
        // Results are valid only in "searched"; in any other state the count is 0.
        if (!_fsm.isState("searched")) {
            return 0;
        }
        return (uint)_steamworksNetwork.getFriendLobbyListCount();
    }
    /**
      ルームの情報を受け取る
     */
    public bool getFindRoomInfo(uint index, ref RoomGameInfo roomInfo) {
        if (!_fsm.isState("searched")) {
            return false;
        }
        // index is cast to int, so a value above int.MaxValue turns negative; a null result covers
        // any index without lobby data.
        byte[] data = _steamworksNetwork.getFriendRoomGameInfo((int)index);
        if (data == null) {
            return false;
        }
        roomInfo.deserializeAppData(data);
        roomInfo.isOpened = true;
        return true;
    }
    /**
      LOCAL地域向けにセッションを作る
     */
    public void createStdLocalRoom(ref RoomGameInfo roomInfo) {
        // Local room creation is not supported and moves to the error state.
        _fsm.setState("error");
    }
    /**
      LOCAL地域向けにセッションを作る
     */
    public void createGpLocalRoom(ref RoomGameInfo roomInfo) {
        _fsm.setState("error");
    }
    /**
      INET地域向けにセッションを作る
     */
    public void createStdInetRoom(
        ref RoomGameInfo roomInfo,
        RandomMatchSettings randomSettings
    ) {
        if (!_fsm.isState("started") && !_fsm.isState("searched")) {
            // 各環境用ネットワークの初期状態以前の場合
            return;
        }
        if (_startParam.netType != NET_TYPE.INET) {
            return;
        }
        // 設定が無効なら標準のフリー
        GAME_MODE mode = (GAME_MODE)roomInfo.getGameMode();
        // A zero mode means not set and falls back to the standard free mode; the GP variant
        // checks GP_FREE instead.
        if (mode == 0) {
            mode = getStdFreeGameMode();
        }
        // For room-number rooms the lobby is keyed on the game mode alone.
        bool onlyGameMode = (mode == GAME_MODE.STD_NUMBER);
        getInetCreateRoomArg(
            ref _tmpCreateSessionArg,
            ref roomInfo,
            randomSettings,
            (uint)mode,
            onlyGameMode
        );
        setPlayerMax(roomInfo.playerMax);

        _fsm.setState("createSession");
    }
    /**
      INET地域向けにセッションを作る
     */
    public void createGpInetRoom(
        ref RoomGameInfo roomInfo,
        RandomMatchSettings randomSettings
    ) {
        if (!_fsm.isState("started") && !_fsm.isState("searched")) {
            // 各環境用ネットワークの初期状態以前の場合
            return;
        }
        if (_startParam.netType != NET_TYPE.INET) {
            return;
        }
        GAME_MODE mode = (GAME_MODE)roomInfo.getGameMode();
        if (mode == GAME_MODE.GP_FREE) {
            mode = getGpFreeGameMode();
        }
        bool onlyGameMode = (mode == GAME_MODE.GP_NUMBER);
        getInetCreateRoomArg(
            ref _tmpCreateSessionArg,
            ref roomInfo,
            randomSettings,
            (uint)mode,
            onlyGameMode
        );
        setPlayerMax(roomInfo.playerMax);

        _fsm.setState("createSession");
    }
    /**
      セッションの参加リクエスト
     */
    public void joinSession(
        uint index,
        int playerMax
    ) {
        if (!_fsm.isState("searched")) {
            return;
        }
        // The session is picked by its index in the last search result, so the result list must
        // not change between searching and joining.
        _tmpJointSessionIndex = (int)index;
        setPlayerMax(playerMax);
        _fsm.setState("joinSession");
    }
    /**
      ネットワーク全体の部屋に入っているクライアントの数
     */
    public int getStationCount() {
        return _curTransportState.stationCount;
    }
    /**
      ルームの情報を更新する
     */
    public void updateRoomInfo(NetworkManager.RoomGameInfo roomInfo) {
        if (_fsm.isState("error")) {
            return;
        }
        // Only the host or local host may write the room info; for others the call does nothing.
        if (!isHost && !isLocalHost) {
            return;
        }
        // This fills _tmpAppData, but the update sends roomInfo itself.
        roomInfo.serializeAppData(ref _tmpAppData);
        _tmpResultSteam = _steamworksNetwork.updateRoomInfoAsync(roomInfo);
        checkErrorSteam(_tmpResultSteam, "Network manager update room info failed.");
    }
    /**
      ルームの情報更新が終わったかどうか
     */
    public bool isEndUpdateRoomInfo() {
        if (_fsm.isState("error")) {
            return false;
        }
        // A non-host never starts an update, so it reports that the update has finished straight
        // away.
        if (!isHost && !isLocalHost) {
            return true;
        }
        SteamworksNetwork.AsyncState state = _steamworksNetwork.getUpdateRoomInfoAsyncState();
        if (!state.isCompleted) {
            return false;
        }
        _tmpResultSteam = state.result;
        // checkErrorSteam returns true when there is an error; that reads as not finished here,
        // and the error state makes every later call return false.
        if (checkErrorSteam(_tmpResultSteam, "Network manager get update room info result failed.")) {
            return false;
        }
        return true;
    }
    /**
      ルームの情報を要求する
     */
    public void requestRoomInfo() {
        if (_fsm.isState("error")) {
            return;
        }
        _tmpResultSteam = _steamworksNetwork.lobbyDataRequestAsync();
        checkErrorSteam(_tmpResultSteam, "Network manager request room info failed.");
    }
    /**
      ルームの情報要求が終わったかどうか
     */
    public bool isEndRequestRoomInfo() {
        if (_fsm.isState("error")) {
            return false;
        }
        SteamworksNetwork.AsyncState state = _steamworksNetwork.getLobbyDataRequestAsyncState();
        if (!state.isCompleted) {
            return false;
        }
        _tmpResultSteam = state.result;
        if (checkErrorSteam(_tmpResultSteam, "Network manager get request room info result failed.")) {
            return false;
        }
        return true;
    }
    /**
      ルームの情報を取得する
     */
    public void getRoomInfo(ref RoomGameInfo roomInfo) {
        byte[] data = _steamworksNetwork.getRoomGameInfo();
        if (data == null) {
            // Without lobby data, roomInfo and the player maximum stay unchanged.
            return;
        }
        roomInfo.deserializeAppData(data);
        setPlayerMax(roomInfo.playerMax);
    }
    /**
      合流するルームの情報を更新する
     */
    public void updateJointRoomInfo(RoomGameInfo roomInfo) {
        if (_fsm.isState("error")) {
            return;
        }
        // Only the host updates the joint room, not the local host.
        if (!isHost) {
            return;
        }
        _tmpResultSteam = _steamworksNetwork.updateRoomInfoAsync(roomInfo);
        checkErrorSteam(_tmpResultSteam, "Network manager update joint room info failed.");
    }
    /**
      合流するルームの情報更新が終わったかどうか
     */
    public bool isEndUpdateJointRoomInfo() {
        if (_fsm.isState("error")) {
            return false;
        }
        if (!isHost) {
            return true;
        }
        SteamworksNetwork.AsyncState state = _steamworksNetwork.getUpdateRoomInfoAsyncState();
        if (!state.isCompleted) {
            return false;
        }
        _tmpResultSteam = state.result;
        if (checkErrorSteam(_tmpResultSteam, "Network manager get update joint room info result failed.")) {
            return false;
        }
        return true;
    }
    /**
      合流するルームの情報を取得キャッシュを更新する
     */
    public void requestJointRoomInfo() {
        if (_fsm.isState("error")) {
            return;
        }
        _tmpResultSteam = _steamworksNetwork.lobbyDataRequestAsync();
        checkErrorSteam(_tmpResultSteam, "Network manager request joint room info failed.");
    }
    /**
      合流するルームの情報取得キャッシュを更新が終わったかどうか
     */
    public bool isEndRequestJointRoomInfo() {
        if (_fsm.isState("error")) {
            return false;
        }
        SteamworksNetwork.AsyncState state = _steamworksNetwork.getLobbyDataRequestAsyncState();
        if (!state.isCompleted) {
            return false;
        }
        _tmpResultSteam = state.result;
        if (checkErrorSteam(_tmpResultSteam, "Network manager get request joint room info result failed.")) {
            return false;
        }
        return true;
    }
    /**
      合流するルームの情報を取得する
     */
    public void getJointRoomInfo(ref RoomGameInfo roomInfo) {
        byte[] data = _steamworksNetwork.getRoomGameInfo();
        if (data == null) {
            return;
        }
        roomInfo.deserializeAppData(data);
        setPlayerMax(roomInfo.playerMax);
    }
    /**
      ルームを閉じて新しい参加者を受け付けないようにする
     */
    public void startCloseSession() {
        // Closing and opening sessions do nothing past the role check, and their completion checks
        // always report success.
        if (!isHost && !isLocalHost) {
            return;
        }
    }
    /**
      ルームを閉じる処理が完了したか
     */
    public bool isCloseSessionSucceed() {
        return true;
    }
    /**
      ルームを開いて新しい参加者を受け付けるようにする
     */
    public void startOpenSession() {
        if (!isHost && !isLocalHost) {
            return;
        }
        if (!isInRoom) {
            return;
        }
    }
    /**
      ルームを開く処理が完了したか
     */
    public bool isOpenSessionSucceed() {
        if (!isHost && !isLocalHost) {
            return true;
        }
        return true;
    }
    /**
      合流するルームを閉じて新しい参加者を受け付けないようにする
     */
    public void startCloseJointSession() {
        if (!isHost) {
            return;
        }
        if (!isInRoom) {
            return;
        }
    }
    /**
      合流するルームを閉じる処理が完了したか
     */
    public bool isCloseJointSessionSucceed() {
        if (!isHost) {
            return true;
        }
        return true;
    }
    /**
      合流するルームを開いて新しい参加者を受け付けるようにする
     */
    public void startOpenJointSession() {
        if (!isHost) {
            return;
        }
        if (!isInRoom) {
            return;
        }
    }
    /**
      合流するルームを開く処理が完了したか
     */
    public bool isOpenJointSessionSucceed() {
        if (!isHost) {
            return true;
        }
        return true;
    }
    /**
      プレイヤ名を取得する
     */
    public ScreenName getPlayerScreenName(int playerIndex) {
        CtrlID ctrlId = CtrlID.INVALID;
        // An unknown player index gets an empty screen name.
        if (!_curTransportState.tryGetCtrlId(ref ctrlId, playerIndex)) {
            return ScreenName.create();
        }
        // LOCALならアプリケーションに保存したプレイヤ名を出せばいい
        if (isHost && _curTransportState.stationCount <= 1) {
            if (ctrlId.subIndex == 0) {
                bool multiPlayer = false;
                // Start at sub index 1; if any other local sub player is active, even sub index 0
                // gets the numbered suffix.
                for (int i = 1; i < PLAYER_MAX_IN_STATION; ++i) {
                    if (_curTransportState.getMyPlayerIndex(i) == INVALID_PLAYER_INDEX) {
                        continue;
                    }
                    multiPlayer = true;
                    break;
                }
                if (!multiPlayer) {
                    return new ScreenName() {
                        name = SteamManager.getInstance().getPersonaName(),
                        lang = LocaleManager.toLanguageDef(LocaleManager.getLanguageCode())
                    };
                }
            }
            return new ScreenName() {
                name = createPlayerNameWithSubIndex(SteamManager.getInstance().getPersonaName(), ctrlId.subIndex),
                lang = LocaleManager.toLanguageDef(LocaleManager.getLanguageCode())
            };
        }
        // INETならステーション情報から拾わないといけません
        StationInfo stationInfo = new StationInfo();
        // Remote names are looked up by station through the ordered member list, which must line
        // up with station indices.
        if (!_curTransportState.tryGetStationInfo(ref stationInfo, ctrlId.stationIndex)) {
            return ScreenName.create();
        }
        if (!stationInfo.isEnable) {
            return ScreenName.create();
        }
        Member[] members = orderedMembers();
        if (ctrlId.subIndex == 0) {
            bool multiPlayer = false;
            for (int i = 1; i < PLAYER_MAX_IN_STATION; ++i) {
                if (_curTransportState.getPlayerIndex(ctrlId.stationIndex, i) == INVALID_PLAYER_INDEX) {
                    continue;
                }
                multiPlayer = true;
                break;
            }
            if (!multiPlayer) {
                string name = string.Empty;
                // A missing member or a Nil id leaves the name empty rather than failing.
                if (members[ctrlId.stationIndex] != null && members[ctrlId.stationIndex].RoomMemberId != CSteamID.Nil) {
                    name = SteamManager.getInstance().getFriendPersonaName(members[ctrlId.stationIndex].RoomMemberId);
                }
                return new ScreenName() {
                    name = name,
                    lang = LocaleManager.LANGUAGE.EN_US,
                };
            }
        }
        return new ScreenName() {
            name = createPlayerNameWithSubIndex(members[ctrlId.stationIndex] != null ? SteamManager.getInstance().getFriendPersonaName(members[ctrlId.stationIndex].RoomMemberId) : string.Empty, ctrlId.subIndex),
            lang = LocaleManager.LANGUAGE.EN_US,
        };
    }

    /**
      プレイヤの電波状態
     */
    public QUALITY getPlayerQuality(int playerIndex) {
        // Quality uses the transport's per-player lag, not the station's raw nowRtt.
        int rtt = getPlayerRtt(playerIndex);
        return convRttToQuality(rtt);
    }
    /**
      プレイヤのオリジナルのラグを取得
     */
    public int getPlayerOrgRtt(int playerIndex) {
        CtrlID tmpCtrlId;
        tmpCtrlId = new CtrlID();
        // An unknown player or station gives 0, which convRttToQuality treats as the best lag.
        if (!_curTransportState.tryGetCtrlId(ref tmpCtrlId, playerIndex)) {
            return 0;
        }
        StationInfo info;
        info = new StationInfo();
        if (!_curTransportState.tryGetStationInfo(ref info, tmpCtrlId.stationIndex)) {
            return 0;
        }
        return info.nowRtt;
    }
    /**
      プレイヤのオリジナルの最大ラグを取得
     */
    public int getPlayerOrgMaxRtt(int playerIndex) {
        CtrlID tmpCtrlId;
        tmpCtrlId = new CtrlID();
        if (!_curTransportState.tryGetCtrlId(ref tmpCtrlId, playerIndex)) {
            return 0;
        }
        StationInfo info;
        info = new StationInfo();
        if (!_curTransportState.tryGetStationInfo(ref info, tmpCtrlId.stationIndex)) {
            return 0;
        }
        return info.maxRtt;
    }
    /**
      プレイヤのラグを取得
     */
    public int getPlayerRtt(int playerIndex) {
        return _curTransportState.getPlayerRtt(playerIndex);
    }
    /**
      プレイヤの最大ラグを取得
     */
    public int getPlayerMaxRtt(int playerIndex) {
        return _curTransportState.getPlayerMaxRtt(playerIndex);
    }
    /**
      全部の最大ラグを0にリセットする(新規設定を向かえる準備を行う)
     */
    public void clearAllMaxRtt() {
        _curTransportState.clearAllMaxRtt();
    }
    /**
      自信のプレイヤ番号を取得する
     */
    public int getMyIndex() {
        // Sub index 0 is the main local player and 1 the second; INVALID_PLAYER_INDEX means the
        // slot is empty.
        return _curTransportState.getMyPlayerIndex(0);
    }
    /**
      自信のプレイヤ番号を取得する
     */
    public int getSubIndex() {
        return _curTransportState.getMyPlayerIndex(1);
    }
    /**
      プレイヤ番号を取得する
     */
    public int getPlayerIndex(int subIndex) {
        return _curTransportState.getMyPlayerIndex(subIndex);
    }
    /**
      ホストのプレイヤ番号を取得する
     */
    public int getHostIndex() {
        return _curTransportState.getHostPlayerIndex();
    }
    /**
      ローカルのホストのプレイヤ番号を取得する
     */
    public int getLocalHostIndex() {
        return _curTransportState.getLocalHostPlayerIndex();
    }
    /**
      現在指定したプレイヤが通話しているか
     */
    public bool isPlayerTalking( int playerIndex ) {
        return false;
    }
    /**
      カレントプレイヤの中で一致しているかどうかを取得する
     */
    public bool isMyCtrlEnable(int subIndex) {
        return (_curTransportState.getMyPlayerIndex(subIndex) != INVALID_PLAYER_INDEX);
    }
    /**
      テンポラリプレイヤの中で一致しているかどうかを取得する
     */
    public bool isTmpCtrlEnable(int subIndex) {
        // Out-of-range sub indices count as disabled instead of throwing.
        if (!_tmpCtrlEnables.isValidIndex(subIndex)) {
            return false;
        }
        return _tmpCtrlEnables[subIndex];
    }
    /**
      一時的なルームIDを取得する
     */
    public uint getTmpRoomId() {
        return _tmpRoomId;
    }
    /**
      プレイヤ番号の一覧を取得
     */
    public FixedArraySByte8 getPlayerIndices() {
        return _curTransportState.getPlayerIndices();
    }
    /**
      プレイヤ人数　
     */
    public int getPlayerCount() {
        return _curTransportState.playerCount;
    }
    /**
      同期中のフレーム番号
     */
    public uint getFrameCount() {
        return _stateSync.syncFrameNo;
    }
    /**
      クローンのネットワーククロック
     */
    public uint getCloneClock() {
        return _stateClone.clock;
    }
    /**
      送信用のコールバックを設定します
     */
    public void setSendCBs(SendCBs onSend) {
        // Both the clone and sync states share the same callbacks, so any later call replaces them
        // for both.
        _stateClone.setSendCBs(onSend);
        _stateSync.setSendCBs(onSend);
    }
    /**
      受信用のコールバックを設定します
     */
    public void setRecieveCBs(RecieveCBs onRecieve) {
        _stateClone.setRecieveCBs(onRecieve);
        _stateSync.setRecieveCBs(onRecieve);
    }
    /**
      OSフック情報の設定
     */
    public void setOSHookInfo(OSHookInfo info) {
        _osHookInfo = info;
    }
    /**
      OSに切断された場合のコールバックの設定
     */
    public void setOnDisconnectByOS(OnDisconnectByOS cb) {
        _onDisconnectByOS = cb;
    }
    /**
      アプリケーション同期を開始する(ready状況向け)
    * 起動してレディ状況の中で、時刻同期などを切り替えて
     */
    public void startSyncInReady(int playerCntInStation) {
        // Ready-phase sync runs only for NORMAL ready type; CLONE uses startCloneInReady.
        if (!isReady || _startParam.readyType != READY_TYPE.NORMAL) {
            return;
        }
        _inBattle = false;
        // The start delay and the maximum delay are the same fixed value, so the delay does not
        // vary while in ready.
        _stateSync.startSync(
            SyncSettings.getReadySyncDataBits(playerCntInStation),
            START_SYNC_ARG_READY_DELAY,
            START_SYNC_ARG_READY_DELAY,
            START_SYNC_ARG_READY_SEND_PERIOD,
            false
        );
    }
    /**
      アプリケーション同期を開始する(標準バトル向け)
     */
    public void startSyncInStdBattle(
        int playerMaxInAllStation,
        uint inputDelay
    ) {
        if (!isReady) {
            return;
        }
        // The flag is set before sync starts and is cleared by endSync or endClone.
        _inBattle = true;
        _stateSync.startSync(
            SyncSettings.getBattleSyncDataBits(playerMaxInAllStation),
            (int)inputDelay,
            (int)inputDelay,
            START_SYNC_ARG_BATTLE_SEND_PERIOD,
            false
        );
    }
    public void startSyncInGpBattle(
        int playerMaxInAllStation,
        uint inputDelays
    ) {
        if (!isReady) {
            return;
        }
        _inBattle = true;
        RttVariableInputDelay delays;
        delays = new RttVariableInputDelay();
        // inputDelays is cut to a byte, the packed value from convGp*RttToInputDelays, and
        // unpacked into a start and a maximum delay; the final true enables variable delay.
        delays.setDelays((byte)inputDelays);
        _stateSync.startSync(
            SyncSettings.getBattleSyncDataBits(playerMaxInAllStation),
            delays.delayStart,
            delays.delayMax,
            START_SYNC_ARG_BATTLE_SEND_PERIOD,
            true
        );
    }
    /**
      アプリケーション同期を終了する
     */
    public void endSync() {
        _inBattle = false;
        // Ending when no sync is running only clears the battle flag.
        if (!_stateSync.isTrans) {
            return;
        }
        _stateSync.endSync();
    }
    /**
      アプリケーション同期を開始する(レディ中)
     */
    public void startCloneInReady(int playerCntInStation) {
        if (!isReady || _startParam.readyType != READY_TYPE.CLONE) {
            return;
        }
        _stateClone.startClone(playerCntInStation, START_CLONE_ARG_READY_SEND_PERIOD);
    }
    /**
      アプリケーション同期を開始する(ゲーム中のクローン向け)
     */
    public void startCloneInJoint(JOINT_TYPE jointType, int playerCntInSoloStation) {
        if (!isReady || _startParam.readyType != READY_TYPE.CLONE) {
            return;
        }
        int srcPlayerCntInStation = 0;
        int dstPlayerCntInStation = 0;
        // For each station the count stays at the solo player count on a SOLO side and becomes 1
        // on a MAX side; an unknown type sends 0 and 0.
        switch (jointType) {
        case JOINT_TYPE.SOLO_VS_SOLO:
            srcPlayerCntInStation = playerCntInSoloStation;
            dstPlayerCntInStation = playerCntInSoloStation;
            break;
        case JOINT_TYPE.MAX_VS_MAX:
            srcPlayerCntInStation = 1;
            dstPlayerCntInStation = 1;
            break;
        case JOINT_TYPE.SOLO_VS_MAX:
            srcPlayerCntInStation = playerCntInSoloStation;
            dstPlayerCntInStation = 1;
            break;
        case JOINT_TYPE.MAX_VS_SOLO:
            srcPlayerCntInStation = 1;
            dstPlayerCntInStation = playerCntInSoloStation;
            break;
        }
        _stateClone.startCloneInJoint(
            (byte)srcPlayerCntInStation,
            (byte)dstPlayerCntInStation,
            START_CLONE_ARG_READY_SEND_PERIOD
        );
    }
    /**
      アプリケーション同期を終了する
     */
    public void endClone() {
        _inBattle = false;
        if (!_stateClone.isTrans) {
            return;
        }
        _stateClone.endClone();
    }
    /**
      ステーション番号とステーションIDの値を比較して、ステーション番号のソートを行う
     */
    public void decidePlayerIndexByStationIdSort(bool enable) {
        // 切断後はこの処理ができない
        if (_curTransportState == null) {
            return;
        }
        // クローンソートなので順序が保証されるネットワークはいらない
        if (_startParam.netType != NET_TYPE.INET || _startParam.readyType != READY_TYPE.CLONE) {
            return;
        }
        _stateSync.decideStationIndexByIdSort(enable);
        _stateClone.decideStationIndexByIdSort(enable);
    }
}
