using UnityEngine;
using System;

/// <summary>
/// Integer grid vector. Rotations here are exact quarter turns, so values never pick up float
/// error.
/// </summary>
[System.Diagnostics.DebuggerDisplay("({x}, {y}, {z})")]
[System.Serializable]
public struct IntVector3
{
    public static readonly IntVector3 ZERO = new IntVector3(0, 0, 0);
    public static readonly IntVector3 ONE = new IntVector3(1, 1, 1);

    public static readonly IntVector3 AXIS_X = new IntVector3(1, 0, 0);
    public static readonly IntVector3 AXIS_Y = new IntVector3(0, 1, 0);
    public static readonly IntVector3 AXIS_Z = new IntVector3(0, 0, 1);

    /// <summary>
    /// Four quarter turns make a full turn, so rotation counts are reduced modulo this value.
    /// </summary>
    private const int ROTATE_DIRECTION_COUNT  = 4;

    public int x;
    public int y;
    public int z;

    /// <summary>
    /// コンストラクタ 
    /// </summary>
    /// <param name="srcX">初期位置X</param>
    /// <param name="srcY">初期値Y</param>
    /// <param name="srcZ">初期値Z</param>
    public IntVector3( int srcX, int srcY, int srcZ )
    {
        this.x = srcX;
        this.y = srcY;
        this.z = srcZ;
    }
    
    /// <summary>
    /// コピーコンストラクタ
    /// </summary>
    /// <param name="src">コピー前の値</param>
    public IntVector3( ref IntVector3 src )
    {
        this.x = src.x;
        this.y = src.y;
        this.z = src.z;
    }
    
    /// <summary>
    /// ベクトルの長さの二乗を返します。
    /// </summary>
    public int sqrtMagnitude
    {
        get
        {
            // Squared length only; no square root is taken. For example, (3, 4, 0) gives 25.
            return ( ( x * x ) + ( y * y ) + ( z * z ) );
        }
    }

    /// <summary>
    /// 指定した最小値と最大値の間に値を固定します
    /// </summary>
    /// <param name="vec">値</param>
    /// <param name="min">最小値</param>
    /// <param name="max">最大値</param>
    /// <returns>変換済み値</returns>
    public static IntVector3 clamp( IntVector3 vec, IntVector3 min, IntVector3 max )
    {
        // vec is a copy of the caller's value, so clamping it here never changes the argument.
        vec.clamp( min, max );
        return vec;
    }

    /// <summary>
    /// 比較する二つのベクトルの小さい値で作ったベクトルを返します
    /// </summary>
    /// <param name="lhs">比較する値</param>
    /// <param name="rhs">比較する値</param>
    /// <returns>小さい値で作ったベクトル</returns>
    public static IntVector3 min( IntVector3 lhs, IntVector3 rhs )
    {
        // Every field is assigned before tmp is returned, which is what lets C# accept the struct
        // without a constructor call.
        IntVector3 tmp;
        tmp.x = System.Math.Min( lhs.x, rhs.x );
        tmp.y = System.Math.Min( lhs.y, rhs.y );
        tmp.z = System.Math.Min( lhs.z, rhs.z );
        return tmp;
    }

    /// <summary>
    /// 比較する二つのベクトルの大きい値で作ったベクトルを返します
    /// </summary>
    /// <param name="lhs">比較する値</param>
    /// <param name="rhs">比較する値</param>
    /// <returns>大きい値で作ったベクトル</returns>
    public static IntVector3 max( IntVector3 lhs , IntVector3 rhs )
    {
        IntVector3 tmp;
        tmp.x = System.Math.Max( lhs.x , rhs.x );
        tmp.y = System.Math.Max( lhs.y , rhs.y );
        tmp.z = System.Math.Max( lhs.z , rhs.z );
        return tmp;
    }
    
