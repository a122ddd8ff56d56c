/*
 * Runs a two-click box selection of blocks. The first pick stores an anchor position index and
 * marks it with a one-block mesh. The second pick stores the target, has the world select the box
 * between the two, and swaps the marker for a mesh that covers the whole box. A third pick, or a
 * pick at no block after the box is done, clears it all. The box is sent as two position indices
 * only once both picks are set.
 */
using System;

using System.Numerics;
using dalbeVia.Net;

namespace Cuby;

/// <summary>
/// Range selection build mode.
/// </summary>
public class BuildMode_RangeSelect : BuildMode_Select
{
	public override string Name => "RangeSelect";
	protected override string SelectorBlockId => BlockIds.Selection;
	/// <summary>
	/// Anchor and Target hold world position indices, and Target is only set while Anchor has a
	/// value.
	/// </summary>
	protected uint? Anchor { get; private set; }
	protected uint? Target { get; private set; }

	private MeshBlock _AnchorBlock;
	private MeshBlock _SelectionBlock;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="InLauncher"> Block launcher reference. </param>
	public BuildMode_RangeSelect(BlockLauncher InLauncher) : base(InLauncher)
	{
	}

	/// <summary>
	/// Get selection net buffer.
	/// </summary>
	public override NetBuffer GetSelectionBuffer()
	{
		var netBuffer = new NetBuffer();
		// With only an anchor picked, an empty buffer is returned.
		if (Anchor.HasValue)
		{
			if (Target.HasValue)
			{
				netBuffer.AppendByte((byte)EBuildSelectionType.RangeList);
				netBuffer.AppendUInt32(Anchor.Value);
				netBuffer.AppendUInt32(Target.Value);
			}
		}

		return netBuffer;
	}

	/// <summary>
	/// Setup build actions.
	/// </summary>
	protected override void SetupActions()
	{
		AddBuildAction(Launcher.Action_Destroy);
		AddBuildAction(Launcher.Action_Replace);
		AddBuildAction(Launcher.Action_Fill);
		AddBuildAction(Launcher.Action_Hollow);
		AddBuildAction(Launcher.Action_Edit);
	}

	/// <summary>
	/// Create selected block.
	/// </summary>
	/// <param name="InBlock"> Target block for creating selection. </param>
	protected override void CreateSelection(Block InBlock)
	{
		// A pick at no block clears a finished box but keeps a lone anchor.
		if (InBlock == null)
		{
			if (Target.HasValue)
			{
				ClearSelection();
			}

			return;
		}

		if (!Anchor.HasValue)
		{
			CreateAnchor(InBlock.Position);
		}
		else if (!Target.HasValue)
		{
			CreateTarget(InBlock.Position);
		}
		else
		{
			// A pick after the box is done clears it rather than starting a new anchor.
			ClearSelection();
		}
	}

	/// <summary>
	/// Clear selection.
	/// </summary>
	protected override void ClearSelection()
	{
		Anchor = null;
		Target = null;
		_AnchorBlock?.Dispose();
		_AnchorBlock = null;
		_SelectionBlock?.Dispose();
		_SelectionBlock = null;
		SharedCore.World?.ClearSelection();
	}

	/// <summary>
	/// Create anchor.
	/// </summary>
	/// <param name="InPosition"> Target position. </param>
	private void CreateAnchor(uint InPosition)
	{
		// Selection state and meshes are kept only on the non-server side.
		if (Launcher.IsServer)
		{
			return;
		}

		Anchor = InPosition;
		_AnchorBlock?.Dispose();
		_AnchorBlock = CreateMeshBlock(SharedCore.World.GetBlockPos(Anchor.Value).ToSizedVector3());
	}

	/// <summary>
	/// Create target.
	/// </summary>
	/// <param name="InPosition"> Target position. </param>
	private void CreateTarget(uint InPosition)
	{
		if (Launcher.IsServer)
		{
			return;
		}

		Target = InPosition;

		BlockPosition anchor = SharedCore.World.GetBlockPos(Anchor.Value);
		BlockPosition target = SharedCore.World.GetBlockPos(Target.Value);

		// The minimum corner per axis: anchor (5,2,9) and target (3,4,9) give (3,2,9), sizes
		// 3,3,1, and end (5,4,9).
		var pos = new BlockPosition(
			anchor.X < target.X ? anchor.X : target.X,
			anchor.Y < target.Y ? anchor.Y : target.Y,
			anchor.Z < target.Z ? anchor.Z : target.Z
		);

		int sizeX = Math.Abs(anchor.X - target.X) + 1;
		int sizeY = Math.Abs(anchor.Y - target.Y) + 1;
		int sizeZ = Math.Abs(anchor.Z - target.Z) + 1;

		var end = new BlockPosition((ushort)(pos.X + sizeX - 1), (ushort)(pos.Y + sizeY - 1), (ushort)(pos.Z + sizeZ - 1));
		SharedCore.World?.SelectRange(pos, end);

		_AnchorBlock?.Dispose();
		_SelectionBlock?.Dispose();
		_SelectionBlock = CreateMeshBlock(pos.ToSizedVector3(), sizeX, sizeY, sizeZ);
	}
}
