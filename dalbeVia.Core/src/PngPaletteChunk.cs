/*
 * Stands in for a parsed PLTE chunk. Both members throw, so WriteTo fails on it, but Png.Save
 * rebuilds its chunk list without it.
 */
using System;
using System.IO;

namespace dalbeVia.Core
{
	public class PngPaletteChunk : PngChunk
	{
		protected override string Identifier
		{
			get { throw new NotSupportedException(); }
		}

		//----------------------------------

		protected override Stream GetDataStream()
		{
			throw new NotSupportedException();
		}
	}
}
