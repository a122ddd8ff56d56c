/*
 * Base for components owned by an Actor. The actor forwards tick, physics and world-loaded calls
 * to it, and Tick splits into server or client hooks. It replicates only to its owner, and
 * creation throws unless the owner is an Actor, so OwnerActor is set afterwards.
 */
using System;
using dalbeVia.Net.Replication;

namespace Cuby
{
	public abstract class ActorComponent : NetComponent
	{
		public override bool IsOnlyOwnerReplicated
		{
			get
			{
				return true;
			}
		}
		public Actor OwnerActor
		{
			get
			{
				Actor actor = Owner as Actor;
				return actor;
			}
		}
		public virtual void Tick(float InDeltaTime)
		{
			if (IsServer)
			{
				ServerTick(InDeltaTime);
			}
			else if (IsClient)
			{
				ClientTick(InDeltaTime);
			}
		}
		public virtual void PreTickPhysics()
		{
		}
		public virtual void TickPhysics(float InDeltaTime, EStepFlags InStepFlags)
		{
		}
		public virtual void PostTickPhysics()
		{
		}
		public virtual void OnWorldLoaded(World InWorld)
		{
		}

		protected override void Created()
		{
			base.Created();
			if (OwnerActor == null)
			{
				throw new InvalidOperationException("OwnerActor");
			}
		}
		protected virtual void ServerTick(float InDeltaTime)
		{

		}
		protected virtual void ClientTick(float InDeltaTime)
		{
		}
	}
}
