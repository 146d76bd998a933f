/*
 * Turns a state asset into a runtime NPCState that carries the state name, the owning NPC, a root
 * process tree and a start-delay range. The process tree is rebuilt from _processData on every
 * createState call. The name can also be read on its own through stateName, which is how
 * NPCDesireData refers to a state.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// AIのステートパラメータを扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcStateDataName", menuName = "Create NPC/NPCState")]
public class NPCStateData : ScriptableObject
{
	/// <summary>
	/// プロセス開始遅延秒数の取りうる範囲
	/// </summary>
	[Serializable]
	public struct ValRange
	{
		public float	min;	// 最小値
		public float	max;	// 最大秒数
		
		public string toString(string indent)
		{
			// Writes the range as two indented "name<TAB>value" lines.
			return indent + "Min\t" + min + "\n" +
					indent + "Max\t" + max + "\n";
		}
	}
	
	[SerializeField]
	private AbstractNPCProcessData	_processData;	// 対象のプロセス
	[SerializeField]
	private string					_stateName = string.Empty;	// ステート名
	[SerializeField]
	private ValRange				_startDelay = new ValRange();	// プロセス開始遅延秒数

	// ===========================================================
	/// <summary>
	/// ステート名プロパティ
	/// </summary>
	public string stateName
	{
		get { return _stateName; }
	}

	// ===========================================================
	/// <summary>
	/// ステートを生成して返す
	/// </summary>
	public IFsmState createState(NPC npc)
	{
		// The range is passed as two separate floats, min first.
		return new NPCState(_stateName, npc, createProcess(npc), _startDelay.min, _startDelay.max);
	}

	// ===========================================================
	/// <summary>
	/// ステートで扱う起点プロセスを生成して返す
	/// </summary>
	private AbstractNPCProcess createProcess(NPC npc)
	{
		// With no process asset, the state is created with a null process.
		if (_processData == null)
		{
			return null;
		}

		return _processData.createProcess(npc);
	}
}
