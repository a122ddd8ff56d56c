using dalbeVia.Forms;

namespace Cuby;

/// <summary>
/// Block type selector class.
/// </summary>
public class BlockTypeSelector : PictureBox
{
	/// <summary>
	/// Block type ID.
	/// </summary>
	public ushort TypeID;
}
