/*
 * Immutable float width and height matching Size's operations, with PointF and Vector2
 * conversions. Equality compares both dimensions exactly with float ==, so sizes computed along
 * different float paths can compare unequal.
 */
using System;
using System.Diagnostics.Contracts;
using System.Numerics;

namespace dalbeVia.Core;

public struct SizeF : IEquatable<SizeF> {
  public float Width { get; }
  public float Height { get; }
  public static readonly SizeF Empty = new SizeF(0.0f, 0.0f);

  [Pure]
  public static SizeF operator +(SizeF InS1, SizeF InS2) {
    return new SizeF(InS1.Width + InS2.Width, InS1.Height + InS2.Height);
  }

  [Pure]
  public static SizeF operator -(SizeF InS1, SizeF InS2) {
    // Results are not clamped, so subtracting a larger size gives negative dimensions.
    return new SizeF(InS1.Width - InS2.Width, InS1.Height - InS2.Height);
  }

  [Pure]
  public static bool operator ==(SizeF InS1, SizeF InS2) {
    return InS1.Equals(InS2);
  }

  [Pure]
  public static bool operator !=(SizeF InS1, SizeF InS2) {
    return !InS1.Equals(InS2);
  }

  public SizeF(float InWidth, float InHeight) {
    Width = InWidth;
    Height = InHeight;
  }

  [Pure]
  public SizeF(PointF InPoint) {
    Width = InPoint.X;
    Height = InPoint.Y;
  }

  [Pure]
  public override string ToString() {
    return $"[Width:{Width},Height:{Height}]";
  }

  [Pure]
  public override int GetHashCode() {
    // Sizes equal under Equals hash alike, except when a NaN dimension makes Equals false.
    return Width.GetHashCode() ^ Height.GetHashCode();
  }

  [Pure]
  public override bool Equals(object InObject) {
    if (!(InObject is SizeF S)) {
      return false;
    }
    return Equals(S);
  }

  [Pure]
  public Vector2 ToVector2() {
    return new Vector2(Width, Height);
  }

  [Pure]
  public SizeF Increase(float InWidth, float InHeight) {
    return new SizeF(Width + InWidth, Height + InHeight);
  }

  [Pure]
  public SizeF Increase(SizeF InSize) {
    return new SizeF(Width + InSize.Width, Height + InSize.Height);
  }

  [Pure]
  public bool Equals(SizeF InSize) {
    // A NaN dimension makes sizes unequal, even to themselves.
    return Width == InSize.Width && Height == InSize.Height;
  }
}
