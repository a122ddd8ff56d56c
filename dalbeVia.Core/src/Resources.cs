using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace dalbeVia.Core
{
    /// <summary>
    /// Reads an embedded resource of the calling assembly by its file name.
    /// </summary>
    public static class Resources
    {
        /// <returns>The resource stream, or null when the calling assembly has no such resource.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stream Get(string InName)
        {
            Assembly Caller = Assembly.GetCallingAssembly();
            foreach (string Name in Caller.GetManifestResourceNames())
            {
                if (Name == InName || Name.EndsWith("." + InName, StringComparison.Ordinal))
                    return Caller.GetManifestResourceStream(Name);
            }
            return null;
        }
    }
}
