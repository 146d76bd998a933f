/*
 * Totals putBombCount across the player action logs, leaving out indices set in the NPC bit set,
 * and passes when the total is greater than an integer parsed from the condition data. If the data
 * is null or doesn't parse, the threshold stays 0 and every player is counted, so one bomb placed
 * is enough.
 */
using UnityEngine;

/// <summary>
/// マルチジェム獲得条件,プレイヤー爆弾設置回数条件
/// </summary>
public class MultiBattleGemsAcquisitionConditionPutBombCount : IMultiBattleGemsAcquisitionCondition{
	private int _needPutBombCount;
	private Bit8 _npcPlayerIndexBits = new Bit8();
	//------------------------------------------------------------------------------------------
	/// <summary>
	/// コンストラクタ。
	/// </summary>
	public MultiBattleGemsAcquisitionConditionPutBombCount(MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData info,Bit8 npcPlayerIndexBits){
		if(info == null){
			return;
		}
		int putBombCount = 0;
		if(! int.TryParse(info.conditionVal,out putBombCount)){
			return;
		}
		_needPutBombCount = putBombCount;
		_npcPlayerIndexBits = npcPlayerIndexBits;
	}

	/// <summary>
	/// ジェムの獲得条件を満たしているか。
	/// </summary>
	public bool isEnable(BattleLog battleLog){
		// Strictly greater: with a threshold of 5, the non-NPC players together need 6 placements.
		return getTotalPlayerPutBombCount(battleLog) > _needPutBombCount;
	}
	//プレイヤーの合計爆弾設置回数を取得する
	private int getTotalPlayerPutBombCount(BattleLog battleLog){
		if(battleLog == null){
			return 0;
		}
		Player.ActionLog[] actionLogs = battleLog.playerActionLogs;
		if(actionLogs == null){
			return 0;
		}
		int putBombCount = 0;
		for(int i = 0;i < actionLogs.Length;i++){
			// Action log index i is used as the player index when checking the NPC bits.
			if(_npcPlayerIndexBits.isUp(i)){
				continue;
			}
			Player.ActionLog actionLog = actionLogs[i];
			//爆弾設置回数加算
			putBombCount += actionLog.putBombCount;
		}
		// Example: counts [3, 4, 2] with index 2 set as NPC give a total of 7.
		return putBombCount;
	}
}
