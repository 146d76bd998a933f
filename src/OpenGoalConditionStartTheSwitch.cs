/// <summary>
/// Counts the OpenGoalSwitch blocks and hooks their change callback, then opens the goal when all
/// of them are on.
/// </summary>
public class OpenGoalConditionStartTheSwitch : IOpenGoalCondition
{
	//フィールド
	private int _maxSwitchCount;
	private int _switchCnt;
	
	//プロパティ

	public int openGoalValue { get { return _maxSwitchCount; } }
	public int remainingValue { get { return _switchCnt; } }
	
	//コンストラクタ
	public OpenGoalConditionStartTheSwitch()
	{
	}
	
	public void init(StoryBattleScene storyBattleScene)
	{
		BlockController block = storyBattleScene.block;
		
		if (block == null || block.blockCnt <= 0)
		{
			return;
		}
		
		// i holds the block count and n walks the indices.
		for (int i = block.blockCnt, n = 0; n < i; n++)
		{
			OpenGoalSwitch openGoalSwitch = block.getBlock(n) as OpenGoalSwitch;
			
			if (openGoalSwitch == null)
			{
				continue;
			}
			
			openGoalSwitch.setOnChange(new AbstractSwitch.OnChange(onChangeSwitch));
			
			_switchCnt++;
		}
		
		_maxSwitchCount = _switchCnt;
	}
	
	public bool isEnable(StoryBattleScene storyBattleScene)
	{
		return _switchCnt <= 0;
	}
	
	/// <summary>
	/// The count goes down when a switch turns on and back up when it turns off. For example, with
	/// 3 switches and 2 on the count is 1; turning one off makes it 2.
	/// </summary>
	private void onChangeSwitch(bool isEnable)
	{
		if (isEnable)
		{
			_switchCnt--;
		}
		else
		{
			_switchCnt++;
		}
	}
}
