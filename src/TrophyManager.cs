/*
 * Tracks gameplay events for achievements. The Func methods check whether the acting player
 * counts, bump persistent counters kept in save data through Status, push progress to an
 * ITrophyTarget and unlock trophies once their conditions hold. Unlock goes through a per-session
 * cache and can be queued while HoldUnlock is true; the queue is released when HoldUnlock is
 * cleared, which also happens on each scene change. init must run before unlocks, counter updates
 * or scene changes, because those call mTarget without a null check. DummyTrophyTarget is an
 * in-memory target that records unlocks only for the session.
 */
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps unlocks in a bool array sized by Trophy.Max; Init must be called before Unlock or
/// IsUnlocked.
/// </summary>
internal class DummyTrophyTarget : ITrophyTarget
{
    private bool[] unlocked;

    public void Init()
    {
        unlocked = new bool[(int)TrophyManager.Trophy.Max];
    }
    public void Update(TrophyManager.Trophy trophy)
    {
        // Only Bomber1K at exactly 500 bombs reaches GetProgress; every other trophy falls through
        // with no effect.
        var _mana=SingletonBaseWithGameObject<TrophyManager>.getInstance();
        switch (trophy)
        {
            case TrophyManager.Trophy.Bomber1K:
                if(TrophyManager.Status.bombCount== 500)
                {
                    _mana.GetProgress(trophy);
                }
                break;
            default:
                break;
        }
    }
    public void Unlock(TrophyManager.Trophy trophy)
    {
        SingletonBaseWithGameObject<TrophyManager>.getInstance().LOG("**トロフィー取得:" + trophy.ToString());
        unlocked[(int)trophy] = true;
    }
    public bool IsUnlocked(TrophyManager.Trophy trophy)
    {
        return unlocked[(int)trophy];
    }
    public void StoreStats()
    {
    }
}

public class TrophyManager : SingletonBaseWithGameObject<TrophyManager>
{
    // Enums
    public enum Trophy
    {
        /// <summary>
        /// Order matters: Stage01Complete to Stage06Complete and BeginnerClear to ExpertClear are
        /// reached by adding offsets in FuncWorldClear, and Max sizes the unlock arrays. Names are
        /// also sent to Steam via ToString, so renaming a member changes its achievement id.
        /// </summary>
        Bomber1K, Bomber1M,
        Explosion5, Explosion10,
        Breaker1K, Breaker1M,
        NormalPower, FlameThrower, BombDeamon, SpeedKing, MisobonShock,
        MisobonWinner, SelfKiller, TimeOut,
        LocalBattle100, LocalBattle1K,
        Winner4, Winner8,
        RoomCreater, RoomMaster, RoomGreater,
        BeginnerClear, NormalClear, ExpertClear,
        Stage01Complete, Stage02Complete, Stage03Complete, Stage04Complete, Stage05Complete, Stage06Complete,
        BombermanBrothers, BuglerFamily,
        Max,
    }

    /// <summary>
    /// Each value is the slot index passed to the save data's trophy progress accessors, so
    /// reordering would read other saved counters.
    /// </summary>
    public enum StatusType
    {
        WinCharacterMask, BombCount, BreakBlockCount, LocalBattleCount, RoomCreateCount
    }

    /// <summary>
    /// Single-bit flags, so wins can be ORed into one saved mask; BOMBERMAN_MASK covers the eight
    /// colours (0xFF) and BUGLER_MASK the five others (0x1F00).
    /// </summary>
    public enum CHARACTER
    {
        WHITE_BOMBER = 0x01,	// 白ボンバー
		BLACK_BOMBER = 0x02,	// 黒ボンバー
		BLUE_BOMBER = 0x04,	// 青ボンバー
		RED_BOMBER = 0x08,	// 赤ボンバー
		YELLOW_BOMBER = 0x10,	// 黄色ボンバー
		PINK_BOMBER = 0x20,	// ピンクボンバー
		AQUA_BOMBER = 0x40,	// 水色ボンバー
		GREEN_BOMBER = 0x80,	// 緑ボンバー
		MAGNET_BOMBER = 0x100,	// マグネットボンバー
		GOLEM_BOMBER = 0x200,	// ゴーレムボンバー
		PHANTOM_BOMBER = 0x400,	// 消えかけています(ボンバー)
		SEXY_BOMBER = 0x800,	// 攻めかけています(ボンバー)
		PLASMA_BOMBER = 0x1000,	// プラズマボンバー
		BOMBERMAN_MASK = (
            CHARACTER.WHITE_BOMBER | CHARACTER.BLACK_BOMBER |
			CHARACTER.BLUE_BOMBER | CHARACTER.RED_BOMBER |
			CHARACTER.YELLOW_BOMBER | CHARACTER.PINK_BOMBER |
			CHARACTER.AQUA_BOMBER | CHARACTER.GREEN_BOMBER
        ),

