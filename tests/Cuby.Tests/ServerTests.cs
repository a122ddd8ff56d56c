using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using dalbeVia.Core;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using dalbeVia.Net.Transfer;
using Xunit;

namespace Cuby.Tests
{
    /// <summary>
    /// The master on its port, on a thread of its own: it registers game servers and answers each
    /// forwarded player (hash, name) with hash, approved and, if approved, guest (false), approving
    /// only the one session it handed out.
    /// </summary>
    public sealed class FakeMaster : IDisposable
    {
        private readonly NetServer _Master = new NetServer(new NetPeerConfiguration());
        private readonly Thread _Thread;
        private volatile bool _Exiting;

        public FakeMaster(byte[] InSessionHash, string InName)
        {
            _Master.Start(SharedCore.DEFAULT_MASTER_PORT);
            _Thread = new Thread(() =>
            {
                while (!_Exiting)
                {
                    _Master.Tick(0.01f);
                    NetMessage Msg;
                    while ((Msg = _Master.ReadMessage()) != null)
                    {
                        if (Msg.Type == ENetMessageType.Approval && Msg.Buffer.ReadByte() == (byte)EMasterClientType.GameServer)
                            Msg.Sender.Accept();
                        else if (Msg.Type == ENetMessageType.Data)
                        {
                            byte[] Hash = Msg.Buffer.ReadBytes(SharedCore.HASH_SIZE);
                            bool Approved = Hash.SequenceEqual(InSessionHash) && Msg.Buffer.ReadString() == InName;
                            var Reply = new NetBuffer(new byte[0]);
                            Reply.AppendBytes(Hash);
                            Reply.AppendBoolean(Approved);
                            if (Approved)
                                Reply.AppendBoolean(false);
                            _Master.SendTo(NetConnection.ConnectionChannelHandle, Reply, ENetSendType.Reliable, Msg.Sender);
                        }
                    }
                    Thread.Sleep(10);
                }
            }) { IsBackground = true };
            _Thread.Start();
        }

        public void Dispose()
        {
            _Exiting = true;
            _Thread.Join();
            _Master.Stop();
        }
    }

    /// <summary>
    /// One dedicated server for the class, made as Program.Main makes it (ObjectManager, own
    /// "Server" thread), in a temporary game folder, registered with an in-test master on the
    /// master port that answers each forwarded player as the master does: approved only for
    /// the one session hash it handed out.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string PLAYER_NAME = "ServerTestPlayer";
        public readonly byte[] SessionHash = Enumerable.Range(1, SharedCore.HASH_SIZE).Select(InI => (byte)InI).ToArray();
        public readonly ushort Port;
        public readonly string GameFolder;

        private readonly string _OldDirectory = Directory.GetCurrentDirectory();
        private readonly FakeMaster _Master;

