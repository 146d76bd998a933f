/*
 * Holds the constants for online battles: league score cap, score bonuses and penalties, gem
 * bonuses, character select time limits for league and free play, and result-screen display
 * timing. Each value sits in a private serialized field behind a getter-only property. Score and
 * gem amounts are uint, so they can never be negative and a penalty is stored as a positive
 * magnitude; times are floats. clone copies every field into a new instance.
 */
using UnityEngine;

[Category("ネット戦闘基本定数")]
public class InetBattleDefData : AbstractExcelData<InetBattleDefData>
{

	// リーグスコア上限
	public uint leagueScoreMax { get { return _leagueScoreMax; } }
	/// <summary>
	/// Unsigned: the cap ranges from 0 to 4,294,967,295, and this class does not compare it with
	/// any bonus.
	/// </summary>
	[SerializeField]
	[Tooltip("リーグスコア上限")]
	[Label("リーグスコア上限")]
	uint _leagueScoreMax;

	// 勝利スコアボーナス
	public uint leagueVictoryScoreBonus { get { return _leagueVictoryScoreBonus; } }
	[SerializeField]
	[Tooltip("勝利スコアボーナス")]
	[Label("連勝スコアボーナス")]
	uint _leagueVictoryScoreBonus;

	// デイリー勝利ボーナス
	public uint leagueDailyVictoryScoreBonus { get { return _leagueDailyVictoryScoreBonus; } }
	[SerializeField]
	[Tooltip("デイリー勝利ボーナス")]
	[Label("デイリー勝利スコアボーナス")]
	uint _leagueDailyVictoryScoreBonus;

	// デイリーリセットタイム
	public float leagueDailyResetTime { get { return _leagueDailyResetTime; } }
	/// <summary>
	/// Stored as a float rather than an integer, so fractional values are possible.
	/// </summary>
	[SerializeField]
	[Tooltip("デイリーリセットタイム")]
	[Label("デイリーリセットタイム")]
	float _leagueDailyResetTime;

	// 連勝スコアボーナス
	public uint leagueWinningStreakScoreBonus { get { return _leagueWinningStreakScoreBonus; } }
	[SerializeField]
	[Tooltip("連勝スコアボーナス")]
	[Label("連勝中勝利スコアボーナス")]
	uint _leagueWinningStreakScoreBonus;

	// 連勝判定回数
	public uint leagueWinningStreakCountBorder { get { return _leagueWinningStreakCountBorder; } }
	/// <summary>
	/// A count threshold rather than a score, though it shares the uint type of the bonuses around
	/// it.
	/// </summary>
	[SerializeField]
	[Tooltip("連勝判定回数")]
	[Label("連勝判定回数")]
	uint _leagueWinningStreakCountBorder;

	// 大物食い勝利ボーナス
	public uint leagueGiantKillingScoreBonus { get { return _leagueGiantKillingScoreBonus; } }
	[SerializeField]
	[Tooltip("大物食い勝利ボーナス")]
	[Label("大物食い勝利ボーナス")]
	uint _leagueGiantKillingScoreBonus;

	// ボビーマッチ時のゲームオーバーペナルディ
	public uint leagueBoobyScorePenarty { get { return _leagueBoobyScorePenarty; } }
	/// <summary>
	/// Penalty values are uint like the bonuses, so each is a magnitude; how it is subtracted, and
	/// what happens if it exceeds the current score, is not decided in this class.
	/// </summary>
	[SerializeField]
	[Tooltip("ボビーマッチ時のゲームオーバーペナルディ")]
	[Label("ボビーマッチ敗北ペナルティ")]
	uint _leagueBoobyScorePenarty;

	// 大物食われゲームオーバーペナルディ
	public uint leagueGiantKillingScorePenarty { get { return _leagueGiantKillingScorePenarty; } }
	[SerializeField]
	[Tooltip("大物食われゲームオーバーペナルディ")]
	[Label("大物食われ敗北ペナルティ")]
	uint _leagueGiantKillingScorePenarty;

