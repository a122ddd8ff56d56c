/*
 * Record types for the map format, plus the chunk that writes block records. A block record is a
 * type index and a position, followed by a data index when the block's type has data. MapBlockData
 * holds one serialized data payload and compares by content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dalbeVia.Core;

namespace Cuby
{
	public class MapBlock
	{
		/// <summary>
		/// Index into the types chunk's list.
		/// </summary>
		public ushort TypeIndex;
		/// <summary>
		/// Linear block index within the map.
		/// </summary>
		public uint Position;
	}

	public class MapBlockData : IEquatable<MapBlockData>
	{
		public byte[] Data;

		public MapBlockData() { }

		/// <summary>
		/// Copies the bytes from the start up to the stream's current Position, not the whole
		/// underlying buffer.
		/// </summary>
		public MapBlockData(MemoryStream InStream)
		{
			byte[] Buffer = InStream.GetBuffer();
			Data = new byte[InStream.Position];
			Array.Copy(Buffer, 0, Data, 0, Data.Length);
		}

		public override int GetHashCode()
		{
			return Data.GetHashCode();
		}

		public override bool Equals(object InObject)
		{
			return Equals(InObject as MapBlockData);
		}

		public bool Equals(MapBlockData InObject)
		{
			if (InObject == null)
				return false;
			// Delegates to ElementsEquals on the two arrays; a null argument compares unequal.
			return Data.ElementsEquals(InObject.Data);
		}
	}

	public class MapBlockType
	{
		public string Identifier;
		public uint Revision;
		public ushort Index;
		public bool HasData;
	}

	public class MapDataBlock : MapBlock
	{
		/// <summary>
		/// Index into the data chunk's list.
		/// </summary>
		public uint DataIndex;
	}

	public class MapBlocksChunk : MapChunk
	{
		public const string IDENTIFIER = "IBLK";

		public List<MapBlock> BlockList { get; private set; }

		public MapBlocksChunk(List<MapBlock> InBlockList) : base(IDENTIFIER)
		{
			if (InBlockList == null)
				throw new ArgumentNullException(nameof(InBlockList));
			BlockList = InBlockList;
		}

		protected override Stream GetDataStream()
		{
			MemoryStream OutputStream = new MemoryStream();
			BinaryWriter OutputWriter = new BinaryWriter(OutputStream);
			// Each block writes a ushort type index and a uint position (6 bytes), plus a uint
			// data index for a MapDataBlock (10 bytes in all). A reader therefore needs the type's
			// HasData to know whether the extra field follows.
			foreach (MapBlock TempBlock in BlockList)
			{
				OutputWriter.Write(TempBlock.TypeIndex);
				OutputWriter.Write(TempBlock.Position);
				MapDataBlock DataBlock = TempBlock as MapDataBlock;
				if (DataBlock != null)
					OutputWriter.Write(DataBlock.DataIndex);
			}
			return OutputStream;
		}
	}
}
