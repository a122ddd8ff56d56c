/*
 * Links one replicator instance to one of its member descriptors.
 */
namespace dalbeVia.Net.Replication {
	internal class ReplicatorMember {
		public Replicator Rep;
		public NetMember Member;

		public ReplicatorMember(Replicator InRep, NetMember InMember) {
			Rep = InRep;
			Member = InMember;
		}
	}
}
