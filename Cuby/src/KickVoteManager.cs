/*
 * Vote manager for kick votes; it adds nothing to the base behaviour.
 */
using dalbeVia;
using dalbeVia.Config;

namespace Cuby
{
	public class KickVoteManager : VoteManager
	{
		public KickVoteManager() : base()
		{
			
		}
	}
}
