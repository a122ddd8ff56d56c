using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics;

// A class that can import *.obj files
public class ObjImporter
{
	//  Members
	//
	private static readonly HashSet<string>             IgnoredIdentifiers;
	/// <summary>
	/// Only spaces separate values; other whitespace stays inside the tokens.
	/// </summary>
	private static readonly char[]                      ValueSplitChars;
	private readonly        List<ObjTextComponentParser> _Parsers;
	
	
	//  Construction / Destruction
	//
	static ObjImporter()
	{
		// Comments, material, object and smoothing lines are skipped instead of raising
		// ObjNoParserFoundException.
		IgnoredIdentifiers  = new HashSet<string> { "#", "mtllib", "usemtl", "o", "s" };
		ValueSplitChars     = new[] { ' ' };
	}

	/// <summary>Initializes a new instance of <see cref="ObjImporter" />.</summary>
	public ObjImporter(ObjTextComponentParser InVertexParser, ObjTextComponentParser InNormalParser, ObjTextComponentParser InTexCoordsParser,
	                   ObjTextComponentParser InGroupParser, ObjTextComponentParser InFaceParser)
	{
		// Null parsers are left out, so lines with their identifier then fail as unparsed.
		_Parsers = new List<ObjTextComponentParser>();

		if (InVertexParser != null)
		{
			_Parsers.Add(InVertexParser);
		}

		if (InNormalParser != null)
		{
			_Parsers.Add(InNormalParser);
		}

		if (InTexCoordsParser != null)
		{
			_Parsers.Add(InTexCoordsParser);
		}

		if (InGroupParser != null)
		{
			_Parsers.Add(InGroupParser);
		}

		if (InFaceParser != null)
		{
			_Parsers.Add(InFaceParser);
		}
	}

	//  Functions
	//
	/// <summary>Import an ASCII obj file</summary>
	/// <param name="InDataStream">A stream containing the obj file.</param>
	/// <param name="InScale">An optional vertex scale constant.</param>
	public ObjModel Import(Stream InDataStream, float InScale = 1.0f)
	{
		if (InDataStream == null)
		{
			throw new ArgumentNullException(nameof(InDataStream));
		}

		// Create a new object model.
		ObjModel model = new ObjModel();

		// Let parsers know which model to write to
		foreach (ObjTextComponentParser parser in _Parsers)
		{
			// Parsers keep a reference to the model they write to, so each import must rebind them
			// before reading.
			parser.SetModel(model);
		}

		// Parse every line in the file.
		using (StreamReader inputFile = new StreamReader(InDataStream))
		{
			string? line;
			while ((line = inputFile.ReadLine()) != null)
			{
				// Break off the first identifier.
				string[] values = line.Split(ValueSplitChars, StringSplitOptions.RemoveEmptyEntries);

				// Ignore empty lines or un-needed identifiers.
				if (values.Length > 0 && !IgnoredIdentifiers.Contains(values[0]) && !TryParseValues(values))
				{
					// Any non-empty, non-ignored line that no parser accepts stops the whole
					// import.
					throw new ObjNoParserFoundException();
				}
			}
		}

		// Scale positions
		for (int i = 0; i < model.VertexPositions.Count; i++)
		{
			// Scaling after parsing means relative face indices resolved during parsing are not
			// affected.
			model.VertexPositions[i] *= InScale;
		}

		// Return the new object model.
		return model;
	}

	/// <summary>Import a binary obj file</summary>
	/// <param name="InDataStream">A stream containing the obj file.</param>
	/// <param name="InScale">An optional vertex scale constant.</param>
	public ObjModel ImportBinary(Stream InDataStream, float InScale = 1.0f)
	{
		if (InDataStream == null)
		{
			throw new ArgumentNullException(nameof(InDataStream));
		}

		// Create a new object model.
		ObjModel model = new ObjModel();

		using (MemoryStream decompressedStream = new MemoryStream())
		{
			// The whole payload is decompressed into memory before reading, so it must be rewound
			// to the start.
			Zip.Decompress(InDataStream, decompressedStream, true);

			decompressedStream.Position = 0;

			using (BinaryReader reader = new BinaryReader(decompressedStream))
			{
				// Positions
				int numPositions = reader.ReadInt32();
				for (int i = 0; i < numPositions; i++)
				{
					model.VertexPositions.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
				}

				// Texture Coordinates
				int numTexCoords = reader.ReadInt32();
				for (int i = 0; i < numTexCoords; i++)
				{
					model.VertexTexCoords.Add(new Vector2(reader.ReadSingle(), reader.ReadSingle()));
				}

				// Normals
				int numNormals = reader.ReadInt32();
				for (int i = 0; i < numNormals; i++)
				{
					model.VertexNormals.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
				}

				// Check size for determining number of bits needed for index
				bool isSmallData = model.VertexPositions.Count < UInt16.MaxValue && model.VertexTexCoords.Count < UInt16.MaxValue && model.VertexNormals.Count < UInt16.MaxValue;

				// Groups
				int numGroups = reader.ReadInt32();
				for (int i = 0; i < numGroups; i++)
				{
					// Read name
					string name = reader.ReadString();

					// Read number of faces
					int numFaces = reader.ReadInt32();

					// Create group
					ObjGroup group = new ObjGroup(name);

					for (int j = 0; j < numFaces; j++)
					{
						int positionIndex = 0;
						int texCoordIndex = 0;
						int normalIndex   = 0;

						ObjVertex[] vertexList = new ObjVertex[3];
						for (int index = 0; index < 3; index++)
						{
							if (isSmallData)
							{
								positionIndex = reader.ReadUInt16();

								// Texture and normal indices are present per vertex only when
								// their arrays are non-empty, in the same order the writer uses.
								if (model.HasTexCoords)
								{
									texCoordIndex = reader.ReadUInt16();
								}

								if (model.HasNormals)
								{
									normalIndex = reader.ReadUInt16();
								}
							}
							else
							{
								positionIndex = reader.ReadInt32();

								if (model.HasTexCoords)
								{
									texCoordIndex = reader.ReadInt32();
								}

								if (model.HasNormals)
								{
									normalIndex = reader.ReadInt32();
								}
							}
							vertexList[index] = new ObjVertex(positionIndex, texCoordIndex, normalIndex);
						}

						group.Faces.Add(new ObjFace(vertexList[0], vertexList[1], vertexList[2]));
					}

					model.Groups.Add(group);
				}
			}
		}

		// Scale positions
		for (int i = 0; i < model.VertexPositions.Count; i++)
		{
			model.VertexPositions[i] *= InScale;
		}

		// Return the new object model.
		return model;
	}

	// Parses the values and calls the matching parser or returns false if no parser found
	private bool TryParseValues(string[] InValues)
	{
		string identifier = InValues[0];

		foreach (ObjTextComponentParser parser in _Parsers)
		{
			// The first parser that accepts the identifier and value count wins, so parser order
			// decides overlaps.
			if (parser.CanParse(identifier, InValues.Length))
			{
				parser.Parse(InValues);
				return true;
			}
		}

		return false;
	}
}