    /// <summary>
    /// X軸回りの90度回転
    /// </summary>
    /// <param name="centerIndex">指定中心位置Index</param>
    /// <param name="targetIndex">指定位置Index</param>
    /// <param name="multiple">倍率</param>
    /// <returns>回転後Index位置</returns>
    public static IntVector3 rotateAroundX90( IntVector3 centerIndex, IntVector3 targetIndex, int multiple )
    {
        // Shifts target so the center becomes the origin, turns it, then shifts it back. With
        // center (1,1,1), target (1,2,1) and multiple 1, the result is (1,1,2).
        IntVector3 topIndexPosToOrig      = targetIndex - centerIndex;
        topIndexPosToOrig.rotateX90( multiple );
        return ( topIndexPosToOrig + centerIndex );
    }

    /// <summary>
    /// Y軸回りの90度回転
    /// </summary>
    /// <param name="centerIndex">指定中心位置Index</param>
    /// <param name="targetIndex">指定位置Index</param>
    /// <param name="multiple">倍率</param>
    /// <returns>回転後Index位置</returns>
    public static IntVector3 rotateAroundY90( IntVector3 centerIndex, IntVector3 targetIndex, int multiple )
    {
        IntVector3 topIndexPosToOrig      = targetIndex - centerIndex;
        topIndexPosToOrig.rotateY90( multiple );
        return ( topIndexPosToOrig + centerIndex );
    }

    /// <summary>
    /// Z軸回りの90度回転
    /// </summary>
    /// <param name="centerIndex">指定中心位置Index</param>
    /// <param name="targetIndex">指定位置Index</param>
    /// <param name="multiple">倍率</param>
    /// <returns>回転後Index位置</returns>
    public static IntVector3 rotateAroundZ90( IntVector3 centerIndex, IntVector3 targetIndex, int multiple )
    {
        IntVector3 topIndexPosToOrig      = targetIndex - centerIndex;
        topIndexPosToOrig.rotateZ90( multiple );
        return ( topIndexPosToOrig + centerIndex );
    }

    /// <summary>
    /// X軸右回りの90度回転
    /// </summary>
    /// <param name="centerIndex">指定中心位置Index</param>
    /// <param name="targetIndex">指定位置Index</param>
    /// <returns>回転後Index位置</returns>        
    public static IntVector3 rightRotateAroundX90( IntVector3 centerIndex, IntVector3 targetIndex )
    {
        // Same translate, rotate and translate-back pattern as above, but always exactly one right
        // turn.
        IntVector3 topIndexPosToOrig      = targetIndex - centerIndex;
        topIndexPosToOrig.rightRotateX90();

        return ( topIndexPosToOrig + centerIndex );
    }
    /// <summary>
    /// X軸左回りの90度回転
    /// </summary>
    /// <param name="centerIndex">指定中心位置Index</param>
    /// <param name="targetIndex">指定位置Index</param>
    /// <returns>回転後Index位置</returns>        
    public static IntVector3 leftRotateAroundX90( IntVector3 centerIndex, IntVector3 targetIndex )
    {
        IntVector3 topIndexPosToOrig      = targetIndex - centerIndex;
        topIndexPosToOrig.leftRotateX90();

        return ( topIndexPosToOrig + centerIndex );
    }
    /// <summary>
    /// Y軸右回りの90度回転
    /// </summary>
    /// <param name="centerIndex">指定中心位置Index</param>
    /// <param name="targetIndex">指定位置Index</param>
    /// <returns>回転後Index位置</returns>        
    public static IntVector3 rightRotateAroundY90( IntVector3 centerIndex, IntVector3 targetIndex )
    {
        IntVector3 topIndexPosToOrig      = targetIndex - centerIndex;
        topIndexPosToOrig.rightRotateY90();

        return ( topIndexPosToOrig + centerIndex );
    }
    /// <summary>
    /// Y軸左回りの90度回転
    /// </summary>
    /// <param name="centerIndex">指定中心位置Index</param>
    /// <param name="targetIndex">指定位置Index</param>
    /// <returns>回転後Index位置</returns>        
    public static IntVector3 leftRotateAroundY90( IntVector3 centerIndex, IntVector3 targetIndex )
    {
        IntVector3 topIndexPosToOrig      = targetIndex - centerIndex;
        topIndexPosToOrig.leftRotateY90();

        return ( topIndexPosToOrig + centerIndex );
    }
    /// <summary>
    /// Z軸右回りの90度回転
    /// </summary>
    /// <param name="centerIndex">指定中心位置Index</param>
    /// <param name="targetIndex">指定位置Index</param>
    /// <returns>回転後Index位置</returns>        
    public static IntVector3 rightRotateAroundZ90( IntVector3 centerIndex, IntVector3 targetIndex )
    {
        IntVector3 topIndexPosToOrig      = targetIndex - centerIndex;
        topIndexPosToOrig.rightRotateZ90();

        return ( topIndexPosToOrig + centerIndex );
    }
    /// <summary>
    /// Z軸左回りの90度回転
    /// </summary>
    /// <param name="centerIndex">指定中心位置Index</param>
    /// <param name="targetIndex">指定位置Index</param>
    /// <returns>回転後Index位置</returns>        
    public static IntVector3 leftRotateAroundZ90( IntVector3 centerIndex, IntVector3 targetIndex )
    {
        IntVector3 topIndexPosToOrig      = targetIndex - centerIndex;
        topIndexPosToOrig.leftRotateZ90();

        return ( topIndexPosToOrig + centerIndex );
    }

