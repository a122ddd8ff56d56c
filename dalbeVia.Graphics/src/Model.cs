using System.Collections.Generic;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Shared vertices and the parts that index into them. The model renderer uploads the data on
	/// first draw and drops it again once the model is disposed.
	/// </summary>
	public class Model<T> : CoreDisposable
	{
		public List<ModelPart> Parts { get; }

		public T[] Vertices { get; }

		public Model(List<ModelPart> InParts, T[] InVertices)
		{
			Parts = InParts;
			Vertices = InVertices;
		}

		/// <summary>
		/// Holds no native resources; disposing only marks the model as gone for the renderer.
		/// </summary>
		protected override void Dispose(bool InDisposing)
		{
		}
	}
}
