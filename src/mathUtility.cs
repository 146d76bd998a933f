using UnityEngine;

/// <summary>
/// 数値計算の便利関数
/// </summary>
public static class MathUtility
{
    //-------------------------------------------------------------
    // Constant Variables.
    //-------------------------------------------------------------
    /// <summary>
    /// π / 2
    /// </summary>
    public const float HALF_PI = 90f * Mathf.Deg2Rad;

    private const float MIN_TO_SEC = 60f;
    private const float SEC_TO_MIN = 1f / MIN_TO_SEC;
    private const float MILLISEC_TO_SEC = 1.0f / 1000.0f;

    //-------------------------------------------------------------
    // Static Methods.
    //-------------------------------------------------------------
    /// <summary>
    /// 第1引数から第2引数の値が ざっくり近似値 の時にTrueが返される
    /// </summary>
    /// <param name="v1">比較する値</param>
    /// <param name="v2">比較する値</param>
    /// <param name="threshold">しきい値</param>
    /// <returns></returns>
    public static bool isNearlyEqual( float v1, float v2, float threshold )
    {
        float result = v1 - v2;

        // Both bounds are inclusive, so a difference exactly equal to threshold counts as equal.
        return ( result <= threshold && result >= -threshold );
    }

    /// <summary>
    /// 符号なし整数の加算。オーバーフロー時には uint.MaxValue を返す
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <returns></returns>
    public static uint safeAdd( uint v1, uint v2 )
    {
        // The headroom is compared before adding, so the sum is never formed when it would wrap.
        // For example, v1 = MaxValue-5 and v2 = 9 give MaxValue.
        return ( uint.MaxValue - v1 ) <= v2 ? uint.MaxValue : v1 + v2;
    }

    /// <summary>
    /// 符号なし整数の減算。アンダーフロー時には 0 を返す
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <returns></returns>
    public static uint safeSub( uint v1, uint v2 )
    {
        // Any v2 at or above v1 gives 0 instead of wrapping. For example, 3 - 7 gives 0.
        return ( v1 <= v2 ) ? 0 : v1 - v2;
    }

    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は defaultValue を返す
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static int safeDivide( int v1, int v2, int defaultValue )
    {
        return ( v2 == 0 ) ? defaultValue : v1 / v2;
    }
    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は defaultValue を返す
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static uint safeDivide( uint v1, uint v2, uint defaultValue )
    {
        return ( v2 == 0 ) ? defaultValue : v1 / v2;
    }
    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は defaultValue を返す
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static long safeDivide( long v1, long v2, long defaultValue )
    {
        return ( v2 == 0 ) ? defaultValue : v1 / v2;
    }
    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は defaultValue を返す
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static ulong safeDivide( ulong v1, ulong v2, ulong defaultValue )
    {
        return ( v2 == 0 ) ? defaultValue : v1 / v2;
    }
    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は defaultValue を返す
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static float safeDivide( float v1, float v2, float defaultValue )
    {
        // Only an exact zero is caught. A tiny divisor still yields a huge or infinite result.
        return ( v2 == 0 ) ? defaultValue : v1 / v2;
    }
    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は defaultValue を返す
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static double safeDivide( double v1, double v2, double defaultValue )
    {
        return ( v2 == 0 ) ? defaultValue : v1 / v2;
    }

    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は result の値を更新しない
    /// true が返されたら、result に割られた値が代入される
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public static bool tryDivide( int v1, int v2, ref int result )
    {
        // result is left untouched on failure, so the caller's previous value survives.
        if ( v2 == 0 )
        {
            return false;
        }

        result = v1 / v2;
        return true;
    }

    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は result の値を更新しない
    /// true が返されたら、result に割られた値が代入される
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public static bool tryDivide( uint v1, uint v2, ref uint result )
    {
        if ( v2 == 0 )
        {
            return false;
        }

        result = v1 / v2;
        return true;
    }

    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は result の値を更新しない
    /// true が返されたら、result に割られた値が代入される
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public static bool tryDivide( long v1, long v2, ref long result )
    {
        if ( v2 == 0 )
        {
            return false;
        }

        result = v1 / v2;
        return true;
    }

    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は result の値を更新しない
    /// true が返されたら、result に割られた値が代入される
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public static bool tryDivide( ulong v1, ulong v2, ref ulong result )
    {
        if ( v2 == 0 )
        {
            return false;
        }

        result = v1 / v2;
        return true;
    }

    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は result の値を更新しない
    /// true が返されたら、result に割られた値が代入される
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public static bool tryDivide( float v1, float v2, ref float result )
    {
        if ( v2 == 0f )
        {
            return false;
        }

        result = v1 / v2;
        return true;
    }

