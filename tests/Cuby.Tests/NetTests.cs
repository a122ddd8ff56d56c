/*
 * Tests the networking layer over a loopback connection. They cover the raw NetServer/NetClient
 * handshake with its approval data, messages and disconnect reasons, a refusal before accept,
 * NetObject replication through two ReplicationManagers, and a byte transfer through
 * TransferHelper. Each test takes a port from FreePort and drives both peers from the test thread,
 * using Pump to call a Step lambda until a condition holds or five seconds pass. The transfer test
 * instead blocks on its Completed event. Every test disposes or stops its server, so the port is
 * released at the end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using dalbeVia.Net.Transfer;
using Xunit;

namespace Cuby.Tests
{
    /// <summary>
    /// Replicated test object: Score and Title are net variables, ServerHeard and ClientHeard
    /// record which side ran a net method, and Constructed counts constructor runs on this
    /// instance.
    /// </summary>
    public class NetTestObject : NetObject
    {
        [NetVariable] public int Score;
        /// <summary>
        /// Title is sent Reliable, and the replication test waits for it to be non-null on the
        /// client before it checks the initial values.
        /// </summary>
        [NetVariable(SendType = ENetSendType.Reliable)] public string Title;
        public string ServerHeard, ClientHeard;
        public int Constructed;

        /// <summary>
        /// Also increments Constructed, so if both constructors ran on one object the count would
        /// be 2; the replication test asserts 1 on the server's copy.
        /// </summary>
        protected NetTestObject() { Constructed++; }

        // As the game's replicators: values come through the constructor, which setup runs once.
        public NetTestObject(int InScore, string InTitle) { Score = InScore; Title = InTitle; Constructed++; }

        /// <summary>
        /// Server-targeted: the test calls it through NetCall on the client's copy, and ServerHeard
        /// is expected to be set on the server's instance.
        /// </summary>
        [NetMethod(Target = ENetMode.Server, SendType = ENetSendType.Reliable)]
        public void ServerSay(string InText) { ServerHeard = InText; }

        /// <summary>
        /// Client-targeted: called through NetCall on the server's copy, it is expected to set
        /// ClientHeard on the client's instance.
        /// </summary>
        [NetMethod(Target = ENetMode.Client, SendType = ENetSendType.Reliable)]
        public void ClientSay(string InText) { ClientHeard = InText; }
    }

    public class NetTests
    {
        /// <summary>
        /// Used both as the connect host and, through Dns.GetHostAddresses, as the transfer
        /// endpoint's address.
        /// </summary>
        private const string HOST = "localhost";

        internal static ushort FreePort()
        {
            // A port free for both UDP (the game) and TCP (world transfer), as the server shares one.
            using (var Tcp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // Binding to port 0 lets the system pick a port; the socket is disposed on return,
                // so the port is only known to be free at that moment.
                Tcp.Bind(new IPEndPoint(IPAddress.Any, 0));
                return (ushort)((IPEndPoint)Tcp.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// Runs InStep every few milliseconds until InDone holds; fails after five seconds.
        /// </summary>
        private static void Pump(Action InStep, Func<bool> InDone)
        {
            // The deadline is checked before each step, so a condition that never holds fails the
            // test with "timed out" rather than hanging.
            Stopwatch Watch = Stopwatch.StartNew();
            while (!InDone())
            {
                Assert.True(Watch.ElapsedMilliseconds < 5000, "timed out");
                InStep();
                // The 5 ms sleep matches the 0.005 seconds that each Step passes to Tick.
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void ClientIsApprovedExchangesMessagesAndDisconnectsWithReason()
        {
            ushort Port = FreePort();
            using (var Server = new NetServer(new NetPeerConfiguration()))
            {
                Server.Start(Port);
                var Client = new NetClient(new NetPeerConfiguration());

                // Approval payload: a version string, then a spectate flag; the server reads them
                // back in the same order.
                NetBuffer Request = new NetBuffer(new byte[0]);
                Request.AppendString("R24");
                Request.AppendBoolean(true);
                Client.Connect(HOST, Port, Request);

                string Version = null, FromClient = null, FromServer = null;
                bool Spectate = false;
                NetConnection ServerSide = null;
                StatusChangedEventArgs Leaving = null, ServerGone = null, ClientGone = null;
                // Step ticks both peers, then drains each queue. An approval is recorded and
                // accepted, data is read as a string, and status changes are parsed into
                // StatusChangedEventArgs and sorted by their new status.
                Action Step = () =>
                {
                    Server.Tick(0.005f);
                    Client.Tick(0.005f);
                    NetMessage Msg;
                    while ((Msg = Server.ReadMessage()) != null)
                    {
                        if (Msg.Type == ENetMessageType.Approval)
                        {
                            Version = Msg.Buffer.ReadString();
                            Spectate = Msg.Buffer.ReadBoolean();
                            ServerSide = Msg.Sender;
                            // ServerSide keeps the approved connection so the server can later
                            // send to it with SendTo.
                            Msg.Sender.Accept();
                        }
                        else if (Msg.Type == ENetMessageType.Data)
                            FromClient = Msg.Buffer.ReadString();
                        else if (Msg.Type == ENetMessageType.StatusChanged)
                        {
                            var Args = new StatusChangedEventArgs(Msg.Sender, Msg.Buffer);
                            if (Args.NewStatus == ENetStatus.Disconnecting)
                                Leaving = Args;
                            else if (Args.NewStatus == ENetStatus.Disconnected)
                                ServerGone = Args;
                        }
                    }
                    while ((Msg = Client.ReadMessage()) != null)
                    {
                        if (Msg.Type == ENetMessageType.Data)
                            FromServer = Msg.Buffer.ReadString();
                        else if (Msg.Type == ENetMessageType.StatusChanged)
                        {
                            var Args = new StatusChangedEventArgs(Msg.Sender, Msg.Buffer);
                            if (Args.NewStatus == ENetStatus.Disconnected)
                                ClientGone = Args;
                        }
                    }
                };

                // Connected means both sides agree: the client reports IsConnected and the server
                // lists exactly one connection.
                Pump(Step, () => Client.IsConnected && Server.Connections.Count == 1);
                Assert.Equal("R24", Version);
                Assert.True(Spectate);

                NetBuffer Hello = new NetBuffer(new byte[0]);
                Hello.AppendString("hello server");
                // Both directions use the connection channel with Reliable sending; the Pump that
                // follows waits until each side has read its string.
                Client.Send(NetConnection.ConnectionChannelHandle, Hello, ENetSendType.Reliable);
                NetBuffer Reply = new NetBuffer(new byte[0]);
                Reply.AppendString("hello client");
                Server.SendTo(NetConnection.ConnectionChannelHandle, Reply, ENetSendType.Reliable, ServerSide);
                Pump(Step, () => FromClient != null && FromServer != null);
                Assert.Equal("hello server", FromClient);
                Assert.Equal("hello client", FromServer);

                // As GameCore.DisconnectClient: one reason byte, then the client is ticked until it is gone.
                NetBuffer Reason = new NetBuffer(new byte[0]);
                Reason.AppendByte(7);
                // Client's own disconnect with reason byte 7; the server should see Disconnecting
                // from Connected, carrying that byte.
                Client.Disconnect(Reason);
                // Waits for all three status events: server Disconnecting, server Disconnected and
                // client Disconnected.
                Pump(Step, () => Leaving != null && ClientGone != null && ServerGone != null);
                Assert.Equal(ENetStatus.Connected, Leaving.LastStatus);
                Assert.Equal(7, Leaving.Data.ReadByte());
                // The server ends on the client's acknowledgement rather than waiting out the linger time.
                Assert.Equal(ENetDisconnectType.Normal, ServerGone.DisconnectType);
                Assert.Empty(Server.Connections);
                Assert.False(Client.IsConnected);
            }
        }

        [Fact]
        public void ClientRefusedBeforeAcceptGetsTheReason()
        {
            ushort Port = FreePort();
            using (var Server = new NetServer(new NetPeerConfiguration()))
            {
                Server.Start(Port);
                var Client = new NetClient(new NetPeerConfiguration());
                Client.Connect(HOST, Port, new NetBuffer(new byte[] { 0 }));

                // As the master refusing a login: one reason byte, and no Accept.
                StatusChangedEventArgs Refused = null;
                Action Step = () =>
                {
                    Server.Tick(0.005f);
                    Client.Tick(0.005f);
                    NetMessage Msg;
                    while ((Msg = Server.ReadMessage()) != null)
                        if (Msg.Type == ENetMessageType.Approval)
                            Msg.Sender.Disconnect(new NetBuffer(new byte[] { 9 }));
                    while ((Msg = Client.ReadMessage()) != null)
                        if (Msg.Type == ENetMessageType.StatusChanged && Refused == null)
                        {
                            var Args = new StatusChangedEventArgs(Msg.Sender, Msg.Buffer);
                            if (Args.NewStatus >= ENetStatus.Disconnecting)
                                Refused = Args;
                        }
                };

                Pump(Step, () => Refused != null);
                Assert.Equal(ENetStatus.Connecting, Refused.LastStatus);
                Assert.Equal(ENetStatus.Disconnecting, Refused.NewStatus);
                Assert.Equal(9, Refused.Data.ReadByte());
            }
        }

        [Fact]
        public void SpawnedNetObjectReplicatesValuesChangesAndCalls()
        {
            ushort Port = FreePort();
            // Two managers share the test: the server's wraps a started NetServer, the client's a
            // NetClient, and both register this assembly so NetTestObject is known on each side.
            using (var Server = new NetServer(new NetPeerConfiguration()))
            using (var ServerRep = new ReplicationManager(Server))
            using (var ClientRep = new ReplicationManager(new NetClient(new NetPeerConfiguration())))
            {
                // The client peer is taken back from the manager that owns it.
                var Client = (NetClient)ClientRep.NetController;
                Server.Start(Port);
                ServerRep.RegisterNetAssembly(typeof(NetTests).Assembly);
                ClientRep.RegisterNetAssembly(typeof(NetTests).Assembly);

                // As ServerCore: approve on request, spawn the player's object once connected.
                NetTestObject OnServer = null;
                ServerRep.ConnectionApproval += (InSender, InArgs) => InArgs.Connection.Accept();
                ServerRep.StatusChanged += (InSender, InArgs) =>
                {
                    if (InArgs.NewStatus == ENetStatus.Connected)
                    {
                        // Spawned for the new connection with constructor arguments 42 and "Cuby",
                        // which the client's copy is expected to carry.
                        OnServer = ServerRep.Spawn<NetTestObject>(InArgs.Connection, null, 42, "Cuby");
                    }
                };
                Client.Connect(HOST, Port, new NetBuffer(new byte[] { 1 }));

                // Step runs the server's receive and send and the client's receive, each with
                // 0.005 seconds.
                Action Step = () =>
                {
                    ServerRep.TickReceive(0.005f);
                    ServerRep.TickSend(0.005f);
                    ClientRep.TickReceive(0.005f);
                };
                // Looks up the client's copy afresh on each call; it returns null until the spawn
                // has arrived.
                Func<NetTestObject> OnClient = () => ClientRep.Replicators.OfType<NetTestObject>().FirstOrDefault();

                Pump(Step, () => OnClient() != null && OnClient().Title != null);
                Assert.Equal(42, OnClient().Score);
                Assert.Equal("Cuby", OnClient().Title);
                // Both copies share one Id, which is how the two sides match the object.
                Assert.Equal(OnServer.Id, OnClient().Id);
                Assert.Equal(1, OnServer.Constructed);

                // Only the field is assigned here; the Pump that follows expects the server's
                // ticks to deliver the new value 43 to the client.
                OnServer.Score = 43;
                Pump(Step, () => OnClient().Score == 43);

                // NetCall takes the method as a delegate plus its argument; the method's Target
                // decides which side runs it.
                OnClient().NetCall((Action<string>)OnClient().ServerSay, "to server");
                OnServer.NetCall((Action<string>)OnServer.ClientSay, "to client");
                Pump(Step, () => OnServer.ServerHeard != null && OnClient().ClientHeard != null);
                Assert.Equal("to server", OnServer.ServerHeard);
                Assert.Equal("to client", OnClient().ClientHeard);

                Client.Disconnect();
                // Waits until the server has dropped the connection and the client no longer
                // reports being connected.
                Pump(Step, () => Server.Connections.Count == 0 && !Client.IsConnected);
            }
        }

        [Fact]
        public void TransferHelperAnswersNamedRequestWithItsBytes()
        {
            ushort Port = FreePort();
            // 10000 bytes counting 0 to 255 and wrapping, so a misordered or truncated transfer
            // fails the equality check.
            byte[] World = Enumerable.Range(0, 10000).Select(InI => (byte)InI).ToArray();
            var Server = new TransferHelper();
            Server.StartListen(Port);
            try
            {
                // As ServerCore: accept a known name, then hand over its bytes (or cancel).
                Server.Request += (InSender, InArgs) =>
                {
                    // Position is reset before each read, because Request and Setup both read the
                    // name from the same kind of buffer.
                    InArgs.RequestBuffer.Position = 0;
                    if (InArgs.RequestBuffer.ReadString() == "World")
                        Server.AcceptTransfer(InArgs.Object);
                    else
                        Server.DenyTransfer(InArgs.Object);
                };
                bool DeniedSetUp = false;
                Server.Setup += (InSender, InArgs) =>
                {
                    InArgs.RequestBuffer.Position = 0;
                    if (InArgs.RequestBuffer.ReadString() == "World")
                        Server.StartTransfer(InArgs.Object, World);
                    else
                    {
                        DeniedSetUp = true;
                        // DeniedSetUp records that Setup ran for a name other than "World"; the
                        // test asserts it stays false, because a denied request never reaches
                        // Setup.
                        Server.CancelAsync(InArgs.Object);
                    }
                };

                // Uses a fresh client TransferHelper per request and blocks up to five seconds on
                // Completed, returning its arguments.
                TransferCompletedEventArgs Download(string InName)
                {
                    var Done = new ManualResetEventSlim();
                    TransferCompletedEventArgs Result = null;
                    var Client = new TransferHelper();
                    Client.Completed += (InSender, InArgs) => { Result = InArgs; Done.Set(); };
                    NetBuffer Request = new NetBuffer(new byte[0]);
                    Request.AppendString(InName);
                    Client.DownloadDataAsync(Request, new IPEndPoint(Dns.GetHostAddresses(HOST)[0], Port));
                    Assert.True(Done.Wait(5000), "timed out");
                    return Result;
                }

                TransferCompletedEventArgs Got = Download("World");
                Assert.False(Got.Cancelled);
                Assert.Equal(World, Got.Data);

                // A denied request ends there: no Setup, and the client gets no data.
                Got = Download("Nothing");
                Assert.True(Got.Cancelled);
                Assert.Null(Got.Data);
                Assert.False(DeniedSetUp);
            }
            finally
            {
                // StopListen is in finally so the listener is released even when an assertion
                // fails.
                Server.StopListen();
            }
        }
    }
}
