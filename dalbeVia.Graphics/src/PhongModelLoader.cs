/*
 * Sets LoadType to PhongModel and wraps the parts and vertex array built by
 * DefaultModelLoader.Load into a PhongModel.
 */
using System.Collections.Generic;
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics;

// Implements loading of generic models
internal class PhongModelLoader : DefaultModelLoader
{
	public PhongModelLoader(ContentManager InManager) : base(InManager) { LoadType = typeof(PhongModel); }

	protected override Model<VertexPos3Nor3Tan3Tex2> CreateIndexedModel(List<ModelPart> InParts, VertexPos3Nor3Tan3Tex2[] InVertices) { return new PhongModel(InParts, InVertices); }
}
