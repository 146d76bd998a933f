/// <summary>
/// A state machine state that ties one process to an ordered list of transitions. entry runs
/// process.entry and, only when that returns false, immediately tries the transitions, discarding
/// the resulting action. execute runs process.exec on every call and then tries the transitions in
/// array order: the first whose condition holds switches the state and its action is returned,
/// otherwise END. exit runs process.exit. tryTransitionByStateName and tryTransitionByTag try only
/// the transitions whose target name or tag matches. With a null enemy or process, entry and exit
/// do nothing and execute returns END.
/// </summary>
public class EnemyState : IFsmState
{
    private Enemy _enemy = null;
    private IEnemyProcess _process = null;
    private EnemyTransition[] _transitions = null;
    private string _name = string.Empty;

    public EnemyState(string name, Enemy enemy, IEnemyProcess process, EnemyTransition[] transitions)
    {
        _name = name;
        _enemy = enemy;
        _process = process;
        _transitions = transitions;
    }

    public string name
    {
        get
        {
            return _name;
        }
    }

    public void entry(FsmSystem fsm)
    {
        if (_enemy == null)
        {
            return;
        }

        if (_process == null)
        {
            return;
        }

        if (_process.entry(_enemy))
        {
            return;
        }

        FsmSystem.ACTION trAct = FsmSystem.ACTION.END;
        tryTransition(fsm, out trAct);
    }

    public FsmSystem.ACTION execute(FsmSystem fsm)
    {
        if (_enemy == null)
        {
            return FsmSystem.ACTION.END;
        }

        if (_process == null)
        {
            return FsmSystem.ACTION.END;
        }

        _process.exec(_enemy);

        FsmSystem.ACTION act = FsmSystem.ACTION.END;
        bool isTransition = tryTransition(fsm, out act);
        return isTransition ? act : FsmSystem.ACTION.END;
    }

    public void exit(FsmSystem fsm)
    {
        if (_enemy == null)
        {
            return;
        }

        if (_process == null)
        {
            return;
        }

        _process.exit(_enemy);
    }

    public bool tryTransitionByStateName(FsmSystem fsm, string toStateName)
    {
        if (_enemy == null || _transitions == null)
        {
            return false;
        }

        for (int i = 0; i < _transitions.Length; ++i)
        {
            EnemyTransition tr = _transitions[i];

            if (tr == null || !tr.isSpecifiedToStateName(toStateName))
            {
                continue;
            }

            if (tr.exec(fsm, _enemy, _process))
            {
                return true;
            }
        }

        return false;
    }

    public bool tryTransitionByTag(FsmSystem fsm, string tag, out FsmSystem.ACTION act)
    {
        act = FsmSystem.ACTION.END;

        if (_enemy == null || _transitions == null)
        {
            return false;
        }

        for (int i = 0; i < _transitions.Length; ++i)
        {
            EnemyTransition tr = _transitions[i];
            if (tr == null || !tr.isTag(tag))
            {
                continue;
            }

            if (!tr.exec(fsm, _enemy, _process))
            {
                continue;
            }

            act = tr.act;
            return true;
        }

        return false;
    }

    private bool tryTransition(FsmSystem fsm, out FsmSystem.ACTION act)
    {
        act = FsmSystem.ACTION.END;

        if (_enemy == null)
        {
            return false;
        }

        if (_transitions == null)
        {
            return false;
        }

        for (int i = 0; i < _transitions.Length; ++i)
        {
            EnemyTransition tr = _transitions[i];

            if (tr == null)
            {
                continue;
            }

            if (tr.exec(fsm, _enemy, _process))
            {
                act = tr.act;
                return true;
            }
        }

        return false;
    }
}
