/// <summary>
/// Opens the goal when no NPC is still standing. An NPC counts as down if its slot is empty, it has
/// no player, or its player is dead, so a scene with zero NPCs opens at once.
/// </summary>
public class OpenGoalConditionDefeatTheBossNPC : IOpenGoalCondition
{
	//フィールド
    private NPCController _npc;
	
	//プロパティ

	public int openGoalValue { get { return 1; } }
	public int remainingValue { get { return 1; } }
	
	
	//メソッド
	public OpenGoalConditionDefeatTheBossNPC()
	{
	}
	
	public void init(StoryBattleScene storyBattleScene)
	{
		if (storyBattleScene == null)
		{
			return;
		}

        _npc = storyBattleScene.npc;
	}
	
	public bool isEnable(StoryBattleScene storyBattleScene)
    {
        // Stays false if init never ran or was given a null scene.
        if (_npc == null)
        {
            return false;
        }

        for (int i = 0; i < _npc.npcCount; i++)
        {
            NPC npc = _npc.getNPC(i);

            if (npc == null || npc.player == null || npc.player.isDead)
            {
                continue;
            }

            return false;
        }
			
		return true;
	}
}
