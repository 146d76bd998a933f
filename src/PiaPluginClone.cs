using System.Collections.Generic;

//////////////////////////
//  PiaPluginClone C#ラッパー
//////////////////////////
/// <summary>
/// The clone protocol of the network library: values that each station sets and every station
/// reads, kept in step by packets that the NetworkManager carries between the stations.
/// </summary>
public class PiaPluginClone
{
	//----------------------
	//  型定義
	//----------------------
	public enum CloneType
	{
		Send,		// the values that this station sets
		Receive,	// the values that one station (stationIndex) sent
	}

	public enum CloneElementType
	{
		Reliable,	// sent over the reliable channel; the last value received is kept
	}

	public enum CloneElementDataType
	{
		Buf64,		// 64 bytes
	}

	public enum EventCloneElementBufferCount
	{
		Count10 = 10,
	}

	public enum CloneProtocolState
	{
		Inactive,	// not running: nothing is sent or received
		Active,		// running
		Stop,		// stopping: the next Update makes it Inactive
	}

	public enum ErrorType
	{
		NO_ERROR,
	}

	/// <summary>
	/// Names a clone: a Send clone and the Receive clones of the other stations that share its id.
	/// </summary>
	public struct CloneInfo
	{
		public CloneType cloneType;
		public uint cloneId;
		public int stationIndex;	// the sending station of a Receive clone; -1 for a Send clone

		public CloneInfo(CloneType type, uint id, int station)
		{
			cloneType = type;
			cloneId = id;
			stationIndex = station;
		}
	}

	/// <summary>
	/// Names one value of a clone and its kind.
	/// </summary>
	public struct CloneElementInfo
	{
		public CloneElementType cloneElementType;
		public uint cloneElementId;
		public CloneElementDataType cloneElementDataType;
		public EventCloneElementBufferCount eventCloneElementBufferCount;

		public CloneElementInfo(CloneElementType type, uint id, CloneElementDataType dataType, EventCloneElementBufferCount bufferCount)
		{
			cloneElementType = type;
			cloneElementId = id;
			cloneElementDataType = dataType;
			eventCloneElementBufferCount = bufferCount;
		}
	}

	public class SetupCloneArg
	{
		public CloneInfo cloneInfo;
		public List<CloneElementInfo> cloneElementInfoList;
	}

	public class SetValueArg<T>
	{
		public CloneInfo cloneInfo;
		public CloneElementInfo cloneElementInfo;
		public T value;
	}

	public class GetValueArg
	{
		public CloneInfo cloneInfo;
		public CloneElementInfo cloneElementInfo;
	}

	public class GetValueResult<T>
	{
		public T value;
		public uint clock;	// the clock when the value arrived
	}

	public struct UpdateResult
	{
		public CloneProtocolState cloneProtocolState;
		public ErrorType errorType;
		public uint clock;	// milliseconds
	}

	private static readonly NetCloneProtocol _protocol = new NetCloneProtocol();

	//----------------------
	//  関数
	//----------------------
	public static int ConvertCloneElementDataTypeToSize(CloneElementDataType dataType)
	{
		switch (dataType)
		{
			case CloneElementDataType.Buf64: return 64;
			default: return 0;
		}
	}

	/// <summary>
	/// Makes the clone and its elements; a clone set up again with the same info replaces the old one.
	/// </summary>
	public static PiaPlugin.Result SetupClone(SetupCloneArg arg)
	{
		return _protocol.SetupClone(arg.cloneInfo, arg.cloneElementInfoList);
	}

	public static PiaPlugin.Result RegisterClone(CloneInfo cloneInfo)
	{
		return _protocol.RegisterClone(cloneInfo);
	}

	public static PiaPlugin.Result UnregisterClone(CloneInfo cloneInfo)
	{
		return _protocol.UnregisterClone(cloneInfo);
	}

	/// <summary>
	/// The Send clones go out once every sendPeriod updates.
	/// </summary>
	public static void SetSendPeriod(uint sendPeriod)
	{
		_protocol.SetSendPeriod(sendPeriod);
	}

	public static void SetMyStationIndex(int stationIndex)
	{
		_protocol.SetMyStationIndex(stationIndex);
	}

	public static PiaPlugin.Result Start()
	{
		return _protocol.Start();
	}

	public static PiaPlugin.Result Stop()
	{
		return _protocol.Stop();
	}

	/// <summary>
	/// Once a frame: advances the clock and the state, and queues the packets of the Send clones.
	/// </summary>
	public static UpdateResult Update()
	{
		return _protocol.Update();
	}

	public static bool SetValue<T>(SetValueArg<T> arg)
	{
		return _protocol.SetValue(arg.cloneInfo, arg.cloneElementInfo, arg.value);
	}

	/// <summary>
	/// False until the value has arrived.
	/// </summary>
	public static bool GetValue<T>(GetValueArg arg, GetValueResult<T> result)
	{
		return _protocol.GetValue(arg.cloneInfo, arg.cloneElementInfo, result);
	}

	/// <summary>
	/// Hands in a packet that the station stationIndex queued.
	/// </summary>
	public static void ReceivePacket(int stationIndex, byte[] packet)
	{
		_protocol.ReceivePacket(stationIndex, packet);
	}

	public static List<byte[]> GetPacketsReliable()
	{
		return _protocol.packetsReliable;
	}

	public static void ClearPacketsReliable()
	{
		_protocol.packetsReliable.Clear();
	}

	public static List<byte[]> GetPacketsUnreliable()
	{
		return _protocol.packetsUnreliable;
	}

	public static void ClearPacketsUnreliable()
	{
		_protocol.packetsUnreliable.Clear();
	}
}
