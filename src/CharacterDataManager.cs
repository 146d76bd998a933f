/*
 * Holds the character, accessory, voice, equipment and NPC-AI master tables and answers lookups
 * and unlock questions against them. The init coroutine loads the common pack and a
 * locale-specific voice pack, then clones each table from the pack and derives a display-sorted
 * character array, deduplicated skill lists and per-category grade-to-accessory maps before
 * releasing the pack handle. The is/to method pairs read and raise bits in the save manager's
 * system data, picking the bit set from the content type, a fixed-or-saved reference type and a
 * platform type. initDlcCharacterUsable must run after init to fill the DLC usable keys, and
 * resetInternal tears everything down and unloads the voice pack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// キャラクターのデータ全般.
/// </summary>
public class CharacterDataManager : SingletonBase<CharacterDataManager> {
    /// <summary>
    /// 無効なキャラクター台詞ID.
    /// </summary>
    public const int INVALID_LINES_ID = -1;

    /// <summary>
    /// 無効な声ID.
    /// </summary>
    public const int INVALID_VOICE_ID = -1;

    /// <summary>
    /// デフォルトのアクセサリカテゴリID.
    /// </summary>
    public const int DEFAULT_ACCESSORY_CATEGORY_ID = -1;

    /// <summary>
    /// 無効なキャラクターID.
    /// </summary>
    public const byte INVALID_CHARACTER_ID = 255;

    /// <summary>
    /// 無効なアクセサリID.
    /// </summary>
    public const ushort INVALID_ACCESSORY_ID = 65535;

    /// <summary>
    /// 無効なステータスID.
    /// </summary>
    public const int INVALID_STATUS_ID = 0;

    /// <summary>
    /// デフォルトのアクセサリID.
    /// </summary>
    public static readonly TopKnotID DEFAULT_ACCESSORY_ID = new TopKnotID{ contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN, topKnotId = 0 };

    /// <summary>
    /// ボイスパック名.
    /// </summary>
    private const string VOICE_PACK_NAME = "sound/chara/snd_voice_chara_pack";

    /// <summary>
    /// ボイスパック名（非多言語対応版）.
    /// </summary>
    private const string NON_MULTILINGUAL_VOICE_PACK_NAME = "sound/chara/snd_voice_chara_pack_non_multi";

    /// <summary>
    /// NPC-AI種別ファイル名.
    /// </summary>
    private static readonly string[] NPC_AI_TYPE_FILE_PATH_SUFFIX = new string[]{
        "_weak",
        "_normal",
        "_strong",
    };

    /// <summary>
    /// 無効なキャラ使用条件ビット番号.
    /// </summary>
    private const int INVALID_CHARACTER_USE_CONDITION_BIT = -1;

    /// <summary>
    /// キャラクターID.
    /// </summary>
    public struct CharacterID
    {
        /// <summary>
        /// 無効なキャラクターID.
        /// </summary>
        public static CharacterID INVALID_ID = create();

        /// <summary>
        /// コンテンツ種別.
        /// </summary>
        public CharacterInfoTypedef.CONTENT_TYPE contentType;

        /// <summary>
        /// キャラクターID.
        /// </summary>
        public byte characterId;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public CharacterID(CharacterInfoDataTable.CharacterInfoData characterInfo)
        {
            // A null info yields BUILTIN with id 0, which is a real-looking id rather than
            // INVALID_ID; the static getCharacterId returns INVALID_ID for null instead, so pick
            // the one whose null result the caller expects.
            this.contentType = (characterInfo != null) ? characterInfo.contentType : CharacterInfoTypedef.CONTENT_TYPE.BUILTIN;
            this.characterId = (characterInfo != null) ? characterInfo.charId : (byte)0;
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public CharacterID(SaveDataManager.StoryData.CharacterData.CharacterID savedCharacterId)
        {
            // The stored content type is cast straight to the enum with no range check, so
            // whatever number the save holds becomes the content type; an unknown value later
            // makes getCharacterInfos return null because the index falls outside the table array.
            this.contentType = (CharacterInfoTypedef.CONTENT_TYPE)savedCharacterId.contentType;
            this.characterId = savedCharacterId.characterId;
        }

        /// <summary>
        /// 生成.
        /// </summary>
        public static CharacterID create()
        {
            // INVALID_ID is built from this, pairing the INVALID content type with 255, the
            // largest byte value; both fields must match for == to treat another id as invalid.
            return new CharacterID
            {
                contentType = CharacterInfoTypedef.CONTENT_TYPE.INVALID,
                characterId = INVALID_CHARACTER_ID
            };
        }

        /// <summary>
        /// 等しい比較演算子.
        /// </summary>
        public static bool operator ==(CharacterID lhs, CharacterID rhs)
        {
            // Equality is field by field, so the same characterId under different content types
            // are different characters, e.g. BUILTIN/3 and DLC/3 compare unequal.
            return (lhs.contentType == rhs.contentType) && (lhs.characterId == rhs.characterId);
        }

        /// <summary>
        /// 等しくない比較演算子.
        /// </summary>
        public static bool operator !=(CharacterID lhs, CharacterID rhs)
        {
            // Defined as the negation of == so the two operators cannot disagree.
            return !(lhs == rhs);
        }

        /// <summary>
        /// 等しい比較演算子.
        /// </summary>
        public static bool operator ==(CharacterID lhs, SaveDataManager.StoryData.CharacterData.CharacterID rhs)
        {
            // The enum is narrowed to sbyte before it is compared with the saved contentType
            // field, matching the cast the saved-id constructor does in the other direction.
            return ((sbyte)lhs.contentType == rhs.contentType) && (lhs.characterId == rhs.characterId);
        }

        /// <summary>
        /// 等しくない比較演算子.
        /// </summary>
        public static bool operator !=(CharacterID lhs, SaveDataManager.StoryData.CharacterData.CharacterID rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// キャラクター情報から設定.
        /// </summary>
        public void set(CharacterInfoDataTable.CharacterInfoData characterInfo)
        {
            // A null info leaves both fields unchanged, unlike the constructor, which falls back
            // to BUILTIN/0.
            if(characterInfo == null) return;
            contentType = characterInfo.contentType;
            characterId = characterInfo.charId;
        }

        /// <summary>
        /// キャラクターIDから設定.
        /// </summary>
        public void set(SaveDataManager.StoryData.CharacterData.CharacterID savedCharacterId)
        {
            // Copies both fields with the same unchecked cast as the saved-id constructor.
            contentType = (CharacterInfoTypedef.CONTENT_TYPE)savedCharacterId.contentType;
            characterId = savedCharacterId.characterId;
        }

        /// <summary>
        /// Object.Equals.
        /// </summary>
        public override bool Equals(object comp)
        {
            if(comp == null) return false; // nullの時はfalseを返す
            // Because of this type check a boxed saved-data CharacterID never equals this struct
            // through Equals, even though == has an overload that compares them.
            if(this.GetType() != comp.GetType()) return false; // オブジェクトの型が違う時はfalseを返す
            CharacterID impl = (CharacterID)comp;
            return this == impl; // 値の比較
        }

        /// <summary>
        /// Object.GetHashCode.
        /// </summary>
        public override int GetHashCode()
        {
            // characterId is shifted left by two bits before the XOR so its bits mix with the
            // content type's hash; for example id 3 contributes 12. Equal ids always produce equal
            // hashes, which Dictionary and HashSet keys require.
            return contentType.GetHashCode() ^ (characterId.GetHashCode() << 2);
        }
    }

    /// <summary>
    /// トップノットID.
    /// </summary>
    public struct TopKnotID
    {
        /// <summary>
        /// 無効なトップノットID.
        /// </summary>
        public static TopKnotID INVALID_ID = create();

        /// <summary>
        /// アクセサリID.
        /// </summary>
        public ushort topKnotId;

        /// <summary>
        /// コンテンツ種別.
        /// </summary>
        public TopKnotInfoTypedef.CONTENT_TYPE contentType;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public TopKnotID(TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
        {
            // A null info yields BUILTIN with id 0, which compares equal to DEFAULT_ACCESSORY_ID
            // rather than to INVALID_ID.
            this.contentType = (topKnotInfo != null) ? topKnotInfo.contentType : TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN;
            this.topKnotId = (topKnotInfo != null) ? topKnotInfo.topKnotId : (ushort)0;
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public TopKnotID(SaveDataManager.StoryData.CharacterData.TopKnotID savedTopKnotId)
        {
            // The saved content type is cast to the enum with no range check; an out-of-range
            // value makes getTopKnotInfos return null later.
            this.contentType = (TopKnotInfoTypedef.CONTENT_TYPE)savedTopKnotId.contentType;
            this.topKnotId = savedTopKnotId.topKnotId;
        }

        /// <summary>
        /// 生成.
        /// </summary>
        public static TopKnotID create()
        {
            // INVALID_ID pairs the INVALID content type with 65535, the largest ushort value;
            // getTopknotId returns this when a grade has no accessory.
            return new TopKnotID
            {
                contentType = TopKnotInfoTypedef.CONTENT_TYPE.INVALID,
                topKnotId = INVALID_ACCESSORY_ID
            };
        }

        /// <summary>
        /// 等しい比較演算子.
        /// </summary>
        public static bool operator ==(TopKnotID lhs, TopKnotID rhs)
        {
            // Both content type and topKnotId must match; the same numeric id in BUILTIN and DLC
            // names two different accessories.
            return (lhs.contentType == rhs.contentType) && (lhs.topKnotId == rhs.topKnotId);
        }

        /// <summary>
        /// 等しくない比較演算子.
        /// </summary>
        public static bool operator !=(TopKnotID lhs, TopKnotID rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// トップノット情報から設定.
        /// </summary>
        public void set(TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
        {
            // A null info leaves the current fields untouched.
            if(topKnotInfo == null) return;
            contentType = topKnotInfo.contentType;
            topKnotId = topKnotInfo.topKnotId;
        }

        /// <summary>
        /// トップノットIDから設定.
        /// </summary>
        public void set(SaveDataManager.StoryData.CharacterData.TopKnotID savedTopKnotId)
        {
            // Copies both saved fields with the same unchecked cast as the saved-id constructor.
            contentType = (TopKnotInfoTypedef.CONTENT_TYPE)savedTopKnotId.contentType;
            topKnotId = savedTopKnotId.topKnotId;
        }

        /// <summary>
        /// Object.Equals.
        /// </summary>
        public override bool Equals(object comp)
        {
            if (comp == null) return false; // nullの時はfalseを返す
            // A boxed value of any other type, including the saved-data TopKnotID, is never equal
            // here.
            if(this.GetType() != comp.GetType()) return false; // オブジェクトの型が違う時はfalseを返す
            TopKnotID impl = (TopKnotID)comp;
            return this == impl; // 値の比較
        }

        /// <summary>
        /// Object.GetHashCode.
        /// </summary>
        public override int GetHashCode()
        {
            // Same mixing as CharacterID: topKnotId is shifted two bits left before the XOR, so id
            // 5 contributes 20.
            return contentType.GetHashCode() ^ (topKnotId.GetHashCode() << 2);
        }
    }

    /// <summary>
    /// プレイヤースキル.
    /// </summary>
    public struct PlayerSkillID
    {
        /// <summary>
        /// なし.
        /// </summary>
        public static PlayerSkillID NONE = create();

        /// <summary>
        /// スキル種別.
        /// </summary>
        public Player.SKILL_TYPE skillType;

        /// <summary>
        /// スキルアセットキー.
        /// </summary>
        public string assetsKey;

        /// <summary>
        /// 生成.
        /// </summary>
        public static PlayerSkillID create()
        {
            // NONE carries the NONE skill type and a null asset key.
            return new PlayerSkillID
            {
                skillType = Player.SKILL_TYPE.NONE,
                assetsKey = null
            };
        }
    }

    /// <summary>
    /// 装備の種類.
    /// </summary>
    public enum EQUIPMENT_TYPE
    {
        /// <summary>
        /// Values index _equipmentInfos directly, so FIRE, BOMB and SPEED must stay 0, 1, 2 and in
        /// step with the three loads in init.
        /// </summary>
        FIRE = 0,
        BOMB,
        SPEED,

        /// <summary>
        /// MAX sizes _equipmentInfos; a new equipment kind needs a value before MAX and its own
        /// load in init, or its slot stays null and getEquipmentInfo returns null.
        /// </summary>
        MAX
    }

    /// <summary>
    /// NPC-AIの種類.
    /// </summary>
    public enum NPC_AI_TYPE
    {
        /// <summary>
        /// INVALID is -1, outside every NPC-AI array, so both NPC-AI getters return null for it.
        /// </summary>
        INVALID = -1,
        /// <summary>
        /// WEAK, NORMAL and STRONG are 0, 1 and 2 and line up position by position with the file
        /// suffix array used in init.
        /// </summary>
        WEAK = 0,
        NORMAL = 1,
        STRONG = 2,

        /// <summary>
        /// MAX sizes both NPC-AI arrays; a value added before MAX also needs a matching suffix
        /// entry, because init skips indexes the suffix array does not cover.
        /// </summary>
        MAX
    }

    //---------------------------------------.
    private BuiltinCharacterSaveDataReferenceInfoDataTable _builtinCharacterSaveDataReferenceInfo = null;
    /// <summary>
    /// Maps a DLC character's saveReferenceKey to its right index, validation string and save bit;
    /// read by initDlcCharacterUsable and the AOC notification methods.
    /// </summary>
    private AocCharacterAocAndSaveDataReferenceInfoDataTable _aocCharacterAocAndSaveDataReferenceInfo = null;
    /// <summary>
    /// Indexed by the integer value of CharacterInfoTypedef.CONTENT_TYPE; init fills only the
    /// BUILTIN and DLC slots, so any other slot stays null.
    /// </summary>
    private CharacterInfoDataTable[] _characterInfos = null;
    /// <summary>
    /// Every entry from every character table, ordered by sortOrderOfDisp; its length is the total
    /// character count.
    /// </summary>
    private CharacterInfoDataTable.CharacterInfoData[] _sortedCharacterInfos = null;
    private CharacterStatusDataTable _charaStatuses = null;
    /// <summary>
    /// One entry per distinct pair of skill type and asset key found in the status table.
    /// </summary>
    private PlayerSkillID[] _playerSkillIds = null;
    /// <summary>
    /// Each distinct non-empty skill asset key from the status table, once.
    /// </summary>
    private string[] _playerSkillAssetsPaths = null;
    private CassetteInfoDataTable _cassetteDatas = null;
    private CharacterVoiceDataTable _characterVoices = null;
    private BossRobotVoiceDataTable _bossRobotVoices = null;
    private CharacterLinesDataTable _characterLines = null;
    /// <summary>
    /// charKeys of DLC characters whose rights are held; created with the manager so Clear and
    /// Contains never see null, and filled only by initDlcCharacterUsable.
    /// </summary>
    private List<string> _usableDlcCharacterKeys = new List<string>();
    private BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable _builtinTopKnotPermitBuySaveDataRefInfo = null;
    private BuiltinTopKnotUsableSaveDataReferenceInfoDataTable _builtinTopKnotUsableSaveDataReferenceInfo = null;
    /// <summary>
    /// Indexed by the integer value of the content type; getTopKnotCategoryInfos reads it with a
    /// TopKnotInfoTypedef value of the same number.
    /// </summary>
    private TopKnotCategoryInfoDataTable[] _topKnotCategoryInfos = null;
    private TopKnotInfoDataTable[] _topKnotInfos = null;
    /// <summary>
    /// Per content type, the categories with their grade-to-accessory maps, built by
    /// createCategoryTopknots from the category and accessory tables at the same index.
    /// </summary>
    private CategoryTopknotList[] _categoryTopKnots = null;
    private EquipmentInfoDataTable[] _equipmentInfos = null;
    private TeamInfoDataTable _teamInfos = null;
    /// <summary>
    /// Indexed by NPC_AI_TYPE value; a slot is null when its table failed to load.
    /// </summary>
    private CharacterNpcAiInfoDataTable[] _characterNpcAiInfos = null;
    /// <summary>
    /// Same indexing as _characterNpcAiInfos, holding the per-rule variants.
    /// </summary>
    private GPCharacterNpcAiInfoDataTable[] _gpCharacterNpcAiInfos = null;
    /// <summary>
    /// Kept after loading so resetInternal unloads exactly the pack names that init loaded.
    /// </summary>
    private string[] _charaVoicePackNames = null;


    //============================================================.
    /// <summary>
    /// カテゴリでまとめたトップノットリスト.
    /// </summary>
    public class CategoryTopknotList
    {
        /// <summary>
        /// コンテンツで分けられたトップノットリスト.
        /// </summary>
        public TopknotList[] topknotLists;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public CategoryTopknotList()
        {
            return;
        }

    //============================================================.
        /// <summary>
        /// トップノットのリスト.
        /// </summary>
        public class TopknotList
        {
            /// <summary>
            /// コンテンツ.
            /// </summary>
            public TopKnotInfoTypedef.CONTENT_TYPE content = TopKnotInfoTypedef.CONTENT_TYPE.INVALID;

            /// <summary>
            /// カテゴリID.
            /// </summary>
            public int categoryId;

            /// <summary>
            /// グレードIDとトップノットIDのテーブル.
            /// </summary>
            public Dictionary<int, ushort> gradeTopknotTable;

            /// <summary>
            /// コンストラクタ.
            /// </summary>
            public TopknotList()
            {
                return;
            }

            /// <summary>
            /// 指定のグレードに対応するトップノットIDを取得.
            /// </summary>
            public TopKnotID getTopknotId(int grade)
            {
                // The value is only a placeholder; TryGetValue overwrites it and a missing grade
                // returns early.
                ushort topknotId = CharacterDataManager.INVALID_ACCESSORY_ID;
                // A grade with no entry gives INVALID_ID; for a map {1: 10, 2: 11}, grade 2 gives
                // this list's content type with id 11 and grade 3 gives INVALID_ID.
                if(!gradeTopknotTable.TryGetValue(grade, out topknotId)) return CharacterDataManager.TopKnotID.INVALID_ID;

                // トップノットIDを作成.
                TopKnotID resultTopknotId = new CharacterDataManager.TopKnotID{
                    contentType = content,
                    topKnotId = topknotId
                };

                // The content type comes from the list, so the same numeric id maps to different
                // accessories in BUILTIN and DLC lists.
                return resultTopknotId;
            }
        }
    }

    //============================================================.
    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public CharacterDataManager()
    {
        // Nothing is loaded here; every table field stays null until the init coroutine has run to
        // its end.
        return;
    }

    //============================================================.
    /// <summary>
    /// カセットテープデータ.
    /// </summary>
    public CassetteInfoDataTable cassetteDatas
    {
        get
        {
            // Null before init finishes, after resetInternal, or when the table was not found in
            // the pack.
            return _cassetteDatas;
        }
    }

    //============================================================.
    /// <summary>
    /// キャラ台詞データ.
    /// </summary>
    public CharacterLinesDataTable characterLines
    {
        get
        {
            return _characterLines;
        }
    }

    //============================================================.
    /// <summary>
    /// キャラ音声データ.
    /// </summary>
    public CharacterVoiceDataTable characterVoices
    {
        get
        {
            return _characterVoices;
        }
    }

    //============================================================.
    /// <summary>
    /// ボス音声データ.
    /// </summary>
    public BossRobotVoiceDataTable bossRobotVoices
    {
        get
        {
            return _bossRobotVoices;
        }
    }

    //============================================================.
    /// <summary>
    /// チーム情報.
    /// </summary>
    public TeamInfoDataTable teamInfos
    {
        get
        {
            // The only table init does not call initTable on; it is handed out as cloned.
            return _teamInfos;
        }
    }

    //============================================================.
    /// <summary>
    /// キャラクター情報からキャラクターIDを取得.
    /// </summary>
    public static CharacterID getCharacterId(CharacterInfoDataTable.CharacterInfoData characterInfo)
    {
        // Unlike the CharacterID constructor, a null info gives INVALID_ID here rather than
        // BUILTIN/0.
        if(characterInfo == null) return CharacterID.INVALID_ID;

        CharacterID charaId = new CharacterID();
        charaId.contentType = characterInfo.contentType;
        charaId.characterId = characterInfo.charId;

        return charaId;
    }

    //============================================================.
    /// <summary>
    /// 初期化.
    /// </summary>
    public IEnumerator init()
    {
        // As an iterator this method does nothing until something enumerates it to the end, and
        // lookups made before that see null tables. It waits on the common pack, then the voice
        // pack, and reads every table from the common pack before unloading it.
        ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();

        // 共通パックハンドルを取得しておく.
        IHandle resHdl = resMgr.load("common_pack");    // 決め打ち！

        // 言語管理取得.
        LocaleManager lcMgr = SingletonBase<LocaleManager>.getInstance();

        // サウンド管理取得.
        SoundManager sndMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();

        // リソースが揃うまで待機.
        while(!resMgr.isLoaded(resHdl)){ yield return null; }

        // 音声ファイル名の接尾語を取得.
        string labelSuffix = lcMgr.getVoiceLabelSuffix();

        // ボイスパックの読み込みを開始.
        _charaVoicePackNames = new string[]{
            VOICE_PACK_NAME + labelSuffix.ToLower(),
        };
        // The pack name is the base voice pack path followed by the locale's voice suffix in lower
        // case; the wait that follows yields one frame per check until the sound manager reports
        // the pack loaded.
        sndMgr.loadPacks(_charaVoicePackNames);

        // ボイスパック読み込み待機.
        while(!sndMgr.isLoadedPack(_charaVoicePackNames)){ yield return null; }

        //----------------------------.
        // 組み込みキャラセーブ参照情報を作成.
        _builtinCharacterSaveDataReferenceInfo = resMgr.cloneExcelData<BuiltinCharacterSaveDataReferenceInfoDataTable>(resHdl, "BuiltinCharacterSaveDataReferenceInfoDataTable");
        // Each table is cloned by name from the common pack handle; if a clone is null the field
        // stays null and the getters for it return null or false.
        if(_builtinCharacterSaveDataReferenceInfo != null)
        {
            _builtinCharacterSaveDataReferenceInfo.initTable();
        }

        //----------------------------.
        // AOCキャラとセーブデータ参照情報を作成.
        _aocCharacterAocAndSaveDataReferenceInfo = resMgr.cloneExcelData<AocCharacterAocAndSaveDataReferenceInfoDataTable>(resHdl, "AocCharacterAocAndSaveDataReferenceInfoDataTable");
        if(_aocCharacterAocAndSaveDataReferenceInfo != null)
        {
            _aocCharacterAocAndSaveDataReferenceInfo.initTable();
        }

        //----------------------------.
        // キャラ情報作成.
        _characterInfos = new CharacterInfoDataTable[(int)CharacterInfoTypedef.CONTENT_TYPE.MAX];
        // Only the BUILTIN and DLC slots are filled; other slots of the array remain null and are
        // skipped below.
        _characterInfos[(int)CharacterInfoTypedef.CONTENT_TYPE.BUILTIN] = resMgr.cloneExcelData<CharacterInfoDataTable>(resHdl, "CharacterInfoDataTable_builtin");
        _characterInfos[(int)CharacterInfoTypedef.CONTENT_TYPE.DLC] = resMgr.cloneExcelData<CharacterInfoDataTable>(resHdl, "CharacterInfoDataTable_dlc");

        // 合計数を計算.
        int totalCount = 0;
        // First pass: sums the row counts of the non-null tables so the sorted array can be
        // allocated at its final size.
        for(int i = 0; i < _characterInfos.Length; ++i)
        {
            CharacterInfoDataTable table = _characterInfos[i];
            if(table == null) continue;
            totalCount += table.characterInfoDataCount;
        }

        // ソートされたキャラクターリストを作成.
        _sortedCharacterInfos = new CharacterInfoDataTable.CharacterInfoData[totalCount];
        int sortIndex = 0;
        // Second pass: initialises each table and copies its rows in table order, BUILTIN rows
        // before DLC rows. The sort that follows orders them ascending by sortOrderOfDisp, since
        // the comparison is first minus second: 5 against 2 gives 3, placing the 5 row after the 2
        // row. Array.Sort is not stable, so rows with equal sort orders may land in either order.
        for(int i = 0; i < _characterInfos.Length; ++i)
        {
            CharacterInfoDataTable table = _characterInfos[i];
            if(table == null) continue;
            table.initTable();

            for(int j = 0; j < table.characterInfoDataCount; ++j)
            {
                _sortedCharacterInfos[sortIndex] = table.getCharacterInfoData(j);
                ++sortIndex;
            }
        }

        // ソート.
        System.Array.Sort(_sortedCharacterInfos, (right, left) => { return right.sortOrderOfDisp - left.sortOrderOfDisp; });

        //----------------------------.
        // キャラステータスを作成.
        _charaStatuses = resMgr.cloneExcelData<CharacterStatusDataTable>(resHdl, "CharacterStatusDataTable");
        if(_charaStatuses != null)
        {
            // initTable runs before the count is read and before any row is fetched.
            _charaStatuses.initTable();
            int statusCount = _charaStatuses.characterStatusDataCount;

            {
                // The dictionary removes duplicate skills while the set collects asset keys; both
                // are local and copied into arrays below.
                Dictionary<string, PlayerSkillID> idMap = new Dictionary<string, PlayerSkillID>(statusCount);
                HashSet<string> assetKeys = new HashSet<string>();
                for(int i = 0; i < statusCount; ++i)
                {
                    CharacterStatusDataTable.CharacterStatusData statusData = _charaStatuses.getCharacterStatusData(i);
                    if(statusData == null) continue;
                    // Rows that come back null are skipped above, so the count of derived skills
                    // can be lower than statusCount.
                    Player.SKILL_TYPE skillType = statusData.specialSkillType;
                    string skillAssetKey = statusData.skillAssetsPath;

                    var skillId = new PlayerSkillID()
                    {
                        skillType = skillType,
                        assetsKey = skillAssetKey
                    };

                    // The key joins the numeric skill type and the asset key, e.g. type 3 with key
                    // "abc" gives "3-abc"; a null key formats as empty, giving "3-". The first row
                    // with a given key wins and later duplicates are dropped.
                    var key = string.Format("{0}-{1}", (int)skillType, skillAssetKey);
                    if(!idMap.ContainsKey(key))
                    {
                        idMap.Add(key, skillId);
                    }

                    // Null and empty asset keys never enter the path list, although a skill with
                    // such a key still gets a skill id above.
                    if(!string.IsNullOrEmpty(skillAssetKey) && !assetKeys.Contains(skillAssetKey))
                    {
                        assetKeys.Add(skillAssetKey);
                    }
                }

                int k = 0;
                // Entries are copied in the dictionary's enumeration order; the arrays are sized
                // from the final counts, so no slot stays empty.
                _playerSkillIds = new PlayerSkillID[idMap.Count];
                foreach(var value in idMap.Values)
                {
                    _playerSkillIds[k] = value;
                    ++k;
                }

                int j = 0;
                // Same copy for the asset keys, in the set's enumeration order.
                _playerSkillAssetsPaths = new string[assetKeys.Count];
                foreach(var value in assetKeys)
                {
                    _playerSkillAssetsPaths[j] = value;
                    ++j;
                }
            }
        }

        //----------------------------.
        // カセットデータ作成.
        _cassetteDatas = resMgr.cloneExcelData<CassetteInfoDataTable>(resHdl, "CassetteInfoDataTable");
        if(_cassetteDatas != null)
        {
            _cassetteDatas.initTable();
        }

        //----------------------------.
        // キャラ音声データを作成.
        _characterVoices = resMgr.cloneExcelData<CharacterVoiceDataTable>(resHdl, "CharacterVoiceDataTable");
        if(_characterVoices != null)
        {
            // The suffixing below changes the label arrays inside the table rows in place, so
            // lookups after init return suffixed labels.
            _characterVoices.initTable();

            // ボイスラベルに接尾語を追加.
            for(int i = 0; i < _characterVoices.characterVoiceDataCount; ++i)
            {
                CharacterVoiceDataTable.CharacterVoiceData characterVoiceData = _characterVoices.getCharacterVoiceData(i);
                if(characterVoiceData == null) continue;
                // Rows not flagged for multilingual support keep their labels unchanged.
                if(!characterVoiceData.isMultilingualSupportRequired) continue; // 多言語対応が不要.

                // Each voice field is a label array; every non-empty label in it gets the locale
                // suffix appended, so the labels match the names in the locale voice pack loaded
                // above.
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.select);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.startBattle);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.fear);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.knockBack);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.bombThrow);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.idle);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.dead);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.explosiveDeath);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.resurrectionFromOutside);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.suddenDeath);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.pressureDeath);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.getSkullItem);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.battleWin);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.matchWin);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.draw);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.goal);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.jump);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.genericAction);
                appendVoiceLabelSuffix(labelSuffix, characterVoiceData.volumeCheck);
            }
        }

        //----------------------------.
        // ボス音声データを作成.
        _bossRobotVoices = resMgr.cloneExcelData<BossRobotVoiceDataTable>(resHdl, "BossRobotVoiceDataTable");
        if(_bossRobotVoices != null)
        {
            // initTable runs before any row is read for suffixing.
            _bossRobotVoices.initTable();

            // ボイスラベルに接尾語を追加.
            for(int i = 0; i < _bossRobotVoices.bossRobotVoiceDataCount; ++i)
            {
                // Unlike character voices, every boss row is suffixed; there is no multilingual
                // flag to skip a row.
                BossRobotVoiceDataTable.BossRobotVoiceData bossRobotVoiceData = _bossRobotVoices.getBossRobotVoiceData(i);
                if(bossRobotVoiceData == null) continue;

                appendVoiceLabelSuffix(labelSuffix, bossRobotVoiceData.startBattle);
                appendVoiceLabelSuffix(labelSuffix, bossRobotVoiceData.attack);
                appendVoiceLabelSuffix(labelSuffix, bossRobotVoiceData.damage);
                appendVoiceLabelSuffix(labelSuffix, bossRobotVoiceData.dead);
                appendVoiceLabelSuffix(labelSuffix, bossRobotVoiceData.powerUp);
                appendVoiceLabelSuffix(labelSuffix, bossRobotVoiceData.special);
            }
        }

        //----------------------------.
        // キャラ台詞データを作成.
        _characterLines = resMgr.cloneExcelData<CharacterLinesDataTable>(resHdl, "CharacterLinesDataTable");
        if(_characterLines != null)
        {
            // Lines are initialised only; no suffix is appended to them.
            _characterLines.initTable();
        }

        //----------------------------.
        // トップノット購入解放情報を作成.
        _builtinTopKnotPermitBuySaveDataRefInfo = resMgr.cloneExcelData<BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable>(resHdl, "BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable");
        if(_builtinTopKnotPermitBuySaveDataRefInfo != null)
        {
            _builtinTopKnotPermitBuySaveDataRefInfo.initTable();
        }

        //----------------------------.
        // トップノット使用可能情報を作成.
        _builtinTopKnotUsableSaveDataReferenceInfo = resMgr.cloneExcelData<BuiltinTopKnotUsableSaveDataReferenceInfoDataTable>(resHdl, "BuiltinTopKnotUsableSaveDataReferenceInfoDataTable");
        if(_builtinTopKnotUsableSaveDataReferenceInfo != null)
        {
            _builtinTopKnotUsableSaveDataReferenceInfo.initTable();
        }

        //----------------------------.
        // トップノットカテゴリ情報を作成.
        _topKnotCategoryInfos = new TopKnotCategoryInfoDataTable[(int)TopKnotCategoryInfoTypedef.CONTENT_TYPE.COUNT];

        // Indexed by TopKnotCategoryInfoTypedef content values; initTable is called straight after
        // each clone, with no null check between them.
        _topKnotCategoryInfos[(int)TopKnotCategoryInfoTypedef.CONTENT_TYPE.BUILTIN] = resMgr.cloneExcelData<TopKnotCategoryInfoDataTable>(resHdl, "TopKnotCategoryInfoDataTable_builtin");
        _topKnotCategoryInfos[(int)TopKnotCategoryInfoTypedef.CONTENT_TYPE.BUILTIN].initTable();
        _topKnotCategoryInfos[(int)TopKnotCategoryInfoTypedef.CONTENT_TYPE.DLC] = resMgr.cloneExcelData<TopKnotCategoryInfoDataTable>(resHdl, "TopKnotCategoryInfoDataTable_dlc");
        _topKnotCategoryInfos[(int)TopKnotCategoryInfoTypedef.CONTENT_TYPE.DLC].initTable();

        //----------------------------.
        // トップノット情報.
        _topKnotInfos = new TopKnotInfoDataTable[(int)TopKnotInfoTypedef.CONTENT_TYPE.COUNT];
        // Accessory tables for BUILTIN and DLC; the loop below initialises whichever loaded.
        _topKnotInfos[(int)TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN] = resMgr.cloneExcelData<TopKnotInfoDataTable>(resHdl, "TopKnotInfoDataTable_builtin");
        _topKnotInfos[(int)TopKnotInfoTypedef.CONTENT_TYPE.DLC] = resMgr.cloneExcelData<TopKnotInfoDataTable>(resHdl, "TopKnotInfoDataTable_dlc");
        for(int i = 0; i < _topKnotInfos.Length; ++i)
        {
            TopKnotInfoDataTable table = _topKnotInfos[i];
            if(table == null) continue;
            table.initTable();
        }

        //----------------------------.
        // カテゴリごとのアクセサリリスト作成.
        _categoryTopKnots = new CategoryTopknotList[(int)TopKnotInfoTypedef.CONTENT_TYPE.COUNT];
        // Must come after both the category and accessory tables are loaded, because
        // createCategoryTopknots reads both arrays at the same content index.
        createCategoryTopknots(TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN);
        createCategoryTopknots(TopKnotInfoTypedef.CONTENT_TYPE.DLC);

        //----------------------------.
        // 装備情報.
        _equipmentInfos = new EquipmentInfoDataTable[(int)EQUIPMENT_TYPE.MAX];
        // One table per equipment kind, each initialised straight after cloning.
        _equipmentInfos[(int)EQUIPMENT_TYPE.FIRE] = resMgr.cloneExcelData<EquipmentInfoDataTable>(resHdl, "EquipmentInfoDataTable_fire");
        _equipmentInfos[(int)EQUIPMENT_TYPE.FIRE].initTable();
        _equipmentInfos[(int)EQUIPMENT_TYPE.BOMB] = resMgr.cloneExcelData<EquipmentInfoDataTable>(resHdl, "EquipmentInfoDataTable_bomb");
        _equipmentInfos[(int)EQUIPMENT_TYPE.BOMB].initTable();
        _equipmentInfos[(int)EQUIPMENT_TYPE.SPEED] = resMgr.cloneExcelData<EquipmentInfoDataTable>(resHdl, "EquipmentInfoDataTable_speed");
        _equipmentInfos[(int)EQUIPMENT_TYPE.SPEED].initTable();

        //----------------------------.
        // チーム情報.
        _teamInfos = resMgr.cloneExcelData<TeamInfoDataTable>(resHdl, "TeamInfoDataTable");

        //----------------------------.
        // NPC-AI情報.
        _characterNpcAiInfos = new CharacterNpcAiInfoDataTable[(int)NPC_AI_TYPE.MAX];
        // Table names are the base name plus the suffix at the same index, e.g. index 0 loads
        // "CharacterNpcAiInfoDataTable_weak"; a table that fails to clone leaves its slot null.
        for(int i = 0; i < _characterNpcAiInfos.Length; ++i)
        {
            if(!NPC_AI_TYPE_FILE_PATH_SUFFIX.isValidIndex(i)) continue;

            var npcAiInfo = resMgr.cloneExcelData<CharacterNpcAiInfoDataTable>(resHdl, "CharacterNpcAiInfoDataTable" + NPC_AI_TYPE_FILE_PATH_SUFFIX[i]);
            if(npcAiInfo == null) continue;
            npcAiInfo.initTable();
            _characterNpcAiInfos[i] = npcAiInfo;
        }

        // GP-NPC-AI情報.
        _gpCharacterNpcAiInfos = new GPCharacterNpcAiInfoDataTable[(int)NPC_AI_TYPE.MAX];
        // Same pattern for the GP variants, which getGpCharacterNpcAiInfo later searches by
        // character key and rule type.
        for(int i = 0; i < _gpCharacterNpcAiInfos.Length; ++i)
        {
            if(!NPC_AI_TYPE_FILE_PATH_SUFFIX.isValidIndex(i)) continue;

            var npcAiInfo = resMgr.cloneExcelData<GPCharacterNpcAiInfoDataTable>(resHdl, "GPCharacterNpcAiInfoDataTable" + NPC_AI_TYPE_FILE_PATH_SUFFIX[i]);
            if(npcAiInfo == null) continue;
            npcAiInfo.initTable();
            _gpCharacterNpcAiInfos[i] = npcAiInfo;
        }

        //----------------------------.
        resMgr.unload(resHdl);
        // The pack handle was unloaded on the line above only after every table had been read from
        // it, so any new table load must go before that unload.
        resHdl = null;
    }

    //============================================================.
    /// <summary>
    /// DLCキャラクターの使用可能情報を初期化.
    /// </summary>
    public void initDlcCharacterUsable()
    {
        // 使用可能キーをクリア.
        _usableDlcCharacterKeys.Clear();

        // AOCキャラクター権利情報とセーブデータ参照情報がない.
        if(_aocCharacterAocAndSaveDataReferenceInfo == null) return;

        // AOCキャラクター情報がない.
        CharacterInfoDataTable aocCharaInfo = getCharacterInfos(CharacterInfoTypedef.CONTENT_TYPE.DLC);
        // Returns with an empty list when the DLC character table is missing; isUsableCharacter
        // then reports every DLC character as unusable.
        if(aocCharaInfo == null) return;

        AddOnContentManager aocMgr = SingletonBase<AddOnContentManager>.getInstance();
        SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

        // Walks the DLC table in row order, skipping null rows and characters with no AOC
        // reference row.
        for(int i = 0; i < aocCharaInfo.characterInfoDataCount; ++i)
        {
            CharacterInfoDataTable.CharacterInfoData ary = aocCharaInfo.getCharacterInfoData(i);
            if(ary == null) continue;

            // The character's saveReferenceKey is the join key between the character table and the
            // AOC reference table.
            AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData aocAryInfo = _aocCharacterAocAndSaveDataReferenceInfo.findByReferenceKey(ary.saveReferenceKey);
            if(aocAryInfo == null) continue;

            // 該当のAOCキャラクター権利を所持していない.
            bool isPermit = aocMgr.isExistsCharacterRight(aocAryInfo.aocIndex, aocAryInfo.strToValidate);
            // The right check uses the reference row's aocIndex and validation string; without the
            // right the character is neither listed nor flagged.
            if(!isPermit) continue;

            // AOCキャラクター権利を所持していた場合.
            _usableDlcCharacterKeys.Add(ary.charKey);
            // The save bit is only ever raised here, never lowered, so a character whose right
            // disappears keeps its permit bit, while its key leaves the list on the next call.
            saveMgr.systemData.permitUseAocCharacterBits.up(aocAryInfo.saveDataRefBit);
        }
    }

    //============================================================.
    /// <summary>
    /// コンテンツ種別に対応したキャラクター情報テーブルを取得.
    /// </summary>
    public CharacterInfoDataTable getCharacterInfos(CharacterInfoTypedef.CONTENT_TYPE contentType)
    {
        // 添え字.
        int index = (int)contentType;
        // A missing array or an out-of-range content value such as INVALID gives null rather than
        // an exception.
        if(_characterInfos == null || !_characterInfos.isValidIndex(index)) return null;

        return _characterInfos[index];
    }

    //============================================================.
    /// <summary>
    /// 全てのキャラクター情報テーブルを取得.
    /// </summary>
    public CharacterInfoDataTable[] getAllCharacterInfos()
    {
        // Returns the manager's own array, so writes into it by a caller change what every other
        // lookup sees.
        return _characterInfos;
    }

    //============================================================.
    /// <summary>
    /// キャラクター情報を取得.
    /// </summary>
    public CharacterInfoDataTable.CharacterInfoData getCharacterInfo(CharacterID characterId)
    {
        CharacterInfoDataTable contentTable = getCharacterInfos(characterId.contentType);
        if(contentTable == null) return null;

        // Two steps: pick the table by content type, then search it by charId.
        return contentTable.findByCharId(characterId.characterId);
    }

    //============================================================.
    /// <summary>
    /// キャラクター情報を取得.
    /// </summary>
    public CharacterInfoDataTable.CharacterInfoData getCharacterInfo(CharacterInfoTypedef.CONTENT_TYPE contentType, string charaKey)
    {
        CharacterInfoDataTable contentTable = getCharacterInfos(contentType);
        if(contentTable == null) return null;

        // Same two steps, searching by string key instead of numeric id.
        return contentTable.findByCharKey(charaKey);
    }

    //============================================================.
    /// <summary>
    /// ソートされたキャラクターリストのキャラクター情報を取得.
    /// </summary>
    public CharacterInfoDataTable.CharacterInfoData getCharacterInfoFromSorted(int index)
    {
        if(_sortedCharacterInfos == null) return null;

        // An index outside 0 to total count minus 1 gives null; the order is display order by
        // sortOrderOfDisp.
        if(!_sortedCharacterInfos.isValidIndex(index)) return null;
        return _sortedCharacterInfos[index];
    }

    //============================================================.
    /// <summary>
    /// キャラ情報取得.
    /// </summary>
    public CharacterStatusDataTable getCharacterStatuses()
    {
        return _charaStatuses;
    }

    //============================================================.
    /// <summary>
    /// キャラステータスを取得.
    /// </summary>
    public CharacterStatusDataTable.CharacterStatusData getCharacterStatus(int statusId)
    {
        if(_charaStatuses == null) return null;

        // Null when the status table is missing or has no row for the id.
        return _charaStatuses.findByStatusId(statusId);
    }

    //============================================================.
    /// <summary>
    /// スキルID一覧を取得.
    /// </summary>
    public PlayerSkillID[] getPlayerSkillIds()
    {
        // Returns the array built in init itself, not a copy.
        return _playerSkillIds;
    }

    //============================================================.
    /// <summary>
    /// スキルアセットパス一覧を取得.
    /// </summary>
    public string[] getPlayerSkillAssetsPaths()
    {
        // Returns the array built in init itself; null if the status table failed to load.
        return _playerSkillAssetsPaths;
    }

    //============================================================.
    /// <summary>
    /// トップノットカテゴリ情報を取得.
    /// </summary>
    public TopKnotCategoryInfoDataTable getTopKnotCategoryInfos(TopKnotInfoTypedef.CONTENT_TYPE contentType)
    {
        // テーブルの添え字.
        int index = (int)contentType;
        // Indexes the category array by the numeric value of an accessory content type, which
        // relies on both content enums sharing numbering.
        if(_topKnotCategoryInfos == null || !_topKnotCategoryInfos.isValidIndex(index)) return null;

        return _topKnotCategoryInfos[index];
    }

    //============================================================.
    /// <summary>
    /// トップノットカテゴリ情報テーブルを取得.
    /// </summary>
    public TopKnotCategoryInfoDataTable getTopKnotCategoryInfos(int totalIndex)
    {
        // totalIndex is a by-value parameter, so passing it by ref only changes this method's
        // copy; only the resolved content type is used.
        TopKnotInfoTypedef.CONTENT_TYPE contentType = getTopknotContentType(ref totalIndex);
        if(contentType == TopKnotInfoTypedef.CONTENT_TYPE.INVALID){ return null; }

        return getTopKnotCategoryInfos(contentType);
    }

    //============================================================.
    /// <summary>
    /// トップノットカテゴリ情報を取得.
    /// </summary>
    public TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData getTopKnotCategoryInfo(TopKnotInfoTypedef.CONTENT_TYPE contentType, int categoryId)
    {
        TopKnotCategoryInfoDataTable contentTable = getTopKnotCategoryInfos(contentType);
        if(contentTable == null) return null;

        // Null when the content table is missing or has no row for the category id.
        return contentTable.findByCategoryId(categoryId);
    }

    //============================================================.
    /// <summary>
    /// トップノット情報テーブルを取得.
    /// </summary>
    public TopKnotInfoDataTable getTopKnotInfos(TopKnotInfoTypedef.CONTENT_TYPE contentType)
    {
        // テーブルの添え字.
        int index = (int)contentType;
        // A missing array or an out-of-range content value gives null.
        if(_topKnotInfos == null || !_topKnotInfos.isValidIndex(index)) return null;

        return _topKnotInfos[index];
    }

    //============================================================.
    /// <summary>
    /// トップノット情報を取得.
    /// </summary>
    public TopKnotInfoDataTable.TopKnotInfoData getTopKnotInfo(TopKnotID topKnotId)
    {
        TopKnotInfoDataTable contentTable = getTopKnotInfos(topKnotId.contentType);
        if(contentTable == null) return null;

        // Picks the table by the id's content type, then searches it by the numeric accessory id.
        return contentTable.findByTopKnotId(topKnotId.topKnotId);
    }

    //============================================================.
    /// <summary>
    /// 全インデックスからトップノット情報を取得.
    /// </summary>
    public TopKnotInfoDataTable.TopKnotInfoData getTopKnotInfoByTotalIndex(int totalIndex)
    {
        // 引数の値が書き換わるため. refは使用しないこと.
        int copiedIndex = totalIndex;
        // The copy becomes the index within the resolved table. With 10 BUILTIN and 5 DLC rows,
        // total index 12 resolves to DLC with local index 2.
        TopKnotInfoTypedef.CONTENT_TYPE contentType = getTopknotContentType(ref copiedIndex);
        if(contentType == TopKnotInfoTypedef.CONTENT_TYPE.INVALID){ return null; }

        TopKnotInfoDataTable contentTable = getTopKnotInfos(contentType);
        if(contentTable == null){ return null; }
        
        // Reads by position within the table, not by accessory id.
        return contentTable.getTopKnotInfoData(copiedIndex);
    }

    //============================================================.
    /// <summary>
    /// 指定ステータスIDのカセットデータが存在するか.
    /// </summary>
    public bool isExistByStatusId(int statusId)
    {
        if(_cassetteDatas == null) return false;
        // False when the cassette table failed to load.
        return _cassetteDatas.isExistByStatusId(statusId);
    }

    //============================================================.
    /// <summary>
    /// ステータスIDからカセットデータを取得.
    /// </summary>
    public CassetteInfoDataTable.CassetteInfoData getCassetteData(int statusId)
    {
        if(_cassetteDatas == null) return null;
        // Null when the cassette table failed to load or has no row for the status id.
        return _cassetteDatas.findByStatusId(statusId);
    }

    //============================================================.
    /// <summary>
    /// キャラ音声データを取得.
    /// </summary>
    public CharacterVoiceDataTable.CharacterVoiceData getCharacterVoice(string characterKey)
    {
        if(_characterVoices == null) return null;
        // Voice labels in the returned row already carry the locale suffix appended in init.
        return _characterVoices.findByCharKey(characterKey);
    }

    //============================================================.
    /// <summary>
    /// コンテンツ種類とカテゴリIDからトップノットリストを取得.
    /// </summary>
    public CategoryTopknotList.TopknotList getCategoryTopKnot(TopKnotInfoTypedef.CONTENT_TYPE contentType, int categoryId)
    {
        int contentIndex = (int)contentType;
        // テーブルの添え字が不正.
        if(_categoryTopKnots == null || !_categoryTopKnots.isValidIndex(contentIndex)) return null;

        CategoryTopknotList topknotList = _categoryTopKnots[contentIndex];
        // Linear scan of the content's category lists; the first list whose categoryId matches is
        // returned.
        for(int i = 0; i < topknotList.topknotLists.Length; ++i)
        {
            if(!topknotList.topknotLists.isValidIndex(i)) continue;
            if(topknotList.topknotLists[i].categoryId != categoryId) continue;
            return topknotList.topknotLists[i];
        }

        // Null when no category list in this content type has the id.
        return null;
    }

    //============================================================.
    /// <summary>
    /// カテゴリIDからトップノットリストを取得.
    /// </summary>
    public CategoryTopknotList.TopknotList getCategoryTopKnot(int categoryId)
    {
        if(_categoryTopKnots == null) return null;

        // Content types are tried in ascending numeric order, so if the same category id exists in
        // two content types the lower value wins.
        for(int i = 0, iMax = (int)TopKnotInfoTypedef.CONTENT_TYPE.COUNT; i < iMax; ++i)
        {
            var result = getCategoryTopKnot((TopKnotInfoTypedef.CONTENT_TYPE)i, categoryId);
            if(result != null) return result;
        }

        return null;
    }

    //============================================================.
    /// <summary>
    /// 組み込みキャラクターの新規通知が存在しているか.
    /// </summary>
    public bool isExistNewNotificationBuiltinCharacter()
    {
        // A notification is pending whenever a permit bit set differs from its shown bit set, for
        // the common and the platform-specific characters alike.
        SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

        // 通常キャラクター.
        if(systemData.permitBuyShopCharacterBits.bits != systemData.showPermitBuyShopCharacterBits.bits){ return true; }

        // プラットフォーム固有キャラクター.
        if(systemData.permitBuyShopPlatformSpecificCharacterBits.bits != systemData.showPermitBuyShopPlatformSpecificCharacterBits.bits){ return true; }

        return false;
    }

    //============================================================.
    /// <summary>
    /// AOCキャラクターの新規通知が存在しているか.
    /// </summary>
    public bool isExistNewNotificationAocCharacter()
    {
        SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

        // Pending while any AOC permit bit differs from its shown counterpart;
        // toShowedUsableAocCharacter brings them back in line one character at a time.
        if(systemData.permitUseAocCharacterBits.bits != systemData.showPermitUseAocCharacterBits.bits){ return true; }

        return false;
    }

    //============================================================.
    /// <summary>
    /// 購入可能なキャラクターか.
    /// </summary>
    public bool isBuyableCharacter(CharacterInfoDataTable.CharacterInfoData characterInfo)
    {
        if(characterInfo == null) return false;

        // Only BUILTIN characters can be buyable; DLC and any other content type return false.
        switch(characterInfo.contentType)
        {
            case CharacterInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData refInfo = findBuiltinCharacterSaveDataReferenceInfo(characterInfo.saveReferenceKey);
                    if(refInfo == null) return false;

                    // Characters with a fixed reference type, always enabled or always disabled,
                    // are never offered for purchase; only saved-bit characters are.
                    switch(refInfo.type)
                    {
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_ENABLE: { return false; }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_DISABLE: { return false; }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.REFERENCE_SAVE_DATA:
                            {
                                SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

                                // The platform type picks the common or platform-specific permit
                                // set; any other platform value falls through to the final false.
                                switch(refInfo.platformType)
                                {
                                    case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.COMMON: { return systemData.permitBuyShopCharacterBits.isUp(refInfo.referenceBit); }
                                    case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.UNIQUE: { return systemData.permitBuyShopPlatformSpecificCharacterBits.isUp(refInfo.referenceBit); }
                                }
                            }
                            break;
                    }
                }
                break;

            //------.
            case CharacterInfoTypedef.CONTENT_TYPE.DLC:
                {
                    // DLCキャラクターは購入対象外.
                    return false;
                }
        }

        return false;
    }

    //============================================================.
    /// <summary>
    /// 購入可能なキャラクターにする.
    /// </summary>
    public void toBuyableCharacter(CharacterInfoDataTable.CharacterInfoData characterInfo)
    {
        if(characterInfo == null) return;

        switch(characterInfo.contentType)
        {
            case CharacterInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData refInfo = findBuiltinCharacterSaveDataReferenceInfo(characterInfo.saveReferenceKey);
                    if(refInfo == null) return;

                    // Only saved-bit characters get a permit bit raised; fixed types, null
                    // reference rows and DLC characters are left as they are.
                    switch(refInfo.type)
                    {
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_ENABLE: { return; }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_DISABLE: { return; }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.REFERENCE_SAVE_DATA:
                            {
                                SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

                                switch(refInfo.platformType)
                                {
                                    // The bit is raised, never cleared, so calling this twice has
                                    // the same effect as once.
                                    case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.COMMON: { systemData.permitBuyShopCharacterBits.up(refInfo.referenceBit); } break;
                                    case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.UNIQUE: { systemData.permitBuyShopPlatformSpecificCharacterBits.up(refInfo.referenceBit); } break;
                                }
                            }
                            break;
                    }
                }
                break;
        }
    }

    //============================================================.
    /// <summary>
    /// AOCキャラクター（DLCキャラクター）の新規通知を行う必要があるか.
    /// </summary>
    public bool isNeedShowUsableAocCharacter(CharacterInfoDataTable.CharacterInfoData characterInfo)
    {
        // Returns whether the character's AOC use-permit bit is set, which initDlcCharacterUsable
        // raises for each held right.
        if(characterInfo == null) return false;

        // AOCキャラクター以外は所持していない.
        if(characterInfo.contentType != CharacterInfoTypedef.CONTENT_TYPE.DLC) return false;

        // AOCキャラクター権利情報とセーブデータ参照情報から該当するAOCキャラクター管理情報を取得.
        AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData aocCharacterAocAndSaveData = _aocCharacterAocAndSaveDataReferenceInfo.findByReferenceKey(characterInfo.saveReferenceKey);
        if(aocCharacterAocAndSaveData == null) return false;

        SaveDataManager saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

        // 使用許可ビットが立っているか.
        return saveDataMgr.systemData.permitUseAocCharacterBits.isUp(aocCharacterAocAndSaveData.saveDataRefBit);
    }

    //============================================================.
    /// <summary>
    /// 表示可能な購入可能キャラクターか.
    /// </summary>
    public bool isShowedBuyableCharacter(CharacterInfoDataTable.CharacterInfoData characterInfo)
    {
        if(characterInfo == null) return false;

        switch(characterInfo.contentType)
        {
            case CharacterInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData refInfo = findBuiltinCharacterSaveDataReferenceInfo(characterInfo.saveReferenceKey);
                    if(refInfo == null) return false;

                    // Both fixed reference types count as already shown, so they never produce a
                    // new-purchase notification.
                    switch(refInfo.type)
                    {
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_ENABLE: { return true; }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_DISABLE: { return true; }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.REFERENCE_SAVE_DATA:
                            {
                                SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

                                switch(refInfo.platformType)
                                {
                                    // For saved-bit characters the shown bit set is checked, which
                                    // isExistNewNotificationBuiltinCharacter compares against the
                                    // permit set.
                                    case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.COMMON: { return systemData.showPermitBuyShopCharacterBits.isUp(refInfo.referenceBit); }
                                    case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.UNIQUE: { return systemData.showPermitBuyShopPlatformSpecificCharacterBits.isUp(refInfo.referenceBit); }
                                }
                            }
                            break;
                    }
                }
                break;

            //------.
            case CharacterInfoTypedef.CONTENT_TYPE.DLC:
                {
                    // DLCキャラクターは購入対象外.
                    return false;
                }
        }

        return false;
    }

    //============================================================.
    /// <summary>
    /// 購入可能キャラクターを表示可能にする.
    /// </summary>
    public void toShowedBuyableCharacter(CharacterInfoDataTable.CharacterInfoData characterInfo)
    {
        if(characterInfo == null) return;

        switch(characterInfo.contentType)
        {
            case CharacterInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData refInfo = findBuiltinCharacterSaveDataReferenceInfo(characterInfo.saveReferenceKey);
                    if(refInfo == null) return;

                    // Only saved-bit characters get a shown bit raised; fixed types need none
                    // because they already count as shown.
                    switch(refInfo.type)
                    {
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_ENABLE: { return; }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_DISABLE: { return; }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.REFERENCE_SAVE_DATA:
                            {
                                SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

                                switch(refInfo.platformType)
                                {
                                    case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.COMMON: { systemData.showPermitBuyShopCharacterBits.up(refInfo.referenceBit); } break;
                                    case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.UNIQUE: { systemData.showPermitBuyShopPlatformSpecificCharacterBits.up(refInfo.referenceBit); } break;
                                }
                            }
                            break;
                    }
                }
                break;
        }
    }

    //============================================================.
    /// <summary>
    /// 表示済みのAOCキャラクター（DLCキャラクター）か.
    /// </summary>
    public bool isShowedUsableAocCharacter(CharacterInfoDataTable.CharacterInfoData characterInfo)
    {
        // Reads the shown bit that toShowedUsableAocCharacter raises; a character with no AOC
        // reference row counts as not shown.
        if(characterInfo == null) return false;

        // AOCキャラクター以外は所持していない.
        if(characterInfo.contentType != CharacterInfoTypedef.CONTENT_TYPE.DLC) return false;

        // AOCキャラクター権利情報とセーブデータ参照情報から該当するAOCキャラクター管理情報を取得.
        AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData aocCharacterAocAndSaveData = _aocCharacterAocAndSaveDataReferenceInfo.findByReferenceKey(characterInfo.saveReferenceKey);
        if(aocCharacterAocAndSaveData == null) return false;

        SaveDataManager saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

        // 新規通知済み.
        return saveDataMgr.systemData.showPermitUseAocCharacterBits.isUp(aocCharacterAocAndSaveData.saveDataRefBit);
    }

    //============================================================.
    /// <summary>
    /// 新規通知済みAOCキャラクターにする（DLCキャラクター）.
    /// </summary>
    public void toShowedUsableAocCharacter(CharacterInfoDataTable.CharacterInfoData characterInfo)
    {
        // Raising the shown bit brings it level with the permit bit, which clears this character's
        // part of isExistNewNotificationAocCharacter.
        if(characterInfo == null) return;

        // AOCキャラクター以外は所持していない.
        if(characterInfo.contentType != CharacterInfoTypedef.CONTENT_TYPE.DLC) return;

        // AOCキャラクター権利情報とセーブデータ参照情報から該当するAOCキャラクター管理情報を取得.
        AocCharacterAocAndSaveDataReferenceInfoDataTable.AocCharacterAocAndSaveDataReferenceInfoData aocCharacterAocAndSaveData = _aocCharacterAocAndSaveDataReferenceInfo.findByReferenceKey(characterInfo.saveReferenceKey);
        if(aocCharacterAocAndSaveData == null) return;

        SaveDataManager saveDataMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

        // 新規通知済みにする.
        saveDataMgr.systemData.showPermitUseAocCharacterBits.up(aocCharacterAocAndSaveData.saveDataRefBit);
    }

    //============================================================.
    /// <summary>
    /// 使用可能なキャラクターか.
    /// </summary>
    public bool isUsableCharacter(CharacterInfoDataTable.CharacterInfoData characterInfo)
    {
        if(characterInfo == null) return false;

        // BUILTIN characters are decided by reference type and saved bits; DLC characters only by
        // membership in the key list filled by initDlcCharacterUsable.
        switch(characterInfo.contentType)
        {
            // 組み込みキャラクター.
            case CharacterInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    // The same helper decides cassettes, so a cassette and a character sharing a
                    // reference key are usable together.
                    return isUsableBuiltinCharacter(characterInfo.saveReferenceKey);
                }

            // DLCキャラクター.
            case CharacterInfoTypedef.CONTENT_TYPE.DLC:
                {
                    // ダウンロードキャラクターは、_usableDlcCharacterKeysに入っていれば使用可能.
                    return _usableDlcCharacterKeys.Contains(characterInfo.charKey);
                }
        }

        return false;
    }

    //============================================================.
    /// <summary>
    /// 使用可能なキャラクターにする.
    /// </summary>
    public void toUsableCharacter(CharacterInfoDataTable.CharacterInfoData characterInfo)
    {
        if(characterInfo == null) return;

        switch(characterInfo.contentType)
        {
            // 組み込みキャラクター.
            case CharacterInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData refInfo = findBuiltinCharacterSaveDataReferenceInfo(characterInfo.saveReferenceKey);
                    if(refInfo == null) return;

                    // Only saved-bit characters can be unlocked here; fixed types already decide
                    // usability themselves.
                    switch(refInfo.type)
                    {
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_ENABLE: { return; }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_DISABLE: { return; }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.REFERENCE_SAVE_DATA:
                            {
                                SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

                                // 使用可能ビットを有効に.
                                switch(refInfo.platformType)
                                {
                                    // The common and platform-specific usable sets are separate,
                                    // so the platform type must match the set
                                    // isUsableBuiltinCharacter reads.
                                    case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.COMMON: { systemData.usableCharacterIdBits.up(refInfo.referenceBit); } break;
                                    case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.UNIQUE: { systemData.usablePlatformSpecificCharacterIdBits.up(refInfo.referenceBit); } break;
                                }
                            }
                            break;
                    }
                }
                break;

            // ダウンロードコンテンツキャラクター.
            case CharacterInfoTypedef.CONTENT_TYPE.DLC:
                {
                }
                // DLC usability comes only from initDlcCharacterUsable, so nothing is written for
                // DLC characters here.
                break;
        }
    }

    //============================================================.
    /// <summary>
    /// トータルキャラクター数.
    /// </summary>
    public int getTotalCharacterCount()
    {
        // Zero before init or after reset; otherwise the sum of the table counts taken during
        // init.
        if(_sortedCharacterInfos == null) return 0;
        return _sortedCharacterInfos.Length;
    }

    //============================================================.
    /// <summary>
    /// 使用可能なカセットか.
    /// </summary>
    public bool isUsableCassette(CassetteInfoDataTable.CassetteInfoData cassetteInfo)
    {
        // The cassette's reference key is looked up in the built-in character reference table, so
        // cassette usability follows the same rules as a built-in character.
        if(cassetteInfo == null) return false;

        // 参照キーを利用して組み込みキャラ使用可能判定.
        return isUsableBuiltinCharacter(cassetteInfo.saveRefereceKey);
    }

    //============================================================.
    /// <summary>
    /// トップノットの新規通知が存在しているか.
    /// </summary>
    public bool isExistNewNotificationTopKnot()
    {
        // Same rule as for characters: any difference between the permit and shown accessory bit
        // sets means a notification is pending.
        SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

        // 通常アクセサリ.
        if(systemData.permitBuyShopTopKnotBits.bits != systemData.showPermitBuyShopTopKnotBits.bits){ return true; }

        // プラットフォーム固有アクセサリ.
        if(systemData.permitBuyShopPlatformSpecificTopKnotBits.bits != systemData.showPermitBuyShopPlatformSpecificTopKnotBits.bits){ return true; }

        return false;
    }

    //============================================================.
    /// <summary>
    /// 購入可能なトップノットか.
    /// </summary>
    public bool isBuyableTopKnot(TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        // The category row is looked up before the default check, so even the default category
        // needs a row in the category table to count as buyable.
        if(topKnotInfo == null) return false;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return false;

        switch(topKnotInfo.contentType)
        {
            // Only BUILTIN accessories can be buyable; the default category is buyable without any
            // saved condition.
            case TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    // デフォルトアクセサリなら購入条件は不要.
                    if(topKnotCategoryInfo.categoryId == CharacterDataManager.DEFAULT_ACCESSORY_CATEGORY_ID){ return true; }

                    // 購入可能判定用セーブデータ参照情報.
                    BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData permitBuySaveRefInfo = findTopKnotPermitBuySaveRefInfo(topKnotCategoryInfo.permitBuySaveDataReferenceKey);
                    if(permitBuySaveRefInfo == null) return false;

                    SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

                    // ALLWAYS_ENABLE skips the permit bit but still needs the grade check;
                    // ALLWAYS_DISABLE is never buyable; saved-bit categories need both the permit
                    // bit and the grade check.
                    switch(permitBuySaveRefInfo.type)
                    {
                        case BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE.ALLWAYS_ENABLE: { return isBuyableTopKnot(systemData, topKnotInfo); }
                        case BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE.ALLWAYS_DISABLE: { return false; }
                        case BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE.REFERENCE_SAVE_DATA:
                            {
                                // Both checks are evaluated before combining, e.g. permit true and
                                // grade false gives false.
                                bool isPermitBuy = isPermitBuyTopKnot(systemData, topKnotInfo);
                                bool isBuyable = isBuyableTopKnot(systemData, topKnotInfo);
                                return isPermitBuy && isBuyable;
                            }
                    }
                }
                break;

            //------.
            case TopKnotInfoTypedef.CONTENT_TYPE.DLC:
                {
                    // DLCトップノットは購入対象外.
                    return false;
                }
        }

        return false;
    }

    //============================================================.
    /// <summary>
    /// 購入可能なトップノットにする.
    /// </summary>
    public void toBuyableTopKnot(TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(topKnotInfo == null) return;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return;

        // Only BUILTIN accessories reach the helper; the helper raises a bit only for saved-bit
        // categories.
        SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

        switch(topKnotInfo.contentType)
        {
            case TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    SaveDataManager.SystemData systemData = saveMgr.systemData;

                    toPermitBuyTopKnot(systemData, topKnotInfo);
                }
                break;
        }
    }

    //============================================================.
    /// <summary>
    /// 表示済みの購入可能トップノットか.
    /// </summary>
    public bool isShowedBuyableTopKnot(TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(topKnotInfo == null) return false;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return false;

        SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

        switch(topKnotInfo.contentType)
        {
            case TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    // 購入可能判定用セーブデータ参照情報.
                    BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData permitBuySaveRefInfo = findTopKnotPermitBuySaveRefInfo(topKnotCategoryInfo.permitBuySaveDataReferenceKey);
                    if(permitBuySaveRefInfo == null) return false;

                    SaveDataManager.SystemData systemData = saveMgr.systemData;

                    // Both fixed types count as already shown; saved-bit categories check the
                    // shown permit set.
                    switch(permitBuySaveRefInfo.type)
                    {
                        case BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE.ALLWAYS_ENABLE: { return true; }
                        case BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE.ALLWAYS_DISABLE: { return true; }
                        case BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE.REFERENCE_SAVE_DATA: { return isShowedPermitBuyTopKnot(systemData, topKnotInfo); }
                    }
                }
                break;

            //------.
            case TopKnotInfoTypedef.CONTENT_TYPE.DLC:
                {
                    // DLCトップノットは購入対象外.
                    return false;
                }
        }

        return false;
    }

    //============================================================.
    /// <summary>
    /// 表示済みの購入可能トップノットにする.
    /// </summary>
    public void toShowedBuyableTopKnot(TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(topKnotInfo == null) return;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return;

        // Only BUILTIN accessories are marked; the helper writes only for saved-bit categories.
        SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

        switch(topKnotInfo.contentType)
        {
            case TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    SaveDataManager.SystemData systemData = saveMgr.systemData;

                    toShowedPermitBuyTopKnot(systemData, topKnotInfo);
                }
                break;
        }
    }

    //============================================================.
    /// <summary>
    /// 使用可能なアクセサリか.
    /// </summary>
    public bool isUsableTopKnot(TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(topKnotInfo == null) return false;

        int categoryId = topKnotInfo.categoryId;

        // The default category is usable without any lookup, unlike isBuyableTopKnot, which still
        // needs a category row; DLC accessories are never usable.
        switch(topKnotInfo.contentType)
        {
            case TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    // 「なし」は使用可能
                    if(categoryId == CharacterDataManager.DEFAULT_ACCESSORY_CATEGORY_ID){ return true; }

                    SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
                    SaveDataManager.SystemData systemData = saveMgr.systemData;

                    // Delegates to the private overload, which reads by category usable bit and
                    // grade.
                    return isUsableTopKnot(systemData, topKnotInfo);
                }

            //------.
            case TopKnotInfoTypedef.CONTENT_TYPE.DLC:
                {
                    // DLCトップノットは未使用
                    return false;
                }
        }
        return false;
    }

    //============================================================.
    /// <summary>
    /// 使用可能なアクセサリにする.
    /// </summary>
    public void toUsableTopKnot(TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(topKnotInfo == null) return;

        int categoryId = topKnotInfo.categoryId;

        switch(topKnotInfo.contentType)
        {
            case TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN:
                {
                    // The default category is always usable, so nothing is stored for it.
                    if(categoryId == CharacterDataManager.DEFAULT_ACCESSORY_CATEGORY_ID){ return; }

                    SaveDataManager saveMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
                    SaveDataManager.SystemData systemData = saveMgr.systemData;

                    toUsableTopKnot(systemData, topKnotInfo);
                }
                break;
        }
    }

    //============================================================.
    /// <summary>
    /// トータルトップノット数.
    /// </summary>
    public int getTotalTopknotCount()
    {
        // Sums the rows of each loaded accessory table; valid total indexes run from 0 to this
        // count minus 1.
        int totalCount = 0;
        for(int i = 0, iMax = (int)TopKnotInfoTypedef.CONTENT_TYPE.COUNT; i < iMax; ++i)
        {
            TopKnotInfoTypedef.CONTENT_TYPE contentType = (TopKnotInfoTypedef.CONTENT_TYPE)i;
            TopKnotInfoDataTable table = getTopKnotInfos(contentType);
            if(table == null){ continue; }
            totalCount += table.topKnotInfoDataCount;
        }

        return totalCount;
    }

    //============================================================.
    /// <summary>
    /// 装備情報を取得.
    /// </summary>
    public int[] getEquipmentInfo(EQUIPMENT_TYPE equipmentType, EquipmentInfoTypedef.TYPE costType)
    {
        // 添え字が異常.
        if(_equipmentInfos == null || !_equipmentInfos.isValidIndex((int)equipmentType)) return null;

        // The array index is checked first, then the slot, since a failed load leaves it null.
        EquipmentInfoDataTable dataTable = _equipmentInfos[(int)equipmentType];
        if(dataTable == null) return null;

        EquipmentInfoDataTable.EquipmentInfoData equipmentInfoData = dataTable.findByCostType(costType);
        if(equipmentInfoData == null) return null;

        // Returns the row's cost array itself; null at any missing step.
        return equipmentInfoData.cost;
    }

    //============================================================.
    /// <summary>
    /// NPC-AIの情報を取得.
    /// </summary>
    public CharacterNpcAiInfoDataTable.CharacterNpcAiInfoData getCharacterNpcAiInfo(string charaKey, NPC_AI_TYPE npcAiType)
    {
        // 添え字が異常.
        int index = (int)npcAiType;
        // INVALID and out-of-range types give null through the index check.
        if(_characterNpcAiInfos == null || !_characterNpcAiInfos.isValidIndex(index)) return null;

        CharacterNpcAiInfoDataTable dataTable = _characterNpcAiInfos[index];
        if(dataTable == null) return null;

        // Null when the type's table has no row for the character key.
        var npcAiInfo = dataTable.findByCharaKey(charaKey);
        if(npcAiInfo == null) return null;

        return npcAiInfo;
    }

    //============================================================.
    /// <summary>
    /// GP-NPC-AIの情報を取得.
    /// </summary>
    public GPCharacterNpcAiInfoDataTable.GPCharacterNpcAiInfoData getGpCharacterNpcAiInfo(NPC_AI_TYPE npcAiType, string charaKey, GPMapInfoTypedef.RULE_TYPE ruleType)
    {
        // 添え字が異常.
        int index = (int)npcAiType;
        if(_gpCharacterNpcAiInfos == null || !_gpCharacterNpcAiInfos.isValidIndex(index)) return null;

        GPCharacterNpcAiInfoDataTable dataTable = _gpCharacterNpcAiInfos[index];
        if(dataTable == null) return null;

        // Rows are matched on both the character key and the rule type.
        var npcAiInfo = dataTable.findByCharaKeyAndRuleType(charaKey, ruleType);
        if(npcAiInfo == null) return null;

        return npcAiInfo;
    }

    //============================================================.
    /// <summary>
    /// ボイスラベルの末尾に接尾語を追加する.
    /// </summary>
    private void appendVoiceLabelSuffix(string suffix, string[] labels)
    {
        // Works in place on the caller's array, so the table rows keep the suffixed labels; a null
        // array is skipped.
        if(labels == null) return;

        for(int i = 0; i < labels.Length; ++i)
        {
            // ヌル、空文字は無視する.
            if(string.IsNullOrEmpty(labels[i])) continue;

            // With suffix "_s", label "x" becomes "x_s"; null and empty labels stay as they are.
            labels[i] += suffix;
        }
    }

    //============================================================.
    /// <summary>
    /// 組み込みキャラセーブ参照情報を取得.
    /// </summary>
    private BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData findBuiltinCharacterSaveDataReferenceInfo(string saveReferenceKey)
    {
        // Null when the reference table failed to load.
        if(_builtinCharacterSaveDataReferenceInfo == null) return null;

        return _builtinCharacterSaveDataReferenceInfo.findByReferenceKey(saveReferenceKey);
    }

    //============================================================.
    /// <summary>
    /// 組み込みキャラクターが使用可能か.
    /// </summary>
    private bool isUsableBuiltinCharacter(string saveReferenceKey)
    {
        BuiltinCharacterSaveDataReferenceInfoDataTable.BuiltinCharacterSaveDataReferenceInfoData refInfo = findBuiltinCharacterSaveDataReferenceInfo(saveReferenceKey);
        if(refInfo == null) return false;

        // Fixed types answer directly; saved-bit rows read the usable set chosen by the platform
        // type, and any other type or platform gives false.
        switch(refInfo.type)
        {
            case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_ENABLE: { return true; }
            case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.ALLWAYS_DISABLE: { return false; }
            case BuiltinCharacterSaveDataReferenceInfoTypedef.TYPE.REFERENCE_SAVE_DATA:
                {
                    SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;

                    switch(refInfo.platformType)
                    {
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.COMMON: { return systemData.usableCharacterIdBits.isUp(refInfo.referenceBit); }
                        case BuiltinCharacterSaveDataReferenceInfoTypedef.PLATFORM_TYPE.UNIQUE: { return systemData.usablePlatformSpecificCharacterIdBits.isUp(refInfo.referenceBit); }
                    }
                }
                break;
        }
        return false;
    }

    //============================================================.
    /// <summary>
    /// カテゴリごとのトップノットリスト作成.
    /// </summary>
    private void createCategoryTopknots(TopKnotInfoTypedef.CONTENT_TYPE contentType)
    {
        // テーブルの添え字.
        int index = (int)contentType;
        // Skips an out-of-range content type, leaving its slot null.
        if(_categoryTopKnots == null || !_categoryTopKnots.isValidIndex(index)) return;

        //----------.
        // カテゴリリストを作成.
        _categoryTopKnots[index] = new CategoryTopknotList();
        // One list per category row, in category table order, each filled from the accessory table
        // at the same content index.
        _categoryTopKnots[index].topknotLists = new CategoryTopknotList.TopknotList[_topKnotCategoryInfos[index].topKnotCategoryInfoDataCount];
        for(int i = 0; i < _categoryTopKnots[index].topknotLists.Length; ++i)
        {
            // The list records its content type so getTopknotId can build full ids from bare
            // numbers.
            var topknotList = _categoryTopKnots[index].topknotLists[i] = new CategoryTopknotList.TopknotList();
            topknotList.content = contentType;
            topknotList.categoryId = _topKnotCategoryInfos[index].getTopKnotCategoryInfoData(i).categoryId;

            // グレードのリストを作成.
            topknotList.gradeTopknotTable = new Dictionary<int, ushort>();
            // Scans every accessory row for every category, so the work grows with categories
            // times accessories.
            for(int j = 0; j < _topKnotInfos[index].topKnotInfoDataCount; ++j)
            {
                var topKnotInfo = _topKnotInfos[index].getTopKnotInfoData(j);

                // カテゴリIDが異なるもの、デフォルトアクセサリカテゴリＩＤのものは除く.
                if(topKnotInfo.categoryId == CharacterDataManager.DEFAULT_ACCESSORY_CATEGORY_ID) continue;
                // Default-category accessories never enter a grade map; rows of other categories
                // are skipped for this list.
                if(topKnotInfo.categoryId != topknotList.categoryId) continue;

                // Dictionary.Add throws on a repeated key, so each grade may appear at most once
                // within a category.
                topknotList.gradeTopknotTable.Add(topKnotInfo.gradeId, topKnotInfo.topKnotId);
            }
        }
    }

    //============================================================.
    /// <summary>
    /// トータルインデックスからコンテンツ種類を取得.
    /// テーブルの添え字の補正も行う.
    /// </summary>
    private TopKnotInfoTypedef.CONTENT_TYPE getTopknotContentType(ref int index)
    {
        // Stays INVALID when the index runs past every loaded table.
        TopKnotInfoTypedef.CONTENT_TYPE contentType = TopKnotInfoTypedef.CONTENT_TYPE.INVALID;
        for(int i = 0, iMax = (int)TopKnotInfoTypedef.CONTENT_TYPE.COUNT; i < iMax; ++i)
        {
            TopKnotInfoDataTable table = getTopKnotInfos((TopKnotInfoTypedef.CONTENT_TYPE)i);
            if(table == null){ continue; }

            int count = table.topKnotInfoDataCount;
            // Tables are walked in content order, subtracting each count until the index fits.
            // With 10 BUILTIN and 5 DLC rows, index 12 becomes 2 and resolves to DLC; index 20
            // passes both and returns INVALID with the index left at 5.
            if(index < count)
            {
                contentType = (TopKnotInfoTypedef.CONTENT_TYPE)i;
                break;
            }
            // Null tables were skipped above, so they add nothing to the running offset.
            index -= count;
        }

        return contentType;
    }

    //============================================================.
    /// <summary>
    /// トップノット購入可能判定用セーブデータ参照情報.
    /// </summary>
    private BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData findTopKnotPermitBuySaveRefInfo(string referenceKey)
    {
        // Null when the permit-buy reference table failed to load.
        if(_builtinTopKnotPermitBuySaveDataRefInfo == null) return null;

        return _builtinTopKnotPermitBuySaveDataRefInfo.findByReferenceKey(referenceKey);
    }

    //============================================================.
    /// <summary>
    /// トップノット使用可能判定用セーブデータ参照情報.
    /// </summary>
    private BuiltinTopKnotUsableSaveDataReferenceInfoDataTable.BuiltinTopKnotUsableSaveDataReferenceInfoData findTopKnotUsableSaveRefInfo(string referenceKey)
    {
        // Null when the usable reference table failed to load.
        if(_builtinTopKnotUsableSaveDataReferenceInfo == null) return null;

        return _builtinTopKnotUsableSaveDataReferenceInfo.findByReferenceKey(referenceKey);
    }

    //============================================================.
    /// <summary>
    /// トップノットが購入解放済みか.
    /// </summary>
    private bool isPermitBuyTopKnot(SaveDataManager.SystemData systemData, TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(systemData == null) return false;
        if(topKnotInfo == null) return false;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return false;

        // 購入可能判定用セーブデータ参照情報.
        BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData permitBuySaveRefInfo = findTopKnotPermitBuySaveRefInfo(topKnotCategoryInfo.permitBuySaveDataReferenceKey);
        if(permitBuySaveRefInfo == null) return false;

        // The category's platform type, not the reference row's, picks the common or
        // platform-specific permit set; the row supplies only the bit number.
        switch(topKnotCategoryInfo.platformType)
        {
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.COMMON: { return systemData.permitBuyShopTopKnotBits.isUp(permitBuySaveRefInfo.referenceBit); }
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.UNIQUE: { return systemData.permitBuyShopPlatformSpecificTopKnotBits.isUp(permitBuySaveRefInfo.referenceBit); }
        }

        return false;
    }

    //============================================================.
    /// <summary>
    /// トップノットを購入解放済みにする.
    /// </summary>
    private void toPermitBuyTopKnot(SaveDataManager.SystemData systemData, TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(systemData == null) return;
        if(topKnotInfo == null) return;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return;

        // 購入可能判定用セーブデータ参照情報.
        BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData permitBuySaveRefInfo = findTopKnotPermitBuySaveRefInfo(topKnotCategoryInfo.permitBuySaveDataReferenceKey);
        if(permitBuySaveRefInfo == null) return;

        // Fixed types store nothing, so only saved-bit categories get the permit bit raised.
        if(permitBuySaveRefInfo.type != BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE.REFERENCE_SAVE_DATA) return;

        switch(topKnotCategoryInfo.platformType)
        {
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.COMMON: { systemData.permitBuyShopTopKnotBits.up(permitBuySaveRefInfo.referenceBit); } break;
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.UNIQUE: { systemData.permitBuyShopPlatformSpecificTopKnotBits.up(permitBuySaveRefInfo.referenceBit); } break;
        }
    }

    //============================================================.
    /// <summary>
    /// トップノットが購入解放新規通知済みか.
    /// </summary>
    private bool isShowedPermitBuyTopKnot(SaveDataManager.SystemData systemData, TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(systemData == null) return false;
        if(topKnotInfo == null) return false;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return false;

        // 購入可能判定用セーブデータ参照情報.
        BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData permitBuySaveRefInfo = findTopKnotPermitBuySaveRefInfo(topKnotCategoryInfo.permitBuySaveDataReferenceKey);
        if(permitBuySaveRefInfo == null) return false;

        // Same choice of set as isPermitBuyTopKnot, but on the shown permit sets.
        switch(topKnotCategoryInfo.platformType)
        {
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.COMMON: { return systemData.showPermitBuyShopTopKnotBits.isUp(permitBuySaveRefInfo.referenceBit); }
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.UNIQUE: { return systemData.showPermitBuyShopPlatformSpecificTopKnotBits.isUp(permitBuySaveRefInfo.referenceBit); }
        }

        return false;
    }

    //============================================================.
    /// <summary>
    /// トップノットを購入解放新規通知済みにする.
    /// </summary>
    private void toShowedPermitBuyTopKnot(SaveDataManager.SystemData systemData, TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(systemData == null) return;
        if(topKnotInfo == null) return;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return;

        // 購入可能判定用セーブデータ参照情報.
        BuiltinTopKnotPermitBuySaveDataReferenceInfoDataTable.BuiltinTopKnotPermitBuySaveDataReferenceInfoData permitBuySaveRefInfo = findTopKnotPermitBuySaveRefInfo(topKnotCategoryInfo.permitBuySaveDataReferenceKey);
        if(permitBuySaveRefInfo == null) return;

        // Only saved-bit categories get a shown bit; fixed types already count as shown.
        if(permitBuySaveRefInfo.type != BuiltinTopKnotPermitBuySaveDataReferenceInfoTypedef.TYPE.REFERENCE_SAVE_DATA) return;

        switch(topKnotCategoryInfo.platformType)
        {
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.COMMON: { systemData.showPermitBuyShopTopKnotBits.up(permitBuySaveRefInfo.referenceBit); } break;
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.UNIQUE: { systemData.showPermitBuyShopPlatformSpecificTopKnotBits.up(permitBuySaveRefInfo.referenceBit); } break;
        }
    }

    //============================================================.
    /// <summary>
    /// 指定のトップノットは購入可能か.
    /// </summary>
    private bool isBuyableTopKnot(SaveDataManager.SystemData systemData, TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(systemData == null) return false;
        if(topKnotInfo == null) return false;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return false;

        // 使用可能判定用セーブデータ参照情報.
        BuiltinTopKnotUsableSaveDataReferenceInfoDataTable.BuiltinTopKnotUsableSaveDataReferenceInfoData usableSaveRefInfo = findTopKnotUsableSaveRefInfo(topKnotCategoryInfo.usableSaveDataReferenceKey);
        if(usableSaveRefInfo == null) return false;

        int bit = usableSaveRefInfo.referenceBit;
        int grade = topKnotInfo.gradeId;

        // The usable reference bit and the accessory grade are passed to the system data check for
        // the category's platform.
        switch(topKnotCategoryInfo.platformType)
        {
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.COMMON: { return systemData.isBuyableAccessory(bit, grade); }
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.UNIQUE: { return systemData.isBuyablePlatformSpecificAccessory(bit, grade); }
        }

        return false;
    }

    //============================================================.
    /// <summary>
    /// 指定のトップノットは使用可能か.
    /// </summary>
    private bool isUsableTopKnot(SaveDataManager.SystemData systemData, TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(systemData == null) return false;
        if(topKnotInfo == null) return false;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return false;

        // Same key and bit as isBuyableTopKnot, but asking the usable check for the grade.
        BuiltinTopKnotUsableSaveDataReferenceInfoDataTable.BuiltinTopKnotUsableSaveDataReferenceInfoData usableSaveRefInfo = findTopKnotUsableSaveRefInfo(topKnotCategoryInfo.usableSaveDataReferenceKey);
        if(usableSaveRefInfo == null) return false;

        int bit = usableSaveRefInfo.referenceBit;
        int grade = topKnotInfo.gradeId;

        switch(topKnotCategoryInfo.platformType)
        {
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.COMMON: { return systemData.isUsableAccessory(bit, grade); }
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.UNIQUE: { return systemData.isUsablePlatformSpecificAccessory(bit, grade); }
        }

        return false;
    }

    //============================================================.
    /// <summary>
    /// 指定のトップノットの使用可能情報を有効にする.
    /// </summary>
    private void toUsableTopKnot(SaveDataManager.SystemData systemData, TopKnotInfoDataTable.TopKnotInfoData topKnotInfo)
    {
        if(systemData == null) return;
        if(topKnotInfo == null) return;

        // アクセサリカテゴリデータ.
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = getTopKnotCategoryInfo(topKnotInfo.contentType, topKnotInfo.categoryId);
        if(topKnotCategoryInfo == null) return;

        BuiltinTopKnotUsableSaveDataReferenceInfoDataTable.BuiltinTopKnotUsableSaveDataReferenceInfoData usableSaveRefInfo = findTopKnotUsableSaveRefInfo(topKnotCategoryInfo.usableSaveDataReferenceKey);
        if(usableSaveRefInfo == null) return;

        // Bit and grade are handed to the system data open call for the category's platform;
        // entries with no category or usable reference row are left unchanged.
        int bit = usableSaveRefInfo.referenceBit;
        int grade = topKnotInfo.gradeId;

        switch(topKnotCategoryInfo.platformType)
        {
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.COMMON: { systemData.openTopKnotAccessory(bit, grade); } break;
            case TopKnotCategoryInfoTypedef.PLATFORM_TYPE.UNIQUE: { systemData.openPlatformSpecificTopKnotAccessory(bit, grade); } break;
        }
    }

    //============================================================.
    /// <summary>
    /// 破棄.
    /// </summary>
    protected override void resetInternal()
    {
        // Each loaded table is destroyed and its field cleared, so every getter returns null until
        // init runs again.
        ResetUtility.destroy(ref _builtinCharacterSaveDataReferenceInfo);
        ResetUtility.destroy(ref _aocCharacterAocAndSaveDataReferenceInfo);
        ResetUtility.destroy(ref _characterInfos);
        ResetUtility.destroy(ref _charaStatuses);
        // The sorted array is only dropped, not destroyed, since its entries come from the
        // character tables destroyed above.
        _sortedCharacterInfos = null;

        _playerSkillIds = null;
        _playerSkillAssetsPaths = null;

        ResetUtility.destroy(ref _cassetteDatas);
        ResetUtility.destroy(ref _characterVoices);
        ResetUtility.destroy(ref _bossRobotVoices);
        ResetUtility.destroy(ref _characterLines);

        ResetUtility.destroy(ref _builtinTopKnotPermitBuySaveDataRefInfo);
        ResetUtility.destroy(ref _builtinTopKnotUsableSaveDataReferenceInfo);
        ResetUtility.destroy(ref _topKnotCategoryInfos);
        ResetUtility.destroy(ref _topKnotInfos);
        ResetUtility.destroy(ref _equipmentInfos);
        ResetUtility.destroy(ref _teamInfos);
        // Derived from the tables above, so it is only dropped.
        _categoryTopKnots = null;

        ResetUtility.destroy(ref _characterNpcAiInfos);
        ResetUtility.destroy(ref _gpCharacterNpcAiInfos);

        // ボイスパックをアンロードする.
        SingletonBaseWithGameObject<SoundManager>.getInstance().unloadPacks(_charaVoicePackNames);
        // Cleared after the sound manager unloads the same names init loaded; the DLC key list is
        // emptied last, leaving every DLC character unusable until initDlcCharacterUsable runs
        // again.
        _charaVoicePackNames = null;

        //----------------------------.
        // 使用可能キーをクリア.
        _usableDlcCharacterKeys.Clear();
    }
}
