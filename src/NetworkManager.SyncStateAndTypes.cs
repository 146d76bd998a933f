/*
 * Drives a frame synchronizer through the READY, SYNC, SYNC_END and alone-end states of a finite
 * state machine. It also maps player indices to station and sub-controller slots through a host
 * table read from the host station's received data. Each state's exec method calls updateSync,
 * which steps the synchronizer, refreshes station membership, clears and refills the per-station
 * receive data, updates RTT and input-delay measurements, maintains the host table and sends this
 * station's data. Raw packets come in through receivePacket and go out through update, and both
 * use one shared temporary buffer whose first two bytes are a message type and a station index.
 * setCloneData loads state from a clone and pins the host station, after which updateSync stops
 * rebuilding the host table. The enums, delegates and small structs the manager shares are
 * declared alongside.
 */
using System;

#pragma warning disable 162

/// <summary>
/// ネットワークマネージャー
/// トランスポートへの参照を持ち、状態やそれに紐づくデータを管理する
/// 通信はすべてトランスポート経由でアプリが処理する
/// パフォーマンスを重視して実装する
/// </summary>
public partial class NetworkManager : SingletonBaseWithGameObject<NetworkManager>
{
    private partial class SyncState : AbstractTransportState, ITransportState { //同期ステートクラス
        //コントロールIDを取得
        public bool tryGetCtrlId(ref CtrlID dstId, int playerIndex)
        {
            // Resolves a player index to a controller ID in two lookups. The fixed host station's
            // host data maps the player index to a control-type byte, and CTRL_ID_TBL maps that
            // byte to the ID. Returns false and leaves dstId untouched when playerIndex is -1, the
            // host station index is out of range, the player index lies outside ctrlTypes, or the
            // byte lies outside the table.
            if (playerIndex == -1 || !_recieveDatas.isValidIndex(_fixedHostStationIndex))
                return false;   //無効

            SyncRecieveData recvData = _recieveDatas[_fixedHostStationIndex];
            FixedArrayByte8 ctrlTypes = recvData.hostData.ctrlTypes;
            if (!ctrlTypes.isValidIndex(playerIndex))
                return false;   //無効

            byte ctrlTypeIndex = ctrlTypes[playerIndex];
            if (!CTRL_ID_TBL.isValidIndex((int)ctrlTypeIndex))
                return false;   //無効

            dstId = CTRL_ID_TBL[(int)ctrlTypeIndex];
            return true;
        }

        //プレイヤーインデックスを取得
        public int getPlayerIndex(int stationIndex, int subIndex)
        {
            // Works in the opposite direction to tryGetCtrlId. The station and sub index pick a
            // control type from CTRL_TYPE_TBL, and that type's position in the host's ctrlTypes is
            // the player index. For example, if CTRL_TYPE_TBL[1,0] holds 3 and ctrlTypes holds 3
            // at position 2, the result is 2.
            if (!_recieveDatas.isValidIndex(_fixedHostStationIndex))
                return -1;  //無効

            HostData hostData = _recieveDatas[_fixedHostStationIndex].hostData;
            // Both bounds come from the two table dimensions, so an out-of-range station or sub
            // index yields -1 instead of throwing.
            if (0 <= stationIndex && stationIndex < CTRL_TYPE_TBL.GetLength(0) &&
                0 <= subIndex && subIndex < CTRL_TYPE_TBL.GetLength(1)) {
                byte ctrlType = (byte)CTRL_TYPE_TBL[stationIndex, subIndex];
                int playerIndex = hostData.ctrlTypes.findIndex(ctrlType);
                if (playerIndex >= 0)
                    return playerIndex;
            }
            return -1;  //無効
        }

        //ホストデータをフィックスするか
        public void setFixHostData(bool isFix)
        {
            // Fixing changes no index. It only stops updateSync from overwriting
            // _fixedHostStationIndex with hostStationIndex, so whatever index is held now is the
            // one kept.
            _isFixHostData = isFix;
            if (_isFixHostData)
                Console.WriteLine("host index is fixed to {0}", _fixedHostStationIndex);
        }

        //送信データ
        public SyncSendData getSendData()
        {
            return _sendData;
        }

        //受信データ
        public SyncRecieveData[] getRecieveDatas()
        {
            return _recieveDatas;
        }