	// 一回戦（決勝戦）敗北ペナルティ
	public uint leagueDefeatScorePenartyOfAllRound { get { return _leagueDefeatScorePenartyOfAllRound; } }
	[SerializeField]
	[Tooltip("一回戦（決勝戦）敗北ペナルティ")]
	[Label("一回戦敗北ペナルティ")]
	uint _leagueDefeatScorePenartyOfAllRound;

	// リーグ種別キャラクター決定時間	
	public float leagueCharaSelectTimeLimit { get { return _leagueCharaSelectTimeLimit; } }
	/// <summary>
	/// League and free play each carry three select limits: a normal limit, one for the all-random
	/// case, and a minimum, so the two modes are tuned independently.
	/// </summary>
	[SerializeField]
	[Tooltip("リーグ種別キャラクター決定時間（秒）")]
	[Label("キャラ時間")]
	float _leagueCharaSelectTimeLimit;


	/// <summary>全キャラランダムだと制限時間（秒）</summary>
    public float leagueCharaSelectTimeLimitWhenAllFix { get { return _leagueCharaSelectTimeLimitWhenAllFix; } }
    /// <summary>
    /// Paired with the league limit above; the two are separate fields, so the all-random case can
    /// be given a different time.
    /// </summary>
    [SerializeField]
    [Tooltip("リーグ種別キャラクター決定時間（秒）")]
    [Label("キャラ時間（ALL RANDOM）")]
    float _leagueCharaSelectTimeLimitWhenAllFix;

    // デイリー勝利ボーナス
    public uint leagueDailyVictoryGemsBonus { get { return _leagueDailyVictoryGemsBonus; } }
	/// <summary>
	/// Gem bonuses are separate from the similarly named score bonuses above, so changing a score
	/// bonus does not change the gems granted.
	/// </summary>
	[SerializeField]
	[Tooltip("デイリー勝利ボーナス")]
	[Label("デイリー勝利ボーナス")]
	uint _leagueDailyVictoryGemsBonus;

	// 連勝ボーナス
	public uint leagueWinningStreakGemsBonus { get { return _leagueWinningStreakGemsBonus; } }
	[SerializeField]
	[Tooltip("連勝ボーナス")]
	[Label("連勝中勝利ボーナス")]
	uint _leagueWinningStreakGemsBonus;

	// 一回戦（決勝戦）勝利スコアボーナス
	public uint freeRoundWinCountScoreBonus { get { return _freeRoundWinCountScoreBonus; } }
	[SerializeField]
	[Tooltip("一回戦（決勝戦）勝利スコアボーナス")]
	[Label("一回戦勝利スコアボーナス")]
	uint _freeRoundWinCountScoreBonus;

	// ボーナス表示間隔
	public float resultBonusDispInterval { get { return _resultBonusDispInterval; } }
	/// <summary>
	/// The two result-screen timings are independent floats, one for the gap between bonus displays
	/// and one for the rank change effect.
	/// </summary>
	[SerializeField]
	[Tooltip("ボーナス表示間隔")]
	[Label("ボーナス間隔")]
	float _resultBonusDispInterval;


	// ランク変動演出時間
	public float resultRankChangeDuration { get { return _resultRankChangeDuration; } }
	[SerializeField]
	[Tooltip("ランク変動演出時間")]
	[Label("ランク変動演出時間")]
	float _resultRankChangeDuration;

	// フリー種別キャラクター決定時間	
	public float freeCharaSelectTimeLimit { get { return _freeCharaSelectTimeLimit; } }
	[SerializeField]
	[Tooltip("フリー種別キャラクター決定時間（秒）")]
	[Label("フリー時キャラ時間")]
	float _freeCharaSelectTimeLimit;

	public float freeCharaSelectTimeLimitWhenAllFix { get { return _freeCharaSelectTimeLimitWhenAllFix; } }
	[SerializeField]
	[Tooltip("フリー種別キャラクター決定時間（秒）")]
	[Label("フリー時キャラ時間（ALL RANDOM）")]
	float _freeCharaSelectTimeLimitWhenAllFix;


