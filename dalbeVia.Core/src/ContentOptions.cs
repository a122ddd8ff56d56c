/*
 * Abstract base for per-load options that ContentManager passes through unchanged to loaders.
 */
namespace dalbeVia.Core;

public abstract class ContentOptions {
  protected ContentOptions() {
  }
}
