namespace dalbeVia.Graphics;

/// <summary>Creates <see cref="ObjImporter" />s.</summary>
public static class ObjImporterFactory
{
	/// <summary>Creates a new <see cref="ObjImporter" />.</summary>
	/// <returns>The new importer.</returns>
	public static ObjImporter Create() { return new ObjImporter(new ObjVertexParser(), new ObjNormalParser(), new ObjTexCoordsParser(false, true), new ObjGroupParser(), new ObjFaceParser()); }
}
