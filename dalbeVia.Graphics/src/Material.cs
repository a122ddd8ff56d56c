using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Surface settings a model renderer applies before drawing the parts that use them. The
	/// renderer sorts semi-transparent materials after the others.
	/// </summary>
	public class Material : CoreDisposable
	{
		public ETransparencyType TransparencyType { get; protected set; }

		/// <summary>
		/// Sets this material's effect parameters for the next draw.
		/// </summary>
		public virtual void Apply(Matrix4x4 InModelMatrix, Camera InCamera)
		{
		}

		protected override void Dispose(bool InDisposing)
		{
		}
	}
}
