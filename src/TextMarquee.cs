using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls a text sideways when it is wider than the area that shows it: after a pause at the
/// start it runs to its end, pauses again and starts over. A text that fits stays still.
/// </summary>
public class TextMarquee : MonoBehaviour
{
	//--------------------------------------------------
	// 変数
	//--------------------------------------------------
	/// <summary>流す文字列</summary>
	[SerializeField]
	private Text			_text		= null;

	/// <summary>表示領域 (未指定なら文字列の親)</summary>
	[SerializeField]
	private RectTransform	_viewport	= null;

	/// <summary>流す速さ[px/秒]</summary>
	[SerializeField]
	private float			_speed		= 60f;

	/// <summary>両端で止まる時間[秒]</summary>
	[SerializeField]
	private float			_waitTime	= 1f;

	private bool	_isScroll		= false;
	private float	_startX			= 0f;
	private float	_overflow		= 0f;
	private float	_offset			= 0f;
	private float	_waitTimer		= 0f;

	//--------------------------------------------------
	// メソッド
	//--------------------------------------------------
	/// <summary>
	/// Measures the text against its area and starts scrolling from the start if it does not fit;
	/// otherwise the text is put back at the start and stays.
	/// </summary>
	public void checkTextMarquee()
	{
		if( _text == null )
		{
			return;
		}

		RectTransform textRect = _text.rectTransform;
		if( _isScroll )
		{
			setOffset( 0f );
		}
		_startX = textRect.anchoredPosition.x;

		RectTransform viewport = ( _viewport != null )? _viewport: textRect.parent as RectTransform;
		float width = ( viewport != null )? viewport.rect.width: textRect.rect.width;
		_overflow = _text.preferredWidth - width;
		_isScroll = _overflow > 0f;
		_offset = 0f;
		_waitTimer = _waitTime;
	}

	//--------------------------------------------------
	// メソッド(private)
	//--------------------------------------------------
	private void Update()
	{
		if( !_isScroll || _text == null )
		{
			return;
		}

		if( _waitTimer > 0f )
		{
			_waitTimer -= Time.deltaTime;
			return;
		}

		// 終端まで流したら止まって先頭へ戻る
		if( _offset >= _overflow )
		{
			setOffset( 0f );
			_waitTimer = _waitTime;
			return;
		}

		setOffset( Mathf.Min( _offset + _speed * Time.deltaTime, _overflow ) );
		if( _offset >= _overflow )
		{
			_waitTimer = _waitTime;
		}
	}

	private void setOffset( float offset )
	{
		_offset = offset;
		RectTransform textRect = _text.rectTransform;
		textRect.anchoredPosition = new Vector2( _startX - offset, textRect.anchoredPosition.y );
	}
}
