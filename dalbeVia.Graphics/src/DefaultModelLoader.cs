using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics;

/// <summary>Implements loading of generic models.</summary>
internal abstract class DefaultModelLoader : ContentLoader<ModelOptions>
{
	/// <summary>An index group specifies index pairs for a mesh.</summary>
	public class IndexGroup
	{
		public List<IndexPair> IndexPairs;

		/// <summary>Initializes a new instance of <see cref="IndexGroup" />.</summary>
		public IndexGroup() { IndexPairs = new List<IndexPair>(); }
	}

	/// <summary>An index pair specifies the wanted vertices for mesh creation.</summary>
	public struct IndexPair
	{
		public int KeyIndex;
		public int ValueIndex;

		public IndexPair(int InKeyIndex, int InValueIndex)
		{
			KeyIndex = InKeyIndex;
			ValueIndex = InValueIndex;
		}
	}

	protected DefaultModelLoader(ContentManager InManager) : base(InManager) { _ObjImporter = ObjImporterFactory.Create(); }

	/// <summary>A helper that's used to parse .obj files.</summary>
	private readonly ObjImporter _ObjImporter;

	public override IDisposable? Load(Stream InData, ModelOptions InOptions)
	{
		// Use default options if none were given
		ModelOptions options = InOptions ?? new ModelOptions(1.0f, false);

		// Import data
		ObjModel objModel = options.IsBinarySource ? _ObjImporter.ImportBinary(InData, options.Scale) : _ObjImporter.Import(InData, options.Scale);

		// Process mesh data into indexed mesh - 1
		// Mesh specification is made up of groups, which will specify how a mesh should be constructed.
		// Each mesh contains 'Faces', which provide vertex-indexes of the vertex arrays of each file.
		Dictionary<int, List<VertexPos3Nor3Tan3Tex2>> vertices = new Dictionary<int, List<VertexPos3Nor3Tan3Tex2>>();    // Key is the vertex index into the obj vertex list, the value is all possible mesh-vertices for that vertex
		List<IndexGroup> indexGroups = new List<IndexGroup>();                                                            // Group of indexes per mesh

		// Setup small structures that will be used to populate complexer vertex structure
		// Slot 0 of every key sits at its position index, so the base covers all positions, referenced or not.
		int uniqueVertexCount = objModel.VertexPositions.Count;
		// Counts only the extra variants beyond slot 0, so uniqueVertexCount + vertexCount is the
		// final vertex array length.
		int vertexCount = 0;
		foreach (ObjGroup group in objModel.Groups)
		{
			IndexGroup indexGroup = new IndexGroup();
			indexGroups.Add(indexGroup);

			foreach (ObjFace face in group.Faces)
			{
				foreach (ObjVertex objVertex in face.VertexList)
				{
					// Check if vertex is valid
					if (objVertex.PositionIndex >= objModel.VertexPositions.Count)
					{
						// Only the upper bound is checked here; negative indices are resolved by
						// the face parser.
						throw new IndexOutOfRangeException(nameof(ObjVertex.PositionIndex));
					}

					if (objModel.HasNormals && objVertex.NormalIndex >= objModel.VertexNormals.Count)
					{
						throw new IndexOutOfRangeException(nameof(ObjVertex.NormalIndex));
					}

					if (objModel.HasTexCoords && objVertex.TexCoordsIndex >= objModel.VertexTexCoords.Count)
					{
						throw new IndexOutOfRangeException(nameof(ObjVertex.TexCoordsIndex));
					}

					// Create appropriate vertex-structure
					VertexPos3Nor3Tan3Tex2 vertex = new VertexPos3Nor3Tan3Tex2();
					vertex.Position = objModel.VertexPositions[objVertex.PositionIndex];
					// Without source normals every variant starts at zero so that SetupNormals can
					// accumulate face normals into it.
					vertex.Normal = objModel.HasNormals ? objModel.VertexNormals[objVertex.NormalIndex] : Vector3.Zero;
					vertex.TexCoords = objModel.HasTexCoords ? objModel.VertexTexCoords[objVertex.TexCoordsIndex] : Vector2.Zero;

					// If we already encountered this vertex in the obj data, look for matching values; otherwise add it to the groups
					if (vertices.TryGetValue(objVertex.PositionIndex, out List<VertexPos3Nor3Tan3Tex2>? vertexValues))
					{
						int index = -1;
						for (int i = 0; i < vertexValues.Count; i++)
						{
							VertexPos3Nor3Tan3Tex2 temp = vertexValues[i];
							// Position already matches through the dictionary key, so only normal
							// and texture coordinates need comparing.
							if (IsSameVertex(ref vertex, ref temp))
							{
								index = i;
								break;
							}
						}

						if (index == -1)
						{
							// Add a new vertex value for this vertex
							indexGroup.IndexPairs.Add(new IndexPair(objVertex.PositionIndex, vertexValues.Count));
							vertexValues.Add(vertex);
							vertexCount++;
						}
						else
						{
							// Reuse found vertex values
							indexGroup.IndexPairs.Add(new IndexPair(objVertex.PositionIndex, index));
						}
					}
					else
					{
						// Initialize vertex mapping
						vertexValues = new List<VertexPos3Nor3Tan3Tex2>();
						vertexValues.Add(vertex);
						vertices.Add(objVertex.PositionIndex, vertexValues);

						// Add new indexing data
						indexGroup.IndexPairs.Add(new IndexPair(objVertex.PositionIndex, 0));
					}
				}
			}
		}

		// Normals are generated only when the file has none; supplied normals are kept as read,
		// apart from the averaging below.
		if (!objModel.HasNormals)
		{
			SetupNormals(vertices, indexGroups);
		}

		// Must run after normals exist and before averaging, since averaging sums the per-face
		// tangents built here.
		SetupTangents(vertices, indexGroups);
		// Merges every variant of one position into a single normal and tangent, so shading is
		// smooth even where texture seams split vertices.
		AverageNormalsAndTangents(vertices);

		// Process mesh data - 2
		// Create real mesh-file and indexing data
		VertexPos3Nor3Tan3Tex2[] meshVertices = new VertexPos3Nor3Tan3Tex2[uniqueVertexCount + vertexCount];

		// Running count of extra variants already placed; it gives each key the start of its block
		// after the first uniqueVertexCount slots.
		int offset = 0;
		Dictionary<int, int> vertexReference = new Dictionary<int, int>();

		// Loop through all vertex-mapping
		foreach (KeyValuePair<int, List<VertexPos3Nor3Tan3Tex2>> pair in vertices)
		{
			List<VertexPos3Nor3Tan3Tex2> vertexList = pair.Value;

			// Add first vertex to vertex array
			meshVertices[pair.Key] = vertexList[0];

			// Remember for next stage, that value 'pair.Key' now maps to the vertex at index 'offset'
			vertexReference.Add(pair.Key, offset);

			// Move all other found vertices to the vertex array
			for (int i = 1; i < vertexList.Count; i++)
			{
				meshVertices[uniqueVertexCount + offset] = vertexList[i];
				offset++;
			}
		}

		// Process mesh data - 3
		// Create vertex-indexing data
		List<ModelPart> modelParts = new List<ModelPart>();
		for (int i = 0; i < indexGroups.Count; i++)
		{
			IndexGroup indexGroup = indexGroups[i];

			uint[] indices = new uint[indexGroup.IndexPairs.Count];
			for (int j = 0; j < indexGroup.IndexPairs.Count; j++)
			{
				IndexPair indexPair = indexGroup.IndexPairs[j];
				// Variant 0 uses the position index directly; variant n uses uniqueVertexCount +
				// the key's block start + n - 1. Example: 4 unique, block start 1, ValueIndex 2
				// gives 4 + 1 + 2 - 1 = 6.
				indices[j] = (uint)(indexPair.ValueIndex == 0 ? indexPair.KeyIndex : uniqueVertexCount + vertexReference[indexPair.KeyIndex] + indexPair.ValueIndex - 1);
			}

			modelParts.Add(new ModelPart(indices));
		}

		return CreateIndexedModel(modelParts, meshVertices);
	}

