/*
 * Abstract PngChunk subclass that adds no members, so derived types must still supply Identifier
 * and GetDataStream.
 */
namespace dalbeVia.Core
{
	public abstract class PngAncillaryChunk : PngChunk	{}
}
