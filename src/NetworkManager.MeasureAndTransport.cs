/*
 * Tracks network timing and session state for an online match: per-station round-trip times, a
 * 16-frame ring of progress stamps that yields per-station delay estimates, and bursts of dropped
 * frames. Small packed structs hold host settings, measure and RTT payloads, controller IDs and
 * per-station info. AbstractTransportState runs a nested FSM for one transport phase and rebuilds
 * station indices, host flags and RTTs from the manager's ordered member list. SteamworksNetwork
 * wraps Steamworks lobbies: a one-time init registers callbacks, and the update pumps the member
 * table, packets and pings only while a lobby is joined. Lobby creation, lobby data requests and
 * room info use base64 strings in lobby metadata and report through AsyncState objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.EventSystems;
using Steamworks;
using static PiaPlugin;
using XInput;

public partial class NetworkManager : SingletonBaseWithGameObject<NetworkManager>
{
    private partial struct HostData
    {
        /// <summary>
        /// Computed once when the type is first used, from the marshalled layout of every field of
        /// the struct, including those declared in its other partial parts.
        /// </summary>
        public readonly static int size = Marshal.SizeOf(typeof(HostData));

        /// <summary>
        /// Looks up the controller type for the station and sub-index in CTRL_TYPE_TBL and records
        /// it in the slot playerIndex. The duplicate check runs before the write, so a second call
        /// for the same controller keeps the first slot it was given.
        /// </summary>
        public void setPlayer(int stationIndex, int subIndex, int playerIndex)
        {
            CTRL_TYPE _ctrlType = CTRL_TYPE_TBL[stationIndex, subIndex];
            byte ctrlType = (byte)_ctrlType;

            // Each control type may be given to only one player slot; if it is already used, or
            // the seat is empty (player index -1), the call does nothing.
            if (ctrlTypes.findIndex(ctrlType) >= 0 || playerIndex < 0)
            {
                // Already used.
                return;
            }

            ctrlTypes[playerIndex] = ctrlType;
        }

        /// <summary>
        /// Slot i gets its own index i when it holds a controller type, otherwise -1. For example,
        /// with slots 0 and 2 filled the result starts 0, -1, 2, -1, and the rest are -1.
        /// AbstractTransportState.countPlayers over this result equals countPlayers here.
        /// </summary>
        public FixedArraySByte8 createPlayerIndices()
        {
            FixedArraySByte8 ret = new FixedArraySByte8();
            for (int i = 0; i < ctrlTypes.Length; ++i)
            {
                CTRL_TYPE ctrl = (CTRL_TYPE)ctrlTypes[i];
                if (ctrl == CTRL_TYPE.MAX) {
                    ret[i] = -1;
                } else {
                    ret[i] = (sbyte)i;
                }
            }
            return ret;
        }

        /// <summary>
        /// Counts the slots whose controller type is not CTRL_TYPE.MAX. These are the same slots
        /// createPlayerIndices marks with their own index.
        /// </summary>
        public int countPlayers()
        {
            int count = 0;
            for (int i = 0; i < ctrlTypes.Length; ++i)
            {
                CTRL_TYPE ctrl = (CTRL_TYPE)ctrlTypes[i];
                if (ctrl != CTRL_TYPE.MAX) {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Fills every controller slot with the same marker value. createPlayerIndices and
        /// countPlayers then treat a slot as empty only when that value reads back as
        /// CTRL_TYPE.MAX.
        /// </summary>
        public void clearTbls()
        {
            const byte invalidValue = 18;
            ctrlTypes.setAll(invalidValue);
        }

        /// <summary>
        /// Resets the controller table, the random seed and the input delay together.
        /// </summary>
        public void clear()
        {
            clearTbls();
            randSeed = 0;
            inputDelay = 0;
        }
    };

    /// <summary>
    /// Sequential layout gives this struct a fixed field order for marshalling, which size relies
    /// on.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private struct MeasureData
    {
        /// <summary>
        /// A station's progress stamp. calcCurTimes skips any pair where a stamp is zero or
        /// negative, so a cleared value means "no data".
        /// </summary>
        public float progressTime;

        public readonly static int size = Marshal.SizeOf(typeof(MeasureData));

        public void clear()
        {
            progressTime = 0.0f;
        }
    };

    [Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private struct RttData
    {
        /// <summary>
        /// Carried next to the padding field dummy. clear resets only rttMax.
        /// </summary>
        public UInt16 rttMax;
        public UInt16 dummy;

        public readonly static int size = Marshal.SizeOf(typeof(RttData));

        public void clear()
        {
            rttMax = 0;
        }
    };

    /// <summary>
    /// Identifies a controller by station and sub-index. 0xff in both fields marks the invalid
    /// value.
    /// </summary>
    private struct CtrlID
    {
        public byte stationIndex;
        public byte subIndex;
        public bool isValid()
        {
            // True only when neither field equals 0xff. An ID with just one field set to 0xff also
            // counts as invalid.
            return (this.stationIndex != INVALID.stationIndex && this.subIndex != INVALID.subIndex);
        }
        public readonly static CtrlID INVALID = new CtrlID() {
            stationIndex = 0xff,
            subIndex = 0xff,
        };
    }

    /// <summary>
    /// Per-station snapshot filled by AbstractTransportState.updateStationInfos.
    /// </summary>
    private struct StationInfo
    {
        public int stationId;
        public int maxRtt;
        public int nowRtt;
        /// <summary>
        /// Set only for stations that are the local player or have a connection during the last
        /// updateStationInfos.
        /// </summary>
        public bool isEnable;
        /// <summary>ロビー接続時確定対象にするか</summary>
        public bool isPreJointFixed;
        /// <summary>
        /// Leaves isPreJointFixed as it is. updateStationInfos rewrites it for each station it
        /// enables.
        /// </summary>
        public void clear()
        {
            stationId = 0;
            maxRtt = 0;
            nowRtt = 0;
            isEnable = false;
        }
    }

    #region Measure

    /// <summary>
    /// Keeps per-station RTTs for six stations, a ring of BUFFER_SIZE frames of progress stamps,
    /// and dropped-frame counters. Each frame, setCurData fills the current slot and calcCurTimes
    /// compares it with an older slot. incBufferIndex then moves to the next slot.
    /// </summary>
    private class Measure
    {
        private const int BUFFER_SIZE = 16;
        private struct Buffer
        {
            /// <summary>
            /// Indexed by station. The constructor sizes both arrays to six entries.
            /// </summary>
            public MeasureData[] datas;
            public float[] times;
        }

        public int dropFrameTotal => _dropFrameTotal;
        public int dropPool => _dropPool;
        public int dropContinuous => _dropContinuous;

        /// <summary>
        /// A drop within DROP_THRESHOLD_WAIT seconds of the previous one adds to _dropPool. When
        /// the pool exceeds DROP_THRESHOLD_COUNT it is emptied and counted as one burst in
        /// _dropContinuous.
        /// </summary>
        private const int    DROP_THRESHOLD_COUNT    = 8;
        private const float  DROP_THRESHOLD_WAIT     = 0.2f;
        private const float  DROP_CONTINOUS_INTERVAL = 5.0f;
        private int   _dropFrameTotal;
        private int   _dropPool;
        private int   _dropContinuous;
        private float _timeWhenDrop;

        /// <summary>
        /// Latest RTT and highest RTT seen since the last clearRttMax, indexed by station.
        /// </summary>
        private int[] _rttBuffers   = new int[6];
        private int[] _rttMaxBuffers = new int[6];

        /// <summary>
        /// Slot in _buffers that setCurData writes and calcCurTimes treats as the newest. It wraps
        /// from 15 back to 0.
        /// </summary>
        private int _curIndex;
        private Buffer[] _buffers = new Buffer[BUFFER_SIZE];
        /// <summary>
        /// Scratch array reused by calcCurTimes' companion calcTimeMedian so no array is allocated
        /// per call. One entry per ring slot.
        /// </summary>
        private float[] _tmpMedian = new float[BUFFER_SIZE];

        private float _syncStartTime;

        public Measure()
        {
            for (int i = 0; i < _buffers.Length; ++i) {
                _buffers[i].datas = new MeasureData[6];
                _buffers[i].times = new float[6];
            }
        }

        /// <summary>
        /// Out-of-range station indices are ignored. The maximum only ever rises, until clearRttMax
        /// sets it back to 0.
        /// </summary>
        public void setRtt(int stationIndex, int rtt)
        {
            if (!_rttBuffers.isValidIndex(stationIndex)) {
                return;
            }
            _rttBuffers[stationIndex] = rtt;
            if (_rttMaxBuffers.isValidIndex(stationIndex)) {
                int rttMax = _rttMaxBuffers[stationIndex];
                if (rtt > rttMax) {
                    _rttMaxBuffers[stationIndex] = rtt;
                }
            }
        }

        /// <summary>
        /// Returns 0 for an out-of-range station, which is the same value as a station with no
        /// reported RTT.
        /// </summary>
        public int getRtt(int stationIndex)
        {
            if (!_rttBuffers.isValidIndex(stationIndex)) {
                return 0;
            }
            return _rttBuffers[stationIndex];
        }

        public int getRttMax(int stationIndex)
        {
            if (!_rttMaxBuffers.isValidIndex(stationIndex)) {
                return 0;
            }
            return _rttMaxBuffers[stationIndex];
        }

        public void clearRttMax()
        {
            for (int i = 0; i < _rttMaxBuffers.Length; ++i) {
                _rttMaxBuffers[i] = 0;
            }
        }

        /// <param name="offset">オフセット。0で最も新しいデータ。</param>
        public float getTime(uint offset, int stationIndex)
        {
            if ((ulong)_buffers.LongLength <= offset) {
                return 0.0f;
            }

            int newIndex = _curIndex - (int)offset;
            if (newIndex < 0) {
                newIndex += _buffers.Length;
            }

            float[] times = _buffers[newIndex].times;

            if (!times.isValidIndex(stationIndex)) {
                return 0.0f;
            }
            return times[stationIndex];
        }

        // 往復遅延時間（中央値）
        public float calcTimeMedian(int stationIndex)
        {
            for (int i = 0; i < _buffers.Length; ++i) {
                float[] times = _buffers[i].times;
                if (times.isValidIndex(stationIndex)) {
                    _tmpMedian[i] = times[stationIndex];
                } else {
                    _tmpMedian[i] = 0.0f;
                }
            }
            Array.Sort(_tmpMedian);

            int length = _tmpMedian.Length;
            if ((length % 2) == 0) {
                // 偶数
                int index1 = (length / 2);
                int index2 = index1 - 1;
                if (index2 < 0) {
                    index2 = 0;
                }
                return (_tmpMedian[index1] + _tmpMedian[index2])*0.5f;
            } else {
                // 奇数
                int index1 = (length / 2) + 1;
                return _tmpMedian[index1];
            }
        }

        /// <summary>
        /// Writes into the slot at _curIndex. Call this for each station before calcCurTimes and
        /// before incBufferIndex moves the slot.
        /// </summary>
        public void setCurData(int stationIndex, MeasureData d)
        {
            var datas = _buffers[_curIndex].datas;

            if (!datas.isValidIndex(stationIndex)) {
                return;
            }
            datas[stationIndex] = d;
        }

        /// <summary>
        /// Estimates, per station, a delay between the current slot and the slot inputDelay frames
        /// back. An inputDelay of 16 or more returns before anything is touched, so the current
        /// slot's old times remain.
        /// </summary>
        public void calcCurTimes(uint inputDelay)
        {
            if ((ulong)_buffers.LongLength <= inputDelay) {
                return;
            }

            int oldIndex = _curIndex - (int)inputDelay;
            if (oldIndex < 0) {
                oldIndex += _buffers.Length;
            }

            Buffer curBuffer = _buffers[_curIndex];
            Buffer oldBuffer = _buffers[oldIndex];
            MeasureData[] curDatas = curBuffer.datas;
            MeasureData[] oldDatas = oldBuffer.datas;
            float[] times = curBuffer.times;

            // Times are rebuilt from zero on each call. c counts how many valid pairs fed each
            // station's sum.
            for (int i = 0; i < times.Length; ++i) {
                times[i] = 0;
            }

            FixedArrayByte8 c = new FixedArrayByte8();
            c.setAll(0);

            // Visits each unordered station pair (i, j) once. With six stations that is 15 pairs.
            for (int i = 0; i < (curDatas.Length - 1); ++i) {
                for (int j = (i + 1); j < curDatas.Length; ++j) {
                    if (!times.isValidIndex(i) || !times.isValidIndex(j)) {
                        return;
                    }

                    float t1p = curDatas[i].progressTime;
                    float t1f = oldDatas[i].progressTime;

                    float t2p = curDatas[j].progressTime;
                    float t2f = oldDatas[j].progressTime;

                    // A pair with any stamp at or below zero is skipped, so a station lacking data
                    // adds nothing to its partner's average.
                    if (t1p <= 0.0f || t1f <= 0.0f || t2p <= 0.0f || t2f <= 0.0f) {
                        continue;
                    }

                    // [NOTE] GGPO

                    float sub21 = (t1f - t2p);
                    float sub12 = (t2f - t1p);

                    // Example: t1p 10.00, t1f 9.90, t2p 10.05, t2f 9.95 give sub21 = -0.15 and
                    // sub12 = -0.05. Half the absolute sum is 0.10, which is added to both
                    // stations.
                    float time = Mathf.Abs(sub12+sub21)*0.5f;

                    times[i] += time;
                    times[j] += time;
                    c[i]++;
                    c[j]++;
                }
            }

            // Turns each sum into the mean over that station's valid pairs. A station with no
            // valid pair ends at 0.
            for (int i = 0, max = Mathf.Min(times.Length, c.Length); i < max; ++i) {
                float counter = c[i];
                if (counter <= 0) {
                    times[i] = 0;
                } else {
                    times[i] /= counter;
                }
            }
        }

        /// <summary>
        /// Advances the ring slot after a frame's data and times are done. The next setCurData then
        /// overwrites the oldest slot.
        /// </summary>
        public void incBufferIndex()
        {
            _curIndex++;
            if (_buffers.Length <= _curIndex) {
                _curIndex = 0;
            }
        }

        /// <summary>
        /// Resets only the total count. _dropPool and _dropContinuous keep their values across
        /// syncs.
        /// </summary>
        public void startSync(float time)
        {
            _syncStartTime = time;
            _dropFrameTotal = 0;
        }

        /// <summary>
        /// Seconds of real time since startSync. It is unaffected by Time.timeScale.
        /// </summary>
        public float getSyncProgressTime()
        {
            return Time.realtimeSinceStartup - _syncStartTime;
        }

        /// <summary>
        /// Counts every drop. _timeWhenDrop starts at 0, so the first drop measures from
        /// application start and usually starts a new pool at 1. Nine drops, each within 0.2 s of
        /// the previous one, then make one burst.
        /// </summary>
        public void incDropFrame()
        {
            _dropFrameTotal++;

            float time = Time.realtimeSinceStartup;
            float dropTime = time - _timeWhenDrop;
            if (dropTime < DROP_THRESHOLD_WAIT) {
                _dropPool++;
            } else {
                _dropPool = 1;
            }
            if (_dropPool > DROP_THRESHOLD_COUNT) {
                _dropPool = 0;  // サブカウンタもクリア
                if (dropTime < DROP_CONTINOUS_INTERVAL) {
                    _dropContinuous++;
                } else {
                    _dropContinuous = 1;
                }
            }
            _timeWhenDrop = time;
        }

        /// <summary>
        /// Resets only the burst counter. The total and the pool stay as they are.
        /// </summary>
        public void clearCropContinuous()
        {
            _dropContinuous = 0;
        }
    }

    #endregion // Measure

    /// <summary>
    /// A state in the outer FSM that counts down once focus is lost, then disconnects and moves to
    /// the "outFocusEnd" state.
    /// </summary>
    private class OutFocusCountState : IFsmState
    {
        /// <summary>
        /// The timer starts at zero, and deltaTime is never negative, so the first execute already
        /// runs the disconnect path.
        /// </summary>
        const float LIMIT_TIME = 0.0f;
        
        private string _name;
        private NetworkManager _parent;
        private float _timer;

        public OutFocusCountState(string stateName, NetworkManager parentInstance)
        {
            _name = stateName;
            _parent = parentInstance;
        }

        public string name { get { return _name; } }
        public void entry(FsmSystem fsm)
        {
            _timer = LIMIT_TIME;
        }

        /// <summary>
        /// Returns END on every path. Leaving this state depends on the setState call, not on the
        /// return value.
        /// </summary>
        public FsmSystem.ACTION execute(FsmSystem fsm)
        {
            _timer -= Time.deltaTime;
            if (0.0f < _timer)
            {
                return FsmSystem.ACTION.END;
            }
            // カウント終了時に切断
            if (_parent != null)
            {
                // The null check lets the state finish its transition even when no manager was
                // given.
                _parent.onDisconnectByOS();
            }
            fsm.setState("outFocusEnd");

            return FsmSystem.ACTION.END;
        }
        public void exit(FsmSystem fsm)
        {}
    }

    /// <summary>
    /// Base for one transport phase, run as a single state of the outer FSM. entry starts a nested
    /// FSM at the subclass's start state, execute steps it, and exit resets all station data. The
    /// station fields describe up to six lobby slots.
    /// </summary>
    private abstract class AbstractTransportState : IFsmState
    {
        private NetworkManager _mgr;
        private FsmSystem _fsm = new FsmSystem();
        private int _playerMax;
        private StationInfo[] _stationInfos = new StationInfo[6];
        /// <summary>
        /// Dictionaries keyed by 64-bit IDs. They are emptied by reset and clearFixedStations and
        /// copied by copyFrom.
        /// </summary>
        private Dictionary<ulong, int> _fixedStationsPreJoint = new Dictionary<ulong, int>();
        private Dictionary<ulong, int> _fixedAllStations = new Dictionary<ulong, int>();
        private int _myStationIndex = -1;
        private int _hostStationIndex = -1;
        private int _localHostStIndex = -1;
        /// <summary>ロビーにいるステーション数</summary>
        private int _stationCount = 0;
        /// <summary>
        /// reset and updateStationInfos set this to true, and copyFrom carries it across from the
        /// source.
        /// </summary>
        private bool _isInHostSession = true;
        private bool _stationIndexByIdSort = false;
        private bool _isExistsHost = false;

        private SendCBs _onSend;
        private RecieveCBs _onRecieve;

        public abstract string name { get; }

        public bool isExistsHost { get { return _isExistsHost; } }
        protected FsmSystem baseFsm { get { return _fsm; } }
        /// <summary>
        /// Both indices are -1 after reset, so this reads true until updateStationInfos finds the
        /// members.
        /// </summary>
        public bool isHost { get { return (_myStationIndex == _hostStationIndex); } }
        public bool isLocalHost { get { return (_myStationIndex == _localHostStIndex); } }
        public bool isInHostRoom { get { return _isInHostSession; } }
        protected int playerMax { get { return _playerMax; } }
        protected StationInfo[] stationInfos
        {
            get { return _stationInfos; }
        }
        protected int myStationIndex
        {
            get { return _myStationIndex; }
        }
        protected int hostStationIndex
        {
            get { return _hostStationIndex; }
        }
        protected int localHostStIndex
        {
            get { return _localHostStIndex; }
        }
        /// <summary>ロビーにいる人数</summary>
        public int stationCount
        {
            get { return _stationCount; }
        }

        protected SendCBs onSend { get { return _onSend; } }
        protected RecieveCBs onRecieve { get { return _onRecieve; } }

        /// <summary>
        /// Counts entries that are not -1, so it matches HostData.countPlayers for indices built by
        /// createPlayerIndices.
        /// </summary>
        protected static int countPlayers(FixedArraySByte8 playerIndices)
        {
            int count = 0;
            for (int i = 0; i < playerIndices.Length; ++i) {
                if (playerIndices[i] == -1) {
                    continue;
                }
                ++count;
            }
            return count;
        }

        /// <summary>
        /// reset runs on every init, so a reused state starts with no stations, no host and a
        /// player max of 0.
        /// </summary>
        public virtual void init(NetworkManager manager)
        {
            _mgr = manager;
            reset();
        }

        public virtual void reset()
        {
            _playerMax = 0;
            _myStationIndex = -1;
            _hostStationIndex = -1;
            _stationCount = 0;
            _isInHostSession = true;
            _stationIndexByIdSort = false;
            _isExistsHost = false;
            _localHostStIndex = -1;
            for (int i = 0; i < _stationInfos.Length; ++i) {
                _stationInfos[i].clear();
            }
            _fixedStationsPreJoint.Clear();
            _fixedAllStations.Clear();
        }

        /// <summary>
        /// Copies the station data of another transport state, so a new phase can continue without
        /// rebuilding it. The dictionaries are cleared first, so keys missing from src do not
        /// survive. The callbacks, the manager and the nested FSM are not copied.
        /// </summary>
        public void copyFrom(AbstractTransportState src)
        {
            for (int i = 0; i < _stationInfos.Length; ++i) {
                _stationInfos[i] = src._stationInfos[i];
            }
            _fixedStationsPreJoint.Clear();
            foreach (var pair in src._fixedStationsPreJoint) {
                _fixedStationsPreJoint[pair.Key] = pair.Value;
            }
            _fixedAllStations.Clear();
            foreach (var pair in src._fixedAllStations) {
                _fixedAllStations[pair.Key] = pair.Value;
            }
            _playerMax = src._playerMax;
            _myStationIndex = src._myStationIndex;
            _hostStationIndex = src._hostStationIndex;
            _localHostStIndex = src._localHostStIndex;
            _stationCount = src._stationCount;
            _isInHostSession = src._isInHostSession;
            _stationIndexByIdSort = src._stationIndexByIdSort;
            _isExistsHost = src._isExistsHost;
        }

        /// <summary>
        /// StationInfoを取得
        /// </summary>
        /// <returns>取得したかどうか</returns>
        public bool tryGetStationInfo(ref StationInfo info, int stationIndex)
        {
            if (!_stationInfos.isValidIndex(stationIndex)) {
                return false;
            }
            info = _stationInfos[stationIndex];
            return true;
        }

        public void setPlayerMax(int max)
        {
            _playerMax = max;
        }

        public void fixStationsForJoint()
        {
        }

        public void fixAllStations()
        {
        }

        public void clearFixedStations()
        {
            _fixedStationsPreJoint.Clear();
            _fixedAllStations.Clear();
        }

        public void decideStationIndexByIdSort(bool enable)
        {
        }

        public void setSendCBs(SendCBs onSend)
        {
            _onSend = onSend;
        }

        public void setRecieveCBs(RecieveCBs onRecieve)
        {
            _onRecieve = onRecieve;
        }

        /// <summary>
        /// Each time this state is entered, the nested FSM restarts at the subclass's start state,
        /// whatever state it was left in.
        /// </summary>
        public void entry(FsmSystem fsm)
        {
            _fsm.setState(startStateIndex);
        }

        public FsmSystem.ACTION execute(FsmSystem fsm)
        {
            // One outer tick runs one nested step, and the outer FSM always gets END back.
            _fsm.execute();
            return FsmSystem.ACTION.END;
        }

        public void exit(FsmSystem fsm)
        {
            // Leaving the phase drops all station data. Anything needed later must be taken out
            // with copyFrom before the state is exited.
            reset();
        }

        protected abstract int startStateIndex { get; }
        protected abstract int endStateIndex { get; }

        /// <summary>状態を切断に設定</summary>
        protected void setMgrStateDisconnect()
        {
            // The manager is marked first, then the nested FSM moves to its end state. The second
            // step runs even when no manager is set.
            if (_mgr != null) {
                _mgr.setStateDisconnect();
            }
            _fsm.setState(endStateIndex);
        }

        /// <summary>エラーチェック<param>
        protected virtual bool checkError(PiaPlugin.Result result, string errMsg)
        {
            // Without a manager, errors cannot be reported, so the result is treated as no error
            // and the nested FSM keeps running.
            if (_mgr == null) {
                // すでにNetworkManagerは削除されているから何もできない
                return false;
            }
            // Error detection is left to the manager. On an error, this phase goes to its end
            // state and the caller gets true so it can stop its own step.
            if (_mgr.checkError(result, errMsg)) {
                _fsm.setState(endStateIndex);
                return true;
            }
            return false;
        }

        /// <summary>エラーチェック<param>
        protected virtual bool checkError(ERROR_TYPE errType, string errMsg)
        {
            if (_mgr == null) {
                // すでにNetworkManagerは削除されているから何もできない
                return false;
            }
            if (_mgr.checkError(errType, errMsg)) {
                _fsm.setState(endStateIndex);
                return true;
            }
            return false;
        }

        /// <summary>ステーション情報を更新<param>
        protected void updateStationInfos()
        {
            // Every derived value is cleared first, so a member who has left leaves no stale host,
            // self or enabled flag behind.
            for (int i = 0; i < _stationInfos.Length; ++i) {
                _stationInfos[i].isEnable = false;
            }
            _isExistsHost = false;
            _isInHostSession = true;
            _hostStationIndex = -1;
            _myStationIndex = -1;
            // reset station count and host-lobby station index so they are re-derived here.
            _localHostStIndex = -1;
            _stationCount = 0;
            var members = SingletonBaseWithGameObject<NetworkManager>.getInstance().orderedMembers();
            // Walks six lobby slots in the manager's member order. The slot number becomes the
            // station index used by all station arrays.
            for (int i = 0; i < 6; ++i) {
                var member = members[i];
                if (member != null) {
                    // The lobby owner becomes the host. If the owner is also in the host lobby, it
                    // is recorded as the local host too.
                    if (member.IsOwner) {
                        _hostStationIndex = i;
                        _isExistsHost = true;
                        if (member.IsInHostLobby) {
                            _localHostStIndex = i;
                        }
                    }
                    if (member.IsMe) {
                        _myStationIndex = i;
                    }

                    if (_stationInfos.isValidIndex(i)) {
                        // Only the local player and connected members get RTT data and count
                        // toward stationCount. Any other member can still be the host.
                        if (member.IsMe || member.IsConnection) {
                            int rtt = member._steamPing._currentRTT;
                            // maxRtt is a running maximum kept across updates. Only
                            // clearStationInfosMaxRtt lowers it.
                            if (_stationInfos[i].maxRtt < rtt) {
                                _stationInfos[i].maxRtt = rtt;
                            }
                            _stationInfos[i].nowRtt = rtt;
                            _stationInfos[i].isEnable = true;
                            _stationInfos[i].isPreJointFixed = member.IsInHostLobby;
                            _stationCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the running maximum so the next updateStationInfos starts it again from the
        /// current RTTs.
        /// </summary>
        protected void clearStationInfosMaxRtt()
        {
            for (int i = 0; i < _stationInfos.Length; ++i) {
                _stationInfos[i].maxRtt = 0;
            }
        }
    }

    /// <summary>
    /// ルーム作成のセッティング
    /// </summary>
    private class CreateSessionSetting
    {
        /// <summary>
        /// Settings kept together for lobby creation. createLobbyAsync reads the player max from
        /// the room game info.
        /// </summary>
        private RoomGameInfo _roomGameInfo;
        public RoomGameInfo getRoomGameInfo { get { return _roomGameInfo; } }
        private GAME_MODE _gameMode;
        public GAME_MODE getGameMode { get { return _gameMode; } }
        private RandomMatchSettings _randomMatchSettings;
        public RandomMatchSettings getRandomMatchSettings { get { return _randomMatchSettings; } }
        
        public void clear()
        {
        }
        public void setRoomGameInfo(RoomGameInfo roomGameInfo)
        {
            _roomGameInfo = roomGameInfo;
        }
        public void setGameMode(GAME_MODE gameMode)
        {
            _gameMode = gameMode;
        }
        public void setRandomMatchSettings(RandomMatchSettings randomMatchSettings)
        {
            _randomMatchSettings = randomMatchSettings;
        }
    }
    
    /// <summary>
    /// SteamworksNetworkのMatchmakingからRoom機能を取り出したクラス
    /// </summary>
    private partial class SteamworksNetwork
    {
        /// <summary>
        /// Lobby metadata keys and values. Room info is stored under ROOM_GAME_INFO_KEY as a base64
        /// string.
        /// </summary>
        public const int LOBBY_MAX = 8;

        private const string FUSE_PING = "FusePing";
        private const string FUSE_PONG = "FusePong";

        private const string ROOM_GAME_INFO_KEY = "RoomGameInfo";
        private const string ROOM_ID_KEY = "RoomID";
        private const string LOBBY_OWNER_ID = "LobbyOwnerId";
        private const string LOBBY_TYPE_KEY = "LobbyTypeKey";
        // レガンド
        private const string LOBBY_TYPE_STD_LEAGUE = "LobbyTypeStdLeague";
        private const string LOBBY_TYPE_GP_LEAGUE = "LobbyTypeGpLeague";
        // スチーム
        private const string LOBBY_TYPE_STD_PUBLIC = "LobbyTypeStdPublicValue";
        private const string LOBBY_TYPE_STD_ROOM_NUMBER = "LobbyTypeStdRoomNumberValue";
        private const string LOBBY_TYPE_STD_ONLY_FRIEND = "LobbyTypeStdOnlyFriendValue";
        // ゲームパッド
        private const string LOBBY_TYPE_GP_PUBLIC = "LobbyTypeGpPublicValue";
        private const string LOBBY_TYPE_GP_FRIEND = "LobbyTypeGpFriendValue";
        private const string LOBBY_TYPE_GP_NUMBER = "LobbyTypeGpNumberValue";
        private const string LOBBY_VERSION_NUMBER_KEY = "FuseDebugLobbyNumberKey";
        private const string GAME_MODE_KEY = "GameMode";
        private const string JOINT_LOBBY_KEY = "JointLobbyKey";
        private const string JOINT_LOBBY_VALUE = "JointLobbyValue";
        private const string JOINT_MAP_ID_KEY = "JointMapIdKey";
        
        private const string LOBBY_VERSION_NUMBER = "1.0.0";

        /// <summary>
        /// Seconds between ping rounds. _nextPing holds the time of the next round.
        /// </summary>
        private const float FUSE_PING_INTERVAL = 3.0f;

        private bool _init = false;

        /// <summary>
        /// The lobby currently joined. Nil means no lobby, and most methods do nothing in that
        /// case.
        /// </summary>
        private CSteamID _lobbyId = CSteamID.Nil;
        private CSteamID _oldLobbyId = CSteamID.Nil;

        private bool _jointMatch = false;
        private bool _friendSearchMode = false;
        private int _friendSearchLobbyCount = 0;
        private int _friendSearchLoopCount = 0;
        private int _friendSearchLoopMaxCount = 0;
        /// <summary>
        /// Lists for friend lobby searches. getFriendRoomGameInfo indexes _friendSearchLobbyIdList
        /// directly.
        /// </summary>
        private List<CSteamID> _friendSearchLobbyIdList = null;
        private List<CSteamID> _friendSearchAllLobbyIdList = null;

        #region コールバック
        // 招待
        protected Callback<LobbyInvite_t> _lobbyInvite = null;
        // ロビーへの入室通知
        protected Callback<LobbyEnter_t> _lobbyEnter = null;
        // ロビーのデータが更新されたときの通知
        protected Callback<LobbyDataUpdate_t> _lobbyDataUpdate = null;
        // ロビーの状態が変更されたときの通知
        protected Callback<LobbyChatUpdate_t> _lobbyChatUpdate = null;
        // P2P通信リクエスト通知をもらう
        protected Callback<P2PSessionRequest_t> _p2PSessionRequest = null;
        // P2P通信接続失敗通知
        protected Callback<P2PSessionConnectFail_t> _p2PSessionConnectFail = null;
        #endregion

        #region ロビー作成
        /// <summary>
        /// The most recent settings given to createLobbyAsync. They stay in place until the next
        /// call replaces them.
        /// </summary>
        CreateSessionSetting _setting = null;
        CallResult<LobbyEnter_t> _onLobbyEnterCallResult;   //Lobbyへの入室の通知を受ける処理
        CallResult<LobbyMatchList_t> _onLobbyMatchListCallResult;   //Lobbyの検索完了通知を受ける処理
        CallResult<LobbyCreated_t> _onLobbyCreatedCallResult;   // ロビー作成完了の通知を受ける
        /// <summary>
        /// Handles of pending Steam API calls. Each is bound to a CallResult so its result handler
        /// runs when Steam completes it.
        /// </summary>
        SteamAPICall_t _lobbyHandle;    // ロビー作成ハンドル
        SteamAPICall_t _joinLobbyHandle;    // ロビー参加ハンドル
        AsyncState _createLobbyAsyncState;
        AsyncState _lobbyDataRequestAsyncState;
        AsyncState _updateRoomInfoAsyncState;
        AsyncState _requestLobbyListAsyncState;
        AsyncState _lobbyJoinAsyncState;

        int _lobbyListCount = 0;
        #endregion

        private float _nextPing = 0.0f;


        #region Initialize

        /// <summary>
        /// Runs its body only once. Callbacks and call results are registered and the fields hold
        /// them, and every AsyncState gets a fresh Result. Later calls do not reset any state.
        /// </summary>
        public void init()
        {
            if (!_init) {
                _lobbyInvite = Callback<LobbyInvite_t>.Create(onLobbyInvite);
                _lobbyEnter = Callback<LobbyEnter_t>.Create(onLobbyEnter);
                _lobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create(onLobbyDataUpdate);
                _lobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(onLobbyChatUpdate);

                _onLobbyEnterCallResult = CallResult<LobbyEnter_t>.Create(onLobbyEnterResult);
                _onLobbyMatchListCallResult = CallResult<LobbyMatchList_t>.Create(onLobbyMatchListResult);
                _onLobbyCreatedCallResult = CallResult<LobbyCreated_t>.Create(onLobbyCreatedResult);

                _init = true;

                _lobbyId = CSteamID.Nil;
                _oldLobbyId = CSteamID.Nil;
                _jointMatch = false;
                _friendSearchMode = false;
                _friendSearchLobbyCount = 0;
                _friendSearchLoopCount = 0;
                _friendSearchLoopMaxCount = 0;

                _friendSearchLobbyIdList = new List<CSteamID>();
                _friendSearchAllLobbyIdList = new List<CSteamID>();

                _createLobbyAsyncState = new AsyncState();
                _createLobbyAsyncState.result = new Result();

                _lobbyDataRequestAsyncState = new AsyncState();
                _lobbyDataRequestAsyncState.result = new Result();

                _updateRoomInfoAsyncState = new AsyncState();
                _updateRoomInfoAsyncState.result = new Result();

                _requestLobbyListAsyncState = new AsyncState();
                _requestLobbyListAsyncState.result = new Result();

                _lobbyJoinAsyncState = new AsyncState();
                _lobbyJoinAsyncState.result = new Result();
                
                _lobbyListCount = 0;
                _nextPing = 0.0f;

                // P2P通信リクエストを受け取る
                _p2PSessionRequest = Callback<P2PSessionRequest_t>.Create(OnP2PSessionRequest);
                _p2PSessionConnectFail = Callback<P2PSessionConnectFail_t>.Create(OnP2PSessionConnectFail);

            }
        }
        #endregion // Initialize
        
        #region SteamworksNetworkのメイン更新
        /// <summary>
        /// SteamworksNetworkのメイン更新
        /// </summary>
        public void steamworksNetworkUpdate()
        {
            // Does nothing outside a lobby. Inside a lobby the order is the member table, then
            // incoming packets, then pings.
            if (_lobbyId == CSteamID.Nil) {
                return;
            }
            
            //ロビーの情報を更新
            SingletonBaseWithGameObject<NetworkManager>.getInstance().updateAndAdvertiseMemberIdTable();

            updateReadPacket();
            //各ステーションのping値を計測
            updatePing();
        }
        #endregion // SteamworksNetworkのメイン更新

        #region Finalize

        /// <summary>
        /// Closes the P2P session with every member Steam lists for the lobby, then leaves it. Any
        /// previous lobby is left as well, and both IDs go back to Nil.
        /// </summary>
        public void finalize()
        {
            if (_lobbyId != CSteamID.Nil) {
                // PingPongを止める
                int memberCount = getLobbyMemberCount();
                for (int i = 0; i < memberCount; ++i) {
                    CSteamID targetId = getLobbyMemberByIndex(i);
                    if (targetId != CSteamID.Nil) {
                        SteamNetworking.CloseP2PSessionWithUser(targetId);
                    }
                }

                // ロビーを離れます
                SteamMatchmaking.LeaveLobby(_lobbyId);
                _lobbyId = CSteamID.Nil;
            }

            // 以前いたロビーも一応抜けておく
            if (_oldLobbyId != CSteamID.Nil) {
                SteamMatchmaking.LeaveLobby(_oldLobbyId);
                _oldLobbyId = CSteamID.Nil;
            }
        }

        #endregion // Finalize

        #region 机上ロビー作成

        /// <summary>
        /// If the connection check fails, its result is returned and no lobby is requested.
        /// Otherwise Steam gets a public lobby request sized to the room's playerMax, and the state
        /// is marked incomplete until onLobbyCreatedResult handles the reply.
        /// </summary>
        public Result createLobbyAsync(CreateSessionSetting setting, bool jointMatch = false)
        {
            if (!checkNetworkConnect(ref _createLobbyAsyncState)) {
                // 切断中
                return _createLobbyAsyncState.result;
            }
            

            _setting = setting;
            _jointMatch = jointMatch;
            _lobbyHandle = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, _setting.getRoomGameInfo.playerMax);
            // Binding the handle is what routes Steam's LobbyCreated_t reply to
            // onLobbyCreatedResult.
            _onLobbyCreatedCallResult.Set(_lobbyHandle);
            _createLobbyAsyncState.isCompleted = false;

            //プレイヤーの最大数を取得
            RuleDef.getRuleInfo(RuleDef.RULE_TYPE.PLAYER_MAX);
            // Clears the member ID table so members of any earlier lobby are not carried into the
            // new one.
            SingletonBaseWithGameObject<NetworkManager>.getInstance().clearMemberIdTable();

            return _createLobbyAsyncState.result;
        }

        public AsyncState getCreateSessionAsyncState()
        {
            return _createLobbyAsyncState;
        }

        #endregion // 机上ロビー作成

        #region ロビーデータ
        /// <summary>
        /// A request is sent only while in a lobby. Otherwise the current result is returned and
        /// isCompleted keeps its earlier value.
        /// </summary>
        public Result lobbyDataRequestAsync()
        {
            if (!checkNetworkConnect(ref _lobbyDataRequestAsyncState)) {
                return _lobbyDataRequestAsyncState.result;// 切断中
            }

            if (_lobbyId != CSteamID.Nil) {
                SteamMatchmaking.RequestLobbyData(_lobbyId);
                _lobbyDataRequestAsyncState.isCompleted = false;
            }
            return _lobbyDataRequestAsyncState.result;
        }

        /// <summary>
        /// AsyncStateの取得
        /// </summary>
        public AsyncState getLobbyDataRequestAsyncState()
        {
            return _lobbyDataRequestAsyncState;
        }
        #endregion // ロビーデータ

        #region ルーム情報更新

        /// <summary>
        /// 非同期だよ
        /// </summary>
        public Result updateRoomInfoAsync(RoomGameInfo roomInfo)
        {
            // 現在のロビーにルーム作成に必要なデータ
            byte[] roomData = new byte[ROOM_DATA_MAX];
            roomInfo.serializeAppData(ref roomData);
            string encodeRoomInfo = Convert.ToBase64String(roomData);
            SteamMatchmaking.SetLobbyData(_lobbyId, ROOM_GAME_INFO_KEY, encodeRoomInfo);
            // ロビー情報からデータを更新
            return lobbyDataRequestAsync();
        }

        /// <summary>
        /// AsyncStateの取得
        /// </summary>
        public AsyncState getUpdateRoomInfoAsyncState()
        {
            return getLobbyDataRequestAsyncState();
        }

        /// <summary>
        /// 非同期取得
        /// ロビーに関するロビー情報を取得
        /// </summary>
        public byte[] getRoomGameInfo()
        {
            // Returns null when not in a lobby or when the key is empty. Steam gives an empty
            // string for a missing key.
            byte[] ret = null;
            if (_lobbyId != CSteamID.Nil) {
                string tmp = SteamMatchmaking.GetLobbyData(_lobbyId, ROOM_GAME_INFO_KEY).ToString();
                if (!string.IsNullOrEmpty(tmp)) {
                    ret = Convert.FromBase64String(tmp);
                }
            }
            return ret;
        }

        /// <summary>
        /// 非同期取得
        /// ロビーに関するロビー情報を取得
        /// </summary>
        public byte[] getFriendRoomGameInfo(int index)
        {
            byte[] ret = null;
            // index must be within _friendSearchLobbyIdList. Otherwise the List indexer throws
            // ArgumentOutOfRangeException.
            string tmp = SteamMatchmaking.GetLobbyData(_friendSearchLobbyIdList[index], ROOM_GAME_INFO_KEY).ToString();
            if (!string.IsNullOrEmpty(tmp)) {
                ret = Convert.FromBase64String(tmp);
            }
            return ret;
        }
        #endregion // ルーム情報更新

    }
}
