using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Graphics;
using System.Collections.Generic;

namespace Cuby
{
	/// <summary>
	/// Contains a model and references to a list of materials.
	/// </summary>
	public sealed class Mesh : CoreDisposable
	{
		#region VARIABLES

		/// <summary>
		/// The 3D model of the mesh.
		/// </summary>
		public PBR_Model Model;

		/// <summary>
		/// The material to apply to the model's model parts.
		/// </summary>
		public List<CubyMaterial> Materials;
		#endregion

		#region METHODS

		public Mesh(PBR_Model InModel, List<CubyMaterial> InMaterials)
		{
			Model = InModel;
			Materials = InMaterials;
		}

		/// <summary>
		/// The Mesh owns its model and every listed material, and disposing it disposes all of
		/// them.
		/// </summary>
		protected override void Dispose(bool InDisposing)
		{
			if (!InDisposing)
				return;

			// Dispose of stuff.
			Model?.Dispose();

			// Materials must not be null here. A material shared with other meshes, such as the
			// default, is disposed for them too.
			foreach (CubyMaterial material in Materials)
				material.Dispose();
		}
		#endregion
	}
}
