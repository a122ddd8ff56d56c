// Stand-in for the game's master/login server (port 24251): client login, game-server registration, player approval and the "ServerList" transfer, written from the game's callers (LoginForm, ServerCore, ServerBrowserForm).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using dalbeVia.Net.Transfer;

namespace MasterServer
{
	public static class Program
	{
		public const ushort PORT = 24251;
		private const int HASH_SIZE = 64;
		private const string SERVERLIST_TRANSFER_NAME = "ServerList";

		// The first byte of the connect payload, as the game's EMasterClientType.
		private const byte GAME_CLIENT = 0;
		private const byte GAME_SERVER = 1;

		// The one reason byte of a refusal, as the game's EDisconnectReason.
		private const byte REASON_INVALID_GUEST_NAME = 8;
		private const byte REASON_INVALID_CREDENTIALS = 9;

		private class Session
		{
			public string Name;
			public byte[] Hash;
			public bool IsGuest;
		}

		private static readonly object _Sync = new object();
		private static readonly Dictionary<string, string> _Accounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private static readonly Dictionary<NetConnection, Session> _Sessions = new Dictionary<NetConnection, Session>();
		private static readonly Dictionary<NetConnection, IPEndPoint> _GameServers = new Dictionary<NetConnection, IPEndPoint>();

		private static NetServer _Server;
		private static TransferHelper _TransferHelper;

		public static void Main(string[] InArgs)
		{
			string accountsFile = InArgs.Length > 0 ? InArgs[0] : Path.Combine(AppContext.BaseDirectory, "accounts.txt");
			ReadAccounts(accountsFile);

			_Server = new NetServer(new NetPeerConfiguration());
			_Server.Start(PORT);

			_TransferHelper = new TransferHelper();
			_TransferHelper.Request += TransferHelper_Request;
			_TransferHelper.Setup += TransferHelper_Setup;
			_TransferHelper.StartListen(PORT);

			Log($"Master server stand-in listening on UDP and TCP port {PORT} ({_Accounts.Count} accounts from {accountsFile})");

			Stopwatch timer = Stopwatch.StartNew();

			while (true)
			{
				float deltaTime = (float) timer.Elapsed.TotalSeconds;
				timer.Restart();

				lock (_Sync)
				{
					_Server.Tick(deltaTime);

					NetMessage message;
					while ((message = _Server.ReadMessage()) != null)
					{
						if (message.Type == ENetMessageType.Approval)
							ConnectionApproval(message.Sender, message.Buffer);
						else if (message.Type == ENetMessageType.StatusChanged)
							StatusChanged(new StatusChangedEventArgs(message.Sender, message.Buffer));
						else if (message.Type == ENetMessageType.Data)
							PlayerApproval(message.Sender, message.Buffer);
					}
				}

				Thread.Sleep(10);
			}
		}

		private static void Log(string InText)
		{
			Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {InText}");
		}

		/// <summary>
		/// One "name:password" a line; empty lines and lines starting with '#' are skipped.
		/// </summary>
		private static void ReadAccounts(string InFileName)
		{
			foreach (string line in File.ReadAllLines(InFileName))
			{
				int separator = line.IndexOf(':');

				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#") || separator <= 0)
					continue;

				_Accounts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
			}
		}

		private static void Refuse(NetConnection InConnection, byte InReason, string InText)
		{
			Log($"[{InConnection.RemoteEP}] {InText}: refused (reason {InReason})");

			NetBuffer buffer = new NetBuffer(Array.Empty<byte>());
			buffer.AppendByte(InReason);
			InConnection.Disconnect(buffer);
		}

		/// <summary>
		/// The connect payload: byte 0 (game client), string account, string password; or byte 1
		/// (game server), ushort port.
		/// </summary>
		private static void ConnectionApproval(NetConnection InConnection, NetBuffer InData)
		{
			if (InData.BytesToRead < 1)
			{
				Refuse(InConnection, REASON_INVALID_CREDENTIALS, "Connection without a payload");
				return;
			}

			byte clientType = InData.ReadByte();

			if (clientType == GAME_SERVER && InData.BytesToRead >= sizeof(ushort))
				RegisterGameServer(InConnection, InData.ReadUInt16());
			else if (clientType == GAME_CLIENT)
				Login(InConnection, InData.ReadString(), InData.ReadString());
			else
				Refuse(InConnection, REASON_INVALID_CREDENTIALS, $"Unknown client type {clientType}");
		}

