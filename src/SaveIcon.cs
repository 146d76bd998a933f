using UnityEngine;

/// <summary>
/// セーブアイコン.
/// Shown while save data is read or written; once hidden is asked for, it stays up until it has
/// been seen for MIN_DISP_TIME, so a quick save still shows a visible icon.
/// </summary>
public class SaveIcon : MonoBehaviour
{
	//---------------------------------------------------------
	// 定数
	//---------------------------------------------------------
	/// <summary>
	/// Shortest time the icon stays on screen, in seconds.
	/// </summary>
	private const float MIN_DISP_TIME = 1.0f;

	//---------------------------------------------------------
	// フィールド変数
	//---------------------------------------------------------
	private bool _isDisp = false;
	private bool _isRequestedUndisp = false;
	private float _dispTime = 0.0f;

	//---------------------------------------------------------
	// 関数
	//---------------------------------------------------------
	/// <summary>
	/// 表示.
	/// </summary>
	public void disp()
	{
		_isDisp = true;
		_isRequestedUndisp = false;
		_dispTime = 0.0f;
		gameObject.SetActive(true);
	}

	/// <summary>
	/// 非表示. The object is deactivated once the minimum time is over.
	/// </summary>
	public void undisp()
	{
		_isRequestedUndisp = true;
	}

	//---------------------------------------------------------
	/// <summary>
	/// The icon starts hidden unless disp came first.
	/// </summary>
	private void Awake()
	{
		if (!_isDisp) {
			gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (!_isDisp) {
			return;
		}
		_dispTime += Time.unscaledDeltaTime;
		if (_isRequestedUndisp && _dispTime >= MIN_DISP_TIME) {
			_isDisp = false;
			_isRequestedUndisp = false;
			gameObject.SetActive(false);
		}
	}
}
