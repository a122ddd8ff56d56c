/*
 * Immutable 8-bit ARGB color with named presets, value equality, conversion to normalized float
 * vectors and two text layouts. The constructor is private, so instances come only from the
 * FromArgb overloads and the preset fields. Both ToString overloads that lack a provider route
 * into the two-argument ToString, which chooses the layout.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Numerics;

namespace dalbeVia.Core;

public struct Color : IEquatable<Color>, IFormattable {
  public byte A { get; }
  public byte R { get; }
  public byte G { get; }
  public byte B { get; }
  /// <summary>
  /// Leading character written by the "C" format, ahead of the red, green and blue characters.
  /// </summary>
  public const byte CODE_BYTE = 27;
  public static readonly Color Empty = new Color(0, 0, 0, 0);
  public static readonly Color Transparent = new Color(0, 0, 0, 0);
  public static readonly Color Black = new Color(255, 0, 0, 0);
  public static readonly Color White = new Color(255, 255, 255, 255);
  public static readonly Color Gray = new Color(255, 90, 90, 90);
  public static readonly Color CornflowerBlue = new Color(255, 100, 149, 237);

  [Pure]
  public static Color FromArgb(byte InA, byte InR, byte InG, byte InB) {
    return new Color(InA, InR, InG, InB);
  }

  [Pure]
  public static Color FromArgb(byte InR, byte InG, byte InB) {
    // Alpha is fixed at 255, so colors from this overload are fully opaque.
    return new Color(255, InR, InG, InB);
  }

  [Pure]
  public static Color FromArgb(uint InARGB) {
    // Alpha comes from the top byte, then red, green and blue follow in order; for example
    // 0x80FF0000 gives A=128, R=255, G=0, B=0.
    byte A = (byte)(InARGB >> 24);
    byte R = (byte)((InARGB >> 16) & 0xFF);
    byte G = (byte)((InARGB >> 8) & 0xFF);
    byte B = (byte)(InARGB & 0xFF);
    return new Color(A, R, G, B);
  }

  [Pure]
  public static bool operator ==(Color InC1, Color InC2) {
    return InC1.Equals(InC2);
  }

  [Pure]
  public static bool operator !=(Color InC1, Color InC2) {
    return !InC1.Equals(InC2);
  }

  [Pure]
  public override string ToString() {
    return ToString("V", CultureInfo.CurrentCulture);
  }

  [Pure]
  public override int GetHashCode() {
    // All four channels feed the XOR, so colors that are equal under Equals always share a hash
    // code.
    return A.GetHashCode() ^ R.GetHashCode() ^ G.GetHashCode() ^ B.GetHashCode();
  }

  [Pure]
  public override bool Equals(object InObject) {
    if (!(InObject is Color C)) {
      return false;
    }
    return Equals(C);
  }

  [Pure]
  public Vector3 ToVector3() {
    // Each channel is divided by 255, which maps 0 to 0.0 and 255 to 1.0; alpha is dropped here
    // and kept as W in ToVector4.
    return new Vector3(R / 255.0f, G / 255.0f, B / 255.0f);
  }

  [Pure]
  public Vector4 ToVector4() {
    return new Vector4(R / 255.0f, G / 255.0f, B / 255.0f, A / 255.0f);
  }

  [Pure]
  public string ToString(string InFormat) {
    return ToString(InFormat, CultureInfo.CurrentCulture);
  }

  [Pure]
  public string ToString(string InFormat, IFormatProvider InProvider) {
    // A null or empty format falls back to "V" and a null provider to the current culture; any
    // format other than "V" or "C" throws FormatException.
    if (string.IsNullOrEmpty(InFormat)) {
      InFormat = "V";
    }
    if (InProvider == null) {
      InProvider = CultureInfo.CurrentCulture;
    }
    switch (InFormat) {
      case "V":
        return $"[R:{R},G:{G},B:{B},A:{A}]";
      case "C":
        // Produces exactly four characters: the code character followed by R, G and B as char
        // values, with alpha left out.
        return new string(new[] { (char)CODE_BYTE, (char)R, (char)G, (char)B });
      default:
        throw new FormatException(nameof(InFormat));
    }
  }

  [Pure]
  public bool Equals(Color InColor) {
    return A == InColor.A && R == InColor.R && G == InColor.G && B == InColor.B;
  }

  private Color(byte InA, byte InR, byte InG, byte InB) {
    A = InA;
    R = InR;
    G = InG;
    B = InB;
  }
}
