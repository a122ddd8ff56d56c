/*
 * Replication message kinds; the value fills the low bits of the header's type byte.
 */
namespace dalbeVia.Net.Replication {
	enum ENetReplicationType {
		Create = 0,
		Destroy = 1,
		NetVariables = 2,
		NetCall = 3,
	}
}
