/// <summary>
/// What a story stage asks of the player before its goal opens (defeat every enemy, collect the
/// keys, start the switches, escort, defeat the boss, outlast the timer). OpenGoalConditionFactory
/// makes one from the stage's map info; StoryBattleScene inits it and polls it, and the UI shows
/// its values.
/// </summary>
public interface IOpenGoalCondition
{
	/// <summary>The amount the stage asks for, as the progress UI shows it.</summary>
	int openGoalValue { get; }

	/// <summary>The amount still left, as the stage counter shows it.</summary>
	int remainingValue { get; }

	/// <summary>Reads the stage's starting state from the scene.</summary>
	void init(StoryBattleScene storyBattleScene);

	/// <summary>Whether the goal may open now.</summary>
	bool isEnable(StoryBattleScene storyBattleScene);
}
