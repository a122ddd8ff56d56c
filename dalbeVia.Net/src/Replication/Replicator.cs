/*
 * Base class for objects whose NetVariable members and NetMethod calls are mirrored across
 * connections through a ReplicationManager. Setup_Internal must run exactly once before anything
 * else. It stores the manager, owners, Id and type metadata, runs the matching constructor,
 * registers with the manager, applies any initial variable buffer, then calls PreCreated_Internal
 * and Created. Each tick drains queued CreatedFor notifications. At the update interval it sends
 * changed variables to each relevant connection, grouped by send type. The last values sent to
 * each connection decide what counts as changed, and they also record which connections the object
 * is currently relevant to.
 */
using System.Collections.Generic;
using dalbeVia.Core;
using System;
using System.Reflection;
namespace dalbeVia.Net.Replication {
	public abstract class Replicator : CoreDisposable {
		/// <summary>
		/// Holds, per connection, the last value sent for each variable index; a connection's
		/// presence as a key marks it as one this object was relevant to.
		/// </summary>
		private Dictionary<NetConnection, object[]> _LastNetValues;
		/// <summary>
		/// Connections queued by CreatedFor_Internal; they are handled on the next tick in arrival
		/// order.
		/// </summary>
		private List<NetConnection> _CreatedForQueue;
		private ReplicatorType _ReplicatedType;
		/// <summary>
		/// Accumulates tick time toward _NetUpdateTime, the number of seconds between variable
		/// sends.
		/// </summary>
		private float _NetUpdateTimer;
		private float _NetUpdateTime;
		[NetVariable(SendType = ENetSendType.ReliableSequenced, RepNotify = "OnRepOwner")]
		public NetObject Owner {
			get;
			private set;
		}
		/// <summary>
		/// Frequency and period are reciprocals: setting 20 stores a 0.05 s period, and the getter
		/// converts back and truncates to an int.
		/// </summary>
		public virtual int NetUpdateFrequency { get { return (int)(1.0f / _NetUpdateTime); } set { _NetUpdateTime = 1.0f / value; } }
		public virtual bool CanReplicate {
			get {
				// Replication needs an object that is set up and not disposed, has a nonzero Id
				// and has at least one connection; StopReplication makes the Id zero.
				return !IsDisposed && IsNetSetup && RepManager.NetController.Connections.Count > 0 && Id != 0;
			}
		}
		public float NetUpdateTime { get { return _NetUpdateTime; } }
		public bool IsClient { get { return RepManager.NetMode == ENetMode.Client; } }
		public bool IsServer { get { return RepManager.NetMode == ENetMode.Server; } }

		public ReplicationManager RepManager {
			get;
			private set;
		}
		public NetConnection NetOwner {
			get;
			private set;
		}
		public ushort Id {
			get;
			private set;
		}
		public bool IsNetSetup {
			get;
			private set;
		}
		public virtual bool IsOnlyOwnerReplicated { get { return false; } }
		/// <summary>
		/// Relevant to every connection unless IsOnlyOwnerReplicated is overridden to true, in
		/// which case only to NetOwner.
		/// </summary>
		public virtual bool IsRelevantTo(NetConnection InConnection) {
			return !IsOnlyOwnerReplicated || InConnection == NetOwner;
		}
		/// <summary>
		/// Reports only changes of relevance to the manager. Gaining relevance does not add a row;
		/// the row appears when values are next written. Losing relevance drops the stored values,
		/// so every variable is resent if the object becomes relevant again.
		/// </summary>
		public virtual void CheckRelevantTo(NetConnection InConnection) {
			bool wasRelevant = _LastNetValues.ContainsKey(InConnection);
			bool isRelevant = IsRelevantTo(InConnection);
			if (isRelevant != wasRelevant) {
				if (isRelevant) {
					RepManager.ReplicatorRelevantFor_Internal(this, InConnection);
				} else {
					RepManager.ReplicatorIrrelevantFor_Internal(this, InConnection);
					_LastNetValues.Remove(InConnection);
				}
			}
		}
		
