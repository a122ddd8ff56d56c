using System;
using System.Collections.Generic;
using System.IO;
using dalbeVia.Core;
using dalbeVia.Net;
using Xunit;

namespace Cuby.Tests
{
	/// <summary>
	/// The dedicated server's state as ServerCore.StartServer leaves it, without a socket: a
	/// server peer (not started) that SharedCore.SetupNet makes the replication manager from.
	/// </summary>
	public static class GameServer
	{
		private static readonly object _Lock = new object();

		public static void Setup()
		{
			lock (_Lock)
			{
				if (SharedCore.RepManager != null)
					return;
				typeof(ServerCore).GetProperty(nameof(ServerCore.Server)).SetValue(null, new NetServer(NetPeerConfiguration.Default));
				SharedCore.SetupNet();
			}
		}

		/// <summary>
		/// Spawns a world as GameMode.LoadMap does and loads the compressed map into it.
		/// </summary>
		public static CubyWorld LoadWorld(byte[] InMap)
		{
			Setup();
			var World = SharedCore.RepManager.Spawn(typeof(CreativeWorld), null, null, "Test", string.Empty) as CubyWorld;
			SharedCore.World = World;
			World.Load(new MemoryStream(InMap), new CubyWorldLoadOptions { IsEncrypted = true });
			return World;
		}

		public static byte[] Write(params MapChunk[] InChunks)
		{
			using var Stream = new MemoryStream();
			using (var Writer = new BinaryWriter(Stream, System.Text.Encoding.UTF8, true))
				foreach (MapChunk Chunk in InChunks)
					Chunk.WriteTo(Writer);
			return Stream.ToArray();
		}

		/// <summary>
		/// An empty map of 8 x 8 x 8 blocks, compressed as a .map file is.
		/// </summary>
		public static byte[] EmptyMap()
		{
			byte[] Chunks = Write(new MapHeaderChunk(1, 57, 8, 8, 8), new MapTypesChunk(new List<MapBlockType>()),
				new MapDataChunk(new List<MapBlockData>()), new MapBlocksChunk(new List<MapBlock>()));
			using var Compressed = new MemoryStream();
			Zip.Compress(new MemoryStream(Chunks), Compressed, true);
			return Compressed.ToArray();
		}
	}

	/// <summary>
	/// A game with one console command of its own, for GameConsole to find on the server.
	/// </summary>
	public sealed class ConsoleGame : CreativeGame
	{
		public int Count;
		public float Scale;
		public string Text;

		[ExecMethod]
		public bool Tune(int InCount, float InScale, string InText)
		{
			Count = InCount;
			Scale = InScale;
			Text = InText;
			return true;
		}
	}

	public class GameTests
	{
		[Fact]
		public async System.Threading.Tasks.Task BlocksPlacedInAWorldAreLoadedFromTheMapItSaves()
		{
			CubyWorld World = GameServer.LoadWorld(GameServer.EmptyMap());
			ushort Stone = World.BlockTypeDict[BlockIds.Stone].Id, Pad = World.BlockTypeDict[BlockIds.JumpPad].Id;
			uint StoneIndex = World.GetPositionIndex(1, 3, 2), PadIndex = World.GetPositionIndex(7, 1, 6);
			Assert.True(World.InsertBlock(StoneIndex, Stone));
			Assert.True(World.InsertBlock(PadIndex, Pad));
			World.FindBlock(PadIndex, out Block Placed);
			((JumpPad)Placed).BoostX = 7;
			byte[] Saved = await World.GetBytesAsync();
			World.Dispose();

			CubyWorld Loaded = GameServer.LoadWorld(Saved);
			Assert.Equal(new ushort[] { 8, 8, 8 }, Loaded.Size);
			Assert.True(Loaded.FindBlock(StoneIndex, out Block LoadedStone));
			Assert.Equal(Stone, LoadedStone.TypeId);
			Assert.True(Loaded.FindBlock(PadIndex, out Block LoadedPad));
			Assert.Equal(7, Assert.IsType<JumpPad>(LoadedPad).BoostX);
			// The floor is made again on load; the server adds a player start to a map without one.
			Assert.True(Loaded.FindBlock(Loaded.GetPositionIndex(3, 0, 5), out Block Floor));
			Assert.Equal(BlockIds.Border, Loaded.BlockTypeList[Floor.TypeId].Identifier);
			Assert.True(Loaded.FindBlock(Loaded.GetPositionIndex(4, 2, 4), out Block Start));
			Assert.IsType<PlayerStart>(Start);
			Loaded.Dispose();
		}

