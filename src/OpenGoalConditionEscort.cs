/// <summary>
/// Opens the goal the first time the escort goal reports enabled, then latches that result.
/// </summary>
public class OpenGoalConditionEscort : IOpenGoalCondition
{
	//フィールド
	private EscortTargetGoal _escortTargetGoal;
	private bool _isCleared;
	private int _maxEscortCount;
	
	//プロパティ

	public int openGoalValue { get { return _maxEscortCount; } }
	public int remainingValue { get { return 1; } }

	//メソッド
	public OpenGoalConditionEscort()
	{
	}
	
	public void init(StoryBattleScene storyBattleScene)
	{
		_escortTargetGoal = storyBattleScene.escortTargetGoal;
		
		_maxEscortCount = storyBattleScene.escortTarget.getActiveEscortTargetCount();
	}
	
	public bool isEnable(StoryBattleScene storyBattleScene)
	{
		if (_isCleared)
		{
			return true;
		}
		
		if (_escortTargetGoal == null || !_escortTargetGoal.isEnable())
		{
			return false;
		}
		
		// Runs only once, because _isCleared returns early on every later call.
		_escortTargetGoal.conditionAchieved();
		
		_isCleared = true;
		
		return true;
	}
}
