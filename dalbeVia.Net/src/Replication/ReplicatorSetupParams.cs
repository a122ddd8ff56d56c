/*
 * Everything Replicator.Setup_Internal needs: manager, owners, id, type metadata, channel, buffer
 * and constructor arguments.
 */
namespace dalbeVia.Net.Replication {
	struct ReplicatorSetupParams {
		public object[] ConstructorParams;
		public ReplicationManager Manager;
		public NetChannelHandle Handle;
		public NetConnection NetOwner;
		public NetObject Owner;
		public NetBuffer Buffer;
		public ReplicatorType RepType;
		public ushort Id;
	}
}
