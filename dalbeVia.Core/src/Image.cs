/*
 * Abstract image with pixel size, pixel locking, in-place flipping and saving. Subclasses supply
 * the dimensions, pixel access and the stream encoder.
 */
using System;
using System.IO;

namespace dalbeVia.Core;

public abstract class Image : CoreDisposable {
  public Size Size { get { return new Size(Width, Height); } }
  public abstract int Width { get; }
  public abstract int Height { get; }
  public abstract IntPtr LockBits();
  public abstract void UnlockBits(IntPtr InPointer);

  public void Save(string InFileName) {
    // FileMode.Create overwrites any existing file, and the stream is closed after the abstract
    // Save(Stream) returns.
    using (var FileStream = new FileStream(InFileName, FileMode.Create)) {
      Save(FileStream);
    }
  }

  public abstract void Save(Stream InStream);
  public abstract void FlipHorizontally();
  public abstract void FlipVertically();

  protected Image() {
  }
}
