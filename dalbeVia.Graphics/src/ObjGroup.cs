/*
 * Named list of triangle faces; DefaultModelLoader turns each group into one ModelPart of the
 * final model.
 */
using System.Collections.Generic;
using System.Numerics;

namespace dalbeVia.Graphics;

public sealed class ObjGroup
{
	public List<ObjFace> Faces
	{
		get;
		private set;
	}

	public string Name
	{
		get;
		private set;
	}

	public ObjGroup(string InName)
	{
		Faces   = new List<ObjFace>();
		Name    = InName;
	}
}
