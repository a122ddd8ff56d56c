/*
 * Carries one chat message: its text plus a one-byte type code.
 */
namespace Cuby;

using System;

public struct Chat {
	public string Text;
	public byte Type;
}
