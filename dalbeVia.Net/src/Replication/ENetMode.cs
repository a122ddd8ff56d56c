/*
 * The role this process plays in replication, which Replicator compares against each net method's
 * target.
 */
namespace dalbeVia.Net.Replication {
	public enum ENetMode {
		None,
		Client,
		Server,
		Peer,
	}
}
