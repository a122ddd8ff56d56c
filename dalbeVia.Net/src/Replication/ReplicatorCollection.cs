/*
 * Stores live replicators by ushort id, hands out ids on the server and holds references to
 * replicators that have not been created yet. New ids come from the free list first, otherwise
 * from the reserved count plus the current count. Pending references are keyed by the awaited id
 * and are applied and dropped once that replicator is created.
 */
using dalbeVia.Core;
using System;
using System.Collections;
using System.Collections.Generic;

namespace dalbeVia.Net.Replication
{
	internal class ReplicatorCollection : IReplicatorCollection
	{
		#region Variables

		private readonly Dictionary<ushort, Replicator> Replicatables;
		private readonly Dictionary<ushort, List<ReplicatorMember>> PendingValues;
		private readonly List<ushort> FreeHandles;

		private ushort MaxHandles;
		private ushort NumReservedHandles;
		#endregion

		#region PropertiesAndEvents

		public Replicator this[ushort Handle]
		{
			get
			{
				// An unknown id gives null.
				Replicatables.TryGetValue(Handle, out var _Result);
				return _Result;
			}
		}

		public object SyncRoot { get { return this; } }

		public int Count { get { return Replicatables.Count; } }

		public bool IsSynchronized { get { return false; } }

		/// <summary>
		/// With 65535 handles and 1 reserved, the collection is full at 65534 entries.
		/// </summary>
		public bool IsFull { get { return NumReservedHandles + Replicatables.Count >= MaxHandles; } }

		#endregion

		#region Methods

		public ReplicatorCollection(ushort InMaxHandles, ushort InNumReservedHandles)
		{
			Replicatables = new Dictionary<ushort, Replicator>();
			PendingValues = new Dictionary<ushort, List<ReplicatorMember>>();
			FreeHandles = new List<ushort>();

			MaxHandles = InMaxHandles;
			NumReservedHandles = InNumReservedHandles;
		}

		public IEnumerator GetEnumerator()
		{
			foreach (KeyValuePair<ushort, Replicator> pair in Replicatables)
				yield return pair.Value;
		}

		public void CopyTo(Array InArray, int InIndex)
		{
			int i = 0;
			foreach (KeyValuePair<ushort, Replicator> pair in Replicatables)
				InArray.SetValue(pair.Value, InIndex + i++);
		}

		public void Add(Replicator InRep)
		{
			if ((InRep == null) || IsFull || Replicatables.ContainsKey(InRep.Id))
				return;

			Replicatables.Add(InRep.Id, InRep);
		}

		/// <summary>
		/// Only a server returns the id to the free list, and nothing happens without a RepManager.
		/// </summary>
		public void Remove(Replicator InRep)
		{
			if ((InRep == null) || (InRep.RepManager == null))
				return;

			Replicatables.Remove(InRep.Id);
			if (InRep.RepManager.NetMode == ENetMode.Server)
				FreeHandles.Add(InRep.Id);
		}

		/// <summary>
		/// Disposes one entry at a time and starts a new enumeration each pass, so the dictionary
		/// is not changed mid-enumeration. The loop ends only once every entry is gone, so it
		/// depends on Dispose removing the entry.
		/// </summary>
		public void Clear()
		{
			while (Replicatables.Count > 0)
				foreach (var pair in Replicatables)
				{
					pair.Value.Dispose();
					break;
				}

			FreeHandles.Clear();
			PendingValues.Clear();
		}

		//Can fail and get the same value twice, but it is realy unlikely and only causes
		//unreferenceable replicators
		public ushort GetNewHandle()
		{
			// With 1 reserved and 5 live replicators, the new handle is 6.
			if (FreeHandles.Count == 0)
				return (ushort)(NumReservedHandles + Replicatables.Count);

			ushort handle = FreeHandles[0];
			FreeHandles.RemoveAt(0);
			return handle;
		}

		//There could be multiple members referencing the same replicator not created yet
		public void AddPendingValue(NetMember InMember, Replicator InRep, ushort InID)
		{
			ReplicatorMember repMember = new ReplicatorMember(InRep, InMember);
			if (PendingValues.TryGetValue(InID, out List<ReplicatorMember> members))
				members.Add(repMember);
			else
				PendingValues.Add(InID, new List<ReplicatorMember>() { repMember });
		}

		/// <summary>
		/// Assigns the new replicator only to members whose type is its type or a base of it; other
		/// pending entries for the id are dropped with the rest.
		/// </summary>
		public void SetPendingValues(Replicator InValue)
		{
			if (InValue == null)
				return;

			if (!PendingValues.TryGetValue(InValue.Id, out List<ReplicatorMember> members))
				return;

			Type repType = InValue.GetType();
			foreach (ReplicatorMember repMember in members)
			{
				Type type = repMember.Member.MI.GetVariableType();
				if ((repType == type) || (repType.IsSubclassOf(type)))
					repMember.Member.SetOnReplicator(repMember.Rep, InValue);
			}

			PendingValues.Remove(InValue.Id);
		}
		#endregion
	}
}
