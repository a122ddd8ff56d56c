using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Crypt;

namespace Cuby
{
	public class KickVoteManager : VoteManager
	{
		public KickVoteManager() : base()
		{
			
		}
	}
}