        //複製データを設定
        public void setCloneData(CloneState clone)
        {
            if (clone == null)
                return; //nullなので処理をしない

            // Base state is copied first, so hostStationIndex, which is read at the end of this
            // method, is read after the copy.
            copyFrom(clone);
            _playerCount = clone.playerCount;

            // One ReadyData is reused as scratch for every tryGetData call.
            ReadyData readyData = new ReadyData();

            //送信データ読み込み
            CloneSendData sendData = clone.getSendData();
            _sendData.setHostData(sendData.hostData);
            CloneDatas sendDatas = sendData.getReadyDatas();
            // Exactly three ready-data slots are copied. A slot whose tryGetData fails keeps the
            // value already in _sendData.
            for (int i = 0; i < 3; ++i) {
                if (!sendDatas.tryGetData(ref readyData, i))
                    continue;   //取得失敗なので次へ

                _sendData.setReadyData(i, readyData);
            }

            //受信データ読み込み
            CloneRecieveData[] recieveDatas = clone.getRecieveDatas();
            if (recieveDatas != null) {     //nullチェック
                // If the clone has more receive entries than _recieveDatas, the extras are
                // skipped. If it has fewer, the remaining local entries keep their old host and
                // ready data.
                for (int syncDataIndex = 0; syncDataIndex < recieveDatas.Length; ++syncDataIndex) {
                    if (!_recieveDatas.isValidIndex(syncDataIndex))
                        continue;   //領域外なので次へ

                    CloneRecieveData src = recieveDatas[syncDataIndex];

                    CloneDatas recieveDatas2 = src.getReadyDatas();
                    _recieveDatas[syncDataIndex].setHostData(recieveDatas2.hostData);
                    for (int i = 0; i < 3; ++i) {
                        if (!recieveDatas2.tryGetData(ref readyData, i))
                            continue;   //取得失敗なので次へ

                        _recieveDatas[syncDataIndex].setReadyData(i, readyData);
                    }
                }
            }

            //複製したので入っている情報を前提に設定
            _isFixHostData = true;
            // With _isFixHostData set, updateSync no longer replaces this index, so all later
            // player lookups use the host station taken from the cloned data.
            _fixedHostStationIndex = hostStationIndex;
        }

        //プレイヤーインデックスを取得
        public int getMyPlayerIndex(int subIndex)
        {
            // Uses this station's own index, so with several local controllers each subIndex gives
            // that controller's player index, or -1 if the host table has no entry for it.
            return getPlayerIndex(myStationIndex, subIndex);
        }

        //プレイヤーIDを取得(ローカルプレイヤー数1人以上の場合 0 のみホストIDになる)
        public int getHostPlayerIndex()
        {
            // Looks up sub 0 of the fixed host station and returns -1 when no host data is valid
            // or the host table has no entry for that slot.
            return getPlayerIndex(_fixedHostStationIndex, 0);
        }

        //ローカルホストのプレイヤーIDを取得(ホストがリモートの場合は -1)
        public int getLocalHostPlayerIndex()
        {
            // Same lookup as getHostPlayerIndex, but on localHostStIndex instead of the fixed host
            // station.
            return getPlayerIndex(localHostStIndex, 0);
        }

        //プレイヤーインデックス一覧を取得
        public FixedArraySByte8 getPlayerIndices()
        {
            // With no valid host receive slot, callers get an array filled with -1, so every slot
            // reads as having no player.
            if (!_recieveDatas.isValidIndex(_fixedHostStationIndex)) {
                FixedArraySByte8 playerIndices = new FixedArraySByte8();
                playerIndices.setAll(-1);
                return playerIndices;
            }
            return _recieveDatas[_fixedHostStationIndex].hostData.createPlayerIndices();
        }

        //特定プレイヤーのRTTを取得
        public int getPlayerRtt(int playerIndex)
        {
            CtrlID ctrlId = new CtrlID();

            // RTT is measured per station, so all players on one station report the same value. A
            // player that cannot be resolved gives 0.
            if (!tryGetCtrlId(ref ctrlId, playerIndex))
                return 0;
            return _measure.getRtt(ctrlId.stationIndex);
        }

        //特定プレイヤーの最大RTTを取得
        public int getPlayerMaxRtt(int playerIndex)
        {
            CtrlID ctrlId = new CtrlID();

            if (!tryGetCtrlId(ref ctrlId, playerIndex))
                return 0;
            return _measure.getRttMax(ctrlId.stationIndex);
        }

        //すべてのクライアントの最大RTTをクリア
        public void clearAllMaxRtt()
        {
            // Clears both the per-station info maximum and the measurement module's maximum, so
            // neither one keeps an old peak.
            clearStationInfosMaxRtt();
            _measure.clearRttMax();
        }

        //ステートREADY: 実行中の処理を更新
        private FsmSystem.ACTION execReady(FsmSystem fsm)
        {
            // The READY state keeps stepping the synchronizer and exchanging data, but it passes
            // check=false, so checkData never runs here.
            updateSync(false);
            return FsmSystem.ACTION.END;
        }

        //ステートSYNC: 遷移してきた時に処理されるメソッド
        private void entrySync(FsmSystem fsm)
        {
            // The snapshot of enabled stations becomes both the membership baseline and the
            // synchronized set. updateSyncStations later compares against these two values to
            // detect joins and leaves.
            _stationIdBitmap = currentStationIdBitmap();
            _syncStationIdBitmap = _stationIdBitmap;
            // The result goes into _tmpResult because checkResultError reads that field rather
            // than taking a parameter.
            _tmpResult = _synchronizer.start(_stationIdBitmap, myStationIndex, _syncArg.usingDataIdBitmap, _syncArg.delay);
            _synchronizer.sendPeriod = _syncArg.sendPeriod;
            checkResultError("Network manager start sync failed.");
        }

        //ステートSYNC: 実行中の処理を更新
        private FsmSystem.ACTION execSync(FsmSystem fsm)
        {
            // Only SYNC passes check=true, so the dead-flag comparison in checkData runs only in
            // this state and only after the host data has been fixed.
            updateSync(true);

            Synchronizer.State state = _synchronizer.state;
            if (state == Synchronizer.State.Ended)
                fsm.setState(STATE.SYNC_END);
            return FsmSystem.ACTION.END;
        }

