/*
 * Holds the rule rows for the crystal mode and offers lookup by position or by rule key. Each row
 * carries a key, a time limit, a round count, per-crystal, per-kill and bonus points, an MVP
 * crystal minimum, a draw-settlement flag and a tips key. initTable builds a dictionary from each
 * non-empty key to the first row that has it. findByCrystalRuleInfoKey and
 * isExistByCrystalRuleInfoKey consult only that dictionary, so they return null or false before
 * initTable and after destroyTable. clone deep-copies the rows into a new table whose dictionary
 * must be built with its own initTable call.
 */
using UnityEngine;
using System.Collections.Generic;

// ギャロップとりとりクリスタル用ルールの情報を保持するデータクラスです
public class GPBattleRuleCrystalInfoDataTable : AbstractExcelData<GPBattleRuleCrystalInfoDataTable>
{
    //==============================================================================
    // 登録データクラスです
    //==============================================================================
    [System.Serializable]
    public class GPBattleRuleCrystalInfoData
    {
        /// <summary>
        /// A null or empty key keeps the row out of the dictionary, leaving it reachable only
        /// through getGPBattleRuleCrystalInfoData. When two rows share a key, only the first row is
        /// registered.
        /// </summary>
        [SerializeField] string _crystalRuleInfoKey = string.Empty;							// gp_battle_rule_crystal_info_key(ギャロップとりとりクリスタル用ルールの情報 キー)
        [SerializeField] int	_timeLimit;													// time_limit(制限時間)
        [SerializeField] int	_roundCount;												// round_count(ラウンド数)
        [SerializeField] int	_pointPerCrystal;											// 「クリスタル取得時にもらえるポイント」はポイントを設定します
        [SerializeField] int	_pointPerDeadOtherTeamPlayer;								// 「敵プレイヤーを倒した時のポイント」はポイントを設定します
        [SerializeField] int	_perfectBonusPoint;											// 「相手を全員倒したときにもらえるポイント(ボーナス)」を設定します
        [SerializeField] int	_mvpCrystalCountMin;										// 「MVPを取得できるクリスタル取得数」はMVPが取得できる最低のクリスタル取得数を設定します
        /// <summary>
        /// Stored and returned as is; no method in this table reads the flag.
        /// </summary>
        [SerializeField] bool	_isIncludeDeadCountInSettlementWhenDraw;					// 「引き分け時にクリスタル取得数が同じキャラの生存数を考慮するかどうか」
        /// <summary>
        /// Stored as given and exposed by tipsKey; this table never checks it.
        /// </summary>
        [SerializeField] string _tipsKey = string.Empty;						// tips_key

        /// <summary>
        /// The field initializers leave both keys as empty strings, every number at zero and the
        /// flag false.
        /// </summary>
        public GPBattleRuleCrystalInfoData()
        {
        }

        /// <summary>
        /// Assigns all nine fields straight from the arguments with no validation; clone copies an
        /// entry through this constructor.
        /// </summary>
        public GPBattleRuleCrystalInfoData(
            string crystalRuleInfoKey,
            int timeLimit,
            int roundCount,
            int pointPerCrystal,
            int pointPerDeadOtherTeamPlayer,
            int perfectBonusPoint,
            int mvpCrystalCountMin,
            bool isIncludeDeadCountInSettlementWhenDraw,
            string tipsKey)
        {
            _crystalRuleInfoKey = crystalRuleInfoKey;
            _timeLimit = timeLimit;
            _roundCount = roundCount;
            _pointPerCrystal = pointPerCrystal;
            _pointPerDeadOtherTeamPlayer = pointPerDeadOtherTeamPlayer;
            _perfectBonusPoint = perfectBonusPoint;
            _mvpCrystalCountMin = mvpCrystalCountMin;
            _isIncludeDeadCountInSettlementWhenDraw = isIncludeDeadCountInSettlementWhenDraw;
            _tipsKey = tipsKey;
        }

        /// <summary>
        /// All properties are getters only, so an entry's values are fixed once it is constructed
        /// or deserialized.
        /// </summary>
        public string crystalRuleInfoKey {
            get { return this._crystalRuleInfoKey; }
        }

        public int timeLimit {
            get { return this._timeLimit; }
        }

        public int roundCount {
            get { return this._roundCount; }
        }
        
        public int pointPerCrystal {
            get { return this._pointPerCrystal; }
        }
        
        public int pointPerDeadOtherTeamPlayer {
            get { return this._pointPerDeadOtherTeamPlayer; }
        }
        
        public int perfectBonusPoint {
            get { return this._perfectBonusPoint; }
        }
        
        public int mvpCrystalCountMin {
            get { return this._mvpCrystalCountMin; }
        }
        
        public bool isIncludeDeadCountInSettlementWhenDraw {
            get { return this._isIncludeDeadCountInSettlementWhenDraw; }
        }

        public string tipsKey {
            get { return this._tipsKey; }
        }

