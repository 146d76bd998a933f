using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class PlayerSkillAttractDefData : AbstractExcelData<PlayerSkillAttractDefData>
{
	[UnityEngine.SerializeField]
	private float _prepareTime;
	[UnityEngine.SerializeField]
	private float _judgeTime;
	[UnityEngine.SerializeField]
	private int _range;
	[UnityEngine.SerializeField]
	private int _addAttractDistance;

	[UnityEngine.SerializeField]
	private float _attractSpeed;
	[UnityEngine.SerializeField]
	private float _postWaitTime;
	[UnityEngine.SerializeField]
	private float _coolTime;
	
	#region プロパティ
	public float prepareTime { get { return _prepareTime; } }
	public float judgeTime { get { return _judgeTime; } }
	public int range { get { return _range; } }
	public int addAttractDistance { get { return _addAttractDistance; } }
	public float attractSpeed { get { return _attractSpeed; } }
	public float postWaitTime { get { return _postWaitTime; } }
	public float coolTime { get { return _coolTime; } }
	#endregion
	/// <summary>
	/// クローン実装.
	/// </summary>
	public override PlayerSkillAttractDefData clone()
	{
		PlayerSkillAttractDefData ret = ScriptableObject.CreateInstance<PlayerSkillAttractDefData>();
		ret._prepareTime = _prepareTime;
		ret._judgeTime = _judgeTime;
		ret._range = _range;
		ret._addAttractDistance = _addAttractDistance;
		ret._attractSpeed = _attractSpeed;
		ret._postWaitTime = _postWaitTime;
		ret._coolTime = _coolTime;
		return ret;
	}
}
