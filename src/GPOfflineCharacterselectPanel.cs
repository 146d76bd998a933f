/*
 * Coordinates every slot of the offline character select screen and collects their final choices.
 * A six-state machine reads controller input each frame: player 1 first, then every other
 * controller, and any controller that has not joined yet joins by pressing any button.
 * controlIndices maps display positions to the player driving them, with -1 meaning none, and
 * player 1 (index 0) can be moved from one unfixed COM slot to the next. The slots report fixes,
 * cancels and takeovers back through the listener interface, which edits that same array. close
 * writes every slot's selection, the names, the team leaders and the player and COM counts into
 * GameSceneManager's parameters.
 */
using System;
using UnityEngine;

public class GPOfflineCharacterselectPanel : AbstractGPCharacterSelectPanel, GPOfflineCharacterSelectInfo.IchangeControlCharacter
{
    /// <summary>プレイヤー1の番号</summary>
    public const int PLAYER1_INDEX = 0;
    /// <summary>
    /// This is the step for the L1/R1 jumps in a list: the left tab passes -3 to requestSkip and
    /// the right tab passes +3.
    /// </summary>
    private const int SKIP_COUNT = 3;

    /// <summary>
    /// These fields are not constants. init fills them with the indices returned by fsm.add, so
    /// they are only valid after init.
    /// </summary>
    private struct State
    {
        public int CLOSE;
        public int OPEN;
        public int MAIN;
        public int All_FIX;
        public int GO_TO_BATTLE;
        public int DIALOG;
    }
    private State STATE;
    
    [SerializeField]
    private GPOfflineReadyUI _ui = null;

    /// <summary>
    /// 初期化処理
    /// </summary>
    /// <param name="cassetHdl">Material等を保持しているオブジェクトのハンドル</param>
    public override void init(IIconSpriteController spriteController, IHandle cassetHdl)
    {
        // The capacity of 6 matches the six states added below.
        fsm.init(6);

        STATE.CLOSE = fsm.add(new FsmState("close"));
        STATE.OPEN = fsm.add(new FsmState("open", this.entryOpen, this.execOpen, this.exitOpen));
        STATE.MAIN = fsm.add(new FsmState("main", this.entryMain, this.execMain));
        STATE.All_FIX = fsm.add(new FsmState("allFix", this.entryAllFix, this.execAllFix));
        STATE.GO_TO_BATTLE = fsm.add(new FsmState("goToBattle"));
        STATE.DIALOG = fsm.add(new FsmState("dialog", null, this.execDialog));

        fsm.execute();

        base.init(spriteController, cassetHdl);

        // This panel registers itself as the listener on every slot that is the offline type.
        // Slots of any other type are skipped and never call back.
        for (int i = 0, count = getCharacterDataLength(); i < count; ++i)
        {
            // キャラクター選択情報を取得する
            GPOfflineCharacterSelectInfo characterInfo = getCharacterInfo(i) as GPOfflineCharacterSelectInfo;
            if (characterInfo == null) { continue; }

            characterInfo.registerChangeControlCharacterListener(this);
        }
    }

    /// <summary>
    /// プレイヤー1にコントロールを移譲する
    /// </summary>
    /// <param name="displayIndex">操作を失うプレイヤーの当初コントロール位置</param>
    public void vacateControlToPlayer1(int displayIndex)
    {
        // プレイヤー1がcontrolIndicesに居ないか
        AbstractGPCharacterSelectInfo player1Info = getControlCharacterInfo(PLAYER1_INDEX);
        // If player 1 already controls a slot, the vacated slot simply becomes -1. Otherwise
        // setNextControlInfo marks the first unfixed slot it finds with 0, and this vacated slot
        // is also set to 0.
        int newValue = -1;
        if (player1Info == null)
        {
            // プレイヤー1がcontrolIndicesに居ないので、次に操作位置(COM)にいるキャラクターに移す
            setNextControlInfo();

            // プレイヤー1がcontrolIndicesに入ったので、操作キャラが切り替わった操作位置にプレイヤー1を入れ替わりで入れる
            newValue = PLAYER1_INDEX;
        }

        controlIndices[displayIndex] = newValue;
    }

