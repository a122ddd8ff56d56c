/*
 * Writes one serialized payload, DataBuffer, into every selected data block whose type equals
 * TypeId. Execute wraps the payload in a stream and reader before the base pass runs, and
 * Destroyed closes them.
 */
using System.IO;
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
	public class BuildTask_Edit : BuildTask
	{
		[NetVariable(SendType = ENetSendType.ReliableSequenced, OnlyInitial = true)]
		protected NetBuffer DataBuffer;

		private MemoryStream _DataStream;
		private BinaryReader _DataReader;

		public BuildTask_Edit()
		{
		}

		public BuildTask_Edit(NetBuffer InSelectionBuffer, ushort InTypeId, NetBuffer InDataBuffer) : base(InSelectionBuffer, InTypeId)
		{
			DataBuffer = InDataBuffer;
			Execute();
		}

		public override bool Execute()
		{
			if(DataBuffer == null)
			{
				Log.Default.WriteLine("DataBuffer empty!", ELogType.Error);
				return false;
			}
			
			// These are created before base.Execute so that ExecuteAt has a reader. If the base
			// defers the task, they are built again on the next Execute.
			_DataStream = new MemoryStream(DataBuffer.Data);
			_DataReader = new BinaryReader(_DataStream);

			return base.Execute();
		}

		protected override void Destroyed()
		{
			base.Destroyed();

			_DataReader.Close();
			_DataStream.Close();
		}

		protected override void ExecuteAt(uint InPositionIndex)
		{
			Block block;
			SharedCore.World.FindBlock(InPositionIndex, out block);
			var dataBlock = block as DataBlock;
			// Empty positions, plain blocks and data blocks of another type are skipped silently.
			if(dataBlock == null || dataBlock.TypeId != TypeId)
				return;

			var blockType = SharedCore.World.BlockTypeList[dataBlock.TypeId];
			// The stream is rewound for each block so that every block reads the same payload from
			// its start, parsed with the block type's current revision.
			_DataStream.Position = 0;

			if(dataBlock != null)
				dataBlock.ReadData(_DataReader, blockType.Revision);
		}
	}
}
