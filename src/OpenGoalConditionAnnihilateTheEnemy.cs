/// <summary>
/// Opens the goal once no enemy is left alive; openGoalValue is the living count taken at init, and
/// remainingValue is always 1.
/// </summary>
public class OpenGoalConditionAnnihilateTheEnemy : IOpenGoalCondition
{
	//フィールド
	private int _maxEnemyCount;
	
	//プロパティ

	public int openGoalValue { get { return _maxEnemyCount; } }
	public int remainingValue { get { return 1; } }
	
	//コンストラクタ
	public OpenGoalConditionAnnihilateTheEnemy()
	{
	}
	
	public void init(StoryBattleScene storyBattleScene)
	{
		_maxEnemyCount = storyBattleScene.enemy.getLivingCount();
	}
	
	public bool isEnable(StoryBattleScene storyBattleScene)
	{
		return storyBattleScene.enemy.getLivingCount() <= 0;
	}
}
