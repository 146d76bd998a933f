/*
 * Drives a two-team emblem selection screen for up to six local players, tracking which
 * controllers have joined, which player operates each team's emblem selector, and which name slot
 * each player occupies. After init gives each selector this controller and its index, reset sizes
 * the visible slots, rebuilds join and leader state from the scene parameters and restores the
 * stored emblem IDs. A state machine registered in Awake then reads input in its exec handlers.
 * MAIN routes host and guest input to the selectors and handles joining, leaving and disconnects;
 * ALL_FIX waits for the host to confirm once every selector is fixed; DIALOG pauses input while a
 * sideways dialog is open. The arrays _leaderIndices, _isJoins and _memberInfos are shared by all
 * of these methods, and a leader value of HOST_PLAYER_INDEX means the host is driving that team's
 * panel. setEmblemInfo and close write the chosen emblems and per-slot control types back into the
 * scene parameters.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
public partial class GPEmblemSelectPanel : PanelButtonSelector, GPEmblemSelector.IEmblemController
{
    /**
    構造体
    */
    [Serializable]
    struct MemberInfo
    {
        /// <summary>
        /// Row object for this name slot; reset activates it only when the slot index is below half
        /// the player count.
        /// </summary>
        public GameObject rootObj;
        /// <summary>
        /// Text that setPlayerName fills with the player's default name in the current language's
        /// system font.
        /// </summary>
        public uGUITextCustom name;
        /// <summary>
        /// Player shown in this slot; setJoinState assigns it, changeLeader swaps it into slot 0,
        /// and setPlayerName searches for it to find the slot.
        /// </summary>
        public int playerIndex;
        /// <summary>
        /// Shown when the slot's player is treated as COM (not joined) and hidden when the player
        /// has joined.
        /// </summary>
        public GameObject waitingText;

        /// <summary>
        /// Plain field-by-field constructor; the inspector-serialized arrays are the usual source
        /// of these values.
        /// </summary>
        public MemberInfo( GameObject rootObj, uGUITextCustom name, int playerIndex, GameObject waitingText)
        {
            this.rootObj = rootObj;
            this.name = name;
            this.playerIndex = playerIndex;
            this.waitingText = waitingText;
        }
    }

    /// <summary>
    /// Name slots for one team, indexed by team index; slot 0 is the leader's slot and slots 1 and
    /// up hold the other members.
    /// </summary>
    [Serializable]
    struct MemberInfos
    {
        /// <summary>
        /// Being an array, this reference is shared by every copy of the struct, so writes through
        /// a copied MemberInfos reach the serialized data.
        /// </summary>
        public MemberInfo[] members;

        public MemberInfos(MemberInfo[] members)
        {
            this.members = members;
        }
    }

    /**
    enum
    */
    struct State
    {
        /// <summary>
        /// These fields act as enum values and hold the state ids that fsm.add returns in Awake.
        /// </summary>
        public int CLOSE;
        public int OPEN;
        public int MAIN;
        public int All_FIX;
        public int DIALOG;
    }
    /// <summary>
    /// Filled once in Awake; every setState call in this class relies on these ids.
    /// </summary>
    State STATE;

    /**
    定数
    */
    // プレイヤーinundex
    const int HOST_PLAYER_INDEX = 0;
    /// <summary>
    /// Marks a team with no leader in _leaderIndices; the host's own index is 0, so -1 cannot
    /// collide with a real player.
    /// </summary>
    const int INVALID_MEMBER_INDEX = -1;


    /**
    変数
    */
    [SerializeField]
    GPEmblemSelector[] _emblemSelectors = null;
    /// <summary>
    /// Source of inputInterval, the repeat delay for held left/right input in updateCursorInput.
    /// </summary>
    [SerializeField]
    CustomInputModule _inputModule = null;

    /// <summary>
    /// Indexed by team index (the position of a team in BattleDef.GP_TEAMS), not by raw team value.
    /// </summary>
    [SerializeField]
    MemberInfos[] _memberInfos = null;
    // UI
    GPOfflineReadyUI _ui = null;
    // 隊長情報（プレイヤーインデックス）
    int[] _leaderIndices = new int[2];
    // ゲーム参加
    bool[] _isJoins = new bool[6];
    // 入力タイマー
    float[] _inputTimers = new float[6];
    // ホストプレイヤーのチーム
    int _hostTeamIndex;
    // プレイヤー最大数
    int _maxPlayer = 6;


    /**ソース
    メソッド名は[動詞[名詞や形容詞]]を基本とする
    */
    /// 初期化
    public void init(GPOfflineReadyUI ui)
    {
        // 非null確認
        // エンブレムセレクター配列
        if (_emblemSelectors == null)
        {
            // With no selectors, _ui also stays unset, so every later UI callback in this class is
            // skipped.
            return;
        }
        // UI
        _ui = ui;

        // エンブレムセレクター分回す
        for (int i = 0; i < _emblemSelectors.Length; ++i)
        {
            // エンブレムセレクター
            GPEmblemSelector sel = _emblemSelectors[i];
            // 非null確認
            if (sel == null)
            {
                // A null entry is skipped, but the loop index still goes to the next selector, so
                // each selector's index stays equal to its array position.
                continue;
            }
            // 初期化
            sel.init(this, i);
        }
    }

    // リセット
    public void reset(int playerNum)
    {
        // プレイヤー最大数
        _maxPlayer = playerNum;

        // 非null確認
        // エンブレムセレクター配列
        if (_emblemSelectors == null)
        {
            // _maxPlayer is already updated here, so close and the input loops use the new count
            // even when nothing else is reset.
            return;
        }

        // 表示の非表示処理
        if (_memberInfos != null)
        {
            // ２で割るのは上下で分けて２段表示にしているため
            int halfPlayerNum = playerNum / 2;

            // Outer index is the team, inner index the slot within that team.
            for (int i = 0; i < _memberInfos.Length; ++i)
            {
                MemberInfos infos = _memberInfos[i];

                if (infos.members == null)
                {
                    continue;
                }

                for (int j = 0; j < infos.members.Length; ++j)
                {
                    if (infos.members[j].rootObj == null)
                    {
                        continue;
                    }
                    // Example: playerNum 6 shows slots 0 to 2 on each team; playerNum 5 shows only
                    // slots 0 and 1 because of integer division.
                    infos.members[j].rootObj.SetActive(j < halfPlayerNum);
                }
            }
        }

        // 参加状態の更新
        setJoinState(false);

        // ゲームのエンブレムパラメータ
        var param = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param;
        // Per-team saved emblem data, read here and written back by setEmblemInfo.
        var teamParams = param.gpTeamParams;

        // エンブレムセレクター分回す
        for (int i = 0; i < _emblemSelectors.Length; ++i)
        {
            // 非null確認
            // エンブレムセレクター
            if (_emblemSelectors[i] == null)
            {
                continue;
            }

            var sel = _emblemSelectors[i];
            // The leader flag depends on setJoinState having just rebuilt _leaderIndices, so that
            // call has to stay before this loop.
            sel.reset(i, _leaderIndices[i] != INVALID_MEMBER_INDEX);

            // Without a stored entry for this team, the selector keeps its state after reset.
            if (!teamParams.isValidIndex(i))
            {
                continue;
            }

            var emblemId = teamParams[i].emblemId;
            // Restores the previously chosen emblem so that reopening the panel shows the earlier
            // choice.
            sel.setSelectType(emblemId);
        }
    }

    // 閉じる
    public override void close()
    {
        // Declared outside the loops so that the second loop continues from the slot where the
        // first one stopped.
        int i = 0;

        // ゲーム設定
        // COMorPlayerを設定
        MoveSceneParam.CharacterParam[] charactorParams = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.characterParams;
        // Example: with _maxPlayer 4, slots 0 to 3 become PLAYER if joined or COM otherwise, and
        // slots 4 and 5 become NONE in the loop below.
        for (; i < 6 && i < _maxPlayer; ++i)
        {
            // プレイヤー
            if (_isJoins[i] != false)
            {
                // プレイヤーのコントロールタイプ
                charactorParams[i].controlType = BattleDef.CONTROL_TYPE.PLAYER;
                // Joined slots are marked as human-controlled and skip the COM assignment below.
                continue;
            }
            // COM
            // プレイヤーのコントロールタイプ
            charactorParams[i].controlType = BattleDef.CONTROL_TYPE.COM;
        }
        // プレイヤー最大数からはNONE
        for (; i < 6; ++i)
        {
            // Slots at or beyond the player count take part as neither players nor COM.
            charactorParams[i].controlType = BattleDef.CONTROL_TYPE.NONE;
        }

        // 閉じる
        base.close();
    }

    /// 参加状態のセット
    public void setJoinState(bool fromNextState)
    {
        // 隊長情報（プレイヤーインデックス）を初期化
        for (int i = 0; i < _leaderIndices.Length; ++i)
        {
            // The whole join and leader picture is rebuilt from scratch on each call, so no
            // earlier state carries over.
            _leaderIndices[i] = INVALID_MEMBER_INDEX;
        }

        // ゲーム参加を初期化
        for (int i = 0; i < _isJoins.Length; ++i)
        {
            // Every player starts as not joined; the loop below marks only connected PLAYER slots.
            _isJoins[i] = false;
        }

        // ゲーム設定
        // COMorPlayerを設定
        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        // 入力状態
        InputAdapter state = SingletonBaseWithGameObject<InputAdapter>.getInstance();

        // ゲーム設定の、マルチプレイ設定のプレイヤー数分回す
        for (int i = 0; i < _maxPlayer; ++i)
        {
            // コントロールタイプ
            BattleDef.CONTROL_TYPE controlType = gameSceneManager.param.characterParams[i].controlType;

            // プレイヤーパラメータが以下の条件を満たす場合は、ゲーム参加する
            // ・プレイヤーパラメータがPLAYERである
            // ・プレイヤーパラメータが有効である
            // ・ゲームに参加しているパッドである
            if (!gameSceneManager.param.multiplayParam.playerParams.isValidIndex(i) ||
                controlType != BattleDef.CONTROL_TYPE.PLAYER ||
                state.isConnected(i) == false)
            {
                // A player joins only with a valid multiplay entry, PLAYER control type and a
                // connected controller.
                continue;
            }

            // プレイヤーパラメータ
            int team = gameSceneManager.param.multiplayParam.playerParams[i].team;
            // 無効判定
            if (team < 0)
            {
                // A negative team means the player belongs to no team and stays unjoined.
                continue;
            }

            // 隊長情報（プレイヤーインデックス）を設定
            // ゲーム参加を設定
            _isJoins[i] = true;

            // 隊長情報に、既に自分のチームの隊長のプレイヤーインデックスがセットしている場合
            if (!_leaderIndices.isValidIndex(team) ||
                _leaderIndices[team] != INVALID_MEMBER_INDEX && _isJoins[_leaderIndices[team]] ||
                controlType == BattleDef.CONTROL_TYPE.COM)
            {
                // The raw team value indexes _leaderIndices here. A team whose recorded leader has
                // already joined keeps that leader, so the lowest joined player index on each team
                // becomes its leader.
                continue;
            }

            // 隊長情報にプレイヤーインデックスを設定
            _leaderIndices[team] = i;
            // プレイヤーの場合はホストプレイヤーのチームのインデックスを更新
            if (i == HOST_PLAYER_INDEX)
            {
                // _hostTeamIndex changes only when player 0 becomes a leader; otherwise it keeps
                // its previous value.
                _hostTeamIndex = team;
            }
        }

        // 次のステートからの場合は、ホストプレイヤーの隊長情報を解除する
        if (fromNextState && _leaderIndices.isValidIndex(_hostTeamIndex) && _leaderIndices[_hostTeamIndex] == HOST_PLAYER_INDEX)
        {
            // When coming back from the next step, the host gives up leadership of its own team,
            // so that panel starts with no leader.
            _leaderIndices[_hostTeamIndex] = INVALID_MEMBER_INDEX;
        }


        // Per-team counter for the next free non-leader slot, plus a flag for whether slot 0 has
        // been given out.
        int[] teamMemberIndices = new int[2];
        bool[] isUpdateLeaderIndices = new bool[2];

        // Sized for two teams, matching _leaderIndices.
        for (int i = 0; i < teamMemberIndices.Length; ++i)
        {
            // チーム毎のインデックスは１から始める
            teamMemberIndices[i] = 1;

            // 隊長はいないかもしれないので最初は false
            isUpdateLeaderIndices[i] = false;
        }

        // ゲーム設定の、マルチプレイ設定のプレイヤー数分回す
        for (int i = 0; i < _maxPlayer; ++i)
        {
            // プレイヤーパラメータ
            int team = gameSceneManager.param.multiplayParam.playerParams[i].team;

            // The team value is turned into a 0-based team index; a team not listed in GP_TEAMS
            // gives -1.
            int teamIndex = Array.IndexOf(BattleDef.GP_TEAMS, team);
            // 無効判定
            if (teamIndex < 0)
            {
                // Players whose team is not in GP_TEAMS get no name slot.
                continue;
            }

            // チーム内でUI（名前の表示場所）のインデックスを更新
            int memberIndex = 0;

            // 隊長
            if (i == _leaderIndices[teamIndex] || (_leaderIndices[teamIndex] == INVALID_MEMBER_INDEX && !isUpdateLeaderIndices[teamIndex]))
            {
                // Slot 0 goes to the team's leader, or to the team's first player when the team
                // has no leader and slot 0 is still free.
                memberIndex = 0;
                // After this, a leaderless team gives its later players slots 1, 2 and so on.
                isUpdateLeaderIndices[teamIndex] = true;
            }
            // 隊員
            else
            {
                // Example: team 0 holds players 0, 2 and 4 with player 2 as leader, so player 0
                // gets slot 1, player 2 slot 0 and player 4 slot 2.
                memberIndex = teamMemberIndices[teamIndex];
                ++teamMemberIndices[teamIndex];
            }

            // Slots beyond the team's array are not stored, and setPlayerName then finds no slot
            // and does nothing for that player.
            if (_memberInfos != null &&
                _memberInfos.isValidIndex(teamIndex) &&
                _memberInfos[teamIndex].members.isValidIndex(memberIndex))
            {
                // Unjoined players are also placed, so their slot shows a COM name.
                _memberInfos[teamIndex].members[memberIndex].playerIndex = i;
            }

            // 名前表示の更新
            setPlayerName(i, teamIndex, !_isJoins[i]);
        }
    }

    /// 外部からエンブレム情報をセットする
    public void setEmblemInfo()
    {
        // 非null確認
        // エンブレムセレクター配列
        if (_emblemSelectors == null)
        {
            // Nothing is written when there are no selectors, so the team parameters keep their
            // old emblem IDs.
            return;
        }

        // The team parameters are stored on the scene manager, which keeps them between panels.
        var param = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param;
        var teamParams = param.gpTeamParams;

        // チーム分回す
        for (int i = 0; i < 2; ++i)
        {
            // Only teams 0 and 1 are written back, matching the two leader entries.
            if (!_emblemSelectors.isValidIndex(i))
            {
                continue;
            }
            // 非null確認
            // カーソル選択状態
            var selector = _emblemSelectors[i];
            // A missing selector leaves that team's stored emblem unchanged.
            if (selector == null)
            {
                continue;
            }

            if (!teamParams.isValidIndex(i))
            {
                continue;
            }
            // Counterpart of reset, which loads this same value back into the selector.
            teamParams[i].emblemId = selector.getEmblemId();
        }
    }

    /// 隊長に対して、選択完了,決定した場合に呼ばれる処理
    /// 【重要】暫定で隊長を解除し、次の参加者に隊長に移動します
    public void onFix(int dispIndex)
    {
        // 隊長情報に「隊長」が指定されているか確認
        if (!_leaderIndices.isValidIndex(dispIndex) || _leaderIndices[dispIndex] != HOST_PLAYER_INDEX)
        {
            // Acts only when the host is the one driving this team's panel; a guest leader fixing
            // its choice changes nothing here.
            return;
        }

        // 隊長情報を隊長いないに変更
        _leaderIndices[dispIndex] = INVALID_MEMBER_INDEX;

        // 隊長情報分回す
        for (int i = 0; i < _leaderIndices.Length; ++i)
        {
            // 自分のディスプレイインデックスならcontinue
            // 隊長情報が自分以外が存在している場合はcontinue
            // エンブレムセレクター配列の確認
            if (i == dispIndex || _leaderIndices[i] != INVALID_MEMBER_INDEX ||
                !_emblemSelectors.isValidIndex(i))
            {
                // Looks for another team with no leader, so the host can continue there.
                continue;
            }

            // エンブレムセレクター
            GPEmblemSelector sel = _emblemSelectors[i];
            // 既に選択完了していたらcontinue
            if (sel.isFix != false)
            {
                // A team whose emblem is already fixed does not need the host.
                continue;
            }

            // 隊長情報に「隊長」を設定
            _leaderIndices[i] = HOST_PLAYER_INDEX;

            // Reopens that team's selector for the host to choose from.
            sel.setSelectState();

            // The host is handed to only one team, the lowest-indexed match. Example: the host
            // fixes team 0 while team 1 is leaderless and unfixed, so the host now leads team 1.
            break;
        }
    }

    /// 参加者のエンブレム選択キャンセルによる参加取り消し時に呼ばれる処理
    public void onUnselect(int teamIndex)
    {
        // 隊長情報のチーム配列の確認
        if (!_leaderIndices.isValidIndex(teamIndex))
        {
            // An out-of-range team index is ignored and leaves all state unchanged.
            return;
        }

        // The previous leader is read before clearing, so the code below can tell a host cancel
        // from a guest cancel.
        int controlIndex = _leaderIndices[teamIndex];
        _leaderIndices[teamIndex] = INVALID_MEMBER_INDEX;
        // A guest who cancels also leaves the game and its slot shows as COM; the host never
        // leaves this way.
        if (controlIndex != HOST_PLAYER_INDEX)
        {
            // unJoin resets the guest's name display to the COM state.
            unJoin(controlIndex, teamIndex);
        }

        bool hostselect = (controlIndex == HOST_PLAYER_INDEX);

        // ホストプレイヤー以外の選択者をチームから取り除くとき
        if (!hostselect)
        {
            // チームの隊長が選択決定済みの場合もしくはメンバーに選択決定済みのプレイヤーがいる場合はチームは空にならない
            bool isChangeLeader = changeLeader(teamIndex);
            // When another joined member took over as leader, the team still has an operator and
            // nothing more is needed.
            if (isChangeLeader)
            {
                // changeLeader has already moved the new leader into slot 0 and reopened the
                // selector.
                return;
            }

            // ぶんちゃんに操作を移行
            vacateControl(teamIndex);
        }
        // ホストプレイヤーが選択を取り消すとき
        else
        {
            // 隊長取る時はAllFixに回ることはないよ
            // チームを空にすることで隊長に空のパネル（エンブレムを選択できていない状態）を与える
            // 既にチームが空ならホストプレイヤーが終了

            // ホストプレイヤーのチームの場合はキャンセル終了
            if (_hostTeamIndex == teamIndex)
            {
                // The host cancelling its own team's panel passes the cancel to the outer UI.
                if (_ui != null)
                {
                    // Passing the cancel to the owning UI lets it leave the emblem step.
                    _ui.onCancelEmbremSelect();
                }
            }
            // ホストプレイヤーのチームでない場合は空のエンブレム枠を作る
            else
            {
                // The host cancelling another team's panel goes back to a team left without a
                // leader.
                setEmptyEmblemSelector();
            }
        }
    }

    /**
    ステートメソッド
    */
    /// 初期化
    protected override void Awake()
    {
        // Space for five states, matching the five fsm.add calls below.
        fsm.init(5);

        // Closed state has no handlers, so the panel does nothing while in it.
        STATE.CLOSE = fsm.add(new FsmState("close", null, null, null));
        STATE.OPEN = fsm.add(new FsmState("open", entryOpen, execOpen, exitOpen));

        // MAIN has no exit handler; the arrows it hides on entry are shown only by ALL_FIX.
        STATE.MAIN = fsm.add(new FsmState("main", entryMain, execMain, null));

        // ALL_FIX shows the next arrow on entry and hides it again on exit.
        STATE.All_FIX = fsm.add(new FsmState("allFix", entryAllFix, execAllFix, exitAllFix));

        // DIALOG has only an exec handler, which waits for the dialog to close.
        STATE.DIALOG = fsm.add(new FsmState("dialog", null, execDialog, null));

        // Starts the machine once all five states are registered.
        fsm.execute();
    }

    /// メイン
    void entryMain(FsmSystem fsm)
    {
        // 非null確認
        if (_ui != null)
        {
            // ホストプレイヤーの次のエンブレム選択へのボタンの矢印を隠す
            _ui.hideAllNextArrow();
        }
    }

    /// メイン
    FsmSystem.ACTION execMain(FsmSystem fsm)
    {
        // The open sideways dialog is checked first, so no selection input is handled while it
        // owns input.
        if (isOpenForciblyAsSetSidewaysDialog())
        {
            // execDialog returns to MAIN when the dialog closes.
            fsm.setState(STATE.DIALOG);
            // Nothing else runs this pass once the state has changed.
            return FsmSystem.ACTION.END;
        }

        // 非null確認
        // 隊長情報配列
        // エンブレムセレクター配列
        if (_leaderIndices == null || _emblemSelectors == null)
        {
            // Without leaders or selectors there is nothing to route input to.
            return FsmSystem.ACTION.END;
        }

        // 全隊長のエンブレム選択が完了したらAllFixステートへ移行
        if (isAllTeamsFix())
        {
            // Checked before any input, so a frame in which every selector is fixed does no
            // selection work.
            fsm.setState(STATE.All_FIX);
            return FsmSystem.ACTION.END;
        }

        // Read once here for the guest loop below.
        MoveSceneParam.MultiplayParam.PlayerParam[] playerParams = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiplayParam.playerParams;
        {
            // ホストプレイヤーの入力処理
            bool isCancel = false;
            // The cancel flag is not used in MAIN; a host cancel has already been handled inside
            // updateHostPlayer.
            updateHostPlayer(out isCancel);
        }

        // ゲームに参加しているプレイヤー分回す
        for (int i = 0; i < _maxPlayer; ++i)
        {
            // 最初はホストプレイヤーの入力を上で処理をしてしまっているため、指定外処理は行わないようにする
            if (i == HOST_PLAYER_INDEX)
            {
                // The host was handled above, so it is skipped here to avoid reading its input
                // twice.
                continue;
            }

            // 入力が行われているプレイヤーの参加状態をセットする
            if (setJoinStateByController(i))
            {
                // true means this player joined, left, disconnected or is not connected on this
                // pass, so its input is not also used for selection.
                continue;
            }

            // 参加しているプレイヤーの入力処理
            int team = playerParams[i].team;

            // 隊長情報チーム配列 && エンブレムセレクター配列の確認
            if (System.Array.IndexOf(_leaderIndices, i) < 0 || !_emblemSelectors.isValidIndex(team))
            {
                // ホストプレイヤー以外で、選択エンブレムを持っていないプレイヤーがキャンセル入力すると、ゲームの参加をやめる
                if (UIUtility.isInputCancel(i))
                {
                    // ゲーム参加をやめる
                    unJoin(i, team);
                }
                // Players who lead no panel can only use cancel, which makes them leave the game.
                continue;
            }

            // エンブレムセレクター
            GPEmblemSelector emblemSelector = _emblemSelectors[team];
            if (emblemSelector == null)
            {
                // A missing selector leaves this leader with nothing to drive.
                continue;
            }

            // 入力された場合はエンブレムの更新を行う
            updateCursorInput(i, emblemSelector);

            // 入力処理
            if (UIUtility.isInputSubmit(i) && !emblemSelector.isFix)
            {
                // 決定入力
                onSubmit(emblemSelector);
            }
            else if (UIUtility.isInputCancel(i))
            {
                // キャンセル入力
                onCancel(emblemSelector);
            }
        }
        // MAIN stays active until one of the checks above changes state.
        return FsmSystem.ACTION.END;
    }

    /// すべてのチームのエンブレムが決定している状態
    void entryAllFix(FsmSystem fsm)
    {
        // ホストプレイヤーの次のエンブレム選択へのボタンの矢印を表示
        if (_ui != null)
        {
            // Tells the host that the next step can be started.
            _ui.showAnimatedNextArrow();
        }
    }

    /// すべてのチームのエンブレムが決定している状態
    FsmSystem.ACTION execAllFix(FsmSystem fsm)
    {
        // Same dialog check as MAIN, so the dialog takes over from either state.
        if (isOpenForciblyAsSetSidewaysDialog())
        {
            fsm.setState(STATE.DIALOG);
            return FsmSystem.ACTION.END;
        }

        // 非null確認
        // エンブレムセレクター配列
        if (_emblemSelectors == null)
        {
            // With no selectors there is nothing to confirm, so the state waits.
            return FsmSystem.ACTION.END;
        }

        // どこかのチームが決定キャンセルされた場合はエンブレムを再び設定する
        if (!isAllTeamsFix())
        {
            // If a selector was unfixed elsewhere (for example by a disconnect), selection
            // resumes.
            fsm.setState(STATE.MAIN);
            return FsmSystem.ACTION.END;
        }

        // ゲーム開始入力の場合は次の画面へ遷移
        if (isGoNextSetting())
        {
            // A host submit here moves to the next setting and ends this pass before any cancel is
            // read.
            return FsmSystem.ACTION.END;
        }

        MoveSceneParam.MultiplayParam.PlayerParam[] playerParams = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiplayParam.playerParams;
        // Set by a host or guest cancel; either one returns the machine to MAIN below.
        bool fixCancel = false;
        // ホストプレイヤーの入力処理
        updateHostPlayer(out fixCancel);

        // Same join and leader checks as MAIN, but guests can only cancel here because every panel
        // is fixed.
        for (int i = 0; i < _maxPlayer; ++i)
        {
            if (i == HOST_PLAYER_INDEX)
            {
                continue;
            }

            // 入力が行われているプレイヤーの参加状態をセットする
            bool isCanselLevelPlay = setJoinStateByController(i);
            // true means this controller was fully handled by the join logic.
            if (isCanselLevelPlay)
            {
                continue;
            }

            // 参加しているプレイヤーの入力処理
            int team = playerParams[i].team;

            // 隊長情報チーム配列 && エンブレムセレクター配列の確認
            if (System.Array.IndexOf(_leaderIndices, i) < 0 || !_emblemSelectors.isValidIndex(team))
            {
                // ホストプレイヤー以外の選択キャンセル入力処理
                if (UIUtility.isInputCancel(i))
                {
                    // こちらもゲーム参加をやめる
                    unJoin(i, team);
                }
                // Non-leaders who cancel leave the game, as in MAIN.
                continue;
            }

            // エンブレムセレクター
            GPEmblemSelector emblemSelector = _emblemSelectors[team];
            // 非null確認
            if (emblemSelector == null)
            {
                continue;
            }

            // 入力処理
            if (UIUtility.isInputCancel(i))
            {
                // 選択キャンセル入力
                onCancel(emblemSelector);
                // A leader's cancel unfixes its panel, so the all-fixed condition no longer holds.
                fixCancel = true;
            }
        }

        // The state is changed here, after the loop, so every guest's cancel in the same pass is
        // still handled.
        if (fixCancel)
        {
            fsm.setState(STATE.MAIN);
        }
        // Without a cancel, the state stays in ALL_FIX and waits for the host.
        return FsmSystem.ACTION.END;
    }

    /// すべてのチームのエンブレムが決定している状態
    void exitAllFix(FsmSystem fsm)
    {
        // ホストプレイヤーの次のエンブレム選択へのボタンの矢印を隠す
        if (_ui != null)
        {
            // Runs on every exit from ALL_FIX, so the arrows never stay visible in MAIN or DIALOG.
            _ui.hideAllNextArrow();
        }
    }

    /// アクションダイアログの入力を可能にするためにこちらの入力を止める
    FsmSystem.ACTION execDialog(FsmSystem fsm)
    {
        // Input stays blocked for as long as the dialog reports open, or until there is no UI.
        if (!isOpenForciblyAsSetSidewaysDialog())
        {
            // Always returns to MAIN; if everything is still fixed, MAIN's next pass moves on to
            // ALL_FIX.
            fsm.setState(STATE.MAIN);
        }
        return FsmSystem.ACTION.END;
    }

    /// ホストプレイヤーの入力処理
    void updateHostPlayer(out bool isCancel)
    {
        // 処理
        isCancel = false;
        // The team the host currently drives, or -1 when the host leads no panel.
        int team = System.Array.IndexOf(_leaderIndices, HOST_PLAYER_INDEX);
        // エンブレム選択を持っていない状態でキャンセル入力した場合は、空のエンブレム枠を作る
        if (team < 0)
        {
            // A host without a panel can cancel to take back a fixed panel that has no leader, or
            // its own team's panel if there is none.
            if (UIUtility.isInputCancel(HOST_PLAYER_INDEX))
            {
                isCancel = true;
                setEmptyEmblemSelector();
                // Plays the cancel sound only when a panel was actually requested.
                UIUtility.playUISE("SE_sys_cmn_01");
            }
            // Without a panel, the host has no cursor or submit input to handle.
            return;
        }

        if (_emblemSelectors == null || !_emblemSelectors.isValidIndex(team))
        {
            // A team index without a selector leaves the host with no input to handle.
            return;
        }

        // エンブレムセレクター
        GPEmblemSelector emblemSelector = _emblemSelectors[team];
        // 非null確認
        if (emblemSelector == null)
        {
            // Host input is dropped when this team's selector entry is null.
            return;
        }

        // 入力された場合はエンブレムの更新を行う
        updateCursorInput(HOST_PLAYER_INDEX, emblemSelector);

        // 入力処理
        if (UIUtility.isInputSubmit(HOST_PLAYER_INDEX))
        {
            // 決定入力
            onSubmit(emblemSelector);
        }
        else if (UIUtility.isInputCancel(HOST_PLAYER_INDEX))
        {
            // キャンセル入力
            isCancel = true;
            // Reported to the caller so that ALL_FIX can go back to MAIN.
            onCancel(emblemSelector);
        }
        return;
    }

    /// <summary>
    /// Only the host can start the next step; on true the caller ends the pass, so that press is
    /// not read as anything else.
    /// </summary>
    bool isGoNextSetting()
    {
        // 入力処理
        if (UIUtility.isInputSubmit(HOST_PLAYER_INDEX))
        {
            // Without a UI the press is still consumed and true is returned.
            if (_ui != null)
            {
                // エンブレム選択決定
                _ui.onSubmitEmblemSelect();
                // The submit sound comes from the UI, not from UIUtility as elsewhere.
                _ui.playSubmitSE();
            }

            // 次の処理へ
            return true;
        }

        // false lets execAllFix go on to the cancel handling.
        return false;
    }

    /// カーソルの入力処理（左右に移動しています。）
    void updateCursorInput(int playerIndex, GPEmblemSelector emblemSelector)
    {
        // 非null確認
        // 選択完了していないか確認
        if (emblemSelector == null || emblemSelector.isFix)
        {
            // Fixed panels ignore cursor movement until they are cancelled.
            return;
        }

        // 配列の確認
        if (!_inputTimers.isValidIndex(playerIndex))
        {
            // Only indices 0 to 5 have a timer.
            return;
        }

        // タイマー更新
        _inputTimers[playerIndex] -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

        // 入力方向
        MoveDirection move = UIUtility.getInputDirection(playerIndex);

        // Up and down are ignored; anything other than left or right counts as released.
        if (move == MoveDirection.Right ||
            move == MoveDirection.Left)
        {
            // WaitTime確認
            if (_inputTimers[playerIndex] <= 0.0f)
            {
                // 効果音
                UIUtility.playUISE("SE_sys_cmn_02");

                // 選択エンブレムの更新
                emblemSelector.updateContents(move);

                // Null確認
                if (_inputModule != null)
                {
                    // タイマー再セット
                    _inputTimers[playerIndex] = _inputModule.inputInterval;
                }
            }
        }
        else
        {
            // Releasing resets the delay, so the next press acts immediately.
            _inputTimers[playerIndex] = 0.0f;
        }
    }

    /// 入力が行われているプレイヤーの参加状態をセットする
    /// trueならこのプレイヤーの以降の入力処理は行わない
    bool setJoinStateByController(int controllerIndex)
    {
        // 入力状態のシングルトン
        InputAdapter inputState = SingletonBaseWithGameObject<InputAdapter>.getInstance();

        // ゲーム設定
        GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

        // 配列の確認
        if (!_isJoins.isValidIndex(controllerIndex))
        {
            // An index outside the join array is treated as fully handled.
            return true;
        }

        // ゲームのプレイヤーパラメータ
        MoveSceneParam.MultiplayParam.PlayerParam[] playerParams = gameSceneManager.param.multiplayParam.playerParams;
        // ゲームのチーム
        int team = playerParams[controllerIndex].team;

        // 処理
        // ゲーム参加している場合
        if (_isJoins[controllerIndex])
        {
            // 接続確認
            if (inputState.isConnected(controllerIndex))
            {
                // ステートは遷移しない
                return false;
            }

            // 接続が切れたので、ゲーム参加をやめる
            unJoin(controllerIndex, playerParams[controllerIndex].team);

            // ゲーム参加を脱退状態にする
            _isJoins[controllerIndex] = false;

            // 隊長情報チーム配列確認
            if (System.Array.IndexOf(_leaderIndices, controllerIndex) < 0)
            {
                // A disconnected non-leader needs no leader change.
                return true;
            }

            // 参加プレイヤーパラメータの更新
            for (int i = 0; i < _maxPlayer; ++i)
            {
                // プレイヤーパラメータ
                // ゲーム設定
                // プレイヤーのコントロールタイプ
                if (!playerParams.isValidIndex(i) ||
                    gameSceneManager.param.characterParams[i].controlType != BattleDef.CONTROL_TYPE.PLAYER ||
                    inputState.isConnected(i) == false)
                {
                    // Only connected PLAYER slots can take over; _isJoins is not checked here.
                    continue;
                }

                // プレイヤーパラメータ
                int anyTeam = playerParams[i].team;
                int teamIndex = System.Array.IndexOf(BattleDef.GP_TEAMS, anyTeam);
                // 隊長情報配列とチームが一致しない場合
                if (!_leaderIndices.isValidIndex(teamIndex) ||
                    teamIndex != team)
                {
                    // The candidate's team index from GP_TEAMS has to equal the raw team value of
                    // the disconnected leader.
                    continue;
                }

                // 隊長情報配列に、プレイヤーインデックスを記入
                _leaderIndices[team] = i;

                // The first match takes over; its slot and name are not moved here.
                return true;
            }

            // No replacement was found, so the team has no leader and its panel goes to the
            // waiting state.
            _leaderIndices[team] = INVALID_MEMBER_INDEX;
            if (_emblemSelectors.isValidIndex(team) && _emblemSelectors[team] != null)
            {
                _emblemSelectors[team].setWaitState();
            }

            // COMPまたは空席にする
            vacateControl(team);
            // vacateControl gives the panel to the host only if the host leads no other panel.
            return true;
        }

        // 接続されていないコントローラーに対する処理
        if (!inputState.isConnected(controllerIndex))
        {
            // Unconnected, unjoined controllers are ignored.
            return true;
        }

        // そうじゃない場合はゲーム参加の入力確認
        if (UIUtility.isInputAny(controllerIndex))
        {
            // 配列の確認
            if (!_leaderIndices.isValidIndex(team))
            {
                // A team value outside the two leader entries cannot be joined into.
                return true;
            }

            // エンブレムセレクター配列確認
            if (_emblemSelectors == null || !_emblemSelectors.isValidIndex(team))
            {
                // Joining also needs a selector for the team.
                return true;
            }

            // 対象のエンブレムセレクターを更新
            GPEmblemSelector renewalEmblemSelector = _emblemSelectors[team];

            // ホストプレイヤーと参加者のチームが異なる場合は
            // ぶんちゃんのレベルで入ってきた場合は隊長を入ったものに変える
            if (_hostTeamIndex != team)
            {
                // 誰も隊長ではない場合
                // 隊長が初期操作者の場合
                // このif分はホストプレイヤー以外の参加プレイヤーの入力が来たときの隊長変更です！
                if (_leaderIndices[team] == INVALID_MEMBER_INDEX ||
                    _leaderIndices[team] == HOST_PLAYER_INDEX)
                {
                    // 隊長が選択を終了した扱いにする
                    onFix(team);

                    // FIXの扱いにしたので选択状態に移す
                    renewalEmblemSelector.setSelectState();

                    // 隊長情報チーム配列に、プレイヤーインデックスを記してください
                    _leaderIndices[team] = controllerIndex;
                }
            }

            // ゲームに参加する処理
            join(controllerIndex, team);

            // SE再生
            UIUtility.playUISE("SE_sys_cmn_00");
        }
        // Always true, so the joining input is not also read as a selection on the same pass.
        return true;
    }

    // 誰も選択していないエンブレム枠を作る
    void setEmptyEmblemSelector()
    {
        // エンブレムセレクター配列を逆順に回す
        // ほかの隊にパネルを映る場合は降順に
        // 自分の隊にパネルを映る場合は昇順に
        for (int i = _emblemSelectors.Length - 1; i >= 0; --i)
        {
            // 隊長情報
            // 現状はホストプレイヤーではなく選択決定後であることが判定条件
            // チームが自身ならcontinue
            if (i == _hostTeamIndex || !_leaderIndices.isValidIndex(i) || _leaderIndices[i] != INVALID_MEMBER_INDEX ||
                _emblemSelectors[i] == null || !_emblemSelectors[i].isFix)
            {
                // Only another team's panel that is fixed and has no leader qualifies.
                continue;
            }

            // 隊長のプレイヤーインデックスをセットし直し
            _leaderIndices[i] = HOST_PLAYER_INDEX;

            // 選択キャンセルし直す
            _emblemSelectors[i].setSelectState();
            // The first match from the top ends the search; the host's own team is not touched.
            return;
        }

        // ホストプレイヤーに隊長をセットし直し
        if (_leaderIndices.isValidIndex(_hostTeamIndex))
        {
            // With no team to take back, the host returns to its own team's panel.
            _leaderIndices[_hostTeamIndex] = HOST_PLAYER_INDEX;
        }

        // ホストプレイヤーのエンブレムを空席に近い状態にする
        if (_emblemSelectors.isValidIndex(_hostTeamIndex))
        {
            // Reopens the host's own panel for a new choice.
            _emblemSelectors[_hostTeamIndex].setSelectState();
        }
    }

    /// 参加者のエンブレム選択キャンセルによる参加取り消し時に呼ばれる処理のよびだし以下で隊長の移動を行うか判定
    /// ゲームに参加しているメンバーがいる場合は隊長を移動する
    /// ゲームに参加しているメンバーがいない場合はfalseを返し、チームを空にする処理に進みます
    bool changeLeader(int teamIndex)
    {
        // ゲーム参加の参照確認
        if (_isJoins == null)
        {
            // With no join array there is no member to promote, so the caller empties the team
            // instead.
            return false;
        }

        // ゲームのプレイヤーパラメータ
        MoveSceneParam.MultiplayParam.PlayerParam[] playerParams = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.multiplayParam.playerParams;

        // ゲーム参加に参加しているプレイヤー数分回す
        for (int i = 0; i < _maxPlayer; ++i)
        {
            // プレイヤーパラメータ
            int anyTeam = playerParams[i].team;
            // 参加するチームインデックスとパラメータのチームインデックスが一致しているか
            if (System.Array.IndexOf(BattleDef.GP_TEAMS, anyTeam) != teamIndex || !_isJoins.isValidIndex(i) || !_isJoins[i])
            {
                // The player's team is turned into a team index through GP_TEAMS before comparing.
                continue;
            }

            // 隊長情報チーム配列
            _leaderIndices[teamIndex] = i;
            // Only the first match is used.
            break;
        }

        // 隊長のプレイヤーインデクス
        if (_leaderIndices[teamIndex] == INVALID_MEMBER_INDEX)
        {
            // The caller clears this entry before calling, so -1 here means no joined member was
            // found.
            return false;
        }

        // メンバー情報の取得
        MemberInfo[] members = _memberInfos[teamIndex].members;
        // 変換確認
        if (members == null)
        {
            // A leader was set but cannot be shown; the caller still goes on to vacateControl.
            return false;
        }

        // 新しい隊長のメンバー情報を先頭と入れ替える
        // 当機のチームのメンバー情報分回す
        for (int i = 1; i < members.Length; ++i)
        {
            // 隊長情報メンバー情報のプレイヤーインデックスと一致した場合
            if (members[i].playerIndex != _leaderIndices[teamIndex])
            {
                // Only the slot holding the new leader is swapped.
                continue;
            }

            // ペアチェンジ
            int temp = members[i].playerIndex;
            members[i].playerIndex = members[0].playerIndex;
            // The swap writes into the shared slot array, so the change persists.
            members[0].playerIndex = temp;

            // プレイヤー名の設定
            setPlayerName(members[0].playerIndex, teamIndex, false);
            // Example: slot 0 held player 3 and slot 2 held new leader player 5; now slot 0 shows
            // 5 as a player and slot 2 shows 3 as COM.
            setPlayerName(members[i].playerIndex, teamIndex, true);

            // After the swap the loop ends, since each player has at most one slot.
            break;
        }

        // エンブレムの隊長選択枠の参照確認
        if (_emblemSelectors != null && _emblemSelectors.isValidIndex(teamIndex))
        {
            GPEmblemSelector emblemSelector = _emblemSelectors[teamIndex];
            if (emblemSelector != null)
            {
                // 選択枠を隊長の状態にセット
                emblemSelector.setSelectState();
            }
        }

        // 隊長を移動する処理は終了しました
        return true;
    }

    /// すべてのチームのエンブレムが決定しているか
    bool isAllTeamsFix()
    {
        // 非null確認
        // エンブレムセレクター配列
        if (_emblemSelectors == null)
        {
            // With no selectors, the screen is never treated as all fixed.
            return false;
        }

        // エンブレムセレクター分回す
        for (int i = 0; i < _emblemSelectors.Length; ++i)
        {
            // エンブレムセレクター
            GPEmblemSelector sel = _emblemSelectors[i];
            // 非null確認
            if (sel == null)
            {
                // Null entries are ignored, so a screen whose selectors are all null counts as
                // fixed.
                continue;
            }

            // 選択が完了していなければfalseを返す
            if (!sel.isFix)
            {
                // One unfixed selector is enough to keep the screen in MAIN.
                return false;
            }
        }

        // 全て選択が完了していたのでtrue
        return true;
    }

    /// プレイヤー名の設定
    void setPlayerName(int controllerIdx, int teamIndex, bool isCOM)
    {
        // The player index has to have a display locale key, or nothing changes.
        if (_memberInfos == null ||
            !_memberInfos.isValidIndex(teamIndex) ||
            !BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS.isValidIndex(controllerIdx))
        {
            return;
        }

        MemberInfos infos = _memberInfos[teamIndex];

        // 非null確認
        if (infos.members == null)
        {
            return;
        }

        MemberInfo[] members = infos.members;

        // -1 stays when no slot holds this player, and the validity check below then returns.
        int memberIndex = -1;
        for (int i = 0; i < members.Length; ++i)
        {
            if (members[i].playerIndex == controllerIdx)
            {
                // The first slot holding the player is used.
                memberIndex = i;
                break;
            }
        }

        if (!members.isValidIndex(memberIndex))
        {
            // Players without a slot on this team are not displayed.
            return;
        }

        // フォントを言語ごとにフォントを変更します
        uGUITextCustom prayerName = members[memberIndex].name;
        // The font is refreshed on each update, so the name uses the current language's system
        // font.
        LocaleManager localeManager = SingletonBase<LocaleManager>.getInstance();
        string applyLanguage = LocaleManager.getLanguageCode();
        Font resultFont = localeManager.getSystemFont(applyLanguage);
        prayerName.setSystemFont(resultFont);

        // Without a UI the name text is cleared instead of filled.
        string text = string.Empty;
        if (_ui != null)
        {
            // isCOM selects the COM default name instead of the player name.
            text = _ui.getDefaultName(controllerIdx, isCOM);
        }
        prayerName.text = text;

        GameObject waitingText = members[memberIndex].waitingText;
        // Unity's object truth test, so a missing or destroyed object is skipped.
        if (waitingText)
        {
            // The waiting text is shown exactly when the slot is displayed as COM.
            waitingText.SetActive(isCOM);
        }
    }

    /// 決定
    void onSubmit(GPEmblemSelector emblem)
    {
        // The submit sound plays even when no selector is given.
        if (emblem != null)
        {
            emblem.onSubmit();
        }

        // The same sound is used when a guest joins.
        UIUtility.playUISE("SE_sys_cmn_00");
    }

    /// 選択キャンセル
    void onCancel(GPEmblemSelector emblem)
    {
        // The cancel sound plays even when no selector is given.
        if (emblem != null)
        {
            emblem.onCancel();
        }

        // The same sound is used when the host asks for a panel back.
        UIUtility.playUISE("SE_sys_cmn_01");
    }

    /// ゲームに参加する処理
    void join(int playerIndex, int teamIndex)
    {
        // ゲーム参加の参照確認
        if (_isJoins.isValidIndex(playerIndex))
        {
            // ゲームに参加する
            _isJoins[playerIndex] = true;
        }
        // 参加者の名前設定
        setPlayerName(playerIndex, teamIndex, false);
    }

    /// ゲームに参加しない処理
    void unJoin(int playerIndex, int teamIndex)
    {
        // Mirror of join; the name is shown as COM afterwards.
        if (_isJoins.isValidIndex(playerIndex))
        {
            // ゲームに参加しない
            _isJoins[playerIndex] = false;
        }
        // ついでに名前表示をもとに戻します
        setPlayerName(playerIndex, teamIndex, true);
    }

    /// 横ダイアログがあいているか
    bool isOpenForciblyAsSetSidewaysDialog()
    {
        // Without a UI there is never a dialog, so MAIN and ALL_FIX never enter DIALOG.
        if (_ui == null)
        {
            return false;
        }

        // The UI reports whether its dialog is open; while it is, DIALOG blocks this panel's
        // input.
        return _ui.isOpenForciblyAsSetSidewaysDialog();
    }

    /// COMorPlayerにする
    void vacateControl(int teamIndex)
    {
        // エンブレムセレクター配列と隊長情報
        if (!_emblemSelectors.isValidIndex(teamIndex) ||
            !_leaderIndices.isValidIndex(teamIndex))
        {
            // Invalid team indices leave the panel as it is.
            return;
        }

        // ホストプレイヤーが既に隊長の場合は何もしない
        bool hostselect = System.Array.IndexOf(_leaderIndices, HOST_PLAYER_INDEX) >= 0;
        // The host drives only one panel at a time, so if it already leads any team this team
        // stays without a leader.
        if (hostselect)
        {
            return;
        }

        // チームパネルをぶんちゃんに移動可能な状態にする
        GPEmblemSelector emblemSelector = _emblemSelectors[teamIndex];
        // Reopens the panel for the host.
        emblemSelector.setSelectState();

        // Recording the host as leader makes updateHostPlayer route host input to this panel.
        _leaderIndices[teamIndex] = HOST_PLAYER_INDEX;
    }
}
