/*
 * Implements a UDP peer that tracks connections by remote endpoint and pumps them from a
 * caller-driven Tick. Receive callbacks run asynchronously, queue each datagram under _Sync and
 * re-arm the receive. Tick drains that queue through ReadBuffer, which hands data to the matching
 * connection or creates a pending one, and then ticks every pending and established connection.
 * Connections move from pending to established through OnAccepted and leave both lists and the
 * endpoint map through OnDisconnected. Application messages pass through a first-in, first-out
 * queue via WriteMessage and ReadMessage.
 */
using dalbeVia.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace dalbeVia.Net
{
	public class NetPeer : CoreDisposable
	{
		/// <summary>
		/// Minimal free port.
		/// </summary>
		private const ushort MIN_PORT = 1024;
		const string BEGIN_RECEIVE_FROM_TEXT = "[BeginReceiveFrom]";
		const string END_RECEIVE_FROM_TEXT = "[EndReceiveFrom]";

		/// <summary>
		/// Maps each remote endpoint to its connection, pending or established; ReadBuffer uses it
		/// to route incoming datagrams.
		/// </summary>
		private Dictionary<IPEndPoint, NetConnection> _RemoteEPs;
		private List<ReceiveInfo> _ReceiveList;
		private List<NetMessage> _MessageList;
		private List<NetConnection> _PendingConnections, _Connections;

		/// <summary>
		/// Guards _ReceiveList between receive callbacks and Tick, and keeps the DNS-driven Connect
		/// from overlapping Tick.
		/// </summary>
		private object _Sync;

		public virtual bool CanOpenChannel => true;
		public virtual bool CanRemoteOpenChannel => true;

		public ReadOnlyCollection<NetConnection> PendingConnections { get; private set; }
		public ReadOnlyCollection<NetConnection> Connections { get; private set; }
		public NetPeerConfiguration Config { get; private set; }
		public Log NetLog { get; set; }

		protected internal Socket Socket { get; protected set; }

		public NetPeer(NetPeerConfiguration InConfig)
		{
			if (InConfig == null)
				throw new ArgumentNullException(nameof(InConfig));

			_RemoteEPs = new Dictionary<IPEndPoint, NetConnection>();
			_ReceiveList = new List<ReceiveInfo>();
			_MessageList = new List<NetMessage>();
			_PendingConnections = new List<NetConnection>();
			_Connections = new List<NetConnection>();

			this.Config = InConfig;
			this._Sync = new object();

			this.PendingConnections = new ReadOnlyCollection<NetConnection>(_PendingConnections);
			this.Connections = new ReadOnlyCollection<NetConnection>(_Connections);
		}

		/// <summary>
		/// Reads one message.
		/// </summary>
		/// <returns>Received message; otherwise NULL.</returns>
		public virtual NetMessage ReadMessage()
		{
			if (_MessageList.Count == 0)
				return null;
			var result = _MessageList[0];
			_MessageList.RemoveAt(0);
			return result;
		}

		/// <summary>
		/// Returns the message to peer.
		/// </summary>
		/// <param name="InMessage"></param>
		public virtual void WriteMessage(NetMessage InMessage)
		{
			if (InMessage == null)
				throw new ArgumentNullException(nameof(InMessage));
			_MessageList.Add(InMessage);
		}

		/// <summary>
		/// Proccesses buffers, tick all pending and established connectinos.
		/// </summary>
		/// <param name="InDeltaTime"></param>
		public virtual void Tick(float InDeltaTime)
		{
			lock (_Sync)
			{
				// Queued datagrams are discarded without reading once the socket has been closed.
				while(_ReceiveList.Count > 0)
				{
					if (this.Socket != null)
						ReadBuffer(_ReceiveList[0]);
					_ReceiveList.RemoveAt(0);
				}

				// A false result is treated as the connection having left the list, so the index
				// steps back to visit the element that moved into its slot.
				for (var i = 0; i < _PendingConnections.Count; i++)
				{
					if (!_PendingConnections[i].Tick(InDeltaTime))
						--i;
				}
				for (var i = 0; i < _Connections.Count; i++)
				{
					if (!_Connections[i].Tick(InDeltaTime))
						--i;
				}
			}
		}

		/// <summary>
		/// Binds socket and starts receiving data.
		/// </summary>
		/// <param name="InPort">Local socket port for binding.</param>
		public virtual void Start(ushort InPort)
		{
			SetupSocket();
			BindSocket(InPort);
			StartReceiveFrom();
		}

		/// <summary>
		/// Closes socket and stops all connections.
		/// </summary>
		public virtual void Stop()
		{
			// Each Drop is expected to remove the connection from its list through OnDisconnected,
			// which is what ends these loops.
			while (_PendingConnections.Count > 0)
				_PendingConnections[0].Drop(ENetDisconnectType.Shutdown);
			while (_Connections.Count > 0)
				_Connections[0].Drop(ENetDisconnectType.Shutdown);

			if (this.Socket != null)
			{
				this.Socket.Close();
				this.Socket = null;
			}
		}

		/// <summary>
		/// Through a connection to the remote host.
		/// </summary>
		public virtual void Connect(string InHost, ushort InRemotePort)
		{
			Connect(InHost, InRemotePort, (NetBuffer)null);
		}

		/// <summary>
		/// Through a connection to the remote host.
		/// </summary>
		public virtual void Connect(string InHost, ushort InRemotePort, NetBuffer InBuffer)
		{
			if (string.IsNullOrEmpty(InHost))
				throw new ArgumentNullException(nameof(InHost));
			// Ports up to and including 1024 are rejected: 1024 throws, 1025 passes.
			if (InRemotePort <= MIN_PORT)
				throw new ArgumentOutOfRangeException(nameof(InRemotePort));

			IPAddress address;
			// A literal address connects immediately; anything else is resolved asynchronously and
			// connected from AsyncGetHostAddresses, with the port and setup buffer carried in
			// ConnectInfo.
			if (IPAddress.TryParse(InHost, out address))
				Connect(address, InRemotePort, InBuffer);
			else if (InHost.Length > 0)
				Dns.BeginGetHostAddresses(InHost, AsyncGetHostAddresses, new ConnectInfo() { Port = InRemotePort, Data = InBuffer });
		}

		/// <summary>
		/// Send data to connection.
		/// </summary>
		public virtual void SendTo(NetChannelHandle InHandle, NetBuffer InBuffer, ENetSendType InSendType, params NetConnection[] InConnections)
		{
			if (InHandle == null)
				throw new ArgumentNullException(nameof(InHandle));
			if (InConnections == null)
				throw new ArgumentNullException(nameof(InConnections));

			var packet = new NetPacket(InHandle, InSendType, EPacketType.Data, InBuffer);
			SendTo(packet, InConnections);
		}

		/// <summary>
		/// Send data to all connections.
		/// </summary>
		public virtual void SendToAll(NetChannelHandle InHandle, NetBuffer InBuffer, ENetSendType InSendType)
		{
			if (InHandle == null)
				throw new ArgumentNullException(nameof(InHandle));

			var packet = new NetPacket(InHandle, InSendType, EPacketType.Data, InBuffer);
			// Only established connections are targeted; pending ones receive nothing.
			SendTo(packet, _Connections.ToArray());
		}

		protected internal virtual void OnAccepted(NetConnection InConnection)
		{
			// A connection not in the pending list is ignored, so a repeated accept does not add
			// it twice.
			var idx = _PendingConnections.IndexOf(InConnection);
			if (idx == -1) // Already established/not in pending
				return;
			_PendingConnections.RemoveAt(idx);
			_Connections.Add(InConnection);
		}

		protected internal virtual void OnDisconnected(NetConnection InConnection)
		{
			// Unregistered connections are ignored; IsPending decides which list to remove from.
			if (_RemoteEPs.ContainsValue(InConnection))
			{
				if (InConnection.IsPending)
					_PendingConnections.Remove(InConnection);
				else
					_Connections.Remove(InConnection);
				_RemoteEPs.Remove(InConnection.RemoteEP);
			}
		}

		protected override void Dispose(bool InDisposing)
		{
			if (InDisposing)
			{
				Stop();
				this.NetLog?.Dispose();
			}
		}

		protected virtual void SetupSocket()
		{
			// Creates an IPv4 UDP socket; both Start and Connect call this, replacing any socket
			// held in Socket.
			Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
			{
				ExclusiveAddressUse = true // Another application cannot use the localEndPoint that is specified
			};
		}

		protected virtual void BindSocket(ushort InPort)
		{
			if (InPort <= MIN_PORT)
				throw new ArgumentOutOfRangeException(nameof(InPort));
			try
			{
				var ep = new IPEndPoint(IPAddress.Any, InPort);
				Socket.Bind(ep);
			}
			catch (SocketException e)
			{
				NetLog?.WriteLine(e.Message, ELogType.Fatal);
				throw;
			}
		}

		protected virtual void ConnectSocket(IPEndPoint InRemoteEP)
		{
			try
			{
				Socket.Connect(InRemoteEP);
			}
			catch (SocketException e)
			{
				NetLog?.WriteLine(e.Message, ELogType.Fatal);
				throw;
			}
		}

		protected virtual void StartReceiveFrom()
		{
			if (Socket == null)
				return;

			var info = new ReceiveInfo(Socket);
			try
			{
				// AsyncReceiveFrom re-arms this receive, forming a loop until the socket is
				// closed; ObjectDisposedException from a closed socket ends it quietly.
				Socket.BeginReceiveFrom(info.Buffer, 0, info.Buffer.Length, SocketFlags.None, ref info.RemoteEP, AsyncReceiveFrom, info);
			}
			catch (ObjectDisposedException) { }
			catch (SocketException e)
			{
				NetLog?.WriteLine(BEGIN_RECEIVE_FROM_TEXT + " " + e.Message, ELogType.Fatal);
				// Other socket errors retry the receive at once; these two codes stop the loop.
				if (e.SocketErrorCode != SocketError.AddressAlreadyInUse && e.SocketErrorCode != SocketError.NotInitialized)
					StartReceiveFrom();
			}
		}

		/// <summary>
		/// Kernel of method Connect.
		/// </summary>
		protected virtual void Connect(IPAddress InAddress, ushort InRemotePort, NetBuffer InSetupBuffer)
		{
			// The socket is created and connected to the remote endpoint before the pending
			// connection is registered and sends its public key request; the receive loop starts
			// last.
			SetupSocket();
			var remoteEP = new IPEndPoint(InAddress, InRemotePort);
			ConnectSocket(remoteEP);

			var conn = CreateConnection(remoteEP, InSetupBuffer, true);
			conn.SendRequestPublicKey();

			StartReceiveFrom();
		}

		protected virtual void AsyncGetHostAddresses(IAsyncResult InResult)
		{
			var connInfo = InResult.AsyncState as ConnectInfo;
			IPAddress[] addresses = null;
			try
			{
				addresses = Dns.EndGetHostAddresses(InResult);
			}
			catch (Exception e)
			{
				NetLog?.WriteLine(e.Message + " (DNS)", ELogType.Fatal);
			}
			// Only the first IPv4 address is used, matching the InterNetwork socket; a lookup that
			// fails or yields no IPv4 address does nothing further.
			var address = addresses?.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
			if (address == null)
				return;
			// The lock keeps this callback-thread Connect from running in the middle of Tick.
			lock (_Sync)
			{
				Connect(address, connInfo.Port, connInfo.Data);
			}
		}

		protected virtual void AsyncReceiveFrom(IAsyncResult InResult)
		{
			var info = InResult.AsyncState as ReceiveInfo;
			try
			{
				// If this throws a SocketException, NumBytes is not assigned here and the info is
				// still queued; ReadBuffer then drops the connection when the count is zero or
				// less.
				info.NumBytes = info.Socket.EndReceiveFrom(InResult, ref info.RemoteEP);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (SocketException e)
			{
				NetLog?.WriteLine(END_RECEIVE_FROM_TEXT + " " + e.Message, ELogType.Fatal);
			}

			// The timer starts when the datagram is queued, before Tick hands it to a connection.
			info.ReadTimer.Start();
			lock (_Sync)
			{
				_ReceiveList.Add(info);
			}
			StartReceiveFrom();
		}

		protected virtual NetConnection CreateConnection(IPEndPoint InRemoteEP, NetBuffer InSetupBuffer, bool InIsConnecting)
		{
			// New connections always start pending; Dictionary.Add throws if the endpoint is
			// already registered.
			var conn = new NetConnection(this, InRemoteEP, InSetupBuffer);
			_PendingConnections.Add(conn);
			_RemoteEPs.Add(InRemoteEP, conn);
			return conn;
		}

		/// <summary>
		/// Reads buffer and read the packets.
		/// </summary>
		protected virtual void ReadBuffer(ReceiveInfo InInfo)
		{
			var remoteEP = (IPEndPoint)InInfo.RemoteEP;

			NetConnection conn;
			_RemoteEPs.TryGetValue(remoteEP, out conn);
			// A byte count of zero or less drops the known connection with EOF and never creates a
			// new one.
			if (InInfo.NumBytes <= 0) // EOF
			{
				if (conn != null)
					conn.Drop(ENetDisconnectType.EOF);
				return;
			}
			if (conn == null)
				conn = CreateConnection(remoteEP, null, false);
			if (conn != null)
				conn.Receive(InInfo);
		}

		/// <summary>
		/// Sends the packet to the connection.
		/// </summary>
		protected virtual void SendTo(NetPacket InPacket, params NetConnection[] InConnections)
		{
			// Packets are silently ignored without a socket or with an Unknown send or packet
			// type; Data packets also need a non-empty payload.
			if (Socket == null || InPacket.SendType == ENetSendType.Unknown || InPacket.PacketType == EPacketType.Unknown)
				return;
			if (InPacket.PacketType == EPacketType.Data)
			{
				if (InPacket.Payload == null || InPacket.Payload.Data.Length == 0)
					return;
			}
			foreach (var conn in InConnections)
				conn?.Send(new NetPacket(InPacket.ChannelHandle, InPacket.SendType, InPacket.PacketType, InPacket.Payload), false);
		}

	}
}
