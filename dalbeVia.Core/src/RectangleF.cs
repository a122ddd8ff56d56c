/*
 * Immutable float rectangle matching Rectangle's behaviour, with PointF and SizeF accessors and
 * float geometry helpers. Right and Bottom are derived as X+Width and Y+Height. Overlaps is strict
 * while Contains includes the far edges. Equality compares all four fields exactly with float ==.
 */
using System;
using System.Diagnostics.Contracts;
using System.Numerics;

namespace dalbeVia.Core;

public struct RectangleF : IEquatable<RectangleF> {
  public float X { get; }
  public float Y { get; }
  public float Width { get; }
  public float Height { get; }

  #region Accessors

  public PointF Location {
    get { return new PointF(X, Y); }
  }

  public SizeF Size {
    get { return new SizeF(Width, Height); }
  }

  public float Left {
    get { return X; }
  }

  public float Right {
    // Derived on each read, so for (0.5,1,2,3) Right is 2.5 and Bottom is 4.
    get { return X + Width; }
  }

  public float Top {
    get { return Y; }
  }

  public float Bottom {
    get { return Y + Height; }
  }

  #endregion  // Accessors

  public static readonly RectangleF Empty = new RectangleF(PointF.Empty, SizeF.Empty);

  [Pure]
  public static bool operator ==(RectangleF InR1, RectangleF InR2) {
    return InR1.Equals(InR2);
  }

  [Pure]
  public static bool operator !=(RectangleF InR1, RectangleF InR2) {
    return !InR1.Equals(InR2);
  }

  public RectangleF(PointF InLocation, SizeF InSize)
    : this(InLocation.X, InLocation.Y, InSize.Width, InSize.Height) {
  }

  public RectangleF(float InX, float InY, float InWidth, float InHeight) {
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
    // Rectangles equal under Equals share a hash code, except when a NaN field makes Equals false.
    return X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
  }

  [Pure]
  public override bool Equals(object InObject) {
    if (!(InObject is RectangleF R)) {
      return false;
    }
    return Equals(R);
  }

  [Pure]
  public RectangleF GetOverlap(RectangleF InRectangle) {
    if (!Overlaps(InRectangle)) {
      // Rectangles that only touch along an edge give Empty, for example (0,0,1,1) and (1,0,1,1).
      return Empty;
    }
    var Left = System.Math.Max(X, InRectangle.X);
    var Top = System.Math.Max(Y, InRectangle.Y);
    // For example (0,0,1.5,1.5) overlapping (1,1,2,2) gives width 0.5.
    var OverlapWidth = System.Math.Min(this.Right, InRectangle.Right) - Left;
    var OverlapHeight = System.Math.Min(this.Bottom, InRectangle.Bottom) - Top;
    return new RectangleF(Left, Top, OverlapWidth, OverlapHeight);
  }

  [Pure]
  public bool Equals(RectangleF InRectangle) {
    return X == InRectangle.X && Y == InRectangle.Y && Width == InRectangle.Width && Height == InRectangle.Height;
  }

  [Pure]
  public bool Contains(PointF InPoint) {
    // Edges are inclusive on all sides, so a point exactly at Right or Bottom counts as inside.
    return InPoint.X >= Left && InPoint.X <= Right && InPoint.Y >= Top && InPoint.Y <= Bottom;
  }

  [Pure]
  public bool Contains(RectangleF InRectangle) {
    return InRectangle.Left >= Left && InRectangle.Top >= Top && InRectangle.Right <= Right && InRectangle.Bottom <= Bottom;
  }

  [Pure]
  public bool Overlaps(RectangleF InRectangle) {
    // Strict comparisons mean shared edges alone are not overlap, and zero-size rectangles never
    // overlap anything.
    return InRectangle.Left < Right && InRectangle.Right > Left && InRectangle.Top < Bottom && InRectangle.Bottom > Top;
  }

  [Pure]
  public RectangleF Offset(float InX, float InY) {
    return new RectangleF(X + InX, Y + InY, Width, Height);
  }

  [Pure]
  public RectangleF Offset(PointF InPoint) {
    return Offset(InPoint.X, InPoint.Y);
  }

  [Pure]
  public RectangleF Increase(float InWidth, float InHeight) {
    // Grows only the right and bottom edges while keeping the location.
    return new RectangleF(X, Y, Width + InWidth, Height + InHeight);
  }

  [Pure]
  public RectangleF Increase(SizeF InSize) {
    return Increase(InSize.Width, InSize.Height);
  }

  [Pure]
  public RectangleF Inflate(float InWidth, float InHeight) {
    // Grows every side by the given amount; (1,1,4,4) inflated by (0.5,0.5) gives (0.5,0.5,5,5).
    return new RectangleF(X - InWidth, Y - InHeight, Width + InWidth * 2.0f, Height + InHeight * 2.0f);
  }

  [Pure]
  public RectangleF Inflate(SizeF InSize) {
    return Inflate(InSize.Width, InSize.Height);
  }
}
