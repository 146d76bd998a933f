/*
 * Builds one NPCDesire.RecieveMessageParam from an asset: a value, a Bit32 of targeted message
 * types, and an optional extra condition built fresh from the linked condition asset.
 * NPCDesireData calls this once for each entry of its message-parameter list.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// メッセージ受け取った際の微調整設定をあつかうクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "rcvMsgParamName", menuName = "Create NPC/ReceiveMessageParam")]
public class RecieveMessageParamData : ScriptableObject
{
	[SerializeField]
	private float				_val;			// 値
	[SerializeField]
	private AbstractNPCConditionData	_conditionData;	// 受け取ったメッセージへの追加条件
	[SerializeField]
	private Bit32				_messageTypes = new Bit32();// 対象のメッセージ属性
	
	// ========================================================================
	/// <summary>
	/// メッセージ受け取った際の微調整のパラメータを生成して返す
	/// </summary>
	public NPCDesire.RecieveMessageParam createRecieveMessageParam(NPC npc)
	{
		// Arguments go in the order value, message types, then condition.
		return new NPCDesire.RecieveMessageParam(_val, _messageTypes, createCondition(npc));
	}

	/// <summary>
	/// 追加条件を生成して返す
	/// </summary>
	private INPCCondition createCondition(NPC npc)
	{
		// With no condition asset, the parameter carries a null condition.
		if (_conditionData == null)
		{
			return null;
		}

		return _conditionData.createCondition(npc);
	}
}
