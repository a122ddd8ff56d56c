/*
 * Keeps only the identifier of a chunk no other parser accepted; GetDataStream returns null, so
 * WriteTo writes nothing for it.
 */
using System.IO;

namespace Cuby
{
    public sealed class MapUnknownChunk : MapChunk
    {
        public MapUnknownChunk(string InIdentifier) : base(InIdentifier)
        {}

        protected override Stream GetDataStream()
        {
            return null;
        }
    }
}