    /// <summary>
    /// プレイヤー番号からキャラクター選択情報を取得する
    /// </summary>
    /// <param name="playerIndex">プレイヤー番号</param>
    /// <returns>キャラクター選択情報</returns>
    public AbstractGPCharacterSelectInfo getControlCharacterInfo(int playerIndex)
    {
        // プレイヤーが操作しているキャラクターを検索する
        int displayIndex = Array.IndexOf(controlIndices, playerIndex);

        // キャラクター選択情報を取得する
        return getCharacterInfo(displayIndex);
    }

    /// <summary>
    /// キャラクター選択画面を表示
    /// </summary>
    public override void show(PanelButtonSelector prevPanel)
    {
		// reset runs before base.show, so the screen opens with cleared state.
		reset();
        base.show(prevPanel);
        setCaption(0);

        if (_ui != null)
        {
            _ui.hideAllNextArrow();
        }

        // Controllers that have not joined get the COM default name, and joined ones get the
        // player name.
        for (int i = 0; i < maxPlayerCount; i++)
        {
            setPlayerName(i, !isJoins[i]);
        }
    }

    /// <summary>
    /// キャラクター選択画面を閉じる
    /// </summary>
    override public void close()
    {
        base.close();

        // The selections are written out before the machine goes to CLOSE.
        setPlayerInfo();

        fsm.setState(STATE.CLOSE);
    }

    /// <summary>
    /// マルチ用プレイヤー情報に設定する
    /// </summary>
    public void setPlayerInfo()
    {
        GameSceneManager gameSceneManager = GameSceneManager.getInstance();
        CharacterDataManager characterDataManager = CharacterDataManager.getInstance();

        // プレイヤー、COMの数
        int playerCount = 0;
        int npcCount = 0;

        // 指定した暫定操作位置にいるプレイヤー情報でプレイヤー、COM数を再取得する
        int paramCount = 0;

        CassetteInfoDataTable cassetteData = characterDataManager.cassetteDatas;
        // The character and item parameters are reset first. Entries from an earlier visit cannot
        // survive past the new paramCount.
        gameSceneManager.param.resetCharacterParams();
        gameSceneManager.param.resetItems();

        // チームごとのリーダー決定済みフラグ
        bool[] teamFlag = new bool[2];
        for (int i = 0; i < teamFlag.Length; i++)
        {
            teamFlag[i] = false;
        }

        // Controller positions are walked in order and mapped through controlViewers to their
        // slot. PLAYER and COM entries are packed one after another by paramCount, while NONE
        // entries are skipped without using a place. For example, with PLAYER, COM, NONE, PLAYER
        // the entries go to places 0, 1 and 2, playerCount becomes 3 and npcCount becomes 1.
        for (int i = 0; i < maxPlayerCount; i++)
        {
            if (!ArrayExtension.isValidIndex(controlViewers, i))
            {
                continue;
            }

            int viewerIndex = controlViewers[i];
            AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(viewerIndex);
            if (characterInfo == null)
            {
                continue;
            }

            // キャラクターを固定しておく
            characterInfo.setSelectedCharacterId();
            characterInfo.setSelectedTopknotId();

            // キャラクター情報をマスターに送る
            MoveSceneParam.CharacterParam characterParam = characterInfo.characterParam;
            gameSceneManager.param.characterParams[paramCount] = characterParam;

            // アイテムを設定する
            gameSceneManager.param.items[paramCount] = characterInfo.playerItem;

            // Default PlayerNameの設定
            string name = string.Empty;
            if (_ui != null)
            {
                // The default name is looked up by the packed place, and every non-PLAYER entry
                // gets the COM form.
                name = _ui.getDefaultName(paramCount, (characterParam.controlType != BattleDef.CONTROL_TYPE.PLAYER));
            }

            // BATTLE画面のヘルパーで表示するプレイヤー名
            gameSceneManager.param.multiplayParam.playerParams[paramCount].playerName = name;

            switch (characterParam.controlType)
            {
                case BattleDef.CONTROL_TYPE.PLAYER:
                    {
                        // プレイヤー

                        // チームのリーダーを決める
                        int team = gameSceneManager.param.multiplayParam.playerParams[i].team;
                        // A team value outside the two flags never produces a leader.
                        if (ArrayExtension.isValidIndex(teamFlag, team) 
                            && teamFlag[team] == false)
                        {
                            // 暫定操作位置が、リーダーの位置				
                            gameSceneManager.param.gpTeamParams[team].leaderIndex = i;
                            teamFlag[team] = true;
                        }

                        ++playerCount;
                        ++paramCount;
                    }
                    break;
                case BattleDef.CONTROL_TYPE.COM:
                    {
                        // COM

                        ++npcCount;
                        // COMs are counted in both totals, so playerCount is everyone taking part
                        // and npcCount is only the COMs.
                        ++playerCount;
                        ++paramCount;
                    }
                    break;	
                default:
                    break;
            }
        }

        gameSceneManager.param.playerCount = playerCount;

        gameSceneManager.param.npcCount = npcCount;
    }