    /// <summary>
    /// 除算の結果が未定義にならないように、
    /// v2 が 0 の時は result の値を更新しない
    /// true が返されたら、result に割られた値が代入される
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public static bool tryDivide( double v1, double v2, ref double result )
    {
        if ( v2 == 0 )
        {
            return false;
        }

        result = v1 / v2;
        return true;
    }

    /// <summary>
    /// 指定された数が偶数かどうかをチェックします
    /// </summary>
    /// <param name="v">調べたい値</param>
    /// <returns>true:偶数, false:奇数</returns>
    public static bool isEven( int v )
    {
        // Also correct for negative input. -3 % 2 is -1, which gives false, and -4 gives true.
        return ( v % 2 == 0 );
    }

    /// <summary>
    /// 変数 v が min から max の範囲を超えたとき、範囲内の値にして返します
    /// </summary>
    /// <param name="v">値</param>
    /// <param name="min">最小値</param>
    /// <param name="max">最大値</param>
    /// <returns>(v - min) % (max - min) + min</returns>
    public static int repeat( int v, int min, int max )
    {
        if ( max == min )
        {
            return min;
        }

        // Shifts the range to start at 0. max is exclusive.
        int afterMin = v - ( min );
        int afterMax = max - ( min );

        afterMin = afterMin % ( afterMax );
        // C# % keeps the sign of the dividend, so negative remainders are moved up by one period.
        // For example, repeat(-1,0,4) gives 3 and repeat(7,2,5) gives 4.
        afterMin = ( afterMin >= 0 ) ? afterMin : afterMin + afterMax;

        return ( afterMin + min );
    }

    /// <summary>
    /// 分を秒に変換する
    /// </summary>
    /// <param name="min">分</param>
    /// <returns>秒</returns>
    public static float minToSec( float min ) { return min * MIN_TO_SEC; }

    /// <summary>
    /// 秒を分に変換する
    /// </summary>
    /// <param name="sec">秒</param>
    /// <returns>分</returns>
    public static float secToMin( float sec ) { return sec * SEC_TO_MIN; }

    /// <summary>
    /// ミリ秒を秒に変換する
    /// </summary>
    /// <param name="millisec">ミリ秒</param>
    /// <returns>秒</returns>
    public static float millisecToSec(float millisec) { return millisec * MILLISEC_TO_SEC; }


    /// <summary>
    /// val を lowerLimit と upperLimit の間に収める
    /// </summary>
    /// <param name="val">値</param>
    /// <param name="lowerLimit">下限値</param>
    /// <param name="upperLimit">上限値</param>
    /// <returns>val が下限値から上限値の間にないとき、間にあたる値</returns>
    public static uint clamp( uint val, uint lowerLimit, uint upperLimit )
    {
        // The limits may come in either order. For example, clamp(5,10,2) uses 2..10 and gives 5.
        uint lower = ( lowerLimit < upperLimit ) ? lowerLimit : upperLimit;
        if ( val < lower )
        {
            return lower;
        }

        uint upper = ( upperLimit > lowerLimit ) ? upperLimit : lowerLimit;
        if ( val > upper )
        {
            return upper;
        }

        return val;
    }
}
