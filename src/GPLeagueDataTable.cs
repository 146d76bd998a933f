/*
 * Holds one row per league, covering its type, locale keys, icon names, score thresholds, gem
 * bonus and penalty, matching score range and league point. The rows are kept in a serialized
 * array. initTable builds a dictionary from each league type to the first row of that type, and
 * findByType and isExistByType read only that dictionary. They therefore return null or false
 * before initTable or after destroyTable. Indexed access through getGPLeagueData works at any
 * time, and findByLeagueScore binary-searches the rows by scoreUpperLimit. clone deep-copies the
 * rows into a new table without building its dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

// ギャロップリーグの情報を保持するデータクラスです
public class GPLeagueDataTable : AbstractExcelData<GPLeagueDataTable>
{
    //==============================================================================
    // 登録データクラスです
    //==============================================================================
    [System.Serializable]
    public class GPLeagueData
    {
		/// <summary>
		/// Serves as the dictionary key. Only the first row of each type is registered, so later
		/// rows of the same type are reachable only by index.
		/// </summary>
		[SerializeField] GPLeagueTypedef.TYPE	_type;											// GPLeague の種類
		[SerializeField] string _nameLocaleKey				= string.Empty;						// name	LocaleTable に定義したリーグ名の言語キー
		[SerializeField] string _gradeLocaleKey				= string.Empty;						// grade LocaleTable に定義したクラス名の言語キー
		[SerializeField] string _largeIconName				= string.Empty;						// large_icon_name	大エンブレム アイコン画像のファイル名
		[SerializeField] string _smallIconName				= string.Empty;						// small_icon_name	小エンブレム アイコン画像のファイル名
		/// <summary>
		/// findByLeagueScore searches on this value and picks the first row whose limit is greater
		/// than the score. That search relies on the rows being in ascending order of this value.
		/// </summary>
		[SerializeField] uint	_scoreUpperLimit			= 0;						// score_upper_limit	そのリーグのスコア上限
        /// <summary>
        /// Unsigned, so it can never be negative; its relation to scoreUpperLimit is not checked
        /// here.
        /// </summary>
        [SerializeField] uint	_requiredScore				= 0;						// required_score	最下位からこのリーグに昇段するのに必要なスコア
		[SerializeField] uint	_rankUpMessageScoreThreshold = 0;						// rank_up_message_score_threshold	RankUP 告知を表示するための閾値
		[SerializeField] uint	_victoryGemsBonus			= 0;						// victory_gems_bonus	勝利時に手持ちの総ジェムに加算する数値
		/// <summary>
		/// Kept as a plain unsigned value. Whether it is applied depends on the caller reading
		/// enableDefeatPenarty; this class does not combine the two.
		/// </summary>
		[SerializeField] uint	_defeatGemsPenarty			= 0;						// defeat_gems_penarty	敗北時に手持ちの総ジェムから減算する数値
        [SerializeField] uint   _rankUpBonusScore			= 0;						// rank_up_bonus_score
		[SerializeField] uint	_rankDownScorePenarty		= 0;						// rank_down_score_penarty	降段した場合の差し引くスコア
		/// <summary>
		/// This class does not check that the minimum is at most _matchingScoreMax; both are stored
		/// as serialized.
		/// </summary>
		[SerializeField] int 	_matchingScoreMin			= 0;						// matching_score_min	そのリーグの範囲となるマッチング用のポイントの最小値
		[SerializeField] int 	_matchingScoreMax			= 0;						// matching_score_max	そのリーグの範囲となるマッチング用のポイントの最大値
		[SerializeField] int 	_leaguePoint				= 0;						// league_point	そのリーグのポイント
		[SerializeField] bool 	_enableDefeatPenarty		= false;					// defeat_gems_penarty を有効にするかのフラグ


		/// <summary>
		/// Leaves the type at its enum default, the four strings empty, every number at zero and
		/// the flag false.
		/// </summary>
		public GPLeagueData(){}

		/// <summary>
		/// Copies all sixteen arguments into their fields without validation. clone builds its copy
		/// through this constructor.
		/// </summary>
		public GPLeagueData(
			GPLeagueTypedef.TYPE	type,
			string nameLocaleKey,
			string gradeLocaleKey,
			string largeIconName,
			string smallIconName,
			uint	scoreUpperLimit,
			uint requiredScore,
			uint rankUpMessageScoreThreshold,
			uint victoryGemsBonus,
			uint defeatGemsPenarty,
			uint rankUpBonusScore,
			uint rankDownScorePenarty,
			int matchingScoreMin,
			int matchingScoreMax,
			int leaguePoint,
			bool enableDefeatPenarty){
			
			this._type				= type;
			this._nameLocaleKey				= nameLocaleKey;
			this._gradeLocaleKey				= gradeLocaleKey;
			this._largeIconName				= largeIconName;
			this._smallIconName				= smallIconName;
            this._scoreUpperLimit			= scoreUpperLimit;
            this._requiredScore				= requiredScore;
            this._rankUpMessageScoreThreshold		= rankUpMessageScoreThreshold;
            this._victoryGemsBonus			= victoryGemsBonus;
            this._defeatGemsPenarty			= defeatGemsPenarty;
            this._rankUpBonusScore			= rankUpBonusScore;
			_rankDownScorePenarty	= rankDownScorePenarty;
			_matchingScoreMin			= matchingScoreMin;
			_matchingScoreMax			= matchingScoreMax;
			_leaguePoint				= leaguePoint;
			_enableDefeatPenarty		= enableDefeatPenarty;
		}

		/// <summary>
		/// All properties are read-only, so a row's values are fixed once it is constructed or
		/// deserialized.
		/// </summary>
		public GPLeagueTypedef.TYPE type
		{
			get { return( this._type ); }
		}

		public string nameLocaleKey
		{
			get { return( this._nameLocaleKey ); }
		}

		public string gradeLocaleKey
		{
			get { return( this._gradeLocaleKey ); }
		}

		public string largeIconName
		{
			get { return( this._largeIconName ); }
		}

		public string smallIconName
		{
			get { return( this._smallIconName ); }
		}

		public uint scoreUpperLimit
		{
			get { return( this._scoreUpperLimit ); }
		}

        //==============================================================================
        /**
		 * 最下位からこのリーグに昇段するのに必要なスコアを返します
         */
        public uint requiredScore
        {
            get { return (this._requiredScore); }
        }
        
        public uint rankUpMessageScoreThreshold
        {
            get { return( this._rankUpMessageScoreThreshold); }
        }

        //==============================================================================
		/**
		 * 勝利時に手持ちの総ジェムに加算する数値 (victory_gems_bonus) を返します
         */
        public uint victoryGemsBonus
        {
            get { return (this._victoryGemsBonus); }
        }
        
        //==============================================================================
		/**
		 * 敗北時に手持ちの総ジェムから減算する数値 (defeat_gems_penarty) を返します
         */
        public uint defeatGemsPenarty
        {
            get { return (this._defeatGemsPenarty); }
        }
        
        public uint rankUpBonusScore
        {
            get { return( this._rankUpBonusScore ); }
        }

        //==============================================================================
		/**
		 * 降段した場合の差し引くスコアを返します
         */
		public uint rankDownScorePenarty
        {
			get { return (this._rankDownScorePenarty); }
        }
        
		public int matchingScoreMin
		{
			get { return( this._matchingScoreMin ); }
		}

		public int matchingScoreMax
		{
			get { return( this._matchingScoreMax ); }
		}

		public int leaguePoint
		{
			get { return( this._leaguePoint ); }
		}

		public bool enableDefeatPenarty
		{
			get { return( this._enableDefeatPenarty ); }
		}

		//==============================================================================

        //==============================================================================
        /**
         * 自分自身のクローンを作成して返します
         * @return		自分自身のクローン
         */
        public GPLeagueDataTable.GPLeagueData clone()
        {
            // Passes all sixteen fields in the constructor's parameter order. The copy shares only
            // immutable strings and value-typed fields with this row, so the two are independent.
            GPLeagueDataTable.GPLeagueData  wkData = new GPLeagueDataTable.GPLeagueData(
				this._type,
				this._nameLocaleKey,
				this._gradeLocaleKey,
				this._largeIconName,
				this._smallIconName,
				this._scoreUpperLimit,
				this._requiredScore,
                this._rankUpMessageScoreThreshold,
				this._victoryGemsBonus,
				this._defeatGemsPenarty,
				this._rankUpBonusScore,
                this._rankDownScorePenarty,
				this._matchingScoreMin,
				this._matchingScoreMax,
				this._leaguePoint,
				this._enableDefeatPenarty);

            return (wkData);
        }
    }

    //==============================================================================
    // フィールド
    //==============================================================================
    [SerializeField] GPLeagueDataTable.GPLeagueData[] _gpLeagueDatas = null;	// ギャロップリーグの情報

    /// <summary>
    /// Null until initTable succeeds and set back to null by destroyTable. findByType and
    /// isExistByType read only this dictionary.
    /// </summary>
    private Dictionary<GPLeagueTypedef.TYPE, GPLeagueData>	_typeToDataTbl = null;								// GPLeagueTypedef.TYPE による、GPLeagueData への。Dictionary によるデータ参照に使用されるテーブル。

    //==============================================================================
    // プロパティ
    //==============================================================================

    //==============================================================================
    /**
     * GPLeagueData の数を返します
     */
    public int gpLeagueDataCount
    {
        get
        {
			// Treats a missing array as zero rows. findByLeagueScore uses this count as the upper
			// bound of its search.
			return ( (this._gpLeagueDatas == null) ? 0 : this._gpLeagueDatas.Length );
        }
    }


    //==============================================================================
    // メソッド(Unity標準)
    //==============================================================================

    // なし

    //==============================================================================
    // メソッド(独自)
    //==============================================================================

	//==============================================================================
	/**
	 * テーブルを初期化します
	 */
	public bool initTable()
	{
		bool isSucceeded = true;
		// Fails only when the serialized array is null; an array with no rows still succeeds.
		if ( this.initTypeToDataTbl() == false )	isSucceeded = false;
		
		return (isSucceeded);
	}
	
	//==============================================================================
	/**
	 * テーブルを解放します
	 */
	public void destroyTable()
	{
		// _typeToDataTbl による、GPLeagueData への。Dictionary によるデータ参照に使用されるテーブルを破棄します。
		if ( this._typeToDataTbl != null )
		{
			// After this, findByType returns null and isExistByType returns false until initTable
			// runs again. The row array is untouched.
			this._typeToDataTbl.Clear();
			this._typeToDataTbl = null;
		}
	}



    //==============================================================================
    /**
     * GPLeagueData を返します
     * @param		idx				インデックス
     * @return		GPLeagueData を返します。取得できなかった場合は null を返します。
     */
    public GPLeagueDataTable.GPLeagueData   getGPLeagueData ( int idx )
    {
        // Gives null for a missing array, for an index rejected by isValidIndex, or for a slot
        // holding null. findByLeagueScore treats any null from here as "no result".
        if
		( 
			( this._gpLeagueDatas == null ) ||
			!this._gpLeagueDatas.isValidIndex( idx )
		)
		{
            return ( null );
        }
        
		return ( this._gpLeagueDatas[ idx ] );
    }

    //==============================================================================
    /**
     * 自分自身のクローンを作成して返します
     * @return		自分自身のクローン
     */
    public override GPLeagueDataTable   clone()
    {
        // The copy receives only the row array. Its type dictionary stays null until initTable is
        // called on the copy.
        GPLeagueDataTable       wkData = GPLeagueDataTable.CreateInstance< GPLeagueDataTable >();
        
		wkData._gpLeagueDatas	= this.cloneGPLeagueData();

        return (wkData);
    }

	//==============================================================================
	/**
	 * type から GPLeagueData を探します。
	 * @param        type	 対象とする種類
	 * @return		見つけた GPLeagueData を返します。見つからなかった場合は null を返します。
	 */
	public GPLeagueData findByType( GPLeagueTypedef.TYPE type )
	{

		// There is no null or empty check here, unlike the string-keyed tables, because the key is
		// an enum value.
		GPLeagueTypedef.TYPE dataTblKey = this.createTypeToDataTblKey( type );
		GPLeagueData data;
		
		// Also returns null for a type that no row uses, or whose row was hidden by an earlier row
		// of the same type.
		if
		(
			( this._typeToDataTbl == null )			     ||
			( !this._typeToDataTbl.TryGetValue( dataTblKey, out data ) )
		)
		{
			return ( null );
		}
		
		return ( data );
	}


	//==============================================================================
	/**
	 * 指定された type が存在するかどうかを返します。
	 * @param        type	 対象とする種類
	 * @return		存在する場合は true を返します。存在しない場合は false を返します。
	 */
	public bool isExistByType( GPLeagueTypedef.TYPE type )
	{
		GPLeagueTypedef.TYPE dataTblKey = this.createTypeToDataTblKey( type );
		
		// True only after initTable, and only for a type that was registered from some row.
		return ( ( this._typeToDataTbl != null ) && this._typeToDataTbl.ContainsKey( dataTblKey ) );
	}


    //==============================================================================

    //==============================================================================
    /**
     * 自分自身の管理するギャロップリーグの情報を複製して返します
     * @return		自分自身が管理するギャロップリーグの情報
     */
    private GPLeagueDataTable.GPLeagueData[] cloneGPLeagueData()
    {
        int GPLeagueDataCount = this.gpLeagueDataCount;
        // A table with no rows clones to a null array instead of an empty one, and
        // gpLeagueDataCount reports zero either way.
        if ( GPLeagueDataCount <= 0 )   return ( null );
        
		GPLeagueDataTable.GPLeagueData[]    wkDatas = new GPLeagueDataTable.GPLeagueData[ GPLeagueDataCount ];
        
		for( int idx = 0; idx < GPLeagueDataCount; idx++ )
        {
            GPLeagueDataTable.GPLeagueData  srcData = this.getGPLeagueData( idx );

			// Null source slots stay null at the same index, so the copy keeps the original row
			// order. findByLeagueScore depends on that order.
			if ( srcData == null )	continue;

            wkDatas[ idx ] = srcData.clone();
        }
        
		return ( wkDatas );
    }

	//==============================================================================
	/**
	 * ギャロップリーグの情報を。 GPLeagueTypedef.TYPE による Dictionary によるデータ参照用のテーブルを初期化します
	 * @return		初期化に成功した場合は true、失敗した場合は false を返します
	 */
	private bool initTypeToDataTbl()
	{
		// Fails before touching the dictionary, so a dictionary built by an earlier successful
		// call is kept when the array is null.
		if ( this._gpLeagueDatas == null ) return ( false );
		
		// The existing dictionary is cleared and reused, so a repeated initTable reflects only the
		// current array.
		if ( this._typeToDataTbl == null ) {
			this._typeToDataTbl = new Dictionary<GPLeagueTypedef.TYPE, GPLeagueData>();
		} else {
			this._typeToDataTbl.Clear();
		}

		for ( int i = 0; i < this.gpLeagueDataCount; i++ )
		{
			GPLeagueDataTable.GPLeagueData wkData = this.getGPLeagueData( i );

			if ( wkData == null ) continue;
			
			// Every enum value is accepted as a key, so any non-null row takes part; only
			// duplicates are skipped.
			GPLeagueTypedef.TYPE dataTblKey = this.createTypeToDataTblKey( wkData.type );
			
			//! 既に type を参照キーに持った要素が登録されていました。第一発見データを有効にします
			if ( this._typeToDataTbl.ContainsKey( dataTblKey ) )	continue;

			// Rows are visited in array order. If rows 0 and 3 both have the same type, row 0 is
			// the one findByType returns.
			this._typeToDataTbl.Add( dataTblKey, wkData );
		}
		
		// Returns true even when the array is empty and nothing was added.
		return ( true );
	}
	
	
	//==============================================================================
	/**
	 * GPLeagueTypedef.TYPE による、GPLeagueData への。Dictionary によるデータ参照に使用するテーブルのキーを作成して返します
	 * @param        type		対象とする種類
	 * @return		作成したキーを返します。
	 */
	private GPLeagueTypedef.TYPE createTypeToDataTblKey( GPLeagueTypedef.TYPE type )
	{
		// The dictionary key is the type itself. Registration and both lookups go through this
		// method, so the key mapping can be changed in one place.
		return (type);
	}

}
