/*
 * Sets LoadType to PBR_Model and wraps the parts and vertex array built by DefaultModelLoader.Load
 * into a PBR_Model.
 */
using System.Collections.Generic;
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics;

// Implements loading of generic models
internal class PBR_ModelLoader : DefaultModelLoader
{
	public PBR_ModelLoader(ContentManager InManager) : base(InManager) { LoadType = typeof(PBR_Model); }

	protected override Model<VertexPos3Nor3Tan3Tex2> CreateIndexedModel(List<ModelPart> InParts, VertexPos3Nor3Tan3Tex2[] InVertices) { return new PBR_Model(InParts, InVertices); }
}
