/*
 * Builds an importer with all five parsers, passing the unknown-chunk parser last so it only
 * catches identifiers the others reject.
 */
namespace dalbeVia.Core
{
	public sealed class PngImporterFactory
	{
		public static PngImporter Create()
		{
			return new PngImporter(
				new PngHeaderChunkParser(),
				new PngPaletteChunkParser(),
				new PngDataChunkParser(),
				new PngEndChunkParser(),
				new PngUnknownChunkParser());
		}
	}
}
