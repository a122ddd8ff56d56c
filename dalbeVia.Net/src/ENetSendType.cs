/*
 * Delivery modes from unreliable to reliable sequenced, with zero meaning unknown.
 */
namespace dalbeVia.Net {
	public enum ENetSendType {
		Unknown = 0,
		Unreliable = 1,
		UnreliableSequenced = 2,
		Reliable = 3,
		ReliableSequenced = 4
	}
}