        /// <summary>
        /// Creates a new entry holding the same nine values. Strings are immutable, so sharing
        /// their references keeps the copy independent of this entry.
        /// </summary>
        public GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData clone()
        {
            GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData wkData =
                new GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData(
                      this._crystalRuleInfoKey
                    , this._timeLimit
                    , this._roundCount
                    , this._pointPerCrystal
                    , this._pointPerDeadOtherTeamPlayer
                    , this._perfectBonusPoint
                    , this._mvpCrystalCountMin
                    , this._isIncludeDeadCountInSettlementWhenDraw
                    , this._tipsKey);

            return (wkData);
        }
    }

    //==============================================================================
    // フィールド
    //==============================================================================
    [SerializeField] GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData[] _gpBattleRuleCrystalInfoDatas = null;	// ギャロップとりとりクリスタル用ルールの情報

    /// <summary>
    /// Stays null until initTable succeeds and becomes null again after destroyTable. Key lookups
    /// read only this dictionary.
    /// </summary>
    private Dictionary<string, GPBattleRuleCrystalInfoData> _crystalRuleInfoKeyToDataTbl = null;							// crystalRuleInfoKey による、GPBattleRuleCrystalInfoData への。Dictionary によるデータ参照に使用されるテーブル。

    //==============================================================================
    // プロパティ
    //==============================================================================

