// Stand-in for the platform SDK's P2P packets: UDP datagrams on 127.0.0.1 only, to the port that each user records in the lobby directory.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Steamworks
{
	//---------------------------------------------------------
	/// <summary>
	/// P2P packets between the game processes of this machine. A datagram is the sender's id
	/// (8 bytes), the channel (4 bytes) and the data.
	/// </summary>
	public static class SteamNetworking
	{
		private const int HEADER_SIZE = 12;
		// A session with no packet either way for this long lapses, as the platform's do.
		private const long SESSION_IDLE_MS = 5000;

		private static Socket _socket;
		private static readonly byte[] _buffer = new byte[65536];
		// Users known to have a session (requested by their first packet, accepted, or sent to), with the time of its last packet.
		private static readonly Dictionary<ulong, long> _sessions = new Dictionary<ulong, long>();
		private static readonly Dictionary<ulong, int> _ports = new Dictionary<ulong, int>();
		private static readonly List<(ulong sender, int channel, byte[] data)> _received = new List<(ulong, int, byte[])>();

		/// <summary>
		/// Sends a packet to a user of this machine; false (and P2PSessionConnectFail_t) when the
		/// user has no port on record.
		/// </summary>
		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
		{
			SteamAPI.Init();
			ulong remote = steamIDRemote.m_SteamID;
			if (!_ports.TryGetValue(remote, out int port)) {
				var user = LobbyDirectory.user(remote);
				if (user == null) {
					CallbackDispatcher.post(new P2PSessionConnectFail_t { m_steamIDRemote = steamIDRemote });
					return false;
				}
				_ports[remote] = port = user.port;
			}
			int length = (int)Math.Min(cubData, (uint)pubData.Length);
			var packet = new byte[HEADER_SIZE + length];
			BitConverter.TryWriteBytes(new Span<byte>(packet, 0, 8), SteamAPI.userId.m_SteamID);
			BitConverter.TryWriteBytes(new Span<byte>(packet, 8, 4), nChannel);
			Buffer.BlockCopy(pubData, 0, packet, HEADER_SIZE, length);
			try {
				_socket.SendTo(packet, new IPEndPoint(IPAddress.Loopback, port));
			} catch (SocketException) {
				return false;
			}
			_sessions[remote] = Environment.TickCount64;
			return true;
		}

		/// <summary>
		/// True when a packet waits on the channel; its size in pcubMsgSize.
		/// </summary>
		public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
		{
			receive();
			int index = _received.FindIndex(p => p.channel == nChannel);
			pcubMsgSize = index >= 0 ? (uint)_received[index].data.Length : 0;
			return index >= 0;
		}

		/// <summary>
		/// Takes the first packet waiting on the channel (cut to cubDest bytes).
		/// </summary>
		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
		{
			receive();
			int index = _received.FindIndex(p => p.channel == nChannel);
			if (index < 0) {
				pcubMsgSize = 0;
				psteamIDRemote = CSteamID.Nil;
				return false;
			}
			var packet = _received[index];
			_received.RemoveAt(index);
			int length = (int)Math.Min((uint)packet.data.Length, Math.Min(cubDest, (uint)pubDest.Length));
			Buffer.BlockCopy(packet.data, 0, pubDest, 0, length);
			pcubMsgSize = (uint)length;
			psteamIDRemote = new CSteamID(packet.sender);
			return true;
		}

		public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
		{
			_sessions[steamIDRemote.m_SteamID] = Environment.TickCount64;
			return true;
		}

		/// <summary>
		/// Ends the session: the user's next packet asks for a new one. Packets already received stay.
		/// </summary>
		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
		{
			_ports.Remove(steamIDRemote.m_SteamID);
			return _sessions.Remove(steamIDRemote.m_SteamID);
		}

		//---------------------------------------------------------
		/// <summary>
		/// Binds the socket on 127.0.0.1 at a port that the system chooses; returns the port.
		/// </summary>
		internal static int open()
		{
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			_socket.ReceiveBufferSize = 1 << 22;
			_socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			return ((IPEndPoint)_socket.LocalEndPoint).Port;
		}

		internal static void close()
		{
			_socket?.Dispose();
			_socket = null;
			_sessions.Clear();
			_ports.Clear();
			_received.Clear();
		}

		/// <summary>
		/// Moves what the socket holds into the received list; the first packet from a user with no
		/// session, or a lapsed one, posts P2PSessionRequest_t.
		/// </summary>
		internal static void receive()
		{
			while (_socket != null && _socket.Available > 0) {
				EndPoint from = new IPEndPoint(IPAddress.Loopback, 0);
				int size;
				try {
					size = _socket.ReceiveFrom(_buffer, ref from);
				} catch (SocketException) {
					break;
				}
				if (size < HEADER_SIZE) {
					continue;
				}
				ulong sender = BitConverter.ToUInt64(_buffer, 0);
				_received.Add((sender, BitConverter.ToInt32(_buffer, 8), _buffer.AsSpan(HEADER_SIZE, size - HEADER_SIZE).ToArray()));
				long now = Environment.TickCount64;
				if (!_sessions.TryGetValue(sender, out long last) || now - last > SESSION_IDLE_MS) {
					CallbackDispatcher.post(new P2PSessionRequest_t { m_steamIDRemote = new CSteamID(sender) });
				}
				_sessions[sender] = now;
			}
		}
	}
}
