/*
 * Per-type table of variable and method descriptors with a 16-bit id.
 */
using System;

namespace dalbeVia.Net.Replication {
	internal class ReplicatorType {
		public NetMember[] NetVariables;
		public NetMember[] NetMethods;
		public Type Type;
		public UInt16 Id;
	}
}
