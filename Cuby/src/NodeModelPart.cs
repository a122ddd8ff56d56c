/*
 * Model part paired with the material its indices are drawn with; a null material throws.
 */
namespace Cuby;

using System;
using dalbeVia.Graphics;

public class NodeModelPart: ModelPart {
	public NodeModelPart(CubyMaterial InMaterial, uint[] InIndices): base(InIndices) {
		if (InMaterial == null) {
			throw new ArgumentNullException(nameof(InMaterial));
		}
		Material = InMaterial;
	}

	public CubyMaterial Material { get; }
}
