/*
 * Describes a block edit over a selection of world positions, sent to clients once at creation.
 * The selection buffer holds a selection-type byte, followed by either raw uint32 position indices
 * or pairs of indices that form inclusive ranges. Execute checks the world, hands the task back to
 * the world while it is not loaded or is busy, and loads the reject set. It then expands the
 * selection and calls the subclass's ExecuteAt for each position. On clients the task runs once
 * when it is created and is then disposed.
 */
using System.Collections.Generic;
using System.Linq;
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
	public abstract class BuildTask : NetObject
	{
		/// <summary>
		/// Sent only with the initial state. Execute reads it until BytesToRead reaches zero, so
		/// every byte after the type byte is taken as selection data.
		/// </summary>
		[NetVariable(SendType = ENetSendType.ReliableSequenced, OnlyInitial = true)]
		protected NetBuffer SelectionBuffer;
		/// <summary>
		/// Holds positions the server failed to apply, which clients skip. The building constructor
		/// starts it empty so that subclasses can append to it on the server.
		/// </summary>
		[NetVariable(SendType = ENetSendType.ReliableSequenced, OnlyInitial = true)]
		protected NetBuffer RejectBuffer;
		[NetVariable(SendType = ENetSendType.ReliableSequenced, OnlyInitial = true)]
		protected ushort TypeId;

		protected abstract void ExecuteAt(uint InPositionIndex);

		public virtual bool Execute()
		{
			if(SharedCore.World == null)
			{
				Log.Default.WriteLine("Executing BuildTask while World is null!", ELogType.Error);
				return false;
			}

			if(SelectionBuffer == null)
			{
				Log.Default.WriteLine("SelectionBuffer empty!", ELogType.Error);
				return false;
			}

			// The task is deferred, not run: the world keeps it and the call returns false, as it
			// does in the error cases above.
			if(!SharedCore.World.IsLoaded || SharedCore.World.IsBusy)
			{
				SharedCore.World.AddPendingBuildTask(this);
				return false;
			}

			// The set is rebuilt on every run from each uint32 left in RejectBuffer.
			_Rejects = new HashSet<uint>();
			if(RejectBuffer != null)
			{
				while(RejectBuffer.BytesToRead > 0)
				{
					_Rejects.Add(RejectBuffer.ReadUInt32());
				}
			}

			var selectionType = (EBuildSelectionType)SelectionBuffer.ReadByte();

			// Any other selection byte applies nothing, but the call still returns true.
			if(selectionType == EBuildSelectionType.List)
				ExecuteList(GetPositionIndexList(SelectionBuffer));
			else if(selectionType == EBuildSelectionType.RangeList)
				ExecuteRangeList(GetRangeList(SelectionBuffer));

			return true;
		}

		protected HashSet<uint> _Rejects { get; private set; }

		protected BuildTask()
		{
		}

		protected BuildTask(NetBuffer InSelectionBuffer, ushort InTypeId)
		{
			SelectionBuffer = InSelectionBuffer;
			RejectBuffer = new NetBuffer(new byte[0]);
			TypeId = InTypeId;
		}

		/// <summary>
		/// Replication stops first, clients then replay the edit, and the object disposes itself on
		/// either side.
		/// </summary>
		protected override void Created()
		{
			base.Created();

			StopReplication();

			if(IsClient)
				Execute();

			Dispose();
		}

		protected virtual void ExecuteList(List<uint> InPositionIndexList)
		{
			foreach(var posIndex in InPositionIndexList)
			{
				ExecuteAt(posIndex);
			}
		}

		protected virtual void ExecuteRangeList(List<BlockRange> InRangeList)
		{
			foreach(var range in InRangeList)
			{
				// Bounds are inclusive on all three axes. A range from (1,1,1) to (2,1,3) visits 2
				// × 1 × 3 = 6 positions.
				for(int x = range.FromX; x <= range.ToX; x++)
				{
					for(int y = range.FromY; y <= range.ToY; y++)
					{
						for(int z = range.FromZ; z <= range.ToZ; z++)
						{
							ExecuteAt(SharedCore.World.GetPositionIndex((ushort)x, (ushort)y, (ushort)z));
						}
					}
				}
			}
		}

		private List<uint> GetPositionIndexList(NetBuffer InSelectionBuffer)
		{
			var indices = new List<uint>();

			while(InSelectionBuffer.BytesToRead > 0)
			{
				indices.Add(InSelectionBuffer.ReadUInt32());
			}

			return indices;
		}

		private List<BlockRange> GetRangeList(NetBuffer InSelectionBuffer)
		{
			var ranges = new List<BlockRange>();

			while(InSelectionBuffer.BytesToRead > 0)
			{
				// Each range is two consecutive uint32 position indices, start then end, which the
				// world turns back into block coordinates.
				var from = SharedCore.World.GetBlockPos(InSelectionBuffer.ReadUInt32());
				var to = SharedCore.World.GetBlockPos(InSelectionBuffer.ReadUInt32());
				ranges.Add(new BlockRange(from, to));
			}

			return ranges;
		}
	}
}