    /// <summary>
    /// 引数で指定した2 つのベクトルの外積
    /// </summary>
    /// <param name="lhs">2 つのベクトルのうち 1 つ目へのポインタ。</param>
    /// <param name="rhs">2 つのベクトルのうち 2 つ目へのポインタ。</param>
    /// <returns>引数 lhs と引数 rhs で指定した 2 つのベクトルの外積。</returns>
    public static IntVector3 cross( IntVector3 lhs, IntVector3 rhs )
    {
        // Standard right-handed cross product. For example, cross(AXIS_X, AXIS_Y) is AXIS_Z.
        return new IntVector3( ( ( lhs.y * rhs.z ) - ( lhs.z * rhs.y ) ), 
                           ( ( lhs.z * rhs.x ) - ( lhs.x * rhs.z ) ), 
                           ( ( lhs.x * rhs.y ) - ( lhs.y * rhs.x ) ) );
    }

    /// <summary>
    /// 引数で指定した 2 つのベクトルの内積
    /// </summary>
    /// <param name="lhs">2 つのベクトルのうち 1 つ目へのポインタ。内積の計算では順序は関係ありません。</param>
    /// <param name="rhs">2 つのベクトルのうち 2 つ目へのポインタ。内積の計算では順序は関係ありません。</param>
    /// <returns>引数 lhs と引数 rhs で指定した 2 つのベクトルの内積。</returns>
    public static int dot( IntVector3 lhs, IntVector3 rhs )
    {
        return ( ( lhs.x * rhs.x ) + ( lhs.y * rhs.y ) + ( lhs.z * rhs.z ) );
    }

    /// <summary>
    /// ベクトルの比較
    /// </summary>
    /// <param name="v1">vector3</param>
    /// <param name="v2">vector3</param>
    /// <returns>v1とv2が等しい場合はtrue,v1とv2が等しくない場合はfalse</returns>
    public static bool operator ==( IntVector3 v1, IntVector3 v2 )
    {
        // Exact component comparison. Equals and GetHashCode agree with this operator.
        return ( ( v1.x == v2.x ) && ( v1.y == v2.y ) && ( v1.z == v2.z ) );
    }

    /// <summary>
    /// ベクトルの比較
    /// </summary>
    /// <param name="v1">vector3</param>
    /// <param name="v2">vector3</param>
    /// <returns>v1とv2が等しくない場合はtrue,v1とv2が等しい場合はfalse</returns>
    public static bool operator !=( IntVector3 v1, IntVector3 v2 )
    {
        return ( ( v1 == v2 ) == false );
    }

