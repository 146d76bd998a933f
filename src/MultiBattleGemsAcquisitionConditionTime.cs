/*
 * Compares the battle log's total battle time with a threshold that is stored in minutes and
 * converted to seconds. If the data is null or doesn't parse, the threshold stays 0, so any
 * positive battle time passes.
 */
using UnityEngine;

/// <summary>
/// マルチジェム獲得条件,時間条件
/// </summary>
public class MultiBattleGemsAcquisitionConditionTime : IMultiBattleGemsAcquisitionCondition{
	private float _needBattleTime;
	//------------------------------------------------------------------------------------------
	/// <summary>
	/// コンストラクタ。
	/// </summary>
	public MultiBattleGemsAcquisitionConditionTime(MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData info){
		if(info == null){
			return;
		}
		float battleTime = 0.0f;
		if(! float.TryParse(info.conditionVal,out battleTime)){
			return;
		}
		// For example, a stored value of 1.5 is converted through minToSec before it is compared
		// with totalBattleTime.
		_needBattleTime = MathUtility.minToSec(battleTime);//「x分」と格納しているため秒になおす
	}

	/// <summary>
	/// ジェムの獲得条件を満たしているか。
	/// </summary>
	public bool isEnable(BattleLog battleLog){
		if(battleLog == null){
			return false;
		}
		//バトル時間が必要値より長いか
		return battleLog.totalBattleTime > _needBattleTime;
	}
}
