/// <summary>
/// プレイヤーネームテストクラス.
/// </summary>
using UnityEngine;

/// <summary>
/// プレイヤーネームテストメインクラス.
/// </summary>
public partial class PlayerNameTest : MonoBehaviour
{
    /// <summary> 移動量最大値. </summary>
    private const float     MOVE_DISTANCE       = 0.2f;

    /// <summary> 回転量最大値. </summary>
    private const float     ROTATE_ANGLE        = 1.0f;

    /// <summary> 移動させるオブジェクトの参照. </summary>
    [SerializeField]
    private GameObject      _target;

    /// <summary> ネームプレートのRectTransform. </summary>
    [SerializeField]
    private RectTransform   _namePlateTransform;

    /// <summary>
    /// フレーム更新.
    /// </summary>
    private void Update()
    {
        // 参照が無くなっていたら何もしない.
        if(_target == null)
        {
            return;
        }
        // 移動回転.
        Vector3 move    = Vector3.zero;
        Vector3 angle   = Vector3.zero;

        //左右回転.
        if(Input.GetKey(KeyCode.RightArrow))
        {
            // Turns one degree per frame while the key is held, not scaled by frame time; holding
            // both arrows cancels out.
            angle.y += ROTATE_ANGLE;
        }
        if(Input.GetKey(KeyCode.LeftArrow))
        {
            angle.y += -ROTATE_ANGLE;
        }
        _target.transform.Rotate(angle);

        //前後移動.
        if(Input.GetKey(KeyCode.UpArrow))
        {
            // Moves 0.2 units per frame along the forward axis after this frame's rotation.
            move     += _target.transform.forward * MOVE_DISTANCE;
        }
        if(Input.GetKey(KeyCode.DownArrow))
        {
            move += _target.transform.forward * -MOVE_DISTANCE;
        }
        _target.transform.position += move;

        // Runs after the move, so the plate tracks the target's new position in the same frame.
        updateNamePlate();
    }

    /// <summary>
    /// ネームプレート更新.
    /// </summary>
    private void updateNamePlate()
    {
        if (_target == null || _namePlateTransform == null)
        {
            return;
        }
        // Screen pixel position of the target as seen by the main camera.
        Vector3 pos         = RectTransformUtility.WorldToScreenPoint(Camera.main, _target.transform.position);
        //画面からはみ出さないように.
        Rect rect = Camera.main.pixelRect ;
        // Clamps so that the scaled plate rectangle stays inside the camera's pixel rect; for
        // example, width 200, scale 1 and pivot 0.5 on a 0 to 1920 rect limit x to 100 through
        // 1820.
        pos.x = Mathf.Clamp(pos.x, rect.xMin + _namePlateTransform.sizeDelta.x * _namePlateTransform.lossyScale.x * _namePlateTransform.pivot.x, rect.xMax - _namePlateTransform.sizeDelta.x * _namePlateTransform.lossyScale.x * (1 - _namePlateTransform.pivot.x));
        // Applies the same clamp vertically, using the height and pivot y.
        pos.y = Mathf.Clamp(pos.y, rect.yMin + _namePlateTransform.sizeDelta.y * _namePlateTransform.lossyScale.y * _namePlateTransform.pivot.y, rect.yMax - _namePlateTransform.sizeDelta.y * _namePlateTransform.lossyScale.y * (1 - _namePlateTransform.pivot.y));
        _namePlateTransform.position   = pos;
    }
}
