/*
 * Builds a MapImporter with the header, types, data, block and catch-all unknown parsers, the
 * unknown one last.
 */
namespace Cuby
{
    public sealed class MapImporterFactory
    {
        static public MapImporter Create()
        {
            return new MapImporter(new MapHeaderChunkParser(),
                                    new MapTypesChunkParser(),
                                    new MapDataChunkParser(),
                                    new MapBlockChunkParser(),
                                    new MapUnknownChunkParser());
        }
    }
}
