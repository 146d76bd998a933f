/*
 * Runs the networked battle phase frame by frame. Local input is buffered in one send slot per
 * station player and handed to the network manager when it asks, while input received for all
 * eight player slots is applied to the players on every update. On frames where the game may not
 * advance, local input is still collected and carried into the next sent input. The pre-countdown
 * phase starts sync and error handling, waits until sync is reached, then requires sync for every
 * update and arms per-player keep-alive timers. A participating player whose timer runs out
 * without a control-enable message is sent off and reported to the UI.
 */
using UnityEngine;

public abstract partial class AbstractGPNetBattleScene
{
    private class BattleState : AbstractGPBattleSceneBase.AbstractBattleState
    {
        /// <summary>
        /// 通信切断となった時に強制的に落とされるまでの時間
        /// </summary>
        private const float SENT_OFF_PLAYER_DISCONNECT_TIME = 1.0f;
        /// <summary>
        /// 対戦シーン(ゲーム内通信版)
        /// </summary>
        private AbstractGPNetBattleScene _netBattleScene = null;
        /// <summary>
        /// UI.
        /// </summary>
        private AbstractGPNetworkMultiBattleUIBase _netUi = null;
        /// <summary>
        /// Set once sync is first reached in execPreCountDown and cleared in initBattleInternal;
        /// while false, no keep-alive timer counts down.
        /// </summary>
        private bool _enableSentOffPlayer = false;
        /// <summary>
        /// ステーション内プレイヤーの数
        /// </summary>
        private int _playerCntInStation = 0;
        /// <summary>
        /// ステーション内プレイヤーのキャラクターインデックス
        /// </summary>
        private int[] _stationPlayerIndices = null;

        /// <summary>
        /// One slot per station input; each holds the merged input that onSendInputData hands to
        /// the network manager next.
        /// </summary>
        private BattleInput.InputData[] _sendDatas = new BattleInput.InputData[] { BattleInput.InputData.INVAID_DATA, BattleInput.InputData.INVAID_DATA, BattleInput.InputData.INVAID_DATA };
        /// <summary>
        /// Filled by onRecieveInputData and pushed to the players in updateInput on every update.
        /// </summary>
        private BattleInput.InputData[] _recieveDatas = new BattleInput.InputData[8];
        /// <summary>
        /// Input gathered while game updates are blocked; onInput merges it into the next send and
        /// then clears it.
        /// </summary>
        private BattleInput.InputData[] _dropFrameDatas = new BattleInput.InputData[] { BattleInput.InputData.INVAID_DATA, BattleInput.InputData.INVAID_DATA, BattleInput.InputData.INVAID_DATA };
        /// <summary>
        /// Keep-alive countdown per player, refilled to SENT_OFF_PLAYER_DISCONNECT_TIME whenever a
        /// control-enable message arrives.
        /// </summary>
        private float[] _disconnectedTimers = new float[8];

        public BattleState(int playerCntInStation,
                           string name,
                           AbstractGPNetBattleScene scene,
                           AbstractGPNetworkMultiBattleUIBase ui) :
                                base(name, scene, ui)
        {
            // Number of leading send slots that really transmit; onSendInputData and
            // onSendCtrlEnable compare the slot index against it.
            _playerCntInStation = playerCntInStation;

            _netBattleScene = scene;
            _netUi = ui;

            NetworkManager netMng = SingletonBaseWithGameObject<NetworkManager>.getInstance();
            // The network manager's player index for each of the three station slots is captured
            // once, here; getVinbrationControllerIndex searches this array.
            _stationPlayerIndices = new int[3];
            for (int i = 0; i < _stationPlayerIndices.Length; i++)
            {
                _stationPlayerIndices[i] = netMng.getPlayerIndex(i);
            }
        }

        protected override bool allowPauseGame
        {
            get { return false; }
        }

        public override void onInput(int inputIndex, BattleInput.InputData inData)
        {
            if (isInit) return;
            // Only indices 0 to 2 have a send slot; other indices are dropped.
            if (!_sendDatas.isValidIndex(inputIndex)) return;

            //part21合流時ポーズバグ対応
            BattleInput.InputData dropData = getDropFrameInputData(inputIndex);
            if (isPause)
            {
                //ドロップデータをクリア
                dropData.reset();
                //ポーズモーション対応：if文はポーズ時のみ適用
                inData.reset();
            }

            // Input gathered on blocked frames is merged with this frame's input. The slot is then
            // cleared so that input is sent only once.
            _sendDatas[inputIndex] = BattleInput.InputData.merge(dropData, inData);
            resetDropFrameData(inputIndex);
        }

        /// <summary>
        /// [送信CB] 入力データ
        /// </summary>
        public bool onSendInputData(int subIndex, ref BattleInput.InputData inputData)
        {
            //戦闘が終了しいるため、同時交信を止める
            if (isInit) return false;

            // Returning false tells the network manager that this slot has no input to send.
            if (!_sendDatas.isValidIndex(subIndex)) return false;

            //戦闘の勝敗が決したときに、意図せず他の数値が設定され
            //同時交信スタックを解消できなくなる
            if (subIndex >= _playerCntInStation) return false;

            // The battle input for this slot is refreshed before it is read, so the value sent is
            // this frame's merged data.
            ctrls.battleInput.update(subIndex);
            inputData = _sendDatas[subIndex];
            return true;
        }

        public bool onSendCtrlEnable(int subIndex, ref bool isEnable)
        {
            // Always answers. Only slots below the station player count report enabled; for
            // example, with two players, slot 2 reports false.
            isEnable = (subIndex < _playerCntInStation);
            return true;
        }

