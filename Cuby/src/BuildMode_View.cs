namespace Cuby;

/// <summary>
/// View block build mode.
/// </summary>
public class BuildMode_View : BuildMode
{
	/// <summary>
	/// Has no actions and keeps the base default that allows build and destroy.
	/// </summary>
	public override string Name => "View";

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="InLauncher"> Block launcher reference. </param>
	public BuildMode_View(BlockLauncher InLauncher) : base(InLauncher)
	{
	}
}
