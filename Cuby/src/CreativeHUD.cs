using dalbeVia.Forms;

namespace Cuby
{
	/// <summary>
	/// HUD class used in creative mode.
	/// </summary>
	public class CreativeHUD : HUD
	{
		/// <summary>
		/// Adds nothing to HUD. Its only purpose is to give creative mode its own HUD type.
		/// </summary>
		public CreativeHUD(Desktop Desktop) : base(Desktop)
		{
		}
	}
}