        public ServerFixture()
        {
            GameFolder = Path.Combine(Path.GetTempPath(), "CubyServerTest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(GameFolder, "Configs"));
            Directory.CreateSymbolicLink(Path.Combine(GameFolder, "Content"), Path.Combine(AppContext.BaseDirectory, "Content"));

            Port = NetTests.FreePort();
            // The rest of the config is generated with its defaults.
            File.WriteAllText(Path.Combine(GameFolder, "Configs", "Cuby.xml"),
                $"<Cuby><GameConfig><ServerPort Type=\"System.UInt16\">{Port}</ServerPort><StartMap Type=\"System.String\">ServerTest</StartMap></GameConfig></Cuby>");
            Directory.SetCurrentDirectory(GameFolder);

            _Master = new FakeMaster(SessionHash, PLAYER_NAME);

            // As Program.Main for the server (without Setup, which moves to the program folder).
            AppManager.Instance.CrashLogFileName = "ServerCrash.log";
            ObjectManager.CreateInstance<ServerCore>();
            Pump(() => SharedCore.MasterClient != null && SharedCore.MasterClient.IsConnected && SharedCore.World != null, 20000);
        }

        public static void Pump(Func<bool> InDone, int InTimeoutMs = 10000, Action InStep = null)
        {
            Stopwatch Watch = Stopwatch.StartNew();
            while (!InDone())
            {
                Assert.True(Watch.ElapsedMilliseconds < InTimeoutMs, "timed out");
                InStep?.Invoke();
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            // The server stops first: a master lost while it runs ends the process. Its socket's
            // last receive must not write to the log that ServerCore.Stop closes.
            ServerCore.Server.NetLog = null;
            ServerCore.Instance.Exiting = true;
            Pump(() => ServerCore.Server == null);
            _Master.Dispose();
            // ServerCore.Stop disposes the process's default log it wrote to; later tests get a new one.
            typeof(Log).GetField("MyDefault", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Directory.SetCurrentDirectory(_OldDirectory);
            Directory.Delete(GameFolder, true);
        }
    }

    public class ServerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _Server;

        public ServerTests(ServerFixture InServer) { _Server = InServer; }

        /// <summary>
        /// Connects as JoinForm does (version, hash, name, spectate) and ticks until the server
        /// accepts or refuses; returns the client (connected) or the refusal reason.
        /// </summary>
        private NetClient Join(string InVersion, byte[] InHash, out EDisconnectReason? OutReason)
        {
            var Request = new NetBuffer(new byte[0]);
            Request.AppendString(InVersion);
            Request.AppendBytes(InHash);
            Request.AppendString(ServerFixture.PLAYER_NAME);
            Request.AppendBoolean(false);

            var Client = new NetClient(new NetPeerConfiguration());
            Client.Connect("localhost", _Server.Port, Request);
            EDisconnectReason? Reason = null;
            ServerFixture.Pump(() => Client.IsConnected || Reason != null, 10000, () =>
            {
                Client.Tick(0.005f);
                NetMessage Msg;
                while ((Msg = Client.ReadMessage()) != null)
                    if (Msg.Type == ENetMessageType.StatusChanged)
                    {
                        var Args = new StatusChangedEventArgs(Msg.Sender, Msg.Buffer);
                        if (Args.NewStatus >= ENetStatus.Disconnecting && Reason == null)
                            Reason = Args.Data.BytesToRead > 0 ? (EDisconnectReason)Args.Data.ReadByte() : EDisconnectReason.User;
                    }
            });
            OutReason = Reason;
            return Client;
        }

        private byte[] Download(string InName)
        {
            var Done = new ManualResetEventSlim();
            TransferCompletedEventArgs Result = null;
            var Helper = new TransferHelper();
            Helper.Completed += (InSender, InArgs) => { Result = InArgs; Done.Set(); };
            var Request = new NetBuffer(new byte[0]);
            Request.AppendString(InName);
            Helper.DownloadDataAsync(Request, new IPEndPoint(IPAddress.Loopback, _Server.Port));
            Assert.True(Done.Wait(10000), "timed out");
            Assert.False(Result.Cancelled);
            return Result.Data;
        }

        [Fact]
        public void JoinIsApprovedByTheMasterAndTheTransfersServeInfoAndWorld()
        {
            Join("R0", _Server.SessionHash, out EDisconnectReason? Reason);
            Assert.Equal(EDisconnectReason.WrongVersion, Reason);
            Join(SharedCore.VERSION, new byte[SharedCore.HASH_SIZE], out Reason);
            Assert.Equal(EDisconnectReason.MasterDenied, Reason);

            NetClient Client = Join(SharedCore.VERSION, _Server.SessionHash, out Reason);
            try
            {
                Assert.Null(Reason);
                // The player is spawned in the server tick that accepts it, and its state after that.
                // The info is built on a transfer thread, so it is asked for once the state stands.
                ServerFixture.Pump(() => SharedCore.Players.ToArray().Any(InPlayer => InPlayer?.PlayerState != null), 5000, () => Client.Tick(0.005f));
                ServerInfo Info = new ServerInfo(new NetBuffer(Download(GameMode.SERVERINFO_TRANSFER_NAME)));
                Assert.Equal(SharedCore.World.Name, Info.MapName);
                Assert.Equal(1, Info.NumPlayers);
                Assert.Contains(Info.Settings, InSetting => InSetting.Name == "Version" && InSetting.Value == SharedCore.VERSION);
                Assert.Equal(ServerFixture.PLAYER_NAME, Assert.Single(Info.Players).Name);

                // As the client's world load: zlib data that the map importer reads.
                using (var Packed = new MemoryStream(Download(GameMode.WORLD_TRANSFER_NAME)))
                using (var Unpacked = new MemoryStream())
                {
                    Zip.Decompress(Packed, Unpacked, true);
                    Unpacked.Position = 0;
                    Map WorldMap = MapImporterFactory.Create().Load(Unpacked);
                    Assert.Equal(1024, WorldMap.HeaderChunk.SizeX);
                    Assert.NotNull(WorldMap.BlocksChunk);
                }
            }
            finally
            {
                Client.Disconnect();
            }

            // The refusals are logged with the server's language text.
            string Log;
            using (var Reader = new StreamReader(new FileStream("Logs/Server.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Log = Reader.ReadToEnd();
            Assert.Contains($"({ServerFixture.PLAYER_NAME}) failed to connect (WrongVersion)", Log);
        }

        [Fact]
        public void AdminCommandRunsOnlyForALoggedInAdmin()
        {
            string MapBefore = SharedCore.World.Name, MapAfterRefused = null;
            // On the server thread, as the joined player's ServerAdminLogin/ServerExecute calls arrive.
            EventHandler<StatusChangedEventArgs> OnStatus = (InSender, InArgs) =>
            {
                Player Admin = SharedCore.GetPlayer(InArgs.Connection);
                if (InArgs.NewStatus != ENetStatus.Connected || Admin == null)
                    return;
                Admin.ServerExecute("ChangeMap ServerTestRefused");
                MapAfterRefused = SharedCore.World.Name;
                Admin.ServerAdminLogin("Admin", "Admin");
                Admin.ServerExecute("ChangeMap ServerTestAdmin|SaveMap");
            };
            SharedCore.RepManager.StatusChanged += OnStatus;
            NetClient Client = Join(SharedCore.VERSION, _Server.SessionHash, out EDisconnectReason? Reason);
            try
            {
                Assert.Null(Reason);
                ServerFixture.Pump(() => File.Exists("Maps/ServerTestAdmin.map"), 10000, () => Client.Tick(0.005f));
                Assert.Equal(MapBefore, MapAfterRefused);
                Assert.Equal("ServerTestAdmin", SharedCore.World.Name);
            }
            finally
            {
                SharedCore.RepManager.StatusChanged -= OnStatus;
                Client.Disconnect();
            }
        }
    }
}
