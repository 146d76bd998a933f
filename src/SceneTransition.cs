using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// シーン遷移演出.
/// The overlay that covers a scene change: a full-screen image whose colour is faded, or slide
/// panels played by an animator. GameSceneManager drives it by calling update while it runs.
/// </summary>
public class SceneTransition : MonoBehaviour
{
	//---------------------------------------------------------
	// 定数
	//---------------------------------------------------------
	/// <summary>
	/// 遷移タイプ.
	/// </summary>
	public enum TransitionType
	{
		/// <summary>Colour fade of the overlay.</summary>
		FADE,
		/// <summary>Slide panels.</summary>
		SLIDE,
		/// <summary>Reopen with the type the last close used.</summary>
		SAME_CLOSE,
	}

	/// <summary>
	/// Length of one slide, in seconds.
	/// </summary>
	private const float SLIDE_DURATION = 0.5f;

	private const string SLIDE_IN_STATE = "SlideIn";
	private const string SLIDE_OUT_STATE = "SlideOut";

	//---------------------------------------------------------
	// Unityアタッチ変数
	//---------------------------------------------------------
	/// <summary>
	/// フェード用の全画面画像.
	/// </summary>
	[SerializeField] private Image _fadeImage;

	/// <summary>
	/// スライド演出.
	/// </summary>
	[SerializeField] private Animator _slideAnimator;

	//---------------------------------------------------------
	// フィールド変数
	//---------------------------------------------------------
	private TransitionType _mode = TransitionType.FADE;
	private bool _isEnd = true;
	private Color _color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	private Color _startColor;
	private Color _targetColor;
	private float _duration = 0.0f;
	private float _time = 0.0f;
	/// <summary>True while the panels close the screen (after a slide out).</summary>
	private bool _isSlideClosed = false;

	//---------------------------------------------------------
	// 関数
	//---------------------------------------------------------
	/// <summary>
	/// 演出が終わっているか.
	/// </summary>
	public bool isEnd()
	{
		return _isEnd;
	}

	/// <summary>
	/// 遷移タイプを設定. SAME_CLOSE keeps the current type.
	/// </summary>
	public void setMode(TransitionType type)
	{
		if (type == TransitionType.SAME_CLOSE) {
			return;
		}
		_mode = type;
	}

	/// <summary>
	/// 色を即時設定. Stops a running fade.
	/// </summary>
	public void setColor(Color color)
	{
		applyColor(color);
		if (_mode == TransitionType.FADE) {
			_isEnd = true;
		}
	}

	/// <summary>
	/// start から target へ duration 秒でフェード.
	/// </summary>
	public void lerp(Color start, Color target, float duration)
	{
		_startColor = start;
		_targetColor = target;
		_duration = duration;
		_time = 0.0f;
		applyColor(start);
		_isEnd = false;
		if (duration <= 0.0f) {
			applyColor(target);
			_isEnd = true;
		}
	}

	/// <summary>
	/// 現在の色から target へ duration 秒でフェード.
	/// </summary>
	public void lerpFromCurrent(Color target, float duration)
	{
		lerp(_color, target, duration);
	}

	/// <summary>
	/// スライドイン (opens the screen).
	/// </summary>
	public void slideIn()
	{
		startSlide(SLIDE_IN_STATE);
		_isSlideClosed = false;
	}

	/// <summary>
	/// スライドアウト (closes the screen).
	/// </summary>
	public void slideOut()
	{
		startSlide(SLIDE_OUT_STATE);
		_isSlideClosed = true;
	}

	/// <summary>
	/// Advances the running fade or slide by one frame.
	/// </summary>
	public void update()
	{
		if (_isEnd) {
			return;
		}
		_time += Time.unscaledDeltaTime;

		if (_mode == TransitionType.SLIDE) {
			if (_time >= SLIDE_DURATION) {
				_isEnd = true;
				if (!_isSlideClosed) {
					setActiveSlide(false);
				}
			}
			return;
		}

		float t = Mathf.Clamp01(_time / _duration);
		applyColor(Color.Lerp(_startColor, _targetColor, t));
		if (t >= 1.0f) {
			_isEnd = true;
		}
	}

	/// <summary>
	/// リセット: stops everything and leaves the screen uncovered.
	/// </summary>
	public void reset()
	{
		_isEnd = true;
		_time = 0.0f;
		_isSlideClosed = false;
		_mode = TransitionType.FADE;
		applyColor(new Color(_color.r, _color.g, _color.b, 0.0f));
		setActiveSlide(false);
	}

	//---------------------------------------------------------
	private void startSlide(string stateName)
	{
		_mode = TransitionType.SLIDE;
		_time = 0.0f;
		_isEnd = false;
		setActiveSlide(true);
		if (_slideAnimator != null) {
			_slideAnimator.Play(stateName);
		}
	}

	private void setActiveSlide(bool isActive)
	{
		if (_slideAnimator != null) {
			_slideAnimator.gameObject.SetActive(isActive);
		}
	}

	private void applyColor(Color color)
	{
		_color = color;
		if (_fadeImage != null) {
			_fadeImage.color = color;
			// A separate overlay object is shown only while it is not fully transparent.
			if (_fadeImage.gameObject != gameObject) {
				_fadeImage.gameObject.SetActive(color.a > 0.0f);
			}
		}
	}
}
