/*
 * A link group rule that starts every non-null target in one update and completes at once.
 */
using UnityEngine;

// ギミックリンクグループのルール：即時実行
public class ImmediateGimmickLinkGroup : AbstractGimmickLinkGroup
{
    // コンストラクタ
    public ImmediateGimmickLinkGroup()
    {
    }

    public override EFFECT_STATUS onUpdateEffect(ILinkBaseGimmick linkBase)
    {
        ILinkTargetGimmick[] targets = linkTargetGimmicks;
        if(targets == null)
        {
            return EFFECT_STATUS.COMPLETE;
        }

        // Skips null entries; isActiveLinkTarget is not checked here.
        for(int i = 0;i < targets.Length;++ i)
        {
            ILinkTargetGimmick t = targets[i];
            if(t == null)
            {
                continue;
            }
            
            t.onRunLinkEffect(linkBase);
        }

        return EFFECT_STATUS.COMPLETE; // 全てのギミックの起動を終えたら、終了
    }
}
