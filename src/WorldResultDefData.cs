/*
 * Holds fixed timing values and background music names for a world result sequence, read from
 * serialized data through read-only properties. The eight interval values are floats that the code
 * does not range-check. clone builds a new instance and copies each field one by one, so a field
 * added later must also be added there or the copy will keep its default.
 */
using UnityEngine;


// ワールドリザルトの定義データクラス.
public class WorldResultDefData : AbstractExcelData<WorldResultDefData>
{
	// メンバ定数の定義.


	// メンバ変数の宣言.
	[SerializeField]
	private float _postLoadInterval;
	[SerializeField]
	private float _postRemainingInterval;
	[SerializeField]
	private float _postCountInterval;
	[SerializeField]
	private float _postSpecialInterval;
	[SerializeField]
	private float _postNoContinueInterval;
	[SerializeField]
	private float _postTotalInterval;
	[SerializeField]
	private float _postAddInterval;
	[SerializeField]
	private float _postEvaluateInterval;
	/// <summary>
	/// Both music strings default to empty rather than null.
	/// </summary>
	[SerializeField]
	private string _resultBGMPack = string.Empty;
	[SerializeField]
	private string _resultBGM = string.Empty;


	// プロパティの宣言.

	public float postLoadInterval
	{
		get
		{
			return _postLoadInterval;
		}
	}

	public float postRemainingInterval
	{
		get
		{
			return _postRemainingInterval;
		}
	}

	public float postCountInterval
	{
		get
		{
			return _postCountInterval;
		}
	}

	public float postSpecialInterval
	{
		get
		{
			return _postSpecialInterval;
		}
	}

	public float postNoContinueInterval
	{
		get
		{
			return _postNoContinueInterval;
		}
	}

	public float postTotalInterval
	{
		get
		{
			return _postTotalInterval;
		}
	}

	public float postAddInterval
	{
		get
		{
			return _postAddInterval;
		}
	}

	public float postEvaluateInterval
	{
		get
		{
			return _postEvaluateInterval;
		}
	}

	public string resultBGMPack
	{
		get
		{
			return _resultBGMPack;
		}
	}

	public string resultBGM
	{
		get
		{
			return _resultBGM;
		}
	}


	public override WorldResultDefData clone()
	{
		WorldResultDefData newClass = CreateInstance<WorldResultDefData>();

		// Copies field by field; floats are values and strings are immutable, so the clone shares
		// no changeable state.
		newClass._postLoadInterval		= _postLoadInterval;
		newClass._postRemainingInterval	= _postRemainingInterval;
		newClass._postCountInterval		= _postCountInterval;
		newClass._postSpecialInterval	= _postSpecialInterval;
		newClass._postNoContinueInterval= _postNoContinueInterval;
		newClass._postTotalInterval		= _postTotalInterval;
		newClass._postAddInterval		= _postAddInterval;
		newClass._postEvaluateInterval	= _postEvaluateInterval;
		newClass._resultBGMPack			= _resultBGMPack;
		newClass._resultBGM				= _resultBGM;

		return newClass;
	}
}
