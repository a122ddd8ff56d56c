/*
 * Input event kinds as flags; Pressed and Released may be combined.
 */
namespace Cuby;

using System;

[Flags]
public enum EInputType: int {
	Pressed = 1,
	Released = 2
}
