/*
 * Keeps the table of replicated objects for one peer and moves them over the network. A server
 * gives each replicator an id, sends Create and Destroy to each set-up connection and ticks
 * replicators so they can send state. A client builds, updates and disposes replicators from
 * incoming Create, Destroy and NetVariables messages. Registering an assembly gives each concrete
 * Replicator subclass a ushort type id, in full-name order, and gathers its net variables and net
 * methods in a fixed order. Registered read/append delegates, Type ids and replicator ids
 * serialize member values. TickReceive pumps incoming messages; TickSend acts only on a server.
 */
using dalbeVia.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace dalbeVia.Net.Replication
{
	public sealed class ReplicationManager : CoreDisposable
	{
		#region Constants

		/// <summary>
		/// Channel handles and replicator ids below this count are held back. With no freed
		/// entries, the first server replicator id is 1 and the first NetObject channel handle is
		/// 1; id 0 stands for no replicator.
		/// </summary>
		private const ushort NUM_RESERVED_CHANNELS = 1;
		#endregion

		#region Variables

		private static readonly Type ReplicatorBaseType = typeof(Replicator);
		private static readonly Type NetObjectType = typeof(NetObject);

		private readonly ReplicatorCollection _Replicators;
		private readonly HashSet<Assembly> _RegisteredNetAssemblies;
		/// <summary>
		/// Two-way map between a running type id and each Type from a registered assembly, used to
		/// write a Type as an int and read it back. Ids start at 1, so 0 can mean none.
		/// </summary>
		private readonly HashMap<int, Type> _RegisteredTypes;
		private readonly HashSet<NetConnection> _SetupConnections;
		private readonly Dictionary<Type, NetType> _RegisteredNetTypes;
		/// <summary>
		/// A replicator type's index in this list is the Id written into Create messages and looked
		/// up in CreateReplicator.
		/// </summary>
		private readonly List<ReplicatorType> _ReplicatorTypes;
		/// <summary>
		/// Channel handles freed by destroyed NetObjects, reused oldest first before any new handle
		/// is made.
		/// </summary>
		private readonly List<ushort> _FreeChannelHandles;
		private int _LastTypeId;

		#endregion

		#region PropertiesAndEvents

		public IReplicatorCollection Replicators { get { return _Replicators; } }

		public int NumReplicators { get { return _Replicators.Count; } }

		public NetPeer NetController { get; private set; }

		public ENetMode NetMode { get; private set; }

		public int NumNetObjects { get; private set; }

		public int NumNetComponents { get; private set; }

		public bool DebugStop { get; set; }

		public event EventHandler<ConnectionApprovalEventArgs> ConnectionApproval;

		public event EventHandler<StatusChangedEventArgs> StatusChanged;

		#endregion

		#region Methods

		/// <summary>
		/// Walks from the given type up its base chain, stopping after Replicator or at the root,
		/// then visits the layers base-first and keeps the declared-only members that carry the
		/// attribute. For example, Player : Pawn : Replicator gives layers Replicator, Pawn,
		/// Player. Any attribute type other than the two checked yields an empty array.
		/// </summary>
		private static NetMember[] GetNetMembers(Type InClassType, Type InAttributeType)
		{
			List<NetMember> members = new List<NetMember>();
			List<Type> classLayers = new List<Type>();
			BindingFlags allBF = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

			{
				Type current = InClassType;
				while (current != null)
				{
					// Inserting at the front puts base types before derived ones, so base members
					// come first.
					classLayers.Insert(0, current);

					if (current == ReplicatorBaseType)
						break;

					current = current.BaseType;
				}
			}

			while (classLayers.Count > 0)
			{
				Type layer = classLayers[0];
				classLayers.RemoveAt(0);

				MemberInfo[] mis = null;

				if (InAttributeType == typeof(NetVariableAttribute))
					mis = layer.GetVariables(allBF, allBF);
				else if (InAttributeType == typeof(NetMethodAttribute))
					mis = layer.GetMethods(allBF);

				if (mis != null)
				{
					foreach (MemberInfo info in mis)
					{
						var attribs = info.GetCustomAttributes(InAttributeType, false);
						if ((attribs != null) && (attribs.Length > 0) && (attribs[0] is NetAttribute netAttrib))
						{
							members.Add(new NetMember(info, netAttrib));
						}
					}
				}
			}

			return members.ToArray();
		}

		/// <summary>
		/// Reads an int32 length and then that many bytes. Fewer than four bytes, a length of zero
		/// or less, or a length beyond what remains all give an empty buffer; in the last two cases
		/// the length has already been consumed.
		/// </summary>
		private static object ReadNetBuffer(NetBuffer InBuffer)
		{
			if (InBuffer.BytesToRead < sizeof(int))
				return new NetBuffer(null);

			int bytesToRead = InBuffer.ReadInt32();
			if ((bytesToRead > 0) && (bytesToRead <= InBuffer.BytesToRead))
				return new NetBuffer(InBuffer.ReadBytes(bytesToRead));
			else
				return new NetBuffer(null);
		}

		/// <summary>
		/// Writes the length-prefixed form that ReadNetBuffer expects; null writes a length of 0,
		/// which reads back as an empty buffer.
		/// </summary>
		private static void AppendNetBuffer(NetBuffer InBuffer, object InValue)
		{
			if (InValue == null)
			{
				InBuffer.AppendInt32(0);
				return;
			}

			NetBuffer otherBuffer = (NetBuffer)InValue;
			InBuffer.AppendInt32(otherBuffer.Data.Length);
			InBuffer.AppendBytes(otherBuffer.Data);
		}

		public ReplicationManager(NetPeer InNetController)
		{
			if (InNetController == null)
				throw new ArgumentNullException(nameof(InNetController));

			_RegisteredNetAssemblies = new HashSet<Assembly>();
			_RegisteredTypes = new HashMap<int, Type>();
			_SetupConnections = new HashSet<NetConnection>();
			_RegisteredNetTypes = new Dictionary<Type, NetType>();
			_ReplicatorTypes = new List<ReplicatorType>();
			_FreeChannelHandles = new List<ushort>();
			// Ids are ushorts, so with one reserved slot the collection holds at most 65534
			// replicators.
			_Replicators = new ReplicatorCollection(65535, NUM_RESERVED_CHANNELS);

			// NetBuffer is registered here so it can be read and written before any assembly is
			// registered.
			RegisterNetType<NetBuffer>(ReadNetBuffer, AppendNetBuffer);
			SetNetController(InNetController);
		}

		/// <summary>
		/// The mode comes from the peer's class, and any other NetPeer throws. Passing the current
		/// peer does nothing; a different peer disposes every current replicator.
		/// </summary>
		public void SetNetController(NetPeer InNetController)
		{
			if (InNetController == null)
				throw new ArgumentNullException(nameof(InNetController));

			if (NetController == InNetController)
				return;

			NetController = InNetController;

			if (InNetController is NetServer)
				NetMode = ENetMode.Server;
			else if (InNetController is NetClient)
				NetMode = ENetMode.Client;
			else
				throw new InvalidOperationException(nameof(InNetController));

			DestroyReplicators();
		}

		public void DestroyReplicators()
		{
			_Replicators.Clear();
		}

		/// <summary>
		/// Each type in the assembly gets the next type id, so the ids follow the order of
		/// registration and the order GetTypes returns. New replicator types are sorted by full
		/// name and numbered after the existing ones: with 3 existing types and new types B and A,
		/// A gets 3 and B gets 4. Registering the same assembly twice throws.
		/// </summary>
		public void RegisterNetAssembly(Assembly InAssembly)
		{
			if (InAssembly == null)
				throw new ArgumentNullException(nameof(InAssembly));

			if (_RegisteredNetAssemblies.Contains(InAssembly))
				throw new InvalidOperationException(nameof(_RegisteredNetAssemblies));
			_RegisteredNetAssemblies.Add(InAssembly);

			Type[] allTypes = InAssembly.GetTypes();
			List<ReplicatorType> newReplicatorTypes = new List<ReplicatorType>();
			foreach (Type t in allTypes)
			{
				_RegisteredTypes.Add(++_LastTypeId, t);

				if (t.IsClass && !t.IsAbstract && t.IsSubclassOf(ReplicatorBaseType))
				{
					newReplicatorTypes.Add(new ReplicatorType()
					{
						Type = t
					});
				}
			}

			newReplicatorTypes.Sort((InX, InY) => InX.Type.FullName.CompareTo(InY.Type.FullName));
			for (int i = 0; i < newReplicatorTypes.Count; i++)
				newReplicatorTypes[i].Id = (ushort)(_ReplicatorTypes.Count + i);

			//Gather Net members for all replicator types
			foreach (ReplicatorType repType in newReplicatorTypes)
			{
				repType.NetVariables = GetNetMembers(repType.Type, typeof(NetVariableAttribute));
				// Ordered by the declaring type's GetSubLevel and then by member name, so a
				// member's index rests on types and names rather than on reflection order, apart
				// from members with equal names.
				repType.NetVariables = repType.NetVariables
					.OrderBy(InMember => InMember.MI.DeclaringType.GetSubLevel())
					.ThenBy(InMember => InMember.MI.Name)
					.ToArray();

				repType.NetMethods = GetNetMembers(repType.Type, typeof(NetMethodAttribute));
				repType.NetMethods = repType.NetMethods
					.OrderBy(InMember => InMember.MI.DeclaringType.GetSubLevel())
					.ThenBy(InMember => InMember.MI.Name)
					.ToArray();
			}

			_ReplicatorTypes.AddRange(newReplicatorTypes);
		}

		/// <summary>
		/// Matches T exactly; registering the same T twice throws. These delegates are tried before
		/// the built-in Type and Replicator handling when reading and appending.
		/// </summary>
		public void RegisterNetType<T>(Func<NetBuffer, object> InReadMethod, Action<NetBuffer, object> InAppendMethod)
		{
			if (InReadMethod == null)
				throw new ArgumentNullException(nameof(InReadMethod));
			if (InAppendMethod == null)
				throw new ArgumentNullException(nameof(InAppendMethod));
			if (_RegisteredNetTypes.ContainsKey(typeof(T)))
				throw new InvalidOperationException(nameof(_RegisteredNetTypes));

			_RegisteredNetTypes.Add(typeof(T), new NetType(InReadMethod, InAppendMethod));
		}

		/// <summary>
		/// Drops the assembly's replicator types and renumbers the rest by their new list index:
		/// A0, B1, C2 with B removed become A0, C1. Type ids sent in Create messages match only
		/// while both peers hold the same list.
		/// </summary>
		public void UnregisterNetAssembly(Assembly InAssembly)
		{
			if (InAssembly == null)
				throw new ArgumentNullException(nameof(InAssembly));

			if (!_RegisteredNetAssemblies.Contains(InAssembly))
				throw new InvalidOperationException(nameof(_RegisteredNetAssemblies));

			foreach (Type t in InAssembly.GetTypes())
				_RegisteredTypes.Remove(t);

			_RegisteredNetAssemblies.Remove(InAssembly);

			for (int i = 0; i < _ReplicatorTypes.Count; i++)
			{
				ReplicatorType rt = _ReplicatorTypes[i];

				if (rt.Type.Assembly == InAssembly)
					_ReplicatorTypes.RemoveAt(i--);
				else
					rt.Id = (ushort)i;
			}
		}

		public void UnregisterNetType<T>()
		{
			if (!_RegisteredNetTypes.ContainsKey(typeof(T)))
				throw new InvalidOperationException(nameof(_RegisteredNetTypes));

			_RegisteredNetTypes.Remove(typeof(T));
		}

		/// <summary>
		/// The peer processes its traffic first, then every queued message is read and dispatched.
		/// DebugStop halts both steps.
		/// </summary>
		public void TickReceive(float InDeltaTime)
		{
			if ((DebugStop == true) || (NetController == null))
				return;

			NetController.Tick(InDeltaTime);
			ReadNetMessages();
		}

		/// <summary>
		/// Only a server ticks replicators here; on a client this does nothing.
		/// </summary>
		public void TickSend(float InDeltaTime)
		{
			if ((DebugStop == true) || (NetController == null) || (NetMode != ENetMode.Server))
				return;

			foreach (object obj in _Replicators)
				((Replicator)obj).Tick_Internal(InDeltaTime);
		}

		public T Spawn<T>(NetConnection InNetOwner, NetObject InOwner, params object[] InParameters) where T : NetObject
		{
			return Spawn(typeof(T), InNetOwner, InOwner, InParameters) as T;
		}

		/// <summary>
		/// Returns null for a type that is not a NetObject or for a disposed owner. On a client,
		/// replication is stopped on the new object right after it is set up.
		/// </summary>
		public NetObject Spawn(Type InSpawnType, NetConnection InNetOwner, NetObject InOwner, params object[] InParameters)
		{
			if (InSpawnType.IsSubclassOf(NetObjectType) == false)
				return null;
			if ((InOwner != null) && InOwner.IsDisposed)
				return null;

			NetObject rep = SpawnReplicator_Internal(InSpawnType, InNetOwner, InOwner, InParameters) as NetObject;

			//prevent client-side replication
			if (NetMode == ENetMode.Client)
				rep?.StopReplication();

			return rep;
		}

		/// <summary>
		/// The type, its registration and free capacity are each checked, and a failure logs an
		/// error and returns null. Only NetObjects get a channel handle. Id 0 is passed; on a
		/// server ReplicatorCreated_Internal assigns the real id.
		/// </summary>
		internal Replicator SpawnReplicator_Internal(Type InSpawnType, NetConnection InNetOwner, NetObject InOwner, params object[] InParameters)
		{
			if (IsReplicatorType_Internal(InSpawnType) == false)
			{
				NetController.NetLog?.WriteLine($"Type '{InSpawnType}' not valid for replication", ELogType.Error);
				return null;
			}

			ReplicatorType replicatorType = GetReplicatorType(InSpawnType);
			if (replicatorType == null)
			{
				NetController.NetLog?.WriteLine($"Type '{InSpawnType}' not registered for replication", ELogType.Error);
				return null;
			}

			if (_Replicators.IsFull)
			{
				NetController.NetLog?.WriteLine($"Replicator collection is full", ELogType.Error);
				return null;
			}

			NetChannelHandle channelHandle = InSpawnType.IsSubclassOf(NetObjectType) ? GetNewChannelHandle() : null;

			return SpawnReplicatorWith(replicatorType, channelHandle, 0, InNetOwner, InOwner, null, InParameters);
		}

		internal bool IsReplicatorType_Internal(Type InType)
		{
			return InType.IsClass && InType.IsSubclassOf(ReplicatorBaseType);
		}

		/// <summary>
		/// Tries registered delegates first, then Type as an int id (an unknown id gives null),
		/// then Replicator types as a ushort id. It returns false only when no rule applies, so
		/// true can come with a null value. A Type with fewer than four bytes left falls through to
		/// false.
		/// </summary>
		internal bool ReadNetType_Internal(NetBuffer InBuffer, Type InType, out object OutResult)
		{
			foreach (var pair in _RegisteredNetTypes)
			{
				if (pair.Key == InType)
				{
					OutResult = pair.Value.ReadMethod(InBuffer);
					return true;
				}
			}

			if ((InType == typeof(Type)) && (InBuffer.BytesToRead >= sizeof(int)))
			{
				int typeId = InBuffer.ReadInt32();

				_RegisteredTypes.Forward.TryGetValue(typeId, out Type t);

				OutResult = t;
				return true;
			}

			if (IsReplicatorType_Internal(InType))
			{
				OutResult = ReadReplicator(InType, InBuffer);
				return true;
			}

			OutResult = null;
			return false;
		}

		/// <summary>
		/// Mirrors ReadNetType_Internal. A null Type, or one with no id, is written as 0, which the
		/// reader turns back into null because ids start at 1.
		/// </summary>
		internal bool AppendNetType_Internal(NetBuffer InBuffer, Type InType, object InValue)
		{
			foreach (var pair in _RegisteredNetTypes)
			{
				if (pair.Key == InType)
				{
					pair.Value.AppendMethod(InBuffer, InValue);
					return true;
				}
			}

			if (InType == typeof(Type))
			{
				int typeId = 0;

				if (InValue != null)
					_RegisteredTypes.Reverse.TryGetValue((Type)InValue, out typeId);

				InBuffer.AppendInt32(typeId);
				return true;
			}

			if (IsReplicatorType_Internal(InType))
			{
				AppendReplicator(InBuffer, InValue);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Records that a member of InRep refers to replicator InValue, which does not exist here
		/// yet; SetPendingValues fills it in when that id is created.
		/// </summary>
		internal void AddPendingReplicatorValue_Internal(NetMember InMember, Replicator InRep, ushort InValue)
		{
			_Replicators.AddPendingValue(InMember, InRep, InValue);
		}

		/// <summary>
		/// On a server the collection assigns the id; on a client the id comes from the Create
		/// message. A replicator left with id 0, such as one a client spawned itself, is not
		/// tracked. A tracked replicator on a server is then created on each connection; on a
		/// client, references that arrived before it are filled in.
		/// </summary>
		internal void ReplicatorCreated_Internal(Replicator InRep)
		{
			if (NetMode == ENetMode.Server)
			{
				ushort id = _Replicators.GetNewHandle();
				InRep.SetID_Internal(id);
			}
			if (InRep.Id == 0)
				return;

			_Replicators.Add(InRep);
			if (InRep is NetObject)
				NumNetObjects++;
			else if (InRep is NetComponent)
				NumNetComponents++;

			if (NetMode == ENetMode.Server)
				CreateOnAllRemotes(InRep);
			else
				_Replicators.SetPendingValues(InRep);
		}

		/// <summary>
		/// Untracked replicators (id 0) are ignored. On a server, Destroy goes to the relevant
		/// connections and a NetObject's channel is closed and its handle freed.
		/// </summary>
		internal void ReplicatorDestroyed_Internal(Replicator InRep)
		{
			if (InRep.Id == 0)
				return;

			_Replicators.Remove(InRep);
			if (InRep is NetObject)
				NumNetObjects--;
			else if (InRep is NetComponent)
				NumNetComponents--;

			if (NetMode == ENetMode.Server)
			{
				DestroyOnAllRemotes(InRep);
				TryCloseChannel(InRep as NetObject);
			}
		}

		/// <summary>
		/// A replicator that becomes relevant to a connection is created there, subject to the
		/// checks in CreateOnRemote.
		/// </summary>
		internal void ReplicatorRelevantFor_Internal(Replicator InRep, NetConnection InConnection)
		{
			CreateOnRemote(InRep, InConnection);
		}

		internal void ReplicatorIrrelevantFor_Internal(Replicator InRep, NetConnection InConnection)
		{
			DestroyOnRemote(InRep, InConnection);
		}

		protected override void Dispose(bool InDisposing)
		{
			if (InDisposing)
			{
				DestroyReplicators();
			}
		}

		/// <summary>
		/// Freed channels come first; otherwise the handle is the reserved count plus
		/// NumNetObjects. With 3 live NetObjects and nothing freed, the handle is 4. It is taken
		/// before the new object raises NumNetObjects.
		/// </summary>
		private NetChannelHandle GetNewChannelHandle()
		{
			if (_FreeChannelHandles.Count == 0)
				return new NetChannelHandle((ushort)(NUM_RESERVED_CHANNELS + NumNetObjects));

			ushort channel = _FreeChannelHandles[0];
			_FreeChannelHandles.RemoveAt(0);

			return new NetChannelHandle(channel);
		}

		/// <summary>
		/// The instance is made with ECreateInstanceFlags.NoConstructorCall, then Setup_Internal
		/// receives the constructor arguments, manager, handle, owners, incoming buffer, type and
		/// id. A MemberAccessException is logged and gives null; other exceptions propagate.
		/// </summary>
		private Replicator SpawnReplicatorWith(ReplicatorType InRepType, NetChannelHandle InHandle, ushort InId, NetConnection InNetOwner, NetObject InOwner, NetBuffer InBuffer, params object[] InParameters)
		{
			Replicator rep = null;
			try
			{
				rep = ObjectManager.CreateInstance(InRepType.Type, ECreateInstanceFlags.NoConstructorCall, InParameters) as Replicator;
			}
			catch (MemberAccessException e)
			{
				NetController.NetLog?.WriteLine($"{InRepType.Type}: {e.Message}", ELogType.Error);
			}

			ReplicatorSetupParams setupParams = new ReplicatorSetupParams()
			{
				ConstructorParams = InParameters,
				Manager = this,
				Handle = InHandle,
				NetOwner = InNetOwner,
				Owner = InOwner,
				Buffer = InBuffer,
				RepType = InRepType,
				Id = InId
			};
			rep?.Setup_Internal(setupParams);

			return rep;
		}

		private ReplicatorType GetReplicatorType(Type InType)
		{
			foreach (ReplicatorType rt in _ReplicatorTypes)
			{
				if (rt.Type == InType)
					return rt;
			}

			return null;
		}

		/// <summary>
		/// Returns null for a short buffer, id 0 or a replicator of an incompatible type. When no
		/// replicator has the id yet, it returns the id itself as a boxed ushort rather than a
		/// Replicator.
		/// </summary>
		private object ReadReplicator(Type InType, NetBuffer InBuffer)
		{
			if (InBuffer.BytesToRead < sizeof(ushort))
				return null;

			ushort repID = InBuffer.ReadUInt16();
			if (repID == 0)
				return null;

			Replicator rep = _Replicators[repID];

			if (rep == null)
				return repID;

			Type repType = rep.GetType();
			if ((repType != InType) && !repType.IsSubclassOf(InType))
				return null;

			return rep;
		}

		/// <summary>
		/// Null writes id 0; a value that is not a Replicator writes nothing.
		/// </summary>
		private void AppendReplicator(NetBuffer InBuffer, object InValue)
		{
			if (InValue == null)
			{
				InBuffer.AppendUInt16(0);
				return;
			}

			Replicator rep = InValue as Replicator;
			if (rep != null)
				InBuffer.AppendUInt16(rep.Id);
		}

		/// <summary>
		/// The channel is named after the object's short type name and opened on the given
		/// connection, or on every connection when none is given.
		/// </summary>
		private bool TryOpenChannel(NetObject InObject, NetConnection InRemote = null)
		{
			if (InObject == null)
				return false;

			string typeName = InObject.GetType().Name;

			if (InRemote != null)
			{
				InRemote.OpenChannel(InObject.ChannelHandle, typeName);
			}
			else
			{
				foreach (NetConnection conn in NetController.Connections)
				{
					conn.OpenChannel(InObject.ChannelHandle, typeName);
				}
			}

			return true;
		}

		/// <summary>
		/// The handle goes back to the free list, and the channel is closed on every connection.
		/// </summary>
		private bool TryCloseChannel(NetObject InObject)
		{
			if (InObject == null)
				return false;

			_FreeChannelHandles.Add(InObject.ChannelHandle.Handle);

			foreach (NetConnection conn in NetController.Connections)
			{
				conn.CloseChannel(InObject.ChannelHandle);
			}

			return true;
		}

		/// <summary>
		/// Two passes send the Create of every NetObject before that of any NetComponent, all on
		/// the reliable sequenced connection channel, so the remote builds objects before
		/// components.
		/// </summary>
		private void CreateAllOnRemote(NetConnection InRemote)
		{
			//order is important
			foreach (Replicator rep in _Replicators)
			{
				if (rep is NetObject)
					CreateOnRemote(rep, InRemote);
			}

			foreach (Replicator rep in _Replicators)
			{
				if (rep is NetComponent)
					CreateOnRemote(rep, InRemote);
			}
		}

		private void CreateOnAllRemotes(Replicator InRep)
		{
			for (int i = 0; i < NetController.Connections.Count; i++)
				CreateOnRemote(InRep, NetController.Connections[i]);
		}

		/// <summary>
		/// Connections that are not yet set up, meaning connected to this server, are skipped, as
		/// are replicators that cannot replicate or are not relevant. The channel is opened before
		/// Create is sent on the connection channel.
		/// </summary>
		private void CreateOnRemote(Replicator InRep, NetConnection InRemote)
		{
			if (!_SetupConnections.Contains(InRemote))
				return;

			if (!InRep.CanReplicate || !InRep.IsRelevantTo(InRemote))
				return;

			TryOpenChannel(InRep as NetObject, InRemote);

			NetBuffer createMsg = InRep.CreateReplicationBuffer_Internal(ENetReplicationType.Create, InRemote);
			NetController.SendTo(NetConnection.ConnectionChannelHandle, createMsg, ENetSendType.ReliableSequenced, InRemote);

			InRep.CreatedFor_Internal(InRemote);
		}

		/// <summary>
		/// One Destroy buffer is built and sent to each connection the replicator is relevant to.
		/// </summary>
		private void DestroyOnAllRemotes(Replicator InRep)
		{
			if (!InRep.CanReplicate)
				return;

			NetBuffer destroyMsg = InRep.CreateReplicationBuffer_Internal(ENetReplicationType.Destroy, null);
			foreach (NetConnection conn in NetController.Connections)
			{
				if (InRep.IsRelevantTo(conn))
					NetController.SendTo(NetConnection.ConnectionChannelHandle, destroyMsg, ENetSendType.ReliableSequenced, conn);
			}
		}

		private void DestroyOnRemote(Replicator InRep, NetConnection InRemote)
		{
			if (!InRep.CanReplicate)
				return;

			NetBuffer destroyMsg = InRep.CreateReplicationBuffer_Internal(ENetReplicationType.Destroy, null);
			NetController.SendTo(NetConnection.ConnectionChannelHandle, destroyMsg, ENetSendType.ReliableSequenced, InRemote);
		}

		/// <summary>
		/// Reads until the peer has no message left, checking NetController on each pass; other
		/// message types are dropped.
		/// </summary>
		private void ReadNetMessages()
		{
			NetMessage msg;
			while ((NetController != null) && ((msg = NetController.ReadMessage()) != null))
			{
				if (msg.Type == ENetMessageType.Approval)
				{
					OnConnectionApproval(new ConnectionApprovalEventArgs(msg.Sender, msg.Buffer));
				}
				else if (msg.Type == ENetMessageType.StatusChanged)
				{
					OnStatusChanged(new StatusChangedEventArgs(msg.Sender, msg.Buffer));
				}
				else if (msg.Type == ENetMessageType.Data)
				{
					OnDataReceived(msg);
				}
			}
		}

		private void OnConnectionApproval(ConnectionApprovalEventArgs InArgs)
		{
			ConnectionApproval?.Invoke(this, InArgs);
		}

		/// <summary>
		/// A server marks a newly connected connection as set up and sends it every existing
		/// replicator. A client that leaves Connected disposes all its replicators. Subscribers are
		/// notified after either step.
		/// </summary>
		private void OnStatusChanged(StatusChangedEventArgs InArgs)
		{
			if ((InArgs.NewStatus == ENetStatus.Connected) && (NetMode == ENetMode.Server))
			{
				_SetupConnections.Add(InArgs.Connection);
				CreateAllOnRemote(InArgs.Connection);
			}
			else if ((InArgs.LastStatus == ENetStatus.Connected) && (NetMode == ENetMode.Client))
			{
				DestroyReplicators();
				_SetupConnections.Remove(InArgs.Connection);
			}

			StatusChanged?.Invoke(this, InArgs);
		}

		/// <summary>
		/// Header: one byte whose low 7 bits give the replication type and whose top bit marks the
		/// receiver as net owner, then a ushort replicator id. For example, byte 131 gives type 3
		/// with the owner bit set. NetCalls run on either side; Create, Destroy and NetVariables
		/// are handled only when not a server.
		/// </summary>
		private void OnDataReceived(NetMessage InMessage)
		{
			if (InMessage.Buffer.BytesToRead < sizeof(byte))
				return;

			byte readType = InMessage.Buffer.ReadByte();
			ENetReplicationType repType = (ENetReplicationType)(readType & 127);
			bool isNetOwner = ((readType >> 7) == 1);

			if (InMessage.Buffer.BytesToRead < sizeof(ushort))
				return;

			ushort repID = InMessage.Buffer.ReadUInt16();
			Replicator rep = _Replicators[repID];

			if (repType == ENetReplicationType.NetCall)
			{
				CallMethodOnReplicator(rep, InMessage.Buffer, InMessage.Sender);
			}
			else if ((NetMode != ENetMode.Server))
			{
				if (repType == ENetReplicationType.Create)
				{
					CreateReplicator(repID, InMessage.Buffer, InMessage.Sender, isNetOwner);
				}
				else if (repType == ENetReplicationType.Destroy)
				{
					DestroyReplicator(rep, InMessage.Sender);
				}
				else if (repType == ENetReplicationType.NetVariables)
				{
					UpdateReplicator(rep, InMessage.Buffer);
				}
			}
		}

		/// <summary>
		/// After the header come a ushort index into _ReplicatorTypes and, for NetObjects, a ushort
		/// channel handle; the remaining bytes go to setup. Duplicate ids, short buffers and
		/// unknown type ids are logged and ignored. The sender becomes net owner only when the
		/// owner bit was set.
		/// </summary>
		private void CreateReplicator(ushort InId, NetBuffer InBuffer, NetConnection InSender, bool InIsNetOwner)
		{
			if (_Replicators[InId] != null)
			{
				NetController.NetLog?.WriteLine($"Replicator with the id {InId} already exists", ELogType.Error);
				return;
			}

			if (InBuffer.BytesToRead < sizeof(ushort))
			{
				NetController.NetLog?.WriteLine($"Can't read type id, because buffer too small", ELogType.Error);
				return;
			}

			ushort receivedTypeId = InBuffer.ReadUInt16();

			if (receivedTypeId >= _ReplicatorTypes.Count)
			{
				NetController.NetLog?.WriteLine($"Invalid NetType: {receivedTypeId}", ELogType.Error);
				return;
			}

			ReplicatorType type = _ReplicatorTypes[receivedTypeId];
			bool isNetObj = type.Type.IsSubclassOf(NetObjectType);

			NetChannelHandle handle = (isNetObj && InBuffer.BytesToRead >= sizeof(ushort)) ? new NetChannelHandle(InBuffer.ReadUInt16()) : null;
			if (isNetObj && handle == null)
			{
				NetController.NetLog?.WriteLine($"No NetChannel Id for {type.Type}", ELogType.Error);
				return;
			}

			Replicator newRep = SpawnReplicatorWith(type, handle, InId, InIsNetOwner ? InSender : null, null, InBuffer);
		}

		private void DestroyReplicator(Replicator InRep, NetConnection InSender)
		{
			if (InRep == null)
			{
				NetController.NetLog?.WriteLine($"Replicator to destroy was not found", ELogType.Error);
				return;
			}

			InRep.Dispose();
		}

		private void UpdateReplicator(Replicator InRep, NetBuffer InBuffer)
		{
			if (InRep == null)
			{
				NetController.NetLog?.WriteLine($"Replicator to update was not found", ELogType.Error);
				return;
			}

			InRep.UpdateFromBuffer_Internal(InBuffer);
		}

		/// <summary>
		/// Ignored when the replicator is unknown or no bytes remain. A replicator with a net owner
		/// accepts calls only from that connection; one without accepts them from any sender.
		/// </summary>
		private void CallMethodOnReplicator(Replicator InRep, NetBuffer InBuffer, NetConnection InSender)
		{
			if ((InRep == null) || (InBuffer.BytesToRead <= 0))
				return;
			if ((InRep.NetOwner != null) && (InRep.NetOwner != InSender))
				return;

			InRep.ExecuteNetCall_Internal(InBuffer);
		}
		#endregion
	}
}
