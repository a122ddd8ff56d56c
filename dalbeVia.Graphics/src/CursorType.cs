/*
 * Wraps a native cursor handle; only this assembly creates them.
 */
using System;

using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    public class CursorType : CoreHandle
    {
        internal CursorType(IntPtr InHandle)
            : base(InHandle)
        {
            // Nop
        }
    }
}
