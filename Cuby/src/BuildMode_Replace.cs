using dalbeVia.Net;

namespace Cuby;

/// <summary>
/// Replace block build mode.
/// </summary>
public class BuildMode_Replace : BuildMode_Trace
{
	public override string Name => "Replace";
	protected override string SelectorBlockId => BlockIds.SelectionReplace;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="InLauncher"> Block launcher reference. </param>
	public BuildMode_Replace(BlockLauncher InLauncher) : base(InLauncher)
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
		netBuffer.AppendByte((byte)EBuildSelectionType.List);
		// Unlike Add, this targets the aimed block itself, not the cell in front of it.
		netBuffer.AppendUInt32(SelectedBlock.Position);

		SharedCore.RepManager.Spawn<BuildTask_Replace>(null, null, [netBuffer, Launcher.ServerBlockType]);

		return true;
	}
}
