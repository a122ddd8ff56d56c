/*
 * Holds parsed obj data as zero-based lists of positions, normals and texture coordinates, plus
 * named groups of triangle faces, filled by ObjImporter's text parsers or its binary reader.
 * Whether normals or texture coordinates exist is derived from the list counts, not stored
 * separately. WriteText emits obj text with one-based indices, and WriteBinary emits the
 * compressed layout that ImportBinary reads back, so both sides must keep field order and index
 * width in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics;

public sealed class ObjModel
{
	/// <summary>
	/// True once any normal is in the list; importers and writers use it to decide whether each
	/// face vertex carries a normal index.
	/// </summary>
	public bool HasNormals
	{
		get { return VertexNormals.Count > 0; }
	}

	/// <summary>
	/// True once any texture coordinate is in the list; it gates the texture index per face vertex
	/// the same way HasNormals gates the normal index.
	/// </summary>
	public bool HasTexCoords
	{
		get { return VertexTexCoords.Count > 0; }
	}

	public List<Vector3> VertexPositions
	{
		get;
		private set;
	}

	public List<Vector3> VertexNormals
	{
		get;
		private set;
	}

	public List<Vector2> VertexTexCoords
	{
		get;
		private set;
	}

	public List<ObjGroup> Groups
	{
		get;
		private set;
	}
	
	public ObjModel()
	{
		VertexPositions = new List<Vector3>();
		VertexNormals   = new List<Vector3>();
		VertexTexCoords = new List<Vector2>();
		Groups          = new List<ObjGroup>();
	}

	/// <summary>
	/// Writes positions, texture coordinates and normals first, then each group with its faces, so
	/// every index a face line uses refers to data already written. Disposing the StreamWriter at
	/// the end also closes InStream.
	/// </summary>
	public void WriteText(Stream InStream)
	{
		if (InStream == null)
		{
			throw new ArgumentNullException(nameof(InStream));
		}

		using (StreamWriter stream = new StreamWriter(InStream))
		{
			foreach (Vector3 position in VertexPositions)
			{
				// Invariant formatting keeps a dot as decimal separator, e.g. 1.5 stays "1.5"
				// under any culture.
				stream.WriteLine(FormattableString.Invariant($"v {position.X} {position.Y} {position.Z}"));
			}

			foreach (Vector2 texCoord in VertexTexCoords)
			{
				stream.WriteLine(FormattableString.Invariant($"vt {texCoord.X} {texCoord.Y}"));
			}

			foreach (Vector3 normal in VertexNormals)
			{
				stream.WriteLine(FormattableString.Invariant($"vn {normal.X} {normal.Y} {normal.Z}"));
			}

			foreach (ObjGroup group in Groups)
			{
				stream.WriteLine("g " + group.Name);
				foreach (ObjFace face in group.Faces)
				{
					stream.Write("f");
					foreach (ObjVertex vertex in face.VertexList)
					{
						// Obj indices are one-based, so a stored index 0 is written as 1.
						stream.Write($" {vertex.PositionIndex + 1}");

						// Traced through the branches: both kinds give "1/2/3", texture
						// coordinates only give "1/2", normals only give "1//3", and neither gives
						// just "1".
						if (HasTexCoords || HasNormals)
						{
							stream.Write("/");

							if (HasTexCoords)
							{
								stream.Write(vertex.TexCoordsIndex + 1);
							}

							if (HasNormals)
							{
								stream.Write($"/{vertex.NormalIndex + 1}");
							}
						}
					}

					stream.WriteLine();
				}
			}
		}
	}

	/// <summary>
	/// Layout: position count and xyz floats, texture coordinate count and uv floats, normal count
	/// and xyz floats, group count, then per group its name, face count and three vertices per
	/// face. It is built in a MemoryStream and then compressed into InStream.
	/// </summary>
	public void WriteBinary(Stream InStream)
	{
		if (InStream == null)
		{
			throw new ArgumentNullException(nameof(InStream));
		}

		using (MemoryStream stream = new MemoryStream())
		{
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				// Positions
				writer.Write(VertexPositions.Count);
				foreach (Vector3 position in VertexPositions)
				{
					writer.Write(position.X);
					writer.Write(position.Y);
					writer.Write(position.Z);
				}

				// Texture Coordinates
				writer.Write(VertexTexCoords.Count);
				foreach (Vector2 coord in VertexTexCoords)
				{
					writer.Write(coord.X);
					writer.Write(coord.Y);
				}

				// Normals
				writer.Write(VertexNormals.Count);
				foreach (Vector3 normal in VertexNormals)
				{
					writer.Write(normal.X);
					writer.Write(normal.Y);
					writer.Write(normal.Z);
				}

				// Check size for determining number of bits needed for index
				bool isSmallData = VertexPositions.Count < UInt16.MaxValue && VertexTexCoords.Count < UInt16.MaxValue && VertexNormals.Count < UInt16.MaxValue;

				// Groups
				writer.Write(Groups.Count);
				foreach (ObjGroup group in Groups)
				{
					writer.Write(group.Name);
					writer.Write(group.Faces.Count);
					foreach (ObjFace face in group.Faces)
					{
						foreach (ObjVertex vertex in face.VertexList)
						{
							// isSmallData picks UInt16 indices when every list has fewer than
							// 65535 entries; ImportBinary derives the same flag from the counts it
							// has read, so the width is never stored. Texture and normal indices
							// are only written when their lists are non-empty, which the reader
							// can also tell, since it reads the lists before the groups.
							if (isSmallData)
							{
								writer.Write((UInt16)vertex.PositionIndex);

								if (HasTexCoords)
								{
									writer.Write((UInt16)vertex.TexCoordsIndex);
								}

								if (HasNormals)
								{
									writer.Write((UInt16)vertex.NormalIndex);
								}
							}
							else
							{
								writer.Write(vertex.PositionIndex);

								if (HasTexCoords)
								{
									writer.Write(vertex.TexCoordsIndex);
								}

								if (HasNormals)
								{
									writer.Write(vertex.NormalIndex);
								}
							}
						}
					}
				}

				// Compression runs inside the using blocks, after the whole payload has been
				// written to the memory stream.
				Zip.Compress(stream, InStream, true);
			}
		}
	}
}