		/// <summary>
		/// Finds the delegate's method by name among at most the first 255 net methods and forwards
		/// its index; overloads sharing a name resolve to the first, and no match does nothing.
		/// </summary>
		public void NetCall(Delegate InNetMethodDelegate, params object[] InParameters) {
			if (RepManager.DebugStop)
				return;
			byte length = (byte)Math.Min(_ReplicatedType.NetMethods.Length, 255);
			for (byte i = 0; i < length; ++i) {
				NetMember replicatedMethod = _ReplicatedType.NetMethods[i];
				if (InNetMethodDelegate.Method.Name == replicatedMethod.MI.Name) {
					NetCall(i, InParameters);
					return;
				}
			}
		}
		/// <summary>
		/// If the method's target mode equals this process's mode, it runs locally. Otherwise a
		/// NetCall buffer goes to NetOwner, or to every connection when there is no NetOwner. The
		/// buffer holds the header, the method index and each argument written by its declared
		/// parameter type. A wrong argument count is dropped without any message.
		/// </summary>
		public void NetCall(byte InNetMethodIndex, params object[] InParameters) {
			if (RepManager.DebugStop)
				return;
			// InNetMethodIndex must be a valid index into NetMethods.
			NetMember method = _ReplicatedType.NetMethods[InNetMethodIndex];
			NetMethodAttribute attrib = method.Attrib as NetMethodAttribute;

			if (!CanReplicate) {
				RepManager.NetController.NetLog?.WriteLine($"NetCall {method.MI.Name} on {GetType()} that can't be replicated", ELogType.Warning);
				return;
			}

			MethodInfo minfo = method.MI as MethodInfo;
			ParameterInfo[] parameters = minfo.GetParameters();
			if (parameters.Length != InParameters.Length)
				return;

			if (IsCorrectPlatform(attrib.Target)) {
				minfo.Invoke(this, InParameters);
			} else {
				// A null setup connection leaves the NetOwner flag clear, and a NetCall header
				// carries no create info.
				NetBuffer buffer = CreateReplicationBuffer_Internal(ENetReplicationType.NetCall, null);
				buffer.AppendByte(InNetMethodIndex);
				for (int i = 0; i < InParameters.Length; ++i) {
					buffer.AppendCustomObject(RepManager, parameters[i].ParameterType, InParameters[i]);
				}
				if (NetOwner == null) {
					foreach (NetConnection connection in RepManager.NetController.Connections) {
						SendNetCall(method, connection, attrib.SendType, buffer);
					}
				} else {
					SendNetCall(method, NetOwner, attrib.SendType, buffer);
				}
			}
		}
		/// <summary>
		/// Throws if called a second time. The fields are set before the constructor is matched, so
		/// the constructor already sees RepManager, the owners and Id. The manager and the member
		/// hooks learn of the object before the initial buffer is applied. PreCreated_Internal runs
		/// after the values are in place, followed by Created.
		/// </summary>
		internal virtual void Setup_Internal(ReplicatorSetupParams InParams) {
			if (IsNetSetup)
				throw new InvalidOperationException("IsNetSetup");
			RepManager = InParams.Manager;
			NetOwner = InParams.NetOwner;
			Owner = InParams.Owner;
			Id = InParams.Id;
			_LastNetValues = new Dictionary<NetConnection, object[]>();
			_CreatedForQueue = new List<NetConnection>();
			_ReplicatedType = InParams.RepType;
			IsNetSetup = true;

			SetDefaultProperties();
			ObjectManager.CallMatchingConstructor(this, InParams.ConstructorParams);

			RepManager.ReplicatorCreated_Internal(this);
			foreach (NetMember member in _ReplicatedType.NetVariables) {
				member.ReplicatorCreated(this);
			}
			foreach (NetMember member in _ReplicatedType.NetMethods) {
				member.ReplicatorCreated(this);
			}

			// Does nothing when the buffer is null, or when CanReplicate is false, for example
			// while there are no connections.
			UpdateFromBuffer_Internal(InParams.Buffer);
			PreCreated_Internal(InParams);
			Created();
		}
		internal virtual void PreCreated_Internal(ReplicatorSetupParams InParams) {
			
		}
		/// <summary>
		/// Queued CreatedFor calls run even when replication is off. The timer subtracts the period
		/// instead of resetting, so leftover time carries over: with a 0.1 s period and 0.15 s
		/// elapsed, 0.05 s count toward the next send. At most one send happens per tick.
		/// </summary>
		internal virtual void Tick_Internal(float InDeltaTime) {
			while (_CreatedForQueue.Count > 0) {
				CreatedFor(_CreatedForQueue[0]);
				_CreatedForQueue.RemoveAt(0);
			}

			if (!CanReplicate) return;
			_NetUpdateTimer += InDeltaTime;
			if (_NetUpdateTimer >= _NetUpdateTime) {
				_NetUpdateTimer -= _NetUpdateTime;
				SendNetVariables();
			}
		}
		/// <summary>
		/// The header is one byte holding the replication type plus the NetOwner flag in bit 7,
		/// followed by the 16-bit Id. For example, Create (0) for the owner's connection gives 0 +
		/// (1 &lt;&lt; 7) = 128. Create messages add the create info and, when a setup connection
		/// is given, the current value of every variable.
		/// </summary>
		internal NetBuffer CreateReplicationBuffer_Internal(ENetReplicationType InType, NetConnection InSetupConnection) {
			NetBuffer buffer = new NetBuffer(Array.Empty<byte>());
			ENetReplicationFlags flags = ENetReplicationFlags.None;
			if (InSetupConnection != null && InSetupConnection == NetOwner)
				flags |= ENetReplicationFlags.NetOwner;
			byte type = (byte)((byte)InType + ((byte)flags << 7));
			buffer.AppendByte(type);
			buffer.AppendUInt16(Id);
			if(InType == ENetReplicationType.Create) {
				AppendCreateInfo(buffer);
				AppendAllVariablesToBuffer(buffer, InSetupConnection);
			}
			return buffer;
		}
		/// <summary>
		/// Reads pairs of an index byte and a value until the buffer is empty or an index past the
		/// variable table ends reading. A null value is skipped for value types but assigned for
		/// reference types. A replicator reference that arrives as a ushort id is handed to the
		/// manager as pending instead of being set.
		/// </summary>
		internal void UpdateFromBuffer_Internal(NetBuffer InBuffer) {
			if (InBuffer == null || !CanReplicate)
				return;
			while (InBuffer.BytesToRead > 0) {
				byte id = InBuffer.ReadByte();
				if (id >= _ReplicatedType.NetVariables.Length)
					break;
				NetMember member = _ReplicatedType.NetVariables[id];
				Type memberType = member.MI.GetVariableType();
				object memberValue = InBuffer.ReadCustomObject(RepManager, memberType);
				if (!memberType.IsValueType || memberValue != null) {
					if (!memberType.IsValueType && RepManager.IsReplicatorType_Internal(memberType) && memberValue != null && memberValue is ushort) {
						RepManager.AddPendingReplicatorValue_Internal(member, this, (ushort)memberValue);
					} else {
						member.SetOnReplicator(this, memberValue);
					}
				}
			}
		}
		/// <summary>
		/// Reads the method index and then one value per parameter by declared type. It returns
		/// without invoking if the index is out of range, this process is not the target, the
		/// buffer runs out, or a parameter that is neither a replicator nor a Type decodes as null.
		/// A replicator parameter that arrives as a ushort id is passed as null.
		/// </summary>
		internal void ExecuteNetCall_Internal(NetBuffer InBuffer) {
			byte id = InBuffer.ReadByte();
			if (id >= _ReplicatedType.NetMethods.Length)
				return;
			NetMember method = _ReplicatedType.NetMethods[id];
			NetMethodAttribute attrib = method.Attrib as NetMethodAttribute;
			if (!IsCorrectPlatform(attrib.Target))
				return;
			MethodInfo minfo = method.MI as MethodInfo;
			ParameterInfo[] parameters = minfo.GetParameters();
			object[] values = new object[parameters.Length];
			int valueCount = 0;
			for (int i = 0; i < parameters.Length; ++i) {
				if (InBuffer.BytesToRead <= 0) break;
				Type t = parameters[i].ParameterType;
				object param = InBuffer.ReadCustomObject(RepManager, t);
				bool isReplicatorType = RepManager.IsReplicatorType_Internal(t);
				if (!isReplicatorType && t != typeof(Type) && param == null) {
					break;
				}
				if (isReplicatorType && param is ushort) {
					param = null;
				}
				values[valueCount++] = param;
			}
			if (valueCount != parameters.Length) {
				return;
			}
			minfo.Invoke(this, values);
		}
		/// <summary>
		/// Queued rather than called, so CreatedFor runs on the next Tick_Internal.
		/// </summary>
		internal void CreatedFor_Internal(NetConnection InConnection) {
			_CreatedForQueue.Add(InConnection);
		}
		internal void SetOwner_Internal(NetObject InOwner) {
			Owner = InOwner;
		}
		internal void SetID_Internal(ushort InID) {
			Id = InID;
		}

