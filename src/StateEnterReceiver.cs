using UnityEngine;

/// <summary>
/// ステート開始時にイベントを呼ぶ.
/// </summary>
public class StateEnterReceiver : CallbackRegister
{
  #region OVERRIDE_METHOD
  /// <summary>
  /// コールバックイベントを実行する.
  /// </summary>
  /// <param name="animator">アニメータ.</param>
  /// <param name="stateInfo">アニメータステート情報.</param>
  /// <param name="layerIndex">レイヤインデックス.</param>
  public override void
    OnStateEnter (
      Animator animator, AnimatorStateInfo stateInfo,
      int layerIndex
    )
  {
    // Fires every time the state is entered, including re-entries.
    call ();
  }
  #endregion OVERRIDE_METHOD
}
