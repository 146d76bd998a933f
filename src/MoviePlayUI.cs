/*
 * Thin view for the movie scene: opens and closes the pause dialog and sets the subtitle text.
 * Each method does nothing when its serialized reference is unassigned, so the scene may call them
 * without checks.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 動画再生用UI
/// </summary>
public partial class MoviePlayUI : AbstractUIBase
{
#region serialize
	[SerializeField]
	private Dialog _pauseDialog = null;
	[SerializeField]
	private Text _subtitleText = null;
#endregion serialize
	/// <summary>
	/// ポーズダイアログの開く
	/// </summary>
	public void openPauseDialog()
	{
		if (_pauseDialog == null) return;

		_pauseDialog.open(0);
	}

	/// <summary>
	/// ポーズダイアログの閉じる
	/// </summary>
	public void closePauseDialog()
	{
		if (_pauseDialog == null) return;

		_pauseDialog.close();
	}

	/// <summary>
	/// 字幕表示
	/// </summary>
	public void setSubtitle(string text)
	{
		if (_subtitleText == null) return;

		_subtitleText.text = text;
	}
}
