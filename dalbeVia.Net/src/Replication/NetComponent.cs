/*
 * A replicator that belongs to a NetObject. It adds itself to its owner's component list when
 * created or attached, removes itself when destroyed or moved to another owner, and sends its data
 * over the owner's channel.
 */
using dalbeVia.Core;
namespace dalbeVia.Net.Replication {
	public abstract class NetComponent : Replicator {
		public virtual void OwnerDisposing() {
		}
		public void AttachTo(NetObject InOwner) {
			Owner?.RemoveComponent_Internal(this);
			SetOwner_Internal(InOwner);
			Owner?.AddComponent_Internal(this);
		}

		protected override void Created() {
			base.Created();
			Owner.AddComponent_Internal(this);
		}
		protected override void Destroyed() {
			base.Destroyed();
			Owner?.RemoveComponent_Internal(this);
		}
		protected override void ReplicateData(NetBuffer InBuffer, ENetSendType InSendType, NetConnection InReceiver) {
			RepManager.NetController.SendTo(Owner.ChannelHandle, InBuffer, InSendType, InReceiver);
		}
	}
}
