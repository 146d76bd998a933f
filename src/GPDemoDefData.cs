/*
 * Holds the timing and physics values for the start and result demos of an online match as
 * serialized fields, each exposed through a read-only property. Per the field comments, times are
 * in milliseconds even though they are stored as floats. clone creates a new instance through
 * CreateInstance and copies every field across. The two array fields are copied by reference, so
 * the clone and the original share the same array objects.
 */
using UnityEngine;

// オンライン(デモ)に関する情報を保持するクラスです
public class GPDemoDefData : AbstractExcelData<GPDemoDefData>
{
    //==============================================================================
	// フィールド
	//==============================================================================
	[SerializeField] float	_emblemSlideInWaitTimeWhenStartDemo;					// デモ開始時のエンブレムスライド後ウェイト時間(m秒)
	[SerializeField] float	_dispNameWaitTimeWhenStartDemo;							// デモ開始時のディスプレイ名表示開始までのウェイト時間(m秒)
	[SerializeField]
	float					_demo3dWaitTimeWhenStartDemo;							/**< デモ開始時のデモ3Dの開始前の待ち時間(m秒) */
	[SerializeField]
	float					_blackBoardSlideInWaitTimeWhenStartDemo;				/**< デモ開始時の黒板スライドイン後待ち時間(m秒) */
	[SerializeField]
	float[]					_playerHeightsWhenStartDemo;							/**< デモ開始時の各プレイヤーの高さ(m) */
	[SerializeField]
	float					_gravityWhenStartDemo;									/**< デモ開始時の重力(m/秒^2) */
	[SerializeField] float	_undispBattleFinishWaitTime;							// バトル終了時の消しゴム消去待ち時間(m秒)
	[SerializeField] float	_emblemSlideInWaitTimeWhenResultDemo;					// 結果デモ開始時のエンブレムスライド後ウェイト時間(m秒)
    /// <summary>
    /// The index range named in the comment is not checked here; the array holds whatever length
    /// was serialized.
    /// </summary>
    [SerializeField] float[] _winPauseWaitTimesWhenResultDemo;						// 結果デモ開始時の勝者停止ウェイト時間[MIN_PLAYER..MAX_PLAYER](m秒)
	[SerializeField] float	_dispNameWaitTimeWhenResultDemo;						// 結果デモ開始時のディスプレイ名表示開始までのウェイト時間(m秒)
    [SerializeField] float	_undispNameWaitTimeWhenResultDemo;						// 結果デモ開始時のディスプレイ名非表示開始までのウェイト時間(m秒)
    [SerializeField] float	_drawTextSlideInWaitTimeWhenResultDemo;					// 結果デモ開始時のドローテキストスライドイン開始までのウェイト時間(m秒)

    //==============================================================================
    // プロパティ
    //==============================================================================

	//==============================================================================
	/**
	 * デモ開始時のエンブレムスライド後ウェイト時間(m秒)
	 */
	public float		emblemSlideInWaitTimeWhenStartDemo
	{
		get { return( this._emblemSlideInWaitTimeWhenStartDemo ); }
	}

	//==============================================================================
	/**
	 * デモ開始時のディスプレイ名表示開始までのウェイト時間(m秒)
	 */
	public float		dispNameWaitTimeWhenStartDemo
	{
		get { return( this._dispNameWaitTimeWhenStartDemo ); }
	}
	
	//==============================================================================
	/**
	 * デモ開始時のデモ3Dの開始前の待ち時間(m秒)を返します
	 */
	public float demo3dWaitTimeWhenStartDemo
	{
		get{ return( this._demo3dWaitTimeWhenStartDemo ); }
	}
	
	
	//==============================================================================
	/**
	 * デモ開始時の黒板スライドイン後待ち時間(m秒)を返します
	 */
	public float blackBoardSlideInWaitTimeWhenStartDemo
	{
		get{ return( this._blackBoardSlideInWaitTimeWhenStartDemo ); }
	}
	
	
	//==============================================================================
	/**
	 * デモ開始時の各プレイヤーの高さ(m)を返します
	 */
	public float[] playerHeightsWhenStartDemo
	{
		// Returns the stored array itself, not a copy, so a caller that writes an element changes
		// this object's data, and any clone's data too.
		get{ return( this._playerHeightsWhenStartDemo ); }
	}
	
	
	//==============================================================================
	/**
	 * デモ開始時の重力(m/秒^2)を返します
	 */
	public float gravityWhenStartDemo
	{
		get{ return( this._gravityWhenStartDemo ); }
	}
	

