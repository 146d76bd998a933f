using System.Collections.Generic;

/// <summary>
/// One clone: its info and an element for each value. Only a registered clone sends and receives.
/// </summary>
public class NetCloneUnit
{
	private PiaPluginClone.CloneInfo _cloneInfo;
	private PiaPluginClone.CloneElementInfo[] _elementInfos;
	private NetCloneElement[] _elements;

	public NetCloneUnit(PiaPluginClone.CloneInfo cloneInfo, List<PiaPluginClone.CloneElementInfo> elementInfos)
	{
		_cloneInfo = cloneInfo;
		_elementInfos = (elementInfos != null) ? elementInfos.ToArray() : new PiaPluginClone.CloneElementInfo[0];
		_elements = new NetCloneElement[_elementInfos.Length];
		for (int i = 0; i < _elements.Length; ++i)
		{
			_elements[i] = CreateElement(_elementInfos[i].cloneElementType);
			_elements[i].SetUp(_elementInfos[i]);
		}
	}

	public PiaPluginClone.CloneInfo cloneInfo { get { return _cloneInfo; } }
	public bool isRegistered { get; set; }

	/// <summary>
	/// Same type, id and station.
	/// </summary>
	public bool IsSame(PiaPluginClone.CloneInfo info)
	{
		return _cloneInfo.cloneType == info.cloneType && _cloneInfo.cloneId == info.cloneId && _cloneInfo.stationIndex == info.stationIndex;
	}

	/// <summary>
	/// The element with the id, and its size in bytes; null when the clone has none.
	/// </summary>
	public NetCloneElement FindElement(uint elementId, out int size)
	{
		for (int i = 0; i < _elements.Length; ++i)
		{
			if (_elementInfos[i].cloneElementId != elementId) { continue; }
			size = PiaPluginClone.ConvertCloneElementDataTypeToSize(_elementInfos[i].cloneElementDataType);
			return _elements[i];
		}
		size = 0;
		return null;
	}

	public void Send(NetCloneProtocol protocol, bool force)
	{
		for (int i = 0; i < _elements.Length; ++i) { _elements[i].Send(protocol, this, force); }
	}

	public void ClearStatus()
	{
		for (int i = 0; i < _elements.Length; ++i) { _elements[i].ClearStatus(); }
	}

	private static NetCloneElement CreateElement(PiaPluginClone.CloneElementType type)
	{
		switch (type)
		{
			case PiaPluginClone.CloneElementType.Reliable: return new ReliableCloneElement();
			default: return new NetCloneElement();
		}
	}
}
