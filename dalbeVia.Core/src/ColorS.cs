/*
 * Mutable, serializable copy of Color's four channels; FromColor and ToColor copy field by field,
 * so a round trip keeps every channel, alpha included.
 */
using System;
using System.Diagnostics.Contracts;

namespace dalbeVia.Core;

[Serializable]
public struct ColorS {
  public byte A { get; set; }
  public byte R { get; set; }
  public byte G { get; set; }
  public byte B { get; set; }

  [Pure]
  public static ColorS FromColor(Color InColor) {
    return new ColorS(InColor.A, InColor.R, InColor.G, InColor.B);
  }

  [Pure]
  public Color ToColor() {
    return Color.FromArgb(A, R, G, B);
  }

  private ColorS(byte InA, byte InR, byte InG, byte InB) {
    A = InA;
    R = InR;
    G = InG;
    B = InB;
  }
}