	/// <summary>
	/// Lets each subclass wrap the same indexed data in its own model type.
	/// </summary>
	protected abstract Model<VertexPos3Nor3Tan3Tex2> CreateIndexedModel(List<ModelPart> InParts, VertexPos3Nor3Tan3Tex2[] InVertices);

	/// <summary>
	/// Positions are not compared because callers only compare variants stored under the same
	/// position key.
	/// </summary>
	private bool IsSameVertex(ref VertexPos3Nor3Tan3Tex2 InVertex1, ref VertexPos3Nor3Tan3Tex2 InVertex2)
	{
		if (InVertex1.TexCoords != InVertex2.TexCoords)
		{
			return false;
		}

		if (InVertex1.Normal != InVertex2.Normal)
		{
			return false;
		}

		return true;
	}

	private void SetupNormals(Dictionary<int, List<VertexPos3Nor3Tan3Tex2>> InVertices, List<IndexGroup> InIndexGroups)
	{
		foreach (IndexGroup indexGroup in InIndexGroups)
		{
			// Index pairs are read in steps of three, one triangle each, as the face parser only
			// produces triangles.
			for (int i = 0; i < indexGroup.IndexPairs.Count; i += 3)
			{
				IndexPair indexPair1 = indexGroup.IndexPairs[i];
				IndexPair indexPair2 = indexGroup.IndexPairs[i + 1];
				IndexPair indexPair3 = indexGroup.IndexPairs[i + 2];

				List<VertexPos3Nor3Tan3Tex2> vertex1List = InVertices[indexPair1.KeyIndex];
				List<VertexPos3Nor3Tan3Tex2> vertex2List = InVertices[indexPair2.KeyIndex];
				List<VertexPos3Nor3Tan3Tex2> vertex3List = InVertices[indexPair3.KeyIndex];
				VertexPos3Nor3Tan3Tex2 vertex1 = vertex1List[indexPair1.ValueIndex];
				VertexPos3Nor3Tan3Tex2 vertex2 = vertex2List[indexPair2.ValueIndex];
				VertexPos3Nor3Tan3Tex2 vertex3 = vertex3List[indexPair3.ValueIndex];

				// The cross product is left unnormalized, so larger triangles weigh more once the
				// sums are averaged. The face parser makes clockwise (front) triangles, so edge 1-3
				// comes first for the normal to point outwards.
				Vector3 normal = Vector3.Cross(vertex3.Position - vertex1.Position, vertex2.Position - vertex1.Position);
				vertex1.Normal += normal;
				vertex2.Normal += normal;
				vertex3.Normal += normal;

				vertex1List[indexPair1.ValueIndex] = vertex1;
				vertex2List[indexPair2.ValueIndex] = vertex2;
				vertex3List[indexPair3.ValueIndex] = vertex3;
			}
		}
	}

