namespace Cuby;


/// <summary>
/// Base class for options passed to LoadData; subclasses add their own fields.
/// </summary>
public abstract class WorldLoadOptions {
	protected WorldLoadOptions() {
	}
}
