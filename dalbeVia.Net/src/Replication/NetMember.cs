/*
 * Holds the reflection data for one replicated member, plus delegates bound per replicator
 * instance to the condition and notify methods named in its attribute. The constructor looks up
 * those methods once; ReplicatorCreated binds them to a new instance and ReplicatorDestroyed drops
 * them. SetOnReplicator writes an incoming value and then calls the notify delegate with the
 * previous value. OnReplicatorCondition lets the condition method decide per connection and
 * defaults to true.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using dalbeVia.Core;

namespace dalbeVia.Net.Replication {
	internal class NetMember {
		private Dictionary<Replicator, Func<NetConnection, Boolean>> _ConditionDelegates;
		private Dictionary<Replicator, Action<Object>> _OnReplicatedDelegates;
		private MethodInfo _ConditionMI;
		private MethodInfo _OnReplicatedMI;

		public MemberInfo MI { get; protected set; }
		public NetAttribute Attrib { get; protected set; }

		public NetMember(MemberInfo InMI, NetAttribute InAttrib) {
			MI = InMI;
			Attrib = InAttrib;

            _ConditionDelegates = new Dictionary<Replicator, Func<NetConnection, Boolean>>();
            _OnReplicatedDelegates = new Dictionary<Replicator, Action<Object>>();

			NetVariableAttribute VarAttrib = InAttrib as NetVariableAttribute;
			// Only instance methods of any visibility are found; GetMethod returns null when the
			// name is absent, and a null MethodInfo disables that hook.
			BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

			if (!String.IsNullOrEmpty(InAttrib.ConditionMethod))
				_ConditionMI = InMI.DeclaringType.GetMethod(InAttrib.ConditionMethod, Flags);

			if (VarAttrib != null && !String.IsNullOrEmpty(VarAttrib.RepNotify))
				_OnReplicatedMI = InMI.DeclaringType.GetMethod(VarAttrib.RepNotify, Flags);
		}

		/// <summary>
		/// Call once per instance before it is used: Dictionary.Add throws on a repeated instance,
		/// and CreateDelegate throws if the method does not match the delegate signature.
		/// </summary>
		public void ReplicatorCreated(Replicator InRep) {
			if (_ConditionMI != null)
				_ConditionDelegates.Add(InRep, (Func<NetConnection, Boolean>)Delegate.CreateDelegate(typeof(Func<NetConnection, Boolean>), InRep, _ConditionMI));

			if (_OnReplicatedMI != null)
				_OnReplicatedDelegates.Add(InRep, (Action<Object>)Delegate.CreateDelegate(typeof(Action<Object>), InRep, _OnReplicatedMI));
		}

		public void ReplicatorDestroyed(Replicator InRep) {
			if (_ConditionMI != null) 
				_ConditionDelegates.Remove(InRep);

			if (_OnReplicatedMI != null)
				_OnReplicatedDelegates.Remove(InRep);
		}

		public void SetOnReplicator(Replicator InRep, Object InValue) {
			Object LastValue = MI.GetVariableValue(InRep);

			MI.SetVariableValue(InRep, InValue);
			OnReplicatorReplicated(InRep, LastValue);
		}

		public Boolean OnReplicatorCondition(Replicator InRep, NetConnection InConnection) {
			Func<NetConnection, Boolean> Delegate;

			if (_ConditionMI == null || !_ConditionDelegates.TryGetValue(InRep, out Delegate))
				return true;

			return Delegate(InConnection);
		}

		private void OnReplicatorReplicated(Replicator InRep, Object InLastValue) {
			Action<Object> Delegate;

			if (_OnReplicatedMI == null || !_OnReplicatedDelegates.TryGetValue(InRep, out Delegate))
				return;

			Delegate(InLastValue);
		}
	}
}