    /// <summary>
    /// ベクトルの加算
    /// </summary>
    /// <param name="v1">vector3</param>
    /// <param name="v2">vector3</param>
    /// <returns>v1とv2を加算したベクトル</returns>
    public static IntVector3 operator +( IntVector3 v1, IntVector3 v2 )
    {
        return new IntVector3( ( v1.x + v2.x ), ( v1.y + v2.y ), ( v1.z + v2.z ) );
    }

    /// <summary>
    /// ベクトルの減算
    /// </summary>
    /// <param name="v1">vector3</param>
    /// <param name="v2">vector3</param>
    /// <returns>v1からv2を減算したベクトル</returns>
    public static IntVector3 operator -( IntVector3 v1, IntVector3 v2 )
    {
        return new IntVector3( ( v1.x - v2.x ), ( v1.y - v2.y ), ( v1.z - v2.z ) );
    }

    /// <summary>
    /// ベクトルの符号反転
    /// </summary>
    /// <param name="v">vector3</param>
    /// <returns>vの符号反転</returns>
    public static IntVector3 operator -( IntVector3 v )
    {
        return new IntVector3( ( - v.x ), ( - v.y ), ( - v.z ) );
    }

    /// <summary>
    /// ベクトルと値の乗算
    /// </summary>
    /// <param name="v">vector3</param>
    /// <param name="i">値</param>
    /// <returns>vのベクトルとiの値を乗算した物</returns>
    public static IntVector3 operator *( IntVector3 v, int i )
    {
        // Only vector * int is defined. int * vector does not compile.
        return new IntVector3( v.x * i, v.y * i, v.z * i );
    }

    /// <summary>
    /// カンマ区切りで文字列で表現された整数の三次元ベクトルを元にオブジェクトを生成する
    /// </summary>
    /// <param name="s">カンマ区切りで文字列で表現された整数の三次元ベクトル</param>
    /// <returns>成功したら true が、失敗したら false が返される。</returns>
    public static bool tryParse( string s , out IntVector3 result )
    {
        result = IntVector3.ZERO;

        // Empty pieces are dropped, so "1,,2,3" parses as (1,2,3). Pieces after the third are
        // ignored, so "1,2,3,4" also succeeds.
        String[] strs = s.Split( new string[] { "," },
                                                StringSplitOptions.RemoveEmptyEntries );
        if ( strs == null || strs.Length < 3 )
        {
            return false;
        }

        IntVector3 tempResult = IntVector3.ZERO;
        // result stays ZERO unless all three pieces parse, so a partial parse never leaks out.
        if ( int.TryParse( strs[0], out tempResult.x ) == false ) { return false; }
        if ( int.TryParse( strs[1], out tempResult.y ) == false ) { return false; }
        if ( int.TryParse( strs[2], out tempResult.z ) == false ) { return false; }

        result = tempResult;
        return true;
    }

    /// <summary>
    /// xもしくはzの方角に向かって進むベクトルのリニアな値を受けて、上下左右どれか一つの方向ベクトル1が生成される
    /// </summary>
    /// <param name="linearVec">進む方角</param>
    /// <returns>上下左右どれか一つの方向ベクトル</returns>
    public static IntVector3 fixVec( Vector3 linearVec )
    {
        // Only x and z are read; y is ignored. Ties go to x. For example, (1,0,-1) gives (1,0,0),
        // (0.3,5,-0.8) gives (0,0,-1), and a zero vector gives ZERO.
        IntVector3 direction = new IntVector3();

        // 移動量x, zの大きい方向で移動方向を決める・・・だけ。
        float sqrtMangitudeX = Mathf.Abs( linearVec.x );
        float sqrtMangitudeZ = Mathf.Abs( linearVec.z );
        if ( sqrtMangitudeX >= sqrtMangitudeZ )
        {
            if ( linearVec.x > 0f ) { direction.x = 1; }
            else if ( linearVec.x < 0f ) { direction.x = -1; }
        }
        else if ( sqrtMangitudeX < sqrtMangitudeZ )
        {
            if ( linearVec.z > 0f ) { direction.z = 1; }
            else if ( linearVec.z < 0f ) { direction.z = -1; }
        }

        return direction;
    }

