/*
 * Reads the rest of a stream into a new array and returns it pinned in a GCHandle; the caller must
 * Free the handle to release the pin.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace dalbeVia.Core
{
    public static class Core_StreamExtensions
    {
        public static GCHandle ReadToHandle(this Stream InStream)
        {
            if (InStream == null)
            {
                throw new ArgumentNullException(nameof(InStream));
            }

            // Length and Position need a seekable stream; the loop stops early if Read returns 0,
            // leaving the tail zeroed.
            byte[] Data = new byte[InStream.Length - InStream.Position];
            int Offset = 0;
            int Count;
            while (Offset < Data.Length && (Count = InStream.Read(Data, Offset, Data.Length - Offset)) > 0)
            {
                Offset += Count;
            }
            return GCHandle.Alloc(Data, GCHandleType.Pinned);
        }
    }
}
