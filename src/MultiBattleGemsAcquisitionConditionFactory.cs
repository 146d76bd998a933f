/*
 * Builds a MultiBattleGemsAcquisitionCondition from a multi map or GP map entry. Each of the map's
 * condition keys is looked up in MapDataManager, then sent by its condition type to a creator held
 * in a static dictionary. Each creator wraps the data in a concrete condition class. NPC player
 * bits go only to the per-player conditions (bomb count and moving distance), which use them to
 * leave out those players. Keys that fail to resolve leave null slots in the condition array. The
 * evaluator skips null slots, so those keys count as unmet without changing the required
 * achievement count.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// マルチジェム獲得条件,ファクトリー
/// </summary>
public static class MultiBattleGemsAcquisitionConditionFactory{
	/// <summary>
	/// 条件生成情報
	/// </summary>
	private struct CreateConditionInfo{
		/// <summary>
		/// The data row for one condition. Its conditionType picks the creator.
		/// </summary>
		public MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData conditionInfo;
		/// <summary>
		/// Passed through to the per-player conditions as the set of player indices to leave out of
		/// their totals.
		/// </summary>
		public Bit8 npcIndecies;
	}
	private delegate IMultiBattleGemsAcquisitionCondition CreateCondition(CreateConditionInfo createConditionInfo);
	/// <summary>
	/// Built once in the static constructor and only read after that. A condition type missing from
	/// this table produces no condition.
	/// </summary>
	private static readonly Dictionary<MultiBattleGemsAcquisitionConditionInfoTypedef.CONDITION_TYPE,CreateCondition> CREATE_CONDITIONS;
	//------------------------------------------------------------------------------------------
	/// <summary>
	/// コンストラクタ。
	/// </summary>
	static MultiBattleGemsAcquisitionConditionFactory(){
		var createConditions = new Dictionary<MultiBattleGemsAcquisitionConditionInfoTypedef.CONDITION_TYPE,CreateCondition>();
			// Dictionary.Add throws on a duplicate key, so registering the same type twice would
			// fail the static constructor.
			createConditions.Add(MultiBattleGemsAcquisitionConditionInfoTypedef.CONDITION_TYPE.TIME,createConditionTime);
			createConditions.Add(MultiBattleGemsAcquisitionConditionInfoTypedef.CONDITION_TYPE.PUT_BOMB_COUNT,createConditionPutBombCount);
			createConditions.Add(MultiBattleGemsAcquisitionConditionInfoTypedef.CONDITION_TYPE.MOVING_DISTANCE,createConditionMovingDistance);
			createConditions.Add(MultiBattleGemsAcquisitionConditionInfoTypedef.CONDITION_TYPE.DEAD_BY_OTHER_PLAYER,createConditionDeadByOtherPlayer);
		CREATE_CONDITIONS = createConditions;
	}
	/// <summary>
	/// マルチマップ情報を元に、獲得条件を生成する
	/// </summary>
	public static MultiBattleGemsAcquisitionCondition createGetGemsAcquisitionCondition(MultiMapInfoDataTable.MultiMapInfoData mapInfo,MapDataManager mdMgr,Bit8 npcIndecies){
		if(mapInfo == null){
			return null;
		}
		// Both map tables expose the same key and count fields, so both overloads share one
		// builder.
		return createGetGemsAcquisitionConditionInternal(mapInfo.gemsAcquisitionConditionKeys,mapInfo.gemsAcquisitionConditionRequiredAchievementCount,mdMgr,npcIndecies); 
	}
	/// <summary>
	/// GPマップ情報を元に、獲得条件を生成する
	/// </summary>
	public static MultiBattleGemsAcquisitionCondition createGetGemsAcquisitionCondition(GPMapInfoDataTable.GPMapInfoData mapInfo,MapDataManager mdMgr,Bit8 npcIndecies){
		if(mapInfo == null){
			return null;
		}
		// Same path as the multi map overload, but reading the GP map's fields.
		return createGetGemsAcquisitionConditionInternal(mapInfo.gemsAcquisitionConditionKeys,mapInfo.gemsAcquisitionConditionRequiredAchievementCount,mdMgr,npcIndecies); 
	}
	/// <summary>
	/// ジェム獲得条件を生成する
	/// </summary>
	public static MultiBattleGemsAcquisitionCondition createGetGemsAcquisitionConditionInternal(
		string[] gemsAcquisitionConditionKeys,
		int gemsAcquisitionConditionRequiredAchievementCount,
		MapDataManager mdMgr,
		Bit8 npcIndecies
	){
		// A null key list or a null MapDataManager gives no condition object at all, not an empty
		// one.
		if(gemsAcquisitionConditionKeys == null){
			return null;
		}
		if(mdMgr == null){
			return null;
		}
		// The array has one slot per key, so slot i always corresponds to key i even when some
		// slots stay null.
		IMultiBattleGemsAcquisitionCondition[] conditions = new IMultiBattleGemsAcquisitionCondition[gemsAcquisitionConditionKeys.Length];
		for(int i = 0;i < gemsAcquisitionConditionKeys.Length;i++){
			//ジェム獲得条件情報
			string gemAcquisitionConditionKey = gemsAcquisitionConditionKeys[i];
			MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData gemAcquisitionConditionInfo = mdMgr.getGemAcquisitionCondition(gemAcquisitionConditionKey);
			if(gemAcquisitionConditionInfo == null){
				// An unknown key leaves its slot null. Example: with keys [a, b, c], b not found
				// and a required count of 3, the condition can never be met.
				continue;
			}
			//条件
			IMultiBattleGemsAcquisitionCondition condition = MultiBattleGemsAcquisitionConditionFactory.createCondition(new CreateConditionInfo(){conditionInfo=gemAcquisitionConditionInfo,npcIndecies=npcIndecies});
			conditions[i] = condition;
		}
		// The required count is passed on unchanged; it is not lowered to match null slots.
		return new MultiBattleGemsAcquisitionCondition(conditions,gemsAcquisitionConditionRequiredAchievementCount); 
	}
	//条件生成
	private static IMultiBattleGemsAcquisitionCondition createCondition(CreateConditionInfo createConditionInfo){
		MultiBattleGemsAcquisitionConditionInfoDataTable.MultiBattleGemsAcquisitionConditionInfoData gemAcquisitionConditionInfo = createConditionInfo.conditionInfo;
		if(gemAcquisitionConditionInfo == null){
			return null;
		}
		CreateCondition createCondition = null;
		// Types with no registered creator return null, which leaves that slot empty.
		if(! CREATE_CONDITIONS.TryGetValue(gemAcquisitionConditionInfo.conditionType,out createCondition)){
			return null;
		}
		// Calls the delegate found for the type. Each creator builds a new condition instance.
		return createCondition(createConditionInfo);
	}
	private static IMultiBattleGemsAcquisitionCondition createConditionTime(CreateConditionInfo createConditionInfo){
		return new MultiBattleGemsAcquisitionConditionTime(createConditionInfo.conditionInfo);
	}
	private static IMultiBattleGemsAcquisitionCondition createConditionPutBombCount(CreateConditionInfo createConditionInfo){
		return new MultiBattleGemsAcquisitionConditionPutBombCount(createConditionInfo.conditionInfo,createConditionInfo.npcIndecies);
	}
	private static IMultiBattleGemsAcquisitionCondition createConditionMovingDistance(CreateConditionInfo createConditionInfo){
		return new MultiBattleGemsAcquisitionConditionMovingDistance(createConditionInfo.conditionInfo,createConditionInfo.npcIndecies);
	}
	private static IMultiBattleGemsAcquisitionCondition createConditionDeadByOtherPlayer(CreateConditionInfo createConditionInfo){
		return new MultiBattleGemsAcquisitionConditionDeadByOtherPlayer(createConditionInfo.conditionInfo);
	}
}