    /// <summary>
    /// 確定リスナーの登録
    /// </summary>
    /// <param name="displayIndex">確定したプレイヤー位置</param>
    public void onFix(int displayIndex)
    {
        // 暫定操作位置の範囲チェック
        if (!ArrayExtension.isValidIndex(controlIndices, displayIndex))
        {
            return;
        }

        // プレイヤー番号を算出
        int playerIndex = controlIndices[displayIndex];

        // 確定したのがホスト以外ならなにもしない
        if (!isHostPlayer(playerIndex))
        {
            return;
        }

        // ホストプレイヤー以外の暫定操作位置にキャラを移す
        setNextControlInfo();
    }
    
    /// <summary>
    /// Control権利をいただくリスナー
    /// </summary>
    /// <param name="displayIndex">Controlを受け取るキャラクターがいた表示Index</param>
    public void getControl(int displayIndex)
    {
        // Controlをもらったので、次にControlキャラクターに移す
        setNextControlInfo();
    }

    public void onCancelCharacterSelect(int displayIndex)
    {
        // 範囲チェック
        if (controlIndices == null || !ArrayExtension.isValidIndex(controlIndices, displayIndex))
        {
            return;
        }

        int playerIndex = controlIndices[displayIndex];

        // 暫定操作位置を初期状態にする
        controlIndices[displayIndex] = -1;

        // ホスト以外はキャラクターセレクトに居るキャラクターとしたで操作しているだけなので、JOIN情報を破棄しておく
        if (!isHostPlayer(playerIndex))
        {
            // Play中に参加したプレイヤー
            if(ArrayExtension.isValidIndex(isJoins, playerIndex))
            {
                unJoin(playerIndex);
            }

            // キャラクターセレクトに居るキャラクターの操作情報を初期状態にする
            resetPlayerInfo(-1, displayIndex, false);
            return;
        }

        if(_ui != null)
        {
            _ui.onCancelCharacterSelect();
        }
    }

    /// <summary>
    /// PlayのCOMを固定できるかどうかを取得する
    /// </summary>
    /// <param name="displayIndex">確定したいキャラクターがいるDisplayIndex</param>
    /// <returns>true=固定できる</returns>
    public bool canFixNonePlayer(int displayIndex)
    {
        // Only the boolean result of canFixSelectedParams is passed on, and the two out values are
        // thrown away.
        bool isSubmmit = false;
        bool isPlayerLost = false;
        return canFixSelectedParams(displayIndex, out isSubmmit, out isPlayerLost);
    }