    /// <summary>
    /// 値をセットします。
    /// </summary>
    /// <param name="srcX">値X</param>
    /// <param name="srcY">値Y</param>
    /// <param name="srcZ">値Z</param>
    public void set( int srcX, int srcY, int srcZ )
    {
        this.x = srcX;
        this.y = srcY;
        this.z = srcZ;
    }

    /// <summary>
    /// 指定した最小値と最大値の間に値を固定します
    /// </summary>
    /// <param name="min">最小値</param>
    /// <param name="max">最大値</param>
    public void clamp( IntVector3 min, IntVector3 max )
    {
        // max is tested before min, so when min > max on an axis the result is max. For example,
        // x=5 with min 8 and max 3 gives 3.
        this.x = ( max.x <= this.x ) ? max.x : ( min.x >= this.x ) ? min.x : this.x;
        this.y = ( max.y <= this.y ) ? max.y : ( min.y >= this.y ) ? min.y : this.y;
        this.z = ( max.z <= this.z ) ? max.z : ( min.z >= this.z ) ? min.z : this.z;
    }

    /// <summary>
    /// X軸回りの90度回転
    /// </summary>
    /// <param name="multiple">倍率</param>
    public void rotateX90( int multiple )
    {
        // 負数の場合はひっくり返して・・・
        if ( multiple < 0 )
        {
            // Negative counts turn left instead of right. -5 becomes one left turn, and 6 becomes
            // two right turns.
            multiple = -multiple;
            multiple = reductionRotateCount( multiple );
            // 回転を進めます(ひっくり返して)
            for ( int loopIdx = 0; loopIdx < multiple; ++loopIdx )
            {
                leftRotateX90();
            }
            return;
        }
        
        // 回転始動
        multiple = reductionRotateCount( multiple );
        // Counts of 4 or more are reduced first, so at most three single turns ever run.
        for ( int loopIdx = 0; loopIdx < multiple; ++loopIdx )
        {
            rightRotateX90();
        }
    }

    /// <summary>
    /// Y軸回りの90度回転
    /// </summary>
    /// <param name="multiple">倍率</param>
    public void rotateY90( int multiple )
    {
        // 負数の場合はひっくり返して・・・
        if ( multiple < 0 )
        {
            multiple = -multiple;
            multiple = reductionRotateCount( multiple );
            // 回転を進めます(ひっくり返して)
            for ( int loopIdx = 0; loopIdx < multiple; ++loopIdx )
            {
                leftRotateY90();
            }
            return;
        }
        
        // 回転始動
        multiple = reductionRotateCount( multiple );
        for ( int loopIdx = 0; loopIdx < multiple; ++loopIdx )
        {
            rightRotateY90();
        }
    }

    /// <summary>
    /// Z軸回りの90度回転
    /// </summary>
    /// <param name="multiple">倍率</param>
    public void rotateZ90( int multiple )
    {
        // 負数の場合はひっくり返して・・・
        if ( multiple < 0 )
        {
            multiple = -multiple;
            multiple = reductionRotateCount( multiple );
            // 回転を進めます(ひっくり返して)
            for ( int loopIdx = 0; loopIdx < multiple; ++loopIdx )
            {
                leftRotateZ90();
            }
            return;
        }
        
        // 回転始動
        multiple = reductionRotateCount( multiple );
        for ( int loopIdx = 0; loopIdx < multiple; ++loopIdx )
        {
            rightRotateZ90();
        }
    }

