/*
 * A world that gives each player a random spawn view and, on top of the base defaults, shows
 * hidden blocks and turns on auto-saving.
 */
using dalbeVia;
using dalbeVia.Graphics;
using dalbeVia.Net;
using System.Numerics;

namespace Cuby
{
	public class CreativeWorld : CubyWorld
	{
		public CreativeWorld()
		{
		}

		public CreativeWorld(string InName, string InHashText) : base(InName, InHashText)
		{
		}

		public override void GetSpawnView(PlayerState InPS, out Vector3 OutPosition, out Quaternion OutRotation)
		{
			GetRandomSpawnView(InPS, out OutPosition, out OutRotation);
		}

		protected override void SetDefaultProperties()
		{
			// The base defaults apply first, so these two settings override them.
			base.SetDefaultProperties();

			ShowHiddenBlocks = true;
			ShouldAutoSave = true;
		}
	}
}
