/*
 * Drives the clone phase of the transport, in which PiaPluginClone exchanges this station's send
 * data with per-station receivers while this class carries the plugin's packets over the manager's
 * own broadcast. entryClone registers the send data and receivers, then starts the plugin. Every
 * exec handler calls updateClone, which updates the plugin, sends its queued packets and refreshes
 * station info. While the protocol is Active it also passes received records to the onRecieve
 * callbacks, then rebuilds the host table and sends local data. Once the protocol reports
 * Inactive, the wait handlers unregister everything and enter READY or disconnect.
 */
using System;
using System.IO;

public partial class NetworkManager
{
    /// <summary>
    /// Clone状態
    /// </summary>
    private partial class CloneState : AbstractTransportState, ITransportState
    {

        //--------------------------------------
        // state handler.
        //--------------------------------------

        /// <summary>
        /// satisfyReady
        /// </summary>
        private FsmSystem.ACTION execReady(FsmSystem fsm)
        {
            // Keeps the clone exchange running every step without changing state.
            this.updateClone();
            return FsmSystem.ACTION.END;
        }


        /// <summary>
        /// Clone開始
        /// </summary>
        private void entryClone(FsmSystem fsm)
        {
            // The send data and every receiver register before Start; execWaitToReady and
            // execWaitToDisconnect undo this registration.
            _sendData.registerToPia();
            for (var i = 0; i < _recievers.Length; ++i)
            {
                _recievers[i].registerToPia();
            }
            //pia clone settings.
            PiaPluginClone.SetSendPeriod(_cloneArg.sendPeriod);
            PiaPluginClone.Start();
        }

        private FsmSystem.ACTION execClone(FsmSystem fsm)
        {
            updateClone();
            var s = _updateResult.cloneProtocolState;
            switch(s)
            {
                // Inactive moves the machine to WAIT_TO_READY; any other protocol state keeps
                // cloning.
                case PiaPluginClone.CloneProtocolState.Inactive:
                    fsm.setState(STATE.WAIT_TO_READY);
                    break;
                default: break;
            }
            return FsmSystem.ACTION.END;
        }

        private void exitClone(FsmSystem fsm)
        {
            // Stop is skipped when the protocol has already reached Inactive or Stop.
            var state = _updateResult.cloneProtocolState;
            if (state == PiaPluginClone.CloneProtocolState.Inactive ||
                    state == PiaPluginClone.CloneProtocolState.Stop)
            { return; }
            // checkResultError reads _tmpResult, so it must follow this assignment.
            _tmpResult = PiaPluginClone.Stop();
            checkResultError("Network manager stop clone failed.");
        }

        private FsmSystem.ACTION execWaitToReady(FsmSystem fsm)
        {
            this.updateClone();
            var s = _updateResult.cloneProtocolState;
            // Waits both while the protocol is not Inactive and while no host exists. Only when
            // both conditions clear are the registrations removed and READY entered.
            if (s != PiaPluginClone.CloneProtocolState.Inactive)
            { return FsmSystem.ACTION.END; }
            if (!isExistsHost)
            { return FsmSystem.ACTION.END; }

            // unregister sendRecieve process from pluginClone.
            for (var i = 0; i < _recievers.Length; ++i)
            { _recievers[i].unregisterFomPia(); }
            _sendData.unregisterFromPia();

            fsm.setState(STATE.READY);
            return FsmSystem.ACTION.END;
        }
        private FsmSystem.ACTION execWaitToDisconnect(FsmSystem fsm)
        {
            // Same wait as execWaitToReady but without the host check, ending in disconnect
            // instead of READY.
            this.updateClone();
            var s = _updateResult.cloneProtocolState;
            if (s != PiaPluginClone.CloneProtocolState.Inactive)
            { return FsmSystem.ACTION.END; }

            // unregister sendRecieve process from pluginClone.
            for (var i = 0; i < _recievers.Length; ++i)
            { _recievers[i].unregisterFomPia(); }
            _sendData.unregisterFromPia();

            setMgrStateDisconnect();
            return FsmSystem.ACTION.END;
        }



        //-----------------------
        // Sender / Reciever.
        //-----------------------
        
        /// <summary>
        /// 非信頼パケット受信処理
        /// </summary>
        public void receiveUnreliablePacket(byte[] message)
        {
            // Frame layout: byte 0 is a marker, byte 1 the sender station, the rest the payload. A
            // 7-byte message gives a 5-byte payload; the marker byte is not checked, and messages
            // under 2 bytes are dropped.
            if (message == null || message.Length < 2)
            { return; }
            int stationID = message[1];
            //対象局パケットを使う
            var payload = new byte[message.Length - 2];//除外分も含めての配列
            Array.Copy(message, 2, payload, 0, message.Length - 2);
            PiaPluginClone.ReceivePacket(stationID, payload);
        }