        public bool onSendPlayerIsDead(int playerIndex, ref bool playerIsDead)
        {
            // Returns false when there is no answer: during init, or when the player controller or
            // the player is missing.
            if (isInit) return false;

            PlayerController playerCtrl = ctrls.player;
            if (playerCtrl == null) return false;

            Player player = playerCtrl.getPlayer(playerIndex);
            if (player == null) return false;

            playerIsDead = player.isDead;
            return true;
        }

        public void onRecieveInputData(int index, BattleInput.InputData inputData)
        {
            if (isInit) return;
            if (_recieveDatas == null) return;
            // Indices outside the eight receive slots are ignored.
            if (!_recieveDatas.isValidIndex(index)) return;

            _recieveDatas[index] = inputData;
        }

        public void onRecieveCtrlEnable(int playerIndex, bool enable)
        {
            if (isInit) return;
            // Only enable messages count as a sign of life; a disabled one leaves the timer
            // running.
            if (!enable) return;
            if (!_disconnectedTimers.isValidIndex(playerIndex)) return;

            // Refilling the timer keeps this player from being sent off by updateAllowGameUpdate.
            _disconnectedTimers[playerIndex] = SENT_OFF_PLAYER_DISCONNECT_TIME;
        }

        protected override void entryPreCountDown(FsmSystem fsm)
        {
            // Every timer starts full so that no player is sent off for time spent before the
            // countdown.
            for (int i = 0; i < _disconnectedTimers.Length; i++)
            {
                _disconnectedTimers[i] = SENT_OFF_PLAYER_DISCONNECT_TIME;
            }

            if (_netBattleScene == null) return;

            _netBattleScene.startErrorHandling();
            // Error handling starts before sync is requested, so a failure while sync is being set
            // up is detected.
            _netBattleScene.startSync();
        }

        protected override FsmSystem.ACTION execPreCountDown(FsmSystem fsm)
        {
            if (_netBattleScene == null) return FsmSystem.ACTION.END;

            // Stays in pre-countdown until the battle process reaches its sync state.
            if (!_netBattleScene.isSync()) return FsmSystem.ACTION.END;

            // From here on, allowBattleUpdate blocks each update that happens while sync is lost.
            _netBattleScene.startNeedSync();
            _enableSentOffPlayer = true;
            fsm.next();
            return FsmSystem.ACTION.END;
        }

        protected override void initBattleInternal()
        {
            _enableSentOffPlayer = false;
        }

        protected override void updateInput()
        {
            for (int i = 0; i < _recieveDatas.Length; i++)
            {
                BattleInput.InputData inputData = _recieveDatas[i];
                // Every receive slot is applied, including the local players' slots, so local
                // players also move by the input that came back from the network.
                btlCtrlsCmdSetter.setPlayerCmd(ctrls.player, i, inputData);
            }
        }

        protected override void updateAi()
        {
            // Nothing is done: every player is driven by received input.
            return;
        }

        protected override bool allowGameUpdate()
        {
            if (_netBattleScene == null) return false;

            // Game updates are allowed only when the scene's sync and network checks pass.
            return _netBattleScene.allowBattleUpdate();
        }

        protected override void updateAllowGameUpdate()
        {
            if (!_enableSentOffPlayer) return;

            // Example: at a deltaTime of 0.016 with no enable message, a timer of 1.0 reaches zero
            // on the 63rd update.
            float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;

            PlayerController playerCtrl = ctrls.player;
            for (int i = 0; i < _disconnectedTimers.Length; i++)
            {
                Player player = playerCtrl.getPlayer(i);
                // Empty and non-participating slots are not timed.
                if (player == null || !player.isParticipatingGame) continue;

                _disconnectedTimers[i] -= deltaTime;
                // Once a timer reaches zero it stays at or below zero until an enable message
                // refills it.
                if (_disconnectedTimers[i] > 0) continue;

                player.sentOff();
                if (_netUi != null)
                {
                    _netUi.setDisconnectPlayer(i);
                }
            }

        }

        protected override void updateNotAllowGameUpdate()
        {
            // Local input from frames that cannot advance is stored so that onInput can send it
            // later.
            updateDropFrameData();
        }

        protected override int getVinbrationControllerIndex(int playerIndex)
        {
            int vibIndex = -1;
            if (_stationPlayerIndices == null) return vibIndex;

            // Returns the player's position among the station slots. For example, if the slots
            // held players 4, 5 and 6, player 5 would map to controller 1.
            vibIndex = System.Array.IndexOf(_stationPlayerIndices, playerIndex);
            // IndexOf returns -1 for a player who is not local, and that index fails this check.
            if (!_stationPlayerIndices.isValidIndex(vibIndex)) return -1;

            return vibIndex;
        }

        private BattleInput.InputData getDropFrameInputData(int inputIndex)
        {
            // A sentinel is returned for an index that has no slot, so the merge adds no input.
            if (!_dropFrameDatas.isValidIndex(inputIndex)) return BattleInput.InputData.INVAID_DATA;

            return _dropFrameDatas[inputIndex];
        }

        private void resetDropFrameData(int inputIndex)
        {
            if (!_dropFrameDatas.isValidIndex(inputIndex)) return;

            _dropFrameDatas[inputIndex] = BattleInput.InputData.INVAID_DATA;
        }

        private void resetDropFrameData()
        {
            for (int i = 0; i < _dropFrameDatas.Length; i++)
            {
                resetDropFrameData(i);
            }
        }

        private void updateDropFrameData()
        {
            for (int i = 0; i < _dropFrameDatas.Length; i++)
            {
                // Merging keeps earlier blocked frames' input while adding each new frame's input.
                _dropFrameDatas[i] = BattleInput.InputData.merge(_dropFrameDatas[i], ctrls.battleInput.getInputData(i));
            }
        }
    }
}
