/*
 * A clone element whose value is sent reliably. SetValue marshals a struct into the buffer and
 * marks it updated. Send queues the buffer once per change, or every time when forced. Receive
 * stores incoming bytes with their clock, and GetValue unmarshals them.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class ReliableCloneElement : NetCloneElement
{
	public ReliableCloneElement() : base()
	{
	}

	public override bool SetValue<T>( T value )
	{
		// Marshal.Copy throws if the marshalled size of T exceeds the buffer created in SetUp.
		int size = Marshal.SizeOf(typeof(T));
		IntPtr ptr = Marshal.AllocHGlobal(size);
		Marshal.StructureToPtr( value, ptr, false );
		Marshal.Copy( ptr, _data, 0, size );
		Marshal.DestroyStructure(ptr, typeof(T));
		Marshal.FreeHGlobal( ptr );
		_dataUpdated = true;
		return true;
	}

	public override bool GetValue<T>( PiaPluginClone.GetValueResult<T> result )
	{
		int size = Marshal.SizeOf(typeof(T));
		IntPtr ptr = Marshal.AllocHGlobal(size);

		if( _dataReceived )
		{
			Marshal.Copy( _data, 0, ptr, size );
		}
		else
		{
			// Before any receive, or after ClearStatus, the value reads as all zero bytes and the
			// method returns false.
			Marshal.Copy( _dataZero, 0, ptr, size );
		}

		result.value = (T)Marshal.PtrToStructure(ptr, typeof(T));
		Marshal.DestroyStructure(ptr, typeof(T));
		Marshal.FreeHGlobal( ptr );

		result.clock = _clock;

		return _dataReceived;
	}

	public override void Send( NetCloneProtocol protocol, NetCloneUnit unit, bool force )
	{
		if( _dataUpdated || force )
		{
			const bool reliable = true;
			protocol.AddPacket(unit.cloneInfo,_info,_data,reliable);
			_dataUpdated = false;
		}
	}

	public override void Receive( uint clock, byte[] data, int index, int size )
	{
		Array.Copy( data, index, _data, 0, size );
		_clock = clock;
		_dataReceived = true;
	}

	/// <summary>
	/// Only the flags are reset; the buffer and clock keep their old contents.
	/// </summary>
	public override void ClearStatus()
	{
		Debug.logger.Log( LogType.Log, "ReliableCloneElement.ClearStatus" );
		_dataUpdated = false;
		_dataReceived = false;
	}
}