        /// <summary>
        /// 信頼性パケット受信処理
        /// </summary>
        public void receiveReliablePacket(byte[] message)
        {
            if (message == null || message.Length < 4)
            { return; }
            // Bytes 1–2 hold the frame length including the 4-byte header, and byte 3 holds the
            // station. A 10-byte payload arrives with length 14, and bytes 4–13 are copied.
            // Lengths under 4 or beyond the message are dropped, and bytes past the stated length
            // are ignored.
            int size = BitConverter.ToUInt16(message, 1);
            if (size < 4 || size > message.Length)
            { return; }
            int stationID = message[3];
            //対象局パケットを使う
            var payload = new byte[size - 4];//除外分も含めての配列
            System.Array.Copy(message, 4, payload, 0, size - 4);
            PiaPluginClone.ReceivePacket(stationID, payload);
        }

        /// <summary>
        /// パケット送信
        /// </summary>
        public void sendPacket()
        {
            // Each queued packet is wrapped in the frame the receive methods expect and broadcast
            // through the manager. Each queue is cleared only after all of its packets have been
            // sent.
            var mgr = SingletonBaseWithGameObject<NetworkManager>.getInstance();

            var reliabledPackets = PiaPluginClone.GetPacketsReliable();
            for (var i = 0; i < reliabledPackets.Count; ++i)
            {
                var net_ms = new MemoryStream();
                var net_writer = new BinaryWriter(net_ms);
                net_writer.Write((byte)0x1);
                // The length counts the 4-byte header plus the payload, and BinaryWriter stores it
                // little-endian.
                net_writer.Write((ushort)(reliabledPackets[i].Length + 4));
                net_writer.Write((byte)myStationIndex);
                net_writer.Write(reliabledPackets[i]);
                var send_buf = net_ms.ToArray();
                mgr.sendPacketToAll(send_buf, send_buf.Length);
            }
            PiaPluginClone.ClearPacketsReliable();

            var unreliabledPackets = PiaPluginClone.GetPacketsUnreliable();
            for (var i = 0; i < unreliabledPackets.Count; ++i)
            {
                var net_ms = new MemoryStream();
                var net_writer = new BinaryWriter(net_ms);
                net_writer.Write((byte)0x1);
                // Unreliable frames carry no length, only the marker and station bytes.
                net_writer.Write((byte)myStationIndex);
                net_writer.Write(unreliabledPackets[i]);
                mgr.sendPacketToAll(net_ms.ToArray(), (int)net_ms.Length);
            }
            PiaPluginClone.ClearPacketsUnreliable();
        }



        //--------------------------------------
        // Functions.
        //--------------------------------------

        public void setSyncData(SyncState sync)
        {
            // A null sync is ignored. Otherwise the common state is copied, then host data and up
            // to three ready records for the send side and for each receive slot that exists here.
            if (sync == null)
            { return; }
            copyFrom(sync);
            _playerCount = sync.playerCount;
            var readyData = new NetworkManager.ReadyData();
            var sendData = sync.getSendData();
            _sendData.setHostData(sendData.hostData);
            for (var i = 0; i < 3; ++i)
            {
                // readyData is reused across slots; a slot whose tryGetReadyData fails is skipped,
                // so that slot keeps its previous record.
                if (!sendData.tryGetReadyData(ref readyData, i))
                { continue; }
                _sendData.setReadyData(i, readyData);
            }
            var recvDatas = sync.getRecieveDatas();
            if (recvDatas != null)
            {
                for (int i = 0, c = recvDatas.Length; i < c; ++i)
                {
                    if (!_recieveDatas.isValidIndex(i))
                    { continue; }
                    var recvData = recvDatas[i];
                    _recieveDatas[i].setHostData(recvData.hostData);
                    for (var j = 0; j < 3; ++j)
                    {
                        if (!recvData.tryGetReadyData(ref readyData, j))
                        { continue; }
                        _recieveDatas[i].setReadyData(j, readyData);
                    }
                }
            }
        }

        public int getMyPlayerIndex(int subIndex)
        {
            return getPlayerIndex(myStationIndex, subIndex);
        }

        public int getHostPlayerIndex()
        {
            return getPlayerIndex(hostStationIndex, 0);
        }
        public int getLocalHostPlayerIndex()
        {
            return getPlayerIndex(localHostStIndex, 0);
        }

        public FixedArraySByte8 getPlayerIndices()
        {
            return _sendData.hostData.createPlayerIndices();
        }

