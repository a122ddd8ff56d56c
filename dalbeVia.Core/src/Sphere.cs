using System;
using System.Collections.Generic;
using System.Numerics;

namespace dalbeVia.Core
{
	/// <summary>
	/// Generic sphere.
	/// </summary>
	public class Sphere : Shape
	{
		/// <summary>
		/// Vertices of the sphere.
		/// </summary>
		private readonly Vector3[] _Vertices;
		public override Vector3[] Vertices
		{
			get
			{
				return _Vertices;
			}
		}

		/// <summary>
		/// Indices of the sphere.
		/// </summary>
		private readonly ushort[] _Indices;
		public override ushort[] Indices
		{
			get
			{
				return _Indices;
			}
		}

		/// <summary>
		/// Constructs a sphere.
		/// </summary>
		/// <param name="InRadius">Size of the sphere.</param>
		/// <param name="InExtrapolation">Accuracy of the shape/geometry.</param>
		public Sphere(float InRadius, int InExtrapolation)
		{
			if (InRadius <= 0.0f)
			{
				throw new ArgumentException("InRadius");
			}

			if (InExtrapolation < 1)
			{
				throw new ArgumentException("InExtrapolation");
			}

			List<Vector3> SphereVertices = new List<Vector3>();
			List<ushort> SphereIndices = new List<ushort>();

			// Create 6 vertices of an octahedron.
			ushort[] CubeIndices = new ushort[]
			{
				0, 1, 2,
				0, 2, 3,
				0, 3, 4 ,
				0 ,4 ,1 ,
				5, 2, 1 ,
				5, 3, 2 ,
				5, 4, 3 ,
				5, 1, 4,
			};
			sbyte[] CubeVertX = new sbyte[] { 0, -1, 1, 1, -1, 0 };
			sbyte[] CubeVertY = new sbyte[] { 1, 0, 0, 0, 0, -1 };
			sbyte[] CubeVertZ = new sbyte[] { 0, 1, 1, -1, -1, 0 };
			for (int CurVert = 0; CurVert < CubeVertX.Length; CurVert++)
			{
				// Each octahedron vertex is normalized and scaled so it lies on the sphere.
				SphereVertices.Add(Vector3.Normalize(new Vector3(CubeVertX[CurVert], CubeVertY[CurVert], CubeVertZ[CurVert])) * InRadius);
			}

			// Create 8 triangles of an octahedron.
			for (int CurEdge = 0; CurEdge < CubeIndices.Length; CurEdge++)
			{
				SphereIndices.Add(CubeIndices[CurEdge]);
			}

			// Extrapolate triangles from the octahedron.
			for (int CExtrapolation = 1; CExtrapolation < InExtrapolation; CExtrapolation++)
			{
				// Current offset in the shape indices.
				List<ushort> NewIndices = new List<ushort>();
				for (int CIndice = 0; CIndice < SphereIndices.Count; CIndice += 3)
				{
					Vector3[] CurVertex = new Vector3[3] {
						SphereVertices[SphereIndices[CIndice]],
						SphereVertices[SphereIndices[CIndice + 1]],
						SphereVertices[SphereIndices[CIndice + 2]],
					};
					// Midpoints are not shared between neighbours, so each split adds three
					// vertices; ushort indices limit how far the level can go.
					if (SphereVertices.Count + 2 > ushort.MaxValue)
					{
						throw new ArgumentException("InExtrapolation");
					}
					ushort[] CurMiddleIndices = new ushort[3] { (ushort)SphereVertices.Count, (ushort)(SphereVertices.Count + 1), (ushort)(SphereVertices.Count + 2), };

					// Midpoints are pushed out to the radius so the mesh stays round.
					SphereVertices.Add(Vector3.Normalize((CurVertex[0] + CurVertex[1]) * 0.5f) * InRadius);
					SphereVertices.Add(Vector3.Normalize((CurVertex[0] + CurVertex[2]) * 0.5f) * InRadius);
					SphereVertices.Add(Vector3.Normalize((CurVertex[1] + CurVertex[2]) * 0.5f) * InRadius);

					// Create 4 triangles based on the generated vertices.
					ushort[] NewTriangles = new ushort[12] {
						SphereIndices[CIndice + 0],
						CurMiddleIndices[0],
						CurMiddleIndices[1],
						SphereIndices[CIndice + 1],
						CurMiddleIndices[2],
						CurMiddleIndices[0],
						SphereIndices[CIndice + 2],
						CurMiddleIndices[1],
						CurMiddleIndices[2],
						CurMiddleIndices[1],
						CurMiddleIndices[0],
						CurMiddleIndices[2],
					};

					// Add all the triangles and their lines.
					NewIndices.AddRange(NewTriangles);
				}

				// The old index list is replaced, but the old vertices stay in the array.
				SphereIndices = NewIndices;
			}

			_Vertices = SphereVertices.ToArray();
			_Indices = SphereIndices.ToArray();
		}
	}
}
