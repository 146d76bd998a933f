/// <summary>
/// Opens the goal when the boss robot controller reports clear, and stays false if no controller
/// was taken at init.
/// </summary>
public class OpenGoalConditionDefeatTheBossRobot : IOpenGoalCondition
{
	//フィールド
	private BossRobotController _bossRobot;

	//プロパティ

	public int openGoalValue { get { return 1; } }
	public int remainingValue { get { return 1; } }

	//メソッド
	public OpenGoalConditionDefeatTheBossRobot()
	{
	}
	
	public void init(StoryBattleScene storyBattleScene)
	{
		if (storyBattleScene == null)
		{
			return;
		}

		_bossRobot = storyBattleScene.bossRobot;
	}
	
	public bool isEnable(StoryBattleScene storyBattleScene)
	{
		if (_bossRobot == null)
		{
			return false;
		}
			
		return _bossRobot.isClear;
	}
}