        /// <summary>
        /// Returns 0 when the player has no CtrlID, when the station lies outside stationInfos, and
        /// when the measured RTT is 0, so a 0 does not mean the player was found.
        /// </summary>
        public int getPlayerRtt(int playerIndex)
        {
            var id = new NetworkManager.CtrlID();
            if (!tryGetCtrlId(ref id, playerIndex))
            { return 0; }
            byte stIndex = id.stationIndex;
            var stInfos = stationInfos;
            if (!stInfos.isValidIndex(stIndex))
            { return 0; }
            return stInfos[stIndex].nowRtt;
        }

        /// <summary>
        /// Same lookup as getPlayerRtt but reads maxRtt, which clearAllMaxRtt resets.
        /// </summary>
        public int getPlayerMaxRtt(int playerIndex)
        {
            var id = new NetworkManager.CtrlID();
            if (!tryGetCtrlId(ref id, playerIndex))
            { return 0; }
            var stIndex = id.stationIndex;
            var stInfos = stationInfos;
            if (!stInfos.isValidIndex(stIndex))
            { return 0; }
            return stInfos[stIndex].maxRtt;
        }

        public void clearAllMaxRtt()
        {
            clearStationInfosMaxRtt();
        }


        //--------------------------------------
        // privates.
        //--------------------------------------

        /// <summary>
        /// Cloneの終了性を待たず強制的に更新開始します
        /// </summary>
        private bool updateClone()
        {
            // The player count starts from the current host table here and is recomputed from the
            // rebuilt host table near the end of the update.
            _playerCount = AbstractTransportState.countPlayers(getPlayerIndices());
            PiaPluginClone.SetMyStationIndex(myStationIndex);
            
            // The result is kept so the exec handlers and exitClone can read cloneProtocolState
            // after this method returns.
            _updateResult = PiaPluginClone.Update();
            // On an update error the method returns false before sending, so receivers and host
            // tables keep last update's contents.
            if (checkUpdateError(_updateResult.errorType,
                "Network manager update clone update failed."))
            { return false; }
            sendPacket();
            updateStationInfos();
            // During session migration, plugin packets are still sent and station info refreshed,
            // but receiving, the host-table rebuild and the local send are skipped.
            if (PiaPlugin.IsSessionMigrating())
            { return false; }

            // Every receiver is cleared first, so a receiver whose station is disabled holds no
            // data for this update.
            for (var j = 0; j < _recievers.Length; ++j)
            { _recievers[j].allClear(); }
            var stInfos = this.stationInfos;
            for (var i = 0; i < stInfos.Length; ++i)
            {
                var stInfo = stInfos[i];
                if (!stInfo.isEnable)
                { continue; }
                // Receivers are indexed by station index; stations beyond the receiver array are
                // skipped.
                var j = i;
                if (!_recievers.isValidIndex(j))
                { continue; }
                _recievers[j].recieve(i, _updateResult.clock);
            }
            switch (_updateResult.cloneProtocolState)
            {
                // Ready data reaches the onRecieve callbacks only while Active. Each receiver's
                // station gets one call per sub-slot 0–2, then one station call flagged when it is
                // the host station.
                case PiaPluginClone.CloneProtocolState.Active:
                    for (var i = 0; i < _recievers.Length; ++i)
                    {
                        var recver = _recievers[i];
                        var stIndex = recver.asStationIndex;
                        if (!_recieveDatas.isValidIndex(stIndex))
                        { continue; }

                        _recieveDatas[stIndex].setReadyDatas(recver.getReadyDatas());

                        var recvData = _recieveDatas[stIndex];
                        for (var j = 0; j < 3; ++j)
                        {
                            var playerIndex = getPlayerIndex(stIndex, j);
                            recieveEveryPlayer(this.onRecieve, playerIndex, j, recvData);
                        }
                        recieveEveryStation(this.onRecieve, recvData, (stIndex == hostStationIndex));
                    }
                    break;
                default: break;
            }

            // hostTable, sendData, recieveData 全て置き換え
            var hostTbl = _sendData.hostData;
            // Rebuilt from station info on every update and copied into the send data and every
            // receive record, so all of them agree before the local send.
            updateHostTblByStationInfo(ref hostTbl);
            _sendData.setHostTbls(hostTbl);
            for (var i = 0; i < _recieveDatas.Length; ++i)
            { _recieveDatas[i].setHostTbls(hostTbl); }
            
            // Recounted after the rebuild, so the count matches the new table.
            _playerCount = AbstractTransportState.countPlayers(getPlayerIndices());

            _tmpResult = send(this.onSend, _sendData);
            if (checkResultError("Network manager update clone data send failed."))
            { return false; }
            return true;
        }
        private void updateHostTblByStationInfo(ref NetworkManager.HostData hostData)
        {
            // Clears the tables, then writes player indices for sub-slots 0–2 of each enabled
            // station; disabled stations' entries stay cleared.
            hostData.clearTbls();
            var stInfos = this.stationInfos;
            for (int i = 0; i < stInfos.Length; ++i)
            {
                NetworkManager.StationInfo sInfo = stInfos[i];

                if (!sInfo.isEnable)
                { continue; }

                for (int j = 0; j < 3; j++)
                {
                    var playerIdx = getPlayerIndex(i, j);
                    hostData.setPlayer(i, j, playerIdx);
                }
            }
        }
        /// <summary>
        /// NO_ERROR returns false; any other plugin error is reported as ERROR_TYPE.UNKNOWN and
        /// checkError's result is returned.
        /// </summary>
        private bool checkUpdateError(PiaPluginClone.ErrorType errType, string msg)
        {
            if (errType == PiaPluginClone.ErrorType.NO_ERROR)
            { return false; }
            return checkError(ERROR_TYPE.UNKNOWN, msg);
        }
        private bool checkResultError(string errMsg)
        {
            // Maps _tmpResult to NONE or SDK, so the check reflects whichever call last assigned
            // _tmpResult.
            return checkError(_tmpResult.IsSuccess() ? ERROR_TYPE.NONE : ERROR_TYPE.SDK, errMsg);
        }


