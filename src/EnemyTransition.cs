/// <summary>
/// Pairs a condition with a target state name, a tag and an action. exec fires only when a non-null
/// condition holds, then switches fsm to the target state and returns true, and callers read act
/// afterwards. Name and tag checks use plain string equality.
/// </summary>
public class EnemyTransition
{
    private IEnemyCondition _condition = null;
    private FsmSystem.ACTION _act = FsmSystem.ACTION.END;
    private string _toStateName = string.Empty;
    private string _tag = string.Empty;

    public EnemyTransition(string toStateName, string tag, IEnemyCondition condition, FsmSystem.ACTION act)
    {
        _toStateName = toStateName;
        _tag = tag;
        _condition = condition;
        _act = act;
    }

    public FsmSystem.ACTION act
    {
        get
        {
            return _act;
        }
    }

    public bool exec(FsmSystem fsm, Enemy enemy, IEnemyProcess process)
    {
        if (_condition == null)
        {
            return false;
        }

        if (!_condition.isEnable(enemy, process))
        {
            return false;
        }

        fsm.setState(_toStateName);
        return true;
    }

    public bool isSpecifiedToStateName(string toStateName)
    {
        return (_toStateName == toStateName);
    }

    public bool isTag(string tag)
    {
        return (_tag == tag);
    }
}
