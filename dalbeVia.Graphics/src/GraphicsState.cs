namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents a graphics state.
	/// </summary>
	public abstract class GraphicsState
	{
		// Protected //
		protected virtual void Set< T >( ref T InVar, T InValue ) { InVar = InValue; }
	}
}
