/*
 * Exception type for PNG data whose chunks arrive in an unexpected order.
 */
using System;

namespace dalbeVia.Core;

public class PngBadChunkOrderException : Exception {
  public PngBadChunkOrderException() {
  }

  public PngBadChunkOrderException(string InMessage)
    : base(InMessage) {
  }
}
