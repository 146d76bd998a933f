/*
 * Receives player action callbacks that carry only player indices, looks up each player's team
 * type, and forwards the call with the team added to one registered IPlayerActionListener. Team
 * lookups read the array set by init; before init, or after init with null, every team resolves to
 * INVALID. With no listener registered, every callback returns at once without looking anything
 * up. The adapter also derives a player's member index within its team by counting earlier players
 * of the same team.
 */
using UnityEngine;

public class GPBattleInfoAdapter : Player.IActionListener {

	/**
	 * 無効な部隊員インデックス値です。
	 */
	public const int INVALID_MEMBER_INDEX = -1;

	/**
	 * プレイヤーへのアクション通知を受け取るリスナーの定義です。
	 * 派生用途でのみ使用されます。
	 */
	public interface IPlayerActionListener {
		/// <summary>
		/// Each method mirrors an adapter callback of the same name, with the team type inserted
		/// after every player index it carries.
		/// </summary>
		void onStartPlayer(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team);
		void onGetItem(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, ItemTypedef.TYPE itemType, bool isPosi);
		void onDropItem(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, ItemTypedef.TYPE itemType);
		void onPutBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team);
		void onPutSpecialBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team);
		void onFailedToInvokeSpecialSkill(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team);
		void onKickBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team);
		void onPunchBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team);
		void onLiftBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team);
		void onThrowBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team);
		void onHitFire(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, int fireInvokerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE fireInvokerTeam);
		/// <summary>
		/// The killer's team is resolved like any player index. It is INVALID when the lookup
		/// rejects killerIndex.
		/// </summary>
		void onPreDyingPlayer(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, Player.COD cause, int killerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE killerTeam, IntVector3 deadPointIndex);
		void onDeadPlayer(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, Player.COD cause, int killerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE killerTeam, IntVector3 deadPointIndex);
	}
	
	/**
	 * プレイヤーインデックスに応じたチーム種別インデックスを管理するための専用配列です。
	 * initで初期化します。
	 */
	private MoveSceneParam.GPTeamParam.TEAM_TYPE[] _playerTeamTypes;
	
	/**
	 * プレイヤーのアクションを受け取るリスナーです。
	 * 派生用途でのみ使用されます。
	 */
	private IPlayerActionListener _paListener;
	

	/// <summary>
	/// Usable at once, but team lookups return INVALID and nothing is forwarded until init and
	/// registerPlayerActionListener are called.
	/// </summary>
	public GPBattleInfoAdapter() {}
	
	/**
	 * プレイヤーインデックスとチーム種別のインデックスの対応を初期化します。
	 */
	public void init(MoveSceneParam.GPTeamParam.TEAM_TYPE[] playerTeamTypes) {
		// Only the array reference is stored. Later changes the caller makes to its elements show
		// up in every later lookup.
		_playerTeamTypes = playerTeamTypes;
	}
	
	/**
	 * プレイヤーアクション用リスナー登録
	 * IPlayerActionListenerを登録する
	 * @Param playerActionListener プレイヤーのアクション用リスナー
	 */
	public void registerPlayerActionListener(IPlayerActionListener playerActionListener) {
		// Only one listener is held. A second call replaces the first, and passing null stops all
		// forwarding.
		_paListener = playerActionListener;
	}


	/**
	 * プレイヤーのスタート（生存）を通知するリスナーです。
	 */
	public void onStartPlayer(int playerIndex) {
		// This guard comes before the team lookup, so with no listener the callback does no work
		// at all.
		if (_paListener == null) {
			return;
		}
		
		// The team is resolved at call time from the current array, not cached per player.
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		_paListener.onStartPlayer(playerIndex, team);
	}

	/**
	 * プレイヤーがアイテムを取得したことを通知するリスナーです。
	 */
	public void onGetItem(int playerIndex, ItemTypedef.TYPE itemType, bool isPosi) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		// itemType and isPosi are passed through unchanged. Only the team is added.
		_paListener.onGetItem(playerIndex, team, itemType, isPosi);
	}
	
	/**
	 * プレイヤーがアイテムを落としたことを通知するリスナーです。
	 */
	public void onDropItem(int playerIndex, ItemTypedef.TYPE itemType) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		_paListener.onDropItem(playerIndex, team, itemType);
	}

	/**
	 * プレイヤーがボムを設置したことを通知するリスナーです。
	 */
	public void onPutBomb(int playerIndex) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		_paListener.onPutBomb(playerIndex, team);
	}
	
	/**
	 * プレイヤーがスペシャルボムを設置したことを通知するリスナーです。
	 */
	public void onPutSpecialBomb(int playerIndex) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		_paListener.onPutSpecialBomb(playerIndex, team);
	}
	
	/**
	 * プレイヤーがスペシャルスキルの発動に失敗したことを通知するリスナーです。
	 */
	public void onFailedToInvokeSpecialSkill(int playerIndex) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		_paListener.onFailedToInvokeSpecialSkill(playerIndex, team);
	}
	
	/**
	 * プレイヤーが足でボムを蹴ったことを通知するリスナーです。
	 */
	public void onKickBomb(int playerIndex) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		_paListener.onKickBomb(playerIndex, team);
	}
	
	/**
	 * プレイヤーが手でボムを殴ったことを通知するリスナーです。
	 */
	public void onPunchBomb(int playerIndex) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		_paListener.onPunchBomb(playerIndex, team);
	}
	
	/**
	 * プレイヤーがボムを持ち上げたことを通知するリスナーです。
	 */
	public void onLiftBomb(int playerIndex) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		_paListener.onLiftBomb(playerIndex, team);
	}
	
	/**
	 * プレイヤーがボムを投げたことを通知するリスナーです。
	 */
	public void onThrowBomb(int playerIndex) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		_paListener.onThrowBomb(playerIndex, team);
	}
	
	/**
	 * プレイヤーが炎にヒットしたことを通知するリスナーです。
	 */
	public void onHitFire(int playerIndex, int fireInvokerIndex) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		// The fire invoker's team is looked up separately and may differ from the hit player's
		// team.
		MoveSceneParam.GPTeamParam.TEAM_TYPE fireInvokerTeam = getTeamTypeByPlayerIndex(fireInvokerIndex);
		_paListener.onHitFire(playerIndex, team, fireInvokerIndex, fireInvokerTeam);
	}
	
	/**
	 * プレイヤーの死亡直前を通知するリスナーです。
	 */
	public void onPreDyingPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		// The killer's team is looked up independently. It is INVALID when the lookup rejects
		// killerIndex.
		MoveSceneParam.GPTeamParam.TEAM_TYPE killerTeam = getTeamTypeByPlayerIndex(killerIndex);
		_paListener.onPreDyingPlayer(playerIndex, team, cause, killerIndex, killerTeam, deadPointIndex);
	}
	
	/**
	 * プレイヤーの死亡を通知するリスナーです。
	 */
	public void onDeadPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex) {
		if (_paListener == null) {
			return;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE team = getTeamTypeByPlayerIndex(playerIndex);
		MoveSceneParam.GPTeamParam.TEAM_TYPE killerTeam = getTeamTypeByPlayerIndex(killerIndex);
		// Arguments match onPreDyingPlayer exactly. Only the listener method called differs.
		_paListener.onDeadPlayer(playerIndex, team, cause, killerIndex, killerTeam, deadPointIndex);
	}
	
	/**
	 * プレイヤーインデックスに紐付くチーム種別インデックスを取得します。
	 */
	public MoveSceneParam.GPTeamParam.TEAM_TYPE getTeamTypeByPlayerIndex(int playerIndex) {
		// A null array or a rejected index yields INVALID instead of throwing, so callers can pass
		// unchecked indices.
		if (_playerTeamTypes == null || !ArrayExtension.isValidIndex(_playerTeamTypes, playerIndex)) {
			return MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		}
		return _playerTeamTypes[playerIndex];
	}
	
	/**
	 * プレイヤーインデックスに紐付く部隊員インデックスを取得します。
	 */
	public int getTeamMemberIndexByPlayerIndex(int playerIndex) {
		// Uses the same guard as getTeamTypeByPlayerIndex but returns -1 (INVALID_MEMBER_INDEX).
		if (_playerTeamTypes == null || !ArrayExtension.isValidIndex(_playerTeamTypes, playerIndex)) {
			return INVALID_MEMBER_INDEX;
		}
		MoveSceneParam.GPTeamParam.TEAM_TYPE targetTeam = _playerTeamTypes[playerIndex];
		// The result is the number of earlier players on the same team, which is a zero-based rank
		// within the team. For example, with types [A,B,A,B,A] and playerIndex 4, players 0 and 2
		// are on team A, giving 2. This rank matches the player's position in the list that
		// createPlayerIndices builds from the same array.
		int playerMemberIndex = 0;
		for (int i=0; i<playerIndex; ++i) {
			if (_playerTeamTypes[i] != targetTeam) {
				continue;
			}
			++playerMemberIndex;
		}
		return playerMemberIndex;
	}

}
