/*
 * Holds five single-valued league scoring settings in a Unity asset and exposes them read-only,
 * with clone producing a new ScriptableObject carrying the same values.
 */
using UnityEngine;

public class GPLeagueDefData : AbstractExcelData<GPLeagueDefData> {

	#region SerializeField Variables
	[SerializeField]
	private uint _freeBattleVictoryBonusScore = 0;
	[SerializeField]
	private int _leagueWinningStreakCountMin = 0;
	[SerializeField]
	private uint _leagueWinningStreakScoreBonus = 0;
	[SerializeField]
	private uint _leagueWinningStreakGemsBonus = 0;
	[SerializeField]
	private uint _leagueDisconnectScorePenarty = 0;
	#endregion	// SerializeField Variables


	#region Functions
	/// <summary>
	/// Every field is a value type, so this copy is complete; a field added to the class must also
	/// be assigned here, or the clone keeps its default of zero.
	/// </summary>
	public override GPLeagueDefData clone() {
		GPLeagueDefData data = ScriptableObject.CreateInstance<GPLeagueDefData>();
		data._freeBattleVictoryBonusScore = _freeBattleVictoryBonusScore;
		data._leagueWinningStreakCountMin = _leagueWinningStreakCountMin;
		data._leagueWinningStreakScoreBonus = _leagueWinningStreakScoreBonus;
		data._leagueWinningStreakGemsBonus = _leagueWinningStreakGemsBonus;
		data._leagueDisconnectScorePenarty = _leagueDisconnectScorePenarty;
		return data;
	}
	#endregion	// Functions


	#region Properties
	public uint freeBattleVictoryBonusScore { get { return _freeBattleVictoryBonusScore; } }
	public int leagueWinningStreakCountMin { get { return _leagueWinningStreakCountMin; } }
	public uint leagueWinningStreakScoreBonus { get { return _leagueWinningStreakScoreBonus; } }
	public uint leagueWinningStreakGemsBonus { get { return _leagueWinningStreakGemsBonus; } }
	public uint leagueDisconnectScorePenarty { get { return _leagueDisconnectScorePenarty; } }
	#endregion	// Properties
}
