/*
 * Peer variant whose remote side may not open channels.
 */
namespace dalbeVia.Net
{
	public class NetServer : NetPeer
	{
		public override bool CanRemoteOpenChannel => false;

		public NetServer(NetPeerConfiguration InConfig) : base(InConfig)
		{
		}
	}
}
