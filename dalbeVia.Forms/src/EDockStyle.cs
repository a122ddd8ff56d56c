/*
 * Docking choices: None (zero, the default), four edges, and Fill.
 */
namespace dalbeVia.Forms
{
	public enum EDockStyle
	{
		None,
		Top,
		Bottom,
		Left,
		Right,
		Fill,
	}
}
