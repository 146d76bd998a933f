/*
 * Serialized table of movie entries, each holding a key plus arrays of movie, sound pack, sound
 * and subtitle names. Entries are reached by array index, or by movie key once initTable has built
 * a key-to-entry dictionary. destroyTable drops that dictionary. clone makes a new instance with
 * copied entries but no dictionary, so initTable must run on the copy before key lookups find
 * anything.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovieDataTable : AbstractExcelData<MovieDataTable>
{
	[System.Serializable]
	public class MovieData
	{
		[SerializeField]
		private string _movieKey = string.Empty;
		[SerializeField]
		private string[] _movieFiles;
		[SerializeField]
		private string[] _soundPacks;
		[SerializeField]
		private string[] _soundFiles;
		[SerializeField]
		private string[] _subtitleDatas;

		public MovieData()
		{
		}

		public MovieData(	string	movieKey,
							string[] movieFiles,
							string[] soundPacks,
							string[] soundFiles,
							string[] subtitleDatas
		                 )
		{
			_movieKey = movieKey;
			_movieFiles = movieFiles;
			_soundPacks = soundPacks;
			_soundFiles = soundFiles;
			_subtitleDatas = subtitleDatas;
		}

		public string movieKey {
			get {
				return _movieKey;
			}
		}
		public string[] movieFiles {
			get {
				return _movieFiles;
			}
		}
		public string[] soundPacks {
			get {
				return _soundPacks;
			}
		}
		public string[] soundFiles {
			get {
				return _soundFiles;
			}
		}
		public string[] subtitleDatas {
			get {
				return _subtitleDatas;
			}
		}

		// 複製
		public MovieData clone()
		{
			// The arrays are passed by reference, so the copy shares them with the source, and
			// changing an element in one shows in the other.
			return	new MovieData(	_movieKey,
									_movieFiles,
									_soundPacks,
									_soundFiles,
									_subtitleDatas
							);
		}
	}

	[SerializeField]
	private MovieDataTable.MovieData[]	_movieDatas;

	//検索用テーブル関連
	private Dictionary<string, MovieDataTable.MovieData>	_movieKeyToDataTbl	= null;


	public MovieDataTable()
	{
	}

	// MovieDataの数
	public int movieDataCount
	{
		get
		{
			return	(_movieDatas == null) ? 0 : _movieDatas.Length;
		}
	}

	/// <summary>
	/// パラメーターテーブルを初期化する
	/// </summary>
	/// <returns>テーブル初期化を成功したらtrue、失敗したらfalse</returns>
	public bool	initTable( ) {

		bool ret = true;

		if( !initMovieKeyToDataTbl() ) {
			ret = false;
		}

		return	ret;
	}

	/// <summary>
	/// パラメーターテーブルを破棄する
	/// </summary>
	public void	destroyTable( ) {
		// Afterwards findByMovieKey returns null and isExistByMovieKey returns false until
		// initTable runs again; the entry array is kept.
		if( _movieKeyToDataTbl != null ) {
			_movieKeyToDataTbl.Clear();
			_movieKeyToDataTbl = null;
		}
	}

	// MovieDataを取得
	public MovieDataTable.MovieData getMovieData( int idx )
	{
		if( _movieDatas == null || !(_movieDatas.isValidIndex( idx ) ) ) {
			return	null;
		}

		return	_movieDatas[idx];
	}

	// 複製
	public override MovieDataTable clone()
	{
		// CreateInstance is used because the table is a ScriptableObject; only the entry array is
		// copied, and the copy's lookup dictionary stays null.
		MovieDataTable	d = MovieDataTable.CreateInstance<MovieDataTable>();

		d._movieDatas = cloneMovieData();
		
		return	d;
	}

	/// <summary>
	/// ムービーキーでMovieDataを探す
	/// </summary>
	/// <param name="movieKey">ムービーキー</param>
	public MovieDataTable.MovieData findByMovieKey( string movieKey ) {
		string							key;
		MovieDataTable.MovieData		data = null;

		if( string.IsNullOrEmpty( movieKey ) ) {
			return null;
		}

		key = createMovieKeyToDataTblKey( movieKey );

		// Keys match as exact strings with the default comparer, so "Intro" and "intro" are
		// different keys.
		if( _movieKeyToDataTbl == null || !_movieKeyToDataTbl.TryGetValue( key, out data ) ) {
			return null;
		}

		return data;
	}

	public bool isExistByMovieKey( string movieKey ) {
		string key;

		if( string.IsNullOrEmpty( movieKey ) ) {
			return false;
		}

		key = createMovieKeyToDataTblKey( movieKey );

		return	( _movieKeyToDataTbl != null && _movieKeyToDataTbl.ContainsKey( key ) );
	}

	private MovieDataTable.MovieData[] cloneMovieData()
	{
		int	cnt = movieDataCount;

		// A null or zero-length entry array gives the copy a null array, not an empty one.
		if( cnt <= 0 ) {
			return	null;
		}

		MovieDataTable.MovieData[]	datas = new MovieDataTable.MovieData[cnt];

		for( int i = 0 ; i < cnt ; i++ ) {

			MovieDataTable.MovieData	n = getMovieData(i);

			if( n == null ) {
				continue;
			}

			datas[i] = n.clone();
		}

		return	datas;
	}

	/// <summary>
	/// ムービーキーでMovieDataを探すテーブルを初期化
	/// </summary>
	/// <returns><c>true</c>, if movie key to data table was initialized, <c>false</c> otherwise.</returns>
	private bool	initMovieKeyToDataTbl() {

		if( _movieDatas == null ) {
			return false;
		}
		if( _movieKeyToDataTbl == null ) {
			_movieKeyToDataTbl = new Dictionary<string, MovieDataTable.MovieData>();
		} else {
			// Clearing rather than reusing as-is drops keys from an earlier build that no longer
			// exist.
			_movieKeyToDataTbl.Clear();
		}

		for( int i = 0 ; i < movieDataCount ; i++ ) {

			MovieDataTable.MovieData	s = getMovieData(i);

			if( s == null ) {
				continue;
			}

			string key = createMovieKeyToDataTblKey( s.movieKey );

			// Entries with a null or empty movie key are left out and can only be reached by
			// index.
			if( string.IsNullOrEmpty( key ) ) {
				continue;
			}

			// The first occurrence wins: with keys "A", "B", "A" at indices 0 to 2, "A" maps to
			// index 0, and index 2 is reachable only by index.
			if( _movieKeyToDataTbl.ContainsKey( key ) ) {
				continue;
			}

			_movieKeyToDataTbl.Add( key, s );
		}

		return	true;
	}

	/// <summary>
	/// ムービーキーでMovieDataを探すテーブルのKey生成処理
	/// </summary>
	/// <returns>Key</returns>
	/// <param name="movieKey">ムービーキー.</param>
	private string	createMovieKeyToDataTblKey( string movieKey ) {
		// Both building and searching pass keys through here, so the two sides always agree; an
		// empty string becomes null.
		if( string.IsNullOrEmpty( movieKey ) ) {
			return null;
		}

		return movieKey;
	}
}
