/*
 * Vote choices numbered 0 to 2, with For as 0 and Against as 2.
 */
namespace Cuby;


public enum EVoteType: int {
	For = 0,
	Abstain = 1,
	Against = 2
}
