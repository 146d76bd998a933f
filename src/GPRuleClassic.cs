/*
 * Scores a classic team battle played over a fixed number of sets, in which every player has a
 * stock of lives and teams earn points for the opposing lives they take. init groups the players
 * by team type into TeamInfo objects, each holding MemberInfo objects. It also wraps the caller's
 * listeners so that stock, point and bonus changes are reported as they happen. For each set the
 * caller runs startBattle, deaths arrive through onPreDyingPlayer, and judgeBattle reports whether
 * the set is over and who leads. Once the configured number of sets has started, judgeMatch picks
 * the winner by total points. Points carry over from set to set until resetToRematch clears them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Acts as the rule object and as a player action listener. Of the listener callbacks, only
/// onPreDyingPlayer has a body; the others are empty, so item, bomb and fire events do not affect
/// scoring.
/// </summary>
public class GPRuleClassic : AbstractGPRule, GPBattleInfoAdapter.IPlayerActionListener {
	// =========================================================================
	// constants
	// =========================================================================
	// public: ----------------------------------------------
	public enum BONUS_TYPE { INVALID = 0, PERFECT = 1, }
	
	// =========================================================================
	// fields
	// =========================================================================
	private GPBattleInfoAdapter	_gpBattleInfoAdapter = null;
	/// <summary>
	/// onPreDyingPlayer uses this to look up the dying player and check whether that player still
	/// takes part in the game.
	/// </summary>
	private PlayerController	_player				 = null;
	
	/// <summary>
	/// This comes from the rule data. judgeBattle adds it to the only team that still has stock.
	/// </summary>
	private int	_perfectBonusPoint	= 0;
	/// <summary>
	/// judgeMatch gives no result until _curSetCount reaches this value.
	/// </summary>
	private int	_setCount			= 0;
	
	/// <summary>
	/// Holds one slot per distinct team type among the players. A slot can be null, and every loop
	/// over this array skips null slots.
	/// </summary>
	private TeamInfo[]	_teamInfos					= null;
	/// <summary>
	/// Maps a team type's integer value to its slot in _teamInfos, with -1 for a type that no
	/// player has. Only types 0 and 1 have entries.
	/// </summary>
	private int[]		_teamInfoIndexByTeamTypes	= null;
	
	/// <summary>
	/// Counts the startBattle calls since init or the last rematch. It is 0 before the first set
	/// and 1 during it. Start point sides and judgeMatch both depend on it.
	/// </summary>
	private int	_curSetCount	= 0;
	
	// =========================================================================
	// delegate methods
	// =========================================================================
	// public: ----------------------------------------------
	public GPRuleClassic() {}
	
	// =========================================================================
	// for super
	// =========================================================================
	// public: ----------------------------------------------
	//.....................................
	// get only
	//.....................................
	public override int currentSetCount{ get{ return _curSetCount; } }
	
	//.....................................
	// mutable
	//.....................................
	public void init(InitInfo initInfo) {
		// Returning early leaves _teamInfos null. After that, every query returns its default
		// value and judgeBattle and judgeMatch report nothing.
		MoveSceneParam.GPTeamParam.TEAM_TYPE[]	playerTeamTypes	= initInfo.playerTeamTypes;
		if(playerTeamTypes == null) {
			return;
		}
		
		GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData	ruleInfo	= initInfo.ruleInfo;
		if(ruleInfo == null) {
			return;
		}
		
		
		// Sets one bit per team type found among the players. The count of this bit set is used as
		// the length of _teamInfos.
		Bit32	curteamBits	= new Bit32();
		for(int i = 0; i < playerTeamTypes.Length; ++i) {
			curteamBits.up((int)(playerTeamTypes[i]));
		}
		
		// Gives every TeamInfo and MemberInfo a single listener that forwards each notification to
		// all of the caller's listeners.
		TeamInfoListenerMultiple	tiListener	= new TeamInfoListenerMultiple(initInfo.tiListeners);
		MemberInfoListenerMultiple	miListener	= new MemberInfoListenerMultiple(initInfo.miListeners);
		
		this._teamInfos					= new TeamInfo[curteamBits.count];
		// The loop below visits only team types 0 and 1. Any other team type gets no TeamInfo, and
		// its slot in _teamInfos stays null.
		this._teamInfoIndexByTeamTypes	= new int[2];	// こんなことしてるとバグの温床だが。。。
		// t is the next free slot in _teamInfos. It is kept separate from i, the team type, so the
		// teams that are present are packed from slot 0.
		int	t = 0;
		for(int i = 0; i < this._teamInfoIndexByTeamTypes.Length; ++i)
		{
			// Starts at -1 so that an absent type is treated as not found by
			// getTeamInfoByTeamType.
			this._teamInfoIndexByTeamTypes[i] = -1;
			
			if(!curteamBits.isUp(i))	// この条件もバグの温床だが。。。
			{
				continue;
			}
			
			MoveSceneParam.GPTeamParam.TEAM_TYPE	teamType	= (MoveSceneParam.GPTeamParam.TEAM_TYPE)(i);
			
			TeamInfo	ti = new TeamInfo();
			// The team index passed here is the team type value i, not the slot t.
			// calcPlayerStartPointIndex uses it to choose a side.
			ti.init(
				i,	// Team Index
				teamType,
				this.createPlayerIndices(teamType, playerTeamTypes),
				ruleInfo,
				tiListener,
				miListener
			);
			// Store the team in its packed slot and record that slot for its team type.
			this._teamInfos[t] = ti;
			
			// 新たに一回りして来るところがバグの温床になるかも知れないので要注意。
			this._teamInfoIndexByTeamTypes[i] = t;
			++t;
		}
		
		
		// isResurrectablePlayer uses this adapter to find a player's team type.
		this._gpBattleInfoAdapter	= initInfo.gpBattleInfoAdapter;
		this._player				= initInfo.playerCtrl;
		
		// Copies the per-team rule settings into fields used later by judgeBattle and judgeMatch.
		this._perfectBonusPoint	= ruleInfo.perfectBonusPoint;
		this._setCount			= initInfo.setCount;
	}
	
	//.....................................
	// immutable
	//.....................................
	public override RuntimeMapData.PlayerStartPointData	getPlayerStartPoint(
		RuntimeMapData.PlayerStartPointData[]	startPoints,
		int										playerIndex
	) {
		// Returns the default start point when no start points are given, when the player is on no
		// team, or when the computed index fails the array's isValidIndex check.
		if(startPoints == null) {
			return default(RuntimeMapData.PlayerStartPointData);
		}
		
		// The result selects a side block of three start points plus the member's position within
		// that block. The side alternates from set to set.
		int	tt = this.calcPlayerStartPointIndex(playerIndex);
		if(tt == -1 || !startPoints.isValidIndex(tt)) {
			return default(RuntimeMapData.PlayerStartPointData);
		}
		
		return startPoints[tt];
	}
	
	/// <summary>
	/// Finds the player's team and member, then answers from that member's stock in the current
	/// set. It returns false whenever the adapter, the team or the member is missing.
	/// </summary>
	public override bool				isResurrectablePlayer(int playerIndex) {
		if(this._gpBattleInfoAdapter == null) {
			return false;
		}
		
		MoveSceneParam.GPTeamParam.TEAM_TYPE	tt			= this._gpBattleInfoAdapter.getTeamTypeByPlayerIndex(playerIndex);
		TeamInfo								teamInfo	= this.getTeamInfoByTeamType(tt);
		if(teamInfo == null) {
			return false;
		}
		
		MemberInfo	memberInfo	= teamInfo.getMemberInfoByPlayerIndex(playerIndex);
		if(memberInfo == null) {
			return false;
		}
		
		// A member who leaves mid-set has their stock drained to zero in TeamInfo.addDeathCount,
		// so they can no longer resurrect.
		return memberInfo.curStockCount > 0;
	}
	
	//*************************************
	// for Battle
	//*************************************
	public override void	startBattle() {
		// Each team first folds the finished set's points and leftover stock into its running
		// totals, then refills its members' stock.
		if(this._teamInfos != null) {
			for(int i = 0; i < this._teamInfos.Length; ++i)
			{
				TeamInfo	teamInfo	= this._teamInfos[i];
				if(teamInfo == null) {
					continue;
				}
				
				// Before the first set, the teams' starting values are still zero, so the totals
				// folded in here are zero as well.
				teamInfo.startBattle();	// 名前が startBattle() だけど、実際には次のラウンドの準備をする。
			}
		}
		
		// The counter is raised after the teams are reset. During the first set it reads 1, which
		// the start point formula relies on.
		++(this._curSetCount);
	}
	
	public override void	endBattle() {
	}
	
	/// <summary>
	/// Answers two separate questions. The return value says whether the set is over.
	/// winnerTeamType names the team currently leading on points, or INVALID on a tie.
	/// perfectTeamType is set only when exactly one team still has stock.
	/// </summary>
	public override bool	judgeBattle(out MoveSceneParam.GPTeamParam.TEAM_TYPE winnerTeamType, out MoveSceneParam.GPTeamParam.TEAM_TYPE perfectTeamType) {
		winnerTeamType	= MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		perfectTeamType	= MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		
		if(this._teamInfos == null) {
			return false;
		}
		
		
		// パーフェクト判定
		MoveSceneParam.GPTeamParam.TEAM_TYPE	alivingTeamType		= MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		// A team counts as alive while its summed member stock is above zero.
		int										alivingTeamCount	= 0;
		for(int i = 0; i < this._teamInfos.Length; ++i)
		{
			TeamInfo	teamInfo	= this._teamInfos[i];
			// Skip teams that are missing or have no stock left.
			if(teamInfo == null || teamInfo.stockCount <= 0) {
				continue;
			}
			
			alivingTeamType	= teamInfo.team;
			++(alivingTeamCount);
		}
		
		bool	isChangeRound	= false;
		// When a single team survives, it receives the perfect bonus. The bonus is added on every
		// call that finds exactly one surviving team.
		if(alivingTeamCount == 1) {
			perfectTeamType	= alivingTeamType;
			
			TeamInfo	perfectTeamInfo	= this.getTeamInfoByTeamType(perfectTeamType);
			if(perfectTeamInfo != null) {
				// onBonus only announces the bonus event; addBonusPoint is what changes the score.
				// addBonusPoint does not send onChangeTotalPoint.
				perfectTeamInfo.onBonus(BONUS_TYPE.PERFECT, this._perfectBonusPoint);
				perfectTeamInfo.addBonusPoint(this._perfectBonusPoint);
			}
			
			// When every team's stock is zero or below, the set also ends, but no perfect team is
			// named.
			isChangeRound	= true;
		} else if(alivingTeamCount <= 0) {
			// ここに入れる必要がある。
			isChangeRound	= true;
		}
		
		
		// ポイントによる勝者判定
		int									maxTotalPoint		= 0;
		// Starts at INVALID with a best total of 0, so a team must score above 0 to lead.
		MoveSceneParam.GPTeamParam.TEAM_TYPE	maxTotalPointTeam	= MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		for(int i = 0; i < this._teamInfos.Length; ++i)
		{
			TeamInfo	teamInfo	= this._teamInfos[i];
			if(teamInfo == null) {
				continue;
			}
			
			int	totalPoint	= teamInfo.calcTotalPoint();
			// A total equal to the best so far cancels the current leader. For example, totals 5,
			// 5 and 7 lead to the third team, while 7, 5 and 7 end at INVALID.
			if(totalPoint == maxTotalPoint) {
				maxTotalPointTeam	= MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
			}
			// A strictly higher total takes the lead and raises the best total.
			if(totalPoint > maxTotalPoint) {
				maxTotalPointTeam	= teamInfo.team;
				maxTotalPoint		= totalPoint;
			}
		}
		
		
		// 同点での多重JUDGEを防ぐ為にperfectチェックとは独立した判定にしておく
		winnerTeamType = maxTotalPointTeam;
		
		
		// Returns only the set-over flag. winnerTeamType has been filled in whether or not the set
		// is over.
		return isChangeRound;
	}
	
	/// <summary>
	/// Returns false while fewer than _setCount sets have started. After that it always returns
	/// true. The winner is left as INVALID when the top total is shared or when no team exists.
	/// </summary>
	public override bool	judgeMatch(out MoveSceneParam.GPTeamParam.TEAM_TYPE winnerTeamType, out CAUSE_OF_SETTLEMENT causeOfSettlement) {
		winnerTeamType		= MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		causeOfSettlement	= CAUSE_OF_SETTLEMENT.INVALID;
		
		// The comparison is against sets started, so the match can be judged during the final set,
		// once startBattle has run _setCount times.
		if(this._teamInfos == null || this._curSetCount < this._setCount) {
			return false;
		}
		
		int									maxTotalPointTeamCount	= 1;
		MoveSceneParam.GPTeamParam.TEAM_TYPE	maxTotalPointTeam		= MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		// Starting at int.MinValue lets negative totals still compete for the top spot.
		int									maxTotalPoint		= int.MinValue;
		for(int i = 0; i < this._teamInfos.Length; ++i) {
			TeamInfo	teamInfo	= this._teamInfos[i];
			if(teamInfo == null) {
				continue;
			}
			
			int	totalPoint	= teamInfo.calcTotalPoint();
			// A lower total can neither lead nor affect the tie count.
			if(totalPoint < maxTotalPoint) {
				continue;
			}
			
			// An equal total raises the count of teams sharing the top. A higher total resets the
			// count to 1. For example, totals 5, 5 and 8 end with a count of 1 and the third team.
			if(totalPoint == maxTotalPoint) {
				++(maxTotalPointTeamCount);
			} else {
				maxTotalPointTeamCount = 1;
			}
			
			maxTotalPoint		= totalPoint;
			maxTotalPointTeam	= teamInfo.team;
		}
		
		// A shared top or no team ends the match with no winner and cause INVALID.
		if(maxTotalPointTeamCount > 1 || maxTotalPointTeam == MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID) {
			return true;
		}
		
		
		// A single top team wins, and the match is settled by total points.
		winnerTeamType		= maxTotalPointTeam;
		causeOfSettlement	= CAUSE_OF_SETTLEMENT.TOTAL_POINT;
		
		
		return true;
	}
	
	//*************************************
	// get for Battle
	//*************************************
	public override void	getPlayerIndicesSortByContribution(MoveSceneParam.GPTeamParam.TEAM_TYPE team, ref int[] outPlayerIndices) {
		// Every per-team query below maps the team type through getTeamInfoByTeamType. It returns
		// 0, or leaves the output untouched, when the type has no team.
		TeamInfo	teamInfo	= this.getTeamInfoByTeamType(team);
		if(teamInfo == null) {
			return;
		}
		
		teamInfo.getPlayerIndicesSortByContribution(ref outPlayerIndices);
	}
	
	public override int	getTeamPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
		TeamInfo	teamInfo	= this.getTeamInfoByTeamType(team);
		if(teamInfo == null) {
			return 0;
		}
		
		// Returns the team's points carried from earlier sets plus its current kill points and
		// bonus.
		return teamInfo.calcTotalPoint();
	}
	
	public override int	getTeamMemberTotalDeathCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
		TeamInfo	teamInfo	= this.getTeamInfoByTeamType(team);
		if(teamInfo == null) {
			return 0;
		}
		
		// Returns the sum of all members' deaths since the last rematch.
		return teamInfo.calcMemberTotalDeathCount();
	}
	
	public override int	getMemberPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex) {
		TeamInfo	teamInfo	= this.getTeamInfoByTeamType(team);
		if(teamInfo == null) {
			return 0;
		}
		
		return teamInfo.calcMemberPoint(memberIndex);
	}
	
	public override int	getMemberDeathCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex) {
		TeamInfo	teamInfo	= this.getTeamInfoByTeamType(team);
		if(teamInfo == null) {
			return 0;
		}
		
		// memberIndex is the member's position within the team, not a player index.
		MemberInfo	memberInfo	= teamInfo.getMemberInfo(memberIndex);
		if(memberInfo == null) {
			return 0;
		}
		
		return memberInfo.totalDeathCount;
	}
	
	//*************************************
	// for Rematch
	//*************************************
	public override void	resetToRematch() {
		// The set counter is cleared even when no teams exist. The next startBattle therefore
		// makes it 1 again.
		this._curSetCount = 0;
		
		if(this._teamInfos == null) {
			return;
		}
		
		for(int i = 0; i < this._teamInfos.Length; ++i) {
			TeamInfo	teamInfo	= this._teamInfos[i];
			if(teamInfo == null) {
				continue;
			}
			
			teamInfo.resetToRematch();
		}
	}
	
	// GPBattleInfoAdapter.IPlayerActionListener ---------
	//.....................................
	// Base
	//.....................................
	public void	onStartPlayer(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {}
	
	//. . . . . . . . . . . . . . . . . . . . .
	// Item
	//. . . . . . . . . . . . . . . . . . . . .
	public void	onGetItem(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, ItemTypedef.TYPE itemType, bool isPosi) {}
	public void	onDropItem(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, ItemTypedef.TYPE itemType) {}
	
	//. . . . . . . . . . . . . . . . . . . . .
	// Bomb
	//. . . . . . . . . . . . . . . . . . . . .
	public void	onPutBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {}
	public void	onPutSpecialBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {}
	public void	onFailedToInvokeSpecialSkill(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {}
	public void	onKickBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {}
	public void	onPunchBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {}
	public void	onLiftBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {}
	public void	onThrowBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {}
	
	//. . . . . . . . . . . . . . . . . . . . .
	// Fire
	//. . . . . . . . . . . . . . . . . . . . .
	public void	onHitFire(
		int										playerIndex,
		MoveSceneParam.GPTeamParam.TEAM_TYPE	team,
		int										fireInvokerIndex,
		MoveSceneParam.GPTeamParam.TEAM_TYPE	fireInvokerTeam
	) {}
	
	//. . . . . . . . . . . . . . . . . . . . .
	// Killing
	//. . . . . . . . . . . . . . . . . . . . .
	public void	onPreDyingPlayer(
		int										playerIndex,
		MoveSceneParam.GPTeamParam.TEAM_TYPE	team,
		Player.COD								cause,
		int										killerIndex,
		MoveSceneParam.GPTeamParam.TEAM_TYPE	killerTeam,
		IntVector3								deadPointIndex
	) {
		// The dying player's loss is counted as one life unless they have left the game.
		int		stockCountForDead	= 1;
		bool	isNormalDeath		= false;	// 退出での死亡かどうか。。。
		
		// Relies on init having set _player and _teamInfos. isNormalDeath becomes true when the
		// player no longer takes part in the game, meaning they left. In that case all of their
		// remaining stock is treated as lost.
		Player	player	= this._player.getPlayer(playerIndex);
		if(player != null && player.isParticipatingGame == false) {
			isNormalDeath = true;
			
			TeamInfo	teamInfo	= this.getTeamInfoByTeamType(team);
			if(teamInfo != null) {
				MemberInfo	memberInfo	= teamInfo.getMemberInfoByPlayerIndex(playerIndex);
				if(memberInfo != null) {
					// The stock is read before addDeathCount drains it. Reversing the order would
					// always credit zero.
					stockCountForDead	= memberInfo.curStockCount;
				}
			}
		}
		
		
		// The player's own team records the death and the loss of stock. Every other team gains
		// kill credit equal to the stock lost. For example, a player who leaves with 2 stock gives
		// each opposing team 2 × pointPerDeadOtherTeamPlayer points.
		for(int i = 0; i < this._teamInfos.Length; ++i) {
			TeamInfo	teamInfo	= this._teamInfos[i];
			if(teamInfo == null) {
				continue;
			}
			
			if(teamInfo.team == team) {
				teamInfo.addDeathCount(playerIndex, 1, isNormalDeath);
			} else {
				teamInfo.addOtherTeamPlayerDeadCount(stockCountForDead);
			}
		}
	}
	/// <summary>
	/// Left empty because all the accounting happens in onPreDyingPlayer.
	/// </summary>
	public void	onDeadPlayer(
		int										playerIndex,
		MoveSceneParam.GPTeamParam.TEAM_TYPE	team,
		Player.COD								cause,
		int										killerIndex,
		MoveSceneParam.GPTeamParam.TEAM_TYPE	killerTeam,
		IntVector3								deadPointIndex
	) {}
	
	// =========================================================================
	// functions
	// =========================================================================
	// private: ----------------------------------------------
	private TeamInfo	getTeamInfoByTeamType(MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
		// Looks up the team in two steps, from team type to slot and from slot to TeamInfo. It
		// returns null when the type is outside the map, the type is marked -1, or the slot fails
		// the array's isValidIndex check.
		int	teamType	= (int)team;
		if(this._teamInfoIndexByTeamTypes == null || !this._teamInfoIndexByTeamTypes.isValidIndex(teamType)) {
			return null;
		}
		
		int	teamInfoIndex	= this._teamInfoIndexByTeamTypes[teamType];
		if(teamInfoIndex == -1 || !this._teamInfos.isValidIndex(teamInfoIndex)) {
			return null;
		}
		
		return this._teamInfos[teamInfoIndex];
	}
	
	/// <summary>
	/// Finds the team that owns playerIndex and turns its team index and member index into a start
	/// point index. It returns -1 when there are no teams or no team has this player.
	/// </summary>
	private int	calcPlayerStartPointIndex(int playerIndex) {
		if(this._teamInfos == null) {
			return -1;
		}
		
		TeamInfo	teamInfo	= null;
		for(int i = 0; i < this._teamInfos.Length; ++i) {
			teamInfo	= this._teamInfos[i];
			if(teamInfo == null) {
				continue;
			}
			
			MemberInfo	memberInfo	= teamInfo.getMemberInfoByPlayerIndex(playerIndex);
			if(memberInfo == null) {
				continue;
			}
			
			int	teamIndex	= teamInfo.teamIndex;
			int	memberIndex	= memberInfo.memberIndex;
			
			// For example, in set 1 team 0 gets (0 % 2) × 3 + m = m and team 1 gets 3 + m. In set
			// 2 these swap to 3 + m and m. C# keeps the sign of a remainder, so this formula
			// expects startBattle to have run at least once.
			return ((((teamIndex + this._curSetCount) - 1) % 2) * 3) + memberIndex;
		}
		
		return -1;
	}
	
	// =========================================================================
	// inner classes
	// =========================================================================
	private class MemberInfo {
		// =====================================================================
		// fields
		// =====================================================================
		private IMemberInfoListener	_miListener	= null;
		
		/// <summary>
		/// The member's position in its team's array, also used as its offset within the team's
		/// block of start points.
		/// </summary>
		private int	_memberIndex	= -1;
		private int	_playerIndex	= -1;
		/// <summary>
		/// The stock each member starts every set with, taken from the rule data.
		/// </summary>
		private int	_stockCount		= 0;
		
		/// <summary>
		/// The stock left unused at the end of every earlier set, summed since the last rematch.
		/// </summary>
		private int	_totalStockCountPrevRound	= 0;	// 公開用パラメータ
		private int	_totalDeathCount			= 0;	// 公開用パラメータ
		/// <summary>
		/// The stock remaining in the current set. It is 0 after init until the first startBattle.
		/// </summary>
		private int	_curStockCount				= 0;	// 公開用パラメータ
		
		// =====================================================================
		// propeties
		// =====================================================================
		public int	memberIndex		{ get { return this._memberIndex; } }
		public int	playerIndex		{ get { return this._playerIndex; } }
		public int	totalDeathCount	{ get { return this._totalDeathCount; } }
		public int	curStockCount	{ get { return this._curStockCount; } }
		
		// =====================================================================
		// delegate methods
		// =====================================================================
		// public: ----------------------------------------------
		public MemberInfo() {}
		
		// =====================================================================
		// for super
		// =====================================================================
		// public: ----------------------------------------------
		public void	init(int memberIndex, int playerIndex, GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData ruleInfo, IMemberInfoListener miListener) {
			// With null rule data, the member keeps indices of -1 and no listener.
			if(ruleInfo == null) {
				return;
			}
			
			this._memberIndex	= memberIndex;
			this._playerIndex	= playerIndex;
			this._miListener	= miListener;
			
			this._stockCount		= ruleInfo.stockCount;
			// The member's stock stays empty until startBattle hands out the starting stock.
			this._curStockCount		= 0;
		}
		
		//*************************************
		// for Battle
		//*************************************
		public void startBattle() {
			// Takes the snapshot before the refill, or the leftover stock of the finished set
			// would be lost. For example, with a starting stock of 3, a previous total of 0 and 1
			// life left, the total becomes 1 and the stock becomes 3.
			this._totalStockCountPrevRound	= this.calcTotalStockCount();
			
			this.setStockCount(this._stockCount);	// 初期設定
		}
		
		//*************************************
		// for Pub
		//*************************************
		public void resetToRematch() {
			// The stock is set to 0 rather than the starting value. The next startBattle refills
			// it.
			this._totalStockCountPrevRound	= 0;
			this._totalDeathCount			= 0;
			
			this.setStockCount(0);	// 初期設定
		}
		
		//*************************************
		// for Data
		//*************************************
		public void	addStockCount(int stockCount) {
			// A negative argument removes stock. The change goes through setStockCount so the
			// listener is told.
			this.setStockCount(this._curStockCount + stockCount);
		}
		public void	addDeathCount(int deathCount) {
			this._totalDeathCount	+= deathCount;
		}
		
		//*************************************
		// get income
		//*************************************
		public int	calcTotalStockCount() {
			// Returns the unused stock from earlier sets plus what remains in this one.
			return this._totalStockCountPrevRound + this._curStockCount;
		}
		
		// =====================================================================
		// functions
		// =====================================================================
		// private: ----------------------------------------------
		private void	setStockCount(int stockCount) {
			// Every stock change passes through here, so listeners receive the new value tagged
			// with the player index.
			this._curStockCount	= stockCount;
			
			if(this._miListener == null) {
				return;
			}
			this._miListener.onChangeStockCount(this._playerIndex, this._curStockCount);
		}
	}
	
	/// <summary>
	/// Holds one team's members, its current stock, which is the sum of its members' stock, and its
	/// score. The score is the points carried from earlier sets, plus kills on other teams times
	/// the point rate, plus bonus. Changes are pushed to the team listener.
	/// </summary>
	private class TeamInfo {
		// =====================================================================
		// constants
		// =====================================================================
		// private: ---------------------------------------------
		// structures -------------------------------------------
		private struct PointRate {
			// =================================================================
			// fields
			// =================================================================
			public int	pointPerDeadOtherTeamPlayer;
			
			// =================================================================
			// functions
			// =================================================================
			// public: ==============================
			//*********************************
			// static
			//*********************************
			public static PointRate create() {
				// Returns a zeroed rate. TeamInfo.init replaces it with the value from the rule
				// data.
				PointRate	r	= new PointRate();
				r.reset();
				return r;
			}
			
			//*********************************
			// immutable
			//*********************************
			public void reset() {
				this.pointPerDeadOtherTeamPlayer	= 0;
			}
		}
		
		/// <summary>
		/// Orders members by contribution: more current stock first, and a lower player index first
		/// when stock is equal.
		/// </summary>
		private class MemberInfoComparer : IComparer<MemberInfoCompParam> {
			// =================================================================
			// constants
			// =================================================================
			// private : ==============================
			private const int	STOCK_RATE	= 10;	// playerIndexが7以内に収まる条件で最大値
			
			// =================================================================
			// delegate methods
			// =================================================================
			// public: ----------------------------------------------
			public MemberInfoComparer() {}
			
			// =================================================================
			// for interface
			// =================================================================
			// public: ----------------------------------------------
			//.....................................................................
			// IComparer<>
			//.....................................................................
			public int	Compare(MemberInfoCompParam lhs, MemberInfoCompParam rhs) {
				// Each side is reduced to a single integer score before the two are compared.
				int	lhsRv	= this.calc(lhs);
				int	rhsRv	= this.calc(rhs);
				
				// Subtracting lhs from rhs sorts higher scores first.
				return rhsRv - lhsRv;
			}
			
			// =================================================================
			// functions
			// =================================================================
			// private: ----------------------------------------------
			private int	calc(MemberInfoCompParam param) {
				// The term 8 - playerIndex ranges from 1 to 8 for player indices 0 to 7, which
				// stays below STOCK_RATE, so stock always decides first. For example, stock 2 with
				// player 5 scores 23, ahead of stock 1 with player 0 at 18.
				return (param.stockCount * STOCK_RATE) + (8 - param.playerIndex);
			}
		}
		
		/// <summary>
		/// A copy of the values used for sorting, so the sort never reorders _memberInfos, which is
		/// indexed by member index.
		/// </summary>
		private struct MemberInfoCompParam {
			public int	playerIndex;
			public int	stockCount;
		}
		
		// =====================================================================
		// fields
		// =====================================================================
		private ITeamInfoListener	_tiListener	= null;
		
		/// <summary>
		/// Set from the team type value in GPRuleClassic.init.
		/// </summary>
		private int	_teamIndex								= -1;
		private MoveSceneParam.GPTeamParam.TEAM_TYPE	_team	= MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
		
		private PointRate	_pointRate	= PointRate.create();
		
		private MemberInfo[]	_memberInfos						= null;
		/// <summary>
		/// Maps a player index (0 to 5) to a member index, with -1 for players not on this team.
		/// </summary>
		private int[]			_memberIndexByPlayerIndex			= null;
		
		/// <summary>
		/// The team's total score at the start of the current set.
		/// </summary>
		private int	_totalPointPrevRound	= 0;	// 公開用パラメータ
		
		/// <summary>
		/// The sum of the members' current stock. judgeBattle treats the team as alive while this
		/// is above zero.
		/// </summary>
		private int	_stockCount					= 0;	// 公開用パラメータ
		/// <summary>
		/// Opposing lives lost during the current set. It is multiplied by the point rate in
		/// calcTotalPoint.
		/// </summary>
		private int	_otherTeamPlayerDeadCount	= 0;	// 公開用パラメータ
		/// <summary>
		/// Bonus earned during the current set. startBattle folds it into the previous total and
		/// clears it.
		/// </summary>
		private int	_bonusPoint					= 0;	// 公開用パラメータ
		
		// postions for sort
		private MemberInfoComparer		_memberInfoComparer		= new MemberInfoComparer();
		/// <summary>
		/// A buffer sized to the member count and reused by every sort.
		/// </summary>
		private MemberInfoCompParam[]	_memberInfoCompParams	= null;
		
		// =====================================================================
		// propeties
		// =====================================================================
		public int	teamIndex	{ get { return this._teamIndex; } }
		public MoveSceneParam.GPTeamParam.TEAM_TYPE	team		{ get { return this._team; } }
		public int	stockCount	{ get { return this._stockCount; } }
		
		// =====================================================================
		// delegate methods
		// =====================================================================
		// public: ----------------------------------------------
		public TeamInfo() {}
		
		// =====================================================================
		// for super
		// =====================================================================
		// public: ----------------------------------------------
		public void	init(
			int									teamIndex,
			MoveSceneParam.GPTeamParam.TEAM_TYPE	team,
			int[]								playerIndices,
			GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData	ruleInfo,
			ITeamInfoListener					tiListener,
			IMemberInfoListener					miListener
		) {
			// With null rule data, the team keeps index -1 and team type INVALID, and has no
			// members.
			if(ruleInfo == null) {
				return;
			}
			
			
			this._teamIndex	= teamIndex;
			this._team		= team;
			
			
			// point rate
			this._pointRate	= new PointRate() {
				pointPerDeadOtherTeamPlayer	= ruleInfo.pointPerDeadOtherTeamPlayer,
			};
			
			this._tiListener	= tiListener;
			
			// The lookup table has six entries, so every player index passed in must lie in 0 to
			// 5. Otherwise the write below throws IndexOutOfRangeException.
			this._memberIndexByPlayerIndex	= new int[6];
			for(int i = 0; i < this._memberIndexByPlayerIndex.Length; ++i) {
				this._memberIndexByPlayerIndex[i] = -1;
			}
			
			// initial members
			if(playerIndices == null) {
				// With no player indices, _memberInfos and the sort buffer stay null.
				return;
			}
			int	memberLength	= playerIndices.Length;
			
			this._memberInfos			= new MemberInfo[memberLength];
			this._memberInfoCompParams	= new MemberInfoCompParam[memberLength];
			for(int i = 0; i < memberLength; ++i) {
				int	playerIndex	= playerIndices[i];
				
				MemberInfo	mi	= new MemberInfo();
				mi.init(
					i,	// Member Index
					playerIndex,
					ruleInfo,
					miListener
				);
				this._memberInfos[i] = mi;
				
				// Records which member each player index belongs to. getMemberInfoByPlayerIndex
				// uses this table.
				this._memberIndexByPlayerIndex[playerIndex] = i;
			}
		}
		//*************************************
		// for Battle
		//*************************************
		public void startBattle() {
			// total
			this._totalPointPrevRound	= this.calcTotalPoint();
			
			// set init value
			// point
			this.setOtherTeamPlayerDeadCount(0);
			
			// The snapshot above has already folded this set's kill points and bonus into
			// _totalPointPrevRound before both are cleared, so the total does not change across
			// the set boundary. The kill-count reset already sent a total that still included the
			// old bonus. This call sends the settled total.
			this.setBonusPoint(0, true);
			
			// children infomation
			if(this._memberInfos != null) {
				// Sums the refilled stock of every member. For example, three members starting
				// with 3 each give a team stock of 9.
				int total4Stock	= 0;	// for チームストック
				
				for(int i = 0; i < this._memberInfos.Length; ++i) {
					MemberInfo mi = this._memberInfos[i];
					if(mi == null) {
						continue;
					}
					
					// mi の初期化
					mi.startBattle();
					
					// チームストック計算
					total4Stock += mi.curStockCount;
				}
				
				if(this._tiListener != null) {
					// Reports the team's starting stock before the current stock is set.
					this._tiListener.onChangeTeamTotalStartStockCount(this._team, total4Stock);
				}
				
				// チーム状態
				this.setStockCount(total4Stock);
			}
		}
		
		//*************************************
		// for Pub
		//*************************************
		public void resetToRematch() {
			// total
			this._totalPointPrevRound	= 0;
			
			// set init value
			// point
			this.setOtherTeamPlayerDeadCount(0);
			
			// Clears the carried points, kills and bonus. The team stock is rebuilt by the next
			// startBattle.
			this.setBonusPoint(0, true);
			
			// children infomation
			if(this._memberInfos != null) {
				for(int i = 0; i < this._memberInfos.Length; ++i) {
					MemberInfo mi = this._memberInfos[i];
					if(mi == null) {
						continue;
					}
					
					// mi の初期化
					mi.resetToRematch();
				}
			}
		}
		
		//*************************************
		// for Data
		//*************************************
		public void	addDeathCount(int playerIndex, int deathCount, bool isSentOff) {
			// Records a death for a player on this team. A player who is absent from the team is
			// ignored.
			MemberInfo	miByPlayer	= this.getMemberInfoByPlayerIndex(playerIndex);
			if(miByPlayer == null) {
				return;
			}
			
			// death count
			miByPlayer.addDeathCount(deathCount);
			
			// stock count
			miByPlayer.addStockCount(
				(isSentOff ? -(miByPlayer.curStockCount) : -deathCount)
			);
			
			// Recomputes the team stock from scratch rather than adjusting it, so the sum always
			// matches the members' values.
			int	fullStockCount	= 0;
			for(int i = 0; i < this._memberInfos.Length; ++i) {
				MemberInfo	memberInfo	= this._memberInfos[i];
				if(memberInfo == null) {
					continue;
				}
				fullStockCount += memberInfo.curStockCount;
			}
			
			// point
			this.setStockCount(fullStockCount);
		}
		
		public void	addOtherTeamPlayerDeadCount(int otherTeamPlayerDeadCount) {
			// Adds to the running kill count. The setter then reports the new total score.
			this.setOtherTeamPlayerDeadCount(this._otherTeamPlayerDeadCount + otherTeamPlayerDeadCount);
		}
		
		/// <summary>
		/// Only announces the bonus event and changes no points. addBonusPoint applies the points.
		/// </summary>
		public void	onBonus(BONUS_TYPE bonusType, int bonusPoint) {
			if(this._tiListener == null) {
				return;
			}
			this._tiListener.onBonus(this._team, bonusType, bonusPoint);
		}
		
		//*************************************
		// set by Internal
		//*************************************
		public void	addBonusPoint(int bonusPoint) {
			// A zero bonus changes nothing and sends no notifications.
			if(bonusPoint == 0) {
				return;
			}
			// Sends onChangeBonusPoint but not onChangeTotalPoint. Listeners can derive the total
			// from the bonus change.
			this.setBonusPoint(this._bonusPoint + bonusPoint, false);	// 得点変更がevent-listenerに届けば最新の状況が分かるので、ニーズ毎に必要になるまでは計算しない
		}
		
		//*************************************
		// get for Battle
		//*************************************
		public void	getPlayerIndicesSortByContribution(ref int[] outPlayerIndices) {
			// Fills the caller's array in place. Slots beyond the member count stay -1.
			if(outPlayerIndices == null) {
				return;
			}
			
			for(int i = 0; i < outPlayerIndices.Length; ++i) {
				// Every slot is cleared first, so stale indices from a previous call never remain.
				outPlayerIndices[i] = -1;
			}
			
			if(
				this._memberInfos		== null ||
				this._memberInfoCompParams	== null ||
				this._memberInfoComparer	== null
			) {
				return;
			}
			
			// make params
			for(int i = 0; i < this._memberInfos.Length && i < this._memberInfoCompParams.Length; ++i) {
				MemberInfo	memberInfo	= this._memberInfos[i];
				if(memberInfo == null) {
					continue;
				}
				
				// Snapshots each member's player index and current stock for the comparer.
				this._memberInfoCompParams[i] = new MemberInfoCompParam() {
					playerIndex	= memberInfo.playerIndex,
					stockCount	= memberInfo.curStockCount,
				};
			}
			
			// sort
			Array.Sort(this._memberInfoCompParams, this._memberInfoComparer);
			
			// set out params
			for(int i = 0; i < this._memberInfoCompParams.Length && i < outPlayerIndices.Length; ++i) {
				// Copies up to the shorter of the two array lengths, so a short output array
				// receives only the top-ranked players.
				outPlayerIndices[i] = this._memberInfoCompParams[i].playerIndex;
			}
		}
		
		public int	calcTotalPoint() {
			// For example, 10 carried points plus 3 kills at a rate of 2 plus a bonus of 5 gives
			// 21.
			return (
					this._totalPointPrevRound	+
					(this._otherTeamPlayerDeadCount * this._pointRate.pointPerDeadOtherTeamPlayer) +
					this._bonusPoint
			);
		}
		
		//*************************************
		// get for Pub
		//*************************************
		public int	calcMemberTotalDeathCount() {
			// Returns 0 when the team has no members.
			if(this._memberInfos == null) {
				return 0;
			}
			
			int	rv	= 0;
			for(int i = 0; i < this._memberInfos.Length; ++i) {
				MemberInfo	memberInfo	= this._memberInfos[i];
				if(memberInfo == null) {
					continue;
				}
				rv += memberInfo.totalDeathCount;
			}
			return rv;
		}
		
		public int	calcMemberPoint(int memberIndex) {
			return 0;
		}
		
		//*************************************
		// get child information
		//*************************************
		public MemberInfo	getMemberInfo(int memberIndex) {
			// Returns null for a member index that the array's isValidIndex check rejects, or when
			// the team has no members.
			if(this._memberInfos == null || !this._memberInfos.isValidIndex(memberIndex)) {
				return null;
			}
			return this._memberInfos[memberIndex];
		}
		
		/// <summary>
		/// Translates a player index to a member through the lookup table. A player outside the
		/// table gives null.
		/// </summary>
		public MemberInfo	getMemberInfoByPlayerIndex(int playerIndex) {
			if(
				this._memberIndexByPlayerIndex == null ||
				!this._memberIndexByPlayerIndex.isValidIndex(playerIndex)
			) {
				return null;
			}
			
			// The table holds -1 for players not on this team. getMemberInfo's index check
			// receives that value.
			int	memberIndex	= this._memberIndexByPlayerIndex[playerIndex];
			return this.getMemberInfo(memberIndex);
		}
		
		// =====================================================================
		// functions
		// =====================================================================
		// private: ----------------------------------------------
		private void	setStockCount(int stockCount) {
			// Every change to the team stock passes through here, so listeners see each new value.
			this._stockCount	= stockCount;
			
			if(this._tiListener == null) {
				return;
			}
			this._tiListener.onChangeStockCount(this._team, this._stockCount);
		}
		
		private void	setOtherTeamPlayerDeadCount(int otherTeamPlayerDeadCount) {
			// Changing the kill count affects only the total score, so only onChangeTotalPoint is
			// sent.
			this._otherTeamPlayerDeadCount	= otherTeamPlayerDeadCount;
			
			if(this._tiListener == null) {
				return;
			}
			this._tiListener.onChangeTotalPoint(this._team, this.calcTotalPoint());	// 敵チームプレイヤー生存数は合計値にしか影響を及ぼさない
		}
		
		private void	setBonusPoint(int bonusPoint, bool needNotifyTotalPoint) {
			// The value is stored even when no listener is set. Only the notifications depend on
			// the listener.
			this._bonusPoint	= bonusPoint;
			
			if(this._tiListener == null) {
				return;
			}
			
			// イベント通知
			this._tiListener.onChangeBonusPoint(this._team, this._bonusPoint);
			
			// Resets ask for the new total to be sent. Bonus additions do not.
			if(needNotifyTotalPoint) {
				this._tiListener.onChangeTotalPoint(this._team, this.calcTotalPoint());
			}
		}
	}
	
	// =========================================================================
	// interfaces
	// =========================================================================
	// Listener Interfaces ------------------------------
	// member
	public interface IMemberInfoListener: IMemberInfoListenerBase {
		// =====================================================================
		// functions
		// =====================================================================
		// public: ----------------------------------------------
		// stock -----------------------
		void	onChangeStockCount(int playerIndex, int stockCount);
	}
	
	// team
	public interface ITeamInfoListener: ITeamInfoListenerBase {
		// =====================================================================
		// functions
		// =====================================================================
		// public: ----------------------------------------------
		// stock -----------------------
		void	onChangeTeamTotalStartStockCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int totalStockCount);
		/// <summary>
		/// Sent with the current team stock after every death and at the start of each set.
		/// </summary>
		void	onChangeStockCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int stockCount);
		
		// score -----------------------
		void	onChangeTotalPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point);
		/// <summary>
		/// Announces that a bonus was awarded, with the amount added. onChangeBonusPoint carries
		/// the running bonus total instead.
		/// </summary>
		void	onBonus(MoveSceneParam.GPTeamParam.TEAM_TYPE team, BONUS_TYPE bonusType, int addPoint);
		void	onChangeBonusPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point);
	}
	
	// =========================================================================
	// inner classes
	// =========================================================================
	public struct InitInfo {
		public MoveSceneParam.GPTeamParam.TEAM_TYPE[]	playerTeamTypes;
		
		/// <summary>
		/// Entries that do not also implement the classic-rule listener interfaces are dropped by
		/// the wrappers.
		/// </summary>
		public IMemberInfoListenerBase[]	miListeners;
		public ITeamInfoListenerBase[]		tiListeners;
		
		// for verify
		public GPBattleInfoAdapter	gpBattleInfoAdapter;
		/// <summary>
		/// Used by onPreDyingPlayer to check whether a dying player has left the game.
		/// </summary>
		public PlayerController		playerCtrl;
		
		/// <summary>
		/// The number of sets that must start before judgeMatch settles the match.
		/// </summary>
		public int	setCount;
		
		public GPBattleRuleClassicInfoDataTable.GPBattleRuleClassicInfoData	ruleInfo;
	}
	
	// =========================================================================
	// inner classes(Listener)
	// =========================================================================
	// ITeamInfoListener ----------------------------
	private class TeamInfoListenerMultiple : ITeamInfoListener, ITeamInfoListenerBase {
		// =====================================================================
		// fields
		// =====================================================================
		ITeamInfoListener[]	_teamInfoListeners	= null;
		
		// =====================================================================
		// delegate methods
		// =====================================================================
		// public: ----------------------------------------------
		public TeamInfoListenerMultiple(ITeamInfoListenerBase[] teamInfoListeners) {
			// Given null, the wrapper keeps a null array, and every notification then returns
			// without doing anything.
			if(teamInfoListeners == null) {
				return;
			}
			
			int	len	= teamInfoListeners.Length;
			
			this._teamInfoListeners	= new ITeamInfoListener[len];
			for(int i = 0; i < len; ++i) {
				// The as cast turns any listener that lacks the derived interface into null, and
				// each forwarding loop skips null entries.
				this._teamInfoListeners[i] = (teamInfoListeners[i] as ITeamInfoListener);
			}
		}
		
		// =====================================================================
		// for ITeamInfoListener
		// =====================================================================
		// public: ----------------------------------------------
		//.....................................................................
		// ITeamInfoListener
		//.....................................................................
		public void	onChangeTeamTotalStartStockCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int totalStockCount) {
			if(this._teamInfoListeners == null) {
				return;
			}
			
			// Forwards the call in array order to every listener that remains.
			for(int i = 0; i < this._teamInfoListeners.Length; ++i) {
				ITeamInfoListener	teamInfoListener	= this._teamInfoListeners[i];
				if(teamInfoListener == null) {
					continue;
				}
				
				teamInfoListener.onChangeTeamTotalStartStockCount(team, totalStockCount);
			}
		}
		
		public void	onChangeStockCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int stockCount) {
			if(this._teamInfoListeners == null) {
				return;
			}
			
			for(int i = 0; i < this._teamInfoListeners.Length; ++i) {
				ITeamInfoListener	teamInfoListener	= this._teamInfoListeners[i];
				if(teamInfoListener == null) {
					continue;
				}
				
				teamInfoListener.onChangeStockCount(team, stockCount);
			}
		}
		
		public void	onChangeTotalPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point) {
			if(this._teamInfoListeners == null) {
				return;
			}
			
			for(int i = 0; i < this._teamInfoListeners.Length; ++i) {
				ITeamInfoListener	teamInfoListener	= this._teamInfoListeners[i];
				if(teamInfoListener == null) {
					continue;
				}
				
				teamInfoListener.onChangeTotalPoint(team, point);
			}
		}
		
		public void	onBonus(MoveSceneParam.GPTeamParam.TEAM_TYPE team, BONUS_TYPE bonusType, int addPoint) {
			if(this._teamInfoListeners == null) {
				return;
			}
			
			for(int i = 0; i < this._teamInfoListeners.Length; ++i) {
				ITeamInfoListener	teamInfoListener	= this._teamInfoListeners[i];
				if(teamInfoListener == null) {
					continue;
				}
				
				teamInfoListener.onBonus(team, bonusType, addPoint);
			}
		}
		
		public void	onChangeBonusPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point) {
			if(this._teamInfoListeners == null) {
				return;
			}
			
			for(int i = 0; i < this._teamInfoListeners.Length; ++i) {
				ITeamInfoListener	teamInfoListener	= this._teamInfoListeners[i];
				if(teamInfoListener == null) {
					continue;
				}
				
				teamInfoListener.onChangeBonusPoint(team, point);
			}
		}
	}
	
	// IMemberInfoListener --------------------------
	private class MemberInfoListenerMultiple : IMemberInfoListener, IMemberInfoListenerBase {
		// =====================================================================
		// fields
		// =====================================================================
		IMemberInfoListener[]	_memberInfoListeners	= null;
		
		// =====================================================================
		// delegate methods
		// =====================================================================
		// public: ----------------------------------------------
		public MemberInfoListenerMultiple(IMemberInfoListenerBase[] memberInfoListeners) {
			// Given null, the wrapper keeps a null array, so stock changes go nowhere.
			if(memberInfoListeners == null) {
				return;
			}
			
			int	len	= memberInfoListeners.Length;
			
			this._memberInfoListeners	= new IMemberInfoListener[len];
			for(int i = 0; i < len; ++i) {
				// Base listeners that are not member info listeners become null here and are
				// skipped when forwarding.
				this._memberInfoListeners[i] = (memberInfoListeners[i] as IMemberInfoListener);
			}
		}
		
		// =====================================================================
		// for IMemberInfoListener
		// =====================================================================
		// public: ----------------------------------------------
		//.....................................................................
		// IMemberInfoListener
		//.....................................................................
		public void	onChangeStockCount(int playerIndex, int stockCount) {
			if(this._memberInfoListeners == null) {
				return;
			}
			
			// Forwards the player's new stock in array order to every listener that remains.
			for(int i = 0; i < this._memberInfoListeners.Length; ++i) {
				IMemberInfoListener	memberInfoListener	= this._memberInfoListeners[i];
				if(memberInfoListener == null) {
					continue;
				}
				
				memberInfoListener.onChangeStockCount(playerIndex, stockCount);
			}
		}
	}
}
