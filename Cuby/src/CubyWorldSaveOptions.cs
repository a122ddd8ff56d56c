/*
 * Save options holding a name and flags for save data, selection-only and cropped saves; Default
 * is named "Default".
 */
namespace Cuby;


public class CubyWorldSaveOptions: WorldSaveOptions {
	public CubyWorldSaveOptions() {
	}

	public static readonly CubyWorldSaveOptions Default = new CubyWorldSaveOptions { Name = "Default" };

	public string Name;
	public bool IsSaveData;
	public bool OnlySelection;
	public bool Crop;
}
