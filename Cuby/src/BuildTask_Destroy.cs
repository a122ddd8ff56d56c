/*
 * Removes the block at each selected position. TypeId plays no part, and no rejects are recorded,
 * so clients replay every removal.
 */
using dalbeVia;
using dalbeVia.Net;

namespace Cuby
{
	public class BuildTask_Destroy : BuildTask
	{
		public BuildTask_Destroy()
		{
		}

		public BuildTask_Destroy(NetBuffer InSelectionBuffer, ushort InTypeId) : base(InSelectionBuffer, InTypeId)
		{
			Execute();
		}
		
		protected override void ExecuteAt(uint InPositionIndex)
		{
			SharedCore.World.RemoveBlock(InPositionIndex);
		}
	}
}
