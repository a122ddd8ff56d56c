/*
 * A collection of replicators that can be indexed by a ushort handle.
 */
using System.Collections;

namespace dalbeVia.Net.Replication {
	public interface IReplicatorCollection : ICollection {
		Replicator this[ushort Handle] { get; }
	}
}
