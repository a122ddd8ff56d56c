/*
 * Block property bit flags; each value is a power of two, so they combine.
 */
namespace Cuby;

using System;
using System.Numerics;

[Flags]
public enum EBlockFlags: int {
	None = 0,
	Permanent = 1,
	Blocking = 2,
	Hidden = 4
}
