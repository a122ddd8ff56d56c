/*
 * Reads and writes values through the net types registered with a ReplicationManager. When the
 * manager reports a type as unhandled, it falls back to the buffer's own object serialisation. The
 * generic overloads pass the static type T, not the runtime type of the value.
 */
using System;

namespace dalbeVia.Net.Replication {
	public static class NetBufferExtensions {
		public static T ReadCustomObject<T>(this NetBuffer InBuffer, ReplicationManager InManager) {
			return (T)InBuffer.ReadCustomObject(InManager, typeof(T));
		}

		public static Object ReadCustomObject(this NetBuffer InBuffer, ReplicationManager InManager, Type InType) {
			if (!InManager.ReadNetType_Internal(InBuffer, InType, out Object Value))
				return InBuffer.ReadObject(InType);

			return Value;
		}

		public static void AppendCustomObject<T>(this NetBuffer InBuffer, ReplicationManager InManager, T InValue) {
			InBuffer.AppendCustomObject(InManager, typeof(T), InValue);
		}

		public static void AppendCustomObject(this NetBuffer InBuffer, ReplicationManager InManager, Type InType, Object InValue) {
			if (!InManager.AppendNetType_Internal(InBuffer, InType, InValue))
				InBuffer.AppendObject(InValue, InType);
		}
	}
}
