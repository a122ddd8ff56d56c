namespace dalbeVia.Graphics
{
	/// <summary>
	/// A vertex struct that describes its own layout.
	/// </summary>
	public interface IVertexStructure
	{
		VertexDeclaration VertexDeclaration { get; }
	}
}