        //ステートSYNC_END_ALONE: 実行中の処理を更新
        private FsmSystem.ACTION execPreSyncEndAlone(FsmSystem fsm)
        {
            // If the synchronizer has already left the active states, ending is skipped and the
            // manager moves straight to disconnect. Otherwise one frame is stepped first, and
            // endAlone is called only after that step succeeds, so a failed frame retries on the
            // next call.
            Synchronizer.State state = _synchronizer.state;
            if (state != Synchronizer.State.Waiting &&
                state != Synchronizer.State.Starting &&
                state != Synchronizer.State.Synchronized) {
                setMgrStateDisconnect();
                return FsmSystem.ACTION.END;
            } else if (!updateSync(false)) {
                return FsmSystem.ACTION.END;
            }

            _tmpResult = _synchronizer.endAlone();		//同期終了: アローン
            if (checkResultError("Network manager end sync alone failed.")) {
                return FsmSystem.ACTION.END;
            }

            fsm.setState(STATE.END_ALONE);
            return FsmSystem.ACTION.END;
        }
        private void exitPreSyncEndAlone(FsmSystem fsm)
        {
        }

        //ステートSYNC_END_ALONE: 実行中の処理を更新
        private FsmSystem.ACTION execSyncEndAlone(FsmSystem fsm)
        {
            // Keeps stepping until the synchronizer reports EndedAlone or Ended, then disconnects.
            // In any other state this method returns without changing anything.
            updateSync(false);

            Synchronizer.State state = _synchronizer.state;
            if (state != Synchronizer.State.EndedAlone &&
                state != Synchronizer.State.Ended)
                return FsmSystem.ACTION.END;
            setMgrStateDisconnect();
            return FsmSystem.ACTION.END;
        }
        private void exitSyncEndAlone(FsmSystem fsm)
        {
        }

        //ステートSYNC_END: 遷移してきた時に処理されるメソッド
        private void entrySyncEnd(FsmSystem fsm)
        {
            // end() is issued only from an active state. If the synchronizer is already Ended,
            // entry does nothing and execSyncEnd handles the move to READY.
            Synchronizer.State state = _synchronizer.state;
            if (state != Synchronizer.State.Waiting &&
                state != Synchronizer.State.Starting &&
                state != Synchronizer.State.Synchronized) {
                return;
            }

            _tmpResult = _synchronizer.end();		//同期終了: 通常
            checkResultError("Network manager end sync failed.");
        }

        //ステートSYNC_END: 実行中の処理を更新
        private FsmSystem.ACTION execSyncEnd(FsmSystem fsm)
        {
            UnityEngine.Debug.Log("execSyncEnd");
            // The state returns to READY only after a successful step, a synchronizer state of
            // Ended and an existing host. Otherwise it stays in SYNC_END and steps again on the
            // next call.
            if (!updateSync(false))
                return FsmSystem.ACTION.END;
            UnityEngine.Debug.Log("execSyncEnd Next");

            Synchronizer.State state = _synchronizer.state;
            if (state != Synchronizer.State.Ended)
                return FsmSystem.ACTION.END;

            if (!isExistsHost)
                return FsmSystem.ACTION.END;
            fsm.setState(STATE.READY);
            return FsmSystem.ACTION.END;
        }

