/*
 * Turns a story map's open-goal type into the matching condition object, or null for no data, an
 * unhandled type, or a time value that does not parse. Each condition is built with only its
 * constructor. The caller still has to call init with the battle scene before using isEnable,
 * since counts, listeners and timers are set up there. Only the time condition reads openGoalVal
 * from the map data.
 */
using UnityEngine;

public static class OpenGoalConditionFactory
{
	//パブリック関数
	public static IOpenGoalCondition createOpenGoalCondition(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
	{
		if (storyMapInfo == null)
		{
			return null;
        }
		
		switch (storyMapInfo.openGoalType)
		{
		case StoryMapInfoTypedef.OPEN_GOAL_TYPE.ANNIHILATE_THE_ENEMY:
			return createAnnihilateTheEnemy(storyMapInfo);
		case StoryMapInfoTypedef.OPEN_GOAL_TYPE.TIME:
			return createTime(storyMapInfo);
		case StoryMapInfoTypedef.OPEN_GOAL_TYPE.START_THE_SWITCH:
			return createStartTheSwitch(storyMapInfo);
		case StoryMapInfoTypedef.OPEN_GOAL_TYPE.ESCORT:
			return createEscort(storyMapInfo);
		case StoryMapInfoTypedef.OPEN_GOAL_TYPE.COLLECT_ITEM:
			return createCollect(storyMapInfo);
        case StoryMapInfoTypedef.OPEN_GOAL_TYPE.DEFEAT_THE_BOSS_NPC:
            return createDefeatTheBossNPC(storyMapInfo);
        case StoryMapInfoTypedef.OPEN_GOAL_TYPE.DEFEAT_THE_BOSS_ROBOT:
            return createDefeatTheBossRobot(storyMapInfo);
		}

        // Any type not listed above gives no condition.
        return null;
	}
	
	//プライベート関数
	private static OpenGoalConditionAnnihilateTheEnemy createAnnihilateTheEnemy(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
	{
		return new OpenGoalConditionAnnihilateTheEnemy();
	}
	
	private static OpenGoalConditionTime createTime(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
	{
		float time = 0.0f;
		
		// float.TryParse uses the current culture's number format. For example, "90" gives 90
		// seconds, while unparsable text gives null rather than a zero timer.
		if (!float.TryParse(storyMapInfo.openGoalVal, out time))
		{
			return null;
		}
		
		return new OpenGoalConditionTime(time);
	}
	
	private static OpenGoalConditionStartTheSwitch createStartTheSwitch(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
	{
		return new OpenGoalConditionStartTheSwitch();
	}
	
	private static OpenGoalConditionEscort createEscort(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
	{
		return new OpenGoalConditionEscort();
	}
	
	private static OpenGoalConditionCollect createCollect(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
	{
		return new OpenGoalConditionCollect();
    }


    private static OpenGoalConditionDefeatTheBossNPC createDefeatTheBossNPC(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
    {
        return new OpenGoalConditionDefeatTheBossNPC();
    }


    private static OpenGoalConditionDefeatTheBossRobot createDefeatTheBossRobot(StoryMapInfoDataTable.StoryMapInfoData storyMapInfo)
    {
        return new OpenGoalConditionDefeatTheBossRobot();
    }
}
