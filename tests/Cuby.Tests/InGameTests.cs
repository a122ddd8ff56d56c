using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cuby;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Net;
using Xunit;

namespace Cuby.Tests
{
	/// <summary>
	/// The smallest server context the in-game rules need: the game's config, a replication
	/// manager on an unstarted NetServer, a game mode that records kicks, and an 8x8x8 world.
	/// </summary>
	public class InGameTests
	{
		class TestGame : CreativeGame
		{
			public List<EDisconnectReason> Kicked = new List<EDisconnectReason>();
			public void SetNumPlayers(byte InCount) => NumPlayers = InCount;
			public override void DisconnectClient(NetConnection InConnection, EDisconnectReason InReason)
			{
				if(InReason == EDisconnectReason.Kicked)
					Kicked.Add(InReason);
			}
		}

		static TestGame Game;
		static readonly List<string> NetLogLines = new List<string>();
		const ushort SIZE = 8;

		static InGameTests()
		{
			SharedCore.SetupConfig();
			var server = new NetServer(NetPeerConfiguration.Default);
			server.NetLog = Log.Open("InGameTestsNet");
			server.NetLog.LogNotify += (S, A) => { lock(NetLogLines) NetLogLines.Add(A.Text); };
			typeof(ServerCore).GetProperty(nameof(ServerCore.Server)).SetValue(null, server);
			typeof(ServerCore).GetProperty(nameof(ServerCore.ServerLog)).SetValue(null, Log.Default);
			SharedCore.SetupNet();
			GameConsole.RegisterAssembly(typeof(ServerCore).Assembly);
			GameConsole.RegisterAssembly(typeof(InGameTests).Assembly);
			Game = new TestGame();
			typeof(GameMode).GetProperty(nameof(GameMode.AdminManager)).SetValue(Game, ObjectManager.CreateInstance<AdminManager>());
			typeof(ServerCore).GetProperty(nameof(ServerCore.Game)).SetValue(null, Game);
		}

		static MemoryStream SmallMapStream()
		{
			var mem = new MemoryStream();
			var writer = new BinaryWriter(mem);
			new MapHeaderChunk(1, CubyWorld.DEFAULT_BLOCK_SIZE, SIZE, SIZE, SIZE).WriteTo(writer);
			new MapTypesChunk(new List<MapBlockType>()).WriteTo(writer);
			new MapDataChunk(new List<MapBlockData>()).WriteTo(writer);
			new MapBlocksChunk(new List<MapBlock>()).WriteTo(writer);
			writer.Flush();
			mem.Position = 0;
			var packed = new MemoryStream();
			Zip.Compress(mem, packed, true);
			packed.Position = 0;
			return packed;
		}

		static CubyWorld NewWorld(string InName = "Test")
		{
			SharedCore.World?.Dispose();
			Game.LoadMap(InName, string.Empty, SmallMapStream());
			Assert.True(SharedCore.World.IsLoaded);
			return SharedCore.World;
		}

		static NetBuffer Range(CubyWorld InWorld, int X0, int Y0, int Z0, int X1, int Y1, int Z1)
		{
			var buffer = new NetBuffer();
			buffer.AppendByte((byte)EBuildSelectionType.RangeList);
			buffer.AppendUInt32(InWorld.GetPositionIndex((ushort)X0, (ushort)Y0, (ushort)Z0));
			buffer.AppendUInt32(InWorld.GetPositionIndex((ushort)X1, (ushort)Y1, (ushort)Z1));
			return buffer;
		}

		static int CountBlocks(CubyWorld InWorld, ushort InTypeId, int X0, int Y0, int Z0, int X1, int Y1, int Z1)
		{
			int count = 0;
			for(int x = X0; x <= X1; x++)
				for(int y = Y0; y <= Y1; y++)
					for(int z = Z0; z <= Z1; z++)
						if(InWorld.FindBlock(InWorld.GetPositionIndex((ushort)x, (ushort)y, (ushort)z), out Block block) && block.TypeId == InTypeId)
							count++;
			return count;
		}

		static List<CreativePlayer> SpawnPlayers(int InCount)
		{
			foreach(var old in SharedCore.Players.ToList())
				old.Dispose();
			Game.Kicked.Clear();
			var players = new List<CreativePlayer>();
			for(int i = 0; i < InCount; i++)
			{
				var player = SharedCore.RepManager.Spawn<CreativePlayer>(null, null);
				player.SpawnPlayerState("P" + i, false, false);
				players.Add(player);
			}
			Game.SetNumPlayers((byte)InCount);
			return players;
		}