		/// <summary>
		/// Only the disposing path unregisters from the manager, releases the member hooks and
		/// calls Destroyed.
		/// </summary>
		protected override void Dispose(bool InDisposing) {
			if (InDisposing) {
				RepManager.ReplicatorDestroyed_Internal(this);
				foreach (NetMember member in _ReplicatedType.NetVariables) {
					member.ReplicatorDestroyed(this);
				}
				foreach (NetMember member in _ReplicatedType.NetMethods) {
					member.ReplicatorDestroyed(this);
				}
				Destroyed();
			}
		}

		protected virtual void AppendCreateInfo(NetBuffer InBuffer) {
			InBuffer.AppendUInt16(_ReplicatedType.Id);
		}

		protected virtual void SetDefaultProperties() {
			_NetUpdateTime = 0.1f;
		}
		protected virtual void CreatedFor(NetConnection InConnection) { }
		protected virtual void PreCreated() { }
		protected virtual void Created() { }
		protected virtual void Destroyed() { }
		protected virtual void OnRepOwner(object InLastValue) { }

		/// <summary>
		/// Subclasses route a finished buffer to a single receiver over their channel.
		/// </summary>
		protected abstract void ReplicateData(NetBuffer InBuffer, ENetSendType InSendType, NetConnection InReceiver);

