/*
 * Holds two timing values for the escort target, how long it takes to disappear after dying and
 * how long before it respawns, with clone copying both.
 */
using UnityEngine;

[Category("救護対象")]
public class EscortTargetDefData : AbstractExcelData<EscortTargetDefData>
{
	/// <summary>死んでから消えるまでの時間</summary>
	public float dyingTime { get { return _dyingTime; } }
	[SerializeField]
	[Tooltip("死んでから消えるまでの時間")]
	[Label("消失時間")]
	float _dyingTime;


	/// <summary>死んで次に湧いて出るまでの時間(1の時は死なない)</summary>
	public float respawnWaitTime { get { return _respawnWaitTime; } }
	[SerializeField]
	[Tooltip("死んで次に湧いて出るまでの時間(1の時は死なない)")]
	[Label("再湧き時間")]
	float _respawnWaitTime;

	// ---------------------------------------------------
	/// <summary>
	/// コピー
	/// </summary>
	public override EscortTargetDefData clone()
	{
		// Both fields are floats, so the copy is fully independent.
		var info = ScriptableObject.CreateInstance<EscortTargetDefData>();

		info._dyingTime = _dyingTime;
		info._respawnWaitTime = _respawnWaitTime;

		return info;
	}
}
