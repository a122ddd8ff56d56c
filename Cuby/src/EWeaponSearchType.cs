/*
 * Ways to pick a weapon: a relative step, either end, or an index.
 */
namespace Cuby;

using System;

public enum EWeaponSearchType: int {
	Next,
	Prev,
	First,
	Last,
	Index
}
