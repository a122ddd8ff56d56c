namespace dalbeVia.Graphics
{
	/// <summary>
	/// Marks the model renderers independent of their vertex and effect types.
	/// </summary>
	public interface IModelRenderer
	{
	}
}
