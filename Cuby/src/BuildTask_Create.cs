/*
 * Places blocks of TypeId at each selected position that is not in the reject set. On the server,
 * each failed insert is appended to RejectBuffer so that clients skip it.
 */
using System;
using System.Linq;
using dalbeVia;
using dalbeVia.Net;

namespace Cuby
{
	public class BuildTask_Create : BuildTask
	{
		public BuildTask_Create()
		{
		}

		/// <summary>
		/// The side that builds the task applies the edit right away.
		/// </summary>
		public BuildTask_Create(NetBuffer InSelectionBuffer, ushort InTypeId) : base(InSelectionBuffer, InTypeId)
		{
			Execute();
		}

		protected override void ExecuteAt(uint InPositionIndex)
		{
			if(_Rejects.Contains(InPositionIndex))
				return;
			if(!SharedCore.World.InsertBlock(InPositionIndex, TypeId) && IsServer)
				RejectBuffer.AppendUInt32(InPositionIndex);
		}
	}
}
