using System;
using System.Collections.Generic;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby;

/// <summary>
/// Selection string build mode.
/// </summary>
public class BuildMode_ListSelect : BuildMode_Select
{
	public override string Name => "ListSelect";
	protected override string SelectorBlockId => BlockIds.Selection;

	private List<MeshBlock> _SelectedMeshBlockList;
	private HashSet<uint> _SelectedPositionIndexList;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="InLauncher"> Block launcher reference. </param>
	public BuildMode_ListSelect(BlockLauncher InLauncher) : base(InLauncher)
	{
		_SelectedMeshBlockList = new List<MeshBlock>();
		_SelectedPositionIndexList = new HashSet<uint>();
	}

	/// <summary>
	/// Get selection net buffer.
	/// </summary>
	public override NetBuffer GetSelectionBuffer()
	{
		var netBuffer = new NetBuffer();
		// An empty selection gives an empty buffer with no action byte.
		if (_SelectedPositionIndexList.Count > 0)
		{
			netBuffer.AppendByte((byte)EBuildSelectionType.List);
			foreach (uint index in _SelectedPositionIndexList)
			{
				netBuffer.AppendUInt32(index);
			}
		}

		return netBuffer;
	}

	/// <summary>
	/// Called when build button is pressed.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	/// <returns> True if block should be created. </returns>
	public override bool BuildBlock(Player InPlayer)
	{
		// On the server the press is forwarded to the client handler. The local selection is not
		// touched.
		if (Launcher.IsServer)
		{
			Launcher.ClientBuildBlock();
			return true;
		}

		ClearSelection();
		return true;
	}

	/// <summary>
	/// Setup build actions.
	/// </summary>
	protected override void SetupActions()
	{
		AddBuildAction(Launcher.Action_Destroy);
		AddBuildAction(Launcher.Action_Replace);
		AddBuildAction(Launcher.Action_Fill);
		AddBuildAction(Launcher.Action_Edit);
	}

	/// <summary>
	/// Create selected block.
	/// </summary>
	/// <param name="InBlock"> Target block for creating selection. </param>
	protected override void CreateSelection(Block InBlock)
	{
		// A position already in the list is skipped, so each block is selected only once.
		if (InBlock == null || _SelectedPositionIndexList.Contains(InBlock.Position))
		{
			return;
		}

		MeshBlock meshBlock = CreateMeshBlock(SharedCore.World.GetBlockPos(InBlock.Position).ToSizedVector3());
		_SelectedMeshBlockList.Add(meshBlock);
		// The mesh list and the position set grow together; ClearSelection empties both.
		_SelectedPositionIndexList.Add(InBlock.Position);
	}

	/// <summary>
	/// Clear selection.
	/// </summary>
	protected override void ClearSelection()
	{
		base.ClearSelection();

		foreach (MeshBlock meshBlock in _SelectedMeshBlockList)
		{
			meshBlock.Dispose();
		}

		_SelectedMeshBlockList.Clear();
		_SelectedPositionIndexList.Clear();
	}
}
