/*
 * A single dodge direction numbered 1 to 4, with None as 0.
 */
namespace Cuby;


public enum EDodgeType: int {
	None = 0,
	Forward = 1,
	Backward = 2,
	Left = 3,
	Right = 4
}