    //==============================================================================
    /**
     * GPBattleRuleCrystalInfoData の数を返します
     */
    public int gpBattleRuleCrystalInfoDataCount
    {
        get
        {
			// Treats a missing array as zero rows, so loops bounded by this count need no null
			// check.
			return ( (this._gpBattleRuleCrystalInfoDatas == null) ? 0 : this._gpBattleRuleCrystalInfoDatas.Length );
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
        // Succeeds exactly when initCrystalRuleInfoKeyToDataTbl does, which fails only when the
        // serialized array is null.
        bool isSucceeded = true;
		if ( this.initCrystalRuleInfoKeyToDataTbl() == false )	isSucceeded = false;

        return (isSucceeded);
    }

    //==============================================================================
    /**
     * テーブルを解放します
     */
    public void destroyTable()
    {
		// _crystalRuleInfoKeyToDataTbl による、GPBattleRuleCrystalInfoData への。Dictionary によるデータ参照に使用されるテーブルを破棄します。
		if ( this._crystalRuleInfoKeyToDataTbl != null ) {

			// Afterwards both key lookups return null or false until initTable is called again;
			// indexed access to the array still works.
			this._crystalRuleInfoKeyToDataTbl.Clear();
			this._crystalRuleInfoKeyToDataTbl = null;
		}
    }


    //==============================================================================
    /**
     * GPBattleRuleCrystalInfoData を返します
     * @param		idx				インデックス
     * @return		GPBattleRuleCrystalInfoData を返します。取得できなかった場合は null を返します。
     */
    public GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData getGPBattleRuleCrystalInfoData ( int idx )
    {
        // Any of three cases gives null: a missing array, an index rejected by isValidIndex, or a
        // slot that itself holds null.
        if
		( 
			( this._gpBattleRuleCrystalInfoDatas == null )	||
			!this._gpBattleRuleCrystalInfoDatas.isValidIndex( idx ) 
		)
		{
            return null;
        }
        
		return ( this._gpBattleRuleCrystalInfoDatas[ idx ] );
    }



    //==============================================================================
    /**
     * 自分自身のクローンを作成して返します
     * @return		自分自身のクローン
     */
    public override GPBattleRuleCrystalInfoDataTable clone()
    {
		// The new table receives only the copied rows and no dictionary. Key lookups on it return
		// null until initTable is called on it.
		GPBattleRuleCrystalInfoDataTable wkData = GPBattleRuleCrystalInfoDataTable.CreateInstance< GPBattleRuleCrystalInfoDataTable >();

		wkData._gpBattleRuleCrystalInfoDatas	= this.cloneGPBattleRuleCrystalInfoData();

        return ( wkData );
    }

    //==============================================================================
    /**
    * crystalRuleInfoKey から GPBattleRuleCrystalInfoData を探します。
    * @param        crystalRuleInfoKey		ギャロップとりとりクリスタル用ルールの情報 キー
	* @return		見つけた GPBattleRuleCrystalInfoData  を返します。見つからなかった場合は  null  を返します。
    */
    public GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData findByCrystalRuleInfoKey( string crystalRuleInfoKey )
    {
		// Null and empty keys are turned away here, since the dictionary never holds such a key.
		if ( string.IsNullOrEmpty(crystalRuleInfoKey) )	return ( null );

		string										dataTblKey = this.createCrystalRuleInfoKeyToDataTblKey( crystalRuleInfoKey );
		GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData	data;
        
		// The dictionary compares keys ordinally and case-sensitively. For example, a row keyed
		// "Rule" is not found by "rule".
		if
		(
				( this._crystalRuleInfoKeyToDataTbl == null )			||
				( !this._crystalRuleInfoKeyToDataTbl.TryGetValue( dataTblKey, out data ) )
		)
		{
            return ( null );
        }
        
		return ( data );
    }


    //==============================================================================
    /**
     * 指定された crystalRuleInfoKey が存在するかどうかを返します。
     * @param        crystalRuleInfoKey		ギャロップとりとりクリスタル用ルールの情報 キー
     * @return		存在する場合は true  を返します。存在しない場合は false を返します。
     */
    public bool isExistByCrystalRuleInfoKey( string crystalRuleInfoKey )
    {
		// Uses the same conditions as findByCrystalRuleInfoKey: the dictionary must be built and
		// the key must have been registered.
		if ( string.IsNullOrEmpty(crystalRuleInfoKey) ) return ( false );

		string dataTblKey = this.createCrystalRuleInfoKeyToDataTblKey( crystalRuleInfoKey );

		return ( ( this._crystalRuleInfoKeyToDataTbl != null ) && this._crystalRuleInfoKeyToDataTbl.ContainsKey( dataTblKey ) );
    }


    //==============================================================================

    //==============================================================================
    /**
     * 自分自身の管理するギャロップとりとりクリスタル用ルールの情報を複製して返します
     * @return		自分自身が管理するギャロップとりとりクリスタル用ルールの情報
     */
    private GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData[] cloneGPBattleRuleCrystalInfoData()
    {
        int GPBattleRuleCrystalInfoDataCount = this.gpBattleRuleCrystalInfoDataCount;

        // A table with no rows clones to a null array rather than an empty one, and both give a
        // count of zero.
        if ( GPBattleRuleCrystalInfoDataCount <= 0 ) return ( null );

		GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData[]	wkDatas = new GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData[ GPBattleRuleCrystalInfoDataCount ];

        for( int idx = 0; idx < GPBattleRuleCrystalInfoDataCount; idx++ )
        {
            GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData srcData = this.getGPBattleRuleCrystalInfoData( idx );
			
			// Null source slots stay null at the same index, so row positions in the copy match
			// the original.
			if ( srcData == null )	continue;

			wkDatas[ idx ] = srcData.clone();
        }

		return ( wkDatas );
    }



    //==============================================================================
	/**
	 * ギャロップとりとりクリスタル用ルールの情報を。crystalRuleInfoKey による Dictionary によるデータ参照用のテーブルを初期化します
	 * @return		初期化に成功した場合は true、失敗した場合は false を返します
	 */
	private bool initCrystalRuleInfoKeyToDataTbl()
	{
		// A null array makes the method fail before the dictionary is touched, so one built by an
		// earlier successful call survives.
		if ( this._gpBattleRuleCrystalInfoDatas == null ) return ( false );

		// The existing dictionary is cleared and reused, so calling initTable again rebuilds it
		// from the current array without stale keys.
		if ( this._crystalRuleInfoKeyToDataTbl == null ) {
			this._crystalRuleInfoKeyToDataTbl = new Dictionary<string, GPBattleRuleCrystalInfoData>();
		}
		else {
			this._crystalRuleInfoKeyToDataTbl.Clear();
		}

		for ( int i = 0; i < this.gpBattleRuleCrystalInfoDataCount; i++ )
		{
			GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData 	wkData = this.getGPBattleRuleCrystalInfoData( i );

			if ( wkData == null ) continue;

			string dataTblKey = this.createCrystalRuleInfoKeyToDataTblKey( wkData.crystalRuleInfoKey );

			//! テーブルに登録するキーが作成できませんでした
			if ( string.IsNullOrEmpty( dataTblKey ) )	continue;
			//! 既に crystalRuleInfoKey を参照キーに持った要素が登録されていました。第一発見データを有効にします
			if ( this._crystalRuleInfoKeyToDataTbl.ContainsKey( dataTblKey ) )	continue;

			// Rows are visited in array order. If rows 1 and 4 share a key, row 1 is the one
			// registered and returned.
			this._crystalRuleInfoKeyToDataTbl.Add( dataTblKey, wkData );
		}

		// Returns true even when no row was added, for example when every key is empty.
		return ( true );
	}


    //==============================================================================
    /**
    * crystalRuleInfoKey による、GPBattleRuleCrystalInfoData への。Dictionary によるデータ参照に使用するテーブルのキーを作成して返します
    * @param        crystalRuleInfoKey		ギャロップとりとりクリスタル用ルールの情報 キー
    * @return		作成したキーを返します。作成できなかった場合は null を返します。
    */
    private string createCrystalRuleInfoKeyToDataTblKey( string crystalRuleInfoKey )
    {
        //! 引数が null です
		if ( string.IsNullOrEmpty(crystalRuleInfoKey) ) return ( null );

        // The dictionary key is the rule key unchanged. Registration and both lookups build their
        // key here, so changing the mapping affects all three together.
        string key = crystalRuleInfoKey;
		
		return (key);
    }
}
