/*
 * Mutable, serializable copy of Size; FromSize and ToSize copy Width and Height both ways,
 * unchanged.
 */
using System;
using System.Diagnostics.Contracts;

namespace dalbeVia.Core;

[Serializable]
public struct SizeS {
  public int Width { get; set; }
  public int Height { get; set; }

  [Pure]
  public static SizeS FromSize(Size InSize) {
    return new SizeS(InSize.Width, InSize.Height);
  }

  [Pure]
  public Size ToSize() {
    return new Size(Width, Height);
  }

  private SizeS(int InWidth, int InHeight) {
    Width = InWidth;
    Height = InHeight;
  }
}
