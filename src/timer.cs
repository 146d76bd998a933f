using UnityEngine;

/// <summary>
/// middleで使うストップウォッチ用のクラス
/// </summary>
public class Timer
{
    /// <summary>
    /// 秒
    /// </summary>
    private float _timer;

    /// <summary>
    /// タイマーを止めたいとき用（呼び奥サイド設定必要）
    /// </summary>
    private bool _pause;


    // ----------- prperty ----------- //
    /// <summary>
    /// 秒
    /// </summary>
    public float timer { get { return _timer; } }

    /// <summary>
    /// タイマーを止めたいとき用（呼び奥サイド設定必要）
    /// </summary>
    public bool pause
    {
        get { return _pause; }
        set { _pause = value; }
    }



    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="time">経過時間</param>
    public void init( float time )
    {
        // Re-initialising always clears a previous pause.
        _timer = time;
        _pause = false;
    }

    /// <summary>
    /// タイマー整数取得
    /// </summary>
    /// <returns>タイマー整数</returns>
    public int getIntTimer() { return Mathf.CeilToInt( _timer ); }

    /// <summary>
    /// 分を取得(残り)
    /// </summary>
    /// <returns>分</returns>
    public int getRemainingMinutes()
    {
        // The integer division truncates first, so CeilToInt has no effect. 125 seconds gives 2.
        return Mathf.CeilToInt( getIntTimer() / 60 );
    }

    /// <summary>
    /// 秒を取得(残り)
    /// </summary>
    /// <returns>秒</returns>
    public int getRemainingSeconds()
    {
        // Remainder after whole minutes. For example, 125 gives 5.
        return getIntTimer() - ( getRemainingMinutes() * 60 );

    }

    /// <summary>
    /// 毎フレーム呼んでください
    /// </summary>
    public void update()
    {
        // While paused, update does nothing, so the time left is frozen.
        if ( _pause )
        {
            return;
        }

        _timer -= TimeAdapter.getInstance().deltaTime;

        // The timer counts down and stops at 0. getIntTimer rounds up, so 0.2 seconds left still
        // reads 1.
        if ( _timer <= 0f )
        {
            _timer = 0f;
        }
    }
}
