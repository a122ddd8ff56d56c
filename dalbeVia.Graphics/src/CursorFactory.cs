/*
 * Builds a new platform cursor on every call, Windows for Win32NT and X11 for Unix;
 * Cursor.Instance caches the result.
 */
using System;

namespace dalbeVia.Graphics
{
    public static class CursorFactory
    {
        public static Cursor Create()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return new WindowsCursor();

            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return new UnixCursor();

            throw new PlatformNotSupportedException();
        }
    }
}