		/// <summary>
		/// A net method runs where its target mode equals the manager's mode; any other process
		/// sends it over the network.
		/// </summary>
		private bool IsCorrectPlatform(ENetMode InTargetNetMode) {
			return RepManager.NetMode == InTargetNetMode;
		}

		/// <summary>
		/// Writes an index byte and a value for each variable of the given send type that applies.
		/// OnlyInitial variables are written only during setup and OnlyOwner variables only to
		/// NetOwner. A value that is a replicator is written only if it is relevant to the
		/// connection. During setup every matching value is written; otherwise a value is written
		/// only if it differs from the last one sent (by Equals, with a change to null counting)
		/// and passes the member's condition. Each written value becomes the new last value, and
		/// the method returns whether anything was written.
		/// </summary>
		private bool AppendVariablesToBuffer(NetBuffer InBuffer, ENetSendType InSendType, NetConnection InConnection, bool InIsNetSetup) {
			bool wroteSomething = false;
			_LastNetValues.TryGetValue(InConnection, out object[] lastValues);
			// A connection's first row is all null, so any non-null value counts as changed.
			if (lastValues == null) {
				lastValues = new object[_ReplicatedType.NetVariables.Length];
				_LastNetValues.Add(InConnection, lastValues);
			}
			for (byte i = 0; i < _ReplicatedType.NetVariables.Length; ++i) {
				NetMember member = _ReplicatedType.NetVariables[i];
				NetVariableAttribute attrib = member.Attrib as NetVariableAttribute;
				if (InIsNetSetup || !attrib.OnlyInitial) {
					if (attrib.SendType == InSendType) {
						if (!attrib.OnlyOwner || InConnection == NetOwner) {

							object currentValue = member.MI.GetVariableValue(this);
							object lastValue = lastValues[i];
							bool isRelevant = true;
							if(currentValue is Replicator rep) {
								if(!rep.IsRelevantTo(InConnection)) {
									isRelevant = false;
								}
							}

							if (isRelevant) {
								bool isDifferent = false;
								if (!InIsNetSetup) {
									if (currentValue != null || lastValue != null) {
										if (currentValue == null) {
											isDifferent = true;
										} else if(!currentValue.Equals(lastValue)) {
											isDifferent = true;
										}
									}
								}

								if(!InIsNetSetup && isDifferent) {
									isDifferent = member.OnReplicatorCondition(this, InConnection);
								}

								if (InIsNetSetup || isDifferent) {
									InBuffer.AppendByte(i);
									InBuffer.AppendCustomObject(RepManager, member.MI.GetVariableType(), currentValue);
									lastValues[i] = currentValue;
									wroteSomething = true;
								}
							}
						}
					}
				}
			}
			return wroteSomething;
		}
		/// <summary>
		/// Writes the send types in a fixed order, Unreliable through ReliableSequenced, into one
		/// create buffer.
		/// </summary>
		private void AppendAllVariablesToBuffer(NetBuffer InBuffer, NetConnection InConnection) {
			if (InConnection == null || _ReplicatedType.NetVariables.Length == 0)
				return;
			AppendVariablesToBuffer(InBuffer, ENetSendType.Unreliable, InConnection, true);
			AppendVariablesToBuffer(InBuffer, ENetSendType.UnreliableSequenced, InConnection, true);
			AppendVariablesToBuffer(InBuffer, ENetSendType.Reliable, InConnection, true);
			AppendVariablesToBuffer(InBuffer, ENetSendType.ReliableSequenced, InConnection, true);
		}
		/// <summary>
		/// Each connection and send type gets its own buffer, so each group goes out with its own
		/// delivery mode, and a group with no changes sends nothing.
		/// </summary>
		private void SendNetVariables() {
			if (_ReplicatedType.NetVariables.Length == 0)
				return;
			foreach (NetConnection connection in RepManager.NetController.Connections) {
				if (IsRelevantTo(connection)) {
					SendNetVariables(connection, ENetSendType.Unreliable);
					SendNetVariables(connection, ENetSendType.UnreliableSequenced);
					SendNetVariables(connection, ENetSendType.Reliable);
					SendNetVariables(connection, ENetSendType.ReliableSequenced);
				}
			}
		}
		private void SendNetVariables(NetConnection InConnection, ENetSendType InSendType) {
			NetBuffer buffer = CreateReplicationBuffer_Internal(ENetReplicationType.NetVariables, null);
			if (AppendVariablesToBuffer(buffer, InSendType, InConnection, false)) {
				ReplicateData(buffer, InSendType, InConnection);
			}
		}
		/// <summary>
		/// Both the member's per-connection condition and the object's relevance must pass; the
		/// same buffer is reused for every connection.
		/// </summary>
		private void SendNetCall(NetMember InMethod, NetConnection InConnection, ENetSendType InSendType, NetBuffer InBuffer) {
			if (!InMethod.OnReplicatorCondition(this, InConnection))
				return;
			if (!IsRelevantTo(InConnection))
				return;
			ReplicateData(InBuffer, InSendType, InConnection);
		}

		protected Replicator() { }
	}
}