        //同期更新
        private bool updateSync(bool check) {
            // ステーション情報を更新
            updateStationInfos();

            // Both values are reset every call, so a failed step leaves the frame number at 0 and
            // the failure flag set for that frame.
            _syncFrameNo = 0;
            _syncStepFailed = false;

            _tmpResult = _synchronizer.step();		//同期フレーム進行
            updateSyncStations();

            // A non-OK result counts as a dropped frame unless the synchronizer has ended.
            // DATA_IS_NOT_ARRIVED_YET returns true as a normal wait, but the rest of the frame is
            // skipped, including receive, host-table work and send. Other results go through
            // checkResultError and return false.
            if (_tmpResult != Synchronizer.Result.OK && synchronizer.state != Synchronizer.State.Ended) {
                _syncStepFailed = true;
                _measure.incDropFrame();
                if (_tmpResult == Synchronizer.Result.DATA_IS_NOT_ARRIVED_YET) {
                    return true;
                }
                else if (_synchronizer.state == Synchronizer.State.Ended) {
                    return false;
                }
                checkResultError("Network manager protocol step failed.");
                return false;
            }
            // The frame number is taken only after a successful step, which is why it is cleared
            // above.
            _syncFrameNo = _synchronizer.frameNumber;

            //通常の同期
            Synchronizer.State state = _synchronizer.state;
            // The same data-ID mask limits both what each station's receive data reads and what
            // send transmits this frame.
            Bit32 usingIds = new Bit32((uint)_syncArg.usingDataIdBitmap);
            // The start time is recorded on the first Synchronized frame, frame 0, so setup time
            // spent before synchronization is not counted in the progress time.
            if (state == Synchronizer.State.Synchronized && _syncFrameNo == 0) {
                _measure.startSync(UnityEngine.Time.realtimeSinceStartup);  //同期開始時刻を記録(この関数の先頭ではなくここから計る)
            }

            //受信データをクリア(アルゴリズムによっては何も受信せず次のフレームに進むこともある)
            for (int i = 0; i < _recieveDatas.Length; ++i)
                _recieveDatas[i].allClear(_isFixHostData);

            //受信データを取得
            int rttMax = 0;
            // The maximum RTT is taken over every enabled station, including any station beyond
            // the range of _recieveDatas that gets no receive call.
            StationInfo[] stations = stationInfos;
            if (stations != null) {
                for (int stIndex = 0; stIndex < stations.Length; ++stIndex) {
                    StationInfo stInfo = stations[stIndex];
                    if (!stInfo.isEnable)
                        continue;   //有効でなければ次へ

                    if (rttMax < stInfo.maxRtt)
                        rttMax = stInfo.maxRtt;

                    if (!_recieveDatas.isValidIndex(stIndex))
                        continue;   //領域外なので次へ

                    _recieveDatas[stIndex].recieve(usingIds, stIndex);
                }
            }
            // The value is cast to ushort, so an RTT above 65535 wraps around.
            _sendData.setRttMax((ushort)rttMax);

            //インプットディレイ情報を更新
            _delayCtrl.update(_measure, _sendData, _synchronizer.delay);

            // Until the host data is fixed, the host index follows hostStationIndex every frame.
            // Player lookups later in this frame therefore use the current host.
            if (!_isFixHostData)
                _fixedHostStationIndex = hostStationIndex;

            //同期状態なら情報を収集
            ERROR_TYPE errType = ERROR_TYPE.NONE;
            // Everything in this branch runs only on synchronized frames. For each receive slot,
            // the three sub-controllers are resolved to player indices and passed to the
            // per-player callbacks, even when the index is -1. The station callback is told
            // whether that slot is the host's.
            if (state == Synchronizer.State.Synchronized) {
                for (int stIndex = 0; stIndex < _recieveDatas.Length; ++stIndex) {
                    SyncRecieveData recvData = _recieveDatas[stIndex];
                    //プレイヤー情報を受信…通知
                    for (int sub = 0; sub < 3; ++sub) {
                        int playerIndex = getPlayerIndex(stIndex, sub);
                        recieveEveryPlayer(onRecieve, playerIndex, sub, recvData);
                    }
                    //ステーション情報を受信…通知
                    recieveEveryStation(onRecieve, recvData, stIndex == hostStationIndex);

                    //計測データ情報を収集
                    MeasureData mesData;
                    recvData.getMeasureData(out mesData);

                    //RTT情報を収集
                    RttData rttData;
                    recvData.getRttData(out rttData);

                    // Measurement and RTT are stored per station. Then calcCurTimes and the buffer
                    // index advance once per synchronized frame, after all stations are stored.
                    _measure.setCurData(stIndex, mesData);
                    _measure.setRtt(stIndex, rttData.rttMax);
                }
                _measure.calcCurTimes((uint)_synchronizer.delay);
                _measure.incBufferIndex();

                // With fixed host data, the host table is not touched and only the optional check
                // runs. Otherwise the host rebuilds its table from the received enable flags, and
                // a non-host copies the host's received table into its own send data.
                if (_isFixHostData) {
                    if (check)
                        errType = checkData();
                }
                else {
                    // The hostData copy is edited and written back with setHostTbls.
                    // updateHostTblByRecieveData makes at most one change, so the table converges
                    // over several frames.
                    if (isHost) {
                        //自分がホストの場合は送信用のホストテーブルを情報収集結果で設定
                        HostData hostData = _sendData.hostData;
                        updateHostTblByRecieveData(ref hostData, playerMax);
                        _sendData.setHostTbls(hostData);
                    } else if (isExistsHost) {
                        //ホストがいる場合は受信したホストテーブルのデータを送信用のホストテーブルに設定
                        if (_recieveDatas.isValidIndex(hostStationIndex))
                            _sendData.setHostTbls(_recieveDatas[hostStationIndex].hostData);
                    }
                }
            }
            else if (stationCount == 1) {
                //ローカル単独の場合は送信用のホストテーブルを自分だけにする(ダブルデバイストランスポートの時に処理される)
                HostData hostData = _sendData.hostData;
                // Runs for all six stations and three subs each. Every slot is deleted except the
                // enabled subs of this station, and then those enabled subs are added. For
                // example, if myStationIndex is 0 and subs 0 and 1 are enabled, the table ends up
                // holding only (0,0) and (0,1).
                for (int stIndex = 0; stIndex < 6; ++stIndex) {
                    for (int sub = 0; sub < 3; ++sub) {
                        if (!_sendData.getCtrlEnable(sub) || myStationIndex != stIndex)
                            hostData.deletePlayer(stIndex, sub);
                    }
                    for (int sub = 0; sub < 3; ++sub) {
                        if (_sendData.getCtrlEnable(sub) && myStationIndex == stIndex)
                            hostData.addPlayer(stIndex, sub);
                    }
                }
                // The same table is also stored in this station's receive slot for the host index,
                // so getPlayerIndex can resolve local players without any received data.
                _sendData.setHostTbls(hostData);

                //自分の受信データにホストテーブルを登録
                if (_recieveDatas.isValidIndex(hostStationIndex))
                    _recieveDatas[hostStationIndex].setHostTbls(hostData);
            }
            else {
                //オフライン，うち，ダブルデバイストランスポートの場合(この処理がないと_playerCount が加算されず別処理で検知しているものが正しく動かず、
                //アーケード版で同期開始時刻がずれて動きが遅くなるようになる)
                //ローカル単独時と同じ処理を行い_sendData.hostdata の登録のみにしておく
                if (_recieveDatas.isValidIndex(hostStationIndex)) {
                    // In this branch the send table is copied into the host receive slot
                    // unchanged. Nothing is deleted or added.
                    HostData hostData = _sendData.hostData;
                    _recieveDatas[hostStationIndex].setHostTbls(hostData);
                }
            }
            // The player count is recomputed every frame from whatever host table the fixed host
            // slot now holds, or from the all -1 array when there is none.
            _playerCount = countPlayers(getPlayerIndices());

            //進捗時意を設定
            float progressTime = _measure.getSyncProgressTime();
            _sendData.setProgressTime(progressTime);

            //データを送信
            _tmpResult = send(usingIds, onSend, _sendData);
            // A send failure returns before checkError, so an error type found by checkData this
            // frame is not reported.
            if (checkResultError("Network manager update sync data send failed.")) {
                return false;
            }

            //エラーチェック
            if (checkError(errType, "Network manager update sync error")) {
                return false;
            }
            return true;
        }

