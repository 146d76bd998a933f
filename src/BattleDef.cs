/*
 * Static battle settings: preset rule parameters, a default room setting, default map IDs, player
 * and team limits, team colours, timing thresholds, and two masks with one bit per player slot
 * built in the static constructor.
 */
using System;
using UnityEngine;
using SMathf = System.Math;
using InGameLogType = MoveSceneParam.RuleParam.RULE_FLAG;

public static partial class BattleDef
{
    public enum UNIT_TYPE
    {
        PLAYER,
        ESCORT_TARGET
    };

    /// <summary>
    /// NONE (0) means no controller assigned; INVALID (-1) lies outside the normal values.
    /// </summary>
    public enum CONTROL_TYPE
    {
        NONE = 0,       // 未制御.
        PLAYER = 1,     // 人間が動かしているプレイヤー.
        COM = 2,        // COMが動かしているプレイヤー.
        INVALID = -1,   // 無効.
    };

    #region バトルルール関連の定義.
    /// <summary>
    /// Compared with the free default rule it leaves out USE_DEFAULT_START_POINT, SKULL_ENABLE and
    /// USE_SKILL, and passes 2 instead of 3 as its second argument.
    /// </summary>
    public static readonly MoveSceneParam.RuleParam STD_INET_LEAGUE_BATTLE_RULE = new MoveSceneParam.RuleParam(
        0, 2, 3,
        InGameLogType.USE_PRESSURE_BLOCK,
        InGameLogType.REVENGE_CART
    );

    public static readonly MoveSceneParam.RuleParam STD_INET_FREE_DEFAULT_RULE = new MoveSceneParam.RuleParam(
        0, 3, 3,
        InGameLogType.USE_DEFAULT_START_POINT,
        InGameLogType.USE_PRESSURE_BLOCK,
        InGameLogType.SKULL_ENABLE,
        InGameLogType.USE_SKILL,
        InGameLogType.REVENGE_CART
    );

    /// <summary>
    /// The league and free GP rules take identical arguments.
    /// </summary>
    public static readonly MoveSceneParam.RuleParam GP_INET_LEAGUE_DEFAULT_RULE = new MoveSceneParam.RuleParam(
        0, 2, 3,
        InGameLogType.USE_DEFAULT_START_POINT,
        InGameLogType.SKULL_ENABLE,
        InGameLogType.USE_SKILL,
        InGameLogType.USE_SUPPLY_BLOCK
    );

    public static readonly MoveSceneParam.RuleParam GP_INET_FREE_DEFAULT_RULE = new MoveSceneParam.RuleParam(
        0, 2, 3,
        InGameLogType.USE_DEFAULT_START_POINT,
        InGameLogType.SKULL_ENABLE,
        InGameLogType.USE_SKILL,
        InGameLogType.USE_SUPPLY_BLOCK
    );
    #endregion

    #region 設定関連の定義.
    public static readonly MoveSceneParam.NetBattleRoomSetting INET_FREE_DEFAULT_ROOM = new MoveSceneParam.NetBattleRoomSetting()
    {
        roomType = MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE.OPEN
    };
    #endregion

    #region マップ関連の定義.
    public static readonly MapDataManager.MultiMapID OFFLINE_MULTI_BATTLE_DEFAULT_MAP = new MapDataManager.MultiMapID()
    {
        mapContentType = MultiMapInfoTypedef.CONTENT_TYPE.BUILTIN,
        mapId = 0
    };

    /// <summary>
    /// The local, internet and quick-match defaults below are all assigned from the offline default
    /// map ID.
    /// </summary>
    public static readonly MapDataManager.MultiMapID LOCAL_NET_MULTI_BATTLE_DEFAULT_MAP = OFFLINE_MULTI_BATTLE_DEFAULT_MAP;

    public static readonly MapDataManager.MultiMapID INET_MULTI_BATTLE_DEFAULT_MAP = OFFLINE_MULTI_BATTLE_DEFAULT_MAP;

    public static readonly MapDataManager.MultiMapID INET_FREE_MULTI_BATTLE_QUICK_MATCH_DEFAULT_MAP = OFFLINE_MULTI_BATTLE_DEFAULT_MAP;

    public static readonly MapDataManager.GPMapID GP_OFFLINE_MULTI_BATTLE_DEFAULT_MAP = new MapDataManager.GPMapID()
    {
        mapContentType = GPMapInfoTypedef.CONTENT_TYPE.BUILTIN,
        mapId = 0
    };

    public static readonly MapDataManager.GPMapID GP_LOCAL_NET_MULTI_BATTLE_DEFAULT_MAP = GP_OFFLINE_MULTI_BATTLE_DEFAULT_MAP;

    public static readonly MapDataManager.GPMapID GP_INET_MULTI_BATTLE_DEFAULT_MAP = GP_OFFLINE_MULTI_BATTLE_DEFAULT_MAP;

