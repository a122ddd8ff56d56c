/*
 * Key event data raised before a key-down event, carrying the same key and modifiers.
 */
namespace dalbeVia.Core;

public class PreviewKeyDownEventArgs : KeyEventArgs {
  public PreviewKeyDownEventArgs(EInput InKey, EKeyModifiers InModifiers)
    : base(InKey, InModifiers) {
  }
}
