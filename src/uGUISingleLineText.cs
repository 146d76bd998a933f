/// <summary>
/// A custom text kept on one line, for names: a line break in the text given is shown as a space.
/// </summary>
public class uGUISingleLineText : uGUITextCustom
{
	public override string text
	{
		get { return base.text; }
		set { base.text = ( value == null )? value: value.Replace( "\r\n", " " ).Replace( '\n', ' ' ).Replace( '\r', ' ' ); }
	}
}