		/// <summary>
		/// A login with a password must match an account; a login with an empty password is a guest
		/// under the typed name, which may not be an account's name. The reply is the session hash,
		/// the name and the guest flag, sent on the connection channel once accepted.
		/// </summary>
		private static void Login(NetConnection InConnection, string InAccount, string InPassword)
		{
			bool isGuest = string.IsNullOrEmpty(InPassword);
			string name = InAccount;

			if (string.IsNullOrWhiteSpace(InAccount))
			{
				Refuse(InConnection, REASON_INVALID_CREDENTIALS, "Login without an account name");
				return;
			}

			if (isGuest)
			{
				if (_Accounts.ContainsKey(InAccount))
				{
					Refuse(InConnection, REASON_INVALID_GUEST_NAME, $"Guest login as account name '{InAccount}'");
					return;
				}
			}
			else
			{
				string password;
				if (!_Accounts.TryGetValue(InAccount, out password) || password != InPassword)
				{
					Refuse(InConnection, REASON_INVALID_CREDENTIALS, $"Login of '{InAccount}' with wrong account or password");
					return;
				}

				name = _Accounts.Keys.First(InKey => string.Equals(InKey, InAccount, StringComparison.OrdinalIgnoreCase));
			}

			Session session = new Session { Name = name, Hash = RandomNumberGenerator.GetBytes(HASH_SIZE), IsGuest = isGuest };
			_Sessions[InConnection] = session;
			InConnection.Accept();

			NetBuffer reply = new NetBuffer(Array.Empty<byte>());
			reply.AppendBytes(session.Hash);
			reply.AppendString(session.Name);
			reply.AppendBoolean(session.IsGuest);
			_Server.SendTo(NetConnection.ConnectionChannelHandle, reply, ENetSendType.Reliable, InConnection);

			Log($"[{InConnection.RemoteEP}] Login of '{name}'{(isGuest ? " (guest)" : string.Empty)}: session {Convert.ToHexString(session.Hash, 0, 8)}...");
		}

		private static void RegisterGameServer(NetConnection InConnection, ushort InPort)
		{
			IPAddress address = InConnection.RemoteEP.Address;
			if (address.IsIPv4MappedToIPv6)
				address = address.MapToIPv4();

			_GameServers[InConnection] = new IPEndPoint(address, InPort);
			InConnection.Accept();

			Log($"[{InConnection.RemoteEP}] Game server registered at {address}:{InPort} ({_GameServers.Count} registered)");
		}

		/// <summary>
		/// A game server forwards each joining player as hash[64], name. The answer is hash[64],
		/// bool approved and, only when approved, bool guest. Approved is a hash that a login of
		/// that name handed out and whose login connection is still open.
		/// </summary>
		private static void PlayerApproval(NetConnection InConnection, NetBuffer InData)
		{
			if (!_GameServers.ContainsKey(InConnection) || InData.BytesToRead < HASH_SIZE)
			{
				Log($"[{InConnection.RemoteEP}] Data from a connection that is not a game server: ignored");
				return;
			}

			byte[] hash = InData.ReadBytes(HASH_SIZE);
			string name = InData.ReadString();

			Session session = _Sessions.Values.FirstOrDefault(InSession => InSession.Hash.SequenceEqual(hash));
			bool isApproved = session != null && session.Name == name;

			NetBuffer reply = new NetBuffer(Array.Empty<byte>());
			reply.AppendBytes(hash);
			reply.AppendBoolean(isApproved);
			if (isApproved)
				reply.AppendBoolean(session.IsGuest);
			_Server.SendTo(NetConnection.ConnectionChannelHandle, reply, ENetSendType.Reliable, InConnection);

			Log($"[{InConnection.RemoteEP}] Player '{name}' on game server {_GameServers[InConnection]}: {(isApproved ? "approved" : "denied")}");
		}

		private static void StatusChanged(StatusChangedEventArgs InArgs)
		{
			NetConnection connection = InArgs.Connection;

			if (InArgs.NewStatus == ENetStatus.Connected)
			{
				Log($"[{connection.RemoteEP}] Connected");
			}
			else if (InArgs.NewStatus >= ENetStatus.Disconnecting)
			{
				Session session;
				IPEndPoint gameServer;

				if (_Sessions.TryGetValue(connection, out session))
				{
					_Sessions.Remove(connection);
					Log($"[{connection.RemoteEP}] Logout of '{session.Name}': session ended");
				}
				else if (_GameServers.TryGetValue(connection, out gameServer))
				{
					_GameServers.Remove(connection);
					Log($"[{connection.RemoteEP}] Game server {gameServer} unregistered ({_GameServers.Count} registered)");
				}
				else if (InArgs.NewStatus == ENetStatus.Disconnected)
				{
					Log($"[{connection.RemoteEP}] Disconnected ({InArgs.DisconnectType})");
				}
			}
		}

		private static void TransferHelper_Request(object InSender, TransferRequestEventArgs InArgs)
		{
			InArgs.RequestBuffer.Position = 0;
			string name = InArgs.RequestBuffer.ReadString();

			Log($"[{InArgs.RemoteEP}] Transfer request '{name}'");

			if (name == SERVERLIST_TRANSFER_NAME)
				_TransferHelper.AcceptTransfer(InArgs.Object);
			else
				_TransferHelper.DenyTransfer(InArgs.Object);
		}

		/// <summary>
		/// The server list: each registered game server as its 4-byte IPv4 address and ushort port.
		/// </summary>
		private static void TransferHelper_Setup(object InSender, TransferSetupEventArgs InArgs)
		{
			InArgs.RequestBuffer.Position = 0;

			if (InArgs.RequestBuffer.ReadString() != SERVERLIST_TRANSFER_NAME)
			{
				_TransferHelper.CancelAsync(InArgs.Object);
				return;
			}

			NetBuffer list = new NetBuffer(Array.Empty<byte>());
			int count;

			lock (_Sync)
			{
				foreach (IPEndPoint ep in _GameServers.Values)
				{
					list.AppendBytes(ep.Address.GetAddressBytes());
					list.AppendUInt16((ushort) ep.Port);
				}

				count = _GameServers.Count;
			}

			_TransferHelper.StartTransfer(InArgs.Object, list.Data);
			Log($"Server list sent ({count} servers)");
		}
	}
}