    /// <summary>
    /// vSでControlをもらいまだ確定していないキャラクターがいるかどうかをチェックする
    /// </summary>
    /// <returns>true=いた</returns>
    public bool unFixCharacter()
    {
        // Player 1 is first removed from every slot. The search then looks for a fixed slot to
        // reopen for player 1: Red is checked first and Blue second, each from the last index to
        // the first.
        for (int i = 0; i < controlIndices.Length; i++)
        {
            if (controlIndices[i] == PLAYER1_INDEX &&
                ArrayExtension.isValidIndex(controlIndices, i))
            {
                // Control権に設定しておく
                controlIndices[i] = -1;
            }
        }

        // Red -> Blue の順で確定済みのCOMを検索する

        // Redチーム
        for (int i = AbstractGPCharacterSelectPanel.RED_TEAM_VIEWER_INDICES.Length - 1; i >= 0; i--)
        {
            int displayIndex = AbstractGPCharacterSelectPanel.RED_TEAM_VIEWER_INDICES[i];

            // 選択したキャラを取得する
            AbstractGPCharacterSelectInfo selectedCharInfo = getSelectedCharacterInfo(displayIndex);
            if (selectedCharInfo == null)
                continue;

            // 確定しているか
            if (!selectedCharInfo.isFix)
                continue;

            // ホスト
            if (displayIndex == hostDisplayIndex)
                continue;

            // 4Pとかの参加してないかどうかをチェックする
            if (displayIndex >= maxPlayerCount)
                continue;

            // 確定していたからそれを解除する
            selectedCharInfo.unFix();
            // The reopened slot is unfixed, handed control and marked as driven by player 1.
            // setUsedCharacter(-1) then clears its team cursor.
            selectedCharInfo.setControl();

            // 暫定操作位置のプレイヤーを設定しておく
            if (ArrayExtension.isValidIndex(controlIndices, displayIndex))
            {
                controlIndices[displayIndex] = PLAYER1_INDEX;	// プレイヤー1が操作
            }

            // Cursor表示の設定(プレイヤー1はチーム解除なので)
            setUsedCharacter(displayIndex, -1);

            return true;
        }

        // Blueチーム
        for (int i = AbstractGPCharacterSelectPanel.BLUE_TEAM_VIEWER_INDICES.Length - 1; i >= 0; i--)
        {
            int displayIndex = AbstractGPCharacterSelectPanel.BLUE_TEAM_VIEWER_INDICES[i];

            // 選択したキャラを取得する
            AbstractGPCharacterSelectInfo selectedCharInfo = getSelectedCharacterInfo(displayIndex);
            if (selectedCharInfo == null)
                continue;

            // 確定しているか
            if (!selectedCharInfo.isFix)
                continue;

            // ホスト
            if (displayIndex == hostDisplayIndex)
                continue;

            // 4Pとかの参加してないかどうかをチェックする
            if (displayIndex >= maxPlayerCount)
                continue;

            // 確定していたからそれを解除する
            selectedCharInfo.unFix();
            selectedCharInfo.setControl();

            // 暫定操作位置のプレイヤーを設定しておく
            if (ArrayExtension.isValidIndex(controlIndices, displayIndex))
            {
                controlIndices[displayIndex] = PLAYER1_INDEX;	// プレイヤー1が操作
            }

            // Cursor表示の設定(プレイヤー1はチーム解除なので)
            setUsedCharacter(displayIndex, -1);

            return true;
        }

        // 両チームから探せないからホストで一回探す
        AbstractGPCharacterSelectInfo hostInfo = getSelectedCharacterInfo(hostDisplayIndex);
        if (hostInfo != null)
        {
            hostInfo.unFix();

            if (ArrayExtension.isValidIndex(controlIndices, hostDisplayIndex))
            {
                controlIndices[hostDisplayIndex] = PLAYER1_INDEX;	// プレイヤー1が操作
            }

            return true;
        }

        // 取り外しに失敗したことをリターンする
        return false;
    }

    /// <summary>
    /// Main状態開始処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void entryMain(FsmSystem fsm)
    {
        if (_ui != null)
        {
            _ui.hideAllNextArrow();
        }
    }

