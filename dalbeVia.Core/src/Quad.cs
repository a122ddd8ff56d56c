using System.Numerics;

namespace dalbeVia.Core
{
	/// <summary>
	/// Quad shape.
	/// </summary>
	public class Quad : Shape
	{
		/// <summary>
		/// Vertices of the quad.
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
		/// Indices of the quad.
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
		/// Constructs a 2 triangle quad shape.
		/// </summary>
		public Quad()
		{
			_Vertices = new Vector3[] {
				new Vector3(-1, 1, 0),
				new Vector3(-1, -1, 0),
				new Vector3(1, -1, 0),
				new Vector3(1, 1, 0)
			};

			// Triangles 0-2-1 and 2-0-3 share the diagonal between vertices 0 and 2.
			_Indices = new ushort[] {
				0, 2, 1,
				2, 0, 3
			};
		}
	}
}
