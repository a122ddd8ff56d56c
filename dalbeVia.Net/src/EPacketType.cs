/*
 * Tags for transport packets: handshake, public keys, channels, pings and data.
 */
namespace dalbeVia.Net {
	public enum EPacketType {
		Unknown,
		Acknowledge,
		RequestPublicKey,
		PublicKey,
		Connect,
		ConnectAccept,
		Disconnect,
		OpenChannel,
		CloseChannel,
		Ping,
		Pong,
		Data,
	}
}