        BUGLER_MASK = (
            CHARACTER.MAGNET_BOMBER | CHARACTER.GOLEM_BOMBER | CHARACTER.PHANTOM_BOMBER |
			CHARACTER.SEXY_BOMBER | CHARACTER.PLASMA_BOMBER
        ),
    }

    public enum SceneType
    {
        OFFLINE_BATTLE,
        ONLINE_BATTLE,
        OFFLINE_RESULT,
        ONLINE_RESULT,
        OTHER
    }

    // Constants
    const int ONLINE_SUB_PLAYER_MAX = 3;

    // Fields
    private ITrophyTarget mTarget;
    /// <summary>
    /// Session-only cache of unlocks already sent; it is not loaded from the target, so the first
    /// Unlock of each trophy per session asks mTarget.IsUnlocked.
    /// </summary>
    private bool[] mUnlocked = new bool[(int)Trophy.Max];
    private bool createRoomFlag;
    private bool mHoldUnlock = false;
    private List<Trophy> mHoldTrophyList = new List<Trophy>();

    /// <summary>
    /// Clearing the hold replays queued trophies in order through Unlock after mHoldUnlock is
    /// already false, so they go straight to the target; duplicates in the queue are absorbed by
    /// mUnlocked. Setting the current value again does nothing.
    /// </summary>
    public bool HoldUnlock
    {
        get { return mHoldUnlock; }
        set
        {
            if (mHoldUnlock != value)
            {
                mHoldUnlock = value;
                if (!mHoldUnlock)
                {
                    foreach (var trophy in mHoldTrophyList)
                    {
                        Unlock(trophy);
                    }
                    mHoldTrophyList.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Online, a player counts only if its index matches one of the first ONLINE_SUB_PLAYER_MAX
    /// indexes reported by NetworkManager; elsewhere only characters under PLAYER control count,
    /// and _playerIndex must be a valid index into characterParams.
    /// </summary>
    public bool getCheckTrophyPlayer(int _playerIndex)
    {


        if (getSceneType() == SceneType.ONLINE_BATTLE)
        {
            for (int i = 0; i < ONLINE_SUB_PLAYER_MAX; ++i)
            {
                int index = NetworkManager.getInstance().getPlayerIndex(i);
                if (_playerIndex == index)
                {
                    return true;
                }
            }
        }
        else
        {
            GameSceneManager gsm = GameSceneManager.getInstance();
            BattleDef.CONTROL_TYPE type = gsm.param.characterParams[_playerIndex].controlType;
            return type == BattleDef.CONTROL_TYPE.PLAYER;
        }

        return false;
    }

    /// <summary>
    /// Classifies by the main scene name; any name not listed is OTHER.
    /// </summary>
    public TrophyManager.SceneType getSceneType()
    {
        GameSceneManager gsm = GameSceneManager.getInstance();
        switch (gsm.mainSceneName)
        {
            case "InetFreeBattle":
            case "InetLeagueBattle":
            case "GPInetFreeMultiBattle":
            case "GPInetLeagueMultiBattle":
                return TrophyManager.SceneType.ONLINE_BATTLE;
            case "InetFreeResult":
            case "InetLeagueResult":
                return TrophyManager.SceneType.ONLINE_RESULT;

            case "StoryBattle":
            case "LocalBattle":
                return TrophyManager.SceneType.OFFLINE_BATTLE;
            case "Result":
            case "WorldResult":
                return TrophyManager.SceneType.OFFLINE_RESULT;
        }
        return TrophyManager.SceneType.OTHER;
    }

    /// <summary>
    /// Every get and set goes straight to save data, so Status.bombCount++ is a read followed by a
    /// write of the saved slot.
    /// </summary>
    public class Status
    {
        public static CHARACTER winCharacterMask
        {
            get { return (CHARACTER)Get(StatusType.WinCharacterMask); }
            set { Set(StatusType.WinCharacterMask, (int)value); }
        }
        public static int bombCount
        {
            get { return Get(StatusType.BombCount); }
            set { Set(StatusType.BombCount, value); }
        }
        public static int breakBlockCount
        {
            get { return Get(StatusType.BreakBlockCount); }
            set { Set(StatusType.BreakBlockCount, value); }
        }
        public static int localBattleCount
        {
            get { return Get(StatusType.LocalBattleCount); }
            set { Set(StatusType.LocalBattleCount, value); }
        }
        public static int RoomCreateCount
        {
            get { return Get(StatusType.RoomCreateCount); }
            set { Set(StatusType.RoomCreateCount, value); }
        }

        private static int Get(StatusType type)
        {
            SaveDataManager gsm = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
            return gsm.systemData.getTrophyProgressAt((int)type);
        }
        private static void Set(StatusType type, int value)
        {
            SaveDataManager gsm = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
            gsm.systemData.setTrophyProgressAt((int)type, value);
        }
    }

    /// <summary>
    /// The casts make the division floating point: a localBattleCount of 37 gives 0.37 for
    /// LocalBattle100 and 0.037 for LocalBattle1K. Non-counter trophies return 0, and results are
    /// clamped to 0..1.
    /// </summary>
    public float GetProgress(Trophy type)
    {
        float result = 0;
        switch (type)
        {
            case Trophy.Bomber1K:
                result = (float)TrophyManager.Status.bombCount / 1000f;
                break;
            case Trophy.Bomber1M:
                result = (float)TrophyManager.Status.bombCount / 1000000f;
                break;
            case Trophy.Breaker1K:
                result = (float)TrophyManager.Status.breakBlockCount / 1000f;
                break;
            case Trophy.Breaker1M:
                result = (float)TrophyManager.Status.breakBlockCount / 1000000f;
                break;
            case Trophy.LocalBattle100:
                result = (float)TrophyManager.Status.localBattleCount / 100;
                break;
            case Trophy.LocalBattle1K:
                result = (float)TrophyManager.Status.localBattleCount / 1000;
                break;
            case Trophy.RoomMaster:
                result = (float)TrophyManager.Status.RoomCreateCount / 10;
                break;
            case Trophy.RoomGreater:
                result = (float)TrophyManager.Status.RoomCreateCount / 100;
                break;

        }
        return Mathf.Clamp01(result);
    }
    // Coroutines
    public IEnumerator init()
    {
        // Creates and initializes the target only once; later calls just yield a frame.
        if (mTarget == null)
        {
            mTarget = new TrophySteam();
            if (mTarget == null)
            {
                mTarget = new DummyTrophyTarget();
            }
            mTarget.Init();
        }
        yield return null;
    }

    // Life cycle functions
    void Start()
    {
        // The handler is removed in OnDestroy, so a destroyed manager is not called on later scene
        // loads.
        SceneManager.activeSceneChanged += SceneChanged;
    }
    protected override void OnDestroy()
    {
        SceneManager.activeSceneChanged -= SceneChanged;
        base.OnDestroy();
    }

    public void SetCreateRoomFlag()
    {
        // Room creation is counted later by CheckCreateRoomFlag, and entering the InternetReady
        // scene discards a pending flag.
        createRoomFlag = true;
    }

    void SceneChanged(Scene prev, Scene next)
    {
        // Each scene change commits pending stats and releases any held unlocks before the new
        // scene runs.
        mTarget.StoreStats();
        HoldUnlock = false;

        switch (next.name)
        {
            case "InternetReady":
                createRoomFlag = false;
                break;
        }

    }

    public void CheckCreateRoomFlag()
    {
        if (createRoomFlag)
        {
            // Clearing before FuncCreateRoom makes one flag count as exactly one room.
            createRoomFlag = false;
            FuncCreateRoom();
        }
    }

    // Internal functions
    public void Unlock(Trophy type)
    {
        // A trophy unlocks at most once per session: cached ones return at once, ones the target
        // reports unlocked return without caching, and while HoldUnlock is true the trophy is
        // queued without being cached, so it may be queued more than once.
        if (!mUnlocked[(int)type])
        {
            if (mTarget.IsUnlocked(type))
            {
                // 即値のため次回以降アクセスでなるべくアクセスしない
                return;
            }
            else
            {
                if (HoldUnlock)
                {
                    // 同意されてなければたまる
                    mHoldTrophyList.Add(type);
                }
                else
                {
                    //問題なければアクセス
                    mTarget.Unlock(type);
                    mUnlocked[(int)type] = true;
                }
            }
        }
    }

    public void Log(string s)
    {
    }

    // Functions
    public void FuncTimeOut()
    {
        Unlock(Trophy.TimeOut);
    }

    public void FuncDeathByFire(Player ed, Player er)
    {
        LOG(string.Format("殺害: {0}->{1}", er.playerIndex, ed.playerIndex));
        // When er and ed have different player indexes, MisobonShock unlocks if ed is checked and
        // er.isMisobon is set; equal indexes unlock SelfKiller if er is checked.
        if (er.playerIndex != ed.playerIndex)
        {
            if (er.checkTrophy)
            {
            }
            if (ed.checkTrophy)
            {
                if (er.isMisobon)
                {
                    Unlock(Trophy.MisobonShock);
                }
            }
        }
        else
        {
            if (er.checkTrophy)
            {
                Unlock(Trophy.SelfKiller);
            }
        }
    }

    public void FuncMisobonWinner(Player player)
    {
        if (player.checkTrophy)
        {
            Unlock(Trophy.MisobonWinner);
        }
    }

    public void FuncRenbaku(RenbakuCounter rc)
    {
        if (rc.player.checkTrophy)
        {
            LOG("連爆:" + rc.count);
            // Thresholds are cumulative, so a count of 12 reaches both Unlock calls; a repeat call
            // for an already unlocked trophy does nothing.
            if (rc.count >= 5)
            {
                Unlock(Trophy.Explosion5);
            }
            if (rc.count >= 10)
            {
                Unlock(Trophy.Explosion10);
            }
        }
    }

    public void FuncWorldClear(uint worldId)
    {
        LOG("ワールドクリア:" + worldId);
        // worldId 3 maps to Stage01Complete + 2, which is Stage03Complete; values outside 1 to 6
        // skip the stage trophy but still run the difficulty check.
        if (1 <= worldId && worldId <= 6)
        {
            uint type = (uint)Trophy.Stage01Complete + worldId - 1;
            Unlock((Trophy)type);
        }
        StoryManager storym=SingletonBase<StoryManager>.getInstance();
        DifficultyDataTable.DifficultyData diff=storym.curDifficultyData;
        // Difficulty ids 0 to 2 map in order onto BeginnerClear, NormalClear and ExpertClear once
        // worlds 1 through 7 are all cleared at that difficulty; id 1 with every world cleared
        // unlocks NormalClear.
        if(diff.id >= 0&&diff.id <= 2)
        {
            SaveDataManager sdm=SingletonBaseWithGameObject<SaveDataManager>.getInstance();
            var isClear = true;
            for(int i = 1; i <= 7; i++)
            {
                if(sdm.systemData.isCleared((int)diff.id, i) == false)
                {
                    isClear = false;
                    break;
                }
            }
            if(isClear)
            {
                uint type = (uint)Trophy.BeginnerClear + diff.id;
                Unlock((Trophy)type);
            }
        }
    }

    /// <summary>
    /// 爆弾トロフィー用爆弾置いた回数更新
    /// </summary>
    /// <param name="player">Player.</param>
    public void FuncBombCountUp(Player player, Bomb.TYPE bombType)
    {
        // 幽泡(見えないようにしてるやつなので反映させない)
        if (bombType == Bomb.TYPE.PHANTOM)
        {
            return;
        }
        // Only counted players update the saved count; the target receives the new value before
        // the 1000 and 1000000 thresholds are checked.
        if (player.checkTrophy)
        {
            Status.bombCount++;
            LOG("爆弾使用:" + Status.bombCount);
            mTarget.Update(Trophy.Bomber1K);
            mTarget.Update(Trophy.Bomber1M);
            if (Status.bombCount >= 1000)
            {
                Unlock(Trophy.Bomber1K);
            }
            if (Status.bombCount >= 1000000)
            {
                Unlock(Trophy.Bomber1M);
            }
        }
    }

    public void FuncBreakBrock(Player player)
    {
        // Same sequence as FuncBombCountUp, applied to broken blocks, with the log written after
        // the unlock checks.
        if (player.checkTrophy)
        {
            Status.breakBlockCount++;
            mTarget.Update(Trophy.Breaker1K);
            mTarget.Update(Trophy.Breaker1M);
            if (Status.breakBlockCount >= 1000)
            {
                Unlock(Trophy.Breaker1K);
            }
            if (Status.breakBlockCount >= 1000000)
            {
                Unlock(Trophy.Breaker1M);
            }
            LOG("ブロック破壊:" + Status.breakBlockCount);
        }
    }

    public void FuncGetItem(Player player, ItemTypedef.TYPE itemType)
    {
        if (player.checkTrophy)
        {
            // Each check tests equality with 8, so it fires only when the stat reads exactly 8 at
            // the moment the pickup is reported; FIRE_UP and FIRE_FULL share the firepower check.
            switch (itemType)
            {
                // 爆弾8
                case ItemTypedef.TYPE.BOMB_UP:
                    if (player.status.bombMax == 8)
                    {
                        Unlock(Trophy.BombDeamon);
                    }
                    break;
                // 火力8
                case ItemTypedef.TYPE.FIRE_UP:
                case ItemTypedef.TYPE.FIRE_FULL:
                    if (player.status.firepower == 8)
                    {
                        Unlock(Trophy.FlameThrower);
                    }
                    break;
                // 移動力8
                case ItemTypedef.TYPE.SPEED_UP:
                    if (player.status.speedLv == 8)
                    {
                        Unlock(Trophy.SpeedKing);
                    }
                    break;
            }
        }
    }

    public void FuncPlayerWin(Player player)
    {
        // アイテム取っていない
        if (player.checkTrophy && player.itemAddCount == 0)
        {
            //アイテム取得していない
            Unlock(Trophy.NormalPower);
        }
    }

    public void FuncOfflineLocalWinner(int playerIndex)
    {
        GameSceneManager gsm = GameSceneManager.getInstance();

        // Chooses by lobby size alone: a maxPlayer of 8 or more gives Winner8, anything smaller
        // Winner4.
        if (gsm.param.multiplayParam.maxPlayer >= 8)
        {
            Unlock(Trophy.Winner8);
        }
        else
        {
            Unlock(Trophy.Winner4);
        }
    }

    /// <summary>
    /// Looks up the bit for a character by its charName; names not listed add nothing to the mask.
    /// </summary>
    private static Dictionary<string, CHARACTER> sCharaNameDic = new Dictionary<string, CHARACTER>{
		{ "CHARACTER_WHITE_BOMBER", CHARACTER.WHITE_BOMBER },
		{ "CHARACTER_BLACK_BOMBER", CHARACTER.BLACK_BOMBER },
		{ "CHARACTER_BLUE_BOMBER", CHARACTER.BLUE_BOMBER },
		{ "CHARACTER_RED_BOMBER", CHARACTER.RED_BOMBER },
		{ "CHARACTER_YELLOW_BOMBER", CHARACTER.YELLOW_BOMBER },
		{ "CHARACTER_PINK_BOMBER", CHARACTER.PINK_BOMBER },
		{ "CHARACTER_AQUA_BOMBER", CHARACTER.AQUA_BOMBER },
		{ "CHARACTER_GREEN_BOMBER", CHARACTER.GREEN_BOMBER },
		{ "CHARACTER_MAGNET_BOMBER", CHARACTER.MAGNET_BOMBER },
		{ "CHARACTER_GOLEM_BOMBER", CHARACTER.GOLEM_BOMBER },
		{ "CHARACTER_PHANTOM_BOMBER", CHARACTER.PHANTOM_BOMBER },
		{ "CHARACTER_SEXY_BOMBER", CHARACTER.SEXY_BOMBER },
		{ "CHARACTER_PLASMA_BOMBER", CHARACTER.PLASMA_BOMBER },
	};

    public void FuncWinnerCharacter(int playerIndex)
    {
        GameSceneManager gsm = GameSceneManager.getInstance();
        MoveSceneParam.CharacterParam[] characterParams = gsm.param.characterParams;
        BattleDef.CONTROL_TYPE type = gsm.param.characterParams[playerIndex].controlType;
        // Only PLAYER-controlled winners are recorded. The winner's bit is ORed into the saved
        // mask, and a group trophy unlocks when the mask holds every bit of that group and the
        // winner belongs to it. For example, a GREEN_BOMBER win after the other seven colours
        // completes 0xFF and unlocks BombermanBrothers, while a later MAGNET_BOMBER win does not
        // call it again.
        if (type == BattleDef.CONTROL_TYPE.PLAYER)
        {
            CharacterDataManager characterDataManager = CharacterDataManager.getInstance();
            var charaInfo = characterDataManager.getCharacterInfo(characterParams[playerIndex].characterId);
            LOG(string.Format("勝者 playerIndex:{0} name:{1} charId:{2}", playerIndex, charaInfo.charName, charaInfo.charId));

            // 勝者のキャラを記録
            CHARACTER charMask;
            if (sCharaNameDic.TryGetValue(charaInfo.charName, out charMask))
            {
                var _oldMask = Status.winCharacterMask;
                Status.winCharacterMask |= charMask;
                LOG("win chara mask:" + charaInfo.charName);

                if ((Status.winCharacterMask
                    & CHARACTER.BOMBERMAN_MASK) == CHARACTER.BOMBERMAN_MASK)
                {
                    if ((charMask & CHARACTER.BOMBERMAN_MASK) != 0)
                    {
                        Unlock(Trophy.BombermanBrothers);
                    }
                }
                if ((Status.winCharacterMask
                    & CHARACTER.BUGLER_MASK) == CHARACTER.BUGLER_MASK)
                {
                    if ((charMask & CHARACTER.BUGLER_MASK) != 0)
                    {
                        Unlock(Trophy.BuglerFamily);
                    }
                }
            }
        }

    }

    public void FuncLocalBattleResult()
    {
        // Counts every call with no per-player check, then updates the target before checking the
        // thresholds at 100 and 1000.
        Status.localBattleCount++;
        mTarget.Update(Trophy.LocalBattle100);
        mTarget.Update(Trophy.LocalBattle1K);
        if (Status.localBattleCount >= 100)
        {
            Unlock(Trophy.LocalBattle100);
        }
        if (Status.localBattleCount >= 1000)
        {
            Unlock(Trophy.LocalBattle1K);
        }
    }

    public void FuncCreateRoom()
    {
        // Every call reaches RoomCreater, so the first room created unlocks it; RoomMaster and
        // RoomGreater follow at 10 and 100 saved creations.
        Status.RoomCreateCount++;
        mTarget.Update(Trophy.RoomMaster);
        mTarget.Update(Trophy.RoomGreater);
        Unlock(Trophy.RoomCreater);
        if (Status.RoomCreateCount >= 10)
        {
            Unlock(Trophy.RoomMaster);
        }
        if (Status.RoomCreateCount >= 100)
        {
            Unlock(Trophy.RoomGreater);
        }
    }

    // For debug
    // ログをブレークするとき用
    public void LOG(string str)
    {
    }
}
