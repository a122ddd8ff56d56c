/*
 * Immutable integer 2D point with component-wise arithmetic, offsets, value equality and
 * conversion to Vector2. The offsets and the plus operator produce the same result.
 */
using System;
using System.Diagnostics.Contracts;
using System.Numerics;

namespace dalbeVia.Core;

public struct Point : IEquatable<Point> {
  public int X { get; }
  public int Y { get; }
  public static readonly Point Empty = new Point(0, 0);

  [Pure]
  public static Point operator +(Point InP1, Point InP2) {
    return new Point(InP1.X + InP2.X, InP1.Y + InP2.Y);
  }

  [Pure]
  public static Point operator -(Point InP1, Point InP2) {
    return new Point(InP1.X - InP2.X, InP1.Y - InP2.Y);
  }

  [Pure]
  public static bool operator ==(Point InP1, Point InP2) {
    return InP1.Equals(InP2);
  }

  [Pure]
  public static bool operator !=(Point InP1, Point InP2) {
    return !InP1.Equals(InP2);
  }

  public Point(int InX, int InY) {
    X = InX;
    Y = InY;
  }

  [Pure]
  public Point(Size InSize) {
    X = InSize.Width;
    Y = InSize.Height;
  }

  [Pure]
  public override string ToString() {
    return $"[X:{X},Y:{Y}]";
  }

  [Pure]
  public override int GetHashCode() {
    // X and Y both feed the XOR, so points that are equal under Equals always hash alike.
    return X.GetHashCode() ^ Y.GetHashCode();
  }

  [Pure]
  public override bool Equals(object InObject) {
    if (!(InObject is Point P)) {
      return false;
    }
    return Equals(P);
  }

  [Pure]
  public Vector2 ToVector2() {
    // Each int converts to float; values beyond 2^24 in magnitude may not convert exactly.
    return new Vector2(X, Y);
  }

  [Pure]
  public Point Offset(int InX, int InY) {
    return new Point(X + InX, Y + InY);
  }

  [Pure]
  public Point Offset(Point InPoint) {
    return new Point(X + InPoint.X, Y + InPoint.Y);
  }

  [Pure]
  public bool Equals(Point InPoint) {
    return X == InPoint.X && Y == InPoint.Y;
  }
}
