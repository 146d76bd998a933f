/*
 * A link group rule that starts targets one at a time, in array order. It waits while the target
 * just before the next one is still running its effect.
 */
using UnityEngine;

// ギミックリンクグループのルール：順次実行
public class SequentialGimmickLinkGroup : AbstractGimmickLinkGroup
{
    /// <summary>
    /// The next target to start; onStartEffect resets it to 0 for each run.
    /// </summary>
    private int _currentTargetIndex;

    public SequentialGimmickLinkGroup()
    {
    }

    public override void onStartEffect(ILinkBaseGimmick linkBase)
    {
        base.onStartEffect(linkBase);

        _currentTargetIndex = 0;
    }

    public override EFFECT_STATUS onUpdateEffect(ILinkBaseGimmick linkBase)
    {
        ILinkTargetGimmick[] targets = linkTargetGimmicks;
        if(targets == null)
        {
            return EFFECT_STATUS.COMPLETE;
        }

        // Example with targets A and B: the first update starts A. Later updates return CONTINUE
        // while A is running, then start B. The update after that returns COMPLETE without waiting
        // for B.
        while(_currentTargetIndex < targets.Length)
        {
            ILinkTargetGimmick t = targets[_currentTargetIndex];
            if(t == null || t.isActiveLinkTarget == false)
            {
                ++ _currentTargetIndex;
                continue;
            }

            // 前に演出が動いているギミックが存在する場合は、その実行が終わるまでは待つ
            if(_currentTargetIndex > 0)
            {
                // Only the entry directly before the current one is checked. A null or inactive
                // entry there lets the current target start at once.
                ILinkTargetGimmick beforeTarget = targets[_currentTargetIndex - 1];
                if(beforeTarget != null && beforeTarget.isActiveLinkTarget && beforeTarget.isRunningLinkEffect)
                {
                    return EFFECT_STATUS.CONTINUE;
                }
            }

            t.onRunLinkEffect(linkBase);
            ++ _currentTargetIndex;
            return EFFECT_STATUS.CONTINUE;
        }

        return EFFECT_STATUS.COMPLETE; // 全てのギミックの起動を終えたら、終了
    }
}