        //同期に参加しているステーションを更新
        private void updateSyncStations()
        {
            //参加中のものをみて、(同期の最初に決定した)参加していないものは除外する
            if (_synchronizer.state == Synchronizer.State.Synchronized && _synchronizer.hasData) {
                // Once synchronized with data, stations in the synchronized set that the
                // synchronizer no longer lists are removed. Nothing adds them back here.
                for (int stIndex = 0; stIndex < 6; ++stIndex) {
                    if ((_syncStationIdBitmap & (1 << stIndex)) != 0 && !_synchronizer.checkEntry(stIndex)) {
                        _syncStationIdBitmap &= ~(1 << stIndex);
                    }
                }
            }

            //離脱および参加
            int curStIdBitmap = currentStationIdBitmap();
            // Joined means bits set in the current bitmap but not in the baseline. Left means bits
            // in the synchronized set that are no longer current. For example, with baseline and
            // synchronized set both 0b0111 and current 0b1011, joined is 0b1000 and left is
            // 0b0100. Any change ends the sync, sets a new baseline and drops the leavers from the
            // synchronized set.
            int joinedStBitmap = (_stationIdBitmap ^ curStIdBitmap) & curStIdBitmap;
            int leftStBitmap = (_syncStationIdBitmap ^ curStIdBitmap) & _syncStationIdBitmap;
            if (joinedStBitmap != 0 || leftStBitmap != 0) {
                Console.WriteLine("member change: joined=0x{0} left=0x{1} - endSync",
                        joinedStBitmap, leftStBitmap);
                _synchronizer.end();
                _stationIdBitmap = curStIdBitmap;
                _syncStationIdBitmap &= ~leftStBitmap;
            }
        }

        //受信した情報からホストテーブルを更新
        private void updateHostTblByRecieveData(ref HostData hostData, int playerMax)
        {
            //ホストテーブルから不要なものを削除
            for (int stIndex = 0; stIndex < _recieveDatas.Length; ++stIndex) {
                // Only one change is made per call. The first (station, sub) that is disabled and
                // actually deleted ends the call. An addition is attempted only if nothing was
                // deleted and the table is below playerMax, and the first enabled slot that is
                // actually added ends the call.
                SyncRecieveData recvData = _recieveDatas[stIndex];
                for (int sub = 0; sub < 3; ++sub) {
                    bool enable;
                    recvData.getCtrlEnable(out enable, sub);
                    if (enable)
                        continue;   //有効なので次へ

                    if (hostData.deletePlayer(stIndex, sub))
                        return; //変更が発生したので終了
                }
            }
            // Counted after the removal pass, which made no change if control reaches here, so the
            // count reflects the table as received.
            int curPlayerCount = hostData.countPlayers();

            //プレイヤー数が最大に達していない場合はホストテーブルにプレイヤー情報を追加する
            if (curPlayerCount >= playerMax)
                return; //満員なので終了 @note 最大人数がPLAYER_COUNT未満の場合、削除処理の繰り返しだけ行う

            for (int stIndex = 0; stIndex < _recieveDatas.Length; ++stIndex) {
                SyncRecieveData recvData = _recieveDatas[stIndex];
                for (int sub = 0; sub < 3; ++sub) {
                    bool enable;
                    recvData.getCtrlEnable(out enable, sub);
                    if (!enable)
                        continue;   //無効なので次へ

                    if (hostData.addPlayer(stIndex, sub))
                        return; //変更が発生したので終了
                }
            }
        }

