/*
 * Modifier keys as single bits, so several held ones combine.
 */
using System;

namespace dalbeVia.Core
{
    [Flags]
    public enum EKeyModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Windows = 8,
    }
}
