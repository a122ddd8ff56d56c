namespace dalbeVia.Graphics;

////////////////

public struct WindowOptions {
  public EWindowStartPosition StartPosition;

  public EWindowBorderStyle BorderStyle;

  public EWindowState State;

  /// <summary>
  /// Used only when StartPosition is Manual.
  /// </summary>
  public int ManualX;

  /// <summary>
  /// Used only when StartPosition is Manual.
  /// </summary>
  public int ManualY;

  public bool MinimizeBox;

  public bool MaximizeBox;

  public bool IsEventRendered;

  /// <summary>
  /// Defaults give a centered, sizable, normal-state window with both caption boxes enabled and
  /// messages drained in a loop rather than one per read.
  /// </summary>
  public static readonly WindowOptions Default = new WindowOptions() {
    StartPosition = EWindowStartPosition.CenterScreen,
    BorderStyle = EWindowBorderStyle.Sizable,
    State = EWindowState.Normal,
    ManualX = 0,
    ManualY = 0,
    MinimizeBox = true,
    MaximizeBox = true,
    IsEventRendered = false,
  };
}
