/*
 * Holds the rule rows for the classic mode and offers lookup by position or by rule key. Each row
 * is a serialized entry with a key, a time limit, a round count, a tips key, a stock count and two
 * point values. The serialized array is the only source of rows. initTable builds a key-to-row
 * dictionary over that array, and findByClassicRuleInfoKey and isExistByClassicRuleInfoKey read
 * only that dictionary. They therefore answer null or false until initTable has run, and again
 * after destroyTable. clone copies each row into a new table but does not build the dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

// ギャロップとりとりクラシック用ルールの情報を保持するデータクラスです
public class GPBattleRuleClassicInfoDataTable : AbstractExcelData<GPBattleRuleClassicInfoDataTable>
{
    //==============================================================================
    // 登録データクラスです
    //==============================================================================
    [System.Serializable]
    public class GPBattleRuleClassicInfoData
    {
        /// <summary>
        /// Serves as the dictionary key. A row whose key is null or empty is reachable only by
        /// index. When two rows share a key, only the earlier row in the array is registered.
        /// </summary>
        [SerializeField] string _classicRuleInfoKey = string.Empty;				// ギャロップとりとりクラシック用ルールの情報 キー
        [SerializeField] int	_timeLimit;										// 制限時間
        [SerializeField] int	_roundCount;									// ラウンド数
        /// <summary>
        /// Stored as given and returned by tipsKey; nothing in this table reads or checks it.
        /// </summary>
        [SerializeField] string _tipsKey = string.Empty;
        [SerializeField] int	_stockCount;									// 最大ストック存在数
        [SerializeField] int	_pointPerDeadOtherTeamPlayer;					// 「敵プレイヤーを倒した時のポイント」はポイントを設定します
        [SerializeField] int	_perfectBonusPoint;								// 「相手を全員倒したときにもらえるストックポイント(ボーナス)」を設定します

        /// <summary>
        /// The field initializers leave both keys as empty strings and every number at zero.
        /// </summary>
        public GPBattleRuleClassicInfoData()
        {
        }

        /// <summary>
        /// Copies each argument into its field without any check, so a null key passed here stays
        /// null. clone builds its copy through this constructor.
        /// </summary>
        public GPBattleRuleClassicInfoData(
            string classicRuleInfoKey,
            int timeLimit,
            int roundCount,
            string tipsKey,
            int stockCount,
            int pointPerDeadOtherTeamPlayer,
            int perfectBonusPoint)
        {
            _classicRuleInfoKey = classicRuleInfoKey;
            _timeLimit = timeLimit;
            _roundCount = roundCount;
            _tipsKey = tipsKey;
            _stockCount = stockCount;
            _pointPerDeadOtherTeamPlayer = pointPerDeadOtherTeamPlayer;
            _perfectBonusPoint = perfectBonusPoint;
        }

        /// <summary>
        /// Every property is read-only, so once an entry is constructed or deserialized its values
        /// cannot be changed through this class.
        /// </summary>
        public string classicRuleInfoKey {
            get { return this._classicRuleInfoKey; }
        }

        public int timeLimit {
            get { return this._timeLimit; }
        }

        public int roundCount {
            get { return this._roundCount; }
        }

        public string tipsKey {
            get { return this._tipsKey; }
        }
        
        public int stockCount {
            get { return this._stockCount; }
        }
        
        public int pointPerDeadOtherTeamPlayer {
            get { return this._pointPerDeadOtherTeamPlayer; }
        }
        
        public int perfectBonusPoint {
            get { return this._perfectBonusPoint; }
        }
        
        /// <summary>
        /// Builds a new entry from the same seven values. Strings are immutable in .NET, so sharing
        /// their references still leaves the copy independent of the original.
        /// </summary>
        public GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData clone()
        {
            GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData wkData =
                new GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData(
                    this._classicRuleInfoKey,
                    this._timeLimit,
                    this._roundCount,
                    this._tipsKey,
                    this._stockCount,
                    this._pointPerDeadOtherTeamPlayer,
                    this._perfectBonusPoint);

            return (wkData);
        }
    }

    //==============================================================================
    // フィールド
    //==============================================================================
    [SerializeField] GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData[] _gpBattleRuleClassicInfoDatas			= null;	// ギャロップとりとりクラシック用ルールの情報

    /// <summary>
    /// Null until initTable succeeds and null again after destroyTable. Every key-based lookup goes
    /// through this dictionary and never scans the array.
    /// </summary>
    private Dictionary<string, GPBattleRuleClassicInfoData> _classicRuleInfoKeyToDataTbl = null;							// classicRuleInfoKey による、GPBattleRuleClassicInfoData への。Dictionary によるデータ参照に使用されるテーブル。


    //==============================================================================
    // プロパティ
    //==============================================================================

    //==============================================================================
    /**
     * GPBattleRuleClassicInfoData の数を返します
     */
    public int gpBattleRuleClassicInfoDataCount
    {
        get
        {
			// A missing array counts as zero rows, so callers can loop up to this count without a
			// null check.
			return ( (this._gpBattleRuleClassicInfoDatas == null) ? 0 : this._gpBattleRuleClassicInfoDatas.Length );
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
        // The result depends only on building the key dictionary, which fails only when the
        // serialized array is null.
        bool isSucceeded = true;
		if ( this.initClassicRuleInfoKeyToDataTbl() == false )	isSucceeded = false;

        return (isSucceeded);
    }

    //==============================================================================
    /**
     * テーブルを解放します
     */
    public void destroyTable()
    {
		// _classicRuleInfoKeyToDataTbl による、GPBattleRuleClassicInfoData への。Dictionary によるデータ参照に使用されるテーブルを破棄します。
		if ( this._classicRuleInfoKeyToDataTbl != null )
		{
			// From here on, key lookups return null or false until initTable runs again; the
			// serialized array itself is left untouched.
			this._classicRuleInfoKeyToDataTbl.Clear();
			this._classicRuleInfoKeyToDataTbl = null;
		}
    }


    //==============================================================================
    /**
     * GPBattleRuleClassicInfoData を返します
     * @param		idx				インデックス
     * @return		GPBattleRuleClassicInfoData を返します。取得できなかった場合は null を返します。
     */
    public GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData getGPBattleRuleClassicInfoData ( int idx )
    {
        // Returns null for a missing array, for an index rejected by isValidIndex, and for a slot
        // that holds null. A null result does not tell these cases apart.
        if
		( 
			( this._gpBattleRuleClassicInfoDatas == null )	||
			!this._gpBattleRuleClassicInfoDatas.isValidIndex( idx ) 
		)
		{
            return null;
        }
        
		return ( this._gpBattleRuleClassicInfoDatas[ idx ] );
    }



    //==============================================================================
    /**
     * 自分自身のクローンを作成して返します
     * @return		自分自身のクローン
     */
    public override GPBattleRuleClassicInfoDataTable clone()
    {
		// Only the row array is given to the new instance, so its key dictionary starts null.
		// findByClassicRuleInfoKey on the copy returns null until initTable is called on the copy.
		GPBattleRuleClassicInfoDataTable wkData = GPBattleRuleClassicInfoDataTable.CreateInstance< GPBattleRuleClassicInfoDataTable >();

		wkData._gpBattleRuleClassicInfoDatas	= this.cloneGPBattleRuleClassicInfoData();

        return ( wkData );
    }

    //==============================================================================
    /**
    * classicRuleInfoKey から GPBattleRuleClassicInfoData を探します。
    * @param        classicRuleInfoKey		ギャロップとりとりクラシック用ルールの情報 キー
	* @return		見つけた GPBattleRuleClassicInfoData  を返します。見つからなかった場合は  null  を返します。
    */
    public GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData findByClassicRuleInfoKey( string classicRuleInfoKey )
    {
		// Rejects null and empty keys up front; initClassicRuleInfoKeyToDataTbl never registers
		// such keys, so they could not match anyway.
		if ( string.IsNullOrEmpty(classicRuleInfoKey) )	return ( null );

		string										dataTblKey = this.createClassicRuleInfoKeyToDataTblKey( classicRuleInfoKey );
		GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData	data;
        
		// The dictionary uses the default string comparer, which matches ordinally and
		// case-sensitively. Rows keyed "A" and "a" are therefore distinct, and a lookup for "a"
		// never returns the "A" row.
		if
		(
				( this._classicRuleInfoKeyToDataTbl == null )			||
				( !this._classicRuleInfoKeyToDataTbl.TryGetValue( dataTblKey, out data ) )
		)
		{
            return ( null );
        }
        
		return ( data );
    }


    //==============================================================================
    /**
     * 指定された classicRuleInfoKey が存在するかどうかを返します。
     * @param        classicRuleInfoKey		ギャロップとりとりクラシック用ルールの情報 キー
     * @return		存在する場合は true  を返します。存在しない場合は false を返します。
     */
    public bool isExistByClassicRuleInfoKey( string classicRuleInfoKey )
    {
		// Follows the same rules as findByClassicRuleInfoKey. It is true only after initTable, and
		// only for a key that was actually registered.
		if ( string.IsNullOrEmpty(classicRuleInfoKey) )	return ( false );

		string dataTblKey = this.createClassicRuleInfoKeyToDataTblKey( classicRuleInfoKey );

		return ( ( this._classicRuleInfoKeyToDataTbl != null ) && this._classicRuleInfoKeyToDataTbl.ContainsKey( dataTblKey ) );
    }


    //==============================================================================

    //==============================================================================
    /**
     * 自分自身の管理するギャロップとりとりクラシック用ルールの情報を複製して返します
     * @return		自分自身が管理するギャロップとりとりクラシック用ルールの情報
     */
    private GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData[] cloneGPBattleRuleClassicInfoData()
    {
        // An empty or missing array yields null rather than a zero-length array. Either way the
        // copy reports a count of zero.
        int GPBattleRuleClassicInfoDataCount = this.gpBattleRuleClassicInfoDataCount;
        
		if ( GPBattleRuleClassicInfoDataCount <= 0 )	return ( null );
        
		GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData[]	wkDatas = new GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData[ GPBattleRuleClassicInfoDataCount ];

        for( int idx = 0; idx < GPBattleRuleClassicInfoDataCount; idx++ )
        {
            GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData srcData = this.getGPBattleRuleClassicInfoData( idx );

			// A null slot in the source stays null at the same index, so positions in the copy
			// match positions in the original.
			if ( srcData == null )	continue;

			wkDatas[ idx ] = srcData.clone();
        }
        
		return ( wkDatas );
    }



    //==============================================================================
	/**
	 * ギャロップとりとりクラシック用ルールの情報を。classicRuleInfoKey による Dictionary によるデータ参照用のテーブルを初期化します
	 * @return		初期化に成功した場合は true、失敗した場合は false を返します
	 */
	private bool initClassicRuleInfoKeyToDataTbl()
	{
		// With no array the method fails before touching the dictionary, so a dictionary built by
		// an earlier successful call is kept as it was.
		if ( this._gpBattleRuleClassicInfoDatas == null ) return ( false );


		// Clearing a dictionary that already exists makes a repeated initTable rebuild from the
		// current array instead of keeping stale keys.
		if ( this._classicRuleInfoKeyToDataTbl == null ) {
			this._classicRuleInfoKeyToDataTbl = new Dictionary<string, GPBattleRuleClassicInfoData>();
		}
		else {
			this._classicRuleInfoKeyToDataTbl.Clear();
		}

		for ( int i = 0; i < this.gpBattleRuleClassicInfoDataCount; i++ )
		{
			GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData gpBattleRuleClassicInfoData = this.getGPBattleRuleClassicInfoData( i );

			if ( gpBattleRuleClassicInfoData == null ) continue;

			string dataTblKey = this.createClassicRuleInfoKeyToDataTblKey( gpBattleRuleClassicInfoData.classicRuleInfoKey );

			//! テーブルに登録するキーが作成できませんでした
			if ( string.IsNullOrEmpty( dataTblKey ) )	continue;
			//! 既に classicRuleInfoKey を参照キーに持った要素が登録されていました。第一発見データを有効にします
			if ( this._classicRuleInfoKeyToDataTbl.ContainsKey( dataTblKey ) )	continue;

			// Rows are visited in array order. If rows 0 and 2 share a key, row 0 is the one that
			// findByClassicRuleInfoKey returns.
			this._classicRuleInfoKeyToDataTbl.Add( dataTblKey, gpBattleRuleClassicInfoData );
		}

		// Returns true even when nothing was registered, for example when every row has an empty
		// key.
		return ( true );
	}


    //==============================================================================
    /**
    * ClassicRuleInfoKey による、GPBattleRuleClassicInfoData への。Dictionary によるデータ参照に使用するテーブルのキーを作成して返します
    * @param        classicRuleInfoKey		ギャロップとりとりクラシック用ルールの情報 キー
    * @return		作成したキーを返します。作成できなかった場合は null を返します。
    */
    private string createClassicRuleInfoKeyToDataTblKey( string classicRuleInfoKey )
    {
        //! 引数が null です
		if ( string.IsNullOrEmpty(classicRuleInfoKey) )	return ( null );
        
		// The dictionary key is the rule key unchanged. Registration and both lookups all derive
		// their key here, which keeps them in step.
		string key = classicRuleInfoKey;
		
		return (key);
    }

}
