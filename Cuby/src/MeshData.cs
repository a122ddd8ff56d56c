using dalbeVia;

namespace Cuby
{
	/// <summary>
	/// Class containing model and material names for a mesh.
	/// </summary>
	public sealed class MeshData
	{
		public string ModelName { get; private set; }

		/// <summary>
		/// Names are kept as given, without being checked or loaded.
		/// </summary>
		public string[] MaterialNames { get; private set; }

		public MeshData(string InModelName, string[] InMaterialNames)
		{
			ModelName = InModelName;
			MaterialNames = InMaterialNames;
		}
	}
}