        //受信情報をチェック
        private ERROR_TYPE checkData()
        {
            // The first enabled station that provides dead flags becomes the reference. Any later
            // station whose bitmask differs makes the result LOST_SYNC. Stations whose flags
            // cannot be read are ignored, so zero or one reporting station gives NONE.
            Bit8 firstRecvPlayerIsDead = new Bit8();
            bool isFirstRecieve = false;

            //各ステーションの情報をチェック
            StationInfo[] stations = stationInfos;
            for (int stIndex = 0; stIndex < stations.Length; ++stIndex) {
                StationInfo stInfo = stations[stIndex];
                if (!stInfo.isEnable)
                    continue;   //無効なので次へ

                if (!_recieveDatas.isValidIndex(stIndex))
                    continue;   //領域外なので次へ

                Bit8 playerIsDead;  //死んでいるか
                SyncRecieveData recvData = _recieveDatas[stIndex];
                if (!recvData.getPlayerIsDead(out playerIsDead))
                    continue;   //取得失敗なので次へ

                if (!isFirstRecieve) {
                    //最初の受信情報チェック
                    firstRecvPlayerIsDead = playerIsDead;
                    isFirstRecieve = true;
                }
                else if (firstRecvPlayerIsDead.bits != playerIsDead.bits) {
                    //2回め以降の情報が不一致はおかしいのでエラー
                    return ERROR_TYPE.LOST_SYNC;
                }
            }
            return ERROR_TYPE.NONE;
        }

        //パケットを受信する
        public void receivePacket(byte[] packet)
        {
            // Byte 0 is the message type and is not checked here. Byte 1 is the sending station,
            // and the rest is the payload. Packets shorter than 2 bytes, payloads larger than
            // _tmpBuffer, and senders at index 6 or above are dropped, as is everything once the
            // synchronizer has Ended.
            if (_synchronizer == null || _synchronizer.state == Synchronizer.State.Ended)
                return;
            if (packet == null || packet.Length < 2 || packet.Length - 2 > _tmpBuffer.Length)
                return; //サイズ不正なので処理をしない
            int sendStationIndex = packet[1];
            if (sendStationIndex >= 6)
                return; //ステーション範囲外なので処理をしない
            // Only the payload length is overwritten, and the whole buffer is then passed to the
            // synchronizer, so bytes past the payload still hold earlier contents.
            Array.Copy(packet, 2, _tmpBuffer, 0, packet.Length - 2);
            _synchronizer.receivePacket(sendStationIndex, _tmpBuffer);
        }

        //シンクロアップデート
        public Synchronizer.Result update(bool step)
        {
            // Unlike updateSync, a missing-data step is reported as OK here. Packets are still
            // sent after a failed step.
            Synchronizer.Result result = Synchronizer.Result.OK;
            if (_synchronizer != null && _synchronizer.state != Synchronizer.State.Ended) {
                if (step) {
                    result = _synchronizer.step();
                    if (result == Synchronizer.Result.DATA_IS_NOT_ARRIVED_YET) {
                        result = Synchronizer.Result.OK;   //データが届かないのはエラーではない
                    }
                }

                NetworkManager mgr = NetworkManager.getInstance();
                //現在のビットマップからチェックしない為、全部チェックして送信する
                for (int stIndex = 0; stIndex < 6; ++stIndex) {
                    // All six stations are tried rather than only the current bitmap. A station
                    // gets a packet only when it has pending data and the manager reports it as
                    // sendable.
                    byte[] dst = _synchronizer.packetToSend[stIndex];
                    //ロビーパケットが追加されて、送れるはずのステーションからパケットが送れてない
                    //結合エラーとかはそれにより修正されてる
                    if (mgr.isSendable(stIndex) && dst != null) {
                        // The header mirrors what receivePacket parses: type in byte 0 and this
                        // station in byte 1. The payload must therefore fit in the buffer length
                        // minus 2.
                        _tmpBuffer[0] = (byte)MessageType.SyncProtocol;
                        _tmpBuffer[1] = (byte)myStationIndex;
                        Array.Copy(dst, 0, _tmpBuffer, 2, dst.Length);
                        mgr.sendPacketToStation(stIndex, _tmpBuffer, dst.Length + 2);
                    }
                }
            }
            return result;
        }

        //結果のエラーをチェック
        private bool checkResultError(string errMsg)
        {
            // Only these six results count as errors. OK, DATA_IS_NOT_ARRIVED_YET and any other
            // value return false. On an error the step-failure flag is cleared.
            switch (_tmpResult) {
                case Synchronizer.Result.BAD_PARAM:
                case Synchronizer.Result.NOT_IMPLEMENTED:
                case Synchronizer.Result.INVALID_STATE:
                case Synchronizer.Result.DATA_IS_ALREADY_SET:
                case Synchronizer.Result.UNAVAILABLE_DATA:
                case Synchronizer.Result.NO_DATA:
                    _syncStepFailed = false;
                    return true;    //エラーあり
            }
            return false;   //エラーなし
        }

        //エラー檢査
        protected override bool checkError(ERROR_TYPE errType, string errMsg)
        {
            // Wraps the base check and clears the step-failure flag whenever the base reports an
            // error, the same way checkResultError does.
            if (base.checkError(errType, errMsg)) {
                _syncStepFailed = false;
                return true;
            }
            return false;
        }

        //現在のビットマップ
        private int currentStationIdBitmap()
        {
            // Bit n is set when station n is enabled. For example, stations 0 and 2 enabled gives
            // 0b101, which is 5.
            StationInfo[] infos = stationInfos;
            int bits = 0;
            for (int stIndex = 0; stIndex < infos.Length; ++stIndex) {
                if (infos[stIndex].isEnable)
                    bits |= (1 << stIndex);
            }
            return bits;
        }

