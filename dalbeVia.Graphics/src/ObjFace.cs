/*
 * Holds exactly three ObjVertex entries, one triangle; the face parser splits polygons with more
 * corners into several of these.
 */
using System.Collections.Generic;
using System.Numerics;

namespace dalbeVia.Graphics;

public class ObjFace
{
	public List<ObjVertex> VertexList
	{
		get;
		private set;
	}

	public ObjFace(ObjVertex InV1, ObjVertex InV2, ObjVertex InV3)
	{
		List<ObjVertex> vertices = new List<ObjVertex>();
		vertices.Add(InV1);
		vertices.Add(InV2);
		vertices.Add(InV3);
		VertexList = vertices;
	}
}
