/// <summary>
/// Opens the goal once every key item on the map has been picked up, counting down as it listens to
/// player actions.
/// </summary>
public class OpenGoalConditionCollect : IOpenGoalCondition, Player.IActionListener
{
	//フィールド
	private int _maxKeyCnt;
	private int _keyItemCnt;
	
	//プロパティ
	public int openGoalValue { get { return _maxKeyCnt; } }
	public int remainingValue { get { return _keyItemCnt; } }
	
	//コンストラクタ
	public OpenGoalConditionCollect()
	{
	}
	
	public void init(StoryBattleScene storyBattleScene)
	{
		if (storyBattleScene == null || storyBattleScene.item == null || storyBattleScene.item.items == null)
		{
			return;
		}
		
		foreach (Item item in storyBattleScene.item.items)
		{
            // Only KEY items count. If there are none, isEnable is true from the start.
            if (item == null || item.type != ItemTypedef.TYPE.KEY)
			{
				continue;
			}
			
			_keyItemCnt++;
		}
		
		_maxKeyCnt = _keyItemCnt;
		
		// The listener is only registered when items exist; the early return also skips it.
		storyBattleScene.setPlayerActionListener(this);
	}
	
	public bool isEnable(StoryBattleScene storyBattleScene)
	{
		return _keyItemCnt <= 0;
	}


    public void onStartPlayer(int playerIndex)
    {
    }


    /// <summary>
    /// playerIndex is not checked, so every reported KEY pickup lowers the count.
    /// </summary>
    public void onGetItem(int playerIndex, ItemTypedef.TYPE itemType, bool isPosi)
    {
        if (itemType != ItemTypedef.TYPE.KEY)
        {
            return;
        }

        //鍵を手に入れたら、、
        _keyItemCnt--;
    }


    public void onDropItem(int playerIndex, ItemTypedef.TYPE itemType)
    {
    }


    public void onPutBomb(int playerIndex)
    {
    }


    public void onPutSpecialBomb(int playerIndex)
	{
    }


    public void onFailedToInvokeSpecialSkill(int playerIndex)
    {
    }


    public void onKickBomb(int playerIndex)
	{
    }
	
	
	public void onPunchBomb(int playerIndex)
	{
    }
	
	
	public void onLiftBomb(int playerIndex)
	{
    }
	
	
	public void onThrowBomb(int playerIndex)
	{
    }


    public void onHitFire(int playerIndex, int fireInvokerIndex)
    {
    }


    public void onPreDyingPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
    {
    }


    public void onDeadPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
	}
}
