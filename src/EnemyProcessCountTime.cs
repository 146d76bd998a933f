/*
 * Adds each frame's elapsed time to the enemy's tmpF, which is cleared on entry, on exit and
 * whenever the optional condition reports disabled; the process itself never reports completion.
 */
using UnityEngine;

/// <summary>
/// 時間を数えるEnemyProcess
/// </summary>
public class EnemyProcessCountTime : IEnemyProcess
{
    /// <summary>
    /// Optional; when null the count is never interrupted.
    /// </summary>
    private IEnemyCondition _condition;

    public EnemyProcessCountTime( IEnemyCondition condition=null )
    {
        _condition = condition;
    }

    /// <summary>
    /// このプロセスに入った時の処理
    /// </summary>
    public bool entry( Enemy enemy )
    {
        enemy.tmpF = 0f;
        return true;
    }

    /// <summary>
    /// 1フレーム毎の処理
    /// </summary>
    public void exec( Enemy enemy )
    {
        // After a reset this frame's deltaTime is still added, so tmpF then holds one frame's time
        // rather than zero.
        if ( _condition != null && !_condition.isEnable( enemy, this ) ) {
            // カウント中断
            enemy.tmpF = 0f;
        }

        // 時間を足す
        enemy.tmpF += TimeAdapter.getInstance ().deltaTime;
    }

    /// <summary>
    /// このプロセスから抜けた時の処理
    /// </summary>
    public void exit( Enemy enemy )
    {
        enemy.tmpF = 0f;
    }

    /// <summary>
    /// 現在このプロセスがどのステータスか返す
    /// </summary>
    public EnemyDef.PROCESS_STATUS getStatus( Enemy enemy )
    {
        return EnemyDef.PROCESS_STATUS.RUNNING;
    }

}
