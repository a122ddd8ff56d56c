/*
 * Exception type for PNG data with an invalid header.
 */
using System;

namespace dalbeVia.Core;

public class PngBadHeaderException : Exception {
  public PngBadHeaderException() {
  }

  public PngBadHeaderException(string InMessage)
    : base(InMessage) {
  }
}
