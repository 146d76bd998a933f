/*
 * Passes when a battle log records more deaths caused by other players than a threshold parsed as
 * an integer from the condition data. If the data is null or doesn't parse, the threshold stays 0,
 * so any single such death passes.
 */
using UnityEngine;

/// <summary>
/// マルチジェム獲得条件,プレイヤーに潰された回数条件
/// </summary>
public class MultiBattleGemsAcquisitionConditionDeadByOtherPlayer : IMultiBattleGemsAcquisitionCondition{
	private int _needDeadByOtherPlayerCount;
	//------------------------------------------------------------------------------------------
	/// <summary>
	/// コンストラクタ。
	/// </summary>
	public MultiBattleGemsAcquisitionConditionDeadByOtherPlayer(MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData info){
		if(info == null){
			return;
		}
		int deadByOtherPlayerCount = 0;
		if(! int.TryParse(info.conditionVal,out deadByOtherPlayerCount)){
			return;
		}
		_needDeadByOtherPlayerCount = deadByOtherPlayerCount;
	}

	/// <summary>
	/// ジェムの獲得条件を満たしているか。
	/// </summary>
	public bool isEnable(BattleLog battleLog){
		if(battleLog == null){
			return false;
		}
		//プレイヤーに潰された回数が必要値より多いか
		return battleLog.totalDeadByOtherPlayerCount > _needDeadByOtherPlayerCount;
	}
}
