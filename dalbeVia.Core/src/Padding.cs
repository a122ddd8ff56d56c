/*
 * Immutable four-sided integer spacing with component-wise arithmetic and value equality. Combined
 * values are derived from the four sides on every read rather than stored.
 */
using System;
using System.Diagnostics.Contracts;

namespace dalbeVia.Core;

public struct Padding : IEquatable<Padding> {
  private readonly int _Left;
  private readonly int _Top;
  private readonly int _Right;
  private readonly int _Bottom;

  public int Left { get { return _Left; } }
  public int Top { get { return _Top; } }
  public int Right { get { return _Right; } }
  public int Bottom { get { return _Bottom; } }
  /// <summary>
  /// Sums opposite sides; for example Padding(2,3,4,5) gives Size (6,8), matching Horizontal 6 and
  /// Vertical 8.
  /// </summary>
  public Size Size { get { return new Size(_Left + _Right, _Top + _Bottom); } }
  public int Horizontal { get { return _Left + _Right; } }
  public int Vertical { get { return _Top + _Bottom; } }
  public static readonly Padding Empty = new Padding(0);

  [Pure]
  public static Padding operator +(Padding InP1, Padding InP2) {
    // Adds side by side with no clamping, so the results of this and subtraction can be negative.
    return new Padding(InP1.Left + InP2.Left, InP1.Top + InP2.Top, InP1.Right + InP2.Right, InP1.Bottom + InP2.Bottom);
  }

  [Pure]
  public static Padding operator -(Padding InP1, Padding InP2) {
    return new Padding(InP1.Left - InP2.Left, InP1.Top - InP2.Top, InP1.Right - InP2.Right, InP1.Bottom - InP2.Bottom);
  }

  [Pure]
  public static bool operator ==(Padding InP1, Padding InP2) {
    return InP1.Equals(InP2);
  }

  [Pure]
  public static bool operator !=(Padding InP1, Padding InP2) {
    return !InP1.Equals(InP2);
  }

  [Pure]
  public static Padding Add(Padding InP1, Padding InP2) {
    return InP1 + InP2;
  }

  [Pure]
  public static Padding Subtract(Padding InP1, Padding InP2) {
    return InP1 - InP2;
  }

  /// <summary>
  /// Sets all four sides to the same value; Empty uses 0.
  /// </summary>
  public Padding(int InAll)
    : this(InAll, InAll, InAll, InAll) {
  }

  public Padding(int InLeft, int InTop, int InRight, int InBottom) {
    _Left = InLeft;
    _Top = InTop;
    _Right = InRight;
    _Bottom = InBottom;
  }

  [Pure]
  public override string ToString() {
    return $"[Left:{_Left},Top:{_Top},Right:{_Right},Bottom:{_Bottom}]";
  }

  [Pure]
  public override int GetHashCode() {
    // Uses all four sides, so paddings that are equal under Equals always hash the same.
    return Left.GetHashCode() ^ Top.GetHashCode() ^ Right.GetHashCode() ^ Bottom.GetHashCode();
  }

  [Pure]
  public override bool Equals(object InObject) {
    if (!(InObject is Padding P)) {
      return false;
    }
    return Equals(P);
  }

  [Pure]
  public bool Equals(Padding InPadding) {
    return Left == InPadding.Left && Top == InPadding.Top && Right == InPadding.Right && Bottom == InPadding.Bottom;
  }
}