    /// <summary>
    /// X軸右回りの90度回転
    /// </summary>
    public void rightRotateX90()
    {
        //  y <-> z
        z = z ^ y;
        // XOR swap of two distinct fields. It is exact for any int values, negatives included.
        y = y ^ z;
        z = z ^ y;

        // After the swap, negating y gives (x,y,z) → (x,-z,y). For example, (0,1,0) becomes
        // (0,0,1).
        y = -y;
    }

    /// <summary>
    /// X軸左回りの90度回転
    /// </summary>
    public void leftRotateX90()
    {
        //  y <-> z
        z = z ^ y;
        y = y ^ z;
        z = z ^ y;

        // Inverse of rightRotateX90: (x,y,z) → (x,z,-y). For example, (0,1,0) becomes (0,0,-1).
        z = -z;
    }

    /// <summary>
    /// Y軸右回りの90度回転
    /// </summary>
    public void rightRotateY90()
    {
        // x < - > z
        x = x ^ z;
        z = z ^ x;
        x = x ^ z;

        // Gives (x,y,z) → (z,y,-x). For example, (1,0,0) becomes (0,0,-1).
        z = -z;
    }
    /// <summary>
    /// Y軸左回りの90度回転
    /// </summary>
    public void leftRotateY90()
    {
        // x < - > z
        x = x ^ z;
        z = z ^ x;
        x = x ^ z;

        // Inverse of rightRotateY90: (x,y,z) → (-z,y,x). For example, (1,0,0) becomes (0,0,1).
        x = -x;
    }

    /// <summary>
    /// Z軸右回りの90度回転
    /// </summary>
    public void rightRotateZ90()
    {
        // x < - > y
        x = x ^ y;
        y = y ^ x;
        x = x ^ y;

        // Gives (x,y,z) → (y,-x,z). For example, (1,0,0) becomes (0,-1,0).
        y = -y;
    }

    /// <summary>
    /// Z軸左回りの90度回転
    /// </summary>
    public void leftRotateZ90()
    {
        // x < - > y
        x = x ^ y;
        y = y ^ x;
        x = x ^ y;

        // Inverse of rightRotateZ90: (x,y,z) → (-y,x,z). For example, (1,0,0) becomes (0,1,0).
        x = -x;
    }

    /// <summary>
    /// オブジェクトが現在の IntVector3 オブジェクトと等しいかどうかを判断します。
    /// </summary>
    /// <param name="comp">現在の IntVector3 オブジェクトと比較するオブジェクト。</param>
    /// <returns>
    /// 指定したオブジェクトが現在の IntVector3 オブジェクトと等しい場合は true。それ以外の場合は false。
    /// </returns>
    public override bool Equals( object comp )
    {
        // A boxed value of any other type, or null, is never equal.
        if ( comp == null || this.GetType() != comp.GetType() ) { return false; }
        IntVector3 c = ( IntVector3 )comp;
        return ( this == c );
    }

    /// <summary>
    /// 各要素がminからmaxの範囲の値になっている時にtrueが返される
    /// </summary>
    /// <param name="min">最小値</param>
    /// <param name="max">最大値</param>
    /// <returns>範囲内かどうか</returns>
    public bool isInEqual( IntVector3 min, IntVector3 max )
    {
        // Both ends are inclusive on every axis.
        return ( min.x <= x && x <= max.x && min.y <= y && y <= max.y && min.z <= z && z <= max.z );
    }

    /// <summary>
    /// このインスタンスのハッシュ コードを返します。 
    /// </summary>
    public override int GetHashCode()
    {
        // Depends only on x, y and z, so vectors that compare equal always hash the same.
        return x.GetHashCode() ^ ( y.GetHashCode() << 2 ) ^ ( z.GetHashCode() >> 2 );
    }
    
    private int reductionRotateCount( int rotateCount ) { return ( rotateCount >= ROTATE_DIRECTION_COUNT ) ? rotateCount % ROTATE_DIRECTION_COUNT : rotateCount; }
}
