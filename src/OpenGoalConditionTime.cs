/*
 * Opens the goal when the scene timer, started at init with the parsed seconds, runs down to zero
 * or below.
 */
using UnityEngine;

public class OpenGoalConditionTime : IOpenGoalCondition
{
	//フィールド
	private float _time;
	private float _remainingTime;
	
	//プロパティ
	public int openGoalValue { get { return Mathf.FloorToInt(_time); } }
	/// <summary>
	/// The value is floored, so 0.4 seconds left shows 0 while isEnable is still false.
	/// </summary>
	public int remainingValue { get { return Mathf.FloorToInt(_remainingTime); } }
	
	//コンストラクタ
	public OpenGoalConditionTime(float time)
	{
		_time = time;
	}
	
	public void init(StoryBattleScene storyBattleScene)
	{
		storyBattleScene.timer.init(_time);
		
		_remainingTime = _time;
	}
	
	public bool isEnable(StoryBattleScene storyBattleScene)
	{
		// The remaining time is refreshed only here, so remainingValue holds the value from the
		// last isEnable call.
		_remainingTime = storyBattleScene.timer.timer;
		
		return _remainingTime <= 0.0f;
	}
}
