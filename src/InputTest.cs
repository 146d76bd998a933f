/*
 * Polls InputAdapter for eight controller slots on each update and keeps a snapshot of each slot
 * for on-screen display. For every slot, mainUpdate records the connection state as a bit of _cn,
 * along with the style, the axis vector and a bitmask of 22 events, and it vibrates the slot once
 * for each event the slot reports. dispInput writes one slot's snapshot as GUILayout labels.
 * mainStart only opens the scene transition.
 */
using UnityEngine;

/// <summary>
/// 入力Adapter用テストScene.
/// </summary>
public partial class InputTest : SceneBase
{
    /// <summary>
    /// PadVibration変数宣言.
    /// </summary>
    private float                 _vt       = 0.0f;
    private float                 _vfit     = 0.0f;
    private float                 _vfot     = 0.0f;
    private System.Text.StringBuilder _tmpStr   = new System.Text.StringBuilder();
    /// <summary>
    /// 入力取得先変数宣言.
    /// </summary>
    private InputAdapter.STYLE[]  _style    = new InputAdapter.STYLE[8];
    private Vector2[]             _hv       = new Vector2[8];
    private Bit32[]               _ev       = new Bit32[8];
    private Bit32                 _cn       = new Bit32();
    private InputAdapter.VibArg   _va       = new InputAdapter.VibArg();

    /// <summary>
    /// 開始.
    /// </summary>
    protected override void mainStart()
    {
        GameSceneManager.getInstance().open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f);
    }

    /// <summary>
    /// 更新.
    /// </summary>
    protected override void mainUpdate()
    {
        InputAdapter input = InputAdapter.getInstance();
        if(input == null)
        {
            return;
        }
        // Cleared first so that a slot which disconnects loses its bit.
        _cn.clear();
        for(int i = 0;i < 8;i++)
        {
            //各変数の内容取得・データ格納
            if(input.isConnected(i))
            {
                _cn.up(i);
            }
            _style[i]   = input.getStyle(i);
            _hv[i]      = input.getAxis(i);
            uint evWk   = 0;
            // Event number idx sets bit idx; for example, events 3 and 5 give evWk = 8 + 32 = 40.
            for(int idx = 0; idx < 22; ++idx)
            {
                if (input.getEvent(i, (InputAdapter.EVENT)idx))
                {
                    evWk   |= 1u << idx;
                    // テスト用にボタンを押したコントローラーを振動させる.
                    input.vibration(i, _va, _vt, _vfit, _vfot);
                }
            }
            _ev[i] = new Bit32(evWk);
        }

    }

    /// <summary>
    /// 入力情報表示.
    /// </summary>
    /// <param name="index">入力番号</param>
    private void dispInput(int index)
    {
        GUILayout.Label("controller : " + index);
        // Slots outside 0 to 7 show only the header label, since the arrays hold eight entries.
        if(index < 0 || 8 <= index)
        {
            return;
        }
        GUILayout.Label("  connect : " + _cn.isUp(index));
        GUILayout.Label("  style : " + _style[index]);
        GUILayout.Label("  hv : " + _hv[index]);

        // Empties the reused builder; each set bit then appends its event name and a comma.
        _tmpStr.Remove(0, _tmpStr.Length);
        for(int i = 0;i < 22;i++)
        {
            if(_ev[index].isUp(i))
            {
                _tmpStr.Append((InputAdapter.EVENT)i);
                _tmpStr.Append(",");
            }
        }
        GUILayout.Label("  ev : " + _tmpStr);
    }

} 
