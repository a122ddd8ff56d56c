/*
 * Dodge directions as bit flags, so several directions can be set together.
 */
namespace Cuby;

using System;

[Flags]
public enum EDodgeFlags: int {
	None = 0,
	Forward = 1,
	Backward = 2,
	Left = 4,
	Right = 8
}