	/// <summary>リーグ種別キャラ選択時の最低制限時間（秒）</summary>
	public float leagueCharaSelectTimeLimitMin { get { return _leagueCharaSelectTimeLimitMin; } }
	/// <summary>
	/// Minimum limits are stored beside the normal limits; nothing in this class checks that a
	/// minimum is below its normal limit, e.g. a minimum of 10 with a limit of 5 would be stored as
	/// is.
	/// </summary>
	[SerializeField]
	[Tooltip("リーグ種別キャラ選択時の最低制限時間（秒）")]
	[Label("キャラ時間（最小）")]
	float _leagueCharaSelectTimeLimitMin;

	/// <summary>フリー種別キャラ選択時の最低制限時間（秒）</summary>
	public float freeCharaSelectTimeLimitMin { get { return _freeCharaSelectTimeLimitMin; } }
	[SerializeField]
	[Tooltip("フリー種別キャラ選択時の最低制限時間（秒）")]
	[Label("フリー時キャラ時間（最小）")]
	float _freeCharaSelectTimeLimitMin;

	// ---------------------------------------------------
	/// <summary>
	/// コピー
	/// </summary>
	public override InetBattleDefData clone()
	{
		// CreateInstance gives an instance with default field values, so any field not copied
		// below would read 0.
		var info = ScriptableObject.CreateInstance<InetBattleDefData>();

		// スコア上限
		info._leagueScoreMax = _leagueScoreMax;
		// 勝利スコアボーナス
		info._leagueVictoryScoreBonus = _leagueVictoryScoreBonus;
		// デイリー勝利ボーナス
		info._leagueDailyVictoryScoreBonus = _leagueDailyVictoryScoreBonus;
		// デイリーリセットタイム
		info._leagueDailyResetTime = _leagueDailyResetTime;
		// 連勝スコアボーナス
		info._leagueWinningStreakScoreBonus = _leagueWinningStreakScoreBonus;
		// 連勝判定回数
		info._leagueWinningStreakCountBorder = _leagueWinningStreakCountBorder;
		// 大物食い勝利ボーナス
		info._leagueGiantKillingScoreBonus = _leagueGiantKillingScoreBonus;

		// ボビーマッチ時のゲームオーバーペナルディ
		info._leagueBoobyScorePenarty = _leagueBoobyScorePenarty;
		// 大物食われゲームオーバーペナルディ
		info._leagueGiantKillingScorePenarty = _leagueGiantKillingScorePenarty;
		// 一回戦（決勝戦）敗北ペナルティ
		info._leagueDefeatScorePenartyOfAllRound = _leagueDefeatScorePenartyOfAllRound;

		// リーグ種別キャラクター決定時間
		info._leagueCharaSelectTimeLimit = _leagueCharaSelectTimeLimit;
		// Copied right after the normal league limit, keeping each limit next to its all-random
		// pair.
		info._leagueCharaSelectTimeLimitWhenAllFix = _leagueCharaSelectTimeLimitWhenAllFix;

		// デイリー勝利ボーナス
		info._leagueDailyVictoryGemsBonus = _leagueDailyVictoryGemsBonus;
		// 連勝ボーナス
		info._leagueWinningStreakGemsBonus = _leagueWinningStreakGemsBonus;
		// 一回戦（決勝戦）勝利スコアボーナス
		info._freeRoundWinCountScoreBonus = _freeRoundWinCountScoreBonus;

		// 表示間隔
		info._resultBonusDispInterval = _resultBonusDispInterval;

		// ランク変動演出時間
		info._resultRankChangeDuration = _resultRankChangeDuration;

		// フリー種別キャラクター決定時間
		info._freeCharaSelectTimeLimit = _freeCharaSelectTimeLimit;
		info._freeCharaSelectTimeLimitWhenAllFix = _freeCharaSelectTimeLimitWhenAllFix;

		// リーグ種別キャラクター決定制限時間
		info._leagueCharaSelectTimeLimitMin = _leagueCharaSelectTimeLimitMin;

		// フリー種別キャラクター決定制限時間
		info._freeCharaSelectTimeLimitMin = _freeCharaSelectTimeLimitMin;

		// All copied values are uint or float, so the returned instance shares no state with this
		// one.
		return info;
	}
}
