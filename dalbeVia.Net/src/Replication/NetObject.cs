/*
 * A replicator that owns a replication channel and keeps a list of attached components. Setup
 * builds the component list, takes the channel handle and turns replication on before the base
 * setup runs. That order matters because the base setup creates the default components, which add
 * themselves to the list, and it reads CanReplicate, which needs Replicates. The Spawn helpers
 * forward to the replication manager with this object's network owner. Outgoing data and create
 * info carry the channel handle.
 */
using dalbeVia.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace dalbeVia.Net.Replication {
	public abstract class NetObject : Replicator {
		private List<NetComponent> _Components;

		public ReadOnlyCollection<NetComponent> Components { get; private set; }
		public override bool CanReplicate {
			get {
				return Replicates && base.CanReplicate;
			}
		}
		public NetChannelHandle ChannelHandle { get; private set; }
		public bool Replicates { get; set; }
		
		/// <summary>
		/// Spawns T with this object's network owner and this object as its owner; the result is
		/// null if the spawned replicator is not a T.
		/// </summary>
		public T CreateComponent<T>(params object[] InParams) where T : NetComponent {
			return RepManager.SpawnReplicator_Internal(typeof(T), NetOwner, this, InParams) as T;
		}

		public T Spawn<T>() where T : NetObject { return RepManager.Spawn<T>(NetOwner, this); }
		public T Spawn<T>(NetObject InOwner) where T : NetObject { return RepManager.Spawn<T>(NetOwner, InOwner); }
		public T Spawn<T>(NetObject InOwner, params object[] InParameters) where T : NetObject { return RepManager.Spawn<T>(NetOwner, InOwner, InParameters); }
		public NetObject Spawn(Type InSpawnType) { return RepManager.Spawn(InSpawnType, NetOwner, this); }
		public NetObject Spawn(Type InSpawnType, NetObject InOwner) { return RepManager.Spawn(InSpawnType, NetOwner, InOwner); }
		public NetObject Spawn(Type InSpawnType, NetObject InOwner, params object[] InParameters) { return RepManager.Spawn(InSpawnType, NetOwner, InOwner, InParameters); }

		/// <summary>
		/// Clears Replicates and sets Id to zero, so CanReplicate stays false from then on, and
		/// reports the object to the manager as destroyed.
		/// </summary>
		public void StopReplication() {
			Replicates = false;
			RepManager.ReplicatorDestroyed_Internal(this);
			SetID_Internal(0);
		}
		internal override void Setup_Internal(ReplicatorSetupParams InParams) {
			_Components = new List<NetComponent>();
			Components = new ReadOnlyCollection<NetComponent>(_Components);
			ChannelHandle = InParams.Handle;
			Replicates = true;
			base.Setup_Internal(InParams);
		}
		internal override void PreCreated_Internal(ReplicatorSetupParams InParams) {
			base.PreCreated_Internal(InParams);
			CreateDefaultComponents(InParams.ConstructorParams);
		}
		internal void AddComponent_Internal(NetComponent InComponent) {
			_Components.Add(InComponent);
		}
		internal void RemoveComponent_Internal(NetComponent InComponent) {
			_Components.Remove(InComponent);
		}

		/// <summary>
		/// Every component is warned first and only then disposed. On a client, only components
		/// whose Id is zero are disposed here. Both passes walk backwards so that indices stay
		/// valid if a component drops itself from the list, as NetComponent.Destroyed does.
		/// </summary>
		protected override void Dispose(bool InDisposing) {
			if (InDisposing) {
				for (int i = _Components.Count - 1; i >= 0; --i) {
					_Components[i].OwnerDisposing();
				}
				for (int i = _Components.Count - 1; i >= 0; --i) {
					NetComponent c = _Components[i];
					if (IsServer || c.Id == 0)
						_Components[i].Dispose();
				}
			}
			base.Dispose(InDisposing);
		}
		/// <summary>
		/// Create info is the base type id followed by the 16-bit channel handle.
		/// </summary>
		protected override void AppendCreateInfo(NetBuffer InBuffer) {
			base.AppendCreateInfo(InBuffer);
			InBuffer.AppendUInt16(ChannelHandle.Handle);
		}
		protected override void ReplicateData(NetBuffer InBuffer, ENetSendType InSendType, NetConnection InReceiver) {
			RepManager.NetController.SendTo(ChannelHandle, InBuffer, InSendType, InReceiver);
		}
		protected virtual void CreateDefaultComponents(object[] InParams) { }
	}
}