		[Fact]
		public void BlockFaceTangentsPointWhereTheTextureUGrows()
		{
			var Vertices = new dalbeVia.Graphics.VertexPos3Nor3Tan3Tex2[24];
			Block.CreateLocalModelPart(Vertices, new List<uint>(), false);
			// On every face corner 1 has U = 0 and corner 0 has U = 1, at the same V.
			for (int Face = 0; Face < 6; Face++)
				Assert.Equal(Vertices[Face * 4].Position - Vertices[Face * 4 + 1].Position, Vertices[Face * 4].Tangent);
		}

		[Fact]
		public void MapImporterSkipsAnUnknownChunkAndRefusesABadHeaderOrLength()
		{
			var Types = new List<MapBlockType> { new MapBlockType { Identifier = BlockIds.Stone, Revision = 1 } };
			var Blocks = new List<MapBlock> { new MapBlock { TypeIndex = 0, Position = 99 } };
			byte[] Chunks = GameServer.Write(new MapHeaderChunk(1, 57, 8, 8, 8), new MapTypesChunk(Types),
				new MapDataChunk(new List<MapBlockData>()), new MapBlocksChunk(Blocks));
			byte[] Unknown = { 3, 0, 0, 0, (byte)'X', (byte)'T', (byte)'R', (byte)'A', 1, 2, 3 };

			Map Map = MapImporterFactory.Create().Load(new MemoryStream([.. Chunks, .. Unknown]));
			Assert.Equal(8, Map.HeaderChunk.SizeZ);
			Assert.Equal(BlockIds.Stone, Map.TypesChunk.TypeList[0].Identifier);
			Assert.Equal(99u, Assert.Single(Map.BlocksChunk.BlockList).Position);
			Assert.Equal("XTRA", Map.Chunks[4].Identifier);

			// Header payload: revision, block size, then the sizes X, Y, Z, each 1 to 1024.
			foreach (ushort Size in new ushort[] { 0, 1025 })
			{
				byte[] Header = [14, 0, 0, 0, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 1, 0, 0, 0, 57, 0, 0, 0, 8, 0, (byte)Size, (byte)(Size >> 8), 8, 0];
				Assert.Throws<ArgumentOutOfRangeException>(() => MapImporterFactory.Create().Load(new MemoryStream(Header)));
			}
			Chunks[0] = 15;
			Assert.Throws<MapBadFormatException>(() => MapImporterFactory.Create().Load(new MemoryStream(Chunks[..22])));
		}

		[Fact]
		public void KeyValuesFileReadsAMatFileWithRepeatedKeysAndRefusesALineWithoutColon()
		{
			string FileName = Path.GetTempFileName();
			try
			{
				File.WriteAllText(FileName, "BASECOLOR: Stone.png\nstep : Step1.ogg\n\nSTEP:Step2.ogg\nFriction: 2.5\n");
				Dictionary<string, List<string>> Pairs = KeyValuesFile.Parse(FileName).Pairs;
				Assert.Equal(new[] { "Step1.ogg", "Step2.ogg" }, Pairs["STEP"]);
				Assert.Equal(new[] { "Stone.png" }, Pairs["BASECOLOR"]);
				Assert.Equal(new[] { "2.5" }, Pairs["FRICTION"]);

				// The server's material: friction read, the missing step sounds leave the default.
				CubyMaterial Material = CubyMaterial.FromMaterialFile(FileName, "Blocks/");
				Assert.Equal(2.5f, Material.Friction);
				Assert.Equal(new[] { "Content/Sounds/DefaultStep.ogg" }, Material.StepSoundNames);

				File.WriteAllText(FileName, "BASECOLOR: Stone.png\nUNLIT true\n");
				Assert.Throws<FormatException>(() => KeyValuesFile.Parse(FileName));
				Assert.Null(KeyValuesFile.Parse(FileName + ".missing"));
			}
			finally
			{
				File.Delete(FileName);
			}
		}

		[Fact]
		public void GameConsoleRunsAnExecMethodWithConvertedArgumentsAndRefusesAnUnknownOne()
		{
			GameServer.Setup();
			GameConsole.RegisterAssembly(typeof(ConsoleGame).Assembly);
			var Game = new ConsoleGame();
			typeof(ServerCore).GetProperty(nameof(ServerCore.Game)).SetValue(null, Game);
			try
			{
				Assert.True(GameConsole.Execute("tune 3 1.5 two words"));
				Assert.Equal((3, 1.5f, "two words"), (Game.Count, Game.Scale, Game.Text));
				// A value that does not convert does not run the command.
				GameConsole.Execute("Tune x 1.5 y");
				Assert.Equal("two words", Game.Text);
				Assert.False(GameConsole.Execute("Detune 3"));
			}
			finally
			{
				typeof(ServerCore).GetProperty(nameof(ServerCore.Game)).SetValue(null, null);
			}
		}
	}
}
