using System.Numerics;

namespace dalbeVia.Core
{
	/// <summary>
	/// A basic shape.
	/// </summary>
	public abstract class Shape
	{
		/// <summary>
		/// Vertices of the shape.
		/// </summary>
		public abstract Vector3[] Vertices
		{
			// Each three indices in Indices form one triangle over Vertices.
			get;
		}

		/// <summary>
		/// Indices of the shape.
		/// </summary>
		public abstract ushort[] Indices
		{
			get;
		}
	}
}
