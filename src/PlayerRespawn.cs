/*
 * Runs one player's respawn on a small state machine. A pre-dying notice moves it from INIT to
 * START_WAIT_RESPAWN, and the death notice moves it to PRE_WAIT_RESPAWN. Each update then counts
 * the respawn time down, restarts the player and returns to INIT. Listeners hear when waiting
 * starts, every remaining-time change, and when the respawn ends. init stores the player,
 * listeners, condition and reset flags. The spawn cell, direction and invincibility come from the
 * last setRespawnInfo call, or from the invalid defaults if it was never called.
 */
using System.Linq;
using UnityEngine;
using BomberseBattle.Game.Battle;

public class PlayerRespawn
{
	public const int INVALID_PLAYER_RESPAWN_INDEX = -1;

	/// <summary>
	/// Holds the id the state machine returned for each state. These are filled once in the
	/// constructor and compared against by isState and setState.
	/// </summary>
	private readonly State STATE;
	// ========================================

	private PlayerController _player;
	private IActionListener[] _actionListeners;
	private IPlayerRespawnCondition _playerRespawnCondition;
	/// <summary>
	/// Position of this object in the controller's array; it is -1 until init and again after
	/// destroy.
	/// </summary>
	private int _playerRespawnIndex = INVALID_PLAYER_RESPAWN_INDEX;
	private int _playerIndex = -1;
	private FsmSystem _fsm = new FsmSystem();
	private float _respawnTime;
	/// <summary>
	/// Seconds left in the wait. It is set to _respawnTime when waiting starts and never goes below
	/// zero.
	/// </summary>
	private float _timer;
	private PlayerResetInfo _resetInfo = PlayerResetInfo.create();
	private PlayerRespawnInfo _respawnInfo = PlayerRespawnInfo.create();

	// ========================================

	public struct PlayerResetInfo
	{
		public bool needResetStatus;
		public bool needResetEffect;
		public bool needResetActionLog;
		public bool needResetParticipatingGame;

		public static PlayerResetInfo create()
		{
			PlayerResetInfo self = new PlayerResetInfo();
			self.reset();
			return self;
		}

		public void reset()
		{
			this.needResetStatus = false;
			this.needResetEffect = false;
			this.needResetActionLog = false;
			this.needResetParticipatingGame = false;
		}
	}

	public struct PlayerRespawnInfo
	{
		public IntVector3 respawnIndex;
		public MapDef.DIR respawnDirection;
		public float respawnInvincibleTime;

		public static PlayerRespawnInfo create()
		{
			PlayerRespawnInfo self = new PlayerRespawnInfo();
			self.reset();
			return self;
		}

		public void reset()
		{
			this.respawnIndex = MapDef.INVALID_INDEX;
			this.respawnDirection = MapDef.DIR.MAX;
			this.respawnInvincibleTime = 0f;
		}
	}

	private struct State
	{
		public int INIT;
		public int START_WAIT_RESPAWN;
		public int PRE_WAIT_RESPAWN;
		public int WAIT_RESPAWN;
		public int RESPAWN;
		public int END;
	}

	public interface IActionListener
	{
		void onChangeWaitRespawnRemainingTime(int playerIndex, float remainingSec, float respawnTimeSec);
		void onStartWaitRespawn(int playerIndex);
		void onEndWaitRespawn(int playerIndex);
	}

	/// <summary>
	/// When set, a false answer keeps the player dead. When it is null, every death leads to a
	/// respawn.
	/// </summary>
	public interface IPlayerRespawnCondition
	{
		bool isResurrectablePlayer(int playerIndex);
	}

	// ========================================

	public PlayerRespawn()
	{
		// Six states are added, which matches this capacity. INIT and START_WAIT_RESPAWN are given
		// only a name: they mark where the machine stands while player events move it along.
		_fsm.init(6);
		this.STATE.INIT = _fsm.add(new FsmState("init"));
		this.STATE.START_WAIT_RESPAWN = _fsm.add(new FsmState("startWaitRespawn"));
		this.STATE.PRE_WAIT_RESPAWN = _fsm.add(new FsmState("preWaitRespawn", null, this.execPreWaitRespawn));
		this.STATE.WAIT_RESPAWN = _fsm.add(new FsmState("waitRespawn", null, this.execWaitRespawn));
		this.STATE.RESPAWN = _fsm.add(new FsmState("respawn", null, this.execRespawn));
		this.STATE.END = _fsm.add(new FsmState("end", null, this.execEnd));
		_fsm.execute();
	}

	public int playerRespawnIndex {
		get { return _playerRespawnIndex; }
	}
	
	public void init(int playerRespawnIndex, int playerIndex, PlayerController player, PlayerResetInfo resetInfo, float respawnTime, IActionListener[] actioLlisteners, IPlayerRespawnCondition playerRespawnCondition)
	{
		// reset runs before the new values are stored, so a reused object drops any earlier wait.
		// _respawnInfo is not touched here, so a value set earlier stays in force.
		this.reset();
		_playerRespawnIndex = playerRespawnIndex;
		_playerIndex = playerIndex;
		_player = player;
		_actionListeners = actioLlisteners;
		_playerRespawnCondition = playerRespawnCondition;
		_respawnTime = respawnTime;
		_resetInfo = resetInfo;
	}

