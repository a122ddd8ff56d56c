using System.Collections.Generic;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// A model for the Phong renderer.
	/// </summary>
	public class PhongModel : Model<VertexPos3Nor3Tan3Tex2>
	{
		public PhongModel(List<ModelPart> InParts, VertexPos3Nor3Tan3Tex2[] InVertices)
			: base(InParts, InVertices)
		{ }
	}
}
