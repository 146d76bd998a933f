/*
 * Base type for one synchronized value: it holds a byte buffer sized for its element data type, a
 * receive clock, and flags for locally updated and received. SetUp must run before any subclass
 * reads or writes the buffers. The virtual members here only log a warning, and SetValue and
 * GetValue return false, so a subclass that does not override them never transfers data.
 */
using System;
using UnityEngine;

public class NetCloneElement
{
	protected PiaPluginClone.CloneElementInfo _info;
	protected byte[] _data;
	protected byte[] _dataZero;
	protected uint _clock;
	protected bool _dataUpdated;
	protected bool _dataReceived;

	public NetCloneElement()
	{
	}

	public bool SetUp( PiaPluginClone.CloneElementInfo info )
	{
		_info = info;

		// _dataZero stays all zero bytes. It is what ReliableCloneElement.GetValue reads before
		// any value has been received.
		int size = PiaPluginClone.ConvertCloneElementDataTypeToSize( _info.cloneElementDataType );
		_data = new byte[size];
		_dataZero = new byte[size];
		Array.Clear( _dataZero, 0, size );
		_clock = 0;
		_dataUpdated = false;
		_dataReceived = false;
		return true;
	}

	public virtual bool SetValue<T>( T value ){ Debug.logger.Log( LogType.Warning, string.Format("CloneElementBase.SetValue value={0}",value) ); return false; }
	public virtual bool GetValue<T>( PiaPluginClone.GetValueResult<T> result ){ Debug.logger.Log( LogType.Warning, string.Format("CloneElementBase.GetValue result={0}",result) ); return false; }

	public virtual void Send( NetCloneProtocol protocol, NetCloneUnit unit, bool force ){ Debug.logger.Log( LogType.Warning, string.Format("CloneElementBase.Send unit={0}",unit) ); }
	public virtual void Receive( uint clock, byte[] data, int index, int size ){ Debug.logger.Log( LogType.Warning, string.Format("CloneElementBase.Receive data={0}",data) );}
	public virtual void ClearStatus(){ Debug.logger.Log( LogType.Warning, "CloneElementBase.ClearStatus" ); }
}
