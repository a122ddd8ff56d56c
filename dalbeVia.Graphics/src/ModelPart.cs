namespace dalbeVia.Graphics
{
	/// <summary>
	/// The indices of one part of a model, drawn with one material.
	/// </summary>
	public class ModelPart
	{
		public uint[] Indices { get; }

		public ModelPart(uint[] InIndices)
		{
			Indices = InIndices;
		}
	}
}
