/*
 * StateMachineBehaviour base that holds one parameterless callback; subclasses call call() from
 * their Animator state hooks to fire it.
 */
using UnityEngine;

/// <summary>引数なしのコールバックを登録できるStateMachineBehaviour.</summary>
public class CallbackRegister : StateMachineBehaviour
{
  #region DELEGATE

  // デリゲート定義
  public delegate void Callback ();


  #endregion DELEGATE


  #region MEMBER
  /// <summary>登録されているコールバック.</summary>
  private Callback _callback = null;
  #endregion MEMBER


  #region PUBLIC_METHOD
  /// <summary>コールバック登録関数.</summary>
  public void registerCallback (Callback callback)
  {
    // A new callback replaces any earlier one instead of being added to it, and passing null
    // disables it.
    _callback = callback;
  }
  #endregion PUBLIC_METHOD


  #region PROTECTED_METHOD
  /// <summary>コールバック呼び出し関数.</summary>
  protected void call ()
  {
    if (_callback == null)
    {
      return;
    }

    _callback.Invoke();
  }
  #endregion PROTECTED_METHOD
}
