/*
 * A ScriptableObject asset holds enemy state definitions that are edited in the inspector and
 * turns them into runtime state objects. createStates walks each state entry and builds its
 * transitions from the transition entries and their condition data. It then builds the state
 * around a process made for the given enemy. appearStateName and defaultStateName expose the names
 * of two chosen entries.
 */
using UnityEngine;

/// <summary>
/// エネミーAIデータ.
/// </summary>
/// <remarks>
/// インスペクター上で挙動を調整し、画面に関係なく挙動を確認する為のデータ.
/// </remarks>
public class EnemyAIData : ScriptableObject 
{
	/// <summary>
	/// 登場状態名.
	/// </summary>
	public string appearStateName
	{
		get
		{
			// Yields an empty string rather than null when no appear state is assigned.
			return (_appearStateData == null) ? "" : _appearStateData.stateName;
		}
	}

	/// <summary>
	/// デフォルト状態名.
	/// </summary>
	public string defaultStateName
	{
		get
		{
			// Same empty-string fallback as appearStateName, for the default state.
			return (_defaultStateData == null) ? "" : _defaultStateData.stateName;
		}
	}

	/// <summary>
	/// インスペクター上で調整した条件を利用してIFsmStateのインスタンスを生成.
	/// </summary>
	/// <returns>Fsmステートの配列.</returns>
	public IFsmState[] createStates(Enemy enemy)
	{		
		// A missing state array gives null, while an empty array gives an empty states array.
		if (_stateDatas == null)
		{
			return null;
		}

		// ステート数分作成.
		IFsmState[] states = new IFsmState[_stateDatas.Length];

		// Each output slot matches the same index in _stateDatas, and a skipped entry leaves its
		// slot null. For example, three entries with no process data at index 1 return [state,
		// null, state].
		for (int i = 0; i < _stateDatas.Length; i++)
		{
			EnemyStateData stateData = _stateDatas[i];

			// 存在しない場合はスルー.
			if (stateData == null)
			{
				continue;
			}

			// 処理データを取得.
			AbstractEnemyProcessData processData = stateData.processData;

			// 処理データが存在しない場合はスルー.
			if (processData == null)
			{
				continue;
			}
			
			// 遷移データを取得.
			EnemyTransitionData[] transitionDatas = stateData.transitionDatas;

			// 遷移データが存在しない場合はスルー.
			if (transitionDatas == null)
			{
				// A state is built only when it has both process data and a transitions array; an
				// empty transitions array still passes.
				continue;
			}

			// 遷移を作成.
			EnemyTransition[] transitions = new EnemyTransition[transitionDatas.Length];

			// Transitions whose entry or condition data is missing stay null in the array handed
			// to EnemyState.
			for (int i2 = 0; i2 < transitionDatas.Length; i2++)
			{
				EnemyTransitionData transitionData = transitionDatas[i2];

				// 存在しない場合はスルー.
				if (transitionData == null)
				{
					continue;
				}
				
				// 条件を生成.
				AbstractEnemyConditionData conditionData = transitionData.conditionData;
				
				// 存在しない場合はスルー.
				if (conditionData == null)
				{
					continue;
				}

				// 条件を作成.
				transitions[i2] = new EnemyTransition(transitionData.toStateName, transitionData.tag, conditionData.createCondition(), transitionData.act);
			}

			// ステートを作成.
			states[i] = new EnemyState(stateData.stateName, enemy, processData.createProcess(enemy), transitions);
		}

		return states;
	}

	/// <summary>
	/// ステートデータ配列.
	/// </summary>
	[UnityEngine.SerializeField]
	private EnemyStateData[] _stateDatas = null;

	/// <summary>
	/// 登場時に使用する状態.
	/// </summary>
	[UnityEngine.SerializeField]
	private EnemyStateData _appearStateData = null;

	/// <summary>
	/// 通常時に使用する状態.
	/// </summary>
	[UnityEngine.SerializeField]
	private EnemyStateData _defaultStateData = null;
}
