using dalbeVia.Net;

namespace Cuby;

/// <summary>
/// Add block build mode.
/// </summary>
public class BuildMode_Add : BuildMode_Trace
{
	public override string Name => "Add";
	protected override string SelectorBlockId => BlockIds.SelectionAdd;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="InLauncher"> Block launcher reference. </param>
	public BuildMode_Add(BlockLauncher InLauncher) : base(InLauncher)
	{
	}

	/// <summary>
	/// Called when build button is pressed.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	/// <returns> True if block should be created. </returns>
	public override bool BuildBlock(Player InPlayer)
	{
		if (!base.BuildBlock(InPlayer))
		{
			return false;
		}

		var netBuffer = new NetBuffer();
		// Message layout: an action byte, then the position index of the empty cell next to the
		// aimed face.
		netBuffer.AppendByte((byte)EBuildSelectionType.List);
		netBuffer.AppendUInt32(BuildingBlock.Position);

		// The block type travels with the buffer as a separate argument to the task.
		SharedCore.RepManager.Spawn<BuildTask_Create>(null, null, [netBuffer, Launcher.ServerBlockType]);

		return true;
	}
}
