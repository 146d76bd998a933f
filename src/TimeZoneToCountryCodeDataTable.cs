/*
 * Table asset that maps time zone names to country codes. The serialized array comes from the
 * AbstractExcelData base data. initTable builds a dictionary keyed by time zone, and
 * findByTimeZone and isExistByTimeZone read that dictionary. So they return null or false before
 * initTable has run and after destroyTable. clone copies only the array, so a cloned table needs
 * its own initTable call.
 */
using UnityEngine;
using System.Collections.Generic;

// ============================================================
/// <summary>
/// TimeZoneからCountryCodeを取得するためのテーブル
/// </summary>
public class TimeZoneToCountryCodeDataTable : AbstractExcelData<TimeZoneToCountryCodeDataTable> {
	// 公開用
	public int timeZoneToCountryCodeDataCount { get { return ( _timeZoneToCountryCodeDatas == null ) ? 0 : _timeZoneToCountryCodeDatas.Length; } }

	// 外部データ
	[SerializeField]
	private TimeZoneToCountryCodeData[]		_timeZoneToCountryCodeDatas		= null;

	// 内部データ
	private Dictionary<string, TimeZoneToCountryCodeData>	_timeZoneToDataTbl	= null;

	#region インスタンス関数
	//------------------------------------
	// 初期化.
	public bool initTable() {
		// Succeeds only if the lookup dictionary could be built.
		bool isSucceeded = true;
		if( !this.initTimeZoneToDataTbl() ) isSucceeded = false;

		return isSucceeded;
	}

	//------------------------------------
	// 破棄.
	public void destroyTable() {
		// After this the lookups return null or false until initTable runs again.
		if( _timeZoneToDataTbl != null ) {
			_timeZoneToDataTbl.Clear();
			_timeZoneToDataTbl = null;
		}
	}

	//------------------------------------
	// TimeZoneToCountryCodeDataの情報を取得.
	public TimeZoneToCountryCodeData getTimeZoneToCountryCodeData( int idx ) {
		// Null for a missing array or an index out of range, so the loops below can use it without
		// bounds checks.
		if( _timeZoneToCountryCodeDatas == null || !_timeZoneToCountryCodeDatas.isValidIndex( idx ) ) return null;
		return _timeZoneToCountryCodeDatas[idx];
	}

	//------------------------------------
	public override TimeZoneToCountryCodeDataTable clone() {
		// Returns a new asset instance, not this one.
		TimeZoneToCountryCodeDataTable timeZoneToCountryCodeDataTable = ScriptableObject.CreateInstance<TimeZoneToCountryCodeDataTable>();

		// Copies only the entries; the dictionary stays null until initTable is called on the
		// copy.
		timeZoneToCountryCodeDataTable._timeZoneToCountryCodeDatas = this.cloneTimeZoneToCountryCodeData();

		return timeZoneToCountryCodeDataTable;
	}

	//------------------------------------
	// Timezoneでハッシュテーブルから取得
	public TimeZoneToCountryCodeData findByTimeZone( string timeZone ) {
		// Null or empty zone names find nothing.
		if( string.IsNullOrEmpty( timeZone ) ) return null;
		string key = this.createTimeZoneToDataTblKey( timeZone );
		TimeZoneToCountryCodeData data = null;
		// Null when the table has not been built or the key is absent.
		if( _timeZoneToDataTbl == null || !_timeZoneToDataTbl.TryGetValue( key, out data ) ) return null;
		return data;
	}

	// Timezoneからデータが取得できるかチェック
	public bool isExistByTimeZone( string timeZone ) {
		if( string.IsNullOrEmpty( timeZone ) ) return false;
		string key = this.createTimeZoneToDataTblKey( timeZone );
		// False when the dictionary has not been built.
		return ( _timeZoneToDataTbl != null && _timeZoneToDataTbl.ContainsKey( key ) );
	}

	//------------------------------------
	// データをクローン.
	private TimeZoneToCountryCodeData[] cloneTimeZoneToCountryCodeData() {
		int dataCount = this.timeZoneToCountryCodeDataCount;
		// An empty or missing array clones to null, not to a zero-length array.
		if( dataCount <= 0 ) return null;

		TimeZoneToCountryCodeData[] datas = new TimeZoneToCountryCodeData[dataCount];
		for( int i = 0; i < dataCount; i++ ) {
			TimeZoneToCountryCodeData data = this.getTimeZoneToCountryCodeData( i );
			// Null entries stay null at the same index in the copy.
			if( data == null ) continue;
			datas[i] = data.clone();
		}
		return datas;
	}
	#endregion

	#region ハッシュテーブル
	//------------------------------------
	// ハッシュテーブル生成.
	private bool initTimeZoneToDataTbl() {
		// Without source data nothing is built, and any existing dictionary is left as it was.
		if( _timeZoneToCountryCodeDatas == null ) return false;

		if( _timeZoneToDataTbl == null ){
			_timeZoneToDataTbl = new Dictionary<string, TimeZoneToCountryCodeData>();
		} else {
			// Reinitializing clears old keys first, so entries removed from the array do not
			// linger.
			_timeZoneToDataTbl.Clear();
		}
				
		int dataCount = this.timeZoneToCountryCodeDataCount;
		for( int i = 0; i < dataCount; i++ ) {
			TimeZoneToCountryCodeData data = this.getTimeZoneToCountryCodeData( i );
			if( data == null ) continue;
			string key = this.createTimeZoneToDataTblKey( data.timeZone );
			if( string.IsNullOrEmpty( key ) ) continue;
			// On duplicate time zones the first entry in array order wins and later ones are
			// skipped.
			if( _timeZoneToDataTbl.ContainsKey( key ) ){
				//TimeZoneToCountryCodeデータ重複.
				continue;
			}
			_timeZoneToDataTbl.Add( key, data );
		}
		return true;
	}

	//------------------------------------
	// TimeZoneToCountryCodeDataにアクセスするためのkey生成.
	private string createTimeZoneToDataTblKey( string timeZone ) {
		// The key is the zone name unchanged, matched case-sensitively; empty names give null and
		// are skipped.
		if( string.IsNullOrEmpty( timeZone ) ) return null;
		return timeZone;
	}
	#endregion

	#region サブクラス
	// ====================================================================
	/// <summary>
	/// TimeZoneToCountryCodeの情報を保持するデータベース
	/// (添字はTimeZoneとCountryCodeのセットで増減する)
	/// </summary>
	[System.Serializable]
	public class TimeZoneToCountryCodeData {
		/// <summary>
		/// Serialized pair; both strings default to empty.
		/// </summary>
		[SerializeField]
		private string	_timeZone		= string.Empty;
		[SerializeField]
		private string	_countryCode	= string.Empty;

		// ================================================================
		/// <summary>
		/// 新規データ作成
		/// </summary>
		/// <param name="timeZone">タイムゾーン</param>
		/// <param name="countryCode">国コード</param>
		public TimeZoneToCountryCodeData( string timeZone, string countryCode ) {
			_timeZone	= timeZone;
			_countryCode	= countryCode;
		}

		// ================================================================
		/// <summary>
		/// 空のデータ作成
		/// </summary>
		public TimeZoneToCountryCodeData() {

		}

		// タイムゾーン
		public string timeZone { get { return _timeZone; } }
		// 国コード
		public string countryCode { get { return _countryCode; } }

		/// <summary>
		/// Creates a new object holding the same two strings.
		/// </summary>
		public TimeZoneToCountryCodeData clone() {
			return new TimeZoneToCountryCodeData( _timeZone, _countryCode );
		}
	}
	#endregion
}
