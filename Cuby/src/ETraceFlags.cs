/*
 * Flags narrowing a trace; each is a separate bit, so they combine.
 */
namespace Cuby;

using System;

[Flags]
public enum ETraceFlags: int {
	None = 0,
	OnlyColliders = 1,
	OnlyWorld = 2,
	OnlyVisible = 4,
	FastActorCollision = 8
}
