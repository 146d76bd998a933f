/*
 * Owns one PlayerRespawn for each used entry of the player index array and routes player events to
 * the one that belongs to that player. As a Player.IActionListener it forwards only the start,
 * pre-dying and dead events; the other callbacks do nothing. update drives every respawn machine
 * once per call. A fixed eight-entry table turns a player index into a position in the respawn
 * array, so each event finds its respawn without a search.
 */
using UnityEngine;
using BomberseBattle.Game.Battle;

public class PlayerRespawnController : Player.IActionListener
{
	private PlayerRespawn[] _playerRespawns;
	private int[] _playerRespawnIndexByPlayerIndex;

	public PlayerRespawnController()
	{
	}

	public void init(int[] playerIndices, PlayerController player, PlayerRespawn.PlayerResetInfo resetInfo, float respawnTime, PlayerRespawn.IActionListener[] actionListeners, PlayerRespawn.IPlayerRespawnCondition playerRespawncondition)
	{	
		// destroy runs first, so a second init throws away the previous respawns. Null indices
		// leave the controller empty, and every event is then ignored.
		this.destroy();
		if (playerIndices == null) {
			return;
		}
		// Eight entries, indexed by player index. They all start at -1, so a player with no
		// respawn resolves to null.
		_playerRespawnIndexByPlayerIndex = new int[8];
		for (int i = 0; i < _playerRespawnIndexByPlayerIndex.Length; i++) {
			_playerRespawnIndexByPlayerIndex[i] = PlayerRespawn.INVALID_PLAYER_RESPAWN_INDEX;
		}
		int length = playerIndices.Length;
		_playerRespawns = new PlayerRespawn[length];
		for (int i = 0; i < length; i++) {
			int playerIndex = playerIndices[i];
			// -1 marks an unused entry, which stays null, so _playerRespawns keeps the same length
			// as playerIndices. For example, {0, -1, 2} creates respawns at 0 and 2, and the table
			// maps player 0 to 0 and player 2 to 2.
			if (playerIndex == -1) {
				continue;
			}
			PlayerRespawn playerRespawn = new PlayerRespawn();
			// The array position i becomes the respawn's own playerRespawnIndex.
			playerRespawn.init(i, playerIndex, player, resetInfo, respawnTime, actionListeners, playerRespawncondition);
			_playerRespawns[i] = playerRespawn;
			_playerRespawnIndexByPlayerIndex[playerIndex] = i;
		}
	}

	public void resetAll()
	{
		if (_playerRespawns == null) {
			return;
		}
		for (int i = 0; i < _playerRespawns.Length; i++) {
			PlayerRespawn playerRespawn = _playerRespawns[i];
			if (playerRespawn == null) {
				continue;
			}
			playerRespawn.reset();
		}
	}

	public void destroy()
	{
		if (_playerRespawns != null) {
			for (int i = 0; i < _playerRespawns.Length; i++) {
				PlayerRespawn playerRespawn = _playerRespawns[i];
				if (playerRespawn == null) {
					continue;
				}
				playerRespawn.destroy();
				// Slots are cleared one by one after destroy, and then the array and the lookup
				// table are dropped.
				_playerRespawns[i] = null;
			}
			_playerRespawns = null;
		}
		_playerRespawnIndexByPlayerIndex = null;
	}

	public void update()
	{
		if (_playerRespawns == null) {
			return;
		}
		for (int i = 0; i < _playerRespawns.Length; i++) {
			PlayerRespawn playerRespawn = _playerRespawns[i];
			if (playerRespawn == null) {
				continue;
			}
			playerRespawn.update();
		}
	}

	public PlayerRespawn getPlayerRespawnByPlayerIndex(int playerIndex)
	{
		// The player index must fit the eight-entry table. The stored position must also be set
		// and lie inside the respawn array.
		if (_playerRespawnIndexByPlayerIndex == null || !ArrayExtension.isValidIndex(_playerRespawnIndexByPlayerIndex, playerIndex)) {
			return null;
		}
		int playerRespawnIndex = _playerRespawnIndexByPlayerIndex[playerIndex];
		if (playerRespawnIndex == PlayerRespawn.INVALID_PLAYER_RESPAWN_INDEX || !ArrayExtension.isValidIndex(_playerRespawns, playerRespawnIndex)) {
			return null;
		}
		return _playerRespawns[playerRespawnIndex];
	}

	// ==========================================================

	public void onStartPlayer(int playerIndex)
	{
		PlayerRespawn playerRespawn = this.getPlayerRespawnByPlayerIndex(playerIndex);
		if (playerRespawn == null) {
			return;
		}
		playerRespawn.onStartPlayer();
	}

	/// <summary>
	/// This and the following callbacks up to onHitFire have empty bodies; respawning reacts only
	/// to the start, pre-dying and dead events.
	/// </summary>
	public void onGetItem(int playerIndex, ItemTypedef.TYPE itemType, bool isPosi)
	{
	}

	public void onDropItem(int playerIndex, ItemTypedef.TYPE itemType)
	{

	}

	public void onPutBomb(int playerIndex)
	{
	}

	public void onPutSpecialBomb(int playerIndex)
	{
	}

	public void onFailedToInvokeSpecialSkill(int playerIndex)
	{
	}

	public void onKickBomb(int playerIndex)
	{
	}

	public void onPunchBomb(int playerIndex)
	{
	}

	public void onLiftBomb(int playerIndex)
	{
	}
	
	public void onThrowBomb(int playerIndex)
	{
	}

	public void onHitFire(int playerIndex, int fireInvokerIndex)
	{
	}

	public void onPreDyingPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
		PlayerRespawn playerRespawn = this.getPlayerRespawnByPlayerIndex(playerIndex);
		if (playerRespawn == null) {
			return;
		}
		playerRespawn.onPreDyingPlayer(cause, killerIndex, deadPointIndex);
	}

	public void onDeadPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
		PlayerRespawn playerRespawn = this.getPlayerRespawnByPlayerIndex(playerIndex);
		if (playerRespawn == null) {
			return;
		}
		playerRespawn.onDeadPlayer(cause, killerIndex, deadPointIndex);
	}

	// ==========================================================

	private PlayerRespawn getPlayerRespawn(int playerRespawnIndex)
	{
		// Looks up by position in the respawn array, not by player index. It returns null before
		// init or for a position out of range.
		if (_playerRespawns == null || !ArrayExtension.isValidIndex(_playerRespawns, playerRespawnIndex)) {
			return null;
		}
		return _playerRespawns[playerRespawnIndex];
	}
}
