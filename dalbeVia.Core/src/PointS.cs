/*
 * Mutable, serializable copy of Point; FromPoint and ToPoint copy X and Y both ways.
 */
using System;
using System.Diagnostics.Contracts;

namespace dalbeVia.Core;

[Serializable]
public struct PointS {
  public int X { get; set; }
  public int Y { get; set; }

  [Pure]
  public static PointS FromPoint(Point InPoint) {
    return new PointS(InPoint.X, InPoint.Y);
  }

  [Pure]
  public Point ToPoint() {
    return new Point(X, Y);
  }

  private PointS(int InX, int InY) {
    X = InX;
    Y = InY;
  }
}
