/*
 * Extension methods giving typed and string-keyed access to LocaleDataTable rows. Each overload
 * for a LocaleDef enum casts the value to int and reads that position of the table's single row
 * array, so all the enums share one index space; the getLocaleDataVal forms go one step further
 * and return the row's text. A null table, an unknown key or an index the table rejects gives null
 * from the row lookups and string.Empty from the text lookups. The string-keyed forms first map a
 * name through LocaleDef.LOCALE_TABLE to get the index.
 */
using UnityEngine;

public static class LocaleDataTableExtension {
	/// <summary>
	/// Extension methods are static calls, so this runs even when inst is null, and the guard turns
	/// that case into a null result instead of a NullReferenceException. The enum's underlying
	/// number becomes the row index: a member valued 12 reads row 12 of the table's array, and the
	/// table's own check returns null for an index it rejects.
	/// </summary>
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.COMMON id ) {
		if( inst == null ) {
			return null;
		}

		return inst.getLocaleData( (int)id );
	}

	/// <summary>
	/// Every enum overload reads the same array, so a NETWORKREADY member and a COMMON member with
	/// the same numeric value return the same row; texts from different enums stay distinct only
	/// while their values point at different rows.
	/// </summary>
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.NETWORKREADY id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.NETRESULT id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.STAGESELECT id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	/// <summary>
	/// Each LocaleDef enum needs its own overload because C# has no implicit conversion from an
	/// enum to int; inst.getLocaleData( id ) with an enum type that has no overload here would not
	/// compile, since the instance method accepts only int.
	/// </summary>
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.MAINMENU id ) {
		if( inst == null ) {
			return null;
		}

		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.CHARACTERSELECT id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.RULESELECT id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.RESULT id ) {
		if( inst == null ) {
			return null;
		}

		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.LOCALBATTLE id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	/// <summary>
	/// There is no check that id is a declared member: a value cast into the enum from any int
	/// still reaches the table and gets the same index check.
	/// </summary>
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.STORYCOMMON id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.STAGESETUP id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.TUTORIAL id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.STORYBATTLE id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.WORLDRESULT id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.OPTION id ) {
		if( inst == null ) {
			return null;
		}

		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.MULTIPLAY id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.DIFFICULTY id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	/// <summary>
	/// The row returned is the table's own instance, not a copy; LocaleData exposes val only
	/// through a getter, so callers cannot change the stored text through it.
	/// </summary>
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.CHARACTER id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.TOPKNOT id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.CASSETTE id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.SHOP id ) {
		if( inst == null ) {
			return null;
		}

		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.ERROR id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.TIPS id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	/// <summary>
	/// Like every overload here the result can be null, so callers reading val directly must check
	/// it; the getLocaleDataVal forms below do that check for them.
	/// </summary>
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.URL id ) {
		if( inst == null ) {
			return null;
		}

		return inst.getLocaleData( (int)id );
	}
	
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.GPMAINMENU id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}
	
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.GPREADY id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}
	
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.GPRULESELECT id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}
	
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.GPBATTLE id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.EMBLEM id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.PF01 id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.PF02 id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.PF03 id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, LocaleDef.PF04 id ) {
		if( inst == null ) {
			return null;
		}
		
		return inst.getLocaleData( (int)id );
	}

	/// <summary>
	/// The call here binds to the table's own int method; an index it rejects comes back as null
	/// and turns into string.Empty. A null result can only come from a row whose stored value is
	/// itself null.
	/// </summary>
	public static string getLocaleDataVal( this LocaleDataTable inst, int id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	/// <summary>
	/// inst.getLocaleData( id ) resolves to the COMMON overload above rather than the instance int
	/// method, because the enum does not convert to int implicitly; that overload repeats the null
	/// check on inst, so this guard only saves a call.
	/// </summary>
	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.COMMON id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.NETWORKREADY id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.NETRESULT id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	/// <summary>
	/// When the table's array is null, localeDataCount is 0 and its row lookup returns null for any
	/// id, so every text overload returns string.Empty rather than throwing.
	/// </summary>
	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.STAGESELECT id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.MAINMENU id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.CHARACTERSELECT id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.RULESELECT id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.RESULT id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.LOCALBATTLE id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.STORYCOMMON id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.STAGESETUP id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	/// <summary>
	/// Example: a TUTORIAL member valued 7 goes through the TUTORIAL row overload, which casts to 7
	/// and reads row 7; if that slot holds a null row, as clone keeps for null source rows, the
	/// result here is string.Empty.
	/// </summary>
	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.TUTORIAL id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}
	
	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.STORYBATTLE id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.WORLDRESULT id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.OPTION id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.MULTIPLAY id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.DIFFICULTY id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.CHARACTER id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.TOPKNOT id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	/// <summary>
	/// A row made with the parameterless LocaleData constructor holds string.Empty too, since _val
	/// starts with that value, so an unfilled row and a missing row look the same to the caller.
	/// </summary>
	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.CASSETTE id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.SHOP id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.ERROR id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.TIPS id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.URL id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}
	
	
	/// <summary>
	/// The overload is chosen by the argument's static type: passing an int, even one taken from a
	/// GPMAINMENU member, goes to the int overload above instead, which reads the same row.
	/// </summary>
	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.GPMAINMENU id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}
	
	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.GPREADY id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}
	
	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.GPRULESELECT id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}
	
	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.GPBATTLE id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.EMBLEM id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	/// <summary>
	/// Nothing is cached: each call repeats the null checks and the array read, so every enum costs
	/// the same per lookup.
	/// </summary>
	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.PF01 id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.PF02 id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.PF03 id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}

	public static string getLocaleDataVal( this LocaleDataTable inst, LocaleDef.PF04 id ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( id );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}



	/// <summary>
	/// Keys absent from LocaleDef.LOCALE_TABLE return null before indexing, so the indexer below is
	/// reached only for known keys; the stored value is cast to int and then meets the same index
	/// check as the enum overloads.
	/// </summary>
	public static LocaleDataTable.LocaleData getLocaleData( this LocaleDataTable inst, string key ) {
		if( inst == null || !LocaleDef.LOCALE_TABLE.ContainsKey( key ) ) {
			return null;
		}
		
		return inst.getLocaleData( (int)LocaleDef.LOCALE_TABLE[key] );
	}
	
	/// <summary>
	/// Binds to the string overload above, since the instance method takes only int. A null table,
	/// an unknown key and a rejected index all return string.Empty, so callers cannot tell them
	/// apart from a row whose text is empty.
	/// </summary>
	public static string getLocaleDataVal( this LocaleDataTable inst, string key ) {
		if( inst == null ) {
			return string.Empty;
		}
		
		LocaleDataTable.LocaleData data = inst.getLocaleData( key );
		if( data == null ) {
			return string.Empty;
		}
		
		return data.val;
	}
}
