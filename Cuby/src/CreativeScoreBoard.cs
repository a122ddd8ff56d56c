using dalbeVia.Forms;

namespace Cuby
{
	/// <summary>
	/// Basic scoreboard form that has been setup for creative games.
	/// </summary>
	public class CreativeScoreBoard : TeamScoreBoard
	{
		#region Initialization
		public CreativeScoreBoard(Desktop InDesktop) : base(InDesktop)
		{
		}
		#endregion
	}
}
