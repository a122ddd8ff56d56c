/*
 * Step position flags; First and Last can both be set on one step.
 */
namespace Cuby;

using System;

[Flags]
public enum EStepFlags: int {
	None = 0,
	First = 1,
	Last = 2
}
