/*
 * Lifecycle states of a connection, from connecting through disconnected.
 */
namespace dalbeVia.Net {
	public enum ENetStatus {
		Connecting,
		Connected,
		Disconnecting,
		Disconnected,
	}
}
