/*
 * Five control states, Normal through Resize, numbered zero to four.
 */
namespace dalbeVia.Forms
{
	public enum EControlState
	{
		Normal,
		Hover,
		Press,
		Drag,
		Resize,
	}
}
