using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The clone protocol of this station: keeps the clones, runs their state and clock, and packs
/// the values into packets. A packet is the clone id (4 bytes), the element id (4 bytes) and the
/// value; the receiver learns the sending station from the NetworkManager's frame.
/// </summary>
public class NetCloneProtocol
{
	private const int HEADER_SIZE = 8;

	private List<NetCloneUnit> _units = new List<NetCloneUnit>();
	private PiaPluginClone.CloneProtocolState _state = PiaPluginClone.CloneProtocolState.Inactive;
	private uint _clock;
	private uint _sendPeriod = 1;
	private uint _sendWait;
	private bool _forceSend;
	private uint _heardStations;	// a bit for each station heard from since Start
	private int _myStationIndex = -1;

	private List<byte[]> _packetsReliable = new List<byte[]>();
	private List<byte[]> _packetsUnreliable = new List<byte[]>();

	public List<byte[]> packetsReliable { get { return _packetsReliable; } }
	public List<byte[]> packetsUnreliable { get { return _packetsUnreliable; } }

	//---------------------------------------------------------
	// clones.
	//---------------------------------------------------------
	public PiaPlugin.Result SetupClone(PiaPluginClone.CloneInfo cloneInfo, List<PiaPluginClone.CloneElementInfo> elementInfos)
	{
		_units.RemoveAll(unit => unit.IsSame(cloneInfo));
		_units.Add(new NetCloneUnit(cloneInfo, elementInfos));
		return PiaPlugin.SuccessResult;
	}

	/// <summary>
	/// Registering forgets what the clone held before, so it starts with no value received.
	/// </summary>
	public PiaPlugin.Result RegisterClone(PiaPluginClone.CloneInfo cloneInfo)
	{
		NetCloneUnit unit = findUnit(cloneInfo);
		if (unit == null) { return PiaPlugin.ProgrammingErrorResult; }
		unit.ClearStatus();
		unit.isRegistered = true;
		return PiaPlugin.SuccessResult;
	}

	public PiaPlugin.Result UnregisterClone(PiaPluginClone.CloneInfo cloneInfo)
	{
		NetCloneUnit unit = findUnit(cloneInfo);
		if (unit == null) { return PiaPlugin.ProgrammingErrorResult; }
		unit.isRegistered = false;
		return PiaPlugin.SuccessResult;
	}

	public bool SetValue<T>(PiaPluginClone.CloneInfo cloneInfo, PiaPluginClone.CloneElementInfo elementInfo, T value)
	{
		NetCloneElement element = findRegisteredElement(cloneInfo, elementInfo);
		return element != null && element.SetValue(value);
	}

	public bool GetValue<T>(PiaPluginClone.CloneInfo cloneInfo, PiaPluginClone.CloneElementInfo elementInfo, PiaPluginClone.GetValueResult<T> result)
	{
		NetCloneElement element = findRegisteredElement(cloneInfo, elementInfo);
		return element != null && element.GetValue(result);
	}

	//---------------------------------------------------------
	// state.
	//---------------------------------------------------------
	public void SetSendPeriod(uint sendPeriod)
	{
		_sendPeriod = Math.Max(1U, sendPeriod);
	}

	public void SetMyStationIndex(int stationIndex)
	{
		_myStationIndex = stationIndex;
	}

	public PiaPlugin.Result Start()
	{
		if (_state != PiaPluginClone.CloneProtocolState.Inactive) { return PiaPlugin.ProgrammingErrorResult; }
		_state = PiaPluginClone.CloneProtocolState.Active;
		_sendWait = 0;
		_forceSend = true;
		_heardStations = 0;
		return PiaPlugin.SuccessResult;
	}

	public PiaPlugin.Result Stop()
	{
		if (_state != PiaPluginClone.CloneProtocolState.Active) { return PiaPlugin.ProgrammingErrorResult; }
		_state = PiaPluginClone.CloneProtocolState.Stop;
		return PiaPlugin.SuccessResult;
	}