		[Fact]
		public void BuildTasksFillHollowReplaceDestroyOverARange()
		{
			var world = NewWorld();
			ushort stone = world.BlockTypeDict[BlockIds.Stone].Id, wood = world.BlockTypeDict[BlockIds.Wood].Id;

			// Hollow (clear of the PlayerStart the server puts at 4,2,4): only the 98 border cells of the 5x5x5 box.
			SharedCore.RepManager.Spawn<BuildTask_CreateHollow>(null, null, Range(world, 1, 3, 1, 5, 7, 5), stone);
			Assert.Equal(125 - 27, CountBlocks(world, stone, 1, 3, 1, 5, 7, 5));
			Assert.False(world.IsPositionUsed(world.GetPositionIndex(3, 5, 3)));

			// Fill the same box: the 27 inner cells are added, the used cells stay.
			SharedCore.RepManager.Spawn<BuildTask_Create>(null, null, Range(world, 1, 3, 1, 5, 7, 5), stone);
			Assert.Equal(125, CountBlocks(world, stone, 1, 3, 1, 5, 7, 5));

			// Replace a 2x2x2 corner with wood, then destroy a 3x1x1 row through it.
			SharedCore.RepManager.Spawn<BuildTask_Replace>(null, null, Range(world, 1, 3, 1, 2, 4, 2), wood);
			Assert.Equal(8, CountBlocks(world, wood, 1, 3, 1, 5, 7, 5));
			SharedCore.RepManager.Spawn<BuildTask_Destroy>(null, null, Range(world, 1, 3, 1, 3, 3, 1), (ushort)0);
			Assert.Equal(6, CountBlocks(world, wood, 1, 3, 1, 5, 7, 5));
			Assert.Equal(125 - 8 - 1, CountBlocks(world, stone, 1, 3, 1, 5, 7, 5));

			// Edit writes the form's data into every selected data block of the chosen type.
			ushort teleporter = world.BlockTypeDict[BlockIds.Teleporter].Id;
			uint at = world.GetPositionIndex(6, 1, 6);
			Assert.True(world.InsertBlock(at, teleporter));
			var data = new Teleporter(0, teleporter) { Address = "Home", Target = "Away" };
			var mem = new MemoryStream();
			data.WriteData(new BinaryWriter(mem));
			var list = new NetBuffer();
			list.AppendByte((byte)EBuildSelectionType.List);
			list.AppendUInt32(at);
			SharedCore.RepManager.Spawn<BuildTask_Edit>(null, null, list, teleporter, new NetBuffer(mem.ToArray()));
			Assert.True(world.FindBlock(at, out Block edited));
			Assert.Equal("Away", ((Teleporter)edited).Target);

			// The generated floor is Permanent: destroying over it leaves it whole.
			SharedCore.RepManager.Spawn<BuildTask_Destroy>(null, null, Range(world, 0, 0, 0, SIZE - 1, 0, SIZE - 1), (ushort)0);
			Assert.Equal(SIZE * SIZE, CountBlocks(world, world.BlockTypeDict[BlockIds.Border].Id, 0, 0, 0, SIZE - 1, 0, SIZE - 1));
		}

		[Fact]
		public void TraceLeavingThroughTheWorldSideHitsNoBlock()
		{
			var world = NewWorld();
			// One step past the last X cell of row Z=1 is, by index, the first cell of row Z=2.
			Assert.True(world.InsertBlock(world.GetPositionIndex(0, 5, 2), world.BlockTypeDict[BlockIds.Stone].Id));
			float size = world.BlockSize;
			var start = new System.Numerics.Vector3((world.Size[0] - 1.5f) * size, 5.5f * size, 1.5f * size);
			var end = start + new System.Numerics.Vector3(3 * size, 0, 0);

			Assert.Null(Actor.Trace(ref start, ref end, ETraceFlags.OnlyWorld));
		}

		[Fact]
		public void KickVoteNeedsAStrictMajority()
		{
			var players = SpawnPlayers(4);

			players[0].ServerKickVote(players[3].PlayerState);
			players[1].ServerKickVote(players[3].PlayerState);
			Assert.Empty(Game.Kicked);
			// Voting again withdraws the vote.
			players[1].ServerKickVote(players[3].PlayerState);
			players[2].ServerKickVote(players[3].PlayerState);
			Assert.Empty(Game.Kicked);
			players[1].ServerKickVote(players[3].PlayerState);
			Assert.Single(Game.Kicked);
		}

