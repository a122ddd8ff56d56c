/*
 * Holds the launcher's saved client choices, which BlockLauncher reads and writes through these
 * fields.
 */
using dalbeVia.Config;

namespace Cuby
{
	public class BlockLauncherSettings
	{
		[ConfigVariable] public ushort[] ClientBlockTypes;
		[ConfigVariable] public byte ClientBuildType;
		[ConfigVariable] public int ClientSelection;
		[ConfigVariable] public int SelectDistance;
		[ConfigVariable] public bool UseDistanceSelect;
	}
}
