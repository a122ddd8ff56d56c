using System;
using System.Numerics;

namespace dalbeVia.Graphics;

// The exception that is thrown when the format of the data
// in the file does not match what we expect.
public class ObjBadFormatException : FormatException { }

// The exception that is thrown when no parser was found
// for a line in the file.
public class ObjNoParserFoundException : ObjBadFormatException { }
