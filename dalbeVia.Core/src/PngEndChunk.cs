/*
 * Represents the IEND chunk, whose empty data stream makes WriteTo emit a zero length, the
 * identifier and the checksum.
 */
using System.IO;

namespace dalbeVia.Core
{
	public class PngEndChunk : PngChunk
	{
		protected override string Identifier
		{
			get { return "IEND"; }
		}

		//----------------------------------

		protected override Stream GetDataStream()
		{
			return new MemoryStream();
		}
	}
}
