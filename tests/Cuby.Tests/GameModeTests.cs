using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using dalbeVia.Core;
using dalbeVia.Net;
using Xunit;

namespace Cuby.Tests
{
    /// <summary>
    /// A dedicated game server as ServerCore builds it (config, NetServer and transfers on a free
    /// loopback port, replication, console), without its own thread: the tests tick it. A small
    /// master on loopback approves players as the real one does, and two NetClients join.
    /// </summary>
    public sealed class GameServerContext : IDisposable
    {
        public const string MAP = "ModeTest";
        private static readonly BindingFlags ANY = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly string _OldDirectory;
        private readonly MethodInfo _Tick;
        private readonly NetServer _Master;
        private readonly List<NetClient> _Clients = new List<NetClient>();
        private readonly HashSet<string> _Guests = new HashSet<string>();
        public readonly string Directory;
        public readonly ushort Port;

        public GameServerContext()
        {
            _OldDirectory = System.IO.Directory.GetCurrentDirectory();
            Directory = Path.Combine(Path.GetTempPath(), "CubyModes" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
            System.IO.Directory.CreateSymbolicLink(Path.Combine(Directory, "Content"), Path.Combine(AppContext.BaseDirectory, "Content"));
            System.IO.Directory.SetCurrentDirectory(Directory);

            SharedCore.SetupConfig();
            Port = FreePort();
            typeof(GameConfig).GetProperty(nameof(GameConfig.ServerPort)).SetValue(SharedCore.Config, Port);

            ServerCore core = (ServerCore)RuntimeHelpers.GetUninitializedObject(typeof(ServerCore));
            typeof(ServerCore).GetProperty(nameof(ServerCore.Instance)).SetValue(null, core);
            typeof(ServerCore).GetProperty(nameof(ServerCore.ServerLog)).SetValue(null, Log.Default);
            typeof(ServerCore).GetMethod("StartServer", ANY).Invoke(core, null);
            _Tick = typeof(ServerCore).GetMethod("Tick", ANY);

            // The master: accepts the game server, answers each forwarded player (hash, name) with
            // hash, approved, guest.
            ushort masterPort = FreePort();
            _Master = new NetServer(new NetPeerConfiguration());
            _Master.Start(masterPort);
            NetBuffer register = new NetBuffer();
            register.AppendByte((byte)EMasterClientType.GameServer);
            register.AppendUInt16(Port);
            SharedCore.MasterClient.Connect("localhost", masterPort, register);
            Pump(() => SharedCore.MasterClient.IsConnected);

            WriteSmallMap();
        }

        private static ushort FreePort()
        {
            using (var tcp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                tcp.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return (ushort)((IPEndPoint)tcp.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// An empty 16 x 16 x 16 map in Maps/, as Map writes it (the default new map is 1024 wide).
        /// </summary>
        private static void WriteSmallMap()
        {
            Map map = new Map();
            typeof(Map).GetField("_BlockSize", ANY).SetValue(map, 57u);
            typeof(Map).GetField("_Size", ANY).SetValue(map, new BlockPosition(16, 16, 16));
            MethodInfo create = typeof(Map).GetMethod("CreateStreamFor", ANY);
            using (var stream = (MemoryStream)create.Invoke(null, new object[] { map, new List<MapBlockType>(), new List<MapBlockData>(), new List<MapBlock>() }))
            {
                System.IO.Directory.CreateDirectory(SharedCore.Config.MapDirectory);
                File.WriteAllBytes(SharedCore.Config.MapDirectory + MAP + ".map", stream.ToArray());
            }
        }

        /// <summary>
        /// One server tick as the server loop runs it, then the master and the clients.
        /// </summary>
        public void Step(float InDeltaTime = 0.02f)
        {
            _Tick.Invoke(ServerCore.Instance, new object[] { InDeltaTime });
            _Master.Tick(InDeltaTime);
            NetMessage message;
            while ((message = _Master.ReadMessage()) != null)
            {
                if (message.Type == ENetMessageType.Approval)
                {
                    message.Sender.Accept();
                }
                else if (message.Type == ENetMessageType.Data)
                {
                    byte[] hash = message.Buffer.ReadBytes(SharedCore.HASH_SIZE);
                    string name = message.Buffer.ReadString();
                    NetBuffer reply = new NetBuffer();
                    reply.AppendBytes(hash);
                    reply.AppendBoolean(true);
                    reply.AppendBoolean(_Guests.Contains(name));
                    _Master.SendTo(NetConnection.ConnectionChannelHandle, reply, ENetSendType.Reliable, message.Sender);
                }
            }
            foreach (NetClient client in _Clients)
            {
                client.Tick(InDeltaTime);
                while (client.ReadMessage() != null)
                {
                }
            }
        }

        public void Pump(Func<bool> InDone, int InTimeoutMs = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!InDone())
            {
                Assert.True(watch.ElapsedMilliseconds < InTimeoutMs, "timed out");
                Step();
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Joins a client as the game's JoinForm does: version, session hash, name, spectate.
        /// Returns the server's Player for it.
        /// </summary>
        public Player Join(string InName, bool InIsGuest = false, bool InSpectate = false)
        {
            if (InIsGuest)
            {
                _Guests.Add(InName);
            }
            var client = new NetClient(new NetPeerConfiguration());
            NetBuffer request = new NetBuffer();
            request.AppendString(SharedCore.VERSION);
            byte[] hash = new byte[SharedCore.HASH_SIZE];
            new Random(InName.GetHashCode()).NextBytes(hash);
            request.AppendBytes(hash);
            request.AppendString(InName);
            request.AppendBoolean(InSpectate);
            client.Connect("localhost", Port, request);
            _Clients.Add(client);
            string expected = InIsGuest ? "@" + InName : InName;
            Pump(() => SharedCore.Players.Any(X => X.PlayerState?.PlayerName == expected));
            return SharedCore.Players.First(X => X.PlayerState.PlayerName == expected);
        }

        /// <summary>
        /// Leaves every client, then travels as the admin command does. A travel disposes every
        /// actor, players included, so clients join again afterwards.
        /// </summary>
        public void Travel(string InTravelText)
        {
            foreach (NetClient client in _Clients)
            {
                client.Disconnect();
            }
            Pump(() => SharedCore.Players.Count == 0);
            foreach (NetClient client in _Clients)
            {
                client.Dispose();
            }
            _Clients.Clear();
            Assert.True(ServerCore.Game.Travel(InTravelText));
        }

        public void Dispose()
        {
            foreach (NetClient client in _Clients)
            {
                client.Disconnect();
            }
            for (int i = 0; i < 20; i++)
            {
                Step();
            }
            foreach (NetClient client in _Clients)
            {
                client.Dispose();
            }
            ServerCore.Server?.Stop();
            SharedCore.MasterClient?.Disconnect();
            _Master.Dispose();
            System.IO.Directory.SetCurrentDirectory(_OldDirectory);
            try
            {
                System.IO.Directory.Delete(Directory, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("GameServer", DisableParallelization = true)]
    public class GameServerCollection : ICollectionFixture<GameServerContext>
    {
    }

    [Collection("GameServer")]
    public class GameModeTests
    {
        private readonly GameServerContext _Server;

        public GameModeTests(GameServerContext InServer)
        {
            _Server = InServer;
        }

        [Fact]
        public void CtfTwoPlayersJoin()
        {
            _Server.Travel($"Game=Cuby.CTF_Game?Map={GameServerContext.MAP}");
            Assert.IsType<CTF_Game>(ServerCore.Game);
            Player a = _Server.Join("Alice");
            Player b = _Server.Join("Bob");
            Assert.Equal(2, ServerCore.Game.NumPlayers);
            Assert.NotNull(a.Pawn);
        }
    }
}