	private void SetupTangents(Dictionary<int, List<VertexPos3Nor3Tan3Tex2>> InVertices, List<IndexGroup> InIndexGroups)
	{
		foreach (IndexGroup indexGroup in InIndexGroups)
		{
			for (int i = 0; i < indexGroup.IndexPairs.Count; i += 3)
			{
				IndexPair indexPair1 = indexGroup.IndexPairs[i];
				IndexPair indexPair2 = indexGroup.IndexPairs[i + 1];
				IndexPair indexPair3 = indexGroup.IndexPairs[i + 2];

				List<VertexPos3Nor3Tan3Tex2> vertex1List = InVertices[indexPair1.KeyIndex];
				List<VertexPos3Nor3Tan3Tex2> vertex2List = InVertices[indexPair2.KeyIndex];
				List<VertexPos3Nor3Tan3Tex2> vertex3List = InVertices[indexPair3.KeyIndex];
				VertexPos3Nor3Tan3Tex2 vertex1 = vertex1List[indexPair1.ValueIndex];
				VertexPos3Nor3Tan3Tex2 vertex2 = vertex2List[indexPair2.ValueIndex];
				VertexPos3Nor3Tan3Tex2 vertex3 = vertex3List[indexPair3.ValueIndex];

				Vector3 deltaPos1 = vertex2.Position - vertex1.Position;
				Vector3 deltaPos2 = vertex3.Position - vertex1.Position;
				float deltaU1 = vertex2.TexCoords.X - vertex1.TexCoords.X;
				float deltaU2 = vertex3.TexCoords.X - vertex1.TexCoords.X;
				float deltaV1 = vertex2.TexCoords.Y - vertex1.TexCoords.Y;
				float deltaV2 = vertex3.TexCoords.Y - vertex1.TexCoords.Y;
				// Inverse of the UV-space determinant, scaling the edge combination into a tangent
				// aligned with texture space.
				float r = 1.0f / (deltaU1 * deltaV2 - deltaU2 * deltaV1);

				// Without usable texture coordinates the first edge serves as the tangent.
				Vector3 tangent = float.IsFinite(r) ? (deltaPos1 * deltaV2 - deltaPos2 * deltaV1) * r : deltaPos1;
				vertex1.Tangent += tangent;
				vertex2.Tangent += tangent;
				vertex3.Tangent += tangent;

				vertex1List[indexPair1.ValueIndex] = vertex1;
				vertex2List[indexPair2.ValueIndex] = vertex2;
				vertex3List[indexPair3.ValueIndex] = vertex3;
			}
		}
	}

