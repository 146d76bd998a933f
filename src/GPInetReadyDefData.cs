/*
 * Holds four serialized timing values for league match preparation: the map display wait, the map
 * and rule display time, the character selection limit, and the remaining time at which station
 * counts start being checked. Each value is read through a getter. clone copies all four into a
 * new instance made by CreateInstance, and because they are floats the copy shares nothing with
 * the source.
 */
using UnityEngine;

// オンライン準備に関する情報を保持するクラスです
public class GPInetReadyDefData : AbstractExcelData<GPInetReadyDefData>
{
	//==============================================================================
	// フィールド
	//==============================================================================
	[SerializeField] private float _gpLeagueReadyDispSelectedMapWaitTime;						// ギャロップとりとりリーグのキャラクター紹介画面が表示されてからマップを表示するまで時間(m秒)
	[SerializeField] private float _gpLeagueReadyDispSelectedMapTime;							// ギャロップとりとりリーグのマップ・ルール表示する時間(m秒)
	[SerializeField] private float _gpLeagueReadyCharacterSelectTimeLimit;						// ギャロップとりとりリーグのキャラクター選択の残り時間リミット(m秒)
	/// <summary>
	/// Per its comment, this is compared against the remaining selection time, so it only makes
	/// sense when it does not exceed _gpLeagueReadyCharacterSelectTimeLimit. This class does not
	/// enforce that.
	/// </summary>
	[SerializeField] private float _gpLeagueReadyCharacterSelectCheckStationCountStartRemainingTime;	// ギャロップとりとりリーグのキャラクター選択の残り時間が何m秒以内になったらかステーションの台数をチェックするか(m秒)


	//==============================================================================
	// プロパティ
	//==============================================================================

	//==============================================================================
	/**
	 * ギャロップとりとりリーグのキャラクター紹介画面が表示されてからマップを表示するまで時間(m秒)
	 */
	public float gpLeagueReadyDispSelectedMapWaitTime
	{
		get { return( this._gpLeagueReadyDispSelectedMapWaitTime ); }
	}

	//==============================================================================
	/**
	 * ギャロップとりとりリーグのマップ・ルール表示する時間(m秒)
	 */
	public float gpLeagueReadyDispSelectedMapTime
	{
		get { return( this._gpLeagueReadyDispSelectedMapTime ); }
	}
	
	//==============================================================================
	/**
	 * ギャロップとりとりリーグのキャラクター選択の残り時間リミット(m秒)
	 */
	public float gpLeagueReadyCharacterSelectTimeLimit
	{
		// Returned exactly as serialized, with no clamping; a value of zero or less is passed
		// straight to the caller.
		get { return( this._gpLeagueReadyCharacterSelectTimeLimit ); }
	}
	
	//==============================================================================
	/**
	 * ギャロップとりとりリーグのキャラクター選択の残り時間が何m秒以内になったらかステーションの台数をチェックするか(m秒)
	 */
	public float gpLeagueReadyCharacterSelectCheckStationCountStartRemainingTime
	{
		get { return( this._gpLeagueReadyCharacterSelectCheckStationCountStartRemainingTime ); }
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
    public override GPInetReadyDefData clone ()
	{
		// The new instance starts with default values, and all four fields are overwritten below.
		GPInetReadyDefData	wkData = GPInetReadyDefData.CreateInstance< GPInetReadyDefData >();
		
		wkData._gpLeagueReadyDispSelectedMapWaitTime		= this._gpLeagueReadyDispSelectedMapWaitTime;
		wkData._gpLeagueReadyDispSelectedMapTime				= this._gpLeagueReadyDispSelectedMapTime;
		wkData._gpLeagueReadyCharacterSelectTimeLimit										= this._gpLeagueReadyCharacterSelectTimeLimit;
		wkData._gpLeagueReadyCharacterSelectCheckStationCountStartRemainingTime		= this._gpLeagueReadyCharacterSelectCheckStationCountStartRemainingTime;
		
		// The returned copy is independent of this object, since every field it holds is a value
		// type.
		return( wkData );
    }
}
