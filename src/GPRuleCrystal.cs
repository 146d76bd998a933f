/*
 * Runs a team crystal-collection battle rule: it hears player actions through
 * IPlayerActionListener, turns crystal pickups, drops and deaths into per-team and per-member
 * counters, and reports changes to listener fan-outs built in init. GPRuleCrystal owns one
 * TeamInfo per team type present, and each TeamInfo owns one MemberInfo per player. A team's score
 * is the total carried from earlier rounds, plus crystals times a per-crystal rate, plus
 * other-team deaths times a per-death rate, plus bonus points. init must run first. startBattle
 * then opens each round by folding running totals into carry-over fields and zeroing round
 * counters; judgeBattle awards a perfect bonus and names the round leader, judgeMatch settles once
 * the set count is reached, and resetToRematch clears carried totals and the set counter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GPRuleCrystal : AbstractGPRule, GPBattleInfoAdapter.IPlayerActionListener {
    /// <summary>
    /// Kind of bonus passed to ITeamInfoListener.onBonus; judgeBattle raises only PERFECT here.
    /// </summary>
    public enum BONUS_TYPE {
        INVALID,
        PERFECT
    }

    /// <summary>
    /// Every call carries the team type, so one listener instance can serve both teams.
    /// </summary>
    public interface ITeamInfoListener : ITeamInfoListenerBase {
        void onChangeCrystalCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int crystalCount);
        void onChangeTotalPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point);
        void onChangeMvp(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex, int playerIndex, bool isMvp);
        void onBonus(MoveSceneParam.GPTeamParam.TEAM_TYPE team, BONUS_TYPE bonusType, int addPoint);
        void onChangeBonusPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point);
    }

    public interface IMemberInfoListener : IMemberInfoListenerBase {
        void onChangeCrystalCount(int playerIndex, int crystalCount);
    }

    public interface IRuleInfoListener : IRuleInfoListenerBase {
        void onChangeCrystalToCollectCount(int crystalToCollectCount);
    }

    /// <summary>
    /// Fans each team notification out to every entry of the array given at construction. Entries
    /// are cast with as, so base listeners that do not implement ITeamInfoListener become null and
    /// are skipped at call time. A null array leaves _teamInfoListeners null, and every call then
    /// returns at once.
    /// </summary>
    private class TeamInfoListenerMultiple : ITeamInfoListener {
        private ITeamInfoListener[] _teamInfoListeners;


        public TeamInfoListenerMultiple(ITeamInfoListenerBase[] teamInfoListeners) {
            if (teamInfoListeners == null) {
                return;
            }

            var length = teamInfoListeners.Length;
            _teamInfoListeners = new ITeamInfoListener[length];

            for (var i = 0; i < length; ++i) {
                _teamInfoListeners[i] = teamInfoListeners[i] as ITeamInfoListener;
            }
        }
        public void onChangeCrystalCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int crystalCount) {
            if (_teamInfoListeners == null) {
                return;
            }

            for (var i = 0; i < _teamInfoListeners.Length; ++i) {
                var tiListener = _teamInfoListeners[i];
                if (tiListener == null) {
                    continue;
                }

                tiListener.onChangeCrystalCount(team, crystalCount);
            }
        }
        public void onChangeTotalPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point) {
            if (_teamInfoListeners == null) {
                return;
            }

            for (var i = 0; i < _teamInfoListeners.Length; ++i) {
                var tiListener = _teamInfoListeners[i];
                if (tiListener == null) {
                    continue;
                }

                tiListener.onChangeTotalPoint(team, point);
            }

        }
        public void onChangeMvp(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex, int playerIndex, bool isMvp) {
            if (_teamInfoListeners == null) {
                return;
            }

            for (var i = 0; i < _teamInfoListeners.Length; ++i) {
                var tiListener = _teamInfoListeners[i];
                if (tiListener == null) {
                    continue;
                }

                tiListener.onChangeMvp(team, memberIndex, playerIndex, isMvp);
            }
        }
        public void onBonus(MoveSceneParam.GPTeamParam.TEAM_TYPE team, BONUS_TYPE bonusType, int addPoint) {
            if (_teamInfoListeners == null) {
                return;
            }

            for (var i = 0; i < _teamInfoListeners.Length; ++i) {
                var tiListener = _teamInfoListeners[i];
                if (tiListener == null) {
                    continue;
                }

                tiListener.onBonus(team, bonusType, addPoint);
            }
        }
        public void onChangeBonusPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int point) {
            if (_teamInfoListeners == null) {
                return;
            }

            for (var i = 0; i < _teamInfoListeners.Length; ++i) {
                var tiListener = _teamInfoListeners[i];
                if (tiListener == null) {
                    continue;
                }

                tiListener.onChangeBonusPoint(team, point);
            }
        }
    }

    /// <summary>
    /// Same fan-out pattern as TeamInfoListenerMultiple, for per-player crystal counts; init builds
    /// one instance and shares it with every MemberInfo of every team.
    /// </summary>
    private class MemberInfoListenerMultiple : IMemberInfoListener {
        private IMemberInfoListener[] _memberInfoListeners;

        public MemberInfoListenerMultiple(IMemberInfoListenerBase[] memberInfoListeners) {
            if (memberInfoListeners == null) {
                return;
            }

            var length = memberInfoListeners.Length;
            _memberInfoListeners = new IMemberInfoListener[length];

            for (var i = 0; i < length; ++i) {
                _memberInfoListeners[i] = memberInfoListeners[i] as IMemberInfoListener;
            }
        }

        public void onChangeCrystalCount(int playerIndex, int crystalCount) {
            if (_memberInfoListeners == null) {
                return;
            }

            for (var i = 0; i < _memberInfoListeners.Length; ++i) {
                var miListener = _memberInfoListeners[i];
                if (miListener == null) {
                    continue;
                }

                miListener.onChangeCrystalCount(playerIndex, crystalCount);
            }
        }
    };

    /// <summary>
    /// Same fan-out pattern, for the round's crystal target that startBattle reports.
    /// </summary>
    private class RuleInfoListenerMultiple : IRuleInfoListener {
        private IRuleInfoListener[] _ruleInfoListeners;

        public RuleInfoListenerMultiple(IRuleInfoListenerBase[] ruleInfoListeners) {
            if (ruleInfoListeners == null) {
                return;
            }

            var length = ruleInfoListeners.Length;
            _ruleInfoListeners = new IRuleInfoListener[length];

            for (var i = 0; i < length; ++i) {
                _ruleInfoListeners[i] = ruleInfoListeners[i] as IRuleInfoListener;
            }
        }

        public void onChangeCrystalToCollectCount(int crystalToCollectCount) {
            if (_ruleInfoListeners == null) {
                return;
            }

            for (var i = 0; i < _ruleInfoListeners.Length; ++i) {
                var ruleInfoListener = _ruleInfoListeners[i];
                if (ruleInfoListener == null) {
                    continue;
                }

                ruleInfoListener.onChangeCrystalToCollectCount(crystalToCollectCount);
            }
        }
    };

    /// <summary>
    /// Score and MVP state for one team. Crystal count, other-team deaths and bonus are per-round
    /// and reset by startBattle, while _totalPointPrevRound carries earlier rounds so
    /// calcTotalPoint grows across sets.
    /// </summary>
    private class TeamInfo {
        /// <summary>
        /// Orders members by descending score crystalCount * 10 + (8 - playerIndex). With
        /// playerIndex in 0..5 the tie part is 3..8, below one crystal's 10, so crystals decide and
        /// a lower player index breaks ties. Example: player 0 with 3 crystals scores 38 and sorts
        /// ahead of player 2 with 3 crystals (36), while player 5 with 4 crystals (43) beats both.
        /// </summary>
        private class MemberInfoComparer : IComparer<MemberInfoCompParam> {
            private const int CRYSTAL_RATE = 10;


            public int Compare(MemberInfoCompParam lhs, MemberInfoCompParam rhs) {
                var lhsInfo = calc(lhs);
                var rhsInfo = calc(rhs);

                // rhs minus lhs yields descending order, so the higher score sorts first.
                return rhsInfo - lhsInfo;
            }
            private int calc(MemberInfoCompParam param) {
                return param.crystalCount * CRYSTAL_RATE + (8 - param.playerIndex); 
            }
        }

        /// <summary>
        /// Per-crystal and per-other-team-death rates from the rule data; both stay zero until init
        /// copies them.
        /// </summary>
        private struct PointRate {
            public int pointPerCrystal;
            public int pointPerDeadOtherTeamPlayer;


            public static PointRate create() {
                var ret = new PointRate();
                ret.reset();
                return ret;
            }
            public void reset() {
                pointPerCrystal = 0;
                pointPerDeadOtherTeamPlayer = 0;
            }
        }

        /// <summary>
        /// Sort-only snapshot of a member, so _memberInfos keeps its member-index order while
        /// contribution order is computed.
        /// </summary>
        private struct MemberInfoCompParam {
            public int playerIndex;
            public int crystalCount;
        }


        private ITeamInfoListener _tiListener;
        private MemberInfo[] _memberInfos;
        /// <summary>
        /// Maps a player index (0..5, array size 6) to its slot in _memberInfos, or -1 for players
        /// not on this team.
        /// </summary>
        private int[] _memberIndexByPlayerIndex;

        /// <summary>
        /// Holds the team type's integer value, not the compacted slot in the outer _teamInfos;
        /// calcPlayerStartPointIndex uses it for side rotation.
        /// </summary>
        private int _teamIndex = -1;
        private MoveSceneParam.GPTeamParam.TEAM_TYPE _team = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
        private PointRate _pointRate = PointRate.create();

        /// <summary>
        /// A member needs at least this many current-round crystals to be MVP.
        /// </summary>
        private int _mvpCrystalCountMin;
        /// <summary>
        /// Member slot of the current MVP, -1 when none; setMvpMember compares against it to decide
        /// whether to notify.
        /// </summary>
        private int _mvpMemberIndex = -1;

        /// <summary>
        /// Team total frozen at the start of each round; calcTotalPoint adds this round's counters
        /// to it.
        /// </summary>
        private int _totalPointPrevRound;
        /// <summary>
        /// Sum of all members' current-round crystals, recounted from the members on every crystal
        /// change.
        /// </summary>
        private int _crystalCount;

        /// <summary>
        /// Deaths of players on other teams this round, each worth pointPerDeadOtherTeamPlayer.
        /// </summary>
        private int _otherTeamPlayerDeadCount;

        private int _bonusPoint;

        private MemberInfoComparer _memberInfoComparer = new MemberInfoComparer();
        /// <summary>
        /// Reused sort buffer, one entry per member, so no array is allocated per sort.
        /// </summary>
        private MemberInfoCompParam[] _memberInfoCompParams;


        public TeamInfo() {

        }

        public int teamIndex {
            get {
                return _teamIndex;
            }
        }
        public MoveSceneParam.GPTeamParam.TEAM_TYPE team {
            get {
                return _team;
            }
        }
        public int crystalCount {
            get {
                return _crystalCount;
            }
        }

        /// <summary>
        /// Does nothing when ruleInfo is null, leaving the rates at zero and the lookup table null,
        /// so later member lookups return null. A null playerIndices leaves the team with no
        /// members. Each player index must lie in 0..5 because it indexes the size-6 table
        /// directly, and a duplicate index keeps the last slot written.
        /// </summary>
        public void init(int teamIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, int[] playerIndices, GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData ruleInfo, ITeamInfoListener tiListener, IMemberInfoListener miListener) {
            if (ruleInfo == null) {
                return;
            }

            _teamIndex = teamIndex;
            _team = team;

            _pointRate = new PointRate() {
                pointPerCrystal = ruleInfo.pointPerCrystal,
                pointPerDeadOtherTeamPlayer = ruleInfo.pointPerDeadOtherTeamPlayer
            };
            _mvpCrystalCountMin = ruleInfo.mvpCrystalCountMin;

            _tiListener = tiListener;

            _memberIndexByPlayerIndex = new int[6];
            for (var i = 0; i < _memberIndexByPlayerIndex.Length; ++i) {
                _memberIndexByPlayerIndex[i] = -1;
            }

            if (playerIndices == null) {
                return;
            }

            var memberCount = playerIndices.Length;

            _memberInfos = new MemberInfo[memberCount];
            _memberInfoCompParams = new MemberInfoCompParam[memberCount];

            for (var i = 0; i < memberCount; ++i) {
                var playerIndex = playerIndices[i];

                var member = new MemberInfo();
                member.init(i, playerIndex, miListener);
                _memberInfos[i] = member;

                _memberIndexByPlayerIndex[playerIndex] = i;
            }
        }

        /// <summary>
        /// Order matters: the total is snapshotted before the round counters are zeroed, or the
        /// finished round's points would be lost. Example: 40 carried + 5 crystals at 10 + 2 deaths
        /// at 5 + 0 bonus = 100 becomes the new carry. Each reset step notifies a total, so the
        /// final setBonusPoint(0, true) delivers the settled value.
        /// </summary>
        public void startBattle() {
            _totalPointPrevRound = calcTotalPoint();
            setCrystalCount(0);
            // Forced notification, so listeners hear the cleared MVP state at round start even if
            // no MVP was set.
            setMvpMember(-1, -1, false, true);

            setOtherTeamPlayerDeadCount(0);

            setBonusPoint(0, true);

            if (_memberInfos != null) {
                for (var i = 0; i < _memberInfos.Length; ++i) {
                    var member = _memberInfos[i];
                    if (member == null) {
                        continue;
                    }

                    member.startBattle();
                }
            }
        }
        /// <summary>
        /// Unlike startBattle, this discards the carried total instead of snapshotting it, and
        /// MemberInfo.resetToRematch also clears death counts.
        /// </summary>
        public void resetToRematch() {
            _totalPointPrevRound = 0;
            setCrystalCount(0);

            setOtherTeamPlayerDeadCount(0);

            setBonusPoint(0, true);

            if (_memberInfos != null) {
                for (var i = 0; i < _memberInfos.Length; ++i) {
                    var member = _memberInfos[i];
                    if (member == null) {
                        continue;
                    }

                    member.resetToRematch();
                }
            }
        }
        /// <summary>
        /// Applies a crystal delta (+1 on pickup, -1 on drop) to the member, then recomputes the
        /// team crystal total and the MVP. Unknown player indices are ignored. A non-null member
        /// implies _memberInfos is set, which the loop below relies on.
        /// </summary>
        public void addCrystalCount(int playerIndex, int crystalCount) {
            var memberInfo = getMemberInfoByPlayerIndex(playerIndex);
            if (memberInfo == null) {
                return;
            }
            memberInfo.addCrystalCount(crystalCount);

            // 更新前のMVP取得
            var mvpCrystalCount = 0;
            var mvpPlayerIndex = -1;
            if (_mvpMemberIndex != -1) {
                var mvpMemberInfo = getMemberInfo(_mvpMemberIndex);
                if (mvpMemberInfo != null) {
                    mvpCrystalCount = mvpMemberInfo.crystalCount;
                    mvpPlayerIndex = mvpMemberInfo.playerIndex;
                }
            }

            // 更新前のMVPが有効かどうか
            var isMvpPrev = (mvpCrystalCount >= _mvpCrystalCountMin);
            // A previous MVP whose count fell below the minimum is dropped, so its indices become
            // -1 and the loop must find a successor from scratch.
            var mvpPlayerIndexPrev = (isMvpPrev) ? mvpPlayerIndex : -1;
            var mvpMemberIndexPrev = (isMvpPrev) ? _mvpMemberIndex : -1;

            // MVP更新
            var isMvp = isMvpPrev;
            var mvpPlayerIndexCurrent = mvpPlayerIndexPrev;
            var mvpMemberIndexCurrent = mvpMemberIndexPrev;
            var totalCrystalCount = 0;
            // mvpCrystalCount still holds the incumbent's updated count, so a challenger must
            // strictly exceed it. Example with minimum 2: MVP A has 3 and B rises to 3, so A
            // stays; when B reaches 4, B takes over. Because the bar rises as the loop goes, the
            // highest count wins, and among equal challengers the lowest member index wins.
            for (var i = 0; i < _memberInfos.Length; ++i) {
                var member = _memberInfos[i];
                if (member == null) {
                    continue;
                }

                var memberCrystalCount = member.crystalCount;

                totalCrystalCount += memberCrystalCount;

                if (memberCrystalCount < _mvpCrystalCountMin) {
                    continue;
                }

                if (memberCrystalCount <= mvpCrystalCount) {
                    continue;
                }

                isMvp = true;
                mvpPlayerIndexCurrent = member.playerIndex;
                mvpMemberIndexCurrent = member.memberIndex;
                mvpCrystalCount = member.crystalCount;
            }
            setCrystalCount(totalCrystalCount);
            // Notifies only when the MVP slot changes. An MVP who loses status with no successor
            // is reported as slot -1 with isMvp false.
            setMvpMember(mvpPlayerIndexCurrent, mvpMemberIndexCurrent, isMvp, false);
        }
        /// <summary>
        /// Only the member's death tally changes; team points are unaffected and no listener is
        /// told.
        /// </summary>
        public void addDeathCount(int playerIndex, int deathCount) {
            var memberInfo = getMemberInfoByPlayerIndex(playerIndex);
            if (memberInfo == null) {
                return;
            }
            memberInfo.addDeathCount(deathCount);
        }

        /// <summary>
        /// Called once per death on another team; the setter pushes the new total point.
        /// </summary>
        public void addOtherTeamPlayerDeadCount(int otherTeamPlayerDeadCount) {
            setOtherTeamPlayerDeadCount(_otherTeamPlayerDeadCount + otherTeamPlayerDeadCount);
        }

        /// <summary>
        /// Only announces the bonus; addBonusPoint adds the points separately.
        /// </summary>
        public void onBonus(BONUS_TYPE bonusType, int bonusPoint) {
            if (_tiListener == null) {
                return;
            }

            _tiListener.onBonus(_team, bonusType, bonusPoint);
        }
        /// <summary>
        /// Passes false, so only onChangeBonusPoint fires and no total-point notification follows
        /// from this call.
        /// </summary>
        public void addBonusPoint(int bonusPoint) {
            setBonusPoint(_bonusPoint + bonusPoint, false);
        }

        /// <summary>
        /// Fills outPlayerIndices with player indices ordered by this round's crystals (see
        /// MemberInfoComparer). Slots beyond the member count stay -1, and a shorter array receives
        /// only the top entries.
        /// </summary>
        public void getPlayerIndicesSortByContribution(ref int[] outPlayerIndices) {
            if (outPlayerIndices == null) {
                return;
            }

            for (var i = 0; i < outPlayerIndices.Length; ++i) {
                outPlayerIndices[i] = -1;
            }

            if (_memberInfos == null || _memberInfoCompParams == null || _memberInfoComparer == null) {
                return;
            }

            for (var i = 0; i < _memberInfos.Length && i < _memberInfoCompParams.Length; ++i) {
                var memberInfo = _memberInfos[i];
                if (memberInfo == null) {
                    continue;
                }

                _memberInfoCompParams[i] = new MemberInfoCompParam() {
                    playerIndex = memberInfo.playerIndex,
                    crystalCount = memberInfo.crystalCount
                };
            }

            Array.Sort(_memberInfoCompParams, _memberInfoComparer);

            for (var i = 0; i < _memberInfoCompParams.Length && i < outPlayerIndices.Length; ++i) {
                outPlayerIndices[i] = _memberInfoCompParams[i].playerIndex;
            }
        }

        /// <summary>
        /// Example: carry 100, 3 crystals at 10, 1 other-team death at 5 and bonus 20 give 100 + 30
        /// + 5 + 20 = 155.
        /// </summary>
        public int calcTotalPoint() {
            return _totalPointPrevRound +
                _crystalCount * _pointRate.pointPerCrystal +
                _otherTeamPlayerDeadCount * _pointRate.pointPerDeadOtherTeamPlayer +
                _bonusPoint;
        }
        /// <summary>
        /// Sums deaths over all rounds since the last rematch, because MemberInfo clears deaths
        /// only there; getWinnerTeam uses this sum to break ties.
        /// </summary>
        public int calcMemberTotalDeathCount() {
            if (_memberInfos == null) {
                return 0;
            }

            var totalDeathCounts = 0;
            for (var i = 0; i < _memberInfos.Length; ++i) {
                var memberInfo = _memberInfos[i];
                if (memberInfo == null) {
                    continue;
                }

                totalDeathCounts += memberInfo.totalDeathCount;
            }

            return totalDeathCounts;
        }

        /// <summary>
        /// Uses the member's crystals across all rounds times the per-crystal rate; other-team
        /// deaths and bonus count only toward the team.
        /// </summary>
        public int calcMemberPoint(int memberIndex) {
            var memberInfo = getMemberInfo(memberIndex);
            if (memberInfo == null) {
                return 0;
            }

            return memberInfo.calcTotalCrystalCount() * _pointRate.pointPerCrystal;
        }

        public MemberInfo getMemberInfo(int memberIndex) {
            if (_memberInfos == null || !_memberInfos.isValidIndex(memberIndex)) {
                return null;
            }
            return _memberInfos[memberIndex];
        }

        /// <summary>
        /// Two-step lookup from player index to member slot, then from slot to MemberInfo; players
        /// of other teams map to -1 and yield null.
        /// </summary>
        public MemberInfo getMemberInfoByPlayerIndex(int playerIndex) {
            if (_memberIndexByPlayerIndex == null || !_memberIndexByPlayerIndex.isValidIndex(playerIndex)) {
                return null;
            }

            var memberIndex = _memberIndexByPlayerIndex[playerIndex];
            return getMemberInfo(memberIndex);
        }

        /// <summary>
        /// Every team crystal change also pushes the total point, since crystals feed
        /// calcTotalPoint.
        /// </summary>
        private void setCrystalCount(int crystalCount) {
            _crystalCount = crystalCount;

            if (_tiListener == null) {
                return;
            }

            _tiListener.onChangeCrystalCount(_team, _crystalCount);
            _tiListener.onChangeTotalPoint(_team, calcTotalPoint());
        }
        /// <summary>
        /// beSureToNotifyMvp overrides the change check. Only the member slot is stored; the player
        /// index and isMvp go to the listener but are not kept.
        /// </summary>
        private void setMvpMember(int mvpPlayerIndex, int mvpMemberIndex, bool isMvp, bool beSureToNotifyMvp) {
            var isChange = (_mvpMemberIndex != mvpMemberIndex);
            _mvpMemberIndex = mvpMemberIndex;

            if (_tiListener == null || (!beSureToNotifyMvp && !isChange)) {
                return;
            }
            _tiListener.onChangeMvp(_team, _mvpMemberIndex, mvpPlayerIndex, isMvp);
        }
        private void setOtherTeamPlayerDeadCount(int otherTeamPlayerDeadCount) {
            _otherTeamPlayerDeadCount = otherTeamPlayerDeadCount;

            if (_tiListener == null) {
                return;
            }

            _tiListener.onChangeTotalPoint(_team, calcTotalPoint());
        }
        private void setBonusPoint(int bonusPoint, bool needNotifyTotalPoint) {
            _bonusPoint = bonusPoint;

            if (_tiListener == null) {
                return;
            }

            _tiListener.onChangeBonusPoint(_team, _bonusPoint);
            if (needNotifyTotalPoint) {
                _tiListener.onChangeTotalPoint(_team, calcTotalPoint());
            }
        }
    }

    /// <summary>
    /// Per-player crystal and death tallies. Crystals are split into this round and earlier rounds,
    /// while deaths build up in one field until rematch.
    /// </summary>
    private class MemberInfo {
        private IMemberInfoListener _miListener;

        private int _memberIndex = -1;
        private int _playerIndex = -1;

        /// <summary>
        /// Crystals from finished rounds, folded in by startBattle.
        /// </summary>
        private int _totalCrystalCountPrevRound;
        private int _totalDeathCount;
        /// <summary>
        /// This round's crystals; this is the count reported to listeners, and the one that decides
        /// MVP and contribution order.
        /// </summary>
        private int _crystalCount;

        public MemberInfo() {

        }


        public int memberIndex {
            get {
                return _memberIndex;
            }
        }
        public int playerIndex {
            get {
                return _playerIndex;
            }
        }
        public int totalDeathCount {
            get {
                return _totalDeathCount;
            }
        }
        public int crystalCount {
            get {
                return _crystalCount;
            }
        }

        public void init(int memberIndex, int playerIndex, IMemberInfoListener miListener) {
            _memberIndex = memberIndex;
            _playerIndex = playerIndex;

            _miListener = miListener;
        }

        /// <summary>
        /// Folds this round's crystals into the carried total before zeroing, as
        /// TeamInfo.startBattle does for points. Example: 2 carried + 3 this round leave 5 carried
        /// and 0 current.
        /// </summary>
        public void startBattle() {
            _totalCrystalCountPrevRound = calcTotalCrystalCount();
            setCrystalCount(0);
        }
        public void resetToRematch() {
            _totalCrystalCountPrevRound = 0;
            _totalDeathCount = 0;
            setCrystalCount(0);
        }
        public void addCrystalCount(int crystalCount) {
            setCrystalCount(_crystalCount + crystalCount);
        }
        public void addDeathCount(int deathCount) {
            _totalDeathCount += deathCount;
        }

        public int calcTotalCrystalCount() {
            return _totalCrystalCountPrevRound + _crystalCount;
        }

        /// <summary>
        /// Each change reports the current-round count, not the carried total.
        /// </summary>
        private void setCrystalCount(int crystalCount) {
            _crystalCount = crystalCount;

            if (_miListener == null) {
                return;
            }

            _miListener.onChangeCrystalCount(_playerIndex, _crystalCount);
        }
    }

    /// <summary>
    /// Arguments to init, which does nothing unless playerTeamTypes and ruleInfo are non-null. The
    /// listener arrays may hold any base listener; entries that do not implement the crystal
    /// interfaces are skipped.
    /// </summary>
    public struct InitInfo {
        public MoveSceneParam.GPTeamParam.TEAM_TYPE[] playerTeamTypes;
        public IMemberInfoListenerBase[] miListeners;
        public ITeamInfoListenerBase[] tiListeners;
        public IRuleInfoListenerBase[] riListeners;
        public ItemController itemCtrl;
        public int setCount;
        public GPBattleRuleCrystalInfoDataTable.GPBattleRuleCrystalInfoData ruleInfo;
    }


    private IRuleInfoListener _riListener;
    private ItemController _item;
    /// <summary>
    /// Added once per round to the first team that collects every crystal.
    /// </summary>
    private int _perfectBonusPoint;
    /// <summary>
    /// When set, equal totals are settled by fewer team deaths instead of being a draw.
    /// </summary>
    private bool _isIncludeDeadCountInSettlementWhenDraw;

    /// <summary>
    /// Number of sets after which judgeMatch settles the match.
    /// </summary>
    private int _setCount;
    private TeamInfo[] _teamInfos;
    /// <summary>
    /// Maps a team type value (0 or 1) to its slot in _teamInfos, or -1 when no player has that
    /// type.
    /// </summary>
    private int[] _teamInfoIndexByTeamTypes;

    /// <summary>
    /// Incremented by each startBattle, so it is 1 during the first round; resetToRematch sets it
    /// back to 0.
    /// </summary>
    private int _curSetCount;

    /// <summary>
    /// Crystals on the field at round start; a team reaching this count within one round earns the
    /// perfect bonus.
    /// </summary>
    private int _crystalToCollectCount;


    public GPRuleCrystal() {

    }


    public override int currentSetCount {
        get {
            return _curSetCount;
        }
    }

    /// <summary>
    /// Returns early, leaving all state unset, when the player team types or the rule data are
    /// missing. The raised team-type bits size _teamInfos, and only types 0 and 1 get a TeamInfo,
    /// stored in rising type order. Example: types [1, 1, 1] raise only bit 1, so _teamInfos holds
    /// team 1 in slot 0 and the map is [-1, 0].
    /// </summary>
    public void init(InitInfo initInfo) {
        var playerTeamTypes = initInfo.playerTeamTypes;
        if (playerTeamTypes == null) {
            return;
        }

        var ruleInfo = initInfo.ruleInfo;
        if (ruleInfo == null) {
            return;
        }

        var playerTeamTypesBit = new Bit32();
        for (var i = 0; i < playerTeamTypes.Length; ++i) {
            playerTeamTypesBit.up((int)playerTeamTypes[i]);
        }

        var tiListener = new TeamInfoListenerMultiple(initInfo.tiListeners);
        var miListener = new MemberInfoListenerMultiple(initInfo.miListeners);
        var riListener = new RuleInfoListenerMultiple(initInfo.riListeners);

        _teamInfos = new TeamInfo[playerTeamTypesBit.count];
        _teamInfoIndexByTeamTypes = new int[2];

        var teamInfoCount = 0;
        for (var i = 0; i < _teamInfoIndexByTeamTypes.Length; ++i) {
            _teamInfoIndexByTeamTypes[i] = -1;
            if (!playerTeamTypesBit.isUp(i)) {
                continue;
            }

            var team = (MoveSceneParam.GPTeamParam.TEAM_TYPE)i;

            var teamInfo = new TeamInfo();
            // TeamInfo receives i, the team type value, as its team index, and all teams share the
            // same listener fan-outs.
            teamInfo.init(i, team, createPlayerIndices(team, playerTeamTypes), ruleInfo, tiListener, miListener);
            _teamInfos[teamInfoCount] = teamInfo;
            _teamInfoIndexByTeamTypes[i] = teamInfoCount;
            ++teamInfoCount;
        }

        _item = initInfo.itemCtrl;

        _perfectBonusPoint = ruleInfo.perfectBonusPoint;
        _isIncludeDeadCountInSettlementWhenDraw = ruleInfo.isIncludeDeadCountInSettlementWhenDraw;

        _setCount = initInfo.setCount;

        _riListener = riListener;
    }

    /// <summary>
    /// Falls back to a default start point when the list is null or the player's computed slot is
    /// -1 or out of range.
    /// </summary>
    public override RuntimeMapData.PlayerStartPointData getPlayerStartPoint(RuntimeMapData.PlayerStartPointData[] startPoints, int playerIndex) {
        if (startPoints == null) {
            return new RuntimeMapData.PlayerStartPointData();
        }

        var startPointIndex = calcPlayerStartPointIndex(playerIndex);

        if (startPointIndex == -1 || !startPoints.isValidIndex(startPointIndex)) {
            return new RuntimeMapData.PlayerStartPointData();
        }

        return startPoints[startPointIndex];
    }

    public override bool isResurrectablePlayer(int playerIndex) {
        return true;
    }

    /// <summary>
    /// Teams snapshot their totals first, then the crystal target is recounted and the set counter
    /// advances. With no item controller the target stays 0.
    /// </summary>
    public override void startBattle() {
        if (_teamInfos != null) {
            for (var i = 0; i < _teamInfos.Length; ++i) {
                var teamInfo = _teamInfos[i];
                if (teamInfo == null) {
                    continue;
                }

                teamInfo.startBattle();
            }
        }

        _crystalToCollectCount = 0;
        if (_item != null) {
            _crystalToCollectCount = _item.countItemsByItemType(ItemTypedef.TYPE.CRYSTAL);
        }

        if (_riListener != null) {
            _riListener.onChangeCrystalToCollectCount(_crystalToCollectCount);
        }

        // Advancing after the reset makes the first round set 1; calcPlayerStartPointIndex reads
        // this value for its side rotation.
        ++_curSetCount;
    }
    public override void endBattle() {

    }

    /// <summary>
    /// Gives the perfect bonus to at most one team: the first in _teamInfos whose round crystals
    /// reach the target. It then names the leader with getWinnerTeam, so the bonus already counts.
    /// Returns whether a perfect happened, and drops the settlement cause. With a target of 0, the
    /// first team qualifies even with no crystals.
    /// </summary>
    public override bool judgeBattle(out MoveSceneParam.GPTeamParam.TEAM_TYPE winnerTeamType, out MoveSceneParam.GPTeamParam.TEAM_TYPE perfectTeamType) {
        winnerTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
        perfectTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;

        if (_teamInfos == null) {
            return false;
        }

        var isPerfectWin = false;

        for (var i = 0; i < _teamInfos.Length; ++i) {
            var teamInfo = _teamInfos[i];
            if (teamInfo == null || teamInfo.crystalCount < _crystalToCollectCount) {
                continue;
            }

            // The bonus is announced before it is added; addBonusPoint then reports the new bonus
            // point but not a new total.
            teamInfo.onBonus(BONUS_TYPE.PERFECT, _perfectBonusPoint);
            teamInfo.addBonusPoint(_perfectBonusPoint);
            perfectTeamType = teamInfo.team;
            isPerfectWin = true;
            break;
        }

        var tmpCauseOfSettlement = CAUSE_OF_SETTLEMENT.INVALID;
        getWinnerTeam(out winnerTeamType, out tmpCauseOfSettlement);

        return isPerfectWin;
    }
    /// <summary>
    /// Returns false until _curSetCount reaches _setCount. After that it settles on running totals,
    /// which already include earlier rounds through the carried points.
    /// </summary>
    public override bool judgeMatch(out MoveSceneParam.GPTeamParam.TEAM_TYPE winnerTeamType, out CAUSE_OF_SETTLEMENT causeOfSettlement) {
        winnerTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
        causeOfSettlement = CAUSE_OF_SETTLEMENT.INVALID;

        if (_teamInfos == null || _curSetCount < _setCount) {
            return false;
        }

        getWinnerTeam(out winnerTeamType, out causeOfSettlement);

        return true;
    }

    /// <summary>
    /// An unknown team type leaves outPlayerIndices untouched rather than filled with -1.
    /// </summary>
    public override void getPlayerIndicesSortByContribution(MoveSceneParam.GPTeamParam.TEAM_TYPE team, ref int[] outPlayerIndices) {
        var teamInfo = getTeamInfoByTeamType(team);
        if (teamInfo == null) {
            return;
        }

        teamInfo.getPlayerIndicesSortByContribution(ref outPlayerIndices);
    }

    /// <summary>
    /// A team type with no TeamInfo reads as 0 points.
    /// </summary>
    public override int getTeamPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
        var teamInfo = getTeamInfoByTeamType(team);
        if (teamInfo == null) {
            return 0;
        }

        return teamInfo.calcTotalPoint();
    }
    public override int getTeamMemberTotalDeathCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
        var teamInfo = getTeamInfoByTeamType(team);
        if (teamInfo == null) {
            return 0;
        }

        return teamInfo.calcMemberTotalDeathCount();
    }
    public override int getMemberPoint(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex) {
        var teamInfo = getTeamInfoByTeamType(team);
        if (teamInfo == null) {
            return 0;
        }

        return teamInfo.calcMemberPoint(memberIndex);
    }
    /// <summary>
    /// Deaths count across all rounds since the last rematch.
    /// </summary>
    public override int getMemberDeathCount(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int memberIndex) {
        var teamInfo = getTeamInfoByTeamType(team);
        if (teamInfo == null) {
            return 0;
        }

        var memberInfo = teamInfo.getMemberInfo(memberIndex);
        if (memberInfo == null) {
            return 0;
        }

        return memberInfo.totalDeathCount;
    }

    /// <summary>
    /// The set counter is cleared even when no teams exist.
    /// </summary>
    public override void resetToRematch() {
        _curSetCount = 0;

        if (_teamInfos == null) {
            return;
        }

        for (var i = 0; i < _teamInfos.Length; ++i) {
            var teamInfo = _teamInfos[i];
            if (teamInfo == null) {
                continue;
            }

            teamInfo.resetToRematch();
        }
    }


    #region IPlayerActionListener methods
    public void onStartPlayer(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
    }

    /// <summary>
    /// Only crystal pickups count, each as +1 for the collecting player; isPosi is not used.
    /// </summary>
    public void onGetItem(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, ItemTypedef.TYPE itemType, bool isPosi) {
        if (itemType != ItemTypedef.TYPE.CRYSTAL) {
            return;
        }

        var teamInfo = getTeamInfoByTeamType(team);
        if (teamInfo == null) {
            return;
        }

        teamInfo.addCrystalCount(playerIndex, 1);
    }
    /// <summary>
    /// A crystal drop subtracts one, which lowers the team total and can move the MVP.
    /// </summary>
    public void onDropItem(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, ItemTypedef.TYPE itemType) {
        if (itemType != ItemTypedef.TYPE.CRYSTAL) {
            return;
        }

        var teamInfo = getTeamInfoByTeamType(team);
        if (teamInfo == null) {
            return;
        }

        teamInfo.addCrystalCount(playerIndex, -1);
    }

    public void onPutBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
    }
    public void onPutSpecialBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
    }
    public void onFailedToInvokeSpecialSkill(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
    }
    public void onKickBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
    }
    public void onPunchBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
    }
    public void onLiftBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
    }
    public void onThrowBomb(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
    }
    public void onHitFire(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, int fireInvokerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE fireInvokerTeam) {
    }
    /// <summary>
    /// A single death updates every team. The victim's team records the death against that player,
    /// and each other team gains one other-team death plus its points. Example: a team 0 player
    /// dies, so team 0's death tally rises and team 1's total grows by pointPerDeadOtherTeamPlayer.
    /// </summary>
    public void onPreDyingPlayer(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, Player.COD cause, int killerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE killerTeam, IntVector3 deadPointIndex) {
        for (var i = 0; i < _teamInfos.Length; ++i) {
            var teamInfo = _teamInfos[i];
            if (teamInfo == null) {
                continue;
            }
            if (teamInfo.team == team) {
                teamInfo.addDeathCount(playerIndex, 1); 
            }
            else {
                teamInfo.addOtherTeamPlayerDeadCount(1);
            }
        }
    }
    public void onDeadPlayer(int playerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team, Player.COD cause, int killerIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE killerTeam, IntVector3 deadPointIndex) {
    }
    #endregion
    
    /// <summary>
    /// Two-step lookup from team type to slot to TeamInfo; types outside the map, or types without
    /// players, return null.
    /// </summary>
    private TeamInfo getTeamInfoByTeamType(MoveSceneParam.GPTeamParam.TEAM_TYPE team) {
        var teamType = (int)team;
        if (_teamInfoIndexByTeamTypes == null || !_teamInfoIndexByTeamTypes.isValidIndex(teamType)) {
            return null;
        }

        var teamInfoIndex = _teamInfoIndexByTeamTypes[teamType];
        if (teamInfoIndex == -1 || !_teamInfos.isValidIndex(teamInfoIndex)) {
            return null;
        }
        return _teamInfos[teamInfoIndex];
    }
    /// <summary>
    /// Works from six start points, three per side. The side is (teamIndex + _curSetCount - 1) % 2
    /// and the slot is side * 3 + memberIndex, so teams swap sides each set. Example: in set 1,
    /// team 0 member 2 gets 0 * 3 + 2 = 2 and team 1 member 2 gets 5; in set 2 they get 5 and 2.
    /// </summary>
    private int calcPlayerStartPointIndex(int playerIndex) {
        if (_teamInfos == null) {
            return -1;
        }

        for (var i = 0; i < _teamInfos.Length; ++i) {
            var teamInfo = _teamInfos[i];
            if (teamInfo == null) {
                continue;
            }

            var memberInfo = teamInfo.getMemberInfoByPlayerIndex(playerIndex);
            if (memberInfo == null) {
                continue;
            }

            var teamIndex = teamInfo.teamIndex;
            var memberIndex = memberInfo.memberIndex;

            // C# keeps the sign of the dividend, so with _curSetCount 0 team 0 gets side -1, a
            // negative slot for members 0 to 2.
            var rotateValue = (teamIndex + _curSetCount - 1) % 2;
            return rotateValue * 3 + memberIndex;
        }

        return -1;
    }
    /// <summary>
    /// Scans teams in slot order and keeps the best total. A higher total takes the lead with cause
    /// TOTAL_POINT. An equal total is a draw (INVALID team and cause) unless death tie-breaking is
    /// on; then the cause becomes DEATH_COUNT, fewer deaths win, and equal deaths stay a draw.
    /// Example: A with 10 points and 3 deaths against B with 10 points and 2 deaths gives B by
    /// DEATH_COUNT; if B had 3 deaths it would be a draw, and with tie-breaking off both cases are
    /// draws.
    /// </summary>
    private void getWinnerTeam(out MoveSceneParam.GPTeamParam.TEAM_TYPE winnerTeamType, out CAUSE_OF_SETTLEMENT causeOfSettlement) {
        winnerTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
        causeOfSettlement = CAUSE_OF_SETTLEMENT.INVALID;

        var currentTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
        var currentCause = CAUSE_OF_SETTLEMENT.INVALID;

        // These sentinels make the first non-null team take the lead through the greater-than
        // branch.
        var currentTeamTotalPoint = int.MinValue;
        var currentMenberTotalDeathCount = int.MaxValue;

        for (var i = 0; i < _teamInfos.Length; ++i) {
            var teamInfo = _teamInfos[i];
            if (teamInfo == null) {
                continue;
            }

            var currentTotalPoint = teamInfo.calcTotalPoint();
            var currentMemberTotalDeathCount = teamInfo.calcMemberTotalDeathCount();
            if (currentTotalPoint == currentTeamTotalPoint) {
                if (_isIncludeDeadCountInSettlementWhenDraw) {
                    currentCause = CAUSE_OF_SETTLEMENT.DEATH_COUNT;

                    // If the challenger has more deaths, the leader stays, but the cause still
                    // becomes DEATH_COUNT.
                    if (currentMemberTotalDeathCount == currentMenberTotalDeathCount) {
                        currentTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
                    }
                    else if (currentMemberTotalDeathCount < currentMenberTotalDeathCount) {
                        currentTeamType = teamInfo.team;
                        currentMenberTotalDeathCount = currentMemberTotalDeathCount;
                    }
                }
                else {
                    currentTeamType = MoveSceneParam.GPTeamParam.TEAM_TYPE.INVALID;
                    currentCause = CAUSE_OF_SETTLEMENT.INVALID;
                }
            }
            if (currentTotalPoint > currentTeamTotalPoint) {
                currentTeamType = teamInfo.team;
                currentTeamTotalPoint = currentTotalPoint;
                currentMenberTotalDeathCount = currentMemberTotalDeathCount;
                currentCause = CAUSE_OF_SETTLEMENT.TOTAL_POINT;
            }
        }

        winnerTeamType = currentTeamType;
        causeOfSettlement = currentCause;
    }
}