    public static readonly MapDataManager.GPMapID GP_INET_FREE_MULTI_BATTLE_QUICK_MATCH_DEFAULT_MAP = GP_OFFLINE_MULTI_BATTLE_DEFAULT_MAP;
    #endregion

    #region バトルゲーム関連の定義.
    /// <summary>
    /// Also sizes BattleLog's per-player log array, BattleInputController's input array and the
    /// ALL_PLAYER bit masks.
    /// </summary>
    public const int PLAYER_MAX = 8; // バトルに参加できるプレイヤーの最大数(観戦プレイヤーを含むプレイヤー数).
    public const int STORY_PLAYER_MAX = 2; // ストーリーのプレイヤー数.
    public const int STORY_ESCORT_TARGET_MAX = 8; // ストーリーの護衛対象数.

    // ローカルネットワーク最大参加プレイヤー数(1局面).
    public const int LOCAL_PLAYER_MAX_ONE_STATION = 2;

    // プレイヤーの最大ブロックサイズ.
    public const int BLOCK_SIZE_1_INDEXES = 2;

    // プレイヤープレイ時チーム数.
    public const int TEAM_MAX = 7;
    // バトルロワイヤルプレイ時のプレイヤーカラー.
    public const int BATTLEROYALE_TEAM_COLOR = 6;

    // ネットワーク対戦の最大ステーション数.
    public const ushort STD_NET_STATION_MAX = 4;
    // ネットワーク対戦各ステーションのプレイヤー数.
    public const int STD_NET_PLAYER_MAX_ONE_STATION = 2;

    /// <summary>
    /// Eight entries, one per player slot up to PLAYER_MAX, indexed by player index.
    /// </summary>
    public static readonly int[] DISP_PLAYER_INDEX_LOCALE_KEYS = new int[] {
        11,
        12,
        13,
        14,
        15,
        16,
        17,
        18,
    };

    #region チームプレイ関連.
    /// <summary>
    /// Team IDs 0 and 1, matching GP_TEAM_MAX and used as indices into TEAM_COLORS and
    /// TEAM_OUTLINE_COLORS.
    /// </summary>
    public static readonly int[] GP_TEAMS = new int[]
    {
        0,
        1
    };

    public const int GP_TEAM_MAX = 2; // 対応できる最大チーム数.
    public const int GP_PLAYER_MAX = 6; // チームプレイ時のプレイヤー数.
    public const int GP_TEAM_MEMBER_MAX = 3; // 1チームに参加できるプレイヤー人数.
    #endregion

    /// <summary>
    /// The array length is fixed at GP_TEAM_MAX, so the initializer must list exactly two colours
    /// or the code will not compile.
    /// </summary>
    public static readonly Color32[] TEAM_COLORS = new Color32[(int)GP_TEAM_MAX] {
        new Color32(86, 170, 253, 255),
        new Color32(255, 92, 92, 255)
    };

    /// <summary>
    /// The second outline colour has alpha 195, so it is partly transparent.
    /// </summary>
    public static readonly Color32[] TEAM_OUTLINE_COLORS = new Color32[(int)GP_TEAM_MAX] {
        new Color32(0, 86, 255, 255),
        new Color32(255, 98, 108, 195)
    };

    /// <summary>
    /// Each GP station can host up to one full team, which is 3 players.
    /// </summary>
    public const int GP_NET_PLAYER_MAX_ONE_STATION = BattleDef.GP_TEAM_MEMBER_MAX;

    /// <summary>
    /// 1/120 of a second, about 0.0083 s.
    /// </summary>
    public const float CREATE_ALLOWED_TIME = (1.0f / 120f); // 移動進行処理内でアイテムやブロックの生成処理を呼び出せる時間.

    // 状態が変わる時間データ.
    public const float HURRY_START_REMAINING_TIME = 60.0f; // 残り時間：基準値.
    /// <summary>
    /// Sudden death starts 5 seconds after the hurry threshold, with 60 − 5 = 55 seconds remaining.
    /// </summary>
    public const float SUDDEN_START_REMAINING_TIME = HURRY_START_REMAINING_TIME - 5.0f; // サドンデス開始までの残り時間.
    #endregion

    // 全プレイヤー分のビットを表現するビット表現.
    public static readonly Bit8 ALL_PLAYER_BITS8;
    public static readonly Bit32 ALL_PLAYER_BITS32;

    /// <summary>
    /// Runs before any member of BattleDef is first used, so both masks are filled before anyone
    /// reads them.
    /// </summary>
    static BattleDef()
    {
        ALL_PLAYER_BITS8.upCount(0, BattleDef.PLAYER_MAX);
        ALL_PLAYER_BITS32.upCount(0, BattleDef.PLAYER_MAX);
    }
};
