/*
 * Application option bits; [Flags] lets callers combine several with OR.
 */
using System;

namespace dalbeVia.Core
{
    [Flags]
    public enum EAppFlags
    {
        None = 0,
        HasBinaryFolder = 1,
        SetCulture = 2,
        AppendErrorsToLog = 4,
        AllowDuplicate = 8,
    }
}
