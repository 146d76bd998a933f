/*
 * Places a play button and a stop button at this object's screen position, and keeps a playing
 * sound's quasi-3D source at the object. OnGUI starts _label through SoundManager and stores its
 * instance id, and Update sends the transform position for that id every frame while the id is
 * valid.
 */
using UnityEngine;

/// <summary>
/// 疑似3Dサウンドソーステスト用クラス.
/// </summary>
public partial class Quasi3DSoundSourceTest : MonoBehaviour
{
    /// <summary> ボタン幅. </summary>
    private const float     BUTTON_WIDTH        = 200.0f;

    /// <summary> ボタン高さ. </summary>
    private const float     BUTTON_HEIGHT       = 20.0f;

    /// <summary> ボタン横幅の半分. </summary>
    private const float     BUTTON_WIDTH_HALF   = 100.0f;

    /// <summary> サウンドインスタンスのID. </summary>
    private int             _instanceId         = SoundManager.INVALID_ID;

    /// <summary> 再生するサウンドのラベル. </summary>
    [SerializeField]
    private string          _label              = string.Empty;

    /// <summary>
    /// フレーム更新系.
    /// </summary>
    private void Update()
    {
        // サウンドが再生されていなかったら処理を終了する.
        if (_instanceId == SoundManager.INVALID_ID)
        {
            return;
        }

        //  3Dサウンド処理を行う. 3Dサウンドの位置を更新.
        SoundManager soundManager = SoundManager.getInstance();
        soundManager.setQuasi3DSoundSourcePos(_instanceId, transform.position);
    }

    /// <summary>
    /// GUI表示.
    /// </summary>
    private void OnGUI()
    {
        Vector3 point = Camera.main.WorldToScreenPoint(transform.position);

        // GUI coordinates start at the top left while WorldToScreenPoint starts at the bottom
        // left, so y becomes Screen.height - point.y; subtracting half the width centres the
        // button.
        if (GUI.Button(new Rect(point.x - BUTTON_WIDTH_HALF, -point.y + Screen.height, BUTTON_WIDTH, BUTTON_HEIGHT), _label))
        {
            // 再生処理
            if (_instanceId != SoundManager.INVALID_ID)
            {
                //ループを止める.
                SoundManager soundManager = SoundManager.getInstance();
                // Stops the previous instance before its id is replaced.
                soundManager.stop (_instanceId, 0.0f);
            }
            _instanceId = SoundManager.getInstance().play(_label, -1.0f);
        }
        // The stop button sits directly beneath the play button.
        if (GUI.Button(new Rect(point.x - BUTTON_WIDTH_HALF, -point.y + Screen.height + BUTTON_HEIGHT, BUTTON_WIDTH, BUTTON_HEIGHT), "停止"))
        {
            if (_instanceId != SoundManager.INVALID_ID)
            {
                //ループを止める.
                SoundManager soundManager = SoundManager.getInstance();
                soundManager.stop (_instanceId, 0.0f);
            }
        }
    }
}
