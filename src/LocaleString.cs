using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts a localized text into the Text on the same GameObject. The text is looked up in the
/// LocaleManager's table by a key (a LocaleDef name) or an id (a row number), and can be passed
/// through a replace proc that fills its placeholders. The key set in the inspector is shown at
/// Start unless code has set the text before.
/// </summary>
[RequireComponent(typeof(Text))]
public class LocaleString : MonoBehaviour
{
	//--------------------------------------------------
	// 変数
	//--------------------------------------------------
	/// <summary>インスペクターで指定したキー</summary>
	[SerializeField]
	private string	_textKey		= string.Empty;

	private Text	_textComponent	= null;

	// コードから文字列を設定済みか
	private bool	_isSet			= false;

	//--------------------------------------------------
	// プロパティ
	//--------------------------------------------------
	/// <summary>The key given in the inspector.</summary>
	public string textKey { get { return _textKey; } }

	/// <summary>The Text that shows the string.</summary>
	public Text textComponent
	{
		get
		{
			if( _textComponent == null )
			{
				_textComponent = GetComponent<Text>();
			}
			return _textComponent;
		}
	}

	//--------------------------------------------------
	// メソッド
	//--------------------------------------------------
	/// <summary>Shows the text of this key (a LOCALE_TABLE name), through replaceProc when given.</summary>
	public void setLocaleString( string localeKey, LocaleUtility.ILocaleStringReplaceProc replaceProc = null )
	{
		LocaleDataTable tbl = SingletonBase<LocaleManager>.getInstance().tbl;
		setText( tbl, tbl.getLocaleDataVal( localeKey ), replaceProc );
	}

	/// <summary>Shows the text of this row id, through replaceProc when given.</summary>
	public void setLocaleString( int localeId, LocaleUtility.ILocaleStringReplaceProc replaceProc = null )
	{
		LocaleDataTable tbl = SingletonBase<LocaleManager>.getInstance().tbl;
		setText( tbl, tbl.getLocaleDataVal( localeId ), replaceProc );
	}

	/// <summary>Shows the string as it is, without a lookup.</summary>
	public void setStringDirectly( string str )
	{
		setText( null, str, null );
	}

	//--------------------------------------------------
	// メソッド(private)
	//--------------------------------------------------
	private void Start()
	{
		if( !_isSet && !string.IsNullOrEmpty( _textKey ) )
		{
			setLocaleString( _textKey );
		}
	}

	private void setText( LocaleDataTable tbl, string str, LocaleUtility.ILocaleStringReplaceProc replaceProc )
	{
		_isSet = true;
		if( replaceProc != null )
		{
			str = replaceProc.replace( str, tbl );
		}

		Text text = textComponent;
		if( text != null )
		{
			text.text = str;
		}
	}
}
