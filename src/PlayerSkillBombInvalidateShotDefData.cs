using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class PlayerSkillBombInvalidateShotDefData : AbstractExcelData<PlayerSkillBombInvalidateShotDefData>
{
	[UnityEngine.SerializeField]
	private float _prepareTime;
	[UnityEngine.SerializeField]
	private int _range;
	[UnityEngine.SerializeField]
	private float _shotTimePer1Block;
	
	[UnityEngine.SerializeField]
	private float _preShotTime;
	[UnityEngine.SerializeField]
	private float _coolTime;
	
	#region プロパティ
	public float prepareTime { get { return _prepareTime; } }
	public int range { get { return _range; } }
	public float shotTimePer1Block { get { return _shotTimePer1Block; } }
	public float preShotTime { get { return _preShotTime; } }
	public float coolTime { get { return _coolTime; } }
	#endregion
	/// <summary>
	/// クローン実装.
	/// </summary>
	public override PlayerSkillBombInvalidateShotDefData clone()
	{
		PlayerSkillBombInvalidateShotDefData ret = ScriptableObject.CreateInstance<PlayerSkillBombInvalidateShotDefData>();
		ret._prepareTime = _prepareTime;
		ret._range = _range;
		ret._shotTimePer1Block = _shotTimePer1Block;
		ret._preShotTime = _preShotTime;
		ret._coolTime = _coolTime;
		return ret;
	}
}
