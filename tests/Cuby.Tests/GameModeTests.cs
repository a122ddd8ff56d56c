/*
 * Runs the game modes end to end on a real dedicated server inside the test process.
 * GameServerContext builds that server through reflection in a temp working directory and adds a
 * loopback master that approves forwarded players. It also writes a small map and never starts a
 * server thread. Step ticks server, master and clients once, and Pump repeats Step until a
 * condition holds. Join connects a client and returns the server's Player for it, and Travel
 * empties the server and loads a new game and map. The tests share this context one at a time and
 * begin with Travel, so each gets a fresh game before driving mode logic directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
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
        /// <summary>
        /// Matches members of any visibility, instance or static, for the reflection calls below.
        /// </summary>
        private static readonly BindingFlags ANY = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Restored in Dispose before the temp directory is deleted.
        /// </summary>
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
            // Content is linked rather than copied, and the temp directory then becomes the
            // working directory, so relative paths resolve inside it.
            System.IO.Directory.CreateSymbolicLink(Path.Combine(Directory, "Content"), Path.Combine(AppContext.BaseDirectory, "Content"));
            System.IO.Directory.SetCurrentDirectory(Directory);

            SharedCore.SetupConfig();
            Port = NetTests.FreePort();
            // The config's port is replaced with a free one before the server starts, so runs do
            // not collide on a fixed port.
            typeof(GameConfig).GetProperty(nameof(GameConfig.ServerPort)).SetValue(SharedCore.Config, Port);

            // The object is allocated without running its constructor. The two statics and
            // StartServer then give it what the tests use, and Tick is kept for Step.
            ServerCore core = (ServerCore)RuntimeHelpers.GetUninitializedObject(typeof(ServerCore));
            typeof(ServerCore).GetProperty(nameof(ServerCore.Instance)).SetValue(null, core);
            typeof(ServerCore).GetProperty(nameof(ServerCore.ServerLog)).SetValue(null, Log.Default);
            typeof(ServerCore).GetMethod("StartServer", ANY).Invoke(core, null);
            _Tick = typeof(ServerCore).GetMethod("Tick", ANY);

            // The master: accepts the game server, answers each forwarded player (hash, name) with
            // hash, approved, guest.
            ushort masterPort = NetTests.FreePort();
            _Master = new NetServer(new NetPeerConfiguration());
            _Master.Start(masterPort);
            NetBuffer register = new NetBuffer();
            // Registration payload: the client type byte, then the game server's own port.
            register.AppendByte((byte)EMasterClientType.GameServer);
            register.AppendUInt16(Port);
            SharedCore.MasterClient.Connect("localhost", masterPort, register);
            // Pump also ticks the master, so the connection handshake completes inside the loop.
            Pump(() => SharedCore.MasterClient.IsConnected);

            WriteSmallMap();
        }

        /// <summary>
        /// An empty 16 x 16 x 16 map in Maps/, as Map writes it (the default new map is 1024 wide).
        /// </summary>
        private static void WriteSmallMap()
        {
            Map map = new Map();
            // The map's private fields are set directly; 16 × 16 × 16 keeps the file and its
            // loading small.
            typeof(Map).GetField("_BlockSize", ANY).SetValue(map, 57u);
            typeof(Map).GetField("_Size", ANY).SetValue(map, new BlockPosition(16, 16, 16));
            MethodInfo create = typeof(Map).GetMethod("CreateStreamFor", ANY);
            // Empty lists of block types, block data and blocks give a map with no blocks placed.
            using (var stream = (MemoryStream)create.Invoke(null, new object[] { map, new List<MapBlockType>(), new List<MapBlockData>(), new List<MapBlock>() }))
            {
                System.IO.Directory.CreateDirectory(SharedCore.Config.MapDirectory);
                // MapDirectory is joined without a separator, so it is expected to end with one.
                File.WriteAllBytes(SharedCore.Config.MapDirectory + MAP + ".map", stream.ToArray());
            }
        }

        /// <summary>
        /// One server tick as the server loop runs it, then the master and the clients.
        /// </summary>
        public void Step(float InDeltaTime = 0.02f)
        {
            // Runs the server first, then the master, then the clients, each with the same delta
            // in seconds; 0.02 is one step at 50 Hz.
            _Tick.Invoke(ServerCore.Instance, new object[] { InDeltaTime });
            _Master.Tick(InDeltaTime);
            NetMessage message;
            while ((message = _Master.ReadMessage()) != null)
            {
                if (message.Type == ENetMessageType.Approval)
                {
                    // Any connection request to the master is accepted without checks.
                    message.Sender.Accept();
                }
                else if (message.Type == ENetMessageType.Data)
                {
                    // A forwarded player arrives as the session hash of HASH_SIZE bytes followed
                    // by the name. The reply echoes the hash, then sends approved = true and the
                    // guest flag looked up in _Guests.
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
                // Client messages are read and dropped so their queues do not grow.
                while (client.ReadMessage() != null)
                {
                }
            }
        }

        /// <summary>
        /// Pump asserts when the time runs out, after 5 seconds by default, so a condition that
        /// never holds fails the test instead of returning.
        /// </summary>
        public void Pump(Func<bool> InDone, int InTimeoutMs = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!InDone())
            {
                Assert.True(watch.ElapsedMilliseconds < InTimeoutMs, "timed out");
                Step();
                // The 2 ms sleep gives the loopback sockets time between steps.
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
                // Added before connecting, so the master's reply for this name already carries
                // guest = true.
                _Guests.Add(InName);
            }
            var client = new NetClient(new NetPeerConfiguration());
            NetBuffer request = new NetBuffer();
            request.AppendString(SharedCore.VERSION);
            byte[] hash = new byte[SharedCore.HASH_SIZE];
            // The hash comes from a Random seeded with the name's hash code, so the same name
            // gives the same bytes within one process run; .NET string hash codes differ between
            // runs.
            new Random(InName.GetHashCode()).NextBytes(hash);
            request.AppendBytes(hash);
            request.AppendString(InName);
            request.AppendBoolean(InSpectate);
            client.Connect("localhost", Port, request);
            _Clients.Add(client);
            // Guests are expected under their name with a leading "@", so "Visitor" becomes
            // "@Visitor".
            string expected = InIsGuest ? "@" + InName : InName;
            // PlayerState can still be null on a player who is joining, hence the null-conditional
            // read.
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
            // Waits until the server has removed every player, so the travel starts from an empty
            // game.
            Pump(() => SharedCore.Players.Count == 0);
            _Clients.Clear();
            // Travel must return true; a rejected travel text fails the test here.
            Assert.True(ServerCore.Game.Travel(InTravelText));
        }

        public void Dispose()
        {
            foreach (NetClient client in _Clients)
            {
                client.Disconnect();
            }
            // Twenty steps let the disconnects reach the server before it stops.
            for (int i = 0; i < 20; i++)
            {
                Step();
            }
            ServerCore.Server?.Stop();
            ((dalbeVia.Net.Transfer.TransferHelper)typeof(ServerCore).GetField("_TransferHelper", ANY).GetValue(ServerCore.Instance)).StopListen();
            SharedCore.MasterClient?.Disconnect();
            _Master.Dispose();
            // Restored first so that the temp directory is not the working directory when it is
            // deleted; an IOException from the delete is ignored.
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

    /// <summary>
    /// One GameServerContext serves every test in the collection. The tests run one at a time
    /// because they share the server, its game and the static SharedCore state.
    /// </summary>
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

        /// <summary>
        /// Readies every given player (F5 runs ToggleReady, whose SetReady lands on the server) and
        /// ticks whole seconds until the end-warmup countdown has started the match.
        /// </summary>
        private List<int> ReadyUpAndStart(params Player[] InPlayers)
        {
            // The cast requires the current game to derive from WarmupGame.
            WarmupGameState state = ((WarmupGame)ServerCore.Game).WarmupState;
            foreach (Player player in InPlayers)
            {
                ((WarmupPlayerState)player.PlayerState).SetReady(true);
            }
            // Once every player is ready, warmup must be over at once, before any tick, and the
            // countdown then runs.
            Assert.False(state.IsWarmup);
            var counts = new List<int> { state.EndWarmupCounter };
            // Takes at most 8 one-second steps and stops once the counter reaches 0; starting from
            // 5 this records 5, 4, 3, 2, 1, 0.
            for (int i = 0; i < 8 && state.EndWarmupCounter > 0; i++)
            {
                _Server.Step(1.0f);
                counts.Add(state.EndWarmupCounter);
            }
            return counts;
        }

        private static T MakeBlock<T>(string InIdentifier, ushort InX) where T : Block
        {
            CubyWorld world = SharedCore.World;
            // Blocks are placed at (InX, 1, 2), so different X values give separate blocks along
            // one row.
            return (T)world.CreateBlock(InIdentifier, world.GetPositionIndex(InX, 1, 2));
        }

        private static Flag MakeFlag(byte InTeamIndex, ushort InX)
        {
            Flag flag = MakeBlock<Flag>(BlockIds.Flag, InX);
            flag.TeamIndex = InTeamIndex;
            // Setup runs after TeamIndex is set, so it sees the final team.
            flag.Setup();
            return flag;
        }

        private static FlagActor GroundFlag(Flag InHome)
        {
            // Null while the flag is carried; SingleOrDefault throws if two live actors belong to
            // the same home flag.
            return SharedCore.Actors.OfType<FlagActor>().SingleOrDefault(X => !X.IsDisposed && ((FlagComponent)X.RootComponent).OwnerBlock == InHome);
        }

        [Fact]
        public void AdminChangeGameSwitchesTheModeOnTheSameMapAndKeepsTheMutators()
        {
            // Starts in time trials with instagib, so the later change of game can be checked for
            // keeping the mutator.
            _Server.Travel($"Game=Cuby.TimeTrialsGame?Map={GameServerContext.MAP}?Mutators=Cuby.MutInstagib");
            Player alice = _Server.Join("Alice");
            alice.PlayerState.SetAdmin(true);
            GameMode before = ServerCore.Game;

            // An unknown game type leaves the running game alone.
            alice.ServerExecute("ChangeGame Cuby.NoSuchGame");
            Assert.Same(before, ServerCore.Game);

            alice.ServerExecute("ChangeGame Cuby.CatchGame");
            // Every actor of the old game goes, players too, whose clients are sent off to join
            // again.
            Assert.True(alice.IsDisposed);
            Assert.NotEqual(ENetStatus.Connected, alice.NetOwner.Status);
            Assert.IsType<CatchGame>(ServerCore.Game);
            Assert.IsType<CatchGameState>(ServerCore.Game.State);
            Assert.IsType<CatchWorld>(SharedCore.World);
            // The map stays the one Travel loaded, and exactly one mutator, instagib, carries
            // over.
            Assert.Equal(GameServerContext.MAP, SharedCore.World.Name);
            Assert.IsType<MutInstagib>(Assert.Single(ServerCore.Game.MutatorList));
        }

        [Fact]
        public void SpectatorWatchesThePlayerPickedInSpectatorFormAndSwitchesToTheNextPick()
        {
            _Server.Travel($"Game=Cuby.CreativeGame?Map={GameServerContext.MAP}");
            Player alice = _Server.Join("Alice");
            Player bob = _Server.Join("Bob");
            Player watcher = _Server.Join("Watcher", InSpectate: true);
            // A spectating join gets a HumanPawn holding a SpectatorWeapon, which the casts
            // require.
            var weapon = (SpectatorWeapon)((HumanPawn)watcher.Pawn).Weapon;

            // What the form's player box sends lands here on the server.
            weapon.ServerSpectatePlayer(bob.PlayerState);
            // ViewTarget follows each pick to that player's current pawn.
            Assert.Same(bob.Pawn, watcher.ViewTarget);
            weapon.ServerSpectatePlayer(alice.PlayerState);
            Assert.Same(alice.Pawn, watcher.ViewTarget);
        }

        [Fact]
        public void WarmupEndsWhenAllPlayersAreReadyAndCountsDownToTheMatch()
        {
            _Server.Travel($"Game=Cuby.CTF_Game?Map={GameServerContext.MAP}");
            CTF_Game game = Assert.IsType<CTF_Game>(ServerCore.Game);
            Player alice = _Server.Join("Alice");
            Player bob = _Server.Join("Bob");
            _Server.Join("Watcher", InSpectate: true);
            Assert.True(game.WarmupState.IsWarmup);
            Assert.Equal(2, game.NumPlayers);

            // A kill during warmup scores nothing.
            bob.Pawn.Die<LavaDamage>(alice);
            Assert.Equal(0, alice.PlayerState.Score);
            // During warmup the killed player has a pawn again straight away.
            Assert.NotNull(bob.Pawn);

            var aliceState = (WarmupPlayerState)alice.PlayerState;
            aliceState.SetReady(true);
            Assert.True(aliceState.IsReady);
            // Bob is not ready yet; the spectator is not counted.
            Assert.True(game.WarmupState.IsWarmup);

            List<int> counts = ReadyUpAndStart(bob);
            // Six values: the counter before ticking, then after each of five one-second steps.
            Assert.Equal(new[] { 5, 4, 3, 2, 1, 0 }, counts);
            Assert.True(game.GameStarted);
            // A started match runs for 600 seconds.
            Assert.Equal(600, game.State.RemainingSeconds);
            Assert.NotNull(alice.Pawn);
            Assert.NotNull(bob.Pawn);
        }

        [Fact]
        public void CtfTeamsAndTheFlagTakenDroppedReturnedScoredAndReset()
        {
            _Server.Travel($"Game=Cuby.CTF_Game?Map={GameServerContext.MAP}");
            CTF_Game game = Assert.IsType<CTF_Game>(ServerCore.Game);
            Player alice = _Server.Join("Alice");
            Player bob = _Server.Join("Bob");

            // Two teams, red 0 and blue 1; players start red and change team through the game.
            Assert.Equal(2, game.State.TeamList.Count);
            var red = (CTF_Team)game.State.TeamList[0];
            var blue = (CTF_Team)game.State.TeamList[1];
            Assert.Equal(("Red", "FlagRed", "Blue", "FlagBlue"), (red.Name, red.FlagMeshName, blue.Name, blue.FlagMeshName));
            Assert.Equal(0, bob.PlayerState.TeamIndex);
            CubyWorld world = SharedCore.World;
            // A player start for team 1 is added at (12, 3, 12), so a blue spawn exists for the
            // team switch below.
            uint blueStartIndex = world.GetPositionIndex(12, 3, 12);
            Assert.True(world.InsertBlock(blueStartIndex, world.BlockTypeDict[BlockIds.PlayerStart].Id));
            Assert.True(world.FindBlock(blueStartIndex, out Block blueStart));
            ((PlayerStart)blueStart).TeamIndex = 1;
            Pawn redPawn = bob.Pawn;
            game.TryChangeTeam(bob, 1);
            // Index 2 names no team, so this second call is expected to change nothing and leave
            // the player on team 1.
            game.TryChangeTeam(bob, 2);
            Assert.Equal(1, bob.PlayerState.TeamIndex);
            Assert.Equal(0, alice.PlayerState.TeamIndex);
            // The change kills the pawn; the new one stands on the blue team's start.
            Assert.True(redPawn.IsDisposed);
            Assert.Equal(((PlayerStart)blueStart).GetStartPosition(world), bob.Pawn.Position);

            ReadyUpAndStart(alice, bob);
            Assert.True(game.GameStarted);
            // The red flag is at x 3 and the blue one at x 12, both in the row at y 1, z 2.
            Flag redFlag = MakeFlag(0, 3);
            Flag blueFlag = MakeFlag(1, 12);
            Assert.True(redFlag.HasFlag);
            Assert.NotNull(GroundFlag(redFlag));

            // Bob takes the red flag...
            redFlag.Touch(bob.Pawn, false);
            // UnTouch ends the contact before the next interaction with the flag block.
            redFlag.UnTouch(bob.Pawn, false);
            Assert.False(redFlag.HasFlag);
            Assert.True(red.IsFlagTaken);
            Assert.Null(GroundFlag(redFlag));
            Assert.Single(bob.Pawn.Components.OfType<FlagComponent>());
            // Taking the flag is worth 3 points.
            Assert.Equal(3, bob.PlayerState.Score);

            // ...dies and drops it where he stood; Alice returns it.
            Vector3 dropAt = bob.Pawn.Position;
            bob.Pawn.Die<LavaDamage>();
            FlagActor dropped = GroundFlag(redFlag);
            Assert.NotNull(dropped);
            // The flag is dropped exactly at the pawn's last position.
            Assert.Equal(dropAt, dropped.Position);
            Assert.True(red.IsFlagTaken);
            dropped.Touch(alice.Pawn);
            Assert.True(dropped.IsDisposed);
            Assert.True(redFlag.HasFlag);
            Assert.False(red.IsFlagTaken);
            // Returning the flag is worth 5 points.
            Assert.Equal(5, alice.PlayerState.Score);

            // Bob takes it again and brings it to his own flag: blue scores.
            redFlag.Touch(bob.Pawn, false);
            redFlag.UnTouch(bob.Pawn, false);
            blueFlag.Touch(bob.Pawn, false);
            Assert.Equal(1, blue.Score);
            Assert.Equal(0, red.Score);
            // Two takes at 3 each plus 25 for the capture give 31; the return points went to the
            // other player.
            Assert.Equal(3 + 3 + 25, bob.PlayerState.Score);
            Assert.Empty(bob.Pawn.Components.OfType<FlagComponent>());
            Assert.True(redFlag.HasFlag);
            Assert.False(red.IsFlagTaken);
            blueFlag.UnTouch(bob.Pawn, false);

            // A dropped flag nobody touches goes home after FlagResetSeconds.
            redFlag.Touch(bob.Pawn, false);
            redFlag.UnTouch(bob.Pawn, false);
            bob.Pawn.Die<LavaDamage>();
            dropped = GroundFlag(redFlag);
            // With FlagResetSeconds at N, N - 1 one-second steps leave the flag lying, and N + 1
            // steps in all must have sent it home; 30 would give 29 and then 31.
            for (int i = 0; i < game.FlagResetSeconds - 1; i++)
            {
                _Server.Step(1.0f);
            }
            Assert.False(dropped.IsDisposed);
            _Server.Step(1.0f);
            _Server.Step(1.0f);
            Assert.True(dropped.IsDisposed);
            Assert.True(redFlag.HasFlag);
            Assert.False(red.IsFlagTaken);
        }

        [Fact]
        public void CatchHasOneCatcherPerRoundWhoScoresByCatching()
        {
            _Server.Travel($"Game=Cuby.CatchGame?Map={GameServerContext.MAP}");
            CatchGame game = Assert.IsType<CatchGame>(ServerCore.Game);
            Player alice = _Server.Join("Alice");
            Player bob = _Server.Join("Bob");
            ReadyUpAndStart(alice, bob);

            Player[] players = { alice, bob };
            // Exactly one of the two players is catcher after the start.
            Player catcher = Assert.Single(players, X => ((CatchPlayerState)X.PlayerState).IsCatcher);
            Player runner = players.Single(X => X != catcher);
            Assert.IsType<CatchPawn>(catcher.Pawn);
            Assert.IsType<RunnerPawn>(runner.Pawn);
            // A catch round runs for 180 seconds.
            Assert.Equal(180, game.State.RemainingSeconds);

            // Away from the start, where a caught runner comes back, the catcher's next tick
            // catches the runner he touches.
            Pawn caught = runner.Pawn;
            // 8.5 blocks in x and y and 3.5 in z is the middle of block (8, 8, 3), scaled to world
            // units by BlockSize.
            Vector3 meet = new Vector3(8.5f, 8.5f, 3.5f) * SharedCore.World.BlockSize;
            catcher.Pawn.Teleport(meet, Quaternion.Identity);
            caught.Teleport(meet, Quaternion.Identity);
            _Server.Step();
            Assert.True(caught.IsDisposed);
            Assert.Equal(1, catcher.PlayerState.Score);
            Assert.Equal(-1, runner.PlayerState.Score);
            // The runner loses a point and gets a fresh RunnerPawn.
            Assert.IsType<RunnerPawn>(runner.Pawn);

            // The time is up: the other player catches next, each only once.
            game.OnTimeLimitReached();
            Assert.True(((CatchPlayerState)runner.PlayerState).IsCatcher);
            Assert.False(((CatchPlayerState)catcher.PlayerState).IsCatcher);
            Assert.IsType<CatchPawn>(runner.Pawn);
            Assert.IsType<RunnerPawn>(catcher.Pawn);

            // Nobody left to catch: the game ends and warmup starts again.
            game.OnTimeLimitReached();
            Assert.True(game.WarmupState.IsWarmup);
            Assert.All(players, X => Assert.False(((CatchPlayerState)X.PlayerState).IsCatcher));
        }

        [Fact]
        public void CourseTimerStartReadsBackTheVersionItWrites()
        {
            // Written from a block at x 3 and read back into a second block at x 4.
            var written = MakeBlock<CourseTimerStart>(BlockIds.CourseTimerStart, 3);
            written.CourseName = "Run";
            written.CourseVersion = 2;
            var mem = new MemoryStream();
            written.WriteData(new BinaryWriter(mem));

            var read = MakeBlock<CourseTimerStart>(BlockIds.CourseTimerStart, 4);
            read.ReadData(new BinaryReader(new MemoryStream(mem.ToArray())), 1);
            Assert.Equal("Run", read.CourseName);
            Assert.Equal(2u, read.CourseVersion);
        }

        [Fact]
        public void TimeTrialsTimesARunAndKeepsEachPlayersBestRecord()
        {
            _Server.Travel($"Game=Cuby.TimeTrialsGame?Map={GameServerContext.MAP}");
            TimeTrialsGame game = Assert.IsType<TimeTrialsGame>(ServerCore.Game);
            Player alice = _Server.Join("Alice");
            Player visitor = _Server.Join("Visitor", InIsGuest: true);
            var ps = (TimeTrialsPlayerState)alice.PlayerState;

            // Start at x 3, checkpoint at x 6 and stop at x 9, all for course "Run".
            var start = MakeBlock<CourseTimerStart>(BlockIds.CourseTimerStart, 3);
            start.CourseName = "Run";
            start.CourseVersion = 1;
            var checkpoint = MakeBlock<CourseCheckpoint>(BlockIds.CourseCheckpoint, 6);
            checkpoint.CourseName = "Run";
            checkpoint.Index = 1;
            var stop = MakeBlock<CourseTimerStop>(BlockIds.CourseTimerStop, 9);
            stop.CourseName = "Run";
            stop.CheckpointsNeeded = 1;

            // Leaving the start block starts the clock; the stop needs the checkpoint first.
            start.UnTouch(alice.Pawn, false);
            Assert.True(ps.IsRunning);
            Assert.Equal("Run", ps.CourseName);
            stop.Touch(alice.Pawn, false);
            // Touching the stop without the needed checkpoint leaves the run going.
            Assert.True(ps.IsRunning);
            checkpoint.Touch(alice.Pawn, false);
            Assert.Equal(1, ps.NumCheckpoints);
            // A grouped checkpoint of the same index counts as well; the taken one not twice.
            var sibling = MakeBlock<CourseCheckpoint>(BlockIds.CourseCheckpoint, 7);
            sibling.CourseName = "Run";
            sibling.Index = 1;
            sibling.Touch(alice.Pawn, false);
            checkpoint.Touch(alice.Pawn, false);
            // Two: the original checkpoint and its grouped sibling; the repeated touch added
            // nothing.
            Assert.Equal(2, ps.NumCheckpoints);

            // A fall after the checkpoint respawns at the course start chained to it.
            CubyWorld world = SharedCore.World;
            // The course start sits at (6, 3, 12), chained to checkpoint 1, which this run has
            // already passed.
            uint startIndex = world.GetPositionIndex(6, 3, 12);
            Assert.True(world.InsertBlock(startIndex, world.BlockTypeDict[BlockIds.CoursePlayerStart].Id));
            Assert.True(world.FindBlock(startIndex, out Block courseStart));
            ((CoursePlayerStart)courseStart).CourseName = "Run";
            ((CoursePlayerStart)courseStart).CheckpointIndex = 1;
            alice.Pawn.Die<LavaDamage>();
            Assert.Equal(((CoursePlayerStart)courseStart).GetStartPosition(world), alice.Pawn.Position);
            Assert.True(ps.IsRunning);
            // The 20 ms sleep guarantees a finish time of at least 20 ms, which is 200000 TimeSpan
            // ticks of 100 ns each.
            Thread.Sleep(20);
            stop.Touch(alice.Pawn, false);
            Assert.False(ps.IsRunning);
            Assert.True(ps.HasFinished);
            long time = ps.FinishTime;
            Assert.True(time >= TimeSpan.FromMilliseconds(20).Ticks);

            string dbPath = SharedCore.Config.DataDirectory + TimeTrialsGame.MapRecordsFileName;
            // Records are kept in a LiteDB file under the data directory, with one collection per
            // map name plus version.
            string collection = SharedCore.World.Name + SharedCore.World.Version;
            Func<TimeTrialsMapRecord[]> records = () =>
            {
                using (var db = new LiteDB.LiteDatabase(dbPath))
                {
                    return db.GetCollection<TimeTrialsMapRecord>(collection).FindAll().ToArray();
                }
            };
            TimeTrialsMapRecord first = Assert.Single(records());
            Assert.Equal(("Run", 1u, "Alice", time), (first.CourseName, first.CourseVersion, first.PlayerName, first.Time));

            // Slower keeps the record; equal keeps the time and renews the date; faster replaces.
            game.ProcessMapRecord(ps, "Run", 1, time + 1000);
            Assert.Equal(first.Date, Assert.Single(records()).Date);
            Assert.Equal(time, records()[0].Time);
            // The sleep makes the renewed date measurably later than the first one.
            Thread.Sleep(20);
            game.ProcessMapRecord(ps, "Run", 1, time);
            Assert.Equal(time, records()[0].Time);
            Assert.True(records()[0].Date > first.Date);
            game.ProcessMapRecord(ps, "Run", 1, time - 1);
            Assert.Equal(time - 1, Assert.Single(records()).Time);

            // A guest's finish is announced but never stored.
            game.ProcessMapRecord((TimeTrialsPlayerState)visitor.PlayerState, "Run", 1, 1);
            Assert.Single(records());

            // The scoreboard's "MapRecords" transfer: count, then the records, fastest first.
            var helper = new dalbeVia.Net.Transfer.TransferHelper();
            dalbeVia.Net.Transfer.TransferCompletedEventArgs done = null;
            helper.Completed += (InSender, InArgs) => done = InArgs;
            // Request fields: the transfer name, then the course name, then the course version.
            NetBuffer request = new NetBuffer();
            request.AppendString(TimeTrialsGame.MapRecordsTransferName);
            request.AppendString("Run");
            request.AppendUInt32(1);
            // Sent to the game server's port; Pump ticks the server until Completed fires.
            helper.DownloadDataAsync(request, new IPEndPoint(IPAddress.Loopback, _Server.Port));
            _Server.Pump(() => done != null);
            Assert.False(done.Cancelled);
            NetBuffer reply = new NetBuffer(done.Data);
            // One record, because the faster time replaced the old one and the guest's time was
            // never stored.
            Assert.Equal(1, reply.ReadInt32());
            TimeTrialsMapRecord sent = TimeTrialsMapRecord.FromBuffer(reply);
            Assert.Equal(("Alice", time - 1), (sent.PlayerName, sent.Time));

            // Unnamed start and stop blocks both take the map's name, so the stop ends the run.
            var visitorState = (TimeTrialsPlayerState)visitor.PlayerState;
            // The blocks at x 12 and x 15 carry no course name.
            MakeBlock<CourseTimerStart>(BlockIds.CourseTimerStart, 12).UnTouch(visitor.Pawn, false);
            Assert.Equal(SharedCore.World.Name, visitorState.CourseName);
            MakeBlock<CourseTimerStop>(BlockIds.CourseTimerStop, 15).Touch(visitor.Pawn, false);
            Assert.False(visitorState.IsRunning);

            // Turning spectator mid-run cancels the run: it stops, and nothing finishes or is stored.
            start.UnTouch(alice.Pawn, false);
            Assert.True(ps.IsRunning);
            game.TrySpectate(alice);
            Assert.True(ps.IsSpectator);
            Assert.False(ps.IsRunning);
            Assert.False(ps.HasFinished);
            Assert.Single(records());
        }

        [Fact]
        public void InstagibGivesEveryPawnAnInstaRifleWhoseHitKills()
        {
            _Server.Travel($"Game=Cuby.CTF_Game?Map={GameServerContext.MAP}?Mutators=Cuby.MutInstagib");
            Assert.IsType<MutInstagib>(Assert.Single(ServerCore.Game.MutatorList));
            Player alice = _Server.Join("Alice");
            Player bob = _Server.Join("Bob");
            Func<Pawn, InstaRifle> rifleOf = InPawn =>
            {
                // Items form a linked list through NextItem, starting at Inventory.
                for (Item item = InPawn.Inventory; item != null; item = item.NextItem)
                {
                    if (item is InstaRifle rifle)
                    {
                        return rifle;
                    }
                }
                return null;
            };
            Assert.NotNull(rifleOf(alice.Pawn));
            Assert.NotNull(rifleOf(bob.Pawn));

            // Alice fires her rifle at Bob, who stands four blocks ahead of her view.
            Action shoot = () =>
            {
                alice.Pawn.GetView(out Vector3 view, out Quaternion _);
                // Places the target 4 blocks along the shooter's forward direction from its view
                // point, with identity rotation.
                bob.Pawn.Teleport(view + alice.Pawn.RootComponent.Transform.Forward * 4 * SharedCore.World.BlockSize, Quaternion.Identity);
                // Fires the first fire mode directly, without any input.
                rifleOf(alice.Pawn).FireModes[0].Fire();
            };
            // Same team without friendly fire: the hit only pushes.
            Pawn victim = bob.Pawn;
            shoot();
            Assert.False(victim.IsDisposed);
            Assert.NotEqual(Vector3.Zero, victim.Velocity);

            // Another team: one hit kills, and the new pawn gets its rifle again.
            ServerCore.Game.TryChangeTeam(bob, 1);
            victim = bob.Pawn;
            shoot();
            Assert.True(victim.IsDisposed);
            Assert.NotSame(victim, bob.Pawn);
            Assert.NotNull(rifleOf(bob.Pawn));
        }
    }
}
