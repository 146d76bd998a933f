using System;
using UnityEngine;

/// <summary>
/// シェイク用のクラス
/// </summary>
[Serializable]
public class Shake
{
    /// <summary>
    /// 振幅
    /// </summary>
    [SerializeField]
    private float _amplitude;

    /// <summary>
    /// 振動数
    /// </summary>
    [SerializeField]
    private float _hz;

    /// <summary>
    /// 描写時間
    /// </summary>
    [SerializeField]
    private float _decay;

    public Shake()
    {
    }
    
    public Shake( float amplitude, float hz, float decay )
    {
        init( amplitude, hz, decay );
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="amplitude">振幅</param>
    /// <param name="hz">振動数</param>
    /// <param name="decay">描写時間</param>
    public void init( float amplitude, float hz, float decay )
    {
        _amplitude  = amplitude;
        _hz         = hz;
        _decay      = decay;
    }

    /// <summary>
    /// 振幅取得
    /// </summary>
    /// <param name="t">時刻</param>
    /// <returns>振幅</returns>
    public float getAmplitude( float t )
    {
        // 指定時刻における振動
        float value = Mathf.Sin( Mathf.PI * ( 2.0f * t - 1.0f ) * _hz ) * _amplitude;

        // 時間による振動抑制
        float decayValue = value * _decay * t;

        // Overall this gives value × (1 − decay × t) until t reaches 1/decay, and 0 after that.
        // With decay 2, t = 0.25 halves the swing and any t ≥ 0.5 is still.
        if ( Mathf.Abs( value ) < Mathf.Abs( decayValue ) )
        {
            value = 0.0f;
        }
        else
        {
            value -= decayValue;
        }

        return value;
    }
}
