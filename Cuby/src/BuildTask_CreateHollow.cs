/*
 * Fills only the outer shell of each selected range with blocks of TypeId and leaves the inside
 * untouched. A position is on the shell when any of its coordinates equals its range's minimum or
 * maximum. List selections place nothing, because ExecuteAt is empty here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dalbeVia;
using dalbeVia.Net;

namespace Cuby
{
	public class BuildTask_CreateHollow : BuildTask
	{
		public BuildTask_CreateHollow()
		{
		}

		public BuildTask_CreateHollow(NetBuffer InSelectionBuffer, ushort InTypeId) : base(InSelectionBuffer, InTypeId)
		{
			Execute();
		}

		protected override void ExecuteRangeList(List<BlockRange> InRangeList)
		{
			foreach(var range in InRangeList)
			{
				for(int x = range.FromX; x <= range.ToX; x++)
				{
					for(int y = range.FromY; y <= range.ToY; y++)
					{
						for(int z = range.FromZ; z <= range.ToZ; z++)
						{
							// For the range (0,0,0) to (2,2,2), 26 of the 27 positions are border
							// positions; only (1,1,1) is skipped.
							ExecuteHollowAt(SharedCore.World.GetPositionIndex((ushort)x, (ushort)y, (ushort)z), (x == range.FromX || x == range.ToX || y == range.FromY || y == range.ToY || z == range.FromZ || z == range.ToZ));
						}
					}
				}
			}
		}

		protected override void ExecuteAt(uint InPositionIndex)
		{
		}

		protected virtual void ExecuteHollowAt(uint InPositionIndex, bool InIsBorder)
		{
			if(_Rejects.Contains(InPositionIndex))
				return;
			// Inner positions are never inserted and are therefore never recorded as rejects.
			if(InIsBorder && !SharedCore.World.InsertBlock(InPositionIndex, TypeId) && IsServer)
				RejectBuffer.AppendUInt32(InPositionIndex);
		}
	}
}