	public void setRespawnInfo(PlayerRespawnInfo respawnInfo)
	{
		_respawnInfo = respawnInfo;
	}

	public void reset()
	{
		// Forcing INIT abandons a wait in progress without calling onEndWaitRespawn on any
		// listener.
		_fsm.setState(STATE.INIT);
		_fsm.execute();

		_timer = 0f;
	}

	public void destroy()
	{
		this.reset();
		// Clears everything init stored, and also the respawn info set through setRespawnInfo.
		_fsm.clearAll();
		_player = null;
		_playerRespawnIndex = INVALID_PLAYER_RESPAWN_INDEX;
		_playerIndex = -1;
		_actionListeners = null;
		_playerRespawnCondition = null;
		_respawnTime = 0f;
		_timer = 0f;
		_resetInfo.reset();
		_respawnInfo.reset();
	}

	public void update()
	{
		_fsm.execute();
	}
	
	public void onStartPlayer()
	{
		// INIT means no respawn is pending. In any other state, a player started by some other
		// path cancels the wait.
		if (_fsm.isState(STATE.INIT)) {
			return;
		}
		this.reset();
	}

	public void onPreDyingPlayer(Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
		// Only a machine in INIT can begin a respawn, so a second dying notice during a wait is
		// ignored.
		if (!_fsm.isState(STATE.INIT)) {
			return;
		}
		if (_playerRespawnCondition != null && !_playerRespawnCondition.isResurrectablePlayer(_playerIndex)) {
			return;
		}
		_fsm.setState(STATE.START_WAIT_RESPAWN);
	}

	public void onDeadPlayer(Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
	{
		// A death only counts after a pre-dying notice has reached START_WAIT_RESPAWN. A death
		// without one, or one refused by the condition, starts no countdown.
		if (!_fsm.isState(STATE.START_WAIT_RESPAWN)) {
			return;
		}
		_fsm.setState(STATE.PRE_WAIT_RESPAWN);
	}

	private FsmSystem.ACTION execPreWaitRespawn(FsmSystem fsm)
	{
		// Each listener hears the start and then the full time. For example, respawnTime 5 gives a
		// first report of 5 of 5.
		_timer = _respawnTime;
		if (_actionListeners != null) {
			for (int i = 0; i < _actionListeners.Length; i++) {
				IActionListener actionListener = _actionListeners[i];
				if (actionListener == null) {
					continue;
				}
				actionListener.onStartWaitRespawn(_playerIndex);
				actionListener.onChangeWaitRespawnRemainingTime(_playerIndex, _timer, _respawnTime);
			}
		}
		fsm.setState(STATE.WAIT_RESPAWN);
		return FsmSystem.ACTION.END;
	}

	private FsmSystem.ACTION execWaitRespawn(FsmSystem fsm)
	{
		float deltaTime = TimeAdapter.getInstance().deltaTime;
		// The clamp stops the timer at zero. With 0.4 s left and a 0.5 s frame it reads 0, not
		// -0.1, so listeners never see a negative time.
		_timer = Mathf.Max(_timer - deltaTime, 0f);
		if (_actionListeners != null) {
			for (int i = 0; i < _actionListeners.Length; i++) {
				IActionListener actionListener = _actionListeners[i];
				if (actionListener == null) {
					continue;
				}
				actionListener.onChangeWaitRespawnRemainingTime(_playerIndex, _timer, _respawnTime);
			}
		}
		// While time remains the machine stays here. At zero, listeners have already had a final
		// report of 0 before the switch to RESPAWN.
		if (_timer > 0f) {
			return FsmSystem.ACTION.END;
		}
		fsm.setState(STATE.RESPAWN);
		return FsmSystem.ACTION.CONTINUE;
	}

	private FsmSystem.ACTION execRespawn(FsmSystem fsm)
	{
		this.respawnPlayer();
		fsm.setState(STATE.END);
		return FsmSystem.ACTION.CONTINUE;
	}

	private FsmSystem.ACTION execEnd(FsmSystem fsm)
	{
		// END goes straight back to INIT, so the same player can die and respawn again.
		fsm.setState(STATE.INIT);
		return FsmSystem.ACTION.CONTINUE;
	}

	private void respawnPlayer()
	{
		// If the player is missing, the respawn and the onEndWaitRespawn calls are skipped, but
		// the machine still passes through END back to INIT.
		Player player = _player.getPlayer(_playerIndex);
		if (player == null) {
			return;
		}
		// The player is reset with the flags given to init before it is started at the cell and
		// direction from setRespawnInfo.
		player.reset(_resetInfo.needResetStatus, _resetInfo.needResetEffect, _resetInfo.needResetActionLog, _resetInfo.needResetParticipatingGame);
		player.start(_respawnInfo.respawnIndex, _respawnInfo.respawnDirection, _respawnInfo.respawnInvincibleTime, true);
		player.playVoice(Player.VOICE_TYPE.RESURRECTION_FROM_REVENGE_CART);

		if (_actionListeners != null) {
			for (int i = 0; i < _actionListeners.Length; i++) {
				IActionListener actionListener = _actionListeners[i];
				if (actionListener == null) {
					continue;
				}
				// Listeners hear the end of the wait only after the player has been started.
				actionListener.onEndWaitRespawn(_playerIndex);
			}
		}
	}
}