	/// <summary>
	/// Sums across all variants of a position, then writes the same normalized result back into
	/// each of them.
	/// </summary>
	private void AverageNormalsAndTangents(Dictionary<int, List<VertexPos3Nor3Tan3Tex2>> InVertices)
	{
		foreach (KeyValuePair<int, List<VertexPos3Nor3Tan3Tex2>> pair in InVertices)
		{
			List<VertexPos3Nor3Tan3Tex2> vertexList = pair.Value;

			// Normalize normals and tangents in all vertices
			Vector3 normal = Vector3.Zero;
			Vector3 tangent = Vector3.Zero;
			foreach (VertexPos3Nor3Tan3Tex2 vertex in vertexList)
			{
				normal += vertex.Normal;
				tangent += vertex.Tangent;
			}

			// A zero sum, for example from degenerate triangles, gives a non-finite result from
			// Normalize.
			normal = Vector3.Normalize(normal);
			tangent = Vector3.Normalize(tangent);

			// Assign normalized normal and tangent
			for (int i = 0; i < vertexList.Count; i++)
			{
				VertexPos3Nor3Tan3Tex2 temp = vertexList[i];
				temp.Normal = normal;
				temp.Tangent = tangent;
				vertexList[i] = temp;
			}
		}
	}

	private void NormalizeNormalsAndTangents(Dictionary<int, List<VertexPos3Nor3Tan3Tex2>> InVertices)
	{
		// Normalize normals and tangents
		foreach (KeyValuePair<int, List<VertexPos3Nor3Tan3Tex2>> pair in InVertices)
		{
			List<VertexPos3Nor3Tan3Tex2> vertexList = pair.Value;
			for (int i = 0; i < vertexList.Count; i++)
			{
				VertexPos3Nor3Tan3Tex2 vertex = vertexList[i];
				vertex.Normal = Vector3.Normalize(vertex.Normal);
				vertex.Tangent = Vector3.Normalize(vertex.Tangent);
				vertexList[i] = vertex;
			}
		}
	}
}
