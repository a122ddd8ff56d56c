/*
 * Picks the clipboard from Environment.OSVersion.Platform: Win32NT gets Windows, Unix gets X11,
 * and anything else throws PlatformNotSupportedException.
 */
using System;

namespace dalbeVia.Graphics
{
    internal static class ClipboardFactory
    {
        public static Clipboard Create()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return new WindowsClipboard();

            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return new UnixClipboard();

            throw new PlatformNotSupportedException();
        }
    }
}
