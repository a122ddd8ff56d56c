using System.Collections.Generic;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// A model for the PBR renderer.
	/// </summary>
	public class PBR_Model : Model<VertexPos3Nor3Tan3Tex2>
	{
		public PBR_Model(List<ModelPart> InParts, VertexPos3Nor3Tan3Tex2[] InVertices)
			: base(InParts, InVertices)
		{ }
	}
}
