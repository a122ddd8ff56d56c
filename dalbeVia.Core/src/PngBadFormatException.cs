/*
 * Exception type for PNG data with an invalid format.
 */
using System;

namespace dalbeVia.Core;

public class PngBadFormatException : Exception {
  public PngBadFormatException() {
  }

  public PngBadFormatException(string InMessage)
    : base(InMessage) {
  }
}
