/*
 * Defines the data shapes NetworkManager uses for room listings, per-player choices and the
 * fixed-size records synced during play. RoomGameInfo packs a room's public description into a
 * caller-supplied byte buffer in a fixed field order. It also maps between room-setting bytes,
 * room types and game-mode values through static lookup tables. PlayerInfo carries one
 * participant's selections. ReadyData and BattleData are the per-player sync records whose Marshal
 * sizes fill SyncSettings' size table. HostData keeps the host's packed control-type table beside
 * the random seed and input delay. RttVariableInputDelay packs two 4-bit delays into one byte.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public partial class NetworkManager : SingletonBaseWithGameObject<NetworkManager>
{
    //----------------------------------------------------------------------
    // definitions.
    //----------------------------------------------------------------------

    public class SendCBs
    {
        /// <summary>
        /// Each field holds one outgoing-data delegate; RecieveCBs below mirrors these except that
        /// it has no counterpart for playerIsDead.
        /// </summary>
        public OnSendSceneState sceneState;
        public OnSendInputData inputData;
        public OnSendCtrlEnable ctrlEnable;
        public OnSendPlayerInfo playerInfo;
        public OnSendRandSeed randSeed;
        public OnSendInputDelay inputDelay;
        public OnSendPlayerIsDead playerIsDead;
    }
    public class RecieveCBs
    {
        public OnRecieveSceneState sceneState;
        public OnRecieveInputData inputData;
        public OnRecievePlayerInfo playerInfo;
        public OnRecieveCtrlEnable ctrlEnable;
        public OnRecieveRandSeed randSeed;
        public OnRecieveInputDelay inputDelay;
    }

    public struct ScreenName
    {
        public string name;
        public LocaleManager.LANGUAGE lang;
        /// <summary>
        /// create() sets an empty name and EN_US, whereas new ScreenName() leaves name null and
        /// lang at the enum's default value.
        /// </summary>
        public static ScreenName create()
        {
            var ret = new ScreenName();
            ret.name        =   string.Empty;
            ret.lang        =   LocaleManager.LANGUAGE.EN_US;
            return ret;
        }
    }
    /// <summary>
    /// ゲームモードの定数に持たせて置きたかったけど、
    /// C#側では定数値はコンパイル時に解決、
    /// u3d側ではCRESStringTableらのエンジン時初期化の解決になるため保持できない。
    /// u3d側：「エンジン側に対応を依頼するのは無理だと思うので
    /// そこは受け入れてメソッドで返すか、そこが受け入れられないのであれば
    /// コンパイル後の動作をチェックして動作に影響が無ければC#側の参照に変更するかの2択ですね」
    /// ゆえに定数群を定義する構造体が存在する。
    /// </summary>
    public struct RoomGameInfo
    {
        /// <summary>
        /// Maps a room-setting byte to a standard room type; the two team settings have no entry
        /// here, so setStdFreeRoomSetting turns them into SYSTEM.
        /// </summary>
        private static readonly Dictionary<byte, int> SETTING_TO_STD_ROOM_INFO = new Dictionary<byte, int>()
        {
            {(byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_OPEN, (int)ROOM_TYPE.STD_PUBLIC },
            {(byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_FRIEND, (int)ROOM_TYPE.STD_ONLY_FRIEND },
            {(byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_NUMBER, (int)ROOM_TYPE.STD_ROOM_NUMBER }
        };
        /// <summary>
        /// GP counterpart of the table above, which also accepts both team settings.
        /// </summary>
        private static readonly Dictionary<byte, int> SETTING_TO_GP_ROOM_INFO = new Dictionary<byte, int>()
        {
            {(byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_OPEN, (int)ROOM_TYPE.GP_PUBLIC },
            {(byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_FRIEND, (int)ROOM_TYPE.GP_ONLY_FRIEND },
            {(byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_NUMBER, (int)ROOM_TYPE.GP_ROOM_NUMBER },
            {(byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_TEAM_FRIEND, (int)ROOM_TYPE.GP_TEAM_FRIEND },
            {(byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_TEAM_NUMBER, (int)ROOM_TYPE.GP_TEAM_NUMBER }
        };
        /// <summary>
        /// Reverse mapping used by getNetRoomSetting. Standard and GP types collapse onto the same
        /// setting byte, so the STD/GP distinction is lost on the way back, and SYSTEM has no
        /// entry.
        /// </summary>
        private static readonly Dictionary<int, byte> ROOM_INFO_TO_SETTING = new Dictionary<int, byte>()
        {
            {(int)ROOM_TYPE.STD_PUBLIC,         (byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_OPEN },
            {(int)ROOM_TYPE.STD_ONLY_FRIEND,    (byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_FRIEND },
            {(int)ROOM_TYPE.STD_ROOM_NUMBER,    (byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_NUMBER },

            {(int)ROOM_TYPE.GP_PUBLIC,          (byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_OPEN },
            {(int)ROOM_TYPE.GP_ONLY_FRIEND,     (byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_FRIEND },
            {(int)ROOM_TYPE.GP_ROOM_NUMBER,     (byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_NUMBER },
            {(int)ROOM_TYPE.GP_TEAM_FRIEND,     (byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_TEAM_FRIEND },
            {(int)ROOM_TYPE.GP_TEAM_NUMBER,     (byte)MoveSceneParam.NetBattleRoomSetting.ROOMTYPE_JOIN_TEAM_NUMBER }
        };
        /// <summary>
        /// Read by getGameMode. GP_ONLY_FRIEND and GP_TEAM_FRIEND share one value, as do
        /// GP_ROOM_NUMBER and GP_TEAM_NUMBER, so the mode alone cannot tell team rooms from the
        /// others.
        /// </summary>
        private static readonly Dictionary<int, uint> ROOM_TYPE_TO_GAME_MODE = new Dictionary<int, uint>()
        {
            //マルチバトルスタンダード
            {(int)ROOM_TYPE.STD_PUBLIC,         0x0 },
            {(int)ROOM_TYPE.STD_ONLY_FRIEND,    0x2 },
            {(int)ROOM_TYPE.STD_ROOM_NUMBER,    0x3 },
             
            //マルチバトルガチ
            {(int)ROOM_TYPE.GP_PUBLIC,          0x80 },
            {(int)ROOM_TYPE.GP_ONLY_FRIEND,     0x82 },
            {(int)ROOM_TYPE.GP_ROOM_NUMBER,     0x83 },
            {(int)ROOM_TYPE.GP_TEAM_FRIEND,     0x82 },
            {(int)ROOM_TYPE.GP_TEAM_NUMBER,     0x83 }
        };


        /// <summary>
        /// 内容変更の度にNetworkManager.ROOM_DATA_MAXを影響を受けるかチェック・更新して下さい
        /// </summary>
        public string name;//(13byte + 1文字分 = 14byte)
        public byte lang;//1byte
        public int playerCount;//4byte
        public int playerMax;//4byte
        public uint roomId;//4byte
        /// <summary>
        /// Serialized as a uint. The enum values are implicit, so reordering or inserting members
        /// changes what stored or received buffers decode to.
        /// </summary>
        public ROOM_TYPE roomType;//4byte
        public ushort stationMax;//2byte
        /// <summary>
        /// isOpened is not part of the serialized layout, so deserializeAppData leaves whatever
        /// value the struct already held.
        /// </summary>
        public bool isOpened;

        private ushort _eqItemPt;//2byte//装衣enum
        private byte _setCntAndTimeLimit;//1byte//setCount,制限時間情報
        private Bit8 _ruleFlags;//1byte//ルールFlag
        /// <summary>
        /// _mapContentType and _mapId are shared by the multi-battle and GP map accessors. Each
        /// getter reinterprets the same two bytes, so the getter used must match the setter that
        /// wrote them.
        /// </summary>
        private byte _mapContentType;//1byte
        private byte _mapId;//1byte

        /// <summary>
        /// Writes the room into dst and returns the number of bytes written, or 0 when dst is null
        /// or shorter than ROOM_DATA_MAX. The MemoryStream wraps the caller's array without growing
        /// it, so a write past its end throws instead of reallocating. The write order is the wire
        /// format and must match deserializeAppData, since nothing in the buffer tags the fields.
        /// </summary>
        public int serializeAppData(ref byte[] dst)
        {
            if (dst == null || dst.Length < ROOM_DATA_MAX)
            { return 0; }
            var ret = 0;
            using (var ms = new MemoryStream(dst))
            using (var writer = new BinaryWriter(ms))
            {
                // BinaryWriter prefixes the string with its UTF-8 byte length as a 7-bit encoded
                // integer. A 3-character ASCII name takes 1 + 3 = 4 bytes, so the name's length
                // shifts every later offset.
                writer.Write(this.name);
                writer.Write(this.playerCount);
                writer.Write(this.playerMax);
                // Only the low byte of stationMax is written, and the reader reads it back as a
                // single byte.
                writer.Write((byte)this.stationMax);
                writer.Write(this._eqItemPt);
                writer.Write(this._setCntAndTimeLimit);
                writer.Write(this._ruleFlags.bits);
                writer.Write(this._mapContentType);
                writer.Write(this._mapId);
                writer.Write(this.lang);
                // roomId and roomType come last, so deserializeAppData can still read buffers that
                // end right after lang.
                writer.Write(this.roomId);
                writer.Write((uint)this.roomType);
                ret = (int)writer.BaseStream.Position;
            }
            return ret;
        }
        /// <summary>
        /// Reads fields in the order serializeAppData wrote them and returns the stream position
        /// reached, or 0 for a null src. A src that ends before lang makes BinaryReader throw
        /// EndOfStreamException.
        /// </summary>
        public int deserializeAppData(byte[] src)
        {
            if (src == null)
            { return 0; }

            var ret = 0;
            using (var ms = new MemoryStream(src))
            using (var reader = new BinaryReader(ms))
            {
                this.name = reader.ReadString();
                this.playerCount = reader.ReadInt32();
                this.playerMax = reader.ReadInt32();
                this.stationMax = reader.ReadByte();
                this._eqItemPt = reader.ReadUInt16();
                this._setCntAndTimeLimit = reader.ReadByte();
                this._ruleFlags = new Bit8(reader.ReadByte());
                this._mapContentType = reader.ReadByte();
                this._mapId = reader.ReadByte();
                this.lang = reader.ReadByte();
                ret = (int)reader.BaseStream.Position;
                // When the buffer stops right after lang, roomId becomes 0 and roomType SYSTEM. A
                // zero-padded buffer goes on to read both values, but its zero bytes decode to the
                // same 0 and SYSTEM, whose value is 0.
                if (src.Length <= ret)
                {//旧バージョンからの移行処置として暫定的に実施
                    this.roomId = 0;
                    this.roomType = ROOM_TYPE.SYSTEM;
                    return ret;
                }
                this.roomId = reader.ReadUInt32();
                this.roomType = (ROOM_TYPE)reader.ReadUInt32();
                ret = (int)reader.BaseStream.Position;
            }
            return ret;
        }

        /// <summary>
        /// Copies the three rule fields into a new RuleParam; setRule is its inverse, so a get/set
        /// round trip leaves the struct unchanged.
        /// </summary>
        public MoveSceneParam.RuleParam getRule()
        {
            return new MoveSceneParam.RuleParam()
            {
                equipmentItemPoint = this._eqItemPt,
                setCountAndTimeLimit = this._setCntAndTimeLimit,
                ruleFlags = this._ruleFlags
            };
        }
        public void setRule(MoveSceneParam.RuleParam rule)
        {
            this._eqItemPt = rule.equipmentItemPoint;
            this._setCntAndTimeLimit = rule.setCountAndTimeLimit;
            this._ruleFlags = rule.ruleFlags;
        }

        public MapDataManager.MultiMapID getMultiMap()
        {
            return new MapDataManager.MultiMapID()
            {
                mapContentType = (MultiMapInfoTypedef.CONTENT_TYPE)this._mapContentType,
                mapId = this._mapId
            };
        }
        public void setMultiMap(MapDataManager.MultiMapID map)
        {
            this._mapContentType = (byte)map.mapContentType;
            this._mapId = map.mapId;
        }

        public MapDataManager.GPMapID getGpMap()
        {
            return new MapDataManager.GPMapID()
            {
                mapContentType = (GPMapInfoTypedef.CONTENT_TYPE)this._mapContentType,
                mapId = this._mapId
            };
        }
        public void setGpMap(MapDataManager.GPMapID map)
        {
            this._mapContentType = (byte)map.mapContentType;
            this._mapId = map.mapId;
        }

        /// <summary>
        /// Starts from INVALID and sets the room-type byte only when roomType has an entry in
        /// ROOM_INFO_TO_SETTING. SYSTEM therefore comes back as INVALID, and a GP_TEAM_NUMBER room
        /// yields ROOMTYPE_JOIN_TEAM_NUMBER.
        /// </summary>
        public MoveSceneParam.NetBattleRoomSetting getNetRoomSetting()
        {
            var ret = MoveSceneParam.NetBattleRoomSetting.INVALID;
            var roomType = (int)this.roomType;
            byte setting;
            if (ROOM_INFO_TO_SETTING.TryGetValue(roomType, out setting))
            { ret.setRoomType(setting); }
            return ret;
        }
        /// <summary>
        /// Any setting byte outside the standard table, including both team settings, overwrites
        /// roomType with SYSTEM rather than keeping the previous type.
        /// </summary>
        public void setStdFreeRoomSetting(MoveSceneParam.NetBattleRoomSetting setting)
        {
            var key = setting.getRoomType();
            int roomInfo;
            if (SETTING_TO_STD_ROOM_INFO.TryGetValue(key, out roomInfo))
            {
                this.roomType = (ROOM_TYPE)roomInfo;
            }
            else
            {
                this.roomType = ROOM_TYPE.SYSTEM;
            }
        }
        /// <summary>
        /// Same as setStdFreeRoomSetting but through the GP table, which accepts all five setting
        /// bytes; anything else becomes SYSTEM.
        /// </summary>
        public void setGpFreeRoomSetting(MoveSceneParam.NetBattleRoomSetting setting)
        {
            var key = setting.getRoomType();
            int roomInfo;
            if (SETTING_TO_GP_ROOM_INFO.TryGetValue(key, out roomInfo))
            {
                this.roomType = (ROOM_TYPE)roomInfo;
            }
            else
            {
                this.roomType = ROOM_TYPE.SYSTEM;
            }
        }

        /// <summary>
        /// Returns 0 for room types without an entry, such as SYSTEM. STD_PUBLIC also maps to 0, so
        /// a 0 result does not show which of the two applied.
        /// </summary>
        public uint getGameMode()
        {
            var key = (int)this.roomType;
            uint ret;
            if (ROOM_TYPE_TO_GAME_MODE.TryGetValue(key, out ret))
            { return ret; }
            return 0;
        }

        /// <summary>
        /// Multi-line debug text; it omits _eqItemPt and _mapContentType.
        /// </summary>
        public string toString()
        {
            return  "name : "        + this.name        + "\n" +
                    "lang : "        + this.lang        + "\n" +
                    "map id : "      + this._mapId      + "\n" +
                    "rule s t: "     + this._setCntAndTimeLimit  + "\n" +
                    "rule flg : "    + this._ruleFlags.bits        + "\n" +
                    "player cnt : "  + this.playerCount + "\n" +
                    "player max : "  + this.playerMax  + "\n" +
                    "room id : "     + this.roomId      + "\n" +
                    "room type : "   + this.roomType    + "\n" +
                    "station max : " + this.stationMax  + "\n" +
                    "is opened : "   + this.isOpened    + "\n";
        }


        /// <summary>
        /// SYSTEM is 0 and the others count up from 1 in declaration order, so STD_ROOM_NUMBER is 2
        /// and STD_ONLY_FRIEND is 3, matching the uint written by serializeAppData.
        /// </summary>
        public enum ROOM_TYPE : uint
        {
            SYSTEM = 0,
            STD_PUBLIC,
            STD_ROOM_NUMBER,
            STD_ONLY_FRIEND,
            GP_PUBLIC,
            GP_ONLY_FRIEND,
            GP_ROOM_NUMBER,
            GP_TEAM_FRIEND,
            GP_TEAM_NUMBER,
        }
    }

    /// <summary>
    /// ルーム内で同期を取る一時的な情報、メッセージ交換構造体
    /// 参加者が退出時に毎回初期化されます
    /// </summary>
    public struct PlayerInfo
    {
        /// <summary>
        /// Marker that create() stores in _teamType for a player without a team.
        /// </summary>
        public const sbyte INVALID_TEAM_TYPE = -1;

        public CharacterDataManager.CharacterID characterId;
        public CharacterDataManager.TopKnotID topKnotId;
        public uint ratingValue;
        public bool isFixed;
        /// <summary>
        /// 自分側が決定（強制決定を含む）した場合はtrue
        /// </summary>
        public bool isGotoNext;
        public int emblemId;
        public uint statusId;
        /// <summary>
        /// The single int behind two typed views. stdTeamType and gpTeamType cast it to different
        /// enums, so it must be read through the view matching the one that set it. getTeamType
        /// returns the raw value, -1 included.
        /// </summary>
        private int _teamType;

        /// <summary>
        /// Use create() rather than new PlayerInfo(). The default constructor zeroes every field,
        /// whereas create() sets the INVALID ids, emblemId -1 and the -1 team marker.
        /// </summary>
        public static PlayerInfo create()
        {
            var ret = new PlayerInfo();
            ret.characterId = CharacterDataManager.CharacterID.INVALID_ID;
            ret.topKnotId   = CharacterDataManager.TopKnotID.INVALID_ID;
            ret.ratingValue = 0;
            ret.isFixed  = false;
            ret.isGotoNext  = false;
            ret.emblemId    = -1;
            ret.statusId    = 0;
            ret._teamType  = INVALID_TEAM_TYPE;
            return ret;
        }

        public TeamInfoTypedef.TEAM_TYPE stdTeamType
        {
            get { return (TeamInfoTypedef.TEAM_TYPE)this._teamType; }
            set { this._teamType = (int)value; }
        }
        public MoveSceneParam.GPTeamParam.TEAM_TYPE gpTeamType
        {
            get { return (MoveSceneParam.GPTeamParam.TEAM_TYPE)this._teamType; }
            set { this._teamType = (int)value; }
        }
        public int getTeamType()
        { return this._teamType; }
        public void setTeamType(int v)
        { this._teamType = v; }
    }
    /// <summary>
    /// コールバック引数構造体
    /// </summary>
    public struct OSHookInfo
    {
        public static readonly OSHookInfo DEFAULT = new OSHookInfo()
        {
            timing = TIMING.SYNC,
            process = PROCESS.DISCONNECT
        };
        
        public TIMING   timing;
        public PROCESS  process;

        public enum PROCESS
        {
            DISCONNECT,
            END_ALONE,
        }
        public enum TIMING
        {
            ROOM,//部屋に居る
            SYNC //同期中
        }
    }


    //------------
    // Errors.
    //------------

    private class ErrorResult
    {
        private nn.Result _sdkError;
        private PiaPlugin.Result _piaError;
        private SteamworksNetwork.Result _steamworksNetworkError;
        public ErrorResult()
        { }
        
        public void setError(SteamworksNetwork.Result result)
        {
            _steamworksNetworkError = result;
        }

        public ERROR_TYPE showErrorAplet()
        {
            // No connection is a lost connection; any other stored error gives ROOM_MAX.
            if (_steamworksNetworkError.resultValue == Steamworks.EResult.k_EResultNoConnection)
            {
                return ERROR_TYPE.LOST_CONNECT;
            }
            return ERROR_TYPE.ROOM_MAX;
        }
    }

    //-------------------------------
    // SyncSettings.
    //-------------------------------

    private class SyncSettings
    {
        /// <summary>
        /// Indices into SYNC_DATA_UNIT_SIZE_TBL; the table's first nine entries follow this enum's
        /// order.
        /// </summary>
        public enum SYNC_DATA_ORDER
        {
            READY_1P = 0,
            READY_2P,
            READY_3P,
            BATTLE_1P,
            BATTLE_2P,
            BATTLE_3P,
            HOST,
            MEASURE,
            RTT,
        }
        /// <summary>
        /// Indexed by the station's player count minus one; read through getReadySyncDataBits
        /// rather than directly.
        /// </summary>
        public static readonly int[] SYNC_DATA_BITS_READY = new int[] {
            449, //1P
            451, //2P
            455, //3P
        };
        public static readonly int[] SYNC_DATA_BITS_BATTLE = new int[] {
            8, //1P
            24,//2P
            56,//3P
        };
        /// <summary>
        /// Byte size of one record for each sync slot. The seven entries after RTT are 0, padding
        /// the table to SYNC_DATA_COUNT (16) entries.
        /// </summary>
        public static readonly int[] SYNC_DATA_UNIT_SIZE_TBL = new int[] {
            ReadyData.size,                 //READY_1P
            ReadyData.size,                 //READY_2P
            ReadyData.size,                 //READY_3P
            BattleData.size,                //BATTLE_1P
            BattleData.size,                //BATTLE_2P
            BattleData.size,                //BATTLE_3P
            HostData.size,                  //HOST,
            MeasureData.size,               //MEASURE,
            RttData.size,                   //RTT,
            0,
            0,
            0,
            0,
            0,
            0,
            0
        };
        /// <summary>
        /// Equals SYNC_DATA_UNIT_SIZE_TBL's length: nine sized entries plus seven zeros.
        /// </summary>
        public const int SYNC_DATA_COUNT = 16;
        public const uint SYNC_TIMEOUT_FRAME = 900;

        /// <summary>
        /// Turns a 1-based player count into a table index. A count of 2 gives index 1 and returns
        /// 451, while a count with no table slot, such as 0 or 4, returns 0.
        /// </summary>
        public static int getReadySyncDataBits(int playerCountInStation)
        {
            var idx = playerCountInStation - 1;
            if (!SYNC_DATA_BITS_READY.isValidIndex(idx))
            { return 0; }
            return SYNC_DATA_BITS_READY[idx];
        }
        /// <summary>
        /// Same lookup on the battle table: a count of 3 gives index 2 and returns 56.
        /// </summary>
        public static int getBattleSyncDataBits(int playerCountInStation)
        {
            var idx = playerCountInStation - 1;
            if(!SYNC_DATA_BITS_BATTLE.isValidIndex(idx))
            { return 0; }
            return SYNC_DATA_BITS_BATTLE[idx];
        }
    }

    //-------------------------------
    // Nex settings.
    //-------------------------------

    private class InitNexSettings
    {
        public const uint NEX_DISPATCH_TIME_OUT = 3;
        /// <summary>
        /// 50 &lt;&lt; 10 = 51200 bytes.
        /// </summary>
        public const uint NEX_EMERGENCY_MEM_SIZE = 50 * (1 << 10);
        /// <summary>
        /// 51200 + 1048576 = 1099776 bytes in all.
        /// </summary>
        public const uint NEX_TOTAL_MEM_SIZE = NEX_EMERGENCY_MEM_SIZE + 1024 * 1024;
        public const uint NEX_GAME_ID = 0x00000000;
        public const string NEX_ACCESS_KEY = "YOUR_NEX_ACCESS_KEY";
        private const int NEX_LOGIN_TIMOUT = 30000;
    }

    //-------------------------------
    // Sync 用のパケット定義群
    //-------------------------------

    private struct BattleData
    {
        /// <summary>
        /// Computed once when the type is first used. Marshal.SizeOf gives the unmanaged layout
        /// size, including any padding between fields.
        /// </summary>
        public static readonly int size = Marshal.SizeOf(typeof(BattleData));

        public UnityEngine.Vector2   hv;
        public ushort           ev;
        public Bit8             isDeadPlayers;// is dead flag : Bit0, is dead flag : Bit1, is dead flag : Bit2
        /// <summary>
        /// Holds CTRL_ENABLE in bit 0 and EXISTS_DEAD_FLG in bit 1, reached only through the
        /// properties below.
        /// </summary>
        private Bit8            _flags;

        public bool ctrlEnable
        {
            get { return this.getFlag(FLAGS.CTRL_ENABLE); }
            set { this.setFlag(FLAGS.CTRL_ENABLE, value); }
        }
        /// <summary>
        /// trueになったまま下がらなくなる
        /// </summary>
        public bool existsDeadFlg
        {
            get { return this.getFlag(FLAGS.EXISTS_DEAD_FLG); }
            set { this.setFlag(FLAGS.EXISTS_DEAD_FLG, value); }
        }
        /// <summary>
        /// Resets every field, clearing both flag bits through their property setters.
        /// </summary>
        public void clear()
        {
            this.hv = UnityEngine.Vector2.zero;
            this.ev = 0;
            this.isDeadPlayers.clear();
            this.ctrlEnable = false;
            this.existsDeadFlg = false;
        }
        private bool getFlag(FLAGS f)
        { return this._flags.isUp((int)f); }
        /// <summary>
        /// true calls up() and false calls drop() on the flag's bit index, so each property touches
        /// only its own bit.
        /// </summary>
        private void setFlag(FLAGS f, bool value)
        {
            if (value)
            { this._flags.up((int)f); }
            else
            { this._flags.drop((int)f); }
        }
        private enum FLAGS
        {
            CTRL_ENABLE = 0,
            EXISTS_DEAD_FLG,
        }
    }

    private struct ReadyData
    {
        /// <summary>
        /// Marshal size of this record; the three READY slots of SyncSettings' size table use it.
        /// </summary>
        public static readonly int size = Marshal.SizeOf(typeof(ReadyData));

        /// <summary>
        /// Carries PlayerInfo-like values in narrower types: emblemId is a short, characterId a
        /// byte and teamType an sbyte.
        /// </summary>
        public uint     ratingValue;
        public ushort   topKnotId;
        public ushort   statusId;
        public short    emblemId;
        public byte     characterId;
        public sbyte    charaContentType;
        public sbyte    topKnotContentType;
        public sbyte    teamType;
        public byte     sceneState;
        /// <summary>
        /// Bits 0 to 2 hold IS_FIXED, GOTO_NEXT and CTRL_ENABLE, in FLAGS order.
        /// </summary>
        private Bit8    _flags;

        public bool isFixed
        {
            get { return this.getFlag(FLAGS.IS_FIXED); }
            set { this.setFlag(FLAGS.IS_FIXED, value); }
        }
        public bool gotoNext
        {
            get { return this.getFlag(FLAGS.GOTO_NEXT); }
            set { this.setFlag(FLAGS.GOTO_NEXT, value); }
        }
        public bool ctrlEnable
        {
            get { return this.getFlag(FLAGS.CTRL_ENABLE); }
            set { this.setFlag(FLAGS.CTRL_ENABLE, value); }
        }
        /// <summary>
        /// Zeroes every field and all three flags; emblemId and teamType become 0, not the -1
        /// markers PlayerInfo.create uses.
        /// </summary>
        public void clear()
        {
            this.ratingValue        = 0;
            this.topKnotId          = 0;
            this.statusId           = 0;
            this.emblemId           = 0;
            this.characterId        = 0;
            this.charaContentType   = 0;
            this.topKnotContentType = 0;
            this.teamType    = 0;
            this.sceneState  = 0;
            this.isFixed     = false;
            this.gotoNext    = false;
            this.ctrlEnable  = false;
        }
        private bool getFlag(FLAGS f)
        { return this._flags.isUp((int)f); }
        private void setFlag(FLAGS f, bool value)
        {
            if (value)
            { this._flags.up((int)f); }
            else
            { this._flags.drop((int)f); }
        }

        private enum FLAGS
        {
            IS_FIXED = 0,
            GOTO_NEXT,
            CTRL_ENABLE,
        }
    }

    /// <summary>
    /// synced by host.
    /// </summary>
    private partial struct HostData
    {
        public FixedArrayByte8  ctrlTypes;// 最大プレイヤー数分確保しておいて、端から順にテーブルを詰めていく
        public int              randSeed;
        public byte             inputDelay;

        /// <summary>
        /// 通信局内の接続人数の範囲で有効
        /// </summary>
        public bool deletePlayer(int stationIndex, int subIndex)
        {
            // CTRL_TYPE_TBL is indexed without a bounds check, so out-of-range indices throw
            // IndexOutOfRangeException. When the type is found, its slot becomes CTRL_TYPE.MAX,
            // the empty marker addPlayer looks for, and later entries are not moved up.
            byte ctrlType = (byte)CTRL_TYPE_TBL[stationIndex, subIndex];
            int index = this.ctrlTypes.findIndex(ctrlType);
            if (index < 0)
            { return false; }//先頭に詰めた順番に依存
            this.ctrlTypes[index] = (byte)CTRL_TYPE.MAX;
            return true;
        }
        /// <summary>
        /// 通信局がオープンして居る人数にかかわらず有効
        /// </summary>
        public bool addPlayer(int stationIndex, int subIndex)
        {
            // Returns false when the type is already present or no slot holds MAX; otherwise it
            // writes into the first MAX slot. For example, in [A, MAX, B, MAX, ...] left by a
            // delete, a new type lands at index 1, before B.
            var type = CTRL_TYPE_TBL[stationIndex, subIndex];
            var value = (byte)type;
            if (ctrlTypes.findIndex(value) >= 0)
            { return false; }//先頭に詰めた順番に依存
            for (int i = 0, c = ctrlTypes.Length; i < c; ++i)
            {
                var t = (CTRL_TYPE)ctrlTypes[i];
                if(t != CTRL_TYPE.MAX)
                { continue; }
                ctrlTypes[i] = value;
                return true;
            }
            return false;
        }
    }


    private struct RttVariableInputDelay
    {
        public float rtt;
        public byte delayStart;
        public byte delayMax;

        /// <summary>
        /// Low-nibble mask, 15.
        /// </summary>
        private const byte HALF_LOW_MASK = (1 << 4) - 1;
        private const int HALF_BIT_COUNT = 4;
        /// <summary>
        /// Puts delayMax in the high nibble and delayStart in the low one: start 3 and max 5 give
        /// (5 &lt;&lt; 4) | 3 = 83. Both must lie in 0–15 for setDelays to recover them.
        /// </summary>
        public byte getDelays()
        {
            return (byte)((this.delayMax << HALF_BIT_COUNT) | this.delayStart);
        }
        /// <summary>
        /// Inverse of getDelays: 83 &amp; 15 gives delayStart 3 and 83 &gt;&gt; 4 gives delayMax 5;
        /// rtt is untouched.
        /// </summary>
        public void setDelays(byte delays)
        {
            this.delayStart = (byte)(delays & HALF_LOW_MASK);
            this.delayMax = (byte)(delays >> HALF_BIT_COUNT);
        }
    }
}
