/*
 * Plays controller vibration presets. Each VIB_TYPE value indexes a row of VIB_ARG_TABLE holding
 * low and high amplitude and frequency. vibration looks up that row and passes it, with the timing
 * arguments, to the InputAdapter singleton for one controller. isValidVibType applies the same
 * index check used by vibration, and initStatic forces the table to be built early.
 */
using UnityEngine;
 
public static class VibrationUtility
{
    //-------------------------------------
    // 定数.
    //-------------------------------------
    public enum VIB_TYPE : int
    {
        /// <summary>
        /// Each value is a row index into VIB_ARG_TABLE: DEFAULT is 0 and each later member counts
        /// up by one. A new member must therefore sit in the same position as its table row, or
        /// types map to the wrong preset. The enum and the table both have 13 entries.
        /// </summary>
        DEFAULT = 0,
        COD_LAND,              //コドモンの突撃降りてきた時
        COD_LEAP,              //コドモンのジャンプ
        COD_PRESS,             //コドモンの振り下げた時
        COD_FALL,              //コドモンの振り下げて元の半分より下に行った時間の振動
        BOSSROBOT_ROAR,        //ボスが咆哮する時
        BOSSROBOT_MAGNET_LANDING,  //マグネットマシンが着地する時
        BOSSROBOT_GOLEM_LANDING,   //ゴーレムロボが頭を振り下ろしたとき
        BOSSROBOT_GATTAIDER_KNOCK, //ガッタイダーがダウンしたとき
        BOSSROBOT_BUGLAR_SWING,    //バグラーが腕を振り下ろしたとき
        BOSSROBOT_BUGLAR_EXPLOSION1, //バグラーが爆発してから落ちるとき
        BOSSROBOT_BUGLAR_EXPLOSION2, //バグラーが爆発してから落ち始めてから少し経過したとき
        BOSSROBOT_BUGLAR_EXPLOSION3, //バグラーがボムを発生させるとき
    }

    // 振動演出定義.
    private static readonly InputAdapter.VibArg[] VIB_ARG_TABLE = new InputAdapter.VibArg[]
	{
        //DEFAULT,
        new InputAdapter.VibArg(){ amplitudeLow = 10f, amplitudeHigh = 10f, frequencyLow = 160f, frequencyHigh = 160f },
        //COD_LAND,
        new InputAdapter.VibArg(){ amplitudeLow = 0f, amplitudeHigh = 0.35f, frequencyLow = 0f, frequencyHigh = 190f },
        //COD_LEAP,
        new InputAdapter.VibArg(){ amplitudeLow = 0.4f, amplitudeHigh = 0.4f, frequencyLow = 160f, frequencyHigh = 320f },
        //COD_PRESS,
        new InputAdapter.VibArg(){ amplitudeLow = 0.38f, amplitudeHigh = 0.4f, frequencyLow = 80f, frequencyHigh = 240f },
         //COD_FALL,
        new InputAdapter.VibArg(){ amplitudeLow = 0.38f, amplitudeHigh = 0.4f, frequencyLow = 80f, frequencyHigh = 240f },
		//BOSSROBOT_ROAR,
		new InputAdapter.VibArg(){ amplitudeLow = 0.42f, amplitudeHigh = 0.5f, frequencyLow = 160f, frequencyHigh = 400f },
		//BOSSROBOT_MAGNET_LANDING,
		new InputAdapter.VibArg(){ amplitudeLow = 0.3f, amplitudeHigh = 0.4f, frequencyLow = 240f, frequencyHigh = 320f },
		//BOSSROBOT_GOLEM_LANDING,
		new InputAdapter.VibArg(){ amplitudeLow = 0.3f, amplitudeHigh = 0.4f, frequencyLow = 240f, frequencyHigh = 320f },
		//BOSSROBOT_GATTAIDER_KNOCK,
		new InputAdapter.VibArg(){ amplitudeLow = 0.9f, amplitudeHigh = 0.5f, frequencyLow = 160f, frequencyHigh = 320f },
		//BOSSROBOT_BUGLAR_SWING,
		new InputAdapter.VibArg(){ amplitudeLow = 0.9f, amplitudeHigh = 0.5f, frequencyLow = 160f, frequencyHigh = 320f },
		//BOSSROBOT_BUGLAR_EXPLOSION1,
		new InputAdapter.VibArg(){ amplitudeLow = 0.85f, amplitudeHigh = 0.3f, frequencyLow = 180f, frequencyHigh = 320f },
		//BOSSROBOT_BUGLAR_EXPLOSION2,
		new InputAdapter.VibArg(){ amplitudeLow = 0.8f, amplitudeHigh = 0.3f, frequencyLow = 150f, frequencyHigh = 320f },
		//BOSSROBOT_BUGLAR_EXPLOSION3,
		new InputAdapter.VibArg(){ amplitudeLow = 0.4f, amplitudeHigh = 0.3f, frequencyLow = 150f, frequencyHigh = 320f },
	};

    /// <summary>テーブルの初期化(何でもいいので、MonoBehaviourのgetInstance()を呼んで初期化前に実行するようにする感じ).</summary>
    public static void initStatic()
    {
        // Reading the static array causes the class's static initialisation to run, so the table
        // is built by this call rather than by the first vibration request. The count itself is
        // not used.
        var count = VIB_ARG_TABLE.GetLength(0);
    }

    /// <summary>不正な振動指定でないか判定.</summary>
    /// <retruns>true:範囲内. false:範囲外.</retruns>
    public static bool isValidVibType(VIB_TYPE type)
    {
        // The enum value serves directly as the array index. A value cast from an int outside the
        // declared members is therefore judged by the table's bounds, not by the enum.
        int index = (int)type;
        return VIB_ARG_TABLE.isValidIndex(index);
    }

    /// <param name="time">継続時間.-1でずっとタイマー運用.</param>
    /// <param name="fadeInTime">フェードイン時間.</param>
    /// <param name="fadeOutTime">フェードアウト時間.</param>
    /// <param name="delayTime">フェードアウト開始までの遅延時間.</param>
    public static void vibration(int ctrlIndex, VIB_TYPE type, float time, float fadeInTime, float fadeOutTime, float delayTime = 0.0f)
    {
        //範囲内に制限.
        int index = (int)type;
        // An invalid type returns before the InputAdapter is reached, so no vibration starts.
        if (VIB_ARG_TABLE.isValidIndex(index) == false)
        {
            return;
        }
        InputAdapter.VibArg vibArg = VIB_ARG_TABLE[index];
        var manager = InputAdapter.getInstance();
        // The timing arguments are forwarded unchanged, and this method adds no timing logic of
        // its own.
        manager.vibration(ctrlIndex, vibArg, time, fadeInTime, fadeOutTime, delayTime);
    }
}
