using UnityEngine;

/// <summary>
/// 子状態から[StateMachine]に入るときにイベントを呼ぶ.
/// </summary>
public class StateMachineEnterReceiver : CallbackRegister
{
  #region OVERRIDE_METHOD
  /// <summary>
  /// コールバックイベントを実行する.
  /// </summary>
  /// <param name="animator">アニメータ.</param>
  /// <param name="stateMachinePathHash">ステートマシーンのID.</param>
  public override void OnStateMachineEnter(
    Animator animator, int stateMachinePathHash
  )
  {
    // Fires when entering this state machine from a child state.
    call();
  }
  #endregion OVERRIDE_METHOD
}
