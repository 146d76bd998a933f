/// <summary>
/// Turns AOC types, stage subtypes and validation strings into int hashes of their enum names or
/// text, so renaming an enum member changes its hash. Only STAGE has subtype hashes; other types,
/// TYPE.INVALID and empty strings yield INVALID_HASH.
/// </summary>
public static class AOCUtility
{
	public static int calcTypeHash(AOCInfo.TYPE type)
	{
		if (type == AOCInfo.TYPE.INVALID) { return AOCInfo.INVALID_HASH; }
		return type.ToString().GetHashCode();
	}

	public static int calcSubTypeHash(AOCInfo.TYPE type, int subType)
	{
		switch (type)
		{
			case AOCInfo.TYPE.STAGE:		return calcStageTypeHash((AOCInfo.STAGE_TYPE)subType);
		}
		
		return AOCInfo.INVALID_HASH;
	}
	
	public static int calcValidateHash(string strToValidate)
	{
		if (string.IsNullOrEmpty(strToValidate)) { return AOCInfo.INVALID_HASH; }
		return strToValidate.GetHashCode();
	}

	//---------------------------------------
	// Stage.
	private static int calcStageTypeHash(AOCInfo.STAGE_TYPE stageType)
	{
		return stageType.ToString().GetHashCode();
	}
}
