/*
 * Movement modifiers as byte-sized bit flags that combine with bitwise OR.
 */
namespace Cuby;

using System;

[Flags]
public enum EHumanMoveFlags: byte {
	None = 0,
	Jump = 1,
	Crouch = 2,
	Walk = 4,
	Haste = 8
}
