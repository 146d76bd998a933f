/*
 * Holds one serialized array of localized text rows, read by integer position; a missing array or
 * an index that fails isValidIndex gives null rather than throwing, and clone builds a new table
 * instance with every row copied.
 */
using UnityEngine;

public partial class LocaleDataTable : AbstractExcelData<LocaleDataTable> {

	[System.Serializable]
	public class LocaleData {
		[SerializeField] private string	_val			= string.Empty;
		
		public LocaleData(){}
		
		public LocaleData( string val ) {
			_val			= val;
		}
		
		public string 		val 			{ get{ return _val; } }
		
		public LocaleData clone() {
			return new LocaleData( _val );
		}
	}
	
	[SerializeField] private LocaleData[] _localeDatas	= null;

	public int localeDataCount {
		get{ return ( _localeDatas == null )? 0 : _localeDatas.Length; }
	}
	
	public LocaleData getLocaleData( int idx ) {
		if( _localeDatas == null || !_localeDatas.isValidIndex( idx ) ) {
			return null;
		}
		return _localeDatas[idx];
	}
	
	public override LocaleDataTable clone() {
		LocaleDataTable result				= ScriptableObject.CreateInstance<LocaleDataTable>();
		result._localeDatas					= cloneLocaleData();
		return result;
	}
	
	/// <summary>
	/// Copies row by row into a new array of the same length: null rows stay null in the copy, and
	/// an empty or missing source gives a null array.
	/// </summary>
	private LocaleData[] cloneLocaleData() {
		int count = localeDataCount;
		if( count <= 0 ) {
			return null;
		}
		
		LocaleData[] datas = new LocaleData[count];
		for( int i = 0; i < count; ++i ) {
			LocaleData data = getLocaleData( i );
			if( data == null ) {
				continue;
			}
			datas[i]			= data.clone();
		}
		
		return datas;
	}
}
