/*
 * Holds hashed type, subtype and validation values, and answers each query by recomputing a hash
 * through AOCUtility and comparing it with the stored one. A new instance has INVALID_HASH in
 * every hash field, so isType(TYPE.INVALID) is true for it.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public class AOCInfo
{
	public const uint INVALID_VERSION = UInt32.MaxValue;
	public const int INVALID_TYPE = -1;
	public const int INVALID_SUB_TYPE = -1;
	/// <summary>
	/// This is the shared sentinel. AOCUtility also returns it for STAGE_TYPE.INVALID, because that
	/// member's name is the same text hashed here.
	/// </summary>
	public static readonly int INVALID_HASH = "INVALID".GetHashCode();
	public const uint CURRENT_AOC_INFO_VERSION = 1;

	public enum TYPE : int
	{
		INVALID = INVALID_TYPE,
		CHARACTER,
		ACCESSORY,
		STAGE,
	}

	public enum STAGE_TYPE : int
	{
		INVALID = INVALID_SUB_TYPE,
		STORY,
		STANDARD,
		GRAND_PRIX,
	}

	private uint	_version	 = INVALID_VERSION;
	private int		_typeHash	 = INVALID_HASH;
	private int		_subTypeHash = INVALID_HASH;
	private int		_validateHash= INVALID_HASH;

	public AOCInfo()
	{
		_version	 = INVALID_VERSION;
		_typeHash	 = INVALID_HASH;
		_subTypeHash = INVALID_HASH;
		_validateHash= INVALID_HASH;
	}

	public uint version
	{
		get { return _version; }
	}
	
	public bool isType(TYPE type)
	{
		int typeHash = AOCUtility.calcTypeHash(type);
		return _typeHash == typeHash;
	}
	
	public bool isStageType(STAGE_TYPE stageType)
	{
		// A subtype is only compared once the stored type is STAGE; for any other type this
		// returns false.
		if (!isType(TYPE.STAGE)) { return false; }
		
		int subTypeHash = AOCUtility.calcSubTypeHash(TYPE.STAGE, (int)stageType);
		return _subTypeHash == subTypeHash;
	}

	public bool isValid(string value)
	{
		if (string.IsNullOrEmpty(value)) { return false; }

		int validateHash = AOCUtility.calcValidateHash(value);
		return _validateHash == validateHash;
	}
	
}






/* EOF */
