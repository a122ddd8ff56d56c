namespace Cuby;


/// <summary>
/// Base class for options passed to save and stream methods; they may also be null.
/// </summary>
public abstract class WorldSaveOptions {
	protected WorldSaveOptions() {
	}
}
