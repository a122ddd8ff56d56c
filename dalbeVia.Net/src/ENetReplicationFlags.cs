/*
 * Bit flags for replication headers; Replicator shifts them into a header byte's top bit.
 */
using System;
namespace dalbeVia.Net {
	[Flags]
	public enum ENetReplicationFlags {
		None = 0,
		NetOwner = 1 << 0,
	}
}
