/*
 * Immutable integer width and height with component-wise arithmetic, growth helpers, value
 * equality and Vector2 conversion. There is no clamping, so subtraction and Increase can produce
 * negative sizes.
 */
using System;
using System.Diagnostics.Contracts;
using System.Numerics;

namespace dalbeVia.Core;

public struct Size : IEquatable<Size> {
  public int Width { get; }
  public int Height { get; }
  public static readonly Size Empty = new Size(0, 0);

  [Pure]
  public static Size operator +(Size InS1, Size InS2) {
    return new Size(InS1.Width + InS2.Width, InS1.Height + InS2.Height);
  }

  [Pure]
  public static Size operator -(Size InS1, Size InS2) {
    // For example (5,5) minus (8,2) gives (-3,3); the result is not clamped to zero.
    return new Size(InS1.Width - InS2.Width, InS1.Height - InS2.Height);
  }

  [Pure]
  public static bool operator ==(Size InS1, Size InS2) {
    return InS1.Equals(InS2);
  }

  [Pure]
  public static bool operator !=(Size InS1, Size InS2) {
    return !InS1.Equals(InS2);
  }

  public Size(int InWidth, int InHeight) {
    Width = InWidth;
    Height = InHeight;
  }

  [Pure]
  public Size(Point InPoint) {
    Width = InPoint.X;
    Height = InPoint.Y;
  }

  [Pure]
  public override string ToString() {
    return $"[Width:{Width},Height:{Height}]";
  }

  [Pure]
  public override int GetHashCode() {
    // Width and Height both feed the XOR, so sizes equal under Equals always hash alike.
    return Width.GetHashCode() ^ Height.GetHashCode();
  }

  [Pure]
  public override bool Equals(object InObject) {
    if (!(InObject is Size S)) {
      return false;
    }
    return Equals(S);
  }

  [Pure]
  public Vector2 ToVector2() {
    return new Vector2(Width, Height);
  }

  [Pure]
  public Size Increase(int InWidth, int InHeight) {
    return new Size(Width + InWidth, Height + InHeight);
  }

  [Pure]
  public Size Increase(Size InSize) {
    return new Size(Width + InSize.Width, Height + InSize.Height);
  }

  [Pure]
  public bool Equals(Size InSize) {
    return Width == InSize.Width && Height == InSize.Height;
  }
}