        /// <summary>
        /// Clone引数.
        /// </summary>
        private class CloneArg
        {
            /// <summary>
            /// Sized for 6 stations of 3 players, hence 18 global player indices. _playerIdxTbl
            /// maps a station and sub-slot to a global index, and _ctrlIdTbl maps back.
            /// </summary>
            private uint _sendPeriod = 0;
            private int[] _playerCntInStations = new int[6];
            private int[,] _playerIdxTbl = new int[6, 3];
            private NetworkManager.CtrlID[] _ctrlIdTbl = new NetworkManager.CtrlID[18];

            public uint sendPeriod { get { return _sendPeriod; } }
            /// <summary>
            /// For an index outside 0–17, leaves dstId unchanged and returns false.
            /// </summary>
            public bool getCtrlId(ref NetworkManager.CtrlID dstId, int playerIndex)
            {
                if (!_ctrlIdTbl.isValidIndex(playerIndex))
                { return false; }
                dstId = _ctrlIdTbl[playerIndex];
                return true;
            }
            public int getPlayerIndex(int stationIndex, int subIndex)
            {
                // Returns -1 outside the 6 by 3 table, and also for sub-slots beyond a station's
                // player count.
                if ((stationIndex < 0) || (_playerIdxTbl.GetLength(0) <= stationIndex) ||
                    (subIndex < 0) || (_playerIdxTbl.GetLength(1) <= subIndex))
                { return -1; }
                return _playerIdxTbl[stationIndex, subIndex];
            }

            public void setSendPeriod(uint cloneSendPeriod)
            {
                _sendPeriod = cloneSendPeriod;
            }
            public void setPlayerCntInStationAll(int count)
            {
                for (var i = 0; i < _playerCntInStations.Length; ++i)
                { _playerCntInStations[i] = count; }
                refreshTbls();
            }
            /// <summary>
            /// Copies counts up to whichever array ends first, then rebuilds the tables.
            /// </summary>
            public void setPlayerCntInStations(FixedArrayByte8 counts)
            {
                for (var i = 0; i < _playerCntInStations.Length; ++i)
                {
                    if (!counts.isValidIndex(i))
                    { break; }
                    _playerCntInStations[i] = counts[i];
                }
                refreshTbls();
            }
            /// <summary>
            /// Numbers players in station order and skips empty sub-slots. With counts {2, 0, 3, 0,
            /// 0, 0}, station 0 gets 0 and 1, station 1 gets all -1, and station 2 gets 2, 3 and 4.
            /// _ctrlIdTbl[3] then becomes station 2, sub-slot 1. A count above 3 still fills only
            /// three slots.
            /// </summary>
            private void refreshTbls()
            {
                int globalPlayerIndex = 0;
                for (int i = 0; i < 6; ++i)
                {
                    if (!_playerCntInStations.isValidIndex(i))
                    { continue; }
                    var playerCnt = _playerCntInStations[i];
                    for (int j = 0; j < 3; ++j)
                    {
                        if (j < playerCnt)
                        {
                            _playerIdxTbl[i, j] = globalPlayerIndex;
                            if(_ctrlIdTbl.isValidIndex(globalPlayerIndex))
                            {
                                _ctrlIdTbl[globalPlayerIndex] = new NetworkManager.CtrlID()
                                { stationIndex = (byte)i, subIndex = (byte)j };
                            }
                            globalPlayerIndex++;
                        }
                        else
                        { _playerIdxTbl[i, j] = -1; }
                    }
                }
            }
        }

        private struct State
        {
            public int INIT;
            public int READY;
            public int CLONE;
            public int WAIT_TO_READY;
            public int WAIT_TO_DISCONNECT;
            public int END;
        }
    }

}
