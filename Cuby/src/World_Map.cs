/*
 * Serializes a block list into a compressed map stream. CreateStreamFrom builds a Map and derives
 * three things from the blocks: a types table, a data table without duplicates, and one record per
 * block. CreateStreamFor then writes the header, types, data and blocks chunks in that order
 * through a BinaryWriter and compresses the result. The chunk accessors depend on that fixed
 * order. Cropping re-bases block positions on the given minimum corner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dalbeVia.Core;

namespace Cuby
{
	public class MapBadFormatException : Exception
	{
		public MapBadFormatException() { }

		public MapBadFormatException(string InMessage) : base(InMessage) { }
	}

	public sealed class Map
	{
		private CubyWorld _World;
		private CubyWorldSaveOptions _Options;
		private BlockPosition _Size;
		/// <summary>
		/// Corners of the saved region; they are used only when Crop is set.
		/// </summary>
		private BlockPosition _Min, _Max;
		private uint _BlockSize;

		public List<MapChunk> Chunks { get; private set; }

		/// <summary>
		/// Returns null when the chunk is missing or has another type at that position.
		/// </summary>
		public MapHeaderChunk HeaderChunk { get { return Chunks.Count > 0 ? Chunks[0] as MapHeaderChunk : null; } }

		public MapTypesChunk TypesChunk { get { return Chunks.Count > 1 ? Chunks[1] as MapTypesChunk : null; } }

		public MapDataChunk DataChunk { get { return Chunks.Count > 2 ? Chunks[2] as MapDataChunk : null; } }

		public MapBlocksChunk BlocksChunk { get { return Chunks.Count > 3 ? Chunks[3] as MapBlocksChunk : null; } }

		public static MemoryStream CreateEmptyStream()
		{
			// Builds an empty map of 1024 on each axis with no types, data or blocks.
			Map tempMap = new Map()
			{
				_BlockSize = 57,
				_Size = new BlockPosition(1024, 1024, 1024)
			};
			return CreateStreamFor(tempMap, new List<MapBlockType>(), new List<MapBlockData>(), new List<MapBlock>());
		}

		public static MemoryStream CreateStreamFrom(CubyWorld InWorld, CubyWorldSaveOptions InOptions, List<Block> InBlockList, BlockPosition InMin, BlockPosition InMax)
		{
			if (InWorld == null)
				throw new ArgumentNullException(nameof(InWorld));
			if (InBlockList == null)
				throw new ArgumentNullException(nameof(InBlockList));
			Map TempMap = new Map();
			TempMap._World = InWorld;
			// Uses the block size from the world settings when saving data and settings exist,
			// otherwise the world's current block size.
			TempMap._BlockSize = InOptions.IsSaveData && InWorld.Settings != null ? InWorld.Settings.BlockSize : InWorld.BlockSize;
			TempMap._Size = new BlockPosition(InWorld.Size[0], InWorld.Size[1], InWorld.Size[2]);
			TempMap._Min = InMin;
			TempMap._Max = InMax;
			TempMap._Options = InOptions;
			if (InOptions.Crop)
			{
				// The cropped size is the inclusive extent on each axis, plus one extra Y layer
				// that the index offset in GetMapBlockList uses. Example: Min (10,5,10) and Max
				// (19,9,14) give 10 by 6 by 5.
				TempMap._Size.X = (ushort)(InMax.X - InMin.X + 1);
				TempMap._Size.Y = (ushort)(InMax.Y - InMin.Y + 2);
				TempMap._Size.Z = (ushort)(InMax.Z - InMin.Z + 1);
			}
			// The types dictionary is built first because both the types list and the block
			// records read it. The data index map is keyed by position in InBlockList, so every
			// pass must use the same unchanged list.
			Dictionary<string, MapBlockType> BlockTypeDict = TempMap.GetBlockTypeDict(InBlockList);
			List<MapBlockType> MapBlockTypeList = TempMap.GetMapBlockTypeList(BlockTypeDict);
			Dictionary<int, uint> DataIndexDict;
			List<MapBlockData> MapDataList = TempMap.GetMapDataList(InBlockList, out DataIndexDict);
			List<MapBlock> MapBlockList = TempMap.GetMapBlockList(InBlockList, BlockTypeDict, DataIndexDict);
			return CreateStreamFor(TempMap, MapBlockTypeList, MapDataList, MapBlockList);
		}

		private static MemoryStream CreateStreamFor(Map InMap, List<MapBlockType> InMapBlockTypeList, List<MapBlockData> InMapDataList, List<MapBlock> InMapBlockList)
		{
			InMap.Chunks.Add(new MapHeaderChunk(1, InMap._BlockSize, InMap._Size.X, InMap._Size.Y, InMap._Size.Z));
			InMap.Chunks.Add(new MapTypesChunk(InMapBlockTypeList));
			InMap.Chunks.Add(new MapDataChunk(InMapDataList));
			InMap.Chunks.Add(new MapBlocksChunk(InMapBlockList));
			using (MemoryStream DataStream = new MemoryStream())
			{
				using (BinaryWriter DataWriter = new BinaryWriter(DataStream))
				{
					foreach (MapChunk TempChunk in InMap.Chunks)
						TempChunk.WriteTo(DataWriter);
					// The chunks are written uncompressed, then Zip.Compress fills a new
					// OutputStream, which is returned and outlives the disposed source stream and
					// writer.
					MemoryStream OutputStream = new MemoryStream();
					Zip.Compress(DataStream, OutputStream, true);
					return OutputStream;
				}
			}
		}

		public Map()
		{
			Chunks = new List<MapChunk>();
		}

		/// <summary>
		/// One entry per distinct type identifier, with Index numbered by first appearance (0, 1, 2
		/// and so on); HasData follows the first block seen of that type.
		/// </summary>
		private Dictionary<string, MapBlockType> GetBlockTypeDict(List<Block> InBlockList)
		{
			Dictionary<string, MapBlockType> BlockTypeDict = new Dictionary<string, MapBlockType>();
			foreach (Block TempBlock in InBlockList)
			{
				BlockType BlockType = _World.BlockTypeList[TempBlock.TypeId];
				if (BlockTypeDict.ContainsKey(BlockType.Identifier))
					continue;
				MapBlockType MapBlockType = new MapBlockType()
				{
					Identifier = BlockType.Identifier,
					Revision = BlockType.Revision,
					Index = (ushort)BlockTypeDict.Count,
					HasData = TempBlock is DataBlock
				};
				BlockTypeDict.Add(BlockType.Identifier, MapBlockType);
			}
			return BlockTypeDict;
		}

		/// <summary>
		/// Copies the dictionary's values; each keeps the Index assigned in GetBlockTypeDict.
		/// </summary>
		private List<MapBlockType> GetMapBlockTypeList(Dictionary<string, MapBlockType> InBlockTypeDict)
		{
			List<MapBlockType> MapBlockTypeList = new List<MapBlockType>();
			foreach (KeyValuePair<string, MapBlockType> TempEntry in InBlockTypeDict)
				MapBlockTypeList.Add(TempEntry.Value);
			return MapBlockTypeList;
		}

		/// <summary>
		/// Serializes each DataBlock's data and stores each distinct byte sequence once;
		/// OutDataIndexDict maps a block's position in InBlockList to its entry. Example: data A,
		/// B, A gives the list [A, B] and indices 0, 1, 0.
		/// </summary>
		private List<MapBlockData> GetMapDataList(List<Block> InBlockList, out Dictionary<int, uint> OutDataIndexDict)
		{
			List<MapBlockData> MapDataList = new List<MapBlockData>();
			OutDataIndexDict = new Dictionary<int, uint>();
			using (MemoryStream MapStream = new MemoryStream())
			{
				using (BinaryWriter MapWriter = new BinaryWriter(MapStream))
				{
					for (int i = 0; i < InBlockList.Count; i++)
					{
						MapBlockData BlockData;
						DataBlock DataBlock = InBlockList[i] as DataBlock;
						if (DataBlock == null)
							continue;
						// One stream is reused. Resetting Position means the new MapBlockData
						// copies only this write's bytes and ignores leftovers from a longer
						// earlier write.
						MapStream.Position = 0;
						DataBlock.WriteData(MapWriter);
						BlockData = new MapBlockData(MapStream);
						// Linear search that compares byte contents.
						int DataIndex = MapDataList.FindIndex((X) => X.Equals(BlockData));
						if (DataIndex == -1)
						{
							DataIndex = MapDataList.Count;
							MapDataList.Add(BlockData);
						}
						OutDataIndexDict.Add(i, (uint)DataIndex);
					}
				}
			}
			return MapDataList;
		}

		private List<MapBlock> GetMapBlockList(List<Block> InBlockList, Dictionary<string, MapBlockType> InBlockTypeDict, Dictionary<int, uint> InDataIndexDict)
		{
			List<MapBlock> MapBlockList = new List<MapBlock>();
			for (int i = 0; i < InBlockList.Count; i++)
			{
				Block TempBlock = InBlockList[i];
				BlockType BlockType = _World.BlockTypeList[TempBlock.TypeId];
				MapBlockType MapBlockType;
				InBlockTypeDict.TryGetValue(BlockType.Identifier, out MapBlockType);
				BlockPosition BlockPosition = SharedCore.World.GetBlockPos(TempBlock.Position);
				// Without cropping, a block keeps its world Position value.
				uint BlockIndex = TempBlock.Position;
				if (_Options.Crop)
				{
					BlockPosition -= _Min;
					// The cropped index is Y-major, then Z, then X, shifted up one Y layer.
					// Example: size 10 by 6 by 5 with Min (10,5,10), and a block at (12,5,11), is
					// relative (2,0,1), so its index is (0+1)*5*10 + 1*10 + 2 = 62.
					BlockIndex = (BlockPosition.Y + 1u) * _Size.Z * _Size.X + (uint)BlockPosition.Z * _Size.X + BlockPosition.X;
				}
				// The record kind follows the type's HasData flag, which comes from the first
				// block of that type.
				MapBlock MapBlock = MapBlockType.HasData ? new MapDataBlock() : new MapBlock();
				MapBlock.TypeIndex = MapBlockType.Index;
				MapBlock.Position = BlockIndex;
				if (MapBlockType.HasData)
					InDataIndexDict.TryGetValue(i, out (MapBlock as MapDataBlock).DataIndex);
				MapBlockList.Add(MapBlock);
			}
			return MapBlockList;
		}
	}
}
