/*
 * Mutable, serializable copy of Rectangle; FromRectangle and ToRectangle copy location and size
 * both ways.
 */
using System;
using System.Diagnostics.Contracts;

namespace dalbeVia.Core;

[Serializable]
public struct RectangleS {
  public int X { get; set; }
  public int Y { get; set; }
  public int Width { get; set; }
  public int Height { get; set; }

  [Pure]
  public static RectangleS FromRectangle(Rectangle InRectangle) {
    return new RectangleS(InRectangle.X, InRectangle.Y, InRectangle.Width, InRectangle.Height);
  }

  [Pure]
  public Rectangle ToRectangle() {
    return new Rectangle(X, Y, Width, Height);
  }

  private RectangleS(int InX, int InY, int InWidth, int InHeight) {
    X = InX;
    Y = InY;
    Width = InWidth;
    Height = InHeight;
  }
}
