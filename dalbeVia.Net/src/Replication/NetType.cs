/*
 * Pairs a read delegate and an append delegate that serialise one custom type to and from a
 * NetBuffer.
 */
using System;

namespace dalbeVia.Net.Replication {
	internal class NetType {
		public Func<NetBuffer, Object> ReadMethod { get; private set; }
		public Action<NetBuffer, Object> AppendMethod { get; private set; }

		public NetType(Func<NetBuffer, Object> InReadMethod, Action<NetBuffer, Object> InAppendMethod) {
			ReadMethod = InReadMethod;
			AppendMethod = InAppendMethod;
		}
	}
}
