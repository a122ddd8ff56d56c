/*
 * Line parsers for obj text: ObjImporter splits each line on spaces and gives the tokens to the
 * first parser whose identifier matches and whose token minimum is met. SetModel binds every
 * parser to one ObjModel before any line is parsed, and each parser appends to the list it cached
 * there. Faces resolve negative indices against the counts read so far, so the data they refer to
 * must come earlier in the file.
 */
using dalbeVia.Core;

using System;
using System.Collections.Generic;
using System.Numerics;

namespace dalbeVia.Graphics;

public abstract class ObjTextComponentParser
{
	public string Identifier
	{
		get;
		protected set;
	}

	public int MinRequiredValues
	{
		get;
		protected set;
	}

	protected ObjModel Model;

	/// <summary>
	/// InNumValues includes the identifier token, so a minimum of 4 for "v" means the identifier
	/// plus x, y and z.
	/// </summary>
	public virtual bool CanParse(string InIdentifier, int InNumValues)
	{
		return InIdentifier == Identifier && InNumValues >= MinRequiredValues;
	}

	public virtual void Parse(string[] InValues)
	{
	}

	/// <summary>
	/// Must run before Parse; derived parsers override it to cache the target list from the new
	/// model.
	/// </summary>
	public virtual void SetModel(ObjModel InModel)
	{
		Model = InModel;
	}
}

public class ObjFaceParser : ObjTextComponentParser
{
	public ObjFaceParser()
	{
		Identifier = "f";
		MinRequiredValues = 4;
	}

	/// <summary>
	/// Each token is split on '/' into position, texture and normal slots; empty slots as in "3//2"
	/// stay 0. The polygon is then fanned from its first vertex, so a quad 0,1,2,3 becomes
	/// triangles (0,2,1) and (0,3,2).
	/// </summary>
	public override void Parse(string[] InValues)
	{
		// Find and create all vertices that make up the face.
		List<ObjVertex> vertexList = new List<ObjVertex>();

		// Save every vertex from the file
		for (int i = 1; i < InValues.Length; ++i)
		{
			string[] vertexValues = InValues[i].Split(INDEX_SPLIT_CHAR);

			int[] vertexIndices = new int[NUM_INDEX_TYPES];
			for (int index = 0; index < vertexValues.Length; index++)
			{
				if (string.IsNullOrEmpty(vertexValues[index]))
				{
					continue;
				}

				int vertexIndex = int.Parse(vertexValues[index]);
				if (vertexIndex >= 0)
				{
					// Positive indices are one-based, so "3" becomes 2.
					vertexIndex--;
				}
				else
				{
					// Negative indices count back from the entries of the matching kind read so far;
					// -1 means the last one.
					int readCount = index == 0 ? Model.VertexPositions.Count
						: index == 1 ? Model.VertexTexCoords.Count
						: Model.VertexNormals.Count;
					// With 5 positions read so far, -1 gives 4, the last one; -6 gives -1 and is
					// rejected below.
					vertexIndex = readCount + vertexIndex;
					if (vertexIndex < 0)
					{
						throw new ObjBadFormatException();
					}
				}

				// Add the vertex to the face.
				vertexIndices[index] = vertexIndex;
			}

			ObjVertex vertex = new ObjVertex(vertexIndices[0], vertexIndices[1], vertexIndices[2]);
			vertexList.Add(vertex);
		}

		// Get number of triangles in the mesh
		for (int i = 2; i < vertexList.Count; ++i)
		{
			// Create a face in the group based off the specified vertices.
			ObjFace currentFace = new ObjFace(vertexList[0], vertexList[i], vertexList[i - 1]);

			// Make sure we have at least one group
			if (Model.Groups.Count == 0)
			{
				// Faces that come before any "g" line go into this group.
				Model.Groups.Add(new ObjGroup("Default"));
			}

			// Add the face to the end of the current group.
			Model.Groups[Model.Groups.Count - 1].Faces.Add(currentFace);
		}
	}

	protected const int NUM_INDEX_TYPES = 3;
	protected const char INDEX_SPLIT_CHAR = '/';
}

public class ObjGroupParser : ObjTextComponentParser
{
	public ObjGroupParser()
	{
		Identifier = "g";
		MinRequiredValues = 2;
	}

	public override void Parse(string[] InValues)
	{
		// The new group becomes the target of the following faces, since the face parser appends
		// to the last group.
		DataList.Add(new ObjGroup(InValues[1]));
	}

	public override void SetModel(ObjModel InModel)
	{
		base.SetModel(InModel);
		DataList = InModel.Groups;
	}

	protected List<ObjGroup> DataList;
}

/// <summary>
/// Reuses vertex parsing with its minimum of four tokens; only the identifier and the target list
/// differ.
/// </summary>
public class ObjNormalParser : ObjVertexParser
{
	public ObjNormalParser()
	{
		Identifier = "vn";
	}

	public override void SetModel(ObjModel InModel)
	{
		base.SetModel(InModel);
		DataList = InModel.VertexNormals;
	}
}

public class ObjTexCoordsParser : ObjTextComponentParser
{
	public ObjTexCoordsParser(bool InFlipU, bool InFlipV)
	{
		Identifier = "vt";
		// Identifier plus u and v; any further component on the line is ignored.
		MinRequiredValues = 3;
		FlipU = InFlipU;
		FlipV = InFlipV;
	}

	public override void Parse(string[] InValues)
	{
		float texCoordsX = InValues[1].ToInvariantSingle();
		float texCoordsY = InValues[2].ToInvariantSingle();
		// A flip negates the value, e.g. v 0.25 becomes -0.25; ObjImporterFactory creates this
		// parser with only V flipped.
		DataList.Add(new Vector2(FlipU ? -texCoordsX : texCoordsX, FlipV ? -texCoordsY : texCoordsY));
	}

	public override void SetModel(ObjModel InModel)
	{
		base.SetModel(InModel);
		DataList = InModel.VertexTexCoords;
	}

	protected List<Vector2> DataList;

	protected readonly bool FlipU;
	protected readonly bool FlipV;
}

public class ObjVertexParser : ObjTextComponentParser
{
	public ObjVertexParser()
	{
		Identifier = "v";
		MinRequiredValues = 4;
	}

	public override void Parse(string[] InValues)
	{
		DataList.Add(new Vector3(InValues[1].ToInvariantSingle(), InValues[2].ToInvariantSingle(), InValues[3].ToInvariantSingle()));
	}

	public override void SetModel(ObjModel InModel)
	{
		base.SetModel(InModel);
		DataList = InModel.VertexPositions;
	}

	protected List<Vector3> DataList;
}

/// <summary>
/// Zero-based indices into the model's position, texture coordinate and normal lists; a slot
/// missing from the face line stays 0.
/// </summary>
public struct ObjVertex
{
	public int PositionIndex;
	public int TexCoordsIndex;
	public int NormalIndex;

	public ObjVertex(int InPositionIndex, int InTexCoordsIndex, int InNormalIndex)
	{
		PositionIndex = InPositionIndex;
		TexCoordsIndex = InTexCoordsIndex;
		NormalIndex = InNormalIndex;
	}
}
