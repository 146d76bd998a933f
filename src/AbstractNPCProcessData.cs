/*
 * Builds a tree of runtime process objects for one NPC from serialized process assets. Each
 * subclass implements createProcess and, inside it, calls createCondition and createChildProcesses
 * to build its own condition and its children. Building the children recurses into their
 * createProcess, so one root asset yields a whole tree. Every call constructs new objects, so an
 * asset shared by several NPCs gives each NPC its own instances.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// プロセスのパラメータを扱う抽象クラス
/// </summary>
public abstract class AbstractNPCProcessData : ScriptableObject
{
	#pragma warning disable 414
	[SerializeField]
	private Vector2	_pos = Vector2.zero;		// ノードツリー内での現在の座標（ダイアログ内で使う。その為値が取得できない場合は処理に使わない様に）
	#pragma warning restore 414

	[SerializeField]
	private AbstractNPCConditionData	_conditionData;	// 自身の条件情報
	[SerializeField]
	private AbstractNPCProcessData[]	_processDatas;	// 子プロセスのパラメータ達

	public Vector2	pos		{ get { return _pos; } }// 現在の座標（ダイアログ内で使う。その為値が取得できない場合は処理に使わない様に）

	/// <summary>
	/// プロセスを生成して返す
	/// </summary>
	public abstract AbstractNPCProcess createProcess(NPC npc);

	// ===========================================================
	/// <summary>
	/// 条件情報を生成して返す
	/// </summary>
	protected INPCCondition createCondition(NPC npc)
	{
		// With no condition asset linked, the process is given a null condition.
		if (_conditionData == null)
		{
			return null;
		}

		return _conditionData.createCondition(npc);
	}

	// ===========================================================
	/// <summary>
	/// 子プロセス達を生成して返す
	/// </summary>
	protected AbstractNPCProcess[] createChildProcesses(NPC npc)
	{
		// A missing or empty child list yields null rather than an empty array.
		if (_processDatas == null || _processDatas.Length <= 0)
		{
			return null;
		}

		AbstractNPCProcess[] processes = new AbstractNPCProcess[_processDatas.Length];

		for (int idx = 0; idx < _processDatas.Length; ++idx)
		{
			AbstractNPCProcessData data = _processDatas[idx];
			// A null entry leaves a null at the same index, so the result keeps the length and
			// order of the serialized list. For example, [A, null, B] becomes [process of A, null,
			// process of B].
			if (data == null)
			{
				continue;
			}
			processes[idx] = data.createProcess(npc);
		}
		return processes;
	}
}
