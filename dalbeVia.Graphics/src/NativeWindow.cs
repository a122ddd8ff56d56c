/*
 * Abstract base for platform windows; only forwards options to Window.
 */
namespace dalbeVia.Graphics;

////////////////

public abstract class NativeWindow : Window {
  protected NativeWindow(WindowOptions InWindowOptions) : base(InWindowOptions) {
  }
}
