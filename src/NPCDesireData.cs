/*
 * Builds one runtime NPCDesire from an asset. Scalar settings are passed as stored, while each
 * linked coefficient asset is turned into a new coefficient object through its own factory method.
 * Unlinked coefficient assets become default-constructed coefficients, and an unlinked state
 * becomes an empty name. A null or empty message-parameter list becomes null, so of the values
 * built here, only that array and its entries can be null.
 */
using UnityEngine;

public class NPCDesireData : ScriptableObject
{
	[SerializeField]
	private MapCoefficientData				_mapCoefficientData;	// フィールド得点配置設定	
	[SerializeField]
	private PlayerCoefficientData			_playerCoefficientData;	// プレイヤーステータス設定
	[SerializeField]
	private RevengeCartCoefficientData		_revengeCartCoefficientData;	// 報復カートステータス設定
	[SerializeField]
	private NpcCoefficientData				_npcCoefficientDatas;	// NPCの設定ステータス
	[SerializeField]
	private NPCStateData					_stateData;				// ステート
	[SerializeField]
	private RecieveMessageParamData[]		_rcvMsgParamDatas;		// レシーブメッセージパラメータ（細かい修正項目）達
	[SerializeField]
	private float							_timeCoefficient;		// 優先度パラメータへの反映時の時間加重係数
	[SerializeField]
	private int								_priority;				// 優先度
	[SerializeField]
	private float							_centerWeight;			// バトルステージ中心からの近さの加重
	[SerializeField]
	private float							_defaultVal;			// デフォルト値
	[SerializeField]
	private int								_updateInterval;		// 更新のため思考間隔フレーム数
	[SerializeField]
	private int								_startUpdateCount;		// 思考開始時のための初回に思考するカウント数
	[SerializeField]
	private float							_concentrationRate;		// 集中度合

	// ===========================================================
	/// <summary>
	/// 欲求を生成して返す
	/// </summary>
	public NPCDesire createDesire(NPC npc)
	{
		// Arguments follow the NPCDesire constructor's order, not the field order. The NPC
		// coefficient comes before the revenge cart one, and _startUpdateCount and _defaultVal
		// come last.
		return new NPCDesire(createMapCoefficient(npc),
								createPlayerCoefficient(npc),
								createNpcCoefficient(npc),
								createRevengeCartCoefficient(npc),
								_timeCoefficient,
								_priority,
								getStateName(),
								createRcvMsgParam(npc),
								_centerWeight,
								_updateInterval,
								_concentrationRate,
								_startUpdateCount,
								_defaultVal);
	}

	// ===========================================================
	/// <summary>
	/// マップ値係数を生成するして返す
	/// </summary>
	private NPCDef.MapCoefficient createMapCoefficient(NPC npc)
	{
		if (_mapCoefficientData == null)
		{
			return new NPCDef.MapCoefficient();
		}

		return _mapCoefficientData.createMapCoefficient(npc);
	}

	/// <summary>
	/// プレイヤーのステータスパラメータを生成して返す
	/// </summary>
	private NPCDef.PlayerStatusCoefficient createPlayerCoefficient(NPC npc)
	{
		if (_playerCoefficientData == null)
		{
			return new NPCDef.PlayerStatusCoefficient();
		}

		return _playerCoefficientData.createPlayerCoefficient(npc);
	}

	/// <summary>
	/// 敵のステータスパラメータを生成して返す
	/// </summary>
	private NPCDef.NpcStatusCoefficient createNpcCoefficient(NPC npc)
	{
		// With no NPC coefficient asset, a default-constructed NpcStatusCoefficient is used.
		if (_npcCoefficientDatas == null)
		{
			return new NPCDef.NpcStatusCoefficient();
		}

		return _npcCoefficientDatas.createNpcCoefficient(npc);
	}

	/// <summary>
	/// 報復カートのステータスパラメータを生成して返す
	/// </summary>
	private NPCDef.RevengeCartStatusCoefficient createRevengeCartCoefficient(NPC npc)
	{
		if (_revengeCartCoefficientData == null)
		{
			return new NPCDef.RevengeCartStatusCoefficient();
		}

		// The revenge cart asset's factory is called createNpcCoefficient, but it returns a
		// RevengeCartStatusCoefficient.
		return _revengeCartCoefficientData.createNpcCoefficient(npc);
	}
	
	/// <summary>
	/// この欲求で閾値を超えた場合に開始するステート名を返す
	/// </summary>
	private string getStateName()
	{
		// Only the state's name reaches the desire. The state object itself is built separately by
		// NPCAIData.createStates.
		if (_stateData == null)
		{
			return string.Empty;
		}

		return _stateData.stateName;
	}

	/// <summary>
	/// メッセージを受け取った際の各微調整パラメータ達を生成して返す
	/// </summary>
	private NPCDesire.RecieveMessageParam[] createRcvMsgParam(NPC npc)
	{
		// A null or empty list yields null, not an empty array.
		if (_rcvMsgParamDatas == null || _rcvMsgParamDatas.Length <= 0)
		{
			return null;
		}

		NPCDesire.RecieveMessageParam[] param = new NPCDesire.RecieveMessageParam[_rcvMsgParamDatas.Length];
		
		for (int idx = 0; idx < _rcvMsgParamDatas.Length; ++idx)
		{
			RecieveMessageParamData customWeightData = _rcvMsgParamDatas[idx];
			// A null entry leaves a null parameter at the same index.
			if (customWeightData == null)
			{
				continue;
			}
			param[idx] = customWeightData.createRecieveMessageParam(npc);
		}
		return param;
	}
}
