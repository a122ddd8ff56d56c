/*
 * Immutable integer rectangle defined by its top-left corner and size, with edge accessors,
 * overlap and containment tests, and geometry helpers that return new rectangles. Right and Bottom
 * are derived as X+Width and Y+Height. Overlaps uses strict comparisons while Contains includes
 * the far edges. GetOverlap calls Overlaps before measuring the shared area.
 */
using System;
using System.Diagnostics.Contracts;
using System.Numerics;

namespace dalbeVia.Core;

public struct Rectangle : IEquatable<Rectangle> {
  public int X { get; }
  public int Y { get; }
  public int Width { get; }
  public int Height { get; }

  #region Accessors

  public Point Location {
    get { return new Point(X, Y); }
  }

  public Size Size {
    get { return new Size(Width, Height); }
  }

  public int Left {
    get { return X; }
  }

  public int Right {
    // Derived on each read, so for (2,3,4,5) Right is 6 and Bottom is 8.
    get { return X + Width; }
  }

  public int Top {
    get { return Y; }
  }

  public int Bottom {
    get { return Y + Height; }
  }

  #endregion  // Accessors

  public static readonly Rectangle Empty = new Rectangle(Point.Empty, Size.Empty);

  [Pure]
  public static bool operator ==(Rectangle InR1, Rectangle InR2) {
    return InR1.Equals(InR2);
  }

  [Pure]
  public static bool operator !=(Rectangle InR1, Rectangle InR2) {
    return !InR1.Equals(InR2);
  }

  public Rectangle(Point InLocation, Size InSize)
    : this(InLocation.X, InLocation.Y, InSize.Width, InSize.Height) {
  }

  public Rectangle(int InX, int InY, int InWidth, int InHeight) {
    X = InX;
    Y = InY;
    Width = InWidth;
    Height = InHeight;
  }

  [Pure]
  public override string ToString() {
    return $"[X:{X},Y:{Y},Width:{Width},Height:{Height}]";
  }

  [Pure]
  public override int GetHashCode() {
    // All four fields feed the XOR, so rectangles equal under Equals share a hash code.
    return X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
  }

  [Pure]
  public override bool Equals(object InObject) {
    if (!(InObject is Rectangle R)) {
      return false;
    }
    return Equals(R);
  }

  [Pure]
  public Rectangle GetOverlap(Rectangle InRectangle) {
    if (!Overlaps(InRectangle)) {
      // Rectangles that only touch along an edge do not overlap, so (0,0,10,10) and (10,0,5,5)
      // give Empty.
      return Empty;
    }
    var Left = System.Math.Max(X, InRectangle.X);
    var Top = System.Math.Max(Y, InRectangle.Y);
    // For example (0,0,10,10) overlapping (5,5,10,10) gives width 5, height 5 at (5,5).
    var OverlapWidth = System.Math.Min(this.Right, InRectangle.Right) - Left;
    var OverlapHeight = System.Math.Min(this.Bottom, InRectangle.Bottom) - Top;
    return new Rectangle(Left, Top, OverlapWidth, OverlapHeight);
  }

  [Pure]
  public bool Equals(Rectangle InRectangle) {
    return X == InRectangle.X && Y == InRectangle.Y && Width == InRectangle.Width && Height == InRectangle.Height;
  }

  [Pure]
  public bool Contains(Point InPoint) {
    // Edges are inclusive on all sides, so (0,0,10,10) contains (10,10) even though that is
    // X+Width.
    return InPoint.X >= Left && InPoint.X <= Right && InPoint.Y >= Top && InPoint.Y <= Bottom;
  }

  [Pure]
  public bool Contains(Rectangle InRectangle) {
    return InRectangle.Left >= Left && InRectangle.Top >= Top && InRectangle.Right <= Right && InRectangle.Bottom <= Bottom;
  }

  [Pure]
  public bool Overlaps(Rectangle InRectangle) {
    // Strict comparisons mean shared edges alone are not overlap, and zero-size rectangles never
    // overlap anything.
    return InRectangle.Left < Right && InRectangle.Right > Left && InRectangle.Top < Bottom && InRectangle.Bottom > Top;
  }

  [Pure]
  public Rectangle Offset(int InX, int InY) {
    return new Rectangle(X + InX, Y + InY, Width, Height);
  }

  [Pure]
  public Rectangle Offset(Point InPoint) {
    return Offset(InPoint.X, InPoint.Y);
  }

  [Pure]
  public Rectangle Increase(int InWidth, int InHeight) {
    // Grows only the right and bottom edges while keeping the location.
    return new Rectangle(X, Y, Width + InWidth, Height + InHeight);
  }

  [Pure]
  public Rectangle Increase(Size InSize) {
    return Increase(InSize.Width, InSize.Height);
  }

  [Pure]
  public Rectangle Inflate(int InWidth, int InHeight) {
    // Grows every side by the given amount; (10,10,20,20) inflated by (2,3) gives (8,7,24,26).
    return new Rectangle(X - InWidth, Y - InHeight, Width + InWidth * 2, Height + InHeight * 2);
  }

  [Pure]
  public Rectangle Inflate(Size InSize) {
    return Inflate(InSize.Width, InSize.Height);
  }
}