        //ステート
        private struct State
        {
            public int INIT;
            public int READY;
            public int SYNC;
            public int PRE_END_ALONE;
            public int END_ALONE;
            public int SYNC_END;
            public int END;
        }
    }

    //CTRL情報
    private enum CTRL_TYPE : byte
    {
        //※ CTRL_TBL, SyncManager.CTRL_TBL を同時に修正すること
        STATION01_1P = 0,
        /// <summary>
        /// Each value is station times 3 plus sub, counting from zero. For example, STATION04_2P is
        /// 3 × 3 + 1 = 10.
        /// </summary>
        STATION01_2P = 1,
        STATION01_3P = 2,
        STATION02_1P = 3,
        STATION02_2P = 4,
        STATION02_3P = 5,
        STATION03_1P = 6,
        STATION03_2P = 7,
        STATION03_3P = 8,
        STATION04_1P = 9,
        STATION04_2P = 10,
        STATION04_3P = 11,
        STATION05_1P = 12,
        STATION05_2P = 13,
        STATION05_3P = 14,
        STATION06_1P = 15,
        STATION06_2P = 16,
        STATION06_3P = 17,
        /// <summary>
        /// 6 stations times 3 subs gives 18 entries.
        /// </summary>
        MAX	= 18,
    }

    /// <summary>
    /// NONE, INVALID and NOT_ERROR all share 0, and SDK shares the value 1 with the member that
    /// follows NONE.
    /// </summary>
    public enum ERROR_TYPE
    {
        NONE,
        INVALID = NONE,
        NOT_ERROR = NONE,
        NEX_ERROR,
        /// 接続異常.
        LOST_CONNECT,
        /// 同期ズレ.
        LOST_SYNC,
        /// 部屋満員.
        ROOM_MAX,
        UNKNOWN,
        SDK = NEX_ERROR,
    }

    /// <summary>
    /// The GP variants are the STD values with bit 0x80 set, so FREE, LEAGUE, FRIEND and NUMBER
    /// keep the same low bits in both. GP_JOINT_ROOM, 0x84, has no STD counterpart.
    /// </summary>
    private enum GAME_MODE : uint
    {
        STD_FREE        = 0x00,
        STD_LEAGUE      = 0x01,
        STD_FRIEND      = 0x02,
        STD_NUMBER      = 0x03,
        GP_FREE         = 0x80,
        GP_LEAGUE       = 0x81,
        GP_FRIEND       = 0x82,
        GP_NUMBER       = 0x83,
        GP_JOINT_ROOM   = 0x84,
    }

    //操作状態インターフェイス
    private interface ITransportState {
        //情報
        string name { get; }                                        //名前
        bool isHost { get; }                                        //自ステーションがホストか
        bool isLocalHost { get; }                                   //ローカルホストがいるか
        bool isInRoom { get; }                                      //部屋に入っているか
        bool isInHostRoom { get; }                                  //ホストが部屋にいるか
        bool isReady { get; }                                       //レディ状態か
        bool isTrans { get; }                                       //トランスファー状態か
        bool isExistsHost { get; }                                  //ホストが存在するか
        bool allowDisconnect { get; }                               //切断を許可するか
	    /// <summary>
	    /// When synchronization is not active, updateSync uses a value of 1 to choose the branch
	    /// that builds a host table with only local players.
	    /// </summary>
	    int stationCount { get; }									//同期中のステーション数
        int playerCount { get; }                                    //プレイヤー数

        //状態セット
        void setPlayerMax(int max);                                 //最大プレイヤー人数をセット

        //プレイヤーID
        bool tryGetCtrlId(ref CtrlID dstId, int playerIndex);       //コントロールIDを取得
        bool tryGetStationInfo(ref StationInfo info, int stationIndex);
        int getPlayerIndex(int stationIndex, int subIndex);         //プレイヤーインデックスを取得
        int getMyPlayerIndex(int subIndex);                         //プレイヤーインデックスを取得
        int getHostPlayerIndex();                                   //ホストのプレイヤーインデックスを取得
        int getLocalHostPlayerIndex();                              //ローカルホストのプレイヤーインデックスを取得
        FixedArraySByte8 getPlayerIndices();                        //プレイヤーインデックス一覧を取得

        //ステーション固定
        void fixStationsForJoint();                                 //リードトランスポートとジョイントトランスポートに使用するステーションを設定(１対１でない場合は全ステーション)
        void fixAllStations();                                      //すべてのステーションを使用するように設定
        void clearFixedStations();                                  //ステーションの固定解除
        void decideStationIndexByIdSort(bool enable);               //IDのソートでステーションインデックスを決定するかどうか

        //統計情報
        int getPlayerRtt(int playerIndex);                          //特定プレイヤーのRTTを取得
        int getPlayerMaxRtt(int playerIndex);                       //特定プレイヤーの最大RTTを取得
        void clearAllMaxRtt();                                      //最大RTTをクリア
    }

    public enum JOINT_TYPE : uint
    {
        SOLO_VS_SOLO,
        SOLO_VS_MAX,
        MAX_VS_SOLO,
        MAX_VS_MAX,
    }

    private struct JointState {
        public int INIT;

        public int JOINT_MATCH;
        public int CREATE_JOINT_SESSION;
        public int CLIENT_JOINT_WAIT;

