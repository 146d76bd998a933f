/*
 * Sums the moveDistance of each player action log whose index is not set in the NPC bit set, and
 * passes when the total is greater than a distance parsed from the condition data. If the data is
 * null or doesn't parse, the constructor returns early. The threshold then stays 0 and the empty
 * default Bit8 is kept, so every player is counted.
 */
using UnityEngine;

/// <summary>
/// マルチジェム獲得条件,プレイヤー移動距離条件
/// </summary>
public class MultiBattleGemsAcquisitionConditionMovingDistance : IMultiBattleGemsAcquisitionCondition{
	private float _needPlayerMovingDistance;
	/// <summary>
	/// The default is replaced only when the threshold parses. With the default, every index is
	/// counted.
	/// </summary>
	private Bit8 _npcPlayerIndexBits = new Bit8();
	//------------------------------------------------------------------------------------------
	/// <summary>
	/// コンストラクタ。
	/// </summary>
	public MultiBattleGemsAcquisitionConditionMovingDistance(MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData info,Bit8 npcPlayerIndexBits){
		if(info == null){
			return;
		}
		float playerMovingDistance = 0.0f;
		if(! float.TryParse(info.conditionVal,out playerMovingDistance)){
			return;
		}
		_needPlayerMovingDistance = playerMovingDistance;
		_npcPlayerIndexBits = npcPlayerIndexBits;
	}

	/// <summary>
	/// ジェムの獲得条件を満たしているか。
	/// </summary>
	public bool isEnable(BattleLog battleLog){
		// Strictly greater. For example, a total of exactly the threshold does not pass.
		return getTotalPlayerMovingDistance(battleLog) > _needPlayerMovingDistance;
	}
	//プレイヤーの合計移動距離を取得する
	private float getTotalPlayerMovingDistance(BattleLog battleLog){
		if(battleLog == null){
			return 0.0f;
		}
		Player.ActionLog[] actionLogs = battleLog.playerActionLogs;
		if(actionLogs == null){
			return 0.0f;
		}
		float distance = 0;
		for(int i = 0;i < actionLogs.Length;i++){
			// Array index i is treated as the player index. Indices for which isUp is true are
			// left out of the sum.
			if(_npcPlayerIndexBits.isUp(i)){
				continue;
			}
			Player.ActionLog actionLog = actionLogs[i];
			//距離加算		
			distance += actionLog.moveDistance;
		}
		// Example: distances [10, 5, 20] with index 1 set as NPC give a total of 30.
		return distance;
	}
}
