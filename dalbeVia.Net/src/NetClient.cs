/*
 * Specializes the peer for a single outgoing connection to a server. Start and Stop throw.
 * Incoming connection attempts from unknown endpoints are refused in CreateConnection. Every send
 * path ignores its connection list and routes through Send to ServerConnection. Connect refuses a
 * second connection, and a disconnect also closes the socket, so a later Connect builds a fresh
 * one.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace dalbeVia.Net
{
	public class NetClient : NetPeer
	{
		public override bool CanOpenChannel => false;
		public virtual bool IsConnected => Connections.Count > 0;
		/// <summary>
		/// Prefers the pending connection, so the handshake target is returned before it is
		/// accepted; null when neither list has entries.
		/// </summary>
		public NetConnection ServerConnection
		{
			get
			{
				if (PendingConnections.Count > 0)
					return PendingConnections[0];
				if (Connections.Count > 0)
					return Connections[0];
				return null;
			}
		}

		public NetClient(NetPeerConfiguration InConfig) : base(InConfig)
		{
		}

		public override void Start(ushort InLocalPort)
		{
			throw new InvalidOperationException();
		}

		public override void Stop()
		{
			throw new InvalidOperationException();
		}

		public override void SendTo(NetChannelHandle InHandle, NetBuffer InBuffer, ENetSendType InSendType, params NetConnection[] InConnections)
		{
			Send(InHandle, InBuffer, InSendType);
		}

		public override void SendToAll(NetChannelHandle InHandle, NetBuffer InBuffer, ENetSendType InSendType)
		{
			Send(InHandle, InBuffer, InSendType);
		}
		
		public virtual void Send(NetChannelHandle InHandle, NetBuffer InBuffer, ENetSendType InSendType)
		{
			// IsConnected counts only accepted connections, so sending during the handshake
			// throws.
			if (!IsConnected)
				throw new InvalidOperationException(nameof(IsConnected));
			if (InHandle == null)
				throw new ArgumentNullException(nameof(InHandle));

			var packet = new NetPacket(InHandle, InSendType, EPacketType.Data, InBuffer);
			SendTo(packet, ServerConnection);
		}

		public virtual void Disconnect() => ServerConnection?.Disconnect();

		/// <summary>
		/// Disconnects from server.
		/// Other peers is invoked OnDisconnected with a reason string in the buffer.
		/// </summary>
		/// <param name="InReason">A reason of disconnecting for other peers.</param>
		public virtual void Disconnect(string InReason) => ServerConnection?.Disconnect(InReason);

		/// <summary>
		/// Disconnects from server.
		/// Other peers is invoked OnDisconnected with an any data passed in the buffer.
		/// </summary>
		/// <param name="InBuffer">An any data for other peers.</param>
		public virtual void Disconnect(NetBuffer InBuffer) => ServerConnection?.Disconnect(InBuffer);

		protected internal override void OnDisconnected(NetConnection InConnection)
		{
			base.OnDisconnected(InConnection);

			// Runs after the base has removed the connection, closing the socket that Connect set
			// up.
			if (this.Socket != null)
			{
				this.Socket.Close();
				this.Socket = null;
			}
		}

		protected override NetConnection CreateConnection(IPEndPoint InRemoteEP, NetBuffer InSetupBuffer, bool InIsConnecting)
		{
			// Returning null makes ReadBuffer ignore datagrams from endpoints the client did not
			// connect to.
			if (!InIsConnecting)
				return null;
			return base.CreateConnection(InRemoteEP, InSetupBuffer, InIsConnecting);
		}

		protected override void Connect(IPAddress InAddress, ushort InRemotePort, NetBuffer InBuffer)
		{
			// Blocks a second server connection, whether pending or established.
			if (ServerConnection != null)
				throw new InvalidOperationException(nameof(ServerConnection));

			base.Connect(InAddress, InRemotePort, InBuffer);
		}
	}
}
