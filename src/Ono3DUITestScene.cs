/// <summary>
/// 3D UIシーンテスト用クラス.
/// </summary>
using UnityEngine;
using UnityEngine.EventSystems;

public class Ono3DUITestScene : MonoBehaviour
{
    [SerializeField]
    private Animator    _cameraAnimator;

    [SerializeField]
    private Animator    _indicatorAnimator;

    /// <summary>
    /// フレーム更新.
    /// </summary>
    private void Update()
    {
        // When player 0's submit input is detected, the same "GoToNextState" trigger fires on each
        // assigned animator, so the camera and indicator animations advance together; a missing
        // animator is skipped.
        if (UIUtility.isInputSubmit(0))
        {
            if (_cameraAnimator != null)
            {
                _cameraAnimator.SetTrigger("GoToNextState");
            }
            if (_indicatorAnimator != null)
            {
                _indicatorAnimator.SetTrigger("GoToNextState");
            }
        }
    }
}
