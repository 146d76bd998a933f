/*
 * A singleton that holds the frame-timing mode. setMode writes the mode's target frame rate and
 * vSync count into Unity's settings. deltaTime and frameRate return either Unity's measured frame
 * time or a fixed constant, depending on the mode. Until setMode is called, _mode keeps its
 * default value, VARIABLE_60.
 */
using UnityEngine;
using System.Collections;

public class TimeAdapter : SingletonBase< TimeAdapter >
{
    /// <summary>
    /// mode
    /// </summary>
    public enum MODE : byte
    {
        VARIABLE_60 = 0,
        VARIABLE_30,
        FIX_60,
        FIX_30,
    }

    /// <summary>
    /// mode Hash の値
    /// </summary>
    private struct ModeParam
    {
        /// <summary>
        /// A value of -1 assigned to Application.targetFrameRate selects the platform's default
        /// rate.
        /// </summary>
        public int frameRate;
        /// <summary>
        /// QualitySettings.vSyncCount 1 waits for every vertical blank, and 2 waits for every
        /// second one.
        /// </summary>
        public int vSyncCount;
    }

    // MODEごとのモードパラメーター
    private static readonly Hashtable MODE_PARAMS = new System.Collections.Hashtable()
    {
        { ( int )MODE.VARIABLE_60, new ModeParam { frameRate = -1, vSyncCount = 1 } },
        { ( int )MODE.VARIABLE_30, new ModeParam { frameRate = -1, vSyncCount = 2 } },
        { ( int )MODE.FIX_60,      new ModeParam { frameRate = 60, vSyncCount = 1 } },
        { ( int )MODE.FIX_30,      new ModeParam { frameRate = 30, vSyncCount = 2 } },
    };

    private MODE _mode;

    /// <summary>
    /// １フレームあたりの時間取得
    /// </summary>
    public float deltaTime
    {
        get
        {
            switch( _mode )
            {
                case MODE.VARIABLE_60: return Time.deltaTime;
                case MODE.VARIABLE_30: return Time.deltaTime;
                // Fixed modes return a constant step whatever the real frame time, so game time
                // slows down whenever frames take longer.
                case MODE.FIX_30:      return 0.0333333f;
                case MODE.FIX_60:      return 0.0166666f;
                default:               return Time.deltaTime;
            }
        }
    }

    public float frameRate
    {
        get
        {
            switch( _mode )
            {
                // safeDivide returns 0 instead of infinity when Time.deltaTime is 0.
                case MODE.VARIABLE_60: return MathUtility.safeDivide( 1f, Time.deltaTime, 0f );
                case MODE.VARIABLE_30: return MathUtility.safeDivide( 1f, Time.deltaTime, 0f );
                case MODE.FIX_60: return 60f;
                case MODE.FIX_30: return 30f;
                default:          return MathUtility.safeDivide( 1f, Time.deltaTime, 0f );
            }
        }
    }

    /// <summary>
    /// モード設定
    /// </summary>
    /// <param name="mode">設定するモード</param>
    public void setMode( MODE mode )
    {
        _mode = mode;
        // The mode is converted to an int key to match the int keys in MODE_PARAMS; a boxed byte
        // would not equal them in a Hashtable.
        int key = ( byte )mode;
        // For a mode with no entry in the table, _mode still changes but Unity's settings stay as
        // they were.
        if( MODE_PARAMS.ContainsKey( key ) )
        {
            ModeParam modeParam = ( ModeParam )MODE_PARAMS[key];
            Application.targetFrameRate = modeParam.frameRate;
            QualitySettings.vSyncCount = modeParam.vSyncCount;
        }
    }
}
