/*
 * Two orientations; Horizontal is zero, so it is the default.
 */
namespace dalbeVia.Forms
{
	public enum EOrientation
	{
		Horizontal,
		Vertical,
	}
}
