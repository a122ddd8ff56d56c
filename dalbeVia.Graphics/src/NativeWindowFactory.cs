/*
 * Picks the window implementation from the running OS. Windows NT gets WindowsNativeWindow, Unix
 * gets UnixNativeWindow, and anything else throws PlatformNotSupportedException.
 */
using System;

namespace dalbeVia.Graphics;

////////////////

public static class NativeWindowFactory {
  public static NativeWindow Create(WindowOptions InOptions) {
    if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
      return new WindowsNativeWindow(InOptions);
    }
    if (Environment.OSVersion.Platform == PlatformID.Unix) {
      return new UnixNativeWindow(InOptions);
    }
    throw new PlatformNotSupportedException();
  }
}
