/*
 * Accumulates battle totals and per-player action logs for up to PLAYER_MAX players. The totals
 * are clamped so they never drop below zero, and reset rebuilds every entry.
 */
using UnityEngine;
using FieldLogType = BattleLogTypedef.FIELD_TYPE;

/// <summary>
/// バトル中の行動ログクラス.
/// </summary>
public class BattleLog
{
	public float totalBattleTime { get { return _totalBattleTime; } } // 総合時間.

	public int totalDeadByOtherPlayerCount { get { return _totalDeadByOtherPlayerCount; } } // 他プレイヤーに爆殺された回数.

	public Player.ActionLog[] playerActionLogs { get { return _playerActionLogs; } } // プレイヤーの行動ログ.

	float _totalBattleTime = 0;
	int _totalDeadByOtherPlayerCount = 0;
	/// <summary>
	/// Eight entries, one per PLAYER_MAX slot, so each player index has a log from construction
	/// onward.
	/// </summary>
	Player.ActionLog[] _playerActionLogs = new Player.ActionLog[BattleDef.PLAYER_MAX]
	{
		Player.ActionLog.create(),
		Player.ActionLog.create(),
		Player.ActionLog.create(),
		Player.ActionLog.create(),
		Player.ActionLog.create(),
		Player.ActionLog.create(),
		Player.ActionLog.create(),
		Player.ActionLog.create(),
	};

	public BattleLog()
	{

	}

	public void reset()
	{
		_totalBattleTime = 0;
		_totalDeadByOtherPlayerCount = 0;
		for (var i = 0; i < _playerActionLogs.Length; i++)
		{
			_playerActionLogs[i] = Player.ActionLog.create();
		}
	}

	public void addBattleTime(float time)
	{
		// Clamped at zero; for example, a total of 3 plus -5 gives 0.
		_totalBattleTime = Mathf.Max(_totalBattleTime + time, 0);
	}

	public void addDeadByOtherPlayer(int count)
	{
		_totalDeadByOtherPlayerCount = Mathf.Max(_totalDeadByOtherPlayerCount + count, 0);
	}

	public void addPlayerActionLog(int playerIndex, Player.ActionLog actionLog)
	{
		if (_playerActionLogs == null ||
			ArrayExtension.isValidIndex(_playerActionLogs, playerIndex) == false)
		{
			return;
		}

		// Merges into the existing entry, whereas setPlayerActionLog replaces it.
		_playerActionLogs[playerIndex].add(actionLog);
	}

	public void setPlayerActionLog(int playerIndex, Player.ActionLog actionLog)
	{
		if (_playerActionLogs == null ||
			ArrayExtension.isValidIndex(_playerActionLogs, playerIndex) == false)
		{
			return;
		}

		_playerActionLogs[playerIndex] = actionLog;
	}
}
