/*
 * Immutable float 2D point matching Point's operations, with SizeF and Vector2 conversions.
 * Equality compares components exactly with no tolerance, so results of float arithmetic may
 * differ in the last bit and compare unequal.
 */
using System;
using System.Diagnostics.Contracts;
using System.Numerics;

namespace dalbeVia.Core;

public struct PointF : IEquatable<PointF> {
  public float X { get; }
  public float Y { get; }
  public static readonly PointF Empty = new PointF(0.0f, 0.0f);

  [Pure]
  public static PointF operator +(PointF InP1, PointF InP2) {
    return new PointF(InP1.X + InP2.X, InP1.Y + InP2.Y);
  }

  [Pure]
  public static PointF operator -(PointF InP1, PointF InP2) {
    return new PointF(InP1.X - InP2.X, InP1.Y - InP2.Y);
  }

  [Pure]
  public static bool operator ==(PointF InP1, PointF InP2) {
    return InP1.Equals(InP2);
  }

  [Pure]
  public static bool operator !=(PointF InP1, PointF InP2) {
    return !InP1.Equals(InP2);
  }

  public PointF(float InX, float InY) {
    X = InX;
    Y = InY;
  }

  [Pure]
  public PointF(SizeF InSize) {
    X = InSize.Width;
    Y = InSize.Height;
  }

  [Pure]
  public override string ToString() {
    return $"[X:{X},Y:{Y}]";
  }

  [Pure]
  public override int GetHashCode() {
    // Points that are equal under Equals hash alike, except for NaN components, which never
    // compare equal.
    return X.GetHashCode() ^ Y.GetHashCode();
  }

  [Pure]
  public override bool Equals(object InObject) {
    if (!(InObject is PointF P)) {
      return false;
    }
    return Equals(P);
  }

  [Pure]
  public Vector2 ToVector2() {
    return new Vector2(X, Y);
  }

  [Pure]
  public PointF Offset(float InX, float InY) {
    return new PointF(X + InX, Y + InY);
  }

  [Pure]
  public PointF Offset(PointF InPoint) {
    return new PointF(X + InPoint.X, Y + InPoint.Y);
  }

  [Pure]
  public bool Equals(PointF InPoint) {
    // Uses float ==, so 0.0 and -0.0 compare equal and a NaN component makes the points unequal.
    return X == InPoint.X && Y == InPoint.Y;
  }
}
