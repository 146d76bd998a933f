/*
 * Plays a numbered count effect for each new non-negative count it receives: an animator trigger
 * plus a sound.
 */
using UnityEngine;

/// <summary>
/// スコアを特定回数刺すと発生する演出を管理するクラス
/// </summary>
public class FinishCountDown : MonoBehaviour
{
	/// <summary>カウント時の演出用Animatorリスト</summary>
	[SerializeField]
	private Animator[] _counts;

	/// <summary>カウント時に再生するSE名リスト</summary>
	[SerializeField]
	private string[] _countSEs;

	/// <summary>前に呼び出した際のカウント</summary>
	private int _beforeCount = -1;

	/// <summary>演出実行時のトリガー</summary>
	public static readonly int DISP_TRIGGER = Animator.StringToHash("Disp");

	/// <summary>
	/// カウントを変更する
	/// </summary>
	/// <param name="count">呼び出すカウント数</param>
	public void changeCount(int count)
	{
		// Repeated values are ignored, so calling this every frame with the same count plays the
		// effect once; reset allows the same count to play again.
		if (count == _beforeCount || count < 0)
		{
			return;
		}

		_beforeCount = count;

		playCount(count);
	}

	/// <summary>
	/// カウントをリセットする
	/// </summary>
	public void reset()
	{
		_beforeCount = -1;
	}

	/// <summary>
	/// カウント演出の実行
	/// </summary>
	/// <param name="count">呼び出すカウント数</param>
	private void playCount(int count)
	{
		// The animator and the sound share the count as index but are bounded separately, so a
		// count may play one without the other.
		if (_counts != null && _counts.isValidIndex(count))
		{
			Animator animator = _counts[count];
			if (animator != null)
			{
				animator.SetTrigger(DISP_TRIGGER);
			}
		}

		if (_countSEs != null && _countSEs.isValidIndex(count))
		{
			UIUtility.playUISE(_countSEs[count]);
		}
	}
}