	//==============================================================================
	/**
	 * バトル終了時の消しゴム消去待ち時間(m秒)
	 */
	public float undispBattleFinishWaitTime
	{
		get { return( this._undispBattleFinishWaitTime ); }
	}

	//==============================================================================
	/**
	 * 結果デモ開始時のエンブレムスライド後ウェイト時間(m秒)
	 */
	public float emblemSlideInWaitTimeWhenResultDemo
	{
		get { return( this._emblemSlideInWaitTimeWhenResultDemo ); }
	}

	//==============================================================================
	/**
	 * 結果デモ開始時の勝者停止ウェイト時間[MIN_PLAYER..MAX_PLAYER](m秒)
	 */
    public float[] winPauseWaitTimesWhenResultDemo
    {
        // Like playerHeightsWhenStartDemo, this hands out the stored array itself, so writes to
        // its elements change this object.
        get { return (this._winPauseWaitTimesWhenResultDemo); }
    }

    //==============================================================================
    /**
     * 結果デモ開始時のディスプレイ名表示開始までのウェイト時間(m秒)
     */
    public float dispNameWaitTimeWhenResultDemo
    {
        get { return (this._dispNameWaitTimeWhenResultDemo); }
    }

    //==============================================================================
    /**
     * 結果デモ開始時のディスプレイ名非表示開始までのウェイト時間(m秒)
     */
    public float undispNameWaitTimeWhenResultDemo
    {
        get { return (this._undispNameWaitTimeWhenResultDemo); }
    }
    
	//==============================================================================
	/**
	 * 結果デモ開始時のドローテキストスライドイン開始までのウェイト時間(m秒)
	 */
    public float drawTextSlideInWaitTimeWhenResultDemo
    {
        get { return (this._drawTextSlideInWaitTimeWhenResultDemo); }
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
     * 自分自身のクローンを作成して返します
     * @return		自分自身のクローン
     */
    public override GPDemoDefData clone ()
	{
		// The new instance starts with default field values, and every field is then overwritten
		// below.
		GPDemoDefData	wkData = GPDemoDefData.CreateInstance< GPDemoDefData >();

		wkData._emblemSlideInWaitTimeWhenStartDemo		= this._emblemSlideInWaitTimeWhenStartDemo;
		wkData._dispNameWaitTimeWhenStartDemo			= this._dispNameWaitTimeWhenStartDemo;
		wkData._demo3dWaitTimeWhenStartDemo				= this._demo3dWaitTimeWhenStartDemo;
		wkData._blackBoardSlideInWaitTimeWhenStartDemo	= this._blackBoardSlideInWaitTimeWhenStartDemo;
		// Assigns the array reference, not a copy. An element written through either object is
		// seen by both.
		wkData._playerHeightsWhenStartDemo				= this._playerHeightsWhenStartDemo;
		wkData._gravityWhenStartDemo					= this._gravityWhenStartDemo;
		wkData._undispBattleFinishWaitTime				= this._undispBattleFinishWaitTime;

		wkData._emblemSlideInWaitTimeWhenResultDemo		= this._emblemSlideInWaitTimeWhenResultDemo;
        // Shares the same array instance with the source in the same way as
        // _playerHeightsWhenStartDemo.
        wkData._winPauseWaitTimesWhenResultDemo         = this._winPauseWaitTimesWhenResultDemo;
        wkData._dispNameWaitTimeWhenResultDemo			= this._dispNameWaitTimeWhenResultDemo;
        wkData._undispNameWaitTimeWhenResultDemo		= this._undispNameWaitTimeWhenResultDemo;
        wkData._drawTextSlideInWaitTimeWhenResultDemo	= this._drawTextSlideInWaitTimeWhenResultDemo;

		// Every scalar field is copied by value, so changing one in either object later does not
		// affect the other.
		return( wkData );
    }
}
