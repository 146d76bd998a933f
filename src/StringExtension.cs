using System;
using System.Text.RegularExpressions;


public static class StringExtension
{
	/// <summary>
	/// Trim ruby tags for pure text.
	/// </summary>
	/// <param name="s">Original text</param>
	/// <returns>Text without tag.</returns>
	private static Regex		_regex_ruby1	= new Regex( "<ruby=[^>]+>", RegexOptions.None );
	private static Regex		_regex_ruby2	= new Regex( "</ruby>" );
	/// <summary>
	/// Removes only the tags and keeps the enclosed text: "&lt;ruby=x&gt;text&lt;/ruby&gt;" becomes
	/// "text". A null s makes Regex.Replace throw ArgumentNullException.
	/// </summary>
	public static string		RemoveRuby( this string s )
	{
		string r1	= _regex_ruby1.Replace( s, string.Empty );
		string r2	= _regex_ruby2.Replace( r1, string.Empty );
		return r2;
	}
}
