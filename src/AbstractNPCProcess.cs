/*
 * Forms a tree of NPC behaviours. Each node runs its own action while its condition holds and
 * otherwise falls back to its children in priority order. exec checks the condition, enters the
 * node once through entry, and then calls execInternal on every tick. Success force-exits all
 * children. Failure exits the node and gives the children a turn: the first child to succeed wins
 * and the siblings after it are force-exited. Subclasses supply execInternal and may override
 * entryInternal and exitInternal, which run only on the transitions tracked by the entered flag.
 */
using UnityEngine;

public abstract class AbstractNPCProcess
{
    /// <summary>
    /// A null condition makes the node never executable, so it then acts purely as a selector over
    /// its children.
    /// </summary>
    private INPCCondition _condition = null;
    private AbstractNPCProcess[] _processes = null;

    private bool _isEntry = false;
    /// <summary>
    /// Set by forceExit and cleared by the next successful entry, so a subclass can tell a restart
    /// after being pre-empted from an ordinary entry.
    /// </summary>
    private bool _isReEntryState = false;
    protected bool isReEntryState { get { return _isReEntryState; } }

    protected abstract bool execInternal(NPC npc);

    protected AbstractNPCProcess(
        INPCCondition condition,
        AbstractNPCProcess[] childProcesses = null)
    {
        _condition = condition;
        _processes = childProcesses;
    }

    public bool exec(NPC npc)
    {
        if (npc == null)
        {
            return false;
        }
        // Short-circuit order matters: entry runs only if the condition holds, and execInternal
        // runs only after entry succeeded.
        if (isExecutable(npc) &&
            entry(npc) &&
            execInternal(npc))
        {
            exitChildProccesses(npc);
            return true;
        }
        else
        {
            // exit does nothing if the node was never entered. Children tried before the winning
            // one returned false from their own exec and so have already exited themselves.
            exit(npc);
            if (_processes != null &&
                _processes.Length > 0)
            {
                for (int i = 0; i < _processes.Length; ++i)
                {
                    AbstractNPCProcess process = _processes[i];
                    if (process == null)
                    {
                        continue;
                    }
                    if (!process.exec(npc))
                    {
                        continue;
                    }
                    // Only the siblings after the winner are force-exited. For example, with
                    // children A, B and C where B succeeds, only C is force-exited.
                    for (int j = i + 1; j < _processes.Length; ++j)
                    {
                        if (_processes[j] != null)
                        {
                            _processes[j].forceExit(npc);
                        }
                    }
                    return true;
                }
            }
        }
        return false;
    }

    public void forceExit(NPC npc)
    {
        exit(npc);
        if (_processes != null &&
            _processes.Length > 0)
        {
            for (int i = 0; i < _processes.Length; ++i)
            {
                AbstractNPCProcess process = _processes[i];
                if (process == null)
                {
                    continue;
                }
                process.forceExit(npc);
            }
        }
        _isReEntryState = true;
    }

    /// <summary>
    /// Notification hooks for player stat changes and bomb actions; each does nothing by default.
    /// </summary>
    public virtual void onChangePlayerSpeedLv(int speedLv)
    {

    }
    public virtual void onChangePlayerFirepower(int firepower) { }
    public virtual void onChangePlayerBombCount(int bombCount) { }
    public virtual void onChangePlayerBombMax(int bombMax) { }
    public virtual void onChangePlayerKickable(bool kickable) { }
    public virtual void onChangePlayerPunchable(bool punchable) { }
    public virtual void onChangePlayerLiftable(bool liftable) { }

    public virtual void onPutBomb() { }
    public virtual void onKickBomb() { }
    public virtual void onPunchBomb() { }
    public virtual void onLiftBomb() { }
    public virtual void onThrowBomb() { }

    protected virtual bool entryInternal(NPC npc)
    {
        return true;
    }

    protected virtual void exitInternal(NPC npc)
    {

    }

    /// <summary>
    /// entryInternal runs only on the first call after an exit, and repeated calls return true. A
    /// false result leaves the node un-entered, so entry is tried again on the next exec.
    /// </summary>
    private bool entry(NPC npc)
    {
        if (npc == null)
        {
            return false;
        }
        if (_isEntry)
        {
            return true;
        }

        if (!entryInternal(npc))
        {
            return false;
        }

        _isEntry = true;
        _isReEntryState = false;

        return true;
    }

    private void exit(NPC npc)
    {
        if (npc == null)
        {
            return;
        }
        if (!_isEntry)
        {
            return;
        }
        exitInternal(npc);
        _isEntry = false;
    }

    private bool isExecutable(NPC npc)
    {
        if (_condition == null)
        {
            return false;
        }
        return _condition.isEnable(npc);
    }

    private void exitChildProccesses(NPC npc)
    {
        if (_processes == null)
        {
            return;
        }

        for (int i = 0; i < _processes.Length; ++i)
        {
            AbstractNPCProcess process = _processes[i];
            if (process == null)
            {
                continue;
            }
            process.forceExit(npc);
        }
    }
}