	/// <summary>
	/// The clock is the engine's time since startup in milliseconds. While active, the registered
	/// Send clones are queued every send period (all their values when a station is new).
	/// </summary>
	public PiaPluginClone.UpdateResult Update()
	{
		_clock = (uint)(Time.realtimeSinceStartup * 1000.0);
		switch (_state)
		{
			case PiaPluginClone.CloneProtocolState.Stop:
				_state = PiaPluginClone.CloneProtocolState.Inactive;
				break;
			case PiaPluginClone.CloneProtocolState.Active:
				if (_sendWait == 0)
				{
					for (int i = 0; i < _units.Count; ++i)
					{
						NetCloneUnit unit = _units[i];
						if (unit.isRegistered && unit.cloneInfo.cloneType == PiaPluginClone.CloneType.Send)
						{ unit.Send(this, _forceSend); }
					}
					_forceSend = false;
					_sendWait = _sendPeriod;
				}
				--_sendWait;
				break;
			default: break;
		}
		return new PiaPluginClone.UpdateResult
		{
			cloneProtocolState = _state,
			errorType = PiaPluginClone.ErrorType.NO_ERROR,
			clock = _clock,
		};
	}

	//---------------------------------------------------------
	// packets.
	//---------------------------------------------------------
	/// <summary>
	/// Queues a value for every station; this station's own Receive clone gets it at once.
	/// </summary>
	public void AddPacket(PiaPluginClone.CloneInfo cloneInfo, PiaPluginClone.CloneElementInfo elementInfo, byte[] data, bool reliable)
	{
		var packet = new byte[HEADER_SIZE + data.Length];
		BitConverter.TryWriteBytes(new Span<byte>(packet, 0, 4), cloneInfo.cloneId);
		BitConverter.TryWriteBytes(new Span<byte>(packet, 4, 4), elementInfo.cloneElementId);
		Buffer.BlockCopy(data, 0, packet, HEADER_SIZE, data.Length);
		(reliable ? _packetsReliable : _packetsUnreliable).Add(packet);
		deliver(_myStationIndex, packet);
	}

	/// <summary>
	/// Takes a packet from another station while active; this station's own packets coming back
	/// are dropped, since AddPacket delivered them already.
	/// </summary>
	public void ReceivePacket(int stationIndex, byte[] packet)
	{
		if (_state != PiaPluginClone.CloneProtocolState.Active || stationIndex == _myStationIndex) { return; }
		if (0 <= stationIndex && stationIndex < 32)
		{
			uint bit = 1U << stationIndex;
			// A station heard from for the first time gets every value, changed or not.
			if ((_heardStations & bit) == 0) { _forceSend = true; }
			_heardStations |= bit;
		}
		deliver(stationIndex, packet);
	}

	//---------------------------------------------------------
	// privates.
	//---------------------------------------------------------
	private NetCloneUnit findUnit(PiaPluginClone.CloneInfo cloneInfo)
	{
		return _units.Find(unit => unit.IsSame(cloneInfo));
	}

	private NetCloneElement findRegisteredElement(PiaPluginClone.CloneInfo cloneInfo, PiaPluginClone.CloneElementInfo elementInfo)
	{
		NetCloneUnit unit = findUnit(cloneInfo);
		if (unit == null || !unit.isRegistered) { return null; }
		int size;
		return unit.FindElement(elementInfo.cloneElementId, out size);
	}

	/// <summary>
	/// Gives the value to the registered Receive clone of the sending station, stamped with the
	/// clock; a packet whose value does not fit the element is dropped.
	/// </summary>
	private void deliver(int stationIndex, byte[] packet)
	{
		if (stationIndex < 0 || packet == null || packet.Length < HEADER_SIZE) { return; }
		uint cloneId = BitConverter.ToUInt32(packet, 0);
		uint elementId = BitConverter.ToUInt32(packet, 4);
		int dataSize = packet.Length - HEADER_SIZE;
		for (int i = 0; i < _units.Count; ++i)
		{
			NetCloneUnit unit = _units[i];
			PiaPluginClone.CloneInfo info = unit.cloneInfo;
			if (!unit.isRegistered || info.cloneType != PiaPluginClone.CloneType.Receive ||
				info.cloneId != cloneId || info.stationIndex != stationIndex)
			{ continue; }
			int size;
			NetCloneElement element = unit.FindElement(elementId, out size);
			if (element == null || size != dataSize) { continue; }
			element.Receive(_clock, packet, HEADER_SIZE, dataSize);
		}
	}
}