		[Fact]
		public void MapVoteMajorityLoadsTheVotedMap()
		{
			Directory.CreateDirectory(SharedCore.Config.MapDirectory);
			SharedCore.MapList = new[] { "VoteA", "VoteB" }.Select(X =>
			{
				var file = SharedCore.Config.MapDirectory + X + CubyWorld.FILE_EXTENSION;
				File.WriteAllBytes(file, SmallMapStream().ToArray());
				return file;
			}).ToArray();
			NewWorld("Start");
			var players = SpawnPlayers(3);
			Game.MapVoteTime = 0;

			players[0].ServerMapVote(0, 1);
			Assert.Equal("Start", SharedCore.World.Name);
			players[1].ServerMapVote(0, 0);
			players[2].ServerMapVote(0, 0);
			// Everyone voted: the map with two votes wins over the one with one, every time.
			Assert.Equal("VoteA", SharedCore.World.Name);

			// A player leaving checks the votes again (ServerCore): the spent votes load nothing.
			var voted = SharedCore.World;
			players[2].Dispose();
			Game.SetNumPlayers(2);
			Game.CheckMapVotes();
			Assert.Same(voted, SharedCore.World);
			// A later vote still works. The countdown that the second vote started ended with the
			// vote, so a minority vote loads nothing when its time would have run out.
			players[0].ServerMapVote(0, 1);
			Game.Tick(1);
			Assert.Same(voted, SharedCore.World);
			players[1].ServerMapVote(0, 1);
			Assert.Equal("VoteB", SharedCore.World.Name);
		}

		[Fact]
		public void ChatRelayDropsASecondSayWithinTheInterval()
		{
			var players = SpawnPlayers(2);
			// Receivers that cannot replicate log each relayed ClientChatEncrypted call.
			players.ForEach(X => X.Replicates = false);
			Func<int> relays = () => { lock(NetLogLines) return NetLogLines.Count(X => X.Contains(nameof(Player.ClientChatEncrypted))); };
			int before = relays();

			players[0].ServerSay("hello");
			players[0].ServerSay("again");
			Assert.Equal(before + 2, relays());
			players[1].ServerSay("other");
			Assert.Equal(before + 4, relays());
		}

		[Fact]
		public void AdminSaveMapWritesAMapTheServerLoads()
		{
			var world = NewWorld("AdminSaved");
			var file = SharedCore.Config.MapDirectory + "AdminSaved" + CubyWorld.FILE_EXTENSION;
			File.Delete(file);
			ushort brick = world.BlockTypeDict[BlockIds.Brick].Id;
			uint index = world.GetPositionIndex(1, 5, 1);
			Assert.True(world.InsertBlock(index, brick));
			var player = SpawnPlayers(1)[0];

			// Commands from a player who is not logged in as admin are dropped.
			player.ServerExecute("SaveMap");
			player.ServerAdminLogin("Admin", "wrong");
			player.ServerExecute("SaveMap");
			// SaveAsync marks the world saving before its first await.
			Assert.False(world.IsSaving || File.Exists(file));

			player.ServerAdminLogin("Admin", "Admin");
			Assert.True(player.PlayerState.IsAdmin);
			player.ServerExecute("SaveMap");
			for(int i = 0; i < 100 && (world.IsBusy || !File.Exists(file)); i++)
				System.Threading.Thread.Sleep(50);

			Game.LoadMap(file);
			Assert.Equal("AdminSaved", SharedCore.World.Name);
			Assert.True(SharedCore.World.FindBlock(index, out Block block));
			Assert.Equal(brick, block.TypeId);
		}

		[Fact]
		public void SettingWrittenByApplyIsReadBack()
		{
			var member = typeof(GameConfig).GetProperty(nameof(GameConfig.TimeStampFormat));
			var entry = new ConfigEntry(member, member.GetCustomAttribute<SettingAttribute>(), SharedCore.Config);
			var old = SharedCore.Config.TimeStampFormat;
			try
			{
				// The two steps of SettingsForm's Apply.
				entry.SetConfigValue("[{0:mm}]");
				SharedCore.ConfigManager.WriteObject(SharedCore.Config);
				entry.SetConfigValue("changed");

				new XmlConfigManager<ConfigVariable>(SharedCore.CONFIGS_PATH).ReadObject(typeof(GameConfig), SharedCore.Config);
				Assert.Equal("[{0:mm}]", SharedCore.Config.TimeStampFormat);
			}
			finally
			{
				entry.SetConfigValue(old);
				SharedCore.ConfigManager.WriteObject(SharedCore.Config);
			}
		}
	}
}
