using System.Numerics;
using dalbeVia.Net.Replication;

namespace Cuby;

/// <summary>
/// Build mode select.
/// </summary>
public abstract class BuildMode_Select : BuildMode_Trace
{
	/// <summary>
	/// Called when build button is pressed.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	/// <returns> True if block should be created. </returns>
	public override bool BuildBlock(Player InPlayer)
	{
		// The server forwards the press to the client handler and never builds a selection itself.
		if (Launcher.IsServer)
		{
			Launcher.ClientBuildBlock();
			return true;
		}

		CreateSelection(BuildingBlock);

		return true;
	}

	/// <summary>
	/// Called when destroy button is pressed.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	/// <returns> True if block should be destroyed. </returns>
	public override bool DestroyBlock(Player InPlayer)
	{
		if (Launcher.IsServer)
		{
			Launcher.ClientDestroyBlock();
			return true;
		}

		// The destroy button also selects, using the aimed block instead of the adjacent cell.
		CreateSelection(SelectedBlock);

		return true;
	}

	/// <summary>
	/// Called when build mode is unselected.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	public override void OnUnselected(Player InPlayer)
	{
		base.OnUnselected(InPlayer);
		// Leaving the mode drops any pending selection along with its meshes.
		ClearSelection();
	}

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="InLauncher"> Block launcher reference. </param>
	protected BuildMode_Select(BlockLauncher InLauncher) : base(InLauncher)
	{
	}

	/// <summary>
	/// Create selected block.
	/// </summary>
	/// <param name="InBlock"> Target block for creating selection. </param>
	protected virtual void CreateSelection(Block InBlock)
	{
	}

	/// <summary>
	/// Clear selection.
	/// </summary>
	protected virtual void ClearSelection()
	{
	}

	/// <summary>
	/// Create mesh block.
	/// </summary>
	/// <param name="InPosition"> Block position. </param>
	protected MeshBlock CreateMeshBlock(Vector3 InPosition) => CreateMeshBlock(InPosition, 1, 1, 1);

	/// <summary>
	/// Create mesh block.
	/// </summary>
	/// <param name="InPosition"> Block position. </param>
	protected MeshBlock CreateMeshBlock(Vector3 InPosition, int InSizeX, int InSizeY, int InSizeZ)
	{
		MeshBlock meshBlock = Launcher.Spawn<MeshBlock>();
		meshBlock.Teleport(InPosition, Quaternion.Identity);
		meshBlock.SetBlockSize(InSizeX, InSizeY, InSizeZ);
		meshBlock.SetBlockType(SelectorBlockId);

		return meshBlock;
	}
}
