/*
 * Exposes read-only, inspector-assigned references to a demo camera, its animator and player pivot
 * transforms.
 */
using UnityEngine;



/// <summary>
/// GamePlay中に管理したいデータのコンポーネント
/// </summary>
public class GPDemoDataComponent : MonoBehaviour
{
    public Camera demoCamera
    {
        get { return _demoCamera; }
    }

    public Animator cameraAnim
    {
        get { return _cameraAnim; }
    }

    public Transform[] playerPivots
    {
        get { return _playerPivots; }
    }

    // カメラ
    [SerializeField]
    Camera _demoCamera;

    // カメラアニメーター
    [SerializeField]
    Animator _cameraAnim = null;

    // プレイヤーのピボット
    [SerializeField]
    Transform[] _playerPivots = new Transform[3];
}
