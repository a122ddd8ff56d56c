/*
 * Log output and formatting options as single bits, combined with OR.
 */
using System;

namespace dalbeVia.Core
{
    [Flags]
    public enum ELogFlags
    {
        None = 0,
        OutputConsole = 1,
        OutputDebug = 2,
        StripColors = 4,
        Remote = 8,
    }
}
