namespace dalbeVia.Core
{
	/// <summary>
	/// Marker base for critical chunk types.
	/// </summary>
	public abstract class PngCriticalChunk : PngChunk	{}
}
