/*
 * Defines the condition assets. Each AbstractNPCConditionData subclass turns its serialized
 * settings into a newly constructed INPCCondition in createCondition. The And, Or and Not assets
 * hold other condition assets and build them recursively, so one asset graph yields a condition
 * tree. The remaining classes are leaves that pass their fields straight to a constructor. The npc
 * argument is only forwarded to nested assets (child conditions, map or player coefficient data)
 * and is otherwise ignored.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// 条件を処理する抽象クラス
/// </summary>
public abstract class AbstractNPCConditionData : ScriptableObject
{
	/// <summary>
	/// Called by process assets, message-parameter assets and the And, Or and Not assets while they
	/// build. Each implementation below returns a new object per call.
	/// </summary>
	public abstract INPCCondition createCondition(NPC npc);
}

/// <summary>
/// AND条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcAndConditionDataName", menuName = "Create NPC/Condition/And")]
public class NPCConditionAndData : AbstractNPCConditionData
{
	[SerializeField]
	private AbstractNPCConditionData[]	_conditionDatas;	// 対象の条件達

	public override INPCCondition createCondition(NPC npc)
	{
		INPCCondition[] conditions = null;

		// A null or empty list leaves conditions null, so NPCConditionAnd receives null rather
		// than an empty array.
		if (_conditionDatas != null && _conditionDatas.Length > 0)
		{
			conditions = new INPCCondition[_conditionDatas.Length];

			for (int idx = 0, num = _conditionDatas.Length; idx < num; ++idx)
			{
				AbstractNPCConditionData conditionData = _conditionDatas[idx];
				// An unset entry becomes a null slot at the same index. For example, [A, null]
				// builds [condition of A, null].
				if (conditionData == null)
				{
					continue;
				}
				conditions[idx] = conditionData.createCondition(npc);
			}
		}
		return new NPCConditionAnd(conditions);
	}
}

/// <summary>
/// 汎用的なTrueを返す条件クラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcConditionTrueDataName", menuName = "Create NPC/Condition/True")]
public class NPCConditionTrueData : AbstractNPCConditionData
{
	public override INPCCondition createCondition(NPC npc)
	{
		// Has no settings, and the npc is not used.
		return new NPCConditionTrue();
	}
}

/// <summary>
/// バトルステージ中央付近にいるかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcConditionAroundCenterDataName", menuName = "Create NPC/Condition/AroundCenter")]
public class NPCConditionAroundCenterData : AbstractNPCConditionData
{
	[SerializeField]
	private float	_threshold;	// 中心からの距離閾値

	public override INPCCondition createCondition(NPC npc)
	{
		// The threshold is passed exactly as stored.
		return new NPCConditionAroundCenter(_threshold);
	}
}

/// <summary>
/// 炎上ブロック延長上に自身がいるかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcConditionBlockInFireReachDataName", menuName = "Create NPC/Condition/BlockInReachFire")]
public class NPCConditionBlockInReachFireData : AbstractNPCConditionData
{
	[SerializeField]
	private Bit32	_searchOptions = new Bit32();	// 破壊対象ブロックのステートオプションによる検索対象設定

	public override INPCCondition createCondition(NPC npc)
	{
		// The search-option bits are handed to the condition as they are held by this asset.
		return new NPCConditionBlockInReachFire(_searchOptions);
	}
}

/// <summary>
/// バリーボムを持ちかつ投げれるかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcBombThrowableDataName", menuName = "Create NPC/Condition/BombThrowable")]
public class NPCConditionBombThrowableData : AbstractNPCConditionData
{
	public override INPCCondition createCondition(NPC npc)
	{
		return new NPCConditionBombThrowable();
	}
}

/// <summary>
/// 危険地帯にいるかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcDangerDataName", menuName = "Create NPC/Condition/Danger")]
public class NPCConditionDangerData : AbstractNPCConditionData
{
	[SerializeField]
	private int	_distance;	// 距離

	public override INPCCondition createCondition(NPC npc)
	{
		// The distance is passed unchanged, and the npc is ignored.
		return new NPCConditionDanger(_distance);
	}
}

/// <summary>
/// 脱出可能箇所があるかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcEscapableDataName", menuName = "Create NPC/Condition/Escapable")]
public class NPCConditionEscapableData : AbstractNPCConditionData
{
	public override INPCCondition createCondition(NPC npc)
	{
		return new NPCConditionEscapable();
	}
}

/// <summary>
/// 指定エリア・距離内にチェック対象エンティティが存在するかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcConditionExistInRangeDataName", menuName = "Create NPC/Condition/ExistInRange")]
public class NPCConditionExistInRangeData : AbstractNPCConditionData
{
	[SerializeField]
	private NPCConditionExistInRange.DISTANCE_TYPE	_distanceType;	// 距離算出タイプ
	[SerializeField]
	private int	_distance;	// 距離

	[SerializeField]
	private Bit32	_checkTarget = new Bit32();	// 対象の種類（配置物・対象プレイヤー含む）
	
	public override INPCCondition createCondition(NPC npc)
	{
		// Arguments go in constructor order (distance type, target bits, distance), which differs
		// from the field declaration order.
		return new NPCConditionExistInRange(_distanceType, _checkTarget, _distance);
	}
}

/// <summary>
/// 自身以外のプレイヤーが存在するかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcConditionExistOtherPlayerDataName", menuName = "Create NPC/Condition/ExistOtherPlayer")]
public class NPCConditionExistOtherPlayerData : AbstractNPCConditionData
{
	public override INPCCondition createCondition(NPC npc)
	{
		return new NPCConditionExistOtherPlayer();
	}
}

/// <summary>
/// 高さを比較する条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcConditionHeightDataName", menuName = "Create NPC/Condition/Height")]
public class NPCConditionHeightData : AbstractNPCConditionData
{
	[SerializeField]
	private int						_height;						// 高さ
	/// <summary>
	/// A new asset compares with EQUAL until it is changed in the inspector.
	/// </summary>
	[SerializeField]
	private NPCDef.COMPARISON_TYPE	_comparisonType = NPCDef.COMPARISON_TYPE.EQUAL;	// 比較タイプ

	public override INPCCondition createCondition(NPC npc)
	{
		// Height first, then comparison type. The npc is not used.
		return new NPCConditionHeight(_height, _comparisonType);
	}
}

/// <summary>
/// チェック対象プレイヤーよりも高い位置にいるかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcInHigherDataName", menuName = "Create NPC/Condition/InHigher")]
public class NPCConditionInHigherData : AbstractNPCConditionData
{
	[SerializeField]
	private int	_distance;	// チェック対象プレイヤーから指定距離以内をチェック

	public override INPCCondition createCondition(NPC npc)
	{
		// The distance limit around the checked player is passed as stored.
		return new NPCConditionInHigher(_distance);
	}
}

/// <summary>
/// 三叉路にいるかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcInJunctionDataName", menuName = "Create NPC/Condition/InJunction")]
public class NPCConditionInJunctionData : AbstractNPCConditionData
{
	public override INPCCondition createCondition(NPC npc)
	{
		return new NPCConditionInJunction();
	}
}

/// <summary>
/// 広い場所にいるかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcInWideLocationDataName", menuName = "Create NPC/Condition/InWideLocation")]
public class NPCConditionInWideLocationData : AbstractNPCConditionData
{
	public override INPCCondition createCondition(NPC npc)
	{
		return new NPCConditionInWideLocation();
	}
}

/// <summary>
/// ボムリロード済みかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcIsReloadedBombDataName", menuName = "Create NPC/Condition/IsReloadedBomb")]
public class NPCConditionIsReloadedBombData : AbstractNPCConditionData
{
	public override INPCCondition createCondition(NPC npc)
	{
		return new NPCConditionIsReloadedBomb();
	}
}

/// <summary>
/// チェック対象プレイヤーよりも壊せるブロックが多いかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcInHigherDataName", menuName = "Create NPC/Condition/ManyMoreBreakableBlock")]
public class NPCConditionManyMoreBreakableBlockData : AbstractNPCConditionData
{
	public override INPCCondition createCondition(NPC npc)
	{
		return new NPCConditionManyMoreBreakableBlock();
	}
}

/// <summary>
/// 現在地のマップ値をチェックするか条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcConditionMapValueDataName", menuName = "Create NPC/Condition/MapValue")]
public class NPCConditionMapValueData : AbstractNPCConditionData
{
	[SerializeField]
	private MapCoefficientData			_mapCoefficientData;	// マップ好ポイント設定パラメータ
	[SerializeField]
	private NPCConditionMapValue.TYPE	_type;					// チェックタイプ

	public override INPCCondition createCondition(NPC npc)
	{
		// The map coefficient is built first and passed together with the check type.
		return new NPCConditionMapValue(createMapCoefficient(npc), _type);
	}

	// ===========================================================
	/// <summary>
	/// マップ値係数を生成するして返す
	/// </summary>
	private NPCDef.MapCoefficient createMapCoefficient(NPC npc)
	{
		// With no map coefficient asset, a default-constructed MapCoefficient is used, so the
		// condition is never built without one.
		if (_mapCoefficientData == null)
		{
			return new NPCDef.MapCoefficient();
		}

		return _mapCoefficientData.createMapCoefficient(npc);
	}
}

/// <summary>
/// 対象の条件を否定処理する条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcNotConditionDataName", menuName = "Create NPC/Condition/Not")]
public class NPCConditionNotData : AbstractNPCConditionData
{
	[SerializeField]
	private AbstractNPCConditionData	_conditionData;	// 対象の条件

	public override INPCCondition createCondition(NPC npc)
	{
		// An unset inner condition is passed to NPCConditionNot as null.
		return new NPCConditionNot(_conditionData != null ? _conditionData.createCondition(npc) : null);
	}
}

/// <summary>
/// OR条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcOrConditionDataName", menuName = "Create NPC/Condition/Or")]
public class NPCConditionOrData : AbstractNPCConditionData
{
	[SerializeField]
	private AbstractNPCConditionData[]	_conditionDatas;	// 対象の条件達

	public override INPCCondition createCondition(NPC npc)
	{
		INPCCondition[] conditions = null;

		// Uses the same rules as the And asset: a null or empty list hands NPCConditionOr a null
		// array.
		if (_conditionDatas != null && _conditionDatas.Length > 0)
		{
			conditions = new INPCCondition[_conditionDatas.Length];

			for(int idx = 0, num = _conditionDatas.Length; idx < num; ++idx)
			{
				AbstractNPCConditionData conditionData = _conditionDatas[idx];
				// A null entry keeps its index as a null slot.
				if (conditionData == null)
				{
					continue;
				}
				conditions[idx] = conditionData.createCondition(npc);
			}
		}
		return new NPCConditionOr(conditions);
	}
}

/// <summary>
/// チェック対象プレイヤーが炎上ブロック攻撃受け範囲内にいるかをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcConditionPlayerInReachFireDataName", menuName = "Create NPC/Condition/PlayerInReachFire")]
public class NPCConditionPlayerInReachFireData : AbstractNPCConditionData
{
	[SerializeField]
	private NPCConditionPlayerInReachFire.TYPE	_type;	// チェックタイプ

	public override INPCCondition createCondition(NPC npc)
	{
		return new NPCConditionPlayerInReachFire(_type);
	}
}

/// <summary>
/// プレイヤーステータスをチェックする条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcConditionPlayerStatusDataName", menuName = "Create NPC/Condition/PlayerStatus")]
public class NPCConditionPlayerStatusData : AbstractNPCConditionData
{
	[SerializeField]
	private PlayerCoefficientData	_playerCoefficientData;	// プレイヤー重要度設定ステータスパラメータ

	public override INPCCondition createCondition(NPC npc)
	{
		// The player coefficient is built before the condition is constructed.
		return new NPCConditionPlayerStatus(createPlayerCoefficient(npc));
	}

	// ===========================================================
	/// <summary>
	/// プレイヤーのステータスパラメータを生成して返す
	/// </summary>
	private NPCDef.PlayerStatusCoefficient createPlayerCoefficient(NPC npc)
	{
		// With no player coefficient asset, a default-constructed PlayerStatusCoefficient is
		// passed instead.
		if (_playerCoefficientData == null)
		{
			return new NPCDef.PlayerStatusCoefficient();
		}

		return _playerCoefficientData.createPlayerCoefficient(npc);
	}
}

/// <summary>
/// ランダム（対象NPCが被る可能性があるので注意）を返す条件を扱うクラス
/// </summary>
[Serializable, CreateAssetMenu(fileName = "npcConditionRandomDataName", menuName = "Create NPC/Condition/Random")]
public class NPCConditionRandomData : AbstractNPCConditionData
{
	[SerializeField]
	private float	_percent = 0.0f;	// ランダムの割合

	public override INPCCondition createCondition(NPC npc)
	{
		// The percent value goes to NPCConditionRandom unchanged. A new asset holds 0.0f.
		return new NPCConditionRandom(_percent);
	}
}
