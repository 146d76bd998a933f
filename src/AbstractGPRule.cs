/*
 * Declares the rule contract for a battle: where each player starts, whether a player can come
 * back, how battles and matches are judged, and what points and death counts each team and member
 * has. Derived rules supply all of these through abstract members. The only shared logic is
 * createPlayerIndices, which turns a per-player team-type array into the list of player indices
 * belonging to one team.
 */
using UnityEngine;


/**
 * BattleStateMachineのルールクラスです.
 */
public abstract class AbstractGPRule {
	public interface ITeamInfoListenerBase {}
	public interface IMemberInfoListenerBase {}
	public interface IRuleInfoListenerBase {}

	/**
	 * 決着の要因です。
	 */
	public enum CAUSE_OF_SETTLEMENT {
		/// <summary>
		/// As the first member, INVALID is the enum's default value, so an unassigned out
		/// causeOfSettlement reads as INVALID.
		/// </summary>
		INVALID,
		TOTAL_POINT,
		DEATH_COUNT,
	}

	/**
	 * 無効なプレイヤースタートポイントインデックス値です。
	 */
	protected const int INVALID_PLAYER_START_POINT_INDEX = -1;
	
	/**
	 * 無効な部隊員インデックス値です。
	 */
	public const int INVALID_MEMBER_INDEX = -1;

	/**
	 * 無効な部隊インデックス値です。
	 */
	public const int INVALID_TEAM_INDEX = -1;



	/**
	 * 現在のセット数
	 */
	public abstract int currentSetCount { get; }


	/// <summary>
	/// Protected, so only derived rule classes can run this constructor.
	/// </summary>
	protected AbstractGPRule() {
	}


	/**
	 * プレイヤーインデックスに応じた開始ポイント設定を取得します。
	 */
	public abstract RuntimeMapData.PlayerStartPointData getPlayerStartPoint(RuntimeMapData.PlayerStartPointData[] startPoints, int playerIndex);


	/**
	 * 指定プレイヤーが復活する可能性がある状態かどうかを返します。
	 */
	public abstract bool isResurrectablePlayer(int playerIndex);


	/**
	 * チーム種別に応じた所有プレイヤーインデックスを取得します。
	 */
	protected int[] createPlayerIndices(MoveSceneParam.GPTeamParam.TEAM_TYPE team, MoveSceneParam.GPTeamParam.TEAM_TYPE[] playerTeamTypes) {
		// A null input gives null rather than an empty array.
		if (playerTeamTypes == null) {
			return null;
		}
		// Two passes: the first only counts matches so the result array can be sized exactly. For
		// example, types [A,B,A,B] and team A give a count of 2.
		int count = 0;
		for (int i=0; i<playerTeamTypes.Length; ++i) {
			if (playerTeamTypes[i] != team) {
				continue;
			}
			++count;
		}
		// A team with no players also returns null, so callers must handle null both for missing
		// input and for an empty team.
		if (count <= 0) {
			return null;
		}
		int[] playerIndices = new int[count];
		// The count is reused as the write cursor. In the example the second pass writes 0 and
		// then 2, giving [0,2] in ascending player order.
		count = 0;
		for (int i=0; i<playerTeamTypes.Length; ++i) {
			if (playerTeamTypes[i] != team) {
				continue;
			}
			playerIndices[count] = i;
			++count;
		}
		return playerIndices;
	}


	/**
	 * バトルを開始します。
	 */
	public abstract void startBattle();

	/**
	 * バトルを終了します。
	 */
	public abstract void endBattle();


	/**
	 * 現状のスコア情報からいずれかのチームが勝利したかどうかを判断し取得します。
	 */
	public abstract bool judgeBattle(out MoveSceneParam.GPTeamParam.TEAM_TYPE winnerTeamType, out MoveSceneParam.GPTeamParam.TEAM_TYPE perfectTeamType);

	/**
	 * 現状のスコア情報からいずれかのチームが次のセットに行くのかマッチ終了なのかを判断し取得します。
	 */
	public abstract bool judgeMatch(out MoveSceneParam.GPTeamParam.TEAM_TYPE winnerTeamType, out CAUSE_OF_SETTLEMENT causeOfSettlement);


	/**
	 * 指定チームに含まれるプレイヤーのインデックスをソートして取得します。
	 */
	public abstract void getPlayerIndicesSortByContribution(MoveSceneParam.GPTeamParam.TEAM_TYPE team, ref int[] outPlayerIndices);


	/**
	 * 指定チームの合計ポイントを取得します。
	 */
	public abstract int getTeamPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team);

	/**
	 * 指定チームの合計死亡回数を取得します。
	 */
	public abstract int getTeamMemberTotalDeathCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team);
	
	
	/**
	 * 指定プレイヤーのポイントを取得します。
	 */
	public abstract int getMemberPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex);

	/**
	 * 指定プレイヤーの死亡回数を取得します。
	 */
	public abstract int getMemberDeathCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex);
	

	/**
	 * ルールの状態を再戦の状態に戻します。
	 */
	public abstract void resetToRematch();
}
