/*
 * Instance creation options as combinable bits; None, zero, selects no option.
 */
using System;

namespace dalbeVia.Core
{
    [Flags]
    public enum ECreateInstanceFlags
    {
        None = 0,
        NoInitializerCall = 1,
        NoConstructorCall = 2,
        NotInNewGameState = 4,
        AllowGeneratedConstructors = 8,
        Public = 16,
    }
}
