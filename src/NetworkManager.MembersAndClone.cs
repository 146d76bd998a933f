/*
 * Keeps the lobby member bookkeeping and the per-station clone data for a networked session.
 * Member Steam IDs can be saved by slot into _jointMemberIdList and later re-added through
 * clearMember and addMember. The lobby owner keeps _memberIdTable in step with _members and
 * broadcasts it about once per second, and guests overwrite their copy only from packets whose
 * embedded sender matches the lobby owner. onReceive sends each raw P2P packet to a handler chosen
 * by its first byte, and two one-shot wait flags let callers poll for a joint lobby ID and a guest
 * count. The nested clone types wrap PiaPluginClone, with CloneState's state machine owning one
 * send clone and six receive clones, each carrying host data and three ReadyData slots.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Steamworks;
using System.IO;
using System.Text;

/// <summary>
/// Network管理.
/// </summary>
public partial class NetworkManager : SingletonBaseWithGameObject<NetworkManager>
{
    /// \brief ホストを含めないメンバー人数を取得する関数.
    ///
    /// \arg ゲストの現在人数 \latexonly \math \_members \endlatexonly 要素数.
    /// \param なし.
    /// \return ゲスト人数.
    private int getMemberIsConnectCount()
    {
        // A slot counts only when it is non-null, has a non-Nil RoomMemberId and reports
        // IsConnection; an occupied but disconnected slot is left out.
        int count = 0;
        for (int i = 0; i < _members.Length; ++i)
        {
            if (_members[i] != null && _members[i].RoomMemberId != CSteamID.Nil && _members[i].IsConnection) ++count;
        }
        return count;
    }

    /// \brief JointLobbyIdメンバを初期化する関数.
    ///
    /// \arg を初期化.
    public void clearBackupLobbyMember()
    {
        // Only the first six slots are reset, so after this getBackupLobbyMemberCount returns 0
        // and restoreLobbyMember adds nobody.
        for (int i = 0; i < 6; i++)
        {
            _jointMemberIdList[i] = CSteamID.Nil;
        }
    }

    /// \brief _membersのメンバーIDを_jointMemberIdListへ退避する関数.
    ///
    /// \arg _members.
    /// \param なし.
    public void backupLobbyMember()
    {
        // The snapshot keeps slot positions, and empty slots become Nil so that restoreLobbyMember
        // skips them. _members must have at least six elements or the indexing throws
        // IndexOutOfRangeException.
        for (int i = 0; i < 6; ++i)
        {
            if (_members[i] != null)
            {
                _jointMemberIdList[i] = _members[i].RoomMemberId;
            }
            else
            {
                _jointMemberIdList[i] = CSteamID.Nil;
            }
        }
    }

    /// \brief _jointMemberIdListの内容を取得する関数.
    ///
    /// index 参照位置.
    /// \return _jointMemberIdListの要素.
    public CSteamID getBackupLobbyMember(int index)
    {
        // No range check is done, so an index outside the array throws IndexOutOfRangeException. A
        // Nil result means the slot was empty when the backup was taken.
        return _jointMemberIdList[index];
    }

    /// \brief _jointMemberIdListの内容数を取得する関数.
    ///
    /// \arg *.
    /// \param なし.
    /// \return _jointMemberIdListの要素数.
    public int getBackupLobbyMemberCount()
    {
        // Counts non-Nil slots wherever they sit. For example, {A, Nil, B, Nil, Nil, Nil} gives 2,
        // so the count is not the index of the last used slot.
        int count = 0;
        for (int i = 0; i < 6; ++i)
        {
            if (_jointMemberIdList[i] != CSteamID.Nil)
            {
                count++;
            }
        }
        return count;
    }

    /// \brief _jointMemberIdListの内容から _memberの再構築する関数.
    ///
    /// \arg SteamworksNetwork::._memberの要素数.
    /// \param なし.
    public void restoreLobbyMember()
    {
        //バックアップを取るまえに作成したメンバーをクリア
        clearMember();
        // After clearMember empties the live list, each saved non-Nil ID is passed to addMember
        // with false, in slot order 0 to 5. Nil gaps in the backup are skipped rather than
        // reproduced.
        for (int i = 0 ; i < 6; ++i)
        {
            if(_jointMemberIdList[i] != CSteamID.Nil)
            {
                addMember(_jointMemberIdList[i], false);
            }
        }
    }

    /// \brief 更新中のメンバーIDバッファを無効ユーザを念頭に置いてクリアする関数.
    ///
    /// \arg 更新中のメンバーIDバッファ.
    /// \param なし.
    private void clearMemberIdTable()
    {
        // Nil marks a free slot; updateMemberIdTable fills the first Nil slot it finds with a
        // newly seen member.
        for (int i = 0; i < 6; ++i)
        {
            _memberIdTable[i] = CSteamID.Nil;
        }
    }
 
    /// \brief 更新中のメンバーIDバッファを一定周期でオーナーが更新し他者へ通知きする関数.
    ///
    /// \arg 更新中のメンバーIDバッファ.
    /// \param なし.
    private void updateAndAdvertiseMemberIdTable()
    {
        // Only the lobby owner rebuilds and broadcasts the table. Guests never run
        // updateMemberIdTable here and receive the owner's table through receiveMemberIdTable
        // instead.
        if (NetworkManager.getInstance()._steamworksNetwork.isOwner())
        {
            updateMemberIdTable();

            // The timer counts down by frame time. With 0.01 left and a 0.0167 frame, it reaches
            // -0.0067, one broadcast goes out and the timer is reset to 1.0, giving at most about
            // one broadcast per second while frames run.
            _memberIdTableAdvatiseTimer -= Time.deltaTime;
            if (_memberIdTableAdvatiseTimer < 0.0f)
            {
                advatiseMemberIdTable();
                _memberIdTableAdvatiseTimer = 1.0f;
            }
        }
    }
 
    /// \brief 更新中のメンバーIDバッファを SteamworksNetwork::_memberとの内容に齟齬が発生しないように更新する関数.
    ///
    /// \arg 更新中のメンバーIDバッファ.
    /// \param なし.
    private void updateMemberIdTable()
    {
        // 退出されたメンバーは無効化する
        for (int i = 0; i < _memberIdTable.Length; ++i)
        {
            // First pass: any table ID with no matching non-null entry in _members is cleared to
            // Nil, which frees its slot for a later arrival.
            CSteamID memberId = _memberIdTable[i];
            int index = Array.FindIndex(_members, m => m != null && m.RoomMemberId == memberId);
            if (index < 0)
            {
                _memberIdTable[i] = CSteamID.Nil;
            }
        }
		
		// 現在の入室者をテーブルに追加する（入りたての人の出力順が後ろにいく）
        for (int i = 0; i < _members.Length; ++i)
        {
            // Second pass: members already in the table keep their slot, so the order seen by
            // others stays stable. A new member takes the first Nil slot. For example, {A, B, C,
            // Nil, Nil, Nil} with B gone and D joined becomes {A, D, C, Nil, Nil, Nil}.
            Member member = _members[i];
            if (member != null)
            {
                int index = Array.FindIndex(_memberIdTable, id => id == member.RoomMemberId);
                if (index < 0)
                {
                    index = Array.FindIndex(_memberIdTable, id => id == CSteamID.Nil);
                    // If all six slots are taken, the new member is not recorded, and
                    // orderedMembers will not return them.
                    if (index >= 0)
                    {
                        _memberIdTable[index] = member.RoomMemberId;
                    }
                }
            }
        }
    }

    /// \brief 更新中のメンバーIDバッファを通知する関数.
    ///
    /// \arg 更新中のメンバーIDバッファ.
    /// \param なし.
    private void advatiseMemberIdTable()
    {
        // Packet layout is 1 type byte, then the local Steam ID as 8 bytes, then six 8-byte table
        // IDs, for 57 bytes in all. This must match the offsets that receiveMemberIdTable reads.
        MemoryStream ms = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(ms);
        writer.Write((byte)MessageType.MemberIdTableProtocol);
        writer.Write((ulong)SingletonBaseWithGameObject<SteamManager>.getInstance().getSteamID());
        for (int i = 0; i < 6; ++i)
        {
            writer.Write((ulong)_memberIdTable[i]);
        }
        byte[] packet = ms.ToArray();
        // Sent with the byte count of the finished array, so the full 57-byte table goes to every
        // peer.
        sendPacketToAll(packet, packet.Length);
    }

    /// \brief 更新中のメンバーIDバッファを受信してます関数.
    ///
    /// \arg 更新中のメンバーIDバッファ.
    /// \param なし.
    private void receiveMemberIdTable(byte[] packet)
    {
        // The size check requires 1 + 8 + 48 = 57 bytes before any BitConverter read. A null or
        // shorter packet is dropped without any change.
        if (packet == null || packet.Length < 1 + 8 + 8 * 6) return;

        int idx = 1;
        // The embedded sender ID at offset 1 is what gets checked; the transport-level sender
        // passed to onReceive is not consulted here.
        CSteamID ownerId = (CSteamID)BitConverter.ToUInt64(packet, idx);
        idx += 8;

        // Only a table sent by the current lobby owner is accepted, and it replaces all six slots
        // at once. A table from any other peer, such as a former owner, is ignored.
        if (_steamworksNetwork.getLobbyOwner() == ownerId)
        {
            for (int i = 0; i < 6; ++i)
            {
                _memberIdTable[i] = (CSteamID)BitConverter.ToUInt64(packet, idx);
                idx += 8;
            }
        }
    }

    /// \brief ゲスト配列を更新中のメンバーIDバッファの内容にそった順番へ整列する関数.
    ///
    /// \arg 更新中のメンバーIDバッファの要素順に沿った順番ゲスト配列.
    /// \param なし.
    private Member[] orderedMembers()
    {
        // Slot i of the result holds the member whose ID sits at table slot i, or null when that
        // slot is Nil or its ID is not yet in _members. The returned array is the shared
        // _orderedMembers field and is rewritten on every call.
        for (int i = 0; i < 6; ++i)
        {
            CSteamID memberId = _memberIdTable[i];
            Member t = Array.Find(_members, m => m != null && m.RoomMemberId == memberId);

            _orderedMembers[i] = t;
        }

        return _orderedMembers;
    }

   //親ルームに入室する子ルームからリンク相手に受信ルームを通知するための受信関数.

    /// \brief 確実に受信ルームを受信する待機開始を設定する関数.
    ///
    /// \arg _jointCreateLobbyIdへの書き込み完了フラグ.
    /// \param なし.
    public void startReceiveJointLobbyIdWait()
    {
        // Clears the flag and the ID before waiting starts. A reply that arrives before this call
        // is wiped, so the wait must be started before the reply can arrive.
        _jointCreateLobbyIdWait = false;
        _jointCreateLobbyId = CSteamID.Nil;
    }

    /// \brief 受信ルームを受信せんを完了したかを調べる関数.
    ///
    /// \arg _jointCreateLobbyIdへの書き込み完了フラグ.
    /// \param なし.
    /// \return 参照フラグ.
    public bool isReceiveJointLobbyIdWait()
    {
        // Stays true after the first JointLobbyId packet until startReceiveJointLobbyIdWait resets
        // it.
        return _jointCreateLobbyIdWait;
    }

    /// \brief 受信ルームを取得する関数.
    ///
    /// \arg _jointCreateLobbyIdへの書き込み完了フラグ.
    /// \param なし.
    /// \return 受信ルーム.
    public CSteamID getReceiveJointLobbyId()
    {
        // Holds Nil until a packet arrives, so it should be read only once
        // isReceiveJointLobbyIdWait returns true.
        return _jointCreateLobbyId;
    }

    /// \brief 受信ルームを参照フラグと同時に読み書きする関数.
    ///
    /// \arg 受信ルーム.
    /// \param 受け取ったバイナリ列.
    public void receiveJointLobbyId(byte[] packet)
    {
        // The payload is the 8-byte lobby ID at offset 1 after the type byte. A packet shorter
        // than 9 bytes leaves both the ID and the flag unchanged.
        if (packet == null || packet.Length < 1 + 8) return;

        // The ID is stored before the flag is set, so a poller that sees true reads the new ID. A
        // later packet overwrites the ID again.
        _jointCreateLobbyId = (CSteamID)BitConverter.ToUInt64(packet, 1);
        _jointCreateLobbyIdWait = true;
    }

    //親ルームに入室した子ルームが自ルームが格納した友人ゲストの人数を通知するための受信関数.

    /// \brief 確実に友人の人数を受信する待機開始を設定する関数.
    ///
    /// \arg _jointGuestMemberCountへの書き込み完了フラグ.
    /// \param なし.
    private void startReceiveJointGuestMemberCount()
    {
        // Same handshake as the lobby ID wait: the flag is reset to false and the count to 0 until
        // a JointGuestCount packet arrives.
        _jointGuestMemberCountWait = false;
        _jointGuestMemberCount = 0;
    }

    /// \brief 友人の人数を受信を完了したかを調べる関数.
    ///
    /// \arg _jointGuestMemberCountへの書き込み完了フラグ.
    /// \param なし.
    /// \return 参照フラグ.
    private bool isReceiveJointGuestMemberCount()
    {
        return _jointGuestMemberCountWait;
    }

    /// \brief 友人の人数を取得する関数.
    ///
    /// \arg 受信ルーム.
    /// \param なし.
    /// \return 受信ルーム.
    private int getReceiveJointGuestMemberCount()
    {
        return _jointGuestMemberCount;
    }

    /// \brief 友人の人数を参照フラグと同時に読み書きする関数.
    ///
    /// \arg 受信ルーム.
    /// \param 受け取ったバイナリ列.
    public void receiveJointGuestMemberCount(byte[] packet)
    {
        // The payload is a 4-byte unsigned count at offset 1. A packet shorter than 5 bytes is
        // ignored and the flag stays false.
        if (packet == null || packet.Length < 1 + 4) return;

        _jointGuestMemberCount = (int)BitConverter.ToUInt32(packet, 1);
        _jointGuestMemberCountWait = true;
    }


    private void sendPacket(CSteamID clientId, byte[] packet, int length)
    {
        
        // A Nil destination is skipped silently. Otherwise the whole array is sent with reliable
        // delivery on P2P channel 0.
        if (clientId != CSteamID.Nil)
        {
            SteamNetworking.SendP2PPacket(clientId, packet, (uint)packet.Length, EP2PSend.k_EP2PSendReliable, 0);
        }
    }

    private void onReceive(CSteamID sender, byte[] packet, int length)
    {
        // Null or empty packets are dropped before packet[0] is read, so every handler below can
        // rely on there being a type byte.
        if (packet == null || length < 1 || packet.Length < 1) return;

        // The first byte picks the protocol, and each handler reads its own payload starting at
        // offset 1. Sync and clone packets go to the _stateSync and _stateClone objects, and
        // unknown types fall through to default and are ignored.
        switch ((MessageType)packet[0])
        {
            case MessageType.SyncProtocol:
                _stateSync.receivePacket(packet);
                break;
            case MessageType.CloneProtocol:
                _stateClone.receiveReliablePacket(packet);
                break;
            case MessageType.MemberIdTableProtocol:
                receiveMemberIdTable(packet);
                break;
            case MessageType.JointLobbyId:
                receiveJointLobbyId(packet);
                break;
            case MessageType.JointGuestCount:
                receiveJointGuestMemberCount(packet);
                break;

            default:
                break;
        }
    }

    /// \brief RTTから入力遅延フレームを決定する変換テーブル 国内回線用.
    ///
    private static readonly RttInputDelay[] STD_INET_RTT_TO_INPUT_DELAY_TBL =
    new RttInputDelay[]
    {
        // rttは、0.5frame余裕をもって設定
        // 図形対戦では60frameで使う
        new RttInputDelay{rtt = 33.32f,  delay = 4 },//RTT=33.32 が入力遅延4フレーム
        new RttInputDelay{rtt = 66.64f,  delay = 5 },
        new RttInputDelay{rtt = 99.96f,  delay = 6 },
        new RttInputDelay{rtt = 133.28f, delay = 7 },
        new RttInputDelay{rtt = 166.6f,  delay = 8 },
        new RttInputDelay{rtt = 199.92f, delay = 9 },
        new RttInputDelay{rtt = 233.24f, delay = 10},
        new RttInputDelay{rtt = 266.56f, delay = 11},
        new RttInputDelay{rtt = 299.88f, delay = 12},
    };
    /// \brief RTTから入力遅延フレームを決定する変換テーブル ローカルネットワーク用.
    ///
    private static readonly RttInputDelay[] STD_LOCAL_RTT_TO_INPUT_DELAY_TBL =
    new RttInputDelay[]
    {
        // rttは、0.5frame余裕をもって設定
        // 図形対戦では60frameで使う
        new RttInputDelay{rtt = 0f,  delay = 5 },
    };

    // ゲットプレイから始まる、0.5Frame余裕を持ったゲットプレイ用処理

    /// \brief RTTから入力遅延フレームを決定する変換テーブル 国内回線用.
    ///
    private static readonly RttVariableInputDelay[] GP_INET_RTT_TO_INPUT_DELAY_TBL =
    new RttVariableInputDelay[]
    {
        // rttは、0.5frame余裕をもって設定
        // 図形対戦では60frameで使う
        new RttVariableInputDelay{rtt = 33.32f,  delayStart= 3 , delayMax= 4 },//RTT=33.32 が入力遅延4フレーム
        new RttVariableInputDelay{rtt = 66.64f,  delayStart= 3 , delayMax= 5 },
        new RttVariableInputDelay{rtt = 99.96f,  delayStart= 4 , delayMax= 6 },
        new RttVariableInputDelay{rtt = 133.28f, delayStart= 5 , delayMax= 7 },
        new RttVariableInputDelay{rtt = 166.6f,  delayStart= 6 , delayMax= 8 },
        new RttVariableInputDelay{rtt = 199.92f, delayStart= 7 , delayMax= 9 },
        new RttVariableInputDelay{rtt = 233.24f, delayStart= 8 , delayMax= 10},
        new RttVariableInputDelay{rtt = 266.56f, delayStart= 9 , delayMax= 11},
        new RttVariableInputDelay{rtt = 299.88f, delayStart= 10, delayMax= 12},
        new RttVariableInputDelay{rtt = 333.2f,  delayStart= 11, delayMax= 12},
        new RttVariableInputDelay{rtt = 366.52f, delayStart= 12, delayMax= 12},
    };

    /// \brief RTTから入力遅延フレームを決定する変換テーブル ローカルネットワーク用.
    ///
    private static readonly RttVariableInputDelay[] GP_LOCAL_RTT_TO_INPUT_DELAY_TBL =
    new RttVariableInputDelay[]
    {
        // rttは、0.5frame余裕をもって設定
        // 図形対戦では60frameで使う
        new RttVariableInputDelay{rtt = 0f,  delayStart= 4 , delayMax= 6 },
    };

    /// \brief RTTから通信品質を決定する変換テーブル.


    private static readonly RttQuality[] RTT_TO_QUALITY_TBL = 
    new RttQuality[]
    {
        // rttは、0.5frame余裕をもって設定
        // 図形対戦では60frameで使う
        new RttQuality{rtt = 0f,      quality = QUALITY.NONE}, //0.0ms---
        new RttQuality{rtt = 66.64f,  quality = QUALITY.BEST}, //66ms---*
        new RttQuality{rtt = 133.28f, quality = QUALITY.GOOD}, //133ms--*
        new RttQuality{rtt = 199.92f, quality = QUALITY.NG},   //199ms--*
        new RttQuality{rtt = 299.88f, quality = QUALITY.BAD},  //299ms--*
    };
    /// \brief ニックネームサイズ変更箇所確認用定数.
    ///

    private static readonly uint NAME_SIZE_MAX = 40u;

    //! ステーションから見たコントローラタイプの取得テーブル.
    private static readonly CTRL_TYPE[,] CTRL_TYPE_TBL = new CTRL_TYPE[,]
    {
        // ステーション1から見たコントローラタイプ
        {CTRL_TYPE.STATION01_1P, CTRL_TYPE.STATION01_2P, CTRL_TYPE.STATION01_3P},
        // ステーション2から見たコントローラタイプ
        {CTRL_TYPE.STATION02_1P, CTRL_TYPE.STATION02_2P, CTRL_TYPE.STATION02_3P},
        // ステーション3から見たコントローラタイプ
        {CTRL_TYPE.STATION03_1P, CTRL_TYPE.STATION03_2P, CTRL_TYPE.STATION03_3P},
        // ステーション4から見たコントローラタイプ
        {CTRL_TYPE.STATION04_1P, CTRL_TYPE.STATION04_2P, CTRL_TYPE.STATION04_3P},
        // ステーション5から見たコントローラタイプ
        {CTRL_TYPE.STATION05_1P, CTRL_TYPE.STATION05_2P, CTRL_TYPE.STATION05_3P},
        // ステーション6から見たコントローラタイプ
        {CTRL_TYPE.STATION06_1P, CTRL_TYPE.STATION06_2P, CTRL_TYPE.STATION06_3P},
    };

    //! ステーション列挙型から全体通番保持クラスへの変換.
    private static readonly CtrlID[] CTRL_ID_TBL = new CtrlID[]
    {
        // ステーション1 1P
        new CtrlID{stationIndex = 0, subIndex = 0},
        // ステーション1 2P
        new CtrlID{stationIndex = 0, subIndex = 1},
        // ステーション1 3P
        new CtrlID{stationIndex = 0, subIndex = 2},
        // ステーション2 1P
        new CtrlID{stationIndex = 1, subIndex = 0},
        // ステーション2 2P
        new CtrlID{stationIndex = 1, subIndex = 1},
        // ステーション2 3P
        new CtrlID{stationIndex = 1, subIndex = 2},
        // ステーション3 1P
        new CtrlID{stationIndex = 2, subIndex = 0},
        // ステーション3 2P
        new CtrlID{stationIndex = 2, subIndex = 1},
        // ステーション3 3P
        new CtrlID{stationIndex = 2, subIndex = 2},
        // ステーション4 1P
        new CtrlID{stationIndex = 3, subIndex = 0},
        // ステーション4 2P
        new CtrlID{stationIndex = 3, subIndex = 1},
        // ステーション4 3P
        new CtrlID{stationIndex = 3, subIndex = 2},
        // ステーション5 1P
        new CtrlID{stationIndex = 4, subIndex = 0},
        // ステーション5 2P
        new CtrlID{stationIndex = 4, subIndex = 1},
        // ステーション5 3P
        new CtrlID{stationIndex = 4, subIndex = 2},
        // ステーション6 1P
        new CtrlID{stationIndex = 5, subIndex = 0},
        // ステーション6 2P
        new CtrlID{stationIndex = 5, subIndex = 1},
        // ステーション6 3P
        new CtrlID{stationIndex = 5, subIndex = 2}
    };

    /// <summary>
    /// Capacity and maximum capacity are both NAME_SIZE_MAX (40), so appending beyond 40 characters
    /// throws ArgumentOutOfRangeException. The builder is static and shared by every instance.
    /// </summary>
    private static StringBuilder _tmpNameBuilder = new StringBuilder((int)NAME_SIZE_MAX, (int)NAME_SIZE_MAX);
    /// <summary>
    /// Static 128-byte scratch buffer, shared by every instance like the name builder above.
    /// </summary>
    private static byte[] _tmpAppData = new byte[128];

    /// <summary>
    /// Value type that carries one station's clone payload: the host-wide HostData plus three
    /// ReadyData slots for sub-players 0 to 2. Assigning or returning it copies the whole struct.
    /// </summary>
    private struct CloneDatas
    {
        public HostData hostData;
        private ReadyData _readyData0, _readyData1, _readyData2;

        /// <summary>
        /// Copies the selected slot into dst for index 0 to 2 and returns true. For any other index
        /// it returns false and leaves dst as the caller set it.
        /// </summary>
        public bool tryGetData(ref ReadyData dst, int index)
        {
            switch (index)
            {
                case 0:
                    dst = _readyData0;
                    return true;
                case 1:
                    dst = _readyData1;
                    return true;
                case 2:
                    dst = _readyData2;
                    return true;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// An index outside 0 to 2 is ignored silently, with no exception.
        /// </summary>
        public void setReadyData(int index, ReadyData data)
        {
            switch (index)
            {
                case 0:
                    _readyData0 = data;
                    break;
                case 1:
                    _readyData1 = data;
                    break;
                case 2:
                    _readyData2 = data;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets all three ready slots and the host data through their own clear methods.
        /// </summary>
        public void clearAll()
        {
            _readyData0.clear();
            _readyData1.clear();
            _readyData2.clear();
            hostData.clear();
        }
    }

    /// <summary>
    /// Sending side of the clone: one Send clone with a single reliable Buf64 element and ten event
    /// buffers, whose value is a CloneDatas. The setters change only the local value, and nothing
    /// reaches the network until send is called.
    /// </summary>
    private class CloneSendData
    {
        private PiaPluginClone.CloneInfo _cloneInfo;
        private PiaPluginClone.SetValueArg<CloneDatas> _readyDatas = new PiaPluginClone.SetValueArg<CloneDatas>();

        public CloneSendData()
        {
            // The last argument is -1 here, while the receivers pass a station index 0 to 5 in the
            // same position.
            _cloneInfo = new PiaPluginClone.CloneInfo( PiaPluginClone.CloneType.Send, 0, -1 );

            _readyDatas.cloneInfo = _cloneInfo;
            _readyDatas.cloneElementInfo = new PiaPluginClone.CloneElementInfo(
                PiaPluginClone.CloneElementType.Reliable,
                0,
                PiaPluginClone.CloneElementDataType.Buf64,
                PiaPluginClone.EventCloneElementBufferCount.Count10
            );

            PiaPluginClone.SetupCloneArg arg = new PiaPluginClone.SetupCloneArg
            {
                cloneInfo = _cloneInfo,
                cloneElementInfoList = new List<PiaPluginClone.CloneElementInfo>()
            };

            arg.cloneElementInfoList.Add(_readyDatas.cloneElementInfo);
            // The element list must be built before SetupClone, and registerToPia is a separate
            // later step.
            PiaPluginClone.SetupClone(arg);

            setAllEmpty();
        }

        public HostData hostData { get { return _readyDatas.value.hostData; } }

        public void setAllEmpty()
        {
            _readyDatas.value.clearAll();
        }

        public void registerToPia()
        {
            PiaPluginClone.RegisterClone(_cloneInfo);
        }

        public void unregisterFromPia()
        {
            PiaPluginClone.UnregisterClone(_cloneInfo);
        }

        /// <summary>
        /// Every per-slot setter uses the same read-modify-write pattern: copy the ReadyData out,
        /// change one field and write it back. Because ReadyData is a value type, changing the copy
        /// alone would have no effect. An index outside 0 to 2 returns early.
        /// </summary>
        public void setSceneState( int index, byte sceneStateIndex )
        {
            ReadyData readyData = new ReadyData();
            if( !_readyDatas.value.tryGetData( ref readyData, index ) ) { return; }

            readyData.sceneState = sceneStateIndex;
            _readyDatas.value.setReadyData( index, readyData );
        }

        /// <summary>
        /// Narrows PlayerInfo into the compact ReadyData fields, including sbyte content types, a
        /// ushort status ID, a short emblem ID and an sbyte team type.
        /// CloneRecieveData.getPlayerInfo applies the reverse casts.
        /// </summary>
        public void setPlayerInfo( int index, PlayerInfo playerInfo )
        {
            ReadyData readyData = new ReadyData();
            if( !_readyDatas.value.tryGetData( ref readyData, index ) ) { return; }

            sbyte charaContentType = (sbyte) playerInfo.characterId.contentType;
            readyData.charaContentType = charaContentType;
            byte characterId = playerInfo.characterId.characterId;
            readyData.characterId = characterId;

            sbyte topKnotContentType = (sbyte) playerInfo.topKnotId.contentType;
            readyData.topKnotContentType = topKnotContentType;
            ushort topKnotId = playerInfo.topKnotId.topKnotId;
            readyData.topKnotId = topKnotId;

            ushort statusId = (ushort) playerInfo.statusId;
            readyData.statusId = statusId;

            short emblemId = (short) playerInfo.emblemId;
            readyData.emblemId = emblemId;

            sbyte teamType = (sbyte) playerInfo.getTeamType();
            readyData.teamType = teamType;

            uint ratingValue = playerInfo.ratingValue;
            readyData.ratingValue = ratingValue;

            readyData.isFixed = playerInfo.isFixed;

            readyData.gotoNext = playerInfo.isGotoNext;

            _readyDatas.value.setReadyData( index, readyData );
        }

        public void setCtrlEnable( int index, bool enable )
        {
            ReadyData readyData = new ReadyData();
            if( !_readyDatas.value.tryGetData( ref readyData, index ) ) { return; }

            readyData.ctrlEnable = enable;
            _readyDatas.value.setReadyData( index, readyData );
        }

        /// <summary>
        /// Host-wide fields live outside the three slots, so no index is needed.
        /// </summary>
        public void setRandSeed( int seed )
        {
            _readyDatas.value.hostData.randSeed = seed;
        }

        public void setInputDelay( byte inputDelay )
        {
            _readyDatas.value.hostData.inputDelay = inputDelay;
        }

        /// <summary>
        /// Only ctrlTypes is copied from org; the seed and input delay are left as they are.
        /// </summary>
        public void setHostTbls( HostData org )
        {
            _readyDatas.value.hostData.ctrlTypes.copyFrom( org.ctrlTypes );
        }

        /// <summary>
        /// The result of SetValue is not inspected, so this always returns SuccessResult.
        /// </summary>
        public PiaPlugin.Result send()
        {
            PiaPluginClone.SetValue( _readyDatas );
            return PiaPlugin.SuccessResult;
        }

        /// <summary>
        /// Returns a copy of the struct, so edits made by the caller do not change what will be
        /// sent.
        /// </summary>
        public CloneDatas getReadyDatas()
        {
            return _readyDatas.value;
        }

        public void setReadyData( int index, ReadyData data )
        {
            _readyDatas.value.setReadyData( index, data );
        }

        public void setHostData( HostData data )
        {
            _readyDatas.value.hostData = data;
        }
    }

    /// <summary>
    /// Receiving side for one station's clone. _stationIndex stays -1 until recieve gets a value
    /// whose clock is close to the current one.
    /// </summary>
    private class CloneReciever
    {
        private int _stationIndex = -1;

        /// <summary>
        /// Largest clock gap, exclusive, between the received value and curClock for recieve to
        /// accept that value.
        /// </summary>
        private const int IGNORE_CLOCK_DIFF = 2000;

        private PiaPluginClone.CloneInfo _cloneInfo;
        private Data<CloneDatas> _readyDatas =
            new Data<CloneDatas>
            {
                arg = new PiaPluginClone.GetValueArg(),
                data = new PiaPluginClone.GetValueResult<CloneDatas>()
            };

        public CloneReciever( int stationIndex )
        {
            // The constructor argument selects which station's clone this receiver is bound to. It
            // does not set _stationIndex, which allClear leaves at -1.
            _cloneInfo = new PiaPluginClone.CloneInfo( PiaPluginClone.CloneType.Receive, 0, stationIndex );

            _readyDatas.arg.cloneInfo = _cloneInfo;
            _readyDatas.arg.cloneElementInfo = new PiaPluginClone.CloneElementInfo(
                PiaPluginClone.CloneElementType.Reliable,
                0,
                PiaPluginClone.CloneElementDataType.Buf64,
                PiaPluginClone.EventCloneElementBufferCount.Count10
            );

            PiaPluginClone.SetupCloneArg arg = new PiaPluginClone.SetupCloneArg
            {
                cloneInfo = _cloneInfo,
                cloneElementInfoList = new List<PiaPluginClone.CloneElementInfo>()
            };

            arg.cloneElementInfoList.Add(_readyDatas.arg.cloneElementInfo);
            PiaPluginClone.SetupClone(arg);

            allClear();
        }

        public int asStationIndex { get { return _stationIndex; } }

        public void registerToPia()
        {
            PiaPluginClone.RegisterClone( _cloneInfo );
        }

        public void unregisterFomPia()
        {
            PiaPluginClone.UnregisterClone( _cloneInfo );
        }

        /// <summary>
        /// Returns the receiver to the not-yet-received state and empties the cached value.
        /// </summary>
        public void allClear()
        {
            _stationIndex = -1;
            _readyDatas.data.value.clearAll();
        }

        /// <summary>
        /// Example: with curClock 5000 and a value clock of 3500, the gap is 1500, which is below
        /// 2000, so asStationIndex is recorded. With a value clock of 2000 the gap is 3000 and
        /// nothing is recorded. Casting both to long keeps the subtraction from wrapping.
        /// </summary>
        public void recieve( int asStationIndex, uint curClock )
        {
            PiaPluginClone.GetValueResult<CloneDatas> getRes = _readyDatas.data;
            if( PiaPluginClone.GetValue( _readyDatas.arg, getRes ) &&
                Math.Abs( (long)curClock - (long)getRes.clock ) < IGNORE_CLOCK_DIFF )
            {
                // Once set, _stationIndex keeps its last accepted value through later failed reads
                // and changes only on another success or on allClear.
                _stationIndex = asStationIndex;
            }

        }

        public CloneDatas getReadyDatas()
        {
            return _readyDatas.data.value;
        }

        /// <summary>
        /// Pairs the GetValue argument with its result holder so that both are created once per
        /// receiver and reused on every read.
        /// </summary>
        private class Data<T> where T : struct
        {
            public PiaPluginClone.GetValueArg arg;
            public PiaPluginClone.GetValueResult<T> data;
        }
    }

    /// <summary>
    /// Plain local store for one station's received CloneDatas. It makes no Pia calls itself, and
    /// its getters mirror the setters of CloneSendData.
    /// </summary>
    private class CloneRecieveData
    {
        private CloneDatas _readyDatas = new CloneDatas();


        public CloneRecieveData()
        {
        }

        public void allClear()
        {
            _readyDatas.clearAll();
        }

        public bool getSceneStateIndex( out byte dstData, int index )
        {
            // Out values get defaults first, so callers see 0, false or a fresh PlayerInfo
            // whenever the index is outside 0 to 2.
            dstData = 0;

            ReadyData readyData = new ReadyData();
            if( !_readyDatas.tryGetData( ref readyData, index ) ) { return false; }

            dstData = readyData.sceneState;
            return true;
        }

        /// <summary>
        /// Widens the compact ReadyData fields back into PlayerInfo, the reverse of
        /// CloneSendData.setPlayerInfo.
        /// </summary>
        public bool getPlayerInfo( out PlayerInfo info, int index )
        {
            info = PlayerInfo.create();

            ReadyData readyData = new ReadyData();
            if( !_readyDatas.tryGetData( ref readyData, index ) ) { return false; }

            info.characterId = new CharacterDataManager.CharacterID
            {
                contentType = (CharacterInfoTypedef.CONTENT_TYPE) readyData.charaContentType,
                characterId = readyData.characterId
            };

            info.topKnotId = new CharacterDataManager.TopKnotID
            {
                contentType = (TopKnotInfoTypedef.CONTENT_TYPE) readyData.topKnotContentType,
                topKnotId = readyData.topKnotId
            };

            info.statusId = readyData.statusId;

            info.emblemId = readyData.emblemId;

            info.setTeamType(readyData.teamType);

            info.ratingValue = readyData.ratingValue;

            info.isFixed = readyData.isFixed;

            info.isGotoNext = readyData.gotoNext;

            return true;
        }

        public bool getCtrlEnable( out bool enable, int index )
        {
            enable = false;

            ReadyData readyData = new ReadyData();
            if( !_readyDatas.tryGetData( ref readyData, index ) ) { return false; }

            enable = readyData.ctrlEnable;
            return true;
        }

        /// <summary>
        /// Host fields have no slot index, so this and getInputDelay always return true.
        /// </summary>
        public bool getRandSeed( out int dstData )
        {
            dstData = _readyDatas.hostData.randSeed;
            return true;
        }

        public bool getInputDelay( out byte dstData )
        {
            dstData = _readyDatas.hostData.inputDelay;
            return true;
        }

        public void setHostTbls( HostData org )
        {
            _readyDatas.hostData.ctrlTypes.copyFrom( org.ctrlTypes );
        }

        public CloneDatas getReadyDatas()
        {
            return _readyDatas;
        }

        /// <summary>
        /// Replaces all four parts at once, the host data and the three ready slots.
        /// </summary>
        public void setReadyDatas( CloneDatas datas )
        {
            _readyDatas = datas;
        }

        public void setReadyData( int index, ReadyData data )
        {
            _readyDatas.setReadyData( index, data );
        }

        public void setHostData( HostData data )
        {
            _readyDatas.hostData = data;
        }
    }

    private partial class CloneState : AbstractTransportState, ITransportState
    {
        /// <summary>
        /// Holds the index returned by baseFsm.add for each state; the constructor fills it in and
        /// transitions use it.
        /// </summary>
        private readonly CloneState.State STATE;

        private int _playerCount;
        private PiaPluginClone.UpdateResult _updateResult = new PiaPluginClone.UpdateResult();
        private PiaPlugin.Result _tmpResult = PiaPlugin.SuccessResult;

        private CloneArg _cloneArg = new CloneArg();
        /// <summary>
        /// One send clone covers every local sub-player, slots 0 to 2.
        /// </summary>
        private CloneSendData _sendData = new CloneSendData(); // ステーション1-3取得クローン

        // ステーションのサイズ分のクローンレシーバー（自分のステーションのクローンを受け取らないためのINDEX）
        private CloneReciever[] _recievers = new CloneReciever[]
        {
            new CloneReciever( 0 ), new CloneReciever( 1 ), new CloneReciever( 2 ), new CloneReciever( 3 ), new CloneReciever( 4 ), new CloneReciever( 5 )
        }; //-- ステーション1-6受け取りクローン
        /// <summary>
        /// One received-data store per station, 0 to 5, kept alongside the six receivers.
        /// </summary>
        private CloneRecieveData[] _recieveDatas = new CloneRecieveData[]
        {
            new CloneRecieveData(), new CloneRecieveData(), new CloneRecieveData(), new CloneRecieveData(), new CloneRecieveData(), new CloneRecieveData()
        }; //------ ステーション1-6

        /// <summary>
        /// States are registered in order, and only CLONE has entry and exit handlers.
        /// startStateIndex returns READY, which is where the state machine starts.
        /// </summary>
        public CloneState()
        {
            baseFsm.init( 5 );

            this.STATE.INIT = baseFsm.add( new FsmState( "init", null, null, null ) );
            this.STATE.READY = baseFsm.add( new FsmState( "ready", null, execReady, null ) );
            this.STATE.CLONE = baseFsm.add( new FsmState( "clone", entryClone, execClone, exitClone ) );
            this.STATE.WAIT_TO_READY = baseFsm.add( new FsmState( "waitToReady", null, execWaitToReady, null ) );
            this.STATE.WAIT_TO_DISCONNECT = baseFsm.add( new FsmState( "waitToDisconnect", null, execWaitToDisconnect, null ) );
            this.STATE.END = baseFsm.add( new FsmState( "end", null, null, null ) );

            baseFsm.execute();
        }


        public override string name { get { return "clone"; } }

        public bool isReady { get { return baseFsm.isState( this.STATE.READY ); } }
        public bool isTrans { get { return baseFsm.isState( this.STATE.CLONE ); } }
        public bool isInRoom { get { return isReady || isTrans; } }
        /// <summary>
        /// Disconnect is allowed in READY, CLONE or WAIT_TO_READY, but not while in INIT or already
        /// waiting to disconnect.
        /// </summary>
        public bool allowDisconnect { get { return (baseFsm.isState( this.STATE.READY ) || baseFsm.isState( this.STATE.CLONE ) || baseFsm.isState( this.STATE.WAIT_TO_READY )); } }

        public int playerCount { get { return _playerCount; } }

        /// <summary>
        /// Both values come from the last PiaPluginClone.UpdateResult and go back to defaults when
        /// reset replaces it.
        /// </summary>
        public bool isClone { get { return _updateResult.cloneProtocolState == PiaPluginClone.CloneProtocolState.Active; } }
        public uint clock { get { return _updateResult.clock; } }

        protected override int startStateIndex { get { return this.STATE.READY; } }
        protected override int endStateIndex { get { return this.STATE.END; } }


        /// <summary>
        /// For one sub-player, each callback runs only when it is non-null and its getter succeeds,
        /// so a subIndex outside 0 to 2 triggers none of them.
        /// </summary>
        private static void recieveEveryPlayer( NetworkManager.RecieveCBs cb, int playerIndex, int subIndex, CloneRecieveData data )
        {
            if( cb == null || data == null ) { return; }

            byte sceneState;
            if( cb.sceneState != null && data.getSceneStateIndex( out sceneState, subIndex ) )
            {
                cb.sceneState( playerIndex, sceneState );
            }

            PlayerInfo playerInfo;
            if( cb.playerInfo != null && data.getPlayerInfo( out playerInfo, subIndex ) )
            {
                cb.playerInfo( playerIndex, playerInfo );
            }

            bool ctrlEnable;
            if( cb.ctrlEnable != null && data.getCtrlEnable( out ctrlEnable, subIndex ) )
            {
                cb.ctrlEnable( playerIndex, ctrlEnable );
            }
        }

        /// <summary>
        /// Seed and input delay are delivered only when isHostData is true; otherwise nothing is
        /// called.
        /// </summary>
        private static void recieveEveryStation( NetworkManager.RecieveCBs cb, CloneRecieveData data, bool isHostData )
        {
            if( cb == null ) { return; }

            if( isHostData )
            {
                int randSeed;
                if( cb.randSeed != null && data.getRandSeed( out randSeed ) )
                {
                    cb.randSeed( randSeed );
                }

                byte inputDelay;
                if( cb.inputDelay != null && data.getInputDelay( out inputDelay ) )
                {
                    cb.inputDelay( inputDelay );
                }
            }
        }

        /// <summary>
        /// Gathers values from the callbacks for sub-players 0 to 2 and for the host fields, then
        /// sends. A null callback leaves that part of the previous value unchanged. Because each
        /// setter does its own read-modify-write, the order of the blocks does not matter.
        /// </summary>
        private static PiaPlugin.Result send( NetworkManager.SendCBs cb, CloneSendData data )
        {
            if( cb == null ) { return PiaPlugin.SuccessResult; }

            if( cb.ctrlEnable != null )
            {
                for( int i = 0; i < 3; ++i )
                {
                    bool isCtrlEnable = false;
                    cb.ctrlEnable( i, ref isCtrlEnable );
                    data.setCtrlEnable( i, isCtrlEnable );
                }
            }

            if( cb.playerInfo != null )
            {
                for( int i = 0; i < 3; ++i )
                {
                    PlayerInfo info = PlayerInfo.create();
                    cb.playerInfo( i, ref info );
                    data.setPlayerInfo( i, info );
                }
            }

            if( cb.sceneState != null )
            {
                for( int i = 0; i < 3; ++i )
                {
                    byte sceneState = 0;
                    cb.sceneState( i, ref sceneState );
                    data.setSceneState( i, sceneState );
                }
            }

            if( cb.randSeed != null )
            {
                int seed = 0;
                cb.randSeed( ref seed );
                data.setRandSeed( seed );
            }

            if( cb.inputDelay != null )
            {
                byte inputDelay = 0;
                cb.inputDelay( ref inputDelay );
                data.setInputDelay( inputDelay );
            }

            return data.send();
        }

        public override void init( NetworkManager manager )
        {
            base.init( manager );
        }

        /// <summary>
        /// Clears the receivers back to station -1, empties every received and outgoing value and
        /// discards the last update result before forcing the state machine into INIT.
        /// </summary>
        public override void reset()
        {
            base.reset();

            for( int i = 0; i < _recievers.Length; ++i ) { _recievers[i].allClear(); }
            for( int i = 0; i < _recieveDatas.Length; ++i ) { _recieveDatas[i].allClear(); }

            _sendData.setAllEmpty();

            _updateResult = new PiaPluginClone.UpdateResult();

            baseFsm.setState( this.STATE.INIT );
            baseFsm.execute();
            baseFsm.execute();
        }

        public void startClone( int playerCntInStation, uint sendPeriod )
        {
            // Ignored unless the state is READY, so a second start while cloning does nothing.
            if( !baseFsm.isState( this.STATE.READY ) ) { return; }

            _cloneArg.setPlayerCntInStationAll( (byte) playerCntInStation );

            _cloneArg.setSendPeriod( sendPeriod );

            baseFsm.setState( this.STATE.CLONE );
        }

        /// <summary>
        /// Sets a player count per station. Disabled stations get 0, stations fixed before the join
        /// get the fixed count and the rest get the other count. For example, with fixed 2 and
        /// other 1, stations {enabled fixed, enabled, disabled} become {2, 1, 0}.
        /// </summary>
        public void startCloneInJoint( byte fixedSessionPlayerCntInStation, byte otherSessionPlayerCntInStation, uint sendPeriod )
        {
            if( !baseFsm.isState( this.STATE.READY ) ) { return; }

            FixedArrayByte8 playercntInStations = new FixedArrayByte8();
            for( int station = 0; station < stationInfos.Length; ++station )
            {
                StationInfo stationInfo = stationInfos[station];
                if( !stationInfo.isEnable )
                {
                    playercntInStations[station] = 0;
                }
                else
                {
                    if( stationInfo.isPreJointFixed )
                    {
                        playercntInStations[station] = fixedSessionPlayerCntInStation;
                    }
                    else
                    {
                        playercntInStations[station] = otherSessionPlayerCntInStation;
                    }
                }
            }
            _cloneArg.setPlayerCntInStations( playercntInStations );

            _cloneArg.setSendPeriod( sendPeriod );

            baseFsm.setState( this.STATE.CLONE );
        }

        /// <summary>
        /// Unlike startClone, this changes state with no check of the current state.
        /// </summary>
        public void endClone()
        {
            baseFsm.setState( this.STATE.WAIT_TO_READY );
        }

        public void disconnect()
        {
            baseFsm.setState( this.STATE.WAIT_TO_DISCONNECT );
        }

        public bool tryGetCtrlId( ref CtrlID dstId, int playerIndex )
        {
            return _cloneArg.getCtrlId( ref dstId, playerIndex );
        }

        public int getPlayerIndex( int stationIndex, int subIndex )
        {
            return _cloneArg.getPlayerIndex( stationIndex, subIndex );
        }

        /// <summary>
        /// Returns the live object, so changes the caller makes affect the next send.
        /// </summary>
        public CloneSendData getSendData()
        {
            return _sendData;
        }

        /// <summary>
        /// Returns the internal array itself, not a copy.
        /// </summary>
        public CloneRecieveData[] getRecieveDatas()
        {
            return _recieveDatas;
        }
    }
}