        public int JOINT_SESSION;
        public int LOBBY_JOINT_WAIT;
        public int JOINT_GUEST_COUNT_WAIT;
        public int ALL_JOINT_WAIT;
        public int END_JOINT;
    };

	private enum LOCAL_GAME_MODE : int
    {
        STD,
        GP,
    };

    public enum MESH_TYPE : int
    {
        FULL,       //フルメッシュ
        RELAY,      //サーバーリレー
    }

    private enum MessageType : byte
    {
        /// <summary>
        /// SyncProtocol is 0 and is the byte update writes at offset 0 of every outgoing sync
        /// packet.
        /// </summary>
        SyncProtocol,
        CloneProtocol,
        MemberIdTableProtocol,
        JointLobbyId,
        JointGuestCount,
    }

    //ネットワークタイプ
    public enum NET_TYPE : int
    {
        LOCAL,
        LAN,        //ローカルと実質同じ?
        INET,       //NEXは使っていない(旧来のサーバーとのプロトコルはサポート外)
    }

    public delegate void OnDisconnectByOS();
    /// <summary>
    /// The send callbacks deliver their value through a ref parameter and return bool. The receive
    /// callbacks below take the received value as a plain argument.
    /// </summary>
    public delegate bool OnSendCtrlEnable(int subIndex, ref bool enable);
    public delegate bool OnSendInputData(int subIndex, ref BattleInput.InputData inputDatas);
    public delegate bool OnSendInputDelay(ref byte inputDelay);
    public delegate bool OnSendPlayerInfo(int subIndex, ref PlayerInfo playerInfo);
    public delegate bool OnSendSceneState(int subIndex, ref byte sceneStateIndex);
    public delegate bool OnSendPlayerIsDead(int playerIndex, ref bool playerIsDead);
    public delegate bool OnSendRandSeed(ref int seed);
    public delegate void OnRecieveCtrlEnable(int playerIndex, bool enable);
    public delegate void OnRecieveInputData(int playerIndex, BattleInput.InputData inputDatas);
    public delegate void OnRecieveInputDelay(byte inputDelay);
    public delegate void OnRecievePlayerInfo(int playerIndex, PlayerInfo playerInfo);
    public delegate void OnRecieveSceneState(int playerIndex, byte sceneStateIndex);
    public delegate void OnRecieveRandSeed(int seed);

    //接続品質を表すフラグ
    public enum QUALITY: int
    {
        NONE,   ///< 表示しない
        BEST,   ///< 参考: RTT    0～30
        GOOD,   ///< 参考: RTT   30～50
        NG,     ///< 参考: RTT   50～100
        BAD,    ///< 参考: RTT  100～
    };

	//レディタイプ
	public enum READY_TYPE : int
    {
        SYNC,
        CLONE,
        /// <summary>
        /// NORMAL is an alias of SYNC, so both are 0.
        /// </summary>
        NORMAL = SYNC,
    }

    public struct RandomMatchSettings
    {
        public enum TYPE : byte
        {
            BEST = 0x00,
            IN_COUNTRY = 0x01,
            GOOD = 0x02,
            GLOBAL = 0x03,
            ROOM_NUMBER = 0x04,
        }
        public TYPE type;
        public string countryCode;
        public uint ratingValue;
    }

    private struct RttInputDelay
    {
	    public float rtt;               //RTT値
	    public byte delay;              //初期値インプットディレイ値
    }

    private struct RttQuality
    {
        public float rtt;               //RTT値
        public QUALITY quality;         //品質
    }

    private struct STATE
    {
        /// <summary>
        /// These string constants serve as state names, one per name.
        /// </summary>
        public const string INIT = "init";
        public const string STEAMWORKS_NETWORK_INIT = "steamworksNetworkInit";
        public const string START = "start";
        public const string STARTED = "started";
        public const string RANDOM_MATCH = "randomMatch";
        public const string DISCONNECT_FOR_RERANDOM_MATCH = "disconnectForRerandomMatch";
        public const string SEARCH_SESSION_BY_CRITERIA = "searchSessionByCriteria";
        public const string SEARCH_SESSION_BY_PRINCIPAL_ID = "searchSessionByPrincipalId";
        public const string FRIEND_REQUEST_LOBBY_DATA = "friendRequestLobbyData";
        public const string SEARCHED = "searched";
        public const string CREATE_SESSION = "createSession";
        public const string JOIN_SESSION = "joinSession";
        public const string IN_SESSION = "inSession";
        public const string CLONE = "clone";
        public const string SYNC = "sync";
        public const string LEAVE_JOINT = "leaveJoint";
        public const string DISCONNECT = "disconnect";
        public const string ERROR = "error";
        public const string ERROR_HANDLING = "errorHandling";
        public const string ERROR_RECOVERING = "errorRecovering";
    }
    private struct SUB_STATE
    {
        public const string IN_FOCUS = "inFocus";
        public const string OUT_FOCUS_COUNT = "outFocusCount";
        public const string OUT_FOCUS_END = "outFocusEnd";
    }

    //開始パラメータ
    public struct StartParam
    {
        public NET_TYPE netType;
        public READY_TYPE readyType;
        public MESH_TYPE meshType;
    }
}
