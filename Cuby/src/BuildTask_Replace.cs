/*
 * Switches the block at each selected position to TypeId through the world. Unlike creation, it
 * records no reject positions.
 */
using dalbeVia;
using dalbeVia.Net;

namespace Cuby
{
	public class BuildTask_Replace : BuildTask
	{
		public BuildTask_Replace()
		{
		}

		public BuildTask_Replace(NetBuffer InSelectionBuffer, ushort InTypeId) : base(InSelectionBuffer, InTypeId)
		{
			Execute();
		}

		protected override void ExecuteAt(uint InPositionIndex)
		{
			SharedCore.World.ReplaceBlock(InPositionIndex, TypeId);
		}
	}
}
