/// <summary>
/// マルチバトルジェム獲得条件
/// </summary>
public class MultiBattleGemsAcquisitionCondition{
	/// <summary>
	/// Entries may be null; isEnable skips those, so a null entry counts as an unmet condition.
	/// </summary>
	private IMultiBattleGemsAcquisitionCondition[] _conditions;
	private int _requiredAchievementCount;
	//--------------------------------------------------------------------
	/// コンストラクタ
	//--------------------------------------------------------------------
	public MultiBattleGemsAcquisitionCondition(IMultiBattleGemsAcquisitionCondition[] conditions,int requiredAchievementCount){
		_conditions = conditions;
		_requiredAchievementCount = requiredAchievementCount;
	}
	/// <summary>
	/// ジェムの獲得条件を満たしているか。
	/// </summary>
	public bool isEnable(BattleLog battleLog){
		// A null log or a null condition array never qualifies, whatever the required count.
		if(battleLog == null || _conditions == null){
			return false;
		}
		int conditionsAchievementCount = 0;
		for(int i = 0;i < _conditions.Length;i++){
			var condition = _conditions[i];
			if(condition == null || ! condition.isEnable(battleLog)){
				continue;
			}
			//達成した条件数をカウント
			conditionsAchievementCount++;
		}
		// Example: with 3 conditions, 2 of them passing and a required count of 2, this returns
		// true. A required count of 0 or less returns true for any non-null log and array.
		return conditionsAchievementCount >= _requiredAchievementCount;
	}
}
