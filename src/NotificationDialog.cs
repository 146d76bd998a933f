/*
 * Notification dialog that sets its body text, opens through the base Dialog, and calls an
 * optional callback after closing.
 */
using UnityEngine;

/**
** 通知ダイアログクラス.
*/
public class NotificationDialog : Dialog {

	/** 表示する文章テキスト. */
	[SerializeField]
	private LocaleString	_wording = null;

	/** 閉じるときの UI通知. */
	private OnClose		_onClose = null;
	public delegate void OnClose();

	/** インプットインジケーターのオブジェクト */
	[SerializeField]
	private GameObject	_inputIndictorObjects = null;

	/**
	** 閉じるときの UI通知を設定する.
	*/
	public OnClose onClose {
		get {
			return _onClose;
		}
		set {
			_onClose = value;
		}
	}

	/**
	** ダイアログを開始する.
	*/
	public virtual void open(
		string	showString
	) {
		setWording(showString);
		// The text is set before the base open, so it is already in place when the dialog appears.
		base.open(0);
	}

	/**
	** 表示する文章テキストを設定する.
	*/
	public void setWording(string showString) {
		// A null or empty string leaves the previous text on the dialog.
		if (_wording == null || string.IsNullOrEmpty(showString)) {
			return;
		}

		_wording.setStringDirectly(showString);
	}

	/**
	** 表示する文章テキストをロケールによって設定する.
	*/
	public void setWordingFromLocale(string localeKey)
	{
		if (_wording == null || string.IsNullOrEmpty(localeKey))
		{
			return;
		}

		_wording.setLocaleString(localeKey);
	}

	public override void close()
	{
		base.close();

		// The callback runs after the base close, so it sees the dialog already closed.
		if (_onClose != null)
		{
			_onClose();
		}
	}

	/**
	** インプットインジケーター
	*/
	public void setActiveInputIndicatorObjects(bool isActive)
	{
		// Does nothing if the object is missing or already in the requested state.
		if(_inputIndictorObjects == null || _inputIndictorObjects.activeSelf == isActive)
		{
			return;
		}

		_inputIndictorObjects.SetActive(isActive);
	}

}
