/*
 * Runs lockstep data exchange among up to eight stations: after start, the application sets its
 * data units each frame with setData, calls step, sends each entry of packetToSend to that
 * station, passes incoming packets to receivePacket, and reads every station's units with getData
 * once hasData is true. In the Waiting state, negotiation packets share each station's preferred
 * delay and data unit bitmap until every station in the session bitmap is ready. startSyncing then
 * fixes a shared frame layout and a 32-frame ring buffer. Data packets carry the frames a peer has
 * not acknowledged, and a frame can be read once its present-station bitmap equals the session
 * bitmap. step and receivePacket share all state under _lock; an End packet, a timeout or a new
 * session id stops the session.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;

public class Synchronizer
{
    /// <summary>
    /// step returns the code of whichever per-state handler ran. It returns INVALID_STATE when the
    /// session is not running or when a timeout stopped it during that call.
    /// </summary>
    public enum Result
    {
        OK = 0,

        // error code: NEGATIVE int value
        BAD_PARAM                = -1000,
        NOT_IMPLEMENTED          = -999,
        INVALID_STATE            = -998,
        /// <summary>
        /// Returned by step while the frame at frameNumber is missing or incomplete. Also returned
        /// by each Ending step while End packets are still being repeated.
        /// </summary>
        DATA_IS_NOT_ARRIVED_YET  = -997,
        DATA_IS_NOT_SET          = -996,
        DATA_IS_ALREADY_SET      = -995,
        UNAVAILABLE_DATA         = -994,
        NO_DATA                  = -993,
    };

    /// <summary>
    /// Ended has the same value 0 as NotSynchronized, so both names test the same state. EndedAlone
    /// is entered when a synchronized frame no longer lists this station as active, and step keeps
    /// reading frames in it.
    /// </summary>
    public enum State
    {
        NotSynchronized = 0,
        Ended = NotSynchronized,
        Waiting,
        Starting,
        Synchronized,
        Ending,
        EndedAlone
    };

    /// <summary>
    /// lastEndReason reports this value. End comes from end(), EndAlone from endAlone(),
    /// OtherStation from a received End packet, and NewSession from a data-phase negotiation packet
    /// with another session id. Timeout is set only when no reason was recorded before.
    /// </summary>
    public enum EndReason
    {
        Nothing = 0,
        End,
        OtherStation,
        Timeout,
        EndAlone,
        NewSession
    };

    /// <summary>
    /// Pairs a struct value with its data unit id for setData&lt;T&gt;. The byte count comes from
    /// Marshal.SizeOf of T, so SetDataSize has no effect.
    /// </summary>
    public struct SetDataArg<T> where T : struct
    {
        T data;
        int dataId;

        public void SetData(T _data)
        {
            data = _data;
        }

        public void SetDataId(int _dataId)
        {
            dataId = _dataId;
        }

        public void SetDataSize(int size)
        {
            // don't care
        }

        public T GetData()
        {
            return data;
        }

        public int GetDataId()
        {
            return dataId;
        }
    }

    /// <summary>
    /// Station bitmaps travel as ushort and frame bitmaps as uint. MAX_DELAY_SUPPORTED is the ring
    /// size, and MAX_PACKET_SIZE also sizes the decompression buffer. END_PACKET_FRAME is how many
    /// extra steps Ending repeats End packets.
    /// </summary>
    public const int MAX_STATION_COUNT = 8;
    public const int MAX_DATA_UNIT_COUNT = 16;
    public const int MAX_PACKET_SIZE = 1300;
    public const int MIN_PACKET_SIZE = 512;
    public const int END_PACKET_FRAME = 20;
    public const int MAX_DELAY_SUPPORTED = 32;

    const int END_REQUEST = -1;

    /// <summary>
    /// Wire sizes in bytes. A station entry is a delay byte plus a unit bitmap (3). The negotiation
    /// header is tag, readied bitmap, station bitmap and session id (9). Each frame starts with its
    /// present and active bitmaps (4). The data header is tag, delay, frame count,
    /// acknowledged-frame bitmap and carried-frame bitmap (14).
    /// </summary>
    const int STATION_INFO_HEADER_SIZE = sizeof(byte) + sizeof(ushort);
    const int NEGOTIATION_HEADER_SIZE = sizeof(byte) + sizeof(ushort) + sizeof(ushort) + sizeof(uint);
    const int DATA_FRAME_HEADER_SIZE = sizeof(UInt16) + sizeof(UInt16);
    const int DATA_HEADER_SIZE = sizeof(byte) + sizeof(byte) + sizeof(Int32) + sizeof(uint) + sizeof(uint);

    /// <summary>
    /// Byte size of each data unit, indexed by data id. Frame layouts are computed from this array
    /// locally and never sent, so stations decode each other's frames correctly only with identical
    /// arrays.
    /// </summary>
    int[] _dataUnitSize;
    int _maxDelay;
    int _timeoutFrameForConnect;
    int _timeoutFrameForConnected;
    int _sendPeriod;

    uint _sessionId;

    State _state;
    StationInfo[] _stationInfo = new StationInfo[MAX_STATION_COUNT];

    bool _dataPacketSent = false;
    EndReason _endReason = EndReason.Nothing;
    int _endPacketCounter = 0;
    int _myStationId;
    /// <summary>
    /// The stations that make up the session, as passed to start. A frame counts as complete only
    /// when its stationIdBitmap equals this value.
    /// </summary>
    int _stationIdBitmap;
    int _currentDelay;
    int _requestedDelay;
    /// <summary>
    /// _frameNumber is the absolute frame the application reads. _writeFrameNumber is the next
    /// frame local data goes into, and their difference is forwardFrames.
    /// </summary>
    int _frameNumber;
    int _writeFrameNumber;
    /// <summary>
    /// _dataIdBitmap holds the units this station declared. _setDataIdBitmap marks the units given
    /// through setData since the last local frame was written.
    /// </summary>
    int _dataIdBitmap;
    int _sendCount;

    DataFrame _currentDataFrame = null;
    /// <summary>
    /// _receivedStationIdBitmap collects stations heard of through negotiation.
    /// _readiedStationIdBitmap collects stations known to hold the full station list; stepWaiting
    /// starts syncing when it equals the session bitmap.
    /// </summary>
    int _receivedStationIdBitmap;
    int _readiedStationIdBitmap;
    /// <summary>
    /// Starts as the session bitmap and can only lose bits, because it is ANDed with each
    /// synchronized frame's active bitmap.
    /// </summary>
    int _activeStationIdBitmap;
    /// <summary>
    /// Byte offset of each station's data unit inside a frame's data. Units are packed in ascending
    /// id order within a station's block, and blocks are in ascending station order.
    /// </summary>
    int[,] _dataOffset = new int[MAX_STATION_COUNT, MAX_DATA_UNIT_COUNT];
    int[] _stationDataSize = new int[MAX_STATION_COUNT];
    int _dataLength;
    /// <summary>
    /// Staging buffer for this station's declared units only, packed by _myDataOffset in the same
    /// order as its block inside a frame.
    /// </summary>
    byte[] _setData;
    int _setDataIdBitmap;
    int[] _myDataOffset = new int[MAX_DATA_UNIT_COUNT];
    /// <summary>
    /// Ring of frameBufferSize frames. _frameBufferOffset counts every frame appended, so it is the
    /// absolute number of the next one. _frameBufferWrite is the slot that next frame will use, so
    /// it equals that count modulo the ring size.
    /// </summary>
    DataFrame[] _frameBuffer;
    int _frameBufferOffset;
    int _frameBufferWrite;
    /// <summary>
    /// One outgoing packet per destination station, filled during step. Negotiation and End packets
    /// put the same array in every slot.
    /// </summary>
    byte[][] _packetToSend = new byte[MAX_DATA_UNIT_COUNT][];

    string _consoleSyncText;

    /// <summary>
    /// Serializes receivePacket with step. The other public methods do not take this lock.
    /// </summary>
    object _lock = new object();

    /// <summary>
    /// True when the last advance point was skipped because fewer than delay frames were written
    /// ahead of the read frame.
    /// </summary>
    public bool isNoDataFrame { get; private set; }

    /// <summary>
    /// Copies the unit sizes, so later changes to the caller's array do not alter layouts. Both
    /// timeouts start from timeoutFrame, and sendPeriod is raised to at least 1. The packet limit
    /// set here for each station survives start, which does not reset it.
    /// </summary>
    public Synchronizer(int[] dataUnitSize, int maxDelay, int timeoutFrame, int sendPeriod = 1)
    {
        _dataUnitSize = (int[])dataUnitSize.Clone();
        _maxDelay = maxDelay;
        _timeoutFrameForConnect = timeoutFrame;
        _timeoutFrameForConnected = timeoutFrame;
        _sendPeriod = Math.Max(1, sendPeriod);
        _state = State.NotSynchronized;
        compression = false;

        for (int i = 0; i < MAX_STATION_COUNT; i++)
        {
            _stationInfo[i].maxPacketSize = MAX_PACKET_SIZE;
        }
    }

    /// <summary>
    /// The requested delay after start. After that, the largest preferred delay among negotiated
    /// stations, recomputed on every synchronized step.
    /// </summary>
    public int delay
    {
        get { return _currentDelay; }
    }

    public int maxDelay
    {
        get { return _maxDelay; }
    }

    public int timeoutFrame
    {
        get { return _timeoutFrameForConnected; }
    }

    public int timeoutFrameForConnect
    {
        get { return _timeoutFrameForConnect; }
        set { _timeoutFrameForConnect = value; }
    }

    public int timeoutFrameForConnected
    {
        get { return _timeoutFrameForConnected; }
        set { _timeoutFrameForConnected = value; }
    }

    public State state
    {
        get { return _state; }
    }

    public EndReason lastEndReason
    {
        get { return _endReason; }
    }

    public bool compression { get; set; }

    public byte[][] packetToSend
    {
        get { return _packetToSend; }
    }

    public int sendPeriod
    {
        get { return _sendPeriod; }
        set { _sendPeriod = Math.Max(1, value); }
    }

    // frame number of the data for the application to use: sender should send the data with this frame number
    public int frameNumber
    {
        // Reads 0 before synchronization and after the session stops, so only the reading states
        // expose the real read frame.
        get
        {
            switch (state)
            {
                case State.Synchronized:
                case State.Ending:
                case State.EndedAlone:
                    return _frameNumber;

                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Becomes true when stepSynchronized reads its first complete frame, and start clears it.
    /// getData and checkEntry depend on that frame.
    /// </summary>
    public bool hasData
    {
        get { return _currentDataFrame != null; }
    }

    /// <summary>
    /// True after endAlone (Ending with reason EndAlone), or once this station has dropped out of
    /// the active set. In both cases it keeps writing frames without needing data from the
    /// application.
    /// </summary>
    private bool isEndingAlone()
    {
        switch (_state)
        {
            case State.EndedAlone:
                return true;
            
            case State.Ending:
                return _endReason == EndReason.EndAlone;

            default:
                return false;
        }
    }

    /// <summary>
    /// Stops the state machine only. step then returns INVALID_STATE and packets are dropped, while
    /// buffers and the session id stay until the next start.
    /// </summary>
    public void reset()
    {
        _state = State.NotSynchronized;
    }

    /// <summary>
    /// Prepares a new session in Waiting. Local units are packed in ascending id order: with
    /// dataIdBitmap 0b101 and sizes {4, 8, 2}, unit 0 gets offset 0, unit 1 gets -1 and unit 2 gets
    /// offset 4, for a 6-byte staging buffer.
    /// </summary>
    public Result start(int stationIdBitmap, int stationId, int dataIdBitmap, int delay)
    {
        Console.WriteLine("syncStart stations=0x{0} myId={1} dataId=0x{2} delay={3}", stationIdBitmap.ToString("x"), stationId, dataIdBitmap.ToString("x"), delay);

        _myStationId = stationId;
        _stationIdBitmap = stationIdBitmap;
        _activeStationIdBitmap = stationIdBitmap;
        _dataIdBitmap = dataIdBitmap;
        _currentDelay = delay;
        _requestedDelay = delay;

        int myDataLength = 0;
        for (int i = 0; i < MAX_DATA_UNIT_COUNT; i++)
        {
            if ((dataIdBitmap & (1 << i)) != 0)
            {
                _myDataOffset[i] = myDataLength;
                myDataLength += _dataUnitSize[i];
            }
            else
            {
                _myDataOffset[i] = -1;
            }
        }
        _setData = new byte[myDataLength];

        _state = State.Waiting;

        _dataPacketSent = false;
        _endReason = EndReason.Nothing;
        _endPacketCounter = 0;
        _writeFrameNumber = 0;
        _currentDataFrame = null;
        _setDataIdBitmap = 0;
        _receivedStationIdBitmap = 0;
        _readiedStationIdBitmap = 0;
        _setDataIdBitmap = 0;
        _sendCount = 0;
        isNoDataFrame = false;

        for (int i = 0; i < MAX_DATA_UNIT_COUNT; i++)
        {
            _packetToSend[i] = null;
        }

        // initializeStationInfo must follow the assignments above, since it copies the station id,
        // delay and unit bitmap into this station's entry. The session id is not cleared first, so
        // the lowest station increments its previous value.
        initializeStationInfo();
        initializeSessionId();

        return Result.OK;
    }

    /// <summary>
    /// From Waiting, Starting or Synchronized, moves to Ending, where step broadcasts End packets
    /// for END_PACKET_FRAME more steps before stopping. States that are already ending or stopped
    /// return OK unchanged.
    /// </summary>
    public Result end()
    {
        Console.WriteLine("syncEnd");

        switch (state)
        {
            case State.NotSynchronized:
            case State.Ending:
            case State.EndedAlone:
                return Result.OK;

            case State.Waiting:
            case State.Starting:
            case State.Synchronized:
                _state = State.Ending;
                _endReason = EndReason.End;
                _endPacketCounter = END_PACKET_FRAME;
                return Result.OK;

            default:
                return Result.INVALID_STATE;
        }
    }

    /// <summary>
    /// From Starting or Synchronized, becomes Ending with reason EndAlone, so step keeps running
    /// stepSynchronized and writes local frames even without new data. From Waiting it calls end(),
    /// which replaces the reason with End.
    /// </summary>
    public Result endAlone()
    {
        _endReason = EndReason.EndAlone;

        switch (state)
        {
            case State.Waiting:
                return end();

            case State.Starting:
            case State.Synchronized:
                _state = State.Ending;
                return Result.OK;

            case State.Ending:
            case State.EndedAlone:
                return Result.OK;

            default:
                return Result.INVALID_STATE;
        }
    }

    /// <returns>array that is received data using copy of original data on buffer / if data is not found, return null.</returns>
    public byte[] getData(int stationId, int dataId)
    {
        // Returns null when no frame has been read yet, when the station is not active in that
        // frame, or when it did not announce that unit in negotiation.
        if (!isDataAvailable(stationId, dataId))
        {
            return null;
        }

        // startSyncing fixed the offset from the negotiated unit bitmaps, and the length comes
        // from the shared unit sizes. The result is a fresh copy.
        int offset = _dataOffset[stationId, dataId];
        int length = _dataUnitSize[dataId];
        byte[] result = new byte[length];
        Array.Copy(_currentDataFrame.data, offset, result, 0, length);
        return result;
    }
    
    /// <summary>
    /// Checks both ids, copies the unit, then marshals a T from the start of the copy. NO_DATA
    /// covers every case where getData returns null.
    /// </summary>
    public Result getData<T>(ref T result, int stationId, int dataId) where T: struct
    {
        if (stationId < 0 || stationId >= MAX_STATION_COUNT || dataId < 0 || dataId >= MAX_DATA_UNIT_COUNT)
        {
            return Result.BAD_PARAM;
        }

        byte[] buffer = getData(stationId, dataId);
        if (buffer == null)
        {
            return Result.NO_DATA;
        }

        // Pinning keeps the array in place while PtrToStructure reads through its address. The
        // finally block frees the handle even when marshaling throws.
        GCHandle pinnedPacket = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            IntPtr pinnedData = pinnedPacket.AddrOfPinnedObject();
            result = (T)Marshal.PtrToStructure(pinnedData, typeof(T));
            return Result.OK;
        }
        finally
        {
            pinnedPacket.Free();
        }
    }

    /// <summary>
    /// Tests the current frame's active bitmap, so a station that dropped out reads as absent from
    /// that frame on, though it stays in the session bitmap.
    /// </summary>
    public bool checkEntry(int stationId)
    {
        if (_currentDataFrame == null)
        {
            return false;
        }

        // check if stationId's bit is active.
        if ((1 << stationId & _currentDataFrame.activeStationIdBitmap) == 0)
        {
            return false;
        }

        return true;
    }

    private bool isDataAvailable(int stationId, int dataId)
    {
        if (!checkEntry(stationId))
        {
            return false;
        }
        
        // check if station sends data specified by dataId
        if ((1 << dataId & _stationInfo[stationId].dataUnitBitmap) == 0)
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Copies exactly the unit's declared size into the staging buffer. UNAVAILABLE_DATA means
    /// start did not declare the unit. DATA_IS_ALREADY_SET means it was given since the last local
    /// frame write, which clears the set bits. step writes the frame only once every declared unit
    /// is set.
    /// </summary>
    public Result setData(int dataId, byte[] data)
    {
        int offset = _myDataOffset[dataId];
        if (offset < 0)
        {
            return Result.UNAVAILABLE_DATA;
        }

        if (!needsSetData(dataId))
        {
            return Result.DATA_IS_ALREADY_SET;
        }

        Array.Copy(data, 0, _setData, offset, _dataUnitSize[dataId]);
        _setDataIdBitmap |= (1 << dataId);
        return Result.OK;
    }
    
    /// <summary>
    /// Marshals the struct into unmanaged memory, copies Marshal.SizeOf(T) bytes back into an
    /// array, and passes that array to setData, which copies the unit's declared size from its
    /// start.
    /// </summary>
    public Result setData<T>(SetDataArg<T> data) where T: struct
    {
        int size = Marshal.SizeOf(typeof(T));
        IntPtr tMem = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(data.GetData(), tMem, false);
        byte[] result = new byte[size];
        Marshal.Copy(tMem, result, 0, size);
        Marshal.FreeHGlobal(tMem);

        return setData(data.GetDataId(), result);
    }
    
    /// <summary>
    /// Packets are dropped while stopped, when they come from this station, or when the sender is
    /// outside the session. In EndedAlone, every packet except End is dropped.
    /// </summary>
    public void receivePacket(int stationId, byte[] packet)
    {
        lock (_lock)
        {
            if (_state == State.NotSynchronized)
            {
                return;
            }

            // ignore own data.
            if (stationId == _myStationId || (((1 << stationId) & _stationIdBitmap) == 0))
            {
                return;
            }

            // End packets are checked before the state dispatch, so they act during negotiation as
            // well as during data exchange.
            if (packet.Length >= 1 && packet[0] == (byte)Tag.End)
            {
                receiveEndPacket(stationId, packet);
                return;
            }

            switch (_state)
            {
                case State.Waiting:
                    receiveNegotiationPacket(stationId, packet);
                    break;

                case State.Starting:
                    receiveDataPacket(stationId, packet);
                    break;

                case State.Synchronized:
                case State.Ending:
                    receiveDataPacket(stationId, packet);
                    break;
            }
        }
    }

    public int getDataSize(int dataId)
    {
        if (dataId < _dataUnitSize.Length)
        {
            return _dataUnitSize[dataId];
        }
        return 0;
    }

    /// <summary>
    /// True while any declared unit lacks data for the next local frame. With declared 0b101 and
    /// set 0b001, ~0b001 &amp; 0b101 = 0b100, so it is true.
    /// </summary>
    public bool needsSetData()
    {
        return (((~_setDataIdBitmap) & _dataIdBitmap) != 0);
    }

    /// <summary>
    /// The same test for one unit. It is false for units this station did not declare.
    /// </summary>
    public bool needsSetData(int dataId)
    {
        int bit = 1 << dataId;
        return ((bit & ~_setDataIdBitmap & _dataIdBitmap) != 0);
    }

    /// <summary>
    /// The unit bitmap that station announced in negotiation. It is only refreshed when negotiation
    /// marks the station valid.
    /// </summary>
    public int getDataIdBitmap(int stationId)
    {
        return _stationInfo[stationId].dataUnitBitmap;
    }

    /// <summary>
    /// Values above maxDelay are rejected, and values of 0 or less return OK without effect. The
    /// new value becomes this station's preferred delay, which feeds the maximum taken each
    /// synchronized step, and it goes out as the delay byte of data packets.
    /// </summary>
    public Result requestToChangeDelay(int newDelay)
    {
        if (newDelay > _maxDelay)
        {
            return Result.BAD_PARAM;
        }
        
        if (newDelay > 0)
        {
            _requestedDelay = newDelay;
            _stationInfo[_myStationId].preferedDelay = (byte)newDelay;
        }

        return Result.OK;
    }

    /// <summary>
    /// Clamps the limit to 512..1300 bytes. When choosing how many frames a data packet to that
    /// station carries, this limit is compared with the uncompressed size.
    /// </summary>
    public void setMaxPacketSize(int stationId, int maxPacketSize)
    {
        if (stationId < 0 || stationId >= MAX_STATION_COUNT)
        {
            return;
        }

        _stationInfo[stationId].maxPacketSize = Math.Max(MIN_PACKET_SIZE, Math.Min(MAX_PACKET_SIZE, maxPacketSize));
    }

    // called every frame
    public Result step()
    {
        Result result;

        // checkIfTimeOut runs first and may stop the session; the switch then reaches default and
        // returns INVALID_STATE. Ending with reason EndAlone keeps exchanging frames instead of
        // sending End packets. The handlers fill packetToSend for the caller to send.
        lock (_lock)
        {
            if (_state == State.NotSynchronized)
            {
                return Result.INVALID_STATE;
            }

            checkIfTimeOut();

            switch (_state)
            {
                case State.Waiting:
                    result = stepWaiting();
                    break;

                case State.Starting:
                    result = stepStarting();
                    break;

                case State.Synchronized:
                    result = stepSynchronized();
                    break;

                case State.Ending:
                    if (_endReason == EndReason.EndAlone)
                    {
                        result = stepSynchronized();
                    }
                    else
                    {
                        result = stepEnding();
                    }
                    break;

                case State.EndedAlone:
                    result = stepSynchronized();
                    break;

                default:
                    return Result.INVALID_STATE;
            }
        }

        if (result == Result.DATA_IS_NOT_SET)
        {
            Console.WriteLine(result.ToString() + " " + _setDataIdBitmap.ToString("x2") + "/" + _dataIdBitmap.ToString("x2"));
        }

        return result;
    }

    /// <summary>
    /// The next step then ends the session by timeout if that station is valid and active. No lock
    /// is taken here.
    /// </summary>
    public void setDisconnected(int stationId)
    {
        if (stationId < 0 || stationId >= MAX_STATION_COUNT)
        {
            return;
        }

        Console.WriteLine("setDisconnected: {0}", stationId);
        _stationInfo[stationId].connected = false;
    }

    /// <summary>
    /// Marks every entry, so the next step times out on the first other valid active station.
    /// checkIfTimeOut skips this station's own entry.
    /// </summary>
    public void forceDisconnect()
    {
        for (int i = 0; i < _stationInfo.Length; i++)
        {
            _stationInfo[i].connected = false;
        }
    }

    /// <summary>
    /// Each step adds one to the silence counter of every other active station. The counter resets
    /// when that station's data is stored, including data relayed through a third station, and when
    /// a negotiation packet lists it. Negotiated stations time out after timeoutFrameForConnected
    /// steps or when disconnected; others after timeoutFrameForConnect. The first timeout stops the
    /// whole session, so the loop breaks.
    /// </summary>
    private void checkIfTimeOut()
    {
        for (int stationId = 0; stationId < MAX_STATION_COUNT; stationId++)
        {
            if (stationId != _myStationId
            && (_activeStationIdBitmap & (1 << stationId)) != 0)
            {
                _stationInfo[stationId].unreceivedCount++;
                if (_stationInfo[stationId].valid)
                {
                    if (_stationInfo[stationId].unreceivedCount >= _timeoutFrameForConnected
                    || !_stationInfo[stationId].connected)
                    {
                        Console.WriteLine("checkIfTimeout: {2} station={0} unrecieved={1} received=0x{3:x} readied=0x{4:x}", stationId, _stationInfo[stationId].unreceivedCount, state, _receivedStationIdBitmap, _readiedStationIdBitmap);
                        terminateByTimeout();
                        break;
                    }
                }
                else if (_stationInfo[stationId].unreceivedCount >= _timeoutFrameForConnect)
                {
                    Console.WriteLine("checkIfTimeout: {2} station={0} unrecieved={1}", stationId, _stationInfo[stationId].unreceivedCount, state);
                    terminateByTimeout();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// An earlier reason such as End is kept. The session stops at once, with no End packets sent.
    /// </summary>
    private void terminateByTimeout()
    {
        if (_endReason == EndReason.Nothing)
        {
            _endReason = EndReason.Timeout;
        }
        
        _state = State.NotSynchronized;
    }

    /// <summary>
    /// Broadcasts the negotiation packet each step until every session station is ready. On the
    /// step the two sets match, syncing starts within the same call.
    /// </summary>
    private Result stepWaiting()
    {
        if (_readiedStationIdBitmap == _stationIdBitmap)
        {
            return startSyncing();
        }

        setSendPacketToAll(buildNegotiationPacket());
        return Result.OK;
    }

    /// <summary>
    /// Fixes the frame layout. Example: stations 0 and 1 with units {0} and {0,1}, and sizes {4,
    /// 2}. Station 0 occupies bytes 0..3, and station 1 occupies bytes 4..9 (unit 0 at 4, unit 1 at
    /// 8), giving 10 bytes per frame. Stations that are not valid get size 0 and no new offsets.
    /// </summary>
    private Result startSyncing()
    {
        Console.WriteLine("syncStarting");
        _consoleSyncText = string.Empty;

        int allDataLength = 0;
        for (int i = 0; i < _stationInfo.Length; i++)
        {
            StationInfo info = _stationInfo[i];
            if (!info.valid)
            {
                _stationDataSize[i] = 0;
                continue;
            }

            int firstOffset = allDataLength;

            for (int j = 0; j < MAX_DATA_UNIT_COUNT; j++)
            {
                _dataOffset[i, j] = allDataLength;

                if ((info.dataUnitBitmap & (1 << j)) != 0)
                {
                    allDataLength += _dataUnitSize[j];
                }
            }

            _stationDataSize[i] = (allDataLength - firstOffset);
        }

        // The starting delay is the largest preferred delay among negotiated stations, with unused
        // slots counting as 1.
        _currentDelay = _stationInfo.Max((StationInfo stationInfo) =>
        {
            if (stationInfo.valid)
            {
                return stationInfo.preferedDelay;
            }
            else
            {
                return 1;
            }
        });

        // The ring, its counters, the active set and the read frame restart here, so frame numbers
        // start at 0 on every station.
        initDataBuffer(allDataLength);

        _activeStationIdBitmap = _stationIdBitmap;
        _frameNumber = 0;
        _state = State.Starting;
        return stepStarting();
    }

    private Result stepStarting()
    {
        // Until local data is first complete, keeps sending negotiation packets, which lets peers
        // still in Waiting finish. _dataPacketSent then latches, so missing data later does not
        // bring them back.
        if (!_dataPacketSent)
        {
            if (needsSetData())
            {
                setSendPacketToAll(buildNegotiationPacket());
                return Result.OK;
            }
            
            _dataPacketSent = true;
        }

        if (!needsSetData())
        {
            setCurrentDataToBuffer();
        }

        buildDataPackets();

        // Synchronized is entered once frame delay-1 is complete locally, and the first read
        // happens in this same call.
        if (isSynced(_currentDelay - 1))
        {
            Console.WriteLine("sync->synchronized");
            _state = State.Synchronized;
            return stepSynchronized();
        }
        
        return Result.OK;
    }

    private Result stepSynchronized()
    {
        // find data frame with frameNumber
        Result returnValue = Result.DATA_IS_NOT_ARRIVED_YET;

        // set the maximum delay of each station(station has some data unit to send)
        _currentDelay = _stationInfo.Max((StationInfo stationInfo) =>
        {
            if (stationInfo.valid)
            {
                return stationInfo.preferedDelay;
            }
            else
            {
                return 1;
            }
        });

        // Local data is written when every unit is set, or always while ending alone, reusing
        // whatever the staging buffer holds. setCurrentDataToBuffer itself refuses to get more
        // than delay frames ahead.
        if (!needsSetData() || isEndingAlone())
        {
            setCurrentDataToBuffer();
        }

        // A frame is read only once all session stations' data is present. Stations already
        // inactive when the frame was appended were pre-marked present, so they do not block it.
        DataFrame dataFrame = findDataFrameFromBuffer(frameNumber);
        if (dataFrame != null && dataFrame.stationIdBitmap == _stationIdBitmap)
        {
            // data is synchronized
            _currentDataFrame = dataFrame;

            // check changes of active station bitmap
            int aliveOne = _activeStationIdBitmap;
            int deadOne = aliveOne ^ _currentDataFrame.activeStationIdBitmap;
            if (deadOne != 0)
            {
                Console.WriteLine("stepSynchronized: station dropped 0x{0:x}", deadOne);
            }

            // The active set only shrinks. If this station itself is dropped, it continues alone
            // in EndedAlone.
            _activeStationIdBitmap &= _currentDataFrame.activeStationIdBitmap;
            returnValue = Result.OK;

            if ((_activeStationIdBitmap & (1 << _myStationId)) == 0)
            {
                _state = State.EndedAlone;
            }

            // The frame advances once per sendPeriod successful reads, and only when delay frames
            // are written ahead. With delay 3, read frame 2 and write frame 5, forwardFrames is 3,
            // so the read moves to 3. With write frame 4 it stays, isNoDataFrame is set, and the
            // same frame is read again.
            _sendCount++;
            if (_sendCount >= _sendPeriod)
            {
                _sendCount = 0;

                isNoDataFrame = (forwardFrames < _currentDelay);
                if (!isNoDataFrame)
                {
                    // advance frame counter
                    _frameNumber++;
                }
            }
        }

        // Data packets are rebuilt every step, whether or not a frame was read, so unacknowledged
        // frames keep being resent.
        buildDataPackets();
        return returnValue;
    }
    
    /// <summary>
    /// Broadcasts a one-byte End packet on every call. Starting from END_PACKET_FRAME (20), that
    /// gives 20 steps returning DATA_IS_NOT_ARRIVED_YET, then a 21st that stops the session and
    /// returns OK.
    /// </summary>
    private Result stepEnding()
    {
        byte[] packet = { (byte)Tag.End };
        setSendPacketToAll(packet);

        if (_endPacketCounter > 0)
        {
            _endPacketCounter--;
            return Result.DATA_IS_NOT_ARRIVED_YET; 
        }
        
        _state = State.NotSynchronized;
        return Result.OK;
    }

    private bool isSynced(int frameNumber)
    {
        DataFrame dataFrame = findDataFrameFromBuffer(frameNumber);
        if (dataFrame != null)
        {
            return dataFrame.stationIdBitmap == _stationIdBitmap;
        }

        return false;
    }
    
    /// <summary>
    /// Allocates fresh frames, so every slot starts with empty bitmaps. A slot reused later gets
    /// both bitmaps reassigned when its frame is appended.
    /// </summary>
    private void initDataBuffer(int dataLength)
    {
        _dataLength = dataLength;

        _frameBuffer = new DataFrame[frameBufferSize];
        for (int i = 0; i < frameBufferSize; i++)
        {
            _frameBuffer[i] = new DataFrame();
            _frameBuffer[i].data = new byte[_dataLength];
        }

        _frameBufferOffset = 0;
        _frameBufferWrite = 0;
    }

    /// <summary>
    /// The ring holds the last frameBufferSize appended frames. With 40 appended, frames 8 through
    /// 39 are found and frame 40 is not present yet.
    /// </summary>
    private bool isDataFrameInBuffer(int frameNumber)
    {
        int end = _frameBufferOffset;
        int begin = Math.Max(0, _frameBufferOffset - frameBufferSize);;
        if (begin <= frameNumber && frameNumber < end)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Maps an absolute frame to its slot. With 40 appended and the write slot at 8, frame 39 maps
    /// to 39-40+8 = 7, and frame 10 maps to -22+32 = 10.
    /// </summary>
    private DataFrame findDataFrameFromBuffer(int frameNumber)
    {
        if (!isDataFrameInBuffer(frameNumber))
        {
            return null;
        }

        int offset = frameNumber - _frameBufferOffset + _frameBufferWrite;
        if (offset < 0)
        {
            offset += frameBufferSize;
        }

        return _frameBuffer[offset];
    }

    /// <summary>
    /// _writeFrameNumber does not pass _frameBufferOffset. It is either the next frame to append,
    /// or a frame that a peer's data already created, whose local block is filled here. Either way
    /// the set bits are cleared, so the application supplies every unit again for the next frame.
    /// </summary>
    private void setCurrentDataToBuffer()
    {
        // Local writes stop once delay frames are buffered ahead of the read frame; this is what
        // holds the input delay.
        if (forwardFrames >= _currentDelay)
        {
            return;
        }

        if (addNewDataFrameToBufferIfPossible(_writeFrameNumber, _myStationId, _setData))
        {
            _setDataIdBitmap = 0;
            _writeFrameNumber++;
            return;
        }

        DataFrame dataFrame = findDataFrameFromBuffer(_writeFrameNumber);
        setDataToDataFrame(dataFrame, _myStationId, _setData);

        _setDataIdBitmap = 0;
        _writeFrameNumber++;
    }

    /// <summary>
    /// Stores one station's block for a frame. The frame is appended if it is the next one;
    /// otherwise an existing frame is filled only if that block is missing, so the first copy wins.
    /// Frames beyond the next one or older than the ring are dropped.
    /// </summary>
    private void setDataToDataBuffer(int frameNumber, int stationId, byte[] data)
    {
        if (addNewDataFrameToBufferIfPossible(frameNumber, stationId, data))
        {
            return;
        }

        DataFrame dataFrame = findDataFrameFromBuffer(frameNumber);
        if (dataFrame != null && (dataFrame.stationIdBitmap & (1 << stationId)) == 0)
        {
            setDataToDataFrame(dataFrame, stationId, data);
        }
    }

    /// <summary>
    /// Only the exact next absolute frame can be appended, which keeps frames contiguous in the
    /// ring.
    /// </summary>
    private bool addNewDataFrameToBufferIfPossible(int frameNumber, int stationId, byte[] data)
    {
        if (_frameBufferOffset != frameNumber)
        {
            return false;
        }

        // The new frame's active set is the current one narrowed by the previous frame's, so a
        // drop carries forward. While ending alone, this station's bit is removed from
        // _activeStationIdBitmap only after the copy was taken, so it disappears from the
        // following appended frames.
        int bitmap = _activeStationIdBitmap;
        if (isEndingAlone())
        {
            _activeStationIdBitmap &= ~(1 << _myStationId);
        }

        DataFrame prevFrame = findDataFrameFromBuffer(frameNumber - 1);
        if (prevFrame != null)
        {
            bitmap &= prevFrame.activeStationIdBitmap;
        }

        _frameBuffer[_frameBufferWrite].activeStationIdBitmap = (ushort)bitmap;
        // Inactive stations are pre-marked present. With session 0b0111 and active 0b0101, the
        // frame starts at 0b0010, so only stations 0 and 2 must supply data.
        _frameBuffer[_frameBufferWrite].stationIdBitmap = (ushort)(_stationIdBitmap ^ bitmap);
        setDataToDataFrame(_frameBuffer[_frameBufferWrite], stationId, data);

        _frameBufferOffset++;
        _frameBufferWrite++;
        if (_frameBufferWrite == frameBufferSize)
        {
            _frameBufferWrite = 0;
        }
        return true;
    }

    /// <summary>
    /// Copies the whole block to the start of that station's region. The staging buffer uses the
    /// same packing, and blocks read from packets are exactly the station's size. Storing data also
    /// resets that station's silence counter.
    /// </summary>
    private void setDataToDataFrame(DataFrame buffer, int stationId, byte[] data)
    {
        //copy
        Array.Copy(data, 0, buffer.data, _dataOffset[stationId, 0], data.Length);
        buffer.stationIdBitmap |= (ushort)(1 << stationId);
        _stationInfo[stationId].unreceivedCount = 0;
    }

    /// <summary>
    /// Clears validity, connection and acknowledgement state for every slot but keeps
    /// maxPacketSize. Other slots' delay and unit bitmap are replaced when negotiation next marks
    /// them valid.
    /// </summary>
    private void initializeStationInfo()
    {
        for (int i = 0; i < _stationInfo.Length; i++)
        {
            _stationInfo[i].valid = false;
            _stationInfo[i].connected = false;
            _stationInfo[i].unreceivedCount = 0;
            _stationInfo[i].receivedFrameBase = 0;
            _stationInfo[i].receivedFrameBitmap = 0;
        }

        _stationInfo[_myStationId].valid = true;
        _stationInfo[_myStationId].connected = true;
        _stationInfo[_myStationId].preferedDelay = (byte)_requestedDelay;
        _stationInfo[_myStationId].dataUnitBitmap = (ushort)_dataIdBitmap;
    }

    /// <summary>
    /// The session station with the lowest id increments the id, skipping 0; the others set 0 and
    /// adopt the first nonzero id seen. For id 2 the mask is 0b011: with session 0b1100 it is the
    /// generator, with 0b0110 it is not.
    /// </summary>
    private void initializeSessionId()
    {
        uint minBit = (uint)((1 << _myStationId) - 1);
        if ((minBit & _stationIdBitmap) == 0)
        {
            // generate new session id when the station of the minimum ID in stations in session
            do
            {
                _sessionId++;
            }
            while (_sessionId == 0);
        }
        else
        {
            _sessionId = 0;
        }
    }

    /// <summary>
    /// Writes the 9-byte header and then one 3-byte entry per valid station in ascending id order.
    /// The receiver pairs entries with the set bits of the station bitmap in that same order.
    /// </summary>
    private byte[] buildNegotiationPacket()
    {
        int stationCount;
        var stationBitmap = getStationIdBitmapFromStationInfo(out stationCount);

        var size = NEGOTIATION_HEADER_SIZE + (stationCount * STATION_INFO_HEADER_SIZE);
        var ms = new MemoryStream(size);
        var w = new BinaryWriter(ms);
        w.Write((byte)Tag.Negotiation);
        w.Write((ushort)_readiedStationIdBitmap);
        w.Write((ushort)stationBitmap);
        w.Write((uint)_sessionId);
        for (int i = 0; i < _stationInfo.Length; i++)
        {
            var station = _stationInfo[i];
            if (!station.valid)
            {
                continue;
            }
            w.Write(station.preferedDelay);
            w.Write(station.dataUnitBitmap);
        }
        return ms.ToArray();
    }

    private void dump(byte[] packet)
    {
        for (int i = 0; i < packet.Length; i++)
        {
            Console.Write(" " + packet[i].ToString("x2"));
        }

        Console.WriteLine();
    }

    /// <summary>
    /// Merges a peer's view of the session while waiting. The packet must hold at least one station
    /// entry, and any accepted packet resets the sender's silence counter.
    /// </summary>
    private void receiveNegotiationPacket(int stationId, byte[] packet)
    {
        int left = packet.Length - NEGOTIATION_HEADER_SIZE;
        if (left < STATION_INFO_HEADER_SIZE)
        {
            Console.WriteLine("negotiation1: packet is too short :");
            dump(packet);
            return;
        }

        Tag tag = (Tag)packet[0];
        int readiedStationIdBitmap = BitConverter.ToUInt16(packet, 1);
        int stationIdBitmap = BitConverter.ToUInt16(packet, 3);
        uint sessionId = BitConverter.ToUInt32(packet, 5);

        _stationInfo[stationId].unreceivedCount = 0;

        // A data packet from a station already heard of means that peer has moved on to syncing.
        // Every session station is then marked ready, so stepWaiting can start syncing too.
        if (tag == Tag.CompressedData
            || tag == Tag.Data)
        {
            if ((_receivedStationIdBitmap & (1 << stationId)) != 0)
            {
                _readiedStationIdBitmap |= _stationIdBitmap;
                return;
            }
        }

        if (tag != Tag.Negotiation)
        {
            Console.WriteLine("insuitable packet " + tag);
            return;
        }

        // Each set bit consumes the next three bytes in ascending order. The first information
        // received for a station is kept, with its delay and unit bitmap clamped to what this side
        // supports.
        int offset = NEGOTIATION_HEADER_SIZE;
        int actualStationIdBitmap = 0;
        for (int i = 0; i < MAX_STATION_COUNT; i++)
        {
            if ((stationIdBitmap & (1 << i)) != 0)
            {
                left -= STATION_INFO_HEADER_SIZE;
                if (left < 0)
                {
                    Console.WriteLine("negotiation2: packet is too short ");
                    dump(packet);
                    break;
                }

                // effective station
                actualStationIdBitmap |= (1 << i);
                if (!_stationInfo[i].valid)
                {
                    _stationInfo[i].valid = true;
                    _stationInfo[i].connected = true;
                    _stationInfo[i].preferedDelay = limitDelay(packet[offset]);
                    _stationInfo[i].dataUnitBitmap = limitDataUnitBitmap(BitConverter.ToUInt16(packet, offset + 1));
                }

                _stationInfo[i].unreceivedCount = 0;
                offset += STATION_INFO_HEADER_SIZE;
            }
        }

        // The sender counts as ready when its list matches the session. Its readied set is merged
        // in, and this station marks itself ready once it has heard of every session station.
        if (actualStationIdBitmap == _stationIdBitmap)
        {
            _readiedStationIdBitmap |= (1 << stationId);
        }

        _readiedStationIdBitmap |= readiedStationIdBitmap;
        _receivedStationIdBitmap |= actualStationIdBitmap;
        if (_receivedStationIdBitmap == _stationIdBitmap)
        {
            _readiedStationIdBitmap |= (1 << _myStationId);
        }

        // A station that is not the generator adopts the first nonzero session id it receives and
        // keeps it.
        if ((_sessionId == 0) && (sessionId != 0))
        {
            _sessionId = sessionId;
        }
    }

    /// <summary>
    /// Negotiation packets can still arrive after syncing starts. A different nonzero session id
    /// stops this station at once with reason NewSession. Id 0, from a station that has not adopted
    /// one yet, is accepted.
    /// </summary>
    private void verifyNegotiationPacket(byte[] packet)
    {
        int left = packet.Length - NEGOTIATION_HEADER_SIZE;
        if (left < STATION_INFO_HEADER_SIZE)
        {
            Console.WriteLine("verifyNegotiation: packet is too short :");
            return;
        }

        Tag tag = (Tag)packet[0];
        uint sessionId = BitConverter.ToUInt32(packet, 5);
        if (sessionId != 0 && sessionId != _sessionId)
        {
            Console.WriteLine("verifyNegotiation: received new sessionId 0x{0:x}", sessionId);
            _endReason = EndReason.NewSession;
            _state = State.NotSynchronized;
        }
    }

    private void buildDataPackets()
    {
        for (int i = 0; i < MAX_STATION_COUNT; i++)
        {
            if (_stationInfo[i].valid && i != _myStationId)
            {
                buildDataPacketForStation(i);
            }
        }
    }

    /// <summary>
    /// Builds the packet for one peer. It carries the frames that peer has not acknowledged, as
    /// many as fit its packet limit, plus this side's acknowledgement of complete frames.
    /// </summary>
    private void buildDataPacketForStation(int stationId)
    {
        int bufferSize = DATA_HEADER_SIZE;

        // search how many frame can we store the packet to send.
        int frameCount = 0;
        uint headFramesBitmap = 0;
        // Walks from the oldest buffered frame (frameId count-1) to the newest (frameId 0) and
        // stops at the first frame that would overflow, so the oldest missing frames go first.
        // With 100 data bytes and a 512 limit, 14 + 4×104 = 430 fits, and a fifth frame would make
        // 534, so four frames are sent.
        for (int frameId = Math.Min(frameBufferSize, _frameBufferOffset) - 1; frameId >= 0; frameId--)
        {
            // frameNumber is an absolute frame number
            int frameNumber = _frameBufferOffset - frameId - 1;
            if (!stationHasFrame(stationId, frameNumber))
            {
                int newSize = bufferSize + 4 + _dataLength;
                if (newSize > _stationInfo[stationId].maxPacketSize)
                {
                    break;
                }

                headFramesBitmap |= (1u << frameId);

                frameCount++;
                bufferSize = newSize;
            }
        }

        // Bit frameId means frame _frameBufferOffset-frameId-1 is complete here. The peer stores
        // this bitmap with the frame count as its acknowledgement, and skips those frames when
        // building packets for this station.
        uint forwardedStationBitmap = 0;
        int maxFrameCount = Math.Min(frameBufferSize, _frameBufferOffset);
        for (int frameId = 0; frameId < maxFrameCount; frameId++)
        {
            // frameNumber is an absolute frame number
            int cfn = _frameBufferOffset - frameId - 1;
            if (isSynced(cfn))
            {
                forwardedStationBitmap |= (1u << frameId);
            }
        }

        MemoryStream memoryStream = new MemoryStream(bufferSize);
        Stream outStream;
        // With compression, a CompressedData tag byte is written uncompressed. The rest of the
        // packet, including its own Data tag, goes through Deflate.
        if (compression)
        {
            memoryStream.WriteByte((byte)Tag.CompressedData);
            outStream = new DeflateStream(memoryStream, CompressionMode.Compress);
        }
        else
        {
            outStream = memoryStream;
        }
        var writer = new BinaryWriter(outStream);

        // generate packet header.
        writer.Write((byte)Tag.Data);
        writer.Write((byte)_requestedDelay);
        writer.Write((int)_frameBufferOffset);
        writer.Write((uint)forwardedStationBitmap);
        writer.Write((uint)headFramesBitmap);

        // generate frame data.
        for (int frameId = 1; frameId <= frameBufferSize; frameId++)
        {
            // Frames are written newest first: frameId 1 is bit 0, the slot just before the write
            // slot. With the write slot at 3, frameId 5 maps to 3-5+32 = 30. The receiver reads
            // them from the packet's end, oldest first.
            if ((headFramesBitmap & (1u << (frameId - 1))) != 0)
            {
                int index = _frameBufferWrite - frameId + ((_frameBufferWrite < frameId) ? frameBufferSize : 0);
                DataFrame frame = _frameBuffer[index];

                writer.Write((ushort)frame.stationIdBitmap);
                writer.Write((ushort)frame.activeStationIdBitmap);
                writer.Write(frame.data, 0, _dataLength);
            }
        }

        // Closing the Deflate stream flushes the compressed bytes into memoryStream. ToArray still
        // works on a closed MemoryStream.
        if (compression)
        {
            outStream.Close();
        }

        _packetToSend[stationId] = memoryStream.ToArray();
    }

    /// <summary>
    /// Uses the peer's last acknowledgement: with base 20, frame 17 is bit 20-17-1 = 2. Frames
    /// outside the 32-frame window count as missing.
    /// </summary>
    private bool stationHasFrame(int stationId, int frameNumber)
    {
        int receivedFrameNumber = _stationInfo[stationId].receivedFrameBase - frameNumber - 1;
        if (0 <= receivedFrameNumber
        && receivedFrameNumber < frameBufferSize
        && (_stationInfo[stationId].receivedFrameBitmap & (1 << receivedFrameNumber)) != 0)
        {
            return true;
        }
        
        return false;
    }
    
    private void receiveDataPacket(int stationId, byte[] packet)
    {
        if (packet.Length < 2)
        {
            return;
        }

        var tag = (Tag)packet[0];

        switch (tag)
        {
            case Tag.Data:
                receiveDataPacketInner(stationId, packet);
                break;

            case Tag.CompressedData:
                // Decompresses with one Read into a MAX_PACKET_SIZE buffer and passes on the whole
                // buffer. The inner length checks therefore compare against that fixed size, not
                // the decompressed length.
                MemoryStream memoryStream = new MemoryStream(packet, 1, packet.Length - 1);
                DeflateStream deflateStream = new DeflateStream(memoryStream, CompressionMode.Decompress);
                byte[] decompressedBuffer = new byte[MAX_PACKET_SIZE];

                deflateStream.Read(decompressedBuffer, 0, MAX_PACKET_SIZE);
                deflateStream.Close();

                receiveDataPacketInner(stationId, decompressedBuffer);
                break;
            
            case Tag.Negotiation:
                // once the session is established, the station receives the same session id in all negotiation packet by session member
                // if it detects a new session id, it should leave from the current session.
                verifyNegotiationPacket(packet);
                break;

            default:
                Console.WriteLine("ignored packet " + tag);
                break;
        }
    }

    /// <summary>
    /// Records the sender's preferred delay and acknowledgement, which drive _currentDelay and what
    /// is resent to it, then stores each carried frame.
    /// </summary>
    private void receiveDataPacketInner(int stationId, byte[] packet)
    {
        int left = packet.Length - DATA_HEADER_SIZE;
        if (left <= 0)
        {
            return;
        }

        Tag tag = (Tag)packet[0];
        if (tag != Tag.Data)
        {
            return;
        }

        byte prefferedDelay = packet[1];
        int frameNumber = BitConverter.ToInt32(packet, 2);
        uint receivedStationBitmap = BitConverter.ToUInt32(packet, 6);
        uint headFramesBitmap = BitConverter.ToUInt32(packet, 10);
        int numOfFrames = (int)popCount(headFramesBitmap);

        _stationInfo[stationId].preferedDelay = limitDelay(prefferedDelay);
        _stationInfo[stationId].receivedFrameBase = frameNumber;
        _stationInfo[stationId].receivedFrameBitmap = receivedStationBitmap;
        // Parsing starts at the last frame in the packet, the oldest, and steps backwards as
        // frameId goes from oldest to newest. The packet is ignored unless every counted frame
        // fits.
        int offset = DATA_HEADER_SIZE + (numOfFrames - 1) * dataFrameLength;
        if (offset + dataFrameLength > packet.Length)
        {
            return;
        }

        for (int frameId = frameBufferSize - 1; frameId >= 0; frameId--)
        {
            if ((headFramesBitmap & (1u << frameId)) != 0)
            {
                if (offset + dataFrameLength <= packet.Length)
                {
                    // Rebuilds the sender's absolute frame number: with frame count 20, frameId 2
                    // is frame 17.
                    int cfn = frameNumber - frameId - 1;

                    int stationIdBitmap = BitConverter.ToUInt16(packet, offset);
                    ushort activeStationIdBitmap = BitConverter.ToUInt16(packet, offset + 2);
                    int bufferOffset = offset + DATA_FRAME_HEADER_SIZE;
                    // Every frame carries all station blocks at full size, absent ones included,
                    // so the offset advances for each station. Only blocks flagged present are
                    // stored, which lets a third station's data be relayed.
                    for (int i = 0; i < 8; i++)
                    {
                        int length = _stationDataSize[i];
                        if (((1 << i) & stationIdBitmap) != 0)
                        {
                            byte[] result = new byte[length];
                            Buffer.BlockCopy(packet, bufferOffset, result, 0, length);

                            setDataToDataBuffer(cfn, i, result);
                        }

                        bufferOffset += length;
                    }

                    // Narrows the local frame's active set with the sender's, so a drop seen by
                    // any station spreads to all.
                    var dataFrame = findDataFrameFromBuffer(cfn);
                    if (dataFrame != null)
                    {
                        // modify forwarding station info.
                        dataFrame.activeStationIdBitmap &= activeStationIdBitmap;
                    }
                }
                offset -= dataFrameLength;
            }
        }
    }

    /// <summary>
    /// Clamps a peer's preferred delay to the 32-frame ring size.
    /// </summary>
    private byte limitDelay(byte delay)
    {
        return (byte)Math.Min((int)delay, frameBufferSize);
    }

    /// <summary>
    /// Drops unit ids this side has no size for: with three sizes the mask is 0b111.
    /// </summary>
    private ushort limitDataUnitBitmap(ushort bitmap)
    {
        int count = Math.Min(_dataUnitSize.Length, MAX_DATA_UNIT_COUNT);
        return (ushort)(bitmap & ((1 << count) - 1));
    }

    /// <summary>
    /// Counts set bits with parallel pairwise sums. For example, 0b1011 gives 3, the number of
    /// frames a packet carries.
    /// </summary>
    private static uint popCount(uint value)
    {
        value -= (value >> 1) & 0x55555555;
        value = (value & 0x33333333) + ((value >> 2) & 0x33333333);
        return ((value + (value >> 4) & 0xF0F0F0F)) * 0x1010101 >> 24;
    }

    /// <summary>
    /// In Waiting, Starting or Synchronized, enters Ending, so this station also repeats End
    /// packets for END_PACKET_FRAME steps and passes the end on. In Ending or EndedAlone the packet
    /// is ignored.
    /// </summary>
    private void receiveEndPacket(int stationId, byte[] packet)
    {
        switch (_state)
        {
            case State.Waiting:
            case State.Starting:
            case State.Synchronized:
                _state = State.Ending;
                _endReason = EndReason.OtherStation;
                _endPacketCounter = END_PACKET_FRAME;
                break;
        }
    }
    
    /// <summary>
    /// Reports the bitmap and count of valid stations, which are the stations known through
    /// negotiation.
    /// </summary>
    private int getStationIdBitmapFromStationInfo(out int stationCount)
    {
        int stationBits = 0;
        int cnt = 0;
        for (int i = 0; i < _stationInfo.Length; i++)
        {
            if (_stationInfo[i].valid)
            {
                cnt++;
                stationBits |= (1 << i);
            }
        }

        stationCount = cnt;

        return stationBits;
    }

    // set packet exchanged to all stations
    private void setSendPacketToAll(byte[] packetToSend)
    {
        // Every destination gets the same array reference. Slots of stations outside the session
        // keep their previous contents.
        for (int i = 0; i < MAX_STATION_COUNT; i++)
        {
            // station id bitmap indicates stations in a session.
            if ((_stationIdBitmap & (1 << i)) != 0
            && i != _myStationId)
            {
                _packetToSend[i] = packetToSend;
            }
        }
    }

    private int dataFrameLength
    {
        // The four bitmap bytes plus the full frame data for all stations.
        get { return 4 + _dataLength; }
    }

    private int forwardFrames
    {
        // The number of local frames written ahead of the read frame.
        get { return _writeFrameNumber - _frameNumber; }
    }

    private int frameBufferSize
    {
        // Equals the 32 bits of the frame bitmaps in data packets.
        get { return MAX_DELAY_SUPPORTED; }
    }

    /// <summary>
    /// stationIdBitmap marks stations whose block is present, with inactive stations pre-marked.
    /// activeStationIdBitmap marks stations still in the session for that frame. data holds every
    /// station's block in station order.
    /// </summary>
    private class DataFrame
    {
        public UInt16 stationIdBitmap;
        public UInt16 activeStationIdBitmap;
        public byte[] data;

        public DataFrame()
        {
        }
    }

    /// <summary>
    /// Held by value in an array, so fields are changed through the array index. receivedFrameBase
    /// and receivedFrameBitmap are the peer's last acknowledgement, and maxPacketSize is its packet
    /// limit.
    /// </summary>
    private struct StationInfo
    {
        public bool valid;
        public bool connected;
        public byte preferedDelay;
        public UInt16 dataUnitBitmap;
        public int unreceivedCount;
        public int receivedFrameBase;
        public UInt32 receivedFrameBitmap;
        public int maxPacketSize;
    }

    /// <summary>
    /// The first byte of every packet, which selects how it is parsed.
    /// </summary>
    private enum Tag : byte
    {
        Negotiation = 0x4E,
        Data = 0x44,
        End = 0x45,
        CompressedData = 0x64,
    }
}
