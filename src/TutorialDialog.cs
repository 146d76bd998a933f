/*
 * Shows a tutorial dialog with a sprite and localized text, but opens only when both the image and
 * text components are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

// <summary>
// チュートリアル表示用ダイアログ
// </summary>
public class TutorialDialog : Dialog
{
	[SerializeField]
	private Image _image = null;

	[SerializeField]
	private LocaleString _text = null;

	public void openTutorialWindow(Sprite image, string localeKey)
	{
		if(_image == null || _text == null)
		{
			return;
		}

		_image.sprite = image;
		_image.SetNativeSize();

		_text.setLocaleString(localeKey);
		open();
	}
}
