/*
 * Picks the LibraryManager implementation for the running platform. It returns null when the
 * platform is neither Windows NT nor Unix.
 */
using System;

namespace dalbeVia.Core
{
	public static class LibraryManagerFactory
	{
		public static LibraryManager Create()
		{
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return new WindowsLibraryManager();
			}
			else if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				return new UnixLibraryManager();
			}
			else
			{
				return null;
			}
		}
	}
}