    /// <summary>
    /// メイン状態処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    /// <returns>ACTION終了</returns>
    private FsmSystem.ACTION execMain(FsmSystem fsm)
    {
        // A forced dialog has priority over everything else. The completion check comes next, and
        // input is only read when neither applies.
        if (isOpenForciblyAsSetSidewaysDialog())
        {
            fsm.setState(STATE.DIALOG);
            return FsmSystem.ACTION.END;
        }

        // 全員選択完了
        if (isAllPlayerFix())
        {
            fsm.setState(STATE.All_FIX);
            return FsmSystem.ACTION.END;
        }

        bool isCancel = false;

        // プレイヤー1のコントロール入力処理を行う
        updatePlayer1(out isCancel);

        // The loop starts at 1 because updatePlayer1 has already handled controller 0.
        for (int controlIndex = 1; controlIndex < maxPlayerCount; controlIndex++)
        {
            // 操作するキャラが入っていない操作位置ならスキップ
            if(!ArrayExtension.isValidIndex(controlViewers, controlIndex))
            {
                continue;
            }

            int viewerIndex = controlViewers[controlIndex];

            // キャラクター選択情報を取得する
            AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(viewerIndex);
            if (characterInfo == null) 
            {
                continue;
            }

            // コントローラーが切断されていないか
            if (setCharacterInfoByControllerDisConnection(controlIndex, characterInfo))
            {
                continue;
            }

            // 入力
            if (isJoins[controlIndex] == false)
            {
                // ジョインしているかどうかのチェック

                // Play中にLOGO出ているプレイヤー1に入力と同じボタンが入れば参加した位置にログイン可
                if (UIUtility.isInputAny(controlIndex))
                {
                    // 参加したプレイヤー位置は、cssが飛ばすようにする
                    characterInfo.requestJoin();

                    // 参加した人の表示位置を暫定的に設定しておく
                    controlIndices[controlViewers[controlIndex]] = controlIndex;

                    // 参加状態にする
                    join(controlIndex);	// ジョイン状態
                }
            }
            else
            {
                // 選択位置が違えば移動音を再生
                updateCursorInput(controlIndex, characterInfo);

                // スキップ(Ｌ１，Ｒ１)
                if (UIUtility.isInputTabL(controlIndex))
                {
                    // Left and right tabs are exclusive within one frame, and left wins.
                    characterInfo.requestSkip(-SKIP_COUNT);
                }
                else if (UIUtility.isInputTabR(controlIndex))
                {
                    characterInfo.requestSkip(SKIP_COUNT);
                }

                // 決定（Ａ）
                if (UIUtility.isInputSubmit(controlIndex))
                {
                    // When submit and cancel are pressed in the same frame, only submit is
                    // processed.
                    characterInfo.onSubmit();
                }
                else if (UIUtility.isInputCancel(controlIndex))
                {
                    characterInfo.onCancel();
                }
            }
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// 全員選択開始時処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    private void entryAllFix(FsmSystem fsm)
    {
        if (_ui != null)
        {
            _ui.showAnimatedNextArrow();
        }
    }

    /// <summary>
    /// 全員選択処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    /// <returns>ACTION終了</returns>
    private FsmSystem.ACTION execAllFix(FsmSystem fsm)
    {
        // In this state only one thing can move forward: a submit from player 1 starts the battle,
        // and that is checked before any other input. Other joined controllers can only cancel.
        if (isOpenForciblyAsSetSidewaysDialog())
        {
            fsm.setState(STATE.DIALOG);
            return FsmSystem.ACTION.END;
        }

        // 全員選択完了していないことが判明したら、メイン処理に戻す
        if (!isAllPlayerFix())
        {
            fsm.setState(STATE.MAIN);
            return FsmSystem.ACTION.END;
        }

        // 次の画面に遷移できたら終了する
        if (isGoNextSetting())
        {
            return FsmSystem.ACTION.END;
        }

        bool isCancel = false;

        // プレイヤー1のコントロール入力処理を行う
        updatePlayer1(out isCancel);

        for (int controlIndex = 1; controlIndex < maxPlayerCount; controlIndex++)
        {
            // 操作するキャラが入っていない操作位置ならスキップ
            if (!ArrayExtension.isValidIndex(controlViewers, controlIndex))
            {
                continue;
            }

            int viewerIndex = controlViewers[controlIndex];

            // キャラクター選択情報を取得する
            AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(viewerIndex);
            if (characterInfo == null) 
            {
                continue;
            }

            // コントローラーが切断されていないか
            if (setCharacterInfoByControllerDisConnection(controlIndex, characterInfo))
            {
                continue;
            }

            // 入力
            if (isJoins[controlIndex] == false)
            {
                // ジョインしているかどうかのチェック

                // Play中にLOGO出ているプレイヤー1に入力と同じボタンが入れば参加した位置にログイン可
                if (UIUtility.isInputAny(controlIndex))
                {
                    // 参加したプレイヤー位置は、cssが飛ばすようにする
                    characterInfo.requestJoin();

                    // 参加した人の表示位置を暫定的に設定しておく
                    controlIndices[controlViewers[controlIndex]] = controlIndex;

                    // 参加状態にする
                    join(controlIndex);	// ジョイン状態
                }
            }
            else
            {
                // 選択解除（Ｂ）
                if (UIUtility.isInputCancel(controlIndex))
                {
                    characterInfo.onCancel();
                    // isCancel is shared with player 1's cancel from updatePlayer1. A cancel from
                    // any controller sends the machine back to MAIN.
                    isCancel = true;
                }
            }
        }

        // 解除したら戻る
        if (isCancel)
        {
            fsm.setState(STATE.MAIN);
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// ダイアログステートの実行処理
    /// </summary>
    /// <param name="fsm">FSM</param>
    /// <returns>ACTION</returns>
    private FsmSystem.ACTION execDialog(FsmSystem fsm)
    {
        // The machine stays here until the UI's dialog closes and then goes back to MAIN. MAIN
        // moves to All_FIX again on its next frame if everyone is still fixed.
        if (!isOpenForciblyAsSetSidewaysDialog())
        {
            fsm.setState(STATE.MAIN);
        }

        return FsmSystem.ACTION.END;
    }

    /// <summary>
    /// プレイヤー1の入力処理
    /// </summary>
    /// <param name="isCancel">true=キャンセルされた</param>
    private void updatePlayer1(out bool isCancel)
    {
        isCancel = false;

        AbstractGPCharacterSelectInfo player1CharacterInfo =
            getControlCharacterInfo(PLAYER1_INDEX);

        // When player 1 drives no slot, cancel is the only input read. It calls unFixCharacter to
        // pull a fixed character back under player 1's control.
        if (player1CharacterInfo == null)
        {
            // ポーズできるのプレイヤー1がControl権を邪魔しているかもしれないので解除しておく
            if (UIUtility.isInputCancel(PLAYER1_INDEX))
            {
                isCancel = true;
                unFixCharacter();
            }

            return;
        }

        // 選択位置が違えば移動音を再生
        updateCursorInput(PLAYER1_INDEX, player1CharacterInfo);

        // スキップ(Ｌ１，Ｒ１)
        if (UIUtility.isInputTabL(PLAYER1_INDEX))
        {
            // The tabs, submit and cancel work as they do for the other controllers. The
            // difference is that here a cancel is also reported through isCancel.
            player1CharacterInfo.requestSkip(-SKIP_COUNT);
        }
        else if (UIUtility.isInputTabR(PLAYER1_INDEX))
        {
            player1CharacterInfo.requestSkip(SKIP_COUNT);
        }

        // 決定（Ａ）
        if (UIUtility.isInputSubmit(PLAYER1_INDEX))
        {
            player1CharacterInfo.onSubmit();
        }
        else if (UIUtility.isInputCancel(PLAYER1_INDEX))
        {
            isCancel = true;
            player1CharacterInfo.onCancel();
        }
    }

    /// <summary>
    /// 次の画面に遷移できるかを取得する
    /// </summary>
    /// <returns>true=戦闘シーンへ移行</returns>
    private bool isGoNextSetting()
    {
        // 決定（Ａ）
        if (UIUtility.isInputSubmit(PLAYER1_INDEX))
        {
            // 戦闘シーンへ移行する
            if (_ui != null)
            {
                // Without a UI the method still returns true, but the state is left unchanged, so
                // All_FIX runs again on the next frame.
                _ui.goToBattle();
                _ui.playSubmitSE();

                fsm.setState(STATE.GO_TO_BATTLE);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// キャラクターIDを指定して、キャラクターの位置を取得する
    /// </summary>
    /// <param name="characterId">キャラクターID</param>
    /// <returns>キャラクターのインデックス</returns>
    protected override int getCharacterIndex(CharacterDataManager.CharacterID characterId)
    {
        if (_ui == null)
        {
            // Without a UI no character can be found, and -1 is returned.
            return -1;
        }

        return _ui.getCharacterIndex(characterId);
    }

    /// <summary>
    /// 全員選択したかを判定する
    /// </summary>
    /// <returns>true=完了</returns>
    protected override bool isAllPlayerFix()
    {
        // Slots are checked by display position 0 to maxPlayerCount-1, and missing slots are
        // skipped. If every slot is missing, the result is true.
        for (int i = 0; i < maxPlayerCount; i++)
        {
            // キャラクター情報の取得
            AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(i);
            if(characterInfo == null)
            {
                continue;
            }

            // 空欄選択したかを判定
            if (characterInfo.isFix == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// プレイヤー以外のControl権を渡す
    /// </summary>
    private void setNextControlInfo()
    {
        // 設定されているControlIndexが0のところを無くす

        for (int i = 0; i < controlIndices.Length; i++)
        {
            if (controlIndices[i] == PLAYER1_INDEX)
            {
                // Control権に設定しておく
                controlIndices[i] = -1;
            }
        }

        // Blue
        for (int i = 0; i < AbstractGPCharacterSelectPanel.BLUE_TEAM_VIEWER_INDICES.Length; i++)
        {
            int displayIndex = AbstractGPCharacterSelectPanel.BLUE_TEAM_VIEWER_INDICES[i];

            // 選択したキャラを取得する
            AbstractGPCharacterSelectInfo selectedCharInfo = getSelectedCharacterInfo(displayIndex);
            if (selectedCharInfo == null)
            {
                continue;
            }

            // 確定しているキャラクターかどうかの確認
            if (selectedCharInfo.isFix)
            {
                continue;
            }

            // 4Pとかの参加してないかどうかをチェックする
            if (displayIndex >= maxPlayerCount)
            {
                continue;
            }

            // 操作権を持っていないプレイヤーにControl権を渡す
            if (ArrayExtension.isValidIndex(controlIndices, displayIndex))
            {
                controlIndices[displayIndex] = PLAYER1_INDEX;
            }

            // CPUにControlを渡す
            selectedCharInfo.setControl();
            return;
        }

        // Red
        for (int i = 0; i < AbstractGPCharacterSelectPanel.RED_TEAM_VIEWER_INDICES.Length; i++)
        {
            int displayIndex = AbstractGPCharacterSelectPanel.RED_TEAM_VIEWER_INDICES[i];

            // 選択したキャラを取得する
            AbstractGPCharacterSelectInfo selectedCharInfo = getSelectedCharacterInfo(displayIndex);
            if (selectedCharInfo == null)
            {
                continue;
            }

            // 確定しているキャラクターかどうかの確認
            if (selectedCharInfo.isFix)
            {
                continue;
            }

            // 4Pとかの参加してないかどうかをチェックする
            if (displayIndex >= maxPlayerCount)
            {
                continue;
            }

            // 操作権を持っていないプレイヤーにControl権を渡す
            if (ArrayExtension.isValidIndex(controlIndices, displayIndex))
            {
                controlIndices[displayIndex] = PLAYER1_INDEX;
            }

            // CPUにControlを渡す
            selectedCharInfo.setControl();
            return;
        }
    }

    /// <summary>
    /// キャラクター情報をコントローラーの切断状態で設定する
    /// </summary>
    /// <param name="controllerIndex">操作コントローラー番号</param>
    /// <param name="characterInfo">操作キャラクター情報</param>
    /// <returns>true: 切断されている, false: 切断なし</returns>
    private bool setCharacterInfoByControllerDisConnection(
        int controllerIndex,
        AbstractGPCharacterSelectInfo characterInfo)
    {
        InputAdapter inputAdapter = InputAdapter.getInstance();
        // Only a controller that has joined and then lost its connection is handled here.
        // Controllers that never joined are left alone.
        if (isJoins != null
            && ArrayExtension.isValidIndex(isJoins, controllerIndex)
            && isJoins[controllerIndex]
            && !inputAdapter.isConnected(controllerIndex))
        {
            // ゲーム中に参加したコントローラーが未接続状態になったので、状態を初期化する

            // Play中に参加したプレイヤーの解除
            unJoin(controllerIndex);

            // 参加位置の解除
            if (characterInfo != null)
            {
                characterInfo.resetState();
            }

            // 暫定操作位置を初期状態にする
            controlIndices[controlViewers[controllerIndex]] = -1;

            // プレイヤーが選択中のキャラクターを確定など、操作できない状況であれば、
            // プレイヤー以外のCOMキャラが自動でキャラクターを選択するように状態を変更する
            AbstractGPCharacterSelectInfo player1Info = getControlCharacterInfo(PLAYER1_INDEX);
            // If player 1 has no slot, or its slot is already fixed, it is moved to the next
            // unfixed slot so that the slot of the disconnected player can still be finished.
            if (player1Info == null
                || player1Info.isFix)
            {
                setNextControlInfo();
            }

            // Returning true makes the calling loop skip this controller's input for the frame.
            return true;
        }

        return false;
    }

    /// <summary>
    /// プレイヤーをPlay中に参加状態にする
    /// </summary>
    /// <param name="playerIndex">参加状態にしたいプレイヤー(PADの所属情報とは無関係に生成順)</param>
    private void join(int playerIndex)
    {
        // PlayerをPlay中にジョイン状態にする
        if (ArrayExtension.isValidIndex(isJoins, playerIndex))
        {
            // The name is updated even when the index is out of range for isJoins. setPlayerName
            // does its own check against controlViewers.
            isJoins[playerIndex] = true;
        }

        setPlayerName(playerIndex, false);
    }

    /// <summary>
    /// プレイヤーをPlay中に参加ジョイン状態解除にする
    /// </summary>
    /// <param name="playerIndex">参加状態解除にしたいプレイヤー(PADの所属情報とは無関係に生成順)</param>
    private void unJoin(int playerIndex)
    {
        // PlayerをPlay中にジョイン状態解除にする
        if (ArrayExtension.isValidIndex(isJoins, playerIndex))
        {
            isJoins[playerIndex] = false;
        }

        setPlayerName(playerIndex, true);
    }

    /// <summary>
    /// プレイヤー名を設定する
    /// </summary>
    /// <param name="playerIndex">プレイヤー番号</param>
    /// <param name="isCOM">true=COMの名前</param>
    private void setPlayerName(int playerIndex, bool isCOM)
    {
        // The player index is mapped through controlViewers to a display position. Players without
        // a viewer keep their current name.
        if (!ArrayExtension.isValidIndex(controlViewers, playerIndex))
        {
            return;
        }

        // 操作するキャラクター番号を算出
        int displayIndex = controlViewers[playerIndex];

        // ビューワーを取得
        GPCharacterSelectViewer targetViewer = getCharacterViewer(displayIndex);
        if (targetViewer == null)
        {
            return;
        }

        LocaleManager localeManager = LocaleManager.getInstance();
        string languageCode = LocaleManager.getLanguageCode();
        // The font comes from the current language, so the default name is drawn with the system
        // font for that language.
        Font font = localeManager.getSystemFont(languageCode);

        // 座標からDefault PlayerName を取得する
        string name = string.Empty;
        if (_ui != null)
        {
            name = _ui.getDefaultName(playerIndex, isCOM);
        }

        targetViewer.setPlayerNameDirect(name, font);
    }

    private bool isOpenForciblyAsSetSidewaysDialog()
    {
        // Without a UI this is false, so the machine never enters DIALOG.
        if (_ui == null)
        {
            return false;
        }

        return _ui.isOpenForciblyAsSetSidewaysDialog();
    }
}
